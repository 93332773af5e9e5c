using System;
using System.Threading;
using BranoVo;
using Xunit;

// ThrottleDispatcher runs the latest action once its time has passed.
public class ThrottleDispatcherTests
{
    [Fact]
    public void ActionThrottledWhileThePreviousOneRunsStillRuns()
    {
        ThrottleDispatcher dispatcher = new ThrottleDispatcher(TimeSpan.FromMilliseconds(20));
        ManualResetEventSlim firstRunning = new ManualResetEventSlim();
        ManualResetEventSlim releaseFirst = new ManualResetEventSlim();
        ManualResetEventSlim secondRan = new ManualResetEventSlim();

        // Every wait has a timeout, so a broken dispatcher fails the test instead of hanging it.
        dispatcher.Throttle(() => { firstRunning.Set(); releaseFirst.Wait(TimeSpan.FromSeconds(5)); });
        Assert.True(firstRunning.Wait(TimeSpan.FromSeconds(5)));
        // Throttled while the first action still runs; it must run once the first returns, not be
        // dropped.
        dispatcher.Throttle(() => secondRan.Set());
        releaseFirst.Set();

        Assert.True(secondRan.Wait(TimeSpan.FromSeconds(5)), "the action throttled during the previous one was lost");
    }
}
