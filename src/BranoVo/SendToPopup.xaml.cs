/*
 * Shows a small file-transfer popup in the bottom-right of the work area, in one of two modes
 * chosen by the constructor. In request mode it asks the user to let a named viewer send files,
 * counts down 90 seconds and denies on expiry, and returns the answer through DialogResult. In
 * status mode it shows a receiving-files notice with no buttons, and UpdateStatus later replaces
 * that text with a success or failure message. The isShowDialog flag set by each constructor
 * decides whether closing sets a result. On load, the popup is stacked above the popups of older
 * running instances of the same process.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using BranoVo.Properties;
using System.Runtime.InteropServices;
using SHDocVw;
using System.IO;

namespace BranoVo
{
    /// <summary>
    /// Interaction logic for SendToPopup.xaml
    /// </summary>
    public partial class SendToPopup : Window
    {
        /// <summary>
        /// Seconds left before the request is denied automatically; each timer tick lowers it by
        /// one and shows it on the deny button.
        /// </summary>
        int countdown = 90;  // 90 seconds countdown
        /// <summary>
        /// One-second timer created only by the request constructor; the status constructor leaves
        /// it null.
        /// </summary>
        DispatcherTimer _timer;
        /// <summary>
        /// True only in request mode, where the window is expected to be modal; WPF throws if
        /// DialogResult is set on a window that was not opened with ShowDialog.
        /// </summary>
        bool isShowDialog = true;
        FileTransferHostUI FileMainInstance;
        /// <summary>
        /// Command passed to ShowWindow so that a minimized Explorer window is restored.
        /// </summary>
        const int SW_RESTORE = 9;
        /// <summary>
        /// Stays set for two seconds after Explorer is launched, so repeated clicks don't start a
        /// second window before the first one shows up in the shell window list.
        /// </summary>
        bool _explorerOpened = false;


        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Request mode builds the sentence from three inline runs with the viewer name in semibold
        /// and starts the countdown. Any exception is logged and the window is left partly set up.
        /// </summary>
        public SendToPopup(string viewerName, int fileCount, FileTransferHostUI fileMainInstance)
        {
            try
            {
                InitializeComponent();
                // Shows the full count before the first tick, which comes one second later.
                btnCancel.Content = string.Format("Deny({0})", countdown);
                _timer = new DispatcherTimer();
                _timer.Interval = TimeSpan.FromSeconds(1);
                _timer.Tick += Timer_Tick;
                _timer.Start();

                txtSendToContent.Inlines.Clear();
                txtSendToContent.Inlines.Add(new Run(strings.String_Allow + " "));

                Run lblViewerName = new Run(viewerName) { FontWeight = FontWeights.SemiBold };
                txtSendToContent.Inlines.Add(lblViewerName);

                txtSendToContent.Inlines.Add(new Run(" " + string.Format(strings.String_toSendFiles, fileCount)));

                txtSendToContent.ToolTip = strings.String_Allow + " " + viewerName + " " + string.Format(strings.String_toSendFiles, fileCount);
                isShowDialog = true;
                FileMainInstance = fileMainInstance;
            }
            catch (Exception Ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("SendTo -> @E Exception SendToPopup - Constructor 1 : " + Ex.ToString());
            }
        }
        /// <summary>
        /// Status mode does not read the status argument. It hides the allow/deny buttons, shows
        /// the file count and makes the content area open the shared folder when clicked, and it
        /// creates no timer.
        /// </summary>
        public SendToPopup(int status, int fileCount, FileTransferHostUI fileMainInstance)
        {
            try
            {
                InitializeComponent();
                ButtonGrid.Visibility = Visibility.Hidden;
                txtSendToContent.Text = string.Format(strings.String_ReceivingFiles, fileCount);

                btnClose.ToolTip = strings.String_StopFileTransfer;
                ContentGrid.Margin = new Thickness(15, 0, 15, 15);
                ContentGrid.MouseLeftButtonDown += ContentGrid_MouseLeftButtonDown;
                isShowDialog = false;
                FileMainInstance = fileMainInstance;
            }
            catch (Exception Ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("SendTo -> @E Exception SendToPopup - Constructor 2 : " + Ex.ToString());
            }
        }

        /// <summary>
        /// Runs once a second on the UI thread. If App.GetstopFT(0) is set, the window closes
        /// without a result; when the countdown reaches zero, the request is denied. Starting from
        /// 90, the 90th tick shows 0 and closes with false.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                countdown--;
                btnCancel.Content = string.Format("{0}({1})", strings.String_Deny, countdown);
                if (App.GetstopFT(0))
                {
                    _timer.Stop();
                    FileBrowser.cs.RPCFTLog.WriteLogFile("SendTo -> SendToPopup - Timer_Tick : Viewer Aborted - Closing Program");
                    Close();
                }
                if (countdown <= 0)
                {
                    _timer.Stop();
                    DialogResult = false;
                    FileBrowser.cs.RPCFTLog.WriteLogFile("SendTo -> SendToPopup - Timer_Tick Expired, Closing Window");
                    Close();
                }
            }
            catch (Exception Ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("SendTo -> @E Exception SendToPopup - Timer_Tick : " + Ex.ToString());
            }
        }

        /// <summary>
        /// An ack of 0 counts as success and any other value as failure; setting Text replaces the
        /// whole content, including the formatted runs of request mode.
        /// </summary>
        public void UpdateStatus(int ack)
        {
            txtSendToContent.Text = ack == 0 ? strings.String_SuccessfullySendFiles : strings.String_FilesReceivedFailed;
            FileBrowser.cs.RPCFTLog.WriteLogFile(string.Format("SendTo -> SendToPopup UpdateStatus - ack : {0} | {1}", ack, txtSendToContent.Text));
        }
       
        private void btnAllow_Click(object sender, RoutedEventArgs e)
        {
            // The timer is stopped first so that a pending tick can't act on a window that is
            // closing.
            _timer.Stop();
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _timer.Stop();
            DialogResult = false;
            Close();
        }
        /// <summary>
        /// Places the popup above one slot for each older instance. With a height of 170, a margin
        /// of 20 and two older instances, the stack is (170+20)*2 = 380, so Top = WorkArea.Bottom -
        /// 570.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                double bottomMargin = 20;
                // ActualHeight can still be 0 at this point, and 170 is used in that case.
                double windowHeight = this.ActualHeight > 0 ? this.ActualHeight : 170;

                using (Process currentProcess = Process.GetCurrentProcess())
                {
                    Process[] sameNameProcesses = Process.GetProcessesByName(currentProcess.ProcessName);
                    int olderProcessesCount = 0;

                    foreach (Process process in sameNameProcesses)
                    {
                        try
                        {
                            // Reading StartTime can throw for processes the user may not query;
                            // those fall into the empty catch and are not counted.
                            if (process.Id != currentProcess.Id && process.StartTime <= currentProcess.StartTime)
                            {
                                olderProcessesCount++;
                            }
                        }
                        catch
                        {
                        }
                        finally
                        {
                            if (process.Id != currentProcess.Id)
                            {
                                process.Dispose();
                            }
                        }
                    }
                    double stackHeight = (windowHeight + bottomMargin) * olderProcessesCount;
                    double topPos = SystemParameters.WorkArea.Bottom - windowHeight - bottomMargin - stackHeight;

                    // If the stack would rise past the top of the work area, the popup falls back
                    // to the lowest slot and overlaps the others.
                    if (topPos < SystemParameters.WorkArea.Top)
                    {
                        topPos = SystemParameters.WorkArea.Bottom - windowHeight - bottomMargin;
                    }
                    this.Top = topPos;
                    this.Left = SystemParameters.WorkArea.Right - this.Width - bottomMargin;
                }
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("SendTo -> @E Exception SendToPopup Positioning: " + ex.Message);
                // The fallback uses the same 170 height and 20 margin with no stacking.
                this.Top = SystemParameters.WorkArea.Bottom - 170 - 20;
                this.Left = SystemParameters.WorkArea.Right - this.Width - 20;
            }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only request mode sets a result; status mode hides the window and then closes
                // it.
                if (isShowDialog)
                {
                    _timer.Stop();
                    DialogResult = false;
                }
                else
                {
                    Hide();
                }
                Close();
            }
            catch (Exception Ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("SendTo -> @E Exception SendToPopup - btnClose_Click : " + Ex.ToString());
            }
        }

        /// <summary>
        /// Lets the user drag the window by its top area while the left button is held.
        /// </summary>
        private void TopGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
       
        /// <summary>
        /// Opens the shared-files folder under the user's Documents folder, or brings forward an
        /// Explorer window that already shows it. It returns early if the folder is missing or if
        /// Explorer was launched within the last two seconds.
        /// </summary>
        private void ContentGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string sharedFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "RemotePC", "Shared Files");
                if (!Directory.Exists(sharedFolder))
                    return;

                if (_explorerOpened)
                    return;

                bool alreadyOpen = false;

                // Enumerates the shell's open windows through COM, using the class with this
                // CLSID, and casts the result to ShellWindows.
                ShellWindows shellWindows = (ShellWindows)Activator.CreateInstance(
                    Type.GetTypeFromCLSID(new Guid("9BA05972-F6A8-11CF-A442-00A0C90A8F39")));

                foreach (InternetExplorer window in shellWindows)
                {
                    // Only windows hosted by explorer that report a location are checked; all
                    // others are skipped.
                    if (Path.GetFileNameWithoutExtension(window.FullName)?.ToLower() == "explorer" &&
                        !string.IsNullOrEmpty(window.LocationURL))
                    {
                        // Converts the file URL to a local path, normalizes it and strips any
                        // trailing backslash, so that "C:\A\" and "c:\a" compare equal under the
                        // case-insensitive match.
                        string path = Path.GetFullPath(new Uri(window.LocationURL).LocalPath).TrimEnd('\\');
                        string target = Path.GetFullPath(sharedFolder).TrimEnd('\\');

                        if (string.Equals(path, target, StringComparison.OrdinalIgnoreCase))
                        {
                            IntPtr hwnd = new IntPtr(window.HWND);
                            if (hwnd != IntPtr.Zero)
                            {
                                // Brings the window to the front, then restores it in case it is
                                // minimized.
                                SetForegroundWindow(hwnd);
                                ShowWindow(hwnd, SW_RESTORE);
                            }
                            alreadyOpen = true;
                            break;
                        }
                    }
                }

                if (!alreadyOpen)
                {
                    Process.Start("explorer.exe", sharedFolder);
                    _explorerOpened = true;

                    // This timer clears the flag after two seconds and stops itself, so a later
                    // click can open the folder again once that window has closed.
                    DispatcherTimer resetTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
                    resetTimer.Tick += (s, args) =>
                    {
                        _explorerOpened = false;
                        resetTimer.Stop();
                    };
                    resetTimer.Start();
                }
            } 
            catch (Exception Ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("SendTo -> @E Exception SendToPopup - ContentGrid_MouseLeftButtonDown : " + Ex.ToString()); 
            }
        }
    }
}
