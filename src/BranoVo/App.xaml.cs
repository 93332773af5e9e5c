/*
 * Starts and configures a file-transfer host process and holds its shared state as static fields
 * that other parts of the program read. OnStartup works out the product from the executable's file
 * name and reads settings from two INI files. It then builds the log file names before the first
 * log write and decodes the command-line arguments into the connection fields. When eight or more
 * arguments are given, it also ends an older host process of the same session and takes a global
 * named mutex so that only one host runs per viewer and host pair. Dictionaries keyed by
 * connection index hold per-transfer stop, abort and failure flags; the static helpers near the
 * end reset them, clean up zip files and send one session end-time report.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;

using System.Security.Cryptography;
using System.Web;
using System.Windows.Threading;

using BranoVo.Common;
using FileBrowser.cs;

namespace BranoVo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Count of startup arguments. OnStartup picks its parsing path from it: 0 or 1 reads a
        /// stored command line from the INI on XP, 4 reads four fields, and 8 or more reads the
        /// full set.
        /// </summary>
        public static int NoOfArguements = 0;

        /// <summary>
        /// Host address, base64-decoded from the first argument (or the second token of the stored
        /// XP command line).
        /// </summary>
        public static string IP = string.Empty;
        /// <summary>
        /// Listening port. After decoding, 33 is added unless connType is 3; for example, an
        /// encoded 5000 with connType 2 becomes 5033.
        /// </summary>
        public static int port = 0;
        /// <summary>
        /// Becomes true only when the decoded server flag equals 1; any other flag value leaves it
        /// false.
        /// </summary>
        public static bool IsServer = false;

        /// <summary>
        /// Connection kind taken from the fourth argument. In the 8+ argument path, 9 and 10 are
        /// later changed to 3 and 4 and set HostModule to CommandLine, and 13 becomes 4 and sets
        /// isSendTo.
        /// </summary>
        public static int connType = 0;
        public static string username = String.Empty;
        public static string hostdesc = String.Empty;
        public static string connFromMacIdOrHostdesc = String.Empty; //ED-1527

        /// <summary>
        /// Host key produced by AesHostKeyDecrypt; it stays empty if decryption fails.
        /// </summary>
        public static string hostkey = String.Empty;
        /// <summary>
        /// Ninth argument taken as is, without base64 decoding, and only when more than nine
        /// arguments are given.
        /// </summary>
        public static string unicode = String.Empty;
        public static string althostkey = string.Empty;
        /// <summary>
        /// Tenth argument taken as is. It is part of the mutex name, and it names the INI section
        /// that holds the legacy websocket flag.
        /// </summary>
        public static string viewerMacId = String.Empty;

        // To store proxy topic
        public static string proxyTopic = String.Empty;
        /// <summary>
        /// Access token, read from an INI section chosen by the ServiceType setting, in the same
        /// way as proxyTopic.
        /// </summary>
        public static string token = String.Empty;
        //ED-958
        public static string bestProxy = String.Empty;

        // Enterprise Changes 
        public static string dataPath = String.Empty;// To store data path 

        // Drag and Drop Changes 
        public static bool CheckForInsufficientSpace = true;

        // Drag and Drop Changes 
        public static bool isDragAndDrop = false;
        public static string DragAndDropPaths = string.Empty;
        /// <summary>
        /// Decoded sixth argument. It ends the mutex name and is sent as host_machine_id in the
        /// end-time request. GetUniqueID decodes the same argument position to build the session
        /// key.
        /// </summary>
        public static string HostMacID = String.Empty;

        public static string ValueshownOnUI = String.Empty;

        // Printer Changes 
        public static string hostOSUser = String.Empty;
        /// <summary>
        /// Filled from the thirteenth argument only for the command-line module when at least 13
        /// arguments are given.
        /// </summary>
        public static string hostOSPass = String.Empty;

        // ED-1150 Changes
        public static string ViewerIndex = String.Empty;
        /// <summary>
        /// Default value, replaced by the ProductVersion setting read during startup.
        /// </summary>
        public static string ProductVersion = "7.6.90";

        /// <summary>
        /// Per-connection flags keyed by the connection index. ResetV2HStopVariables and
        /// ResetH2VStopVariables set entries to false, and indexer assignment creates any missing
        /// key.
        /// </summary>
        public static Dictionary<int, bool> V2HPartialTransferFailureDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> H2VPartialTransferFailureDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> abortFTDic = new Dictionary<int, bool>();
        /// <summary>
        /// Per-connection stop flag. GetstopFT reads it and treats a missing index as false.
        /// DeleteZipFileIfExists sets it true for about 100 ms before clearing it.
        /// </summary>
        public static Dictionary<int, bool> stopFTDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> V2HStopFTDic = new Dictionary<int, bool>();

        public static bool ISViewerMAC = false;
        public static bool IsPrintingCompleted = false;
        /// <summary>
        /// Set only when the decoded connType is 13; that case also forces connType to 4 (TCP).
        /// </summary>
        public static bool isSendTo = false;
        //Testing Log
        public static bool TestingLogEnable = false;
        /// <summary>
        /// Enabled when createdebugftlog in General Settings equals "1".
        /// </summary>
        public static bool CreateMultipleLogEnable = false;
        // ED-2439 - Support for legacy Websocket
        public static bool bUseOldWebsocket = false;
        /// <summary>
        /// Set when the INI value cv is present and is anything other than "1"; a missing or empty
        /// value leaves it false.
        /// </summary>
        public static bool bByPassCertificateValidation = false;

        //ED-960
        public static bool bCopyPaste = false;

        //ED-2321 - FIPS - To Check FIPS Status
        public static bool bFipsAlgorithm = false;

        //ED-2005
        public static string Productname = string.Empty;//To Get The Product name
        public static int m_iFTViewerVersion = 0;
        public static bool m_iFTisSuiteLaunch = false;
        public static Dictionary<int, bool> IsUdpConnectionDic = new Dictionary<int, bool>();

        //To Restart the Ft host -Commandline Parameter
        public static string FtLaunchCmd = String.Empty;

        // ED-1054 - File Access - Changes - Start - Member Variables
        public static bool bIsFileAccess = false;//To Check whether FT or file Access
        public static int fileaccessprotocol = 0;
        public static int fileaccessviewerostype = 0;
        public static int fileaccessprocessid = 0;
        public static Dictionary<int, bool> bAbortSearchDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> bAbortListingDic = new Dictionary<int, bool>();

        // To handle the DownLoadZip 
        public static Dictionary<int, string> currenttransferzipfileDic = new Dictionary<int, string>();
        /// <summary>
        /// Zip helper objects per connection. DisposeCreateZipFolderObj disposes an entry, nulls it
        /// and removes it.
        /// </summary>
        public static Dictionary<int, CreateZipFile> CreateZipFileObjDic = new Dictionary<int, CreateZipFile>();
        /// <summary>
        /// CallEndTimeFileAccessAPI sends its request only when this is non-empty, and the value is
        /// sent as log_session_id.
        /// </summary>
        public static string ViewerSessionId = String.Empty;
        /// <summary>
        /// One-shot guard. It is set before the end-time request is sent, so a failed request is
        /// not retried, and later calls sleep instead.
        /// </summary>
        public static bool bCalledEndTimeAPI = false;
        //ED-1054 - File Access - Changes - End - Member Variables

        //ED-2159
        public static string FtHostLogFileName = String.Empty;
        /// <summary>
        /// WebSocket log file name. GetWSLogFileName picks it with the same rules that pick the
        /// main log name.
        /// </summary>
        public static string FtHostWSLogFileName = String.Empty;

        //To update the IV details in INI for Crypt
        public static string LanDataIV = String.Empty;
        /// <summary>
        /// Stored in the INI as base64 and kept here as the ASCII text of the decoded bytes, like
        /// LanDataIV.
        /// </summary>
        public static string LanDatayek = String.Empty;

        /// <summary>
        /// FileTransfer unless the decoded connType is 5 (Printer) or 9/10 (CommandLine). The
        /// module selects the mutex name prefix and whether an older CommandLine host is told to
        /// close first.
        /// </summary>
        public static ModuleType HostModule = ModuleType.FileTransfer;   //ED-2427 - RemoteDesktop for MAC - Host - Changes 


        public static readonly object objLock = new object(); //ED-3177 - Windows10 file copy issue - Changes
        public static int iMaxFilePathLength = 248;

        /// <summary>
        /// Values from the Windows version-info structure. Of these constants, only VER_NT_SERVER
        /// is compared, in GetOSName, to tell server editions from workstation editions.
        /// </summary>
        private const int VER_NT_WORKSTATION = 1; 
        private const int VER_NT_DOMAIN_CONTROLLER = 2; 
        private const int VER_NT_SERVER = 3; 
        private const int VER_SUITE_SMALLBUSINESS = 1; 
        private const int VER_SUITE_ENTERPRISE = 2; 
        private const int VER_SUITE_TERMINAL = 16; 
        private const int VER_SUITE_DATACENTER = 128; 
        private const int VER_SUITE_SINGLEUSERTS = 256; 
        private const int VER_SUITE_PERSONAL = 512; 
        private const int VER_SUITE_BLADE = 1024; 

        /// <summary>
        /// Sequential layout with the CSD string marshaled inline as 128 characters, so the managed
        /// struct has the same field order and size as the native OSVERSIONINFOEX that GetVersionEx
        /// fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]

        private struct OSVERSIONINFOEX
        {

            /// <summary>
            /// The native call reads this size field to know which structure version it got, so
            /// GetOSName sets it before calling.
            /// </summary>
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public Int16 wServicePackMajor;
            public Int16 wServicePackMinor;
            public Int16 wSuiteMask;
            /// <summary>
            /// Holds the workstation, domain controller or server code; GetOSName compares it only
            /// with VER_NT_SERVER.
            /// </summary>
            public byte wProductType;
            public byte wReserved;

        }

        /// <summary>
        /// Native version query. The bool result is not checked, so on failure the struct keeps its
        /// zeroed fields.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        /// <summary>
        /// Combines Environment.OSVersion (platform, major and minor) with wProductType from
        /// GetVersionEx to name the OS. For example, NT 6.1 with wProductType 3 gives "Windows
        /// Server 2008 R2", and any other product type gives "Windows 7". Combinations not listed
        /// return "UNKNOWN". OnStartup compares the result with "Windows XP".
        /// </summary>
        public static string GetOSName()
        {
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            OperatingSystem os = Environment.OSVersion;


            // The size must be assigned before the call, or the native function cannot tell which
            // structure it was given.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX)); 
            // Any exception from the native call is swallowed. wProductType then stays 0, which is
            // not VER_NT_SERVER, so the checks below pick the workstation names.
            try
            {
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception ex)
            {

            }

            // Returned when no platform and version case below matches, for example NT 6.4 or any
            // major version other than 3, 4, 5, 6 and 10.
            String osName = "UNKNOWN"; 
            switch(os.Platform)
            { 
                // Win9x family: the OS is told apart by minor version alone (0, 10 or 90).
                case PlatformID.Win32Windows: 
                    { 
                        switch (os.Version.Minor) 
                        { 
                            case 0: osName = "Windows 95"; 
                                break; 
                            case 10:
                                if (os.Version.Revision.ToString() == "2222A")
                                    osName = "Windows 98 Second Edition"; 
                                else osName = "Windows 98"; 
                                break; 
                            case 90: osName = "Windows Me"; 
                                break; 
                        } 
                        break; 
                    } 
               // NT family: the major version selects the group, and for 5.2 and 6.x wProductType
               // then separates server from workstation.
               case PlatformID.Win32NT: 
                    { 
                        switch(os.Version.Major) 
                        { 
                            case 3: osName = "Windows NT 3.51"; 
                                break; 
                            case 4: osName = "Windows NT 4.0"; 
                                break; 
                            case 5: 
                            if(os.Version.Minor == 0) 
                            {       // Version is 5.0.x 
                                osName = "Windows 2000"; 
                            } 
                            else
                            { 
                                if(os.Version.Minor == 1)  //Version is 5.1.x  
                                { 
                                    osName = "Windows XP"; 
                                } 
                                else
                                { 
                                    // Version 5.2 is reported as the server name only when
                                    // wProductType equals VER_NT_SERVER; otherwise it is reported
                                    // as XP, which matches the XP check in OnStartup.
                                    if(os.Version.Minor == 2)  {  // Version is 5.2.x 
                                        try
                                        {
                                            if (osVersionInfo.wProductType == VER_NT_SERVER)
                                                osName = "Windows Server 2003";
                                            else
                                                osName = "Windows XP";
                                        }
                                        catch (Exception ex)
                                        {
                                            osName = "Windows XP";
                                        }
                                    } 
                            } 
                            } 
                            break; 
                        // Major 6 covers minors 0 to 3, each with a server and a workstation name;
                        // a higher minor leaves "UNKNOWN".
                        case 6: 
                            if(os.Version.Minor == 0)
                            { 
                                try
                                {
                                    if (osVersionInfo.wProductType == VER_NT_SERVER)
                                        osName = "Windows Server 2008";
                                    else
                                        osName = "Windows Vista";
                                }
                                catch (Exception ex)
                                {
                                    osName = "Windows Vista";
                                }
                            } 
                            else
                            { 
                                if(os.Version.Minor == 1) 
                                { 
                                    try
                                    {
                                        if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            osName = "Windows Server 2008 R2";
                                        else
                                            osName = "Windows 7";
                                    }
                                    catch (Exception ex)
                                    {
                                        osName = "Windows 7";
                                    }
                                } 
                                else
                                { 
                                    if(os.Version.Minor == 2) 
                                    { 
                                        try
                                        {
                                            if (osVersionInfo.wProductType == VER_NT_SERVER)
                                                osName = "Windows Server 2012";
                                            else
                                                osName = "Windows 8";
                                        }
                                        catch (Exception ex)
                                        {
                                            osName = "Windows 8";
                                        }
                                    } 
                                    else
                                    { 
                                        if (os.Version.Minor == 3)
                                        { 
                                            try
                                            {
                                                if (osVersionInfo.wProductType == VER_NT_SERVER)
                                                    osName = "Windows Server 2012 R2";
                                                else
                                                    osName = "Windows 8.1";
                                            }
                                            catch (Exception ex)
                                            {
                                                osName = "Windows 8.1";
                                            }
                                        } 
                                    } 
                            } 
                            } 

                            break; 
                        // Major 10 is named without looking at wProductType, so server builds
                        // reporting 10 get the same name.
                        case 10:
                            {
                                osName = "Windows 10";
                                break;
                            }
                        }
                        break;
                    } 
        } 
            return osName; 
    } 

       
        /// <summary>
        /// For decrypting the password - encrypted from C# code using Aes
        /// </summary>
        /// <param name="encryptedHostkey"></param>
        /// <returns></returns>
        public static string AesHostKeyDecrypt(string encryptedHostkey)
        {
            //ED-2159
            System.Text.Encoding ascii = System.Text.Encoding.ASCII;
            // The input is encoded to UTF-16 and converted to ASCII, which replaces each non-ASCII
            // character with '?'. That character is not valid base64, so such input makes the
            // decoding below throw and the method return an empty string.
            System.Text.Encoding unicode = System.Text.Encoding.Unicode;

            //ED-2166 -- First Convert the Unicode string having non ASCII character to byte 
            byte[] unicodeBytes = unicode.GetBytes(encryptedHostkey);

            // Perform the conversion from Unicode to ASCII returns ASCII byte ARRAY
            byte[] asciiBytes = Encoding.Convert(unicode, ascii, unicodeBytes);

            //For converting the ASCII bytes to char array
            char[] asciiChars = new char[ascii.GetCharCount(asciiBytes, 0, asciiBytes.Length)];

            //Convert ACII Bytes Array to char array
            ascii.GetChars(asciiBytes, 0, asciiBytes.Length, asciiChars, 0);

            // From here the input contains only ASCII characters.
            encryptedHostkey = new string(asciiChars);

            // Returned unchanged when the input is empty or when any step inside the try throws;
            // the exception is logged.
            string decryptstring = string.Empty;
            if (!string.IsNullOrEmpty(encryptedHostkey))
            {
                try
                {
                    // The ciphertext arrives as base64; invalid text throws FormatException, which
                    // the catch below handles.
                    byte[] cipherbyte = Convert.FromBase64String(encryptedHostkey);

                    // Key and IV are fixed ASCII literals. AES requires a 16, 24 or 32-byte key
                    // and a 16-byte IV, so changing their lengths makes CreateDecryptor throw.
                    byte[] AESKey = Encoding.ASCII.GetBytes("REPLACE_WITH_32_BYTE_AES_KEY____");
                    byte[] AESIV = Encoding.ASCII.GetBytes("REPLACE_WITH_IV_");

                    byte[] org;

                    // ED-1211 - Suite LAN password issue - System.AggregateException error
                    using (AesCryptoServiceProvider aesCryptoServiceProvider = new AesCryptoServiceProvider())
                    {
                        // AesCryptoServiceProvider defaults to CBC mode with PKCS7 padding, so the
                        // padding is checked and removed as the stream is read.
                        ICryptoTransform cryptoTransform = aesCryptoServiceProvider.CreateDecryptor(AESKey, AESIV);

                        using (MemoryStream memoryStream = new MemoryStream(cipherbyte))
                        {
                            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Read))
                            {
                                // The buffer is as long as the ciphertext, which the unpadded
                                // plaintext never exceeds. The Read result is ignored, and the
                                // unfilled tail stays zero.
                                byte[] cipher = new byte[cipherbyte.Length];

                                cryptoStream.Read(cipher, 0, cipher.Length);
                                // Copies the buffer, zero tail included; the trailing zeros are
                                // trimmed after decoding.
                                org = cipher.ToArray<byte>();
                            }
                        }
                    }
                    // Example: 16 cipher bytes holding a 5-character key give a 16-byte buffer
                    // with 11 trailing zero bytes, which TrimEnd removes to leave the 5
                    // characters.
                    decryptstring = Encoding.ASCII.GetString(org, 0, org.Length).TrimEnd(new char[] { '\0' });
                }
                catch(Exception ex)
                {
                    // Failures are logged, and the empty result is returned instead of an
                    // exception.
                    RPCFTLog.WriteLogFile("Exception @ AesHostKeyDecrypt [" + ex.ToString() + "]");
                }
            }
            return decryptstring;
        }
        /// <summary>
        /// Despite its name, it only base64-decodes the text and reads the bytes as UTF-8; for
        /// example, "NTAwMA==" gives "5000". Invalid base64 throws FormatException to the caller,
        /// and OnStartup calls it without a guard for most arguments.
        /// </summary>
        public void DecryptPasswords(string encPwd, ref string decPwd)
        {
            byte[] UTF8byte = Convert.FromBase64String(encPwd);
            decPwd = Encoding.UTF8.GetString(UTF8byte);
        }

        /// <summary>
        /// Logs unhandled exceptions of the UI dispatcher.
        /// </summary>

        void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the WPF dispatcher running instead of ending the
            // application. If logging itself throws, the event stays unhandled.
            try
            {
                RPCFTLog.WriteLogFile("Application_DispatcherUnhandledException [" + e.Exception.ToString() + "]");

                // Without this line WPF treats the exception as fatal after this handler returns.
                e.Handled = true;
            }
            catch (Exception ioe)
            {
                RPCFTLog.WriteLogFile("Exception @ Application_DispatcherUnhandledException [" + ioe.ToString() + "]");
            }
        }

        /// <summary>
        /// Subscribes three logging handlers: AppDomain, unobserved task and the application's
        /// dispatcher. OnStartup runs it on a short-lived STA thread; it only subscribes and then
        /// returns.
        /// </summary>
        private void SetupUnhandledExceptionHandling()
        {
            try
            {
                // Catch exceptions from all threads in the AppDomain.
                AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
                    ShowUnhandledException(args.ExceptionObject as Exception, "AppDomain.CurrentDomain.UnhandledException", false);

                // Catch exceptions from each AppDomain that uses a task scheduler for async operations.
                TaskScheduler.UnobservedTaskException += (sender, args) =>
                    ShowUnhandledException(args.Exception, "TaskScheduler.UnobservedTaskException", false);

                // Catch exceptions from a single specific UI dispatcher thread.
                this.Dispatcher.UnhandledException += (sender, args) =>
                {
                    // If we are debugging, let Visual Studio handle the exception and take us to the code that threw it.
                    if (!Debugger.IsAttached)
                    {
                        // When a debugger is attached the exception is left unhandled, so the
                        // debugger stops at the throwing code; otherwise the dispatcher keeps
                        // running.
                        args.Handled = true;
                        ShowUnhandledException(args.Exception, "Dispatcher.UnhandledException", true);
                    }
                };
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("SetupUnhandledExceptionHandling  [" + ex.ToString() + "]");
            }

        }

        /// <summary>
        /// Only logs the exception text; the type label and the shutdown flag are not used.
        /// </summary>
        void ShowUnhandledException(Exception e, string unhandledExceptionType, bool promptUserForShutdown)
        {
            RPCFTLog.WriteLogFile("Application Unhandled exception  [" + e.ToString() + "]");
        }


        /// <summary>
        /// Runs the whole startup sequence. Product detection comes first, then the INI flags and
        /// log names, then argument decoding, then, in the 8+ argument path only, the
        /// single-instance handling.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Clears cached culture data before anything else formats or parses text.
            SetCultureInfo();

            // To get parent module name
            string strModulename = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            // Takes the part after the last backslash, so the full module path reduces to the
            // executable's file name.
            string Filename = strModulename.Substring(strModulename.LastIndexOf('\\') + 1);

            // Path INI, read once for the data path; objIni is reassigned below.
            IniFile objIni = new IniFile("Path.INI");
            // Enterprise Changes - To store data path 
            dataPath = objIni.Read("path", "Path");

            // The product is chosen by comparing the executable name in lower case. A name that
            // matches no branch leaves Productname empty, and then no mutex prefix below matches.
            if (Filename.ToLower() == "rpchelpdeskfthost.exe")
            {
                Productname = "Helpdesk";
            }
            else if (Filename.ToLower() == "branovo.exe")
            {
                Productname = "JALVERA";
            }

            //ED-517 - Changes - Start
            else if (Filename.ToLower() == "rdfthost.exe" || Filename.ToLower() == "rdcmdhost.exe")
            {
                Productname = "RD";

                // The remote-desktop executables also switch ProductInfo, which the rest of the
                // program reads for naming and images.
                ProductInfo.Name = "RemoteDesktop";
                ProductInfo.ImagePrefix = "RD";
                ProductInfo.ProductType = ProductTypeEnum.RemoteDesktop;
            }
            //ED-517 - Changes - End

            //ED-517 - RemoteDesktop - Ota - Enhancement
            else if (Filename.ToLower() == "rpcotafthost.exe")
            {
                Productname = "RPCOTA";
            }

            // ED-1054 - File Access - Changes - Start - To Check fileaccesshost name
            else if (Filename.ToLower() == "elneno.exe")
            {
                Productname = "JALVERA";
                // File-access mode changes the log names, adds "_FA" to the session key and the
                // mutex name, and enables zip cleanup and the end-time request.
                bIsFileAccess = true;//To Check whether FT or file Access
            }
            else if (Filename.ToLower() == "rpcotafileaccesshost.exe")
            {
                Productname = "RPCOTA";
                bIsFileAccess = true;//To Check whether FT or file Access
            }
            else if (Filename.ToLower() == "rdfileaccesshost.exe")
            {

                Productname = "RD";
                bIsFileAccess = true;//To Check whether FT or file Access

                ProductInfo.Name = "RemoteDesktop";
                ProductInfo.ImagePrefix = "RD";
                ProductInfo.ProductType = ProductTypeEnum.RemoteDesktop;
            }
            // ED-1054 - File Access - Changes - End - To Check fileaccesshost name

            System.String[] args = e.Args;

            // This count decides which parsing branch below runs.
            NoOfArguements = e.Args.Length;

            // From here every read and write goes to the settings INI, including the one-shot
            // values that are cleared after reading.
            objIni = new IniFile("JALVERASettings.ini");

            //ED-1244-1372 - To set TestingLogEnable variable from JALVERASettings.ini
            if (objIni.Read("debugftlog", "General Settings") == "1")
            {
                // Enabled only by the exact value "1"; the flag gates the extra OS logging in the
                // 0/1 argument path.
                TestingLogEnable = true;
            }

            // To selectively enable multiple log creation 
            var createMulLog = objIni.Read("createdebugftlog", "General Settings");
            if (createMulLog == "1")
            {
                CreateMultipleLogEnable = true;
            }

            // EventPrefix must be applied before the log names are built, because GetLogFileName
            // and GetWSLogFileName start the names with ProductInfo.PrefixForGlobalEvents.
            var str_prefix = objIni.Read("EventPrefix", "General Settings");
            if (!string.IsNullOrEmpty(str_prefix))
            {
                ProductInfo.PrefixForGlobalEvents = str_prefix;
            }

            #region Display Theme color
            // ED-4239 - Support Manage device color theme changes
            ThemeListener.GetInstance.ApplyThemeFromIni();
            #endregion

            // Both names are set before the first WriteLogFile call below, so startup messages go
            // to the file chosen for this connection type.
            FtHostLogFileName = GetLogFileName(Filename, e.Args); //ED-2159
            FtHostWSLogFileName = GetWSLogFileName(Filename, e.Args); //ED-2159

            // First log line of the session; it records only the number of arguments.
            RPCFTLog.WriteLogFile("***** Host FT Started - NOA : " + NoOfArguements + "*****");

            RPCFTLog.WriteLogFile("EventPrefix  : [ " + str_prefix + " ]");

            // Overrides the built-in default with the INI value.
            ProductVersion = objIni.Read("ProductVersion", "General Settings");
            RPCFTLog.WriteLogFile("ProductVersion : " + ProductVersion);

            // Only the argument count is appended to this log text; the argument values are not
            // logged.
            String Commdpara = "Host Command Line Para : ";

            // To restart host 
            try
            {
                // Rebuilds the launch command by joining the arguments with single spaces; for
                // example, {"a","b","c"} gives "a b c". It is kept so the host can be restarted
                // with the same parameters.
                for (int iCountCommandLineArgs = 0; iCountCommandLineArgs < NoOfArguements; iCountCommandLineArgs++)
                {
                    if (string.IsNullOrEmpty(FtLaunchCmd))
                    {
                        FtLaunchCmd = e.Args[iCountCommandLineArgs].ToString();
                    }
                    else
                    {
                        FtLaunchCmd = FtLaunchCmd + " " + e.Args[iCountCommandLineArgs].ToString();
                    }
                }

                Commdpara += "[" + NoOfArguements + " argument(s)]";
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ Commdpara : " + ex.ToString());
            }

            RPCFTLog.WriteLogFile(Commdpara);

            // With 0 or 1 argument the parameters come from the INI, and only when the OS name is
            // "Windows XP"; on other systems nothing is parsed here.
            if (NoOfArguements == 0 || NoOfArguements == 1)
            {
                if (TestingLogEnable == true)
                    RPCFTLog.WriteLogFile("OS: " + App.GetOSName().Trim());

                // GetOSName runs again for this comparison instead of reusing the result logged
                // above.
                if (App.GetOSName().Trim() == "Windows XP")
                {
                    if (TestingLogEnable == true)
                        RPCFTLog.WriteLogFile("XP");

                    // Read once: the value is then overwritten with a space, so a later launch
                    // does not reuse the stored parameters.
                    String strDecArgs = objIni.Read("Cmd", "XPCmdline");
                    objIni.Write("Cmd", " ", "XPCmdline");
                    // Tokens are split on spaces and token 0 is skipped. Tokens 1 to 8 correspond
                    // to arguments 0 to 7 of the 8+ argument path, and an optional token 9 holds
                    // bestProxy.
                    string[] args1 = strDecArgs.Split(' ');
                    if (args1.Length >= 9)
                    {
                        DecryptPasswords(args1[1].ToString(), ref IP);


                        string temp_port = string.Empty;
                        DecryptPasswords(args1[2].ToString(), ref temp_port);
                        // Convert.ToInt32 throws on non-numeric text, and no guard catches it
                        // here.
                        port = Convert.ToInt32(temp_port);

                        string isServerStr = string.Empty;
                        DecryptPasswords(args1[3].ToString(), ref isServerStr);
                        if (Convert.ToInt32(isServerStr) == 1)
                            IsServer = true;
                        else
                            IsServer = false;

                        string temp_connType = string.Empty;
                        DecryptPasswords(args1[4].ToString(), ref temp_connType);

                        // This path accepts connType 1, 2, 3 and 5 only; any other value,
                        // including 4, becomes 0.
                        if (Convert.ToInt32(temp_connType) == 1)
                            connType = 1;
                        else if (Convert.ToInt32(temp_connType) == 2)
                            connType = 2;
                        else if (Convert.ToInt32(temp_connType) == 3)
                            connType = 3;
                        else if (Convert.ToInt32(temp_connType) == 5)
                            connType = 5;
                        else
                            connType = 0;

                        // The port offset is skipped only for connType 3.
                        if (port != 0 && connType != 3)
                            port = port + 33;

                        DecryptPasswords(args1[5].ToString(), ref username);

                        DecryptPasswords(args1[6].ToString(), ref HostMacID);

                        DecryptPasswords(args1[7].ToString(), ref hostdesc);

                        // The host key is AES-encrypted rather than only base64-encoded, so it
                        // goes through AesHostKeyDecrypt.
                        hostkey = AesHostKeyDecrypt(args1[8].ToString());

                        // ED-2893 - JALVERA is not updating the TargetBestProxy 
                        if (args1.Length > 9)
                        {
                            DecryptPasswords(args1[9].ToString(), ref bestProxy);
                        }

                        //ED-901 
                        string strSerType = objIni.Read("ServiceType", "General Settings");
                        if (strSerType.Trim() == "2")
                        {
                            //ED-1318 - Cross Version Support - Based on the token type(unattended/instant), reading the respective proxy topic 
                            proxyTopic = objIni.Read("HostPT", objIni.Read("Username", "RegSettings"));
                            token = objIni.Read("HostAT", objIni.Read("Username", "RegSettings"));
                        }
                        else if (strSerType.Trim() == "1")
                        {
                            proxyTopic = objIni.Read("HostPT", "RegSettings Instant");
                            token = objIni.Read("HostAT", "RegSettings Instant");
                        }
                        else if (strSerType.Trim() == "3")
                        {
                            try
                            {
                                // ED-1318 Enviroment run 
                                Convert.ToInt64(username);

                                proxyTopic = objIni.Read("HostPT", "RegSettings Instant");
                                token = objIni.Read("HostAT", "RegSettings Instant");
                            }
                            catch (Exception ex)
                            {
                                //ED_1318 Enviroment run
                                proxyTopic = objIni.Read("HostPT", objIni.Read("Username", "RegSettings"));
                                token = objIni.Read("HostAT", objIni.Read("Username", "RegSettings"));
                            }
                        }

                        // An empty topic is only logged; startup continues.
                        if (proxyTopic == string.Empty)
                            RPCFTLog.WriteLogFile("Proxy topic not found");
                    }
                }
            }


            // Exactly four arguments give address, port, server flag and connType. Here an unknown
            // connType becomes 9, and no remapping or mutex step follows. Five to seven arguments
            // take neither branch, so nothing is parsed.
            if (NoOfArguements == 4)
            {
                DecryptPasswords(args[0].ToString(), ref IP);

                string temp_port = string.Empty;
                DecryptPasswords(args[1].ToString(), ref temp_port);
                port = Convert.ToInt32(temp_port);

                string isServerStr = string.Empty;
                DecryptPasswords(args[2].ToString(), ref isServerStr);
                if (Convert.ToInt32(isServerStr) == 1)
                    IsServer = true;
                else
                    IsServer = false;

                string temp_connType = string.Empty;
                DecryptPasswords(args[3].ToString(), ref temp_connType);
                if (Convert.ToInt32(temp_connType) == 1)
                    connType = 1;
                else if (Convert.ToInt32(temp_connType) == 2)
                    connType = 2;
                else if (Convert.ToInt32(temp_connType) == 3)
                    connType = 3;
                else if (Convert.ToInt32(temp_connType) == 0)
                    connType = 0;
                else
                    connType = 9;   

                // The same offset rule as the other paths: add 33 unless connType is 3.
                if (port != 0 && connType != 3)
                    port = port + 33;
            }
            else if (NoOfArguements >= 8)//
            {
                // Eight or more arguments: 0 address, 1 port, 2 server flag, 3 connType, 4
                // username, 5 host MAC id, 6 host description, 7 AES host key, then optional
                // extras.
                DecryptPasswords(args[0].ToString(), ref IP);

                string temp_port = string.Empty;
                DecryptPasswords(args[1].ToString(), ref temp_port);
                port = Convert.ToInt32(temp_port);

                string isServerStr = string.Empty;
                string temp_connType = string.Empty;
                // Both values are decoded before the checks, because server flag 2 has an effect
                // only together with connType 1 or 2.
                DecryptPasswords(args[2].ToString(), ref isServerStr);
                DecryptPasswords(args[3].ToString(), ref temp_connType);

                // Server flag meanings: 1 marks a server, 2 with connType 1 or 2 turns off the
                // free-space check, 3 and 4 mark drag and drop, and 5 to 8 mark copy and paste.
                // IsServer stays false for every value except 1.
                if (Convert.ToInt32(isServerStr) == 1)
                    IsServer = true;
                else if ((Convert.ToInt32(isServerStr) == 2) && (Convert.ToInt32(temp_connType) == 1 || Convert.ToInt32(temp_connType) == 2))
                {
                    // With flag 2 and any other connType, this branch is not taken; since no later
                    // branch matches 2 either, the final else runs.
                    CheckForInsufficientSpace = false;
                }
                // Drag and Drop Changes 
                else if (Convert.ToInt32(isServerStr) == 3) /*To Identify DragAndDrop From Win Viewer*/
                {
                    isDragAndDrop = true;
                    RPCFTLog.WriteLogFile("Drag and drop windows");
                }
                else if (Convert.ToInt32(isServerStr) == 4) /*To Identify DragAndDrop From mac Viewer*/
                {
                    isDragAndDrop = true;
                    RPCFTLog.WriteLogFile("Drag and drop mac");
                }

                else if (Convert.ToInt32(isServerStr) == 5) /*To Identify Copy and Paste From mac Viewer*/
                {
                    bCopyPaste = true;
                    RPCFTLog.WriteLogFile("Copy and Paste Mac");
                }

                else if (Convert.ToInt32(isServerStr) == 6) /*To Identify Copy and Paste From windows Viewer*/
                {
                    bCopyPaste = true;
                    RPCFTLog.WriteLogFile("Copy and Paste Windows");
                }
               else if (Convert.ToInt32(isServerStr) == 7) /*To Identify Copy and Paste From mac Viewer*/
                {
                    bCopyPaste = true;
                    RPCFTLog.WriteLogFile("Copy and Paste Mac");
                }

                else if (Convert.ToInt32(isServerStr) == 8) /*To Identify Copy and Paste From windows Viewer*/
                {
                    bCopyPaste = true;
                    RPCFTLog.WriteLogFile("Copy and Paste Windows");
                }
                else
                    IsServer = false;

                // Mapping in this path: 0 and 4 both become 4, while 1, 2, 3, 5, 9, 10 and 13 are
                // kept. Any other value becomes 0.
                if (Convert.ToInt32(temp_connType) == 1)
                    connType = 1;
                else if (Convert.ToInt32(temp_connType) == 2)
                    connType = 2;
                else if (Convert.ToInt32(temp_connType) == 3)
                    connType = 3;
                else if (Convert.ToInt32(temp_connType) == 4)
                    connType = 4;
                else if (Convert.ToInt32(temp_connType) == 0)
                    connType = 4;
                else if (Convert.ToInt32(temp_connType) == 5)
                    connType = 5;
                else if (Convert.ToInt32(temp_connType) == 9)
                    connType = 9;
                else if (Convert.ToInt32(temp_connType) == 10)
                    connType = 10;
                //ED-3424 - Automation Demo release 2
                else if (Convert.ToInt32(temp_connType) == 13)
                    connType = 13;
                else
                    connType = 0;

                // The offset is applied before 9 and 10 are remapped. For example, port 4000 with
                // connType 9 becomes 4033, and connType is then changed to 3.
                if (port != 0 && connType != 3)
                    port = port + 33;

                DecryptPasswords(args[4].ToString(), ref username);

                DecryptPasswords(args[5].ToString(), ref HostMacID);

                DecryptPasswords(args[6].ToString(), ref hostdesc);

                // The host key sits at index 7 in this path, one lower than in the XP token list,
                // which begins with an extra token.
                hostkey = AesHostKeyDecrypt(args[7].ToString());
                // Extras depend on the count: nine arguments put bestProxy at index 8; ten put
                // unicode at 8 and viewerMacId at 9; eleven or more also put bestProxy at 10.
                if (NoOfArguements > 8)
                {
                    if (NoOfArguements > 9)
                    {
                        unicode = args[8].ToString(); //args is fixed
                        RPCFTLog.WriteLogFile("Unicode: " + unicode);

                        // Not decoded, unlike most other fields; the mutex name and the websocket
                        // INI section use this raw text.
                        viewerMacId = args[9].ToString();

                        //ED-2893 - JALVERA is not updating the TargetBestProxy 
                        if (NoOfArguements >= 11)
                        {
                            DecryptPasswords(args[10].ToString(), ref bestProxy);
                        }
                    }                      
                    else
                    {
                        //ED-2893 - JALVERA is not updating the TargetBestProxy 
                        DecryptPasswords(args[8].ToString(), ref bestProxy);
                    }
                }
               
                RPCFTLog.WriteLogFile("best Proxy: " + bestProxy);
                //ED-958
                if (string.IsNullOrEmpty(bestProxy))
                {
                    // Without a supplied proxy a fixed default host name is used, so bestProxy is
                    // never empty after this point.
                    bestProxy = "default-proxy.example";
                }

                //ED-901
                string strSerType = objIni.Read("ServiceType", "General Settings");
                if (strSerType.Trim() == "2")
                {
                    //ED-1318 - Cross Version Support - Based on the token type(unattended/instant), reading the respective proxy topic 
                    proxyTopic = objIni.Read("HostPT", objIni.Read("Username", "RegSettings"));
                    token = objIni.Read("HostAT", objIni.Read("Username", "RegSettings"));

                }
                else if (strSerType.Trim() == "1")
                {
                    proxyTopic = objIni.Read("HostPT", "RegSettings Instant");
                    token = objIni.Read("HostAT", "RegSettings Instant");
                }
                else if (strSerType.Trim() == "3")
                {
                    try
                    {
                        // ED-1318 Enviroment run 
                        Convert.ToInt64(username);

                        proxyTopic = objIni.Read("HostPT", "RegSettings Instant");
                        token = objIni.Read("HostAT", "RegSettings Instant");

                        RPCFTLog.WriteLogFile("FT host launching for Instant [" + username + "]");
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("FT host launching for unattended" + ex.ToString());
                        // ED_1318 Enviroment run
                        proxyTopic = objIni.Read("HostPT", objIni.Read("Username", "RegSettings"));
                        token = objIni.Read("HostAT", objIni.Read("Username", "RegSettings"));
                    }
                }

                if (proxyTopic == string.Empty)
                    RPCFTLog.WriteLogFile("Proxy topic not found");


                // Logged before the 9, 10 and 13 remapping below, so the log shows the value as
                // decoded.
                RPCFTLog.WriteLogFile("conn type : " + connType.ToString());

                if (connType == 1)
                    RPCFTLog.WriteLogFile("Viewer LAN");
                else if (connType == 2)
                    RPCFTLog.WriteLogFile("Viewer TCP");
                else if (connType == 3)
                    RPCFTLog.WriteLogFile("Suite LAN");
                else if (connType == 4)
                    RPCFTLog.WriteLogFile("Suite TCP");
                // Printer Changes 
                else if (connType == 5)
                {
                    RPCFTLog.WriteLogFile("Printer TCP");
                    // Printer sessions switch the module, which changes the mutex prefix.
                    HostModule = ModuleType.Printer;
                }

                //ED-517 - Changes - RemoteDesktop
                // ConnType 9 and 10 are for CommandLine only,For CMD type Initialize HostModule corresponding module
                else if (connType == 9)
                {
                    RPCFTLog.WriteLogFile("CMD LAN");
                    // Command-line sessions keep the transport meaning: 9 runs over LAN (3) and 10
                    // over TCP (4).
                    connType = 3;
                    HostModule = ModuleType.CommandLine;
                }
                else if (connType == 10)
                {
                    RPCFTLog.WriteLogFile("CMD TCP");
                    connType = 4;
                    HostModule = ModuleType.CommandLine;
                }
                //ED-3424 - Automation Demo release 2
                else if (connType == 13)
                {
                    // SendTo sessions always use TCP and run the host flow with isSendTo set.
                    connType = 4; //Host for Send To should be TCP connection
                    App.isSendTo = true;//isSendTo is used to seperate SendTo vs Host flow
                    RPCFTLog.WriteLogFile(string.Format("SendTo -> isSendTo : {0}", isSendTo));
                }

                // ED-1054 - File Access - To check fileaccesshost connection
                if (bIsFileAccess)
                {
                    RPCFTLog.WriteLogFile("File Access TCP");
                }

                //ED-2427 - RemoteDesktop for MAC - Host - To get HostOsUser And HostOsPass in 0-based index
                if (HostModule == ModuleType.CommandLine && NoOfArguements >= 13)
                {
                    DecryptPasswords(args[11].ToString(), ref hostOSUser);
                    DecryptPasswords(args[12].ToString(), ref hostOSPass);
                }

                // To fetch the IV and yak 
                byte[] ivbytes = Convert.FromBase64String(objIni.Read("LanDataIV", "General Settings"));
                LanDataIV = Encoding.ASCII.GetString(ivbytes);

                byte[] yekbytes = Convert.FromBase64String(objIni.Read("LANDataYek", "General Settings"));
                LanDatayek = Encoding.ASCII.GetString(yekbytes);


                // ED-2439 - Support for legacy Websocket - ini read and reset to check whether to use old websocket
                if (!string.IsNullOrEmpty(viewerMacId))
                {
                    // The legacy-websocket flag is stored per viewer, in the section named by
                    // viewerMacId.
                    string useOldWebsocketValue = objIni.Read("UseOldWebsocket", viewerMacId);
                    RPCFTLog.WriteLogFile("use_old_websocket : " + useOldWebsocketValue);
                    if (useOldWebsocketValue == "1")
                    {
                        bUseOldWebsocket = true;
                    }

                    // The flag is cleared after it is read, so it applies to this one launch only.
                    objIni.Write("UseOldWebsocket", string.Empty, viewerMacId);
                }

                // Certificate validation is bypassed when cv is set to anything other than "1".
                string cv = objIni.Read("cv", "General Settings");
                if (!string.IsNullOrEmpty(cv) && cv != "1")
                {
                    bByPassCertificateValidation = true;
                }
                
                // To Close Existing Process
                try
                {
                    Process currentprocess = Process.GetCurrentProcess();
                    // ED-1054 - File Access - To get the process id of FileAccess fthost - to handle ws close correctly while stoping hosts
                    fileaccessprocessid = currentprocess.Id;
                    RPCFTLog.WriteLogFile("fthost processid : " + fileaccessprocessid);

                    // Session key of this process, from its own arguments; other host processes
                    // are compared against it.
                    string uniqueid = GetUniqueID(args);

                    // Checks every process with the same executable name, skipping this one by id.
                    foreach (Process currentprocessbyname in Process.GetProcessesByName(currentprocess.ProcessName))
                    {
                        if (currentprocess.Id != currentprocessbyname.Id) // Current process is same as exe not window/page name
                        {
                            // The other process's arguments are rebuilt from its command line
                            // through WMI, so they follow the same index layout.
                            var tmpcmdarg = GetCommandLineArgs(currentprocessbyname, Filename, strModulename);

                            {
                                string tmpuniqueid = GetUniqueID(tmpcmdarg);

                                // An older process is ended only when both keys are non-empty and
                                // equal. A key made only of a suffix such as "_FA" counts as
                                // non-empty here.
                                if ((!string.IsNullOrEmpty(uniqueid) && !string.IsNullOrEmpty(tmpuniqueid)) && (uniqueid == tmpuniqueid))
                                {
                                    // This is same session - Close older host
                                    RPCFTLog.WriteLogFile("Close Existing Process");

                                    //ED-2427 - RemoteDesktop for MAC - Host - To send the HOST_CLOSED message to the popup
                                    if (HostModule == ModuleType.CommandLine)
                                    {
                                        SendHostClosetoPopup();
                                    }

                                    // Kill is followed by a wait of at most 2000 ms before startup
                                    // continues; the wait's result is not checked.
                                    currentprocessbyname.Kill();
                                    RPCFTLog.WriteLogFile("Close Existing Process Wait for Exit");
                                    currentprocessbyname.WaitForExit(2000);// Some times Waitforexit call not guarenting close of process, so added delay of atleast 2 sec
                                    RPCFTLog.WriteLogFile("Closed Existing Process");
                                }
                            }
                        }
                    }
                }
                catch (Exception e1)
                {
                    RPCFTLog.WriteLogFile("E @ Closing Existing Process : " + e1.ToString());
                }


                //ED-1054 - File Access - To handle the WebSocket object properly before app exit
                Thread mythread = new Thread(new ThreadStart(SetupUnhandledExceptionHandling));
                mythread.SetApartmentState(ApartmentState.STA);
                mythread.Start();

                //ED-517 - Changes - RemoteDesktop - To Add Mutex name to differentiate host for suite and viewer
                string mutexname = string.Empty;
                // The mutex name is "Global\\" plus a prefix chosen by module and product, then
                // viewerMacId, "_" and HostMacID. For example, file transfer for RD with viewer
                // "V1" and host "H1" gives "Global\\RDFTHOSTV1_H1".
                if (HostModule == ModuleType.FileTransfer)
                {
                    if (Productname == "Helpdesk")
                    {
                        mutexname = "Global\\RPCHDFTHOST" + viewerMacId + "_" + HostMacID;
                    }
                    else if (Productname == "JALVERA")
                    {
                        mutexname = "Global\\BRANOVO" + viewerMacId + "_" + HostMacID;
                    }
                    // ED-517 -Remote Desktop
                    else if (Productname == "RD")
                    {
                        mutexname = "Global\\RDFTHOST" + viewerMacId + "_" + HostMacID;
                    }
                    else if (Productname == "RPCOTA") //ED-517 -Remote Desktop - RemoteDesktop - OTA - Enhancement Changes 
                    {
                        mutexname = "Global\\RPCOTAFTHOST" + viewerMacId + "_" + HostMacID;
                    }
                }
                else if (HostModule == ModuleType.Printer)
                {
                    if (Productname == "Helpdesk")
                    {
                        mutexname = "Global\\PRINTRPCHDFTHOST" + viewerMacId + "_" + HostMacID;
                    }
                    else if (Productname == "JALVERA")
                    {
                        mutexname = "Global\\PRINTBRANOVO" + viewerMacId + "_" + HostMacID;
                    }
                    // ED-517 -Remote Desktop
                    else if (Productname == "RD")
                    {
                        mutexname = "Global\\PRINTRDFTHOST" + viewerMacId + "_" + HostMacID;
                    }
                    else if (Productname == "RPCOTA") //ED-517 -Remote Desktop - RemoteDesktop - OTA - Enhancement Changes 
                    {
                        mutexname = "Global\\PRINTRPCOTAFTHOST" + viewerMacId + "_" + HostMacID;
                    }
                }
                else if (HostModule == ModuleType.CommandLine)//ED-517 -Remote Desktop - To update the Mutex name for CMD
                {
                    if (Productname == "Helpdesk")
                    {
                        mutexname = "Global\\RPCHDFTCMDHOST" + viewerMacId + "_" + HostMacID;
                    }
                    else if (Productname == "JALVERA")
                    {
                        mutexname = "Global\\RPCFTCMDHOST" + viewerMacId + "_" + HostMacID;
                    }
                    // ED-517 -Remote Desktop
                    else if (Productname == "RD")
                    {
                        mutexname = "Global\\RDFTCMDHOST" + viewerMacId + "_" + HostMacID;
                    }
                    else if (Productname == "RPCOTA") //ED-517 -Remote Desktop - RemoteDesktop - OTA - Enhancement Changes 
                    {
                        mutexname = "Global\\RPCOTAFTCMDHOST" + viewerMacId + "_" + HostMacID;
                    }

                }

                // ED-1054 - File Access - For handling filaccess fthost suites should be searched in another mutex
                if (bIsFileAccess)
                {
                    // File-access hosts use a separate name, so a file-transfer host and a
                    // file-access host for the same pair can run side by side.
                    mutexname = mutexname + "_FA";
                }

                RPCFTLog.WriteLogFile("Mutex Name: " + mutexname);

                //ED-2201 - Object reference not set to an instance of an object		    
                bool isCreatedByMe;

                // The "Global\\" prefix makes the name visible across sessions. isCreatedByMe is
                // false when another process already holds the name, and this host then shuts
                // down.
                Mutex mtx = new Mutex(true, mutexname, out isCreatedByMe);
                RPCFTLog.WriteLogFile("Mutext isrunning: " + isCreatedByMe.ToString());

                if (!isCreatedByMe)
                {
                    // Shutdown ends the application but does not return from this method, so the
                    // Exit handler below is still attached.
                    this.Shutdown();
                }

                this.Exit += (sender2, exitArgs) =>
                {
                    // The lambda holds a reference to the mutex, which keeps it alive until the
                    // application exits; the handle is then closed so the name is freed.
                    mtx.Close();
                };
            }
        }

        /// <summary>
        /// Method used to set the culture info.
        /// </summary>
        private void SetCultureInfo()
        {
            try
            {
                // Clearing cached data makes the culture objects reread the current Windows
                // regional settings.
                CultureInfo.CurrentCulture.ClearCachedData();
                CultureInfo.CurrentUICulture.ClearCachedData();

                Thread.CurrentThread.CurrentUICulture.ClearCachedData();
                Thread.CurrentThread.CurrentCulture.ClearCachedData();


                // The UI culture, refreshed above, is assigned back to this thread; any failure is
                // ignored and the previous culture stays.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentUICulture;
            }
            catch (Exception ex)
            {
            }
        }//End Of SetCultureInfo.

        /// <summary>
        /// To get the logfile name to be set for logging.
        /// </summary>
        /// <param name="Filename"></param>
        /// <param name="cmdArgs"></param>
        /// <returns></returns>
        //ED-2159
        private string GetLogFileName(string Filename, string[] cmdArgs)
        {
            // Default name is the event prefix plus "FTHostlogfile". Two file-access executable
            // names switch it to the FA name, and connType 5, 9 or 10 then overrides that choice.
            string logfilename = ProductInfo.PrefixForGlobalEvents + "FTHostlogfile";

            try
            {
                if (!string.IsNullOrEmpty(Filename))
                {
                    Filename = Filename.ToLower();
                    if (Filename == "elneno.exe" || Filename == "rpcotafileaccesshost.exe")
                    {
                        logfilename = ProductInfo.PrefixForGlobalEvents + "FTFAHostlogfile";
                    }

                    string tempConnType = string.Empty;

                    // connType is decoded from argument 3 when it exists. Invalid base64 throws,
                    // and the empty catch keeps the name chosen so far.
                    if (cmdArgs.Length > 3)
                    {
                        DecryptPasswords(cmdArgs[3].ToString(), ref tempConnType);
                    }

                    // Printer Changes 
                    if (tempConnType == "5")
                    {
                        // Example: prefix "X" with argument 3 decoding to "5" gives
                        // "XFTPrinterHostlogfile", even for a file-access executable.
                        logfilename = ProductInfo.PrefixForGlobalEvents + "FTPrinterHostlogfile";
                    }
                    else if (tempConnType == "9" || tempConnType == "10")
                    {
                        logfilename = ProductInfo.PrefixForGlobalEvents + "CMDHostlogfile";
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return logfilename;
        }
        //ED-2159

        //ED-2321 WS_LOG - START
        private string GetWSLogFileName(string Filename, string[] cmdArgs)
        {
            // Same rules as GetLogFileName, with "WS" in each name, so the two logs stay paired
            // per connection type.
            string logfilename = ProductInfo.PrefixForGlobalEvents + "FTHostWSlogfile";

            try
            {
                if (!string.IsNullOrEmpty(Filename))
                {
                    Filename = Filename.ToLower();
                    if (Filename == "elneno.exe" || Filename == "rpcotafileaccesshost.exe")
                    {
                        logfilename = ProductInfo.PrefixForGlobalEvents + "FTFAHostWSlogfile";
                    }

                    string tempConnType = string.Empty;

                    if (cmdArgs.Length > 3)
                    {
                        // The same argument index and decoding as the main log name, so both names
                        // agree on the connection type.
                        DecryptPasswords(cmdArgs[3].ToString(), ref tempConnType);
                    }

                    // Printer Changes 
                    if (tempConnType == "5")
                    {
                        logfilename = ProductInfo.PrefixForGlobalEvents + "FTPrinterHostWSlogfile";
                    }
                    else if (tempConnType == "9" || tempConnType == "10")
                    {
                        logfilename = ProductInfo.PrefixForGlobalEvents + "CMDHostWSlogfile";
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return logfilename;
        }
        //ED-2321 WS_LOG - END

        /// <summary>
        /// To get uniqueid - sessionid + viewermacid only
        /// </summary>
        /// <param name="cmdArgs"></param>
        /// <returns></returns>
        private string GetUniqueID(string[] cmdArgs)
        {
            // Builds the session key as raw argument 9 + "_" + decoded argument 5. For example,
            // "S1" and a value decoding to "H1" give "S1_H1". "_FA" and "_CMD" are appended for
            // file access and for connType 9 or 10. Printer sessions skip both arguments.
            string uniqueid = string.Empty;
            string sessionid = string.Empty;

            string tempConnType = string.Empty;
            string listenerViewerId = string.Empty;

            if (cmdArgs.Length > 3)
            {
                // connType is decoded from argument 3; invalid base64 throws to the caller.
                // OnStartup's try block catches it and logs it.
                DecryptPasswords(cmdArgs[3].ToString(), ref tempConnType);
            }

            // Printer changes - Session ID will be null
            if (tempConnType != "5")
            {
                if (cmdArgs.Length > 9)
                {
                    sessionid = cmdArgs[9].ToString();
                }

                if (cmdArgs.Length > 5)
                {
                    DecryptPasswords(cmdArgs[5].ToString(), ref listenerViewerId);
                }
            }

            // The base key is built only when both parts are present; otherwise the key is empty
            // apart from any suffix.
            if (!string.IsNullOrEmpty(sessionid) && !string.IsNullOrEmpty(listenerViewerId))
            {
                uniqueid = sessionid + "_" + listenerViewerId;
            }

            // ED-1054 - File Access - For file access MacId will be key
            if (bIsFileAccess)
            {
                // The flag comes from this process, so the suffix is added to the keys of the
                // other processes as well.
                uniqueid += "_FA";
            }

            // ED-1346 - CMD host Changes - Closing existing process
            if (tempConnType == "9" || tempConnType == "10")
            {
                // Command-line hosts get their own key, so they are matched only with other
                // command-line hosts of the same session.
                uniqueid += "_CMD";
            }
            RPCFTLog.WriteLogFile("result : " + uniqueid);
            return uniqueid;
        }

        /// <summary>
        /// Removes the full module path and then the file name from the command line, drops quotes,
        /// trims, and splits on single spaces. For example, "\"C:\\d\\h.exe\" A B" gives {"A","B"}.
        /// Repeated spaces produce empty entries, and a null command line throws and yields an
        /// empty array.
        /// </summary>
        private string[] GetCommandLineArgs(Process process, string Filename, string strMadulename)
        {
            try
            {
                // The full path is removed before the bare file name; removing the name first
                // would leave the directory text behind.
                return ExtractCommandLineFromWin32(process).Replace(strMadulename, "")
                                                           .Replace(Filename, "")
                                                           .Replace("\"", "")
                                                           .Trim().Split(' ');


            }
            catch (Exception e1)
            {
                RPCFTLog.WriteLogFile("E @ GetCommandLineArgs : " + e1.ToString());
            }

            return new string[0];
        }

        /// <summary>
        /// Queries WMI for the command line of the process with this id. It returns null when there
        /// is no matching row or no value, and an empty string when the query throws.
        /// </summary>
        private string ExtractCommandLineFromWin32(Process process)
        {
            try
            {
                // ED-2623

                using (var searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
                {
                    using (var objects = searcher.Get())
                    {
                        // SingleOrDefault expects at most one row for a process id, and the
                        // null-conditional operators turn a missing row or value into null.
                        return objects.Cast<ManagementBaseObject>().SingleOrDefault()?["CommandLine"]?.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ExtractCommandLineFromWin32 : " + ex.ToString());
            }

            return string.Empty;
        }


        /// <summary>
        /// DeleteZipFileIfExists
        /// </summary>
        /// <param name="con"></param>
        // ED-1054 - File Access - Changes - Start
        public static void DeleteZipFileIfExists(int con)
        {
            // Runs only in file-access mode. It deletes the connection's current zip file if it
            // exists on disk, and then always disposes the connection's zip helper object.
            try
            {
                string tempzipfile = string.Empty;

                if (bIsFileAccess)
                {
                    if (currenttransferzipfileDic.ContainsKey(con))
                    {
                        tempzipfile = currenttransferzipfileDic[con];
                    }

                    if (!string.IsNullOrEmpty(tempzipfile))
                    {
                        if (File.Exists(tempzipfile))
                        {
                            try
                            {
                                // The dictionary entry is removed only when the file still exists;
                                // for a missing file the path stays stored.
                                currenttransferzipfileDic.Remove(con);
                            }
                            catch (Exception e1)
                            {
                            }

                            RPCFTLog.WriteLogFile("DeleteZipFileIfExists : " + tempzipfile);

                            // GetstopFT returns true for this connection for about 100 ms, and
                            // then the flag is cleared before the file is deleted.
                            stopFTDic[con] = true;
                            Thread.Sleep(100);
                            stopFTDic[con] = false;
                            File.Delete(tempzipfile);
                            tempzipfile = string.Empty;
                        }
                    }

                    // Called even when no zip file was found, so the helper object for the
                    // connection is released either way.
                    DisposeCreateZipFolderObj(con);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ DeleteZipFileIfExists : " + ex.ToString());
            }
        }

        public static void DisposeCreateZipFolderObj(int con)
        {
            try
            {
                // Checks both that the key exists and that the value is non-null, so a repeated
                // call for the same index does nothing.
                if (CreateZipFileObjDic.ContainsKey(con) && CreateZipFileObjDic[con] != null)
                {
                    RPCFTLog.WriteLogFile("DisposeCreateZipFolderObj");
                    CreateZipFileObjDic[con].Dispose();
                    CreateZipFileObjDic[con] = null;
                    try
                    {
                        CreateZipFileObjDic.Remove(con);
                    }
                    catch (Exception e1)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ DisposeFileAccessSyncObj : " + ex.ToString());
            }
        }
        // ED-1054 - File Access - Changes - End

        // ED-1054 - File Access - Changes - Start
        public static void CallEndTimeFileAccessAPI()
        {
            try
            {
                // Sends at most one end-time request per process: only in file-access mode, only
                // with a known session id, and only if no request has been sent yet.
                if (bIsFileAccess && !string.IsNullOrEmpty(ViewerSessionId) && !bCalledEndTimeAPI)
                {
                    // The guard is set before the request, so an exception from the request does
                    // not allow a second attempt.
                    bCalledEndTimeAPI = true;
                    string strWebURL = APIURLS.GetWebUrl(WebUrlEnum.UpdateEndTime);

                    string GetPostData = GetSessionEndTimePostData();
                    WEBAPICALL objwebapicall = new WEBAPICALL(12000);

                    string s_response_xml = String.Empty;
                    string strContentType = "application/x-www-form-urlencoded";
                    string strKeyValue = string.Empty;
                    string strIVValue = string.Empty;

                    // The response and the returned key and IV values are not used.
                    objwebapicall.ExecutePostURL(strWebURL, GetPostData, strContentType, ref s_response_xml, ref strKeyValue, ref strIVValue);
                }
                else
                {
                    if (bCalledEndTimeAPI)
                    {
                        // Later callers wait 5 seconds after the first request has been sent.
                        Thread.Sleep(5000);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CallEndTimeFileAccessAPI : " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds a form-urlencoded body. Each name and value is URL-encoded, so a session id "a b"
        /// is sent as "a+b". latency and end_time are sent empty.
        /// </summary>
        static string GetSessionEndTimePostData()
        {
            IniFile JalveraSettings = new IniFile("JALVERASettings.ini");

            // The token is read again from the per-user section of the settings INI, not from
            // App.token; this local variable hides the static field.
            string token = JalveraSettings.Read("HostAT", JalveraSettings.Read("Username", "RegSettings"));

            string sTemp = HttpUtility.UrlEncode("log_session_id") + "=" + HttpUtility.UrlEncode(ViewerSessionId)
              + "&" + HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(token)
              + "&" + HttpUtility.UrlEncode("token_owner") + "=" + HttpUtility.UrlEncode(proxyTopic)
              + "&" + HttpUtility.UrlEncode("host_machine_id") + "=" + HttpUtility.UrlEncode(HostMacID)
              + "&" + HttpUtility.UrlEncode("latency") + "=" + HttpUtility.UrlEncode("")
              + "&" + HttpUtility.UrlEncode("end_time") + "=" + HttpUtility.UrlEncode("");

            return sTemp;
        }
        // ED-1054 - File Access - Changes - End


        // ED-1054 - File Access - Changes - Start
        public static bool GetstopFT(int index)
        {
            // Unknown connection indexes read as not stopped.
            if (stopFTDic.ContainsKey(index))
            {
                return stopFTDic[index];
            }

            return false;
        }

        /// <summary>
        /// Clears the shared stop and abort flags plus the viewer-to-host partial-failure flag for
        /// one connection, creating the entries if they are missing.
        /// </summary>
        public static void ResetV2HStopVariables(int index)
        {
            stopFTDic[index] = false;
            abortFTDic[index] = false;
            V2HStopFTDic[index] = false;
            V2HPartialTransferFailureDic[index] = false;
        }

        /// <summary>
        /// Clears the same shared flags, V2HStopFTDic included, but resets the host-to-viewer
        /// partial-failure flag instead of the viewer-to-host one.
        /// </summary>
        public static void ResetH2VStopVariables(int index)
        {
            stopFTDic[index] = false;
            abortFTDic[index] = false;
            V2HStopFTDic[index] = false;
            H2VPartialTransferFailureDic[index] = false;
        }       
        #region Task - 469 - Host Close
        public static void SendHostClosetoPopup()
        {
        }
        #endregion Task - 469 - Host Close
        // ED-1054 - File Access - Changes - End

    }//end of Class App.       
}
