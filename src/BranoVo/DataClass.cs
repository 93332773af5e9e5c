/*
 * Holds plain property classes for an API call result and two socket message shapes, plus a
 * throttle that collapses bursts of calls into one delayed run of the latest action.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using WinForms = System.Windows.Forms;

namespace BranoVo {
    public class EndTimeAPIError {
        public string description { get; set; }
    }

    public class EndTimeAPICall {
        public string status { get; set; }
        public int code { get; set; }
        public int errorsCount { get; set; }
        public List<EndTimeAPIError> errors { get; set; }
    }

    public class ThrottleDispatcher {
        private System.Timers.Timer timer;
        private Action latestAction;

        public ThrottleDispatcher(TimeSpan throttleTime) {
            this.timer = new System.Timers.Timer(throttleTime.TotalMilliseconds);
            this.timer.Elapsed += this.Timer_Elapsed;
            this.timer.AutoReset = false;
        }

        /// <summary>
        /// Each call replaces the stored action, and only the first call of a burst starts the
        /// one-shot timer. With 100 ms, calls at 0, 10 and 20 ms run only the third.
        /// </summary>
        public void Throttle(Action action) {
            this.latestAction = action;

            if (!this.timer.Enabled) {
                this.timer.Start();
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e) {
            // Atomic take-and-clear: a Throttle call made while the action runs is caught below
            // and restarts the timer.
            Interlocked.Exchange(ref this.latestAction, null)?.Invoke();

            if (this.latestAction != null) {
                this.timer.Start();
            }
        }
    }

    public class WebSockDataString {
        public int protocol { get; set; }
        public string information { get; set; }
        public int con { get; set; }
    }

    public class LanSecondJson {
        public int protocol { get; set; }
        public int con { get; set; }
    }
}
