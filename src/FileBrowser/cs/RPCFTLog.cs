/*
 * Appends timestamped lines to per-user text log files under App.dataPath and keeps them bounded
 * in size. WriteLogFile writes to one fixed file and trims it to its last 512 KiB once it passes 1
 * MiB. WriteLogFileWSstring does the same for a second, separately named file. When
 * App.CreateMultipleLogEnable is set, WriteLogFile hands off to WriteLogFile_Debug, which writes
 * to a file named with a timestamp and random suffix and moves to a new name once the file passes
 * 2 MiB. The static LogPath is shared by both paths, and every exception is swallowed, so logging
 * never throws to its caller.
 */
using BranoVo;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;


namespace FileBrowser.cs
{ 
    public class RPCFTLog
    {
        /// <summary>
        /// This is the current log file path, shared by both modes. WriteLogFile overwrites it with
        /// the fixed per-user name on every call, and PopulateLogPath builds a debug name only
        /// while it is still empty.
        /// </summary>
        static string LogPath = string.Empty;
        /// <summary>
        /// This five-character suffix is drawn on the first debug write and reused in every later
        /// debug file name.
        /// </summary>
        static string sRandomnumber = string.Empty;
        static int inumber = 0;
        private static object _iNumberObject = new object();

        // One thread at a time: a second writer would find the log file open and lose its line.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void WriteLogFile(string logToBeWritten)
        {
            try
            {
                // In debug mode the line goes to the rolling debug file instead, and LogPath is
                // not touched here.
                if (App.CreateMultipleLogEnable)
                {
                    WriteLogFile_Debug(logToBeWritten);
                    return;
                }
                StreamWriter streamWriter = null;
                try
                {
                    // The path is rebuilt on every call as dataPath + FtHostLogFileName + "_" +
                    // user name + ".txt", so a change to either App field takes effect on the next
                    // line.
                    LogPath = App.dataPath + App.FtHostLogFileName + "_" + Environment.UserName + ".txt";
                    // A missing file is created by the StreamWriter constructor, and the size
                    // check is skipped because a new file is empty.
                    if (!File.Exists(LogPath))
                    {
                        streamWriter = new StreamWriter(LogPath);
                    }
                    else
                    {
                        try
                        {
                            // FileShare.ReadWrite lets the trim open the file while other handles
                            // have it open. This stream is disposed before File.AppendText reopens
                            // the file.
                            using (FileStream fileStream = new FileStream(LogPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                            {
                                // Trace: a 1,500,000-byte file exceeds 1,048,576, so the bytes
                                // from offset 975,712 to the end (524,288 bytes) are read. The
                                // file is then cut to 524,288 bytes and those bytes are written
                                // back from offset 0. A line that straddled offset 975,712 keeps
                                // only its tail.
                                if (fileStream != null && fileStream.Length > 1048576)
                                {
                                    //only last 0.5 mb retained
                                    int sizeOfMemoryToRetain = 524288; // bytes
                                    using (MemoryStream mstream = new MemoryStream(sizeOfMemoryToRetain))
                                    {
                                        fileStream.Seek(-sizeOfMemoryToRetain, SeekOrigin.End); //move cursor to offset
                                        byte[] buffer = new byte[sizeOfMemoryToRetain];

                                        int bytesRead = fileStream.Read(buffer, 0, sizeOfMemoryToRetain); //loads file contents into memory
                                        mstream.Write(buffer, 0, sizeOfMemoryToRetain); // transfer to memory
                                        mstream.Position = 0;

                                        // Truncation happens only after the tail is buffered,
                                        // because SetLength discards the very bytes being kept.
                                        fileStream.SetLength(sizeOfMemoryToRetain); //remove text from file
                                        fileStream.Position = 0;
                                        mstream.CopyTo(fileStream);//reloads from memory without the extra text

                                    }
                                }
                            }
                        }
                        catch (Exception ignore)
                        {
                            //dont let this halt the main logging process
                        }

                        // This is reached after a trim or a failed trim alike. The trim is
                        // best-effort, and the line is still appended.
                        streamWriter = File.AppendText(LogPath);
                    }
                    // The timestamp uses a 12-hour clock with milliseconds and an AM/PM
                    // designator, so morning and evening lines with the same clock time differ
                    // only in that designator.
                    streamWriter.WriteLine("Data Time : " + DateTime.Now.ToString("MM-dd-yyyy hh:mm:ss.fff tt") + " --> " + logToBeWritten);
                }
                catch (Exception ex)
                {
                }

                // Close flushes the line. It runs outside the inner try, so the writer is closed
                // even when WriteLine threw.
                if (streamWriter != null)
                {
                    streamWriter.Close();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// This follows the same flow as WriteLogFile but with its own file name from
        /// App.FtHostWSLogFileName and no debug-mode branch. Synchronized on a static method locks
        /// the class's Type, so this also excludes WriteLogFile and WriteLogFile_Debug.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void WriteLogFileWSstring(string logToBeWritten)
        {
            try
            {
                StreamWriter streamWriter = null;
                try
                {
                    string WSLogPath = App.dataPath + App.FtHostWSLogFileName + "_" + Environment.UserName + ".txt";
                    if (!File.Exists(WSLogPath))
                    {
                        streamWriter = new StreamWriter(WSLogPath);
                    }
                    else
                    {
                        try
                        {
                            using (FileStream fileStream = new FileStream(WSLogPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                            {
                                if (fileStream != null && fileStream.Length > 1048576)
                                {
                                    //only last 0.5 mb retained
                                    int sizeOfMemoryToRetain = 524288; // bytes
                                    using (MemoryStream mstream = new MemoryStream(sizeOfMemoryToRetain))
                                    {
                                        fileStream.Seek(-sizeOfMemoryToRetain, SeekOrigin.End); //move cursor to offset
                                        byte[] buffer = new byte[sizeOfMemoryToRetain];

                                        int bytesRead = fileStream.Read(buffer, 0, sizeOfMemoryToRetain); //loads file contents into memory
                                        mstream.Write(buffer, 0, sizeOfMemoryToRetain); // transfer to memory
                                        mstream.Position = 0;

                                        fileStream.SetLength(sizeOfMemoryToRetain); //remove text from file
                                        fileStream.Position = 0;
                                        mstream.CopyTo(fileStream);//reloads from memory without the extra text

                                    }
                                }
                            }
                        }
                        catch (Exception ignore)
                        {
                            //dont let this halt the main logging process
                        }

                        streamWriter = File.AppendText(WSLogPath);
                    }
                    streamWriter.WriteLine("Data Time : " + DateTime.Now.ToString("MM-dd-yyyy hh:mm:ss.fff tt") + " --> " + logToBeWritten);
                }
                catch (Exception ex)
                {
                }

                if (streamWriter != null)
                {
                    streamWriter.Close();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// This fills LogPath once for the debug mode. The suffix is drawn first because GetLogPath
        /// embeds it in the name.
        /// </summary>
        private static void PopulateLogPath()
        {
            if (string.IsNullOrEmpty(LogPath))
            {
                sRandomnumber = Get5DigitRandomString();
                LogPath = GetLogPath();
            }
        }

        /// <summary>
        /// This builds dataPath + FtHostLogFileName + "_" + a ddMMyyyyHHmmss timestamp + "_" +
        /// suffix + ".txt". Two calls within the same second return the same name, because the
        /// suffix does not change between them.
        /// </summary>
        private static string GetLogPath()
        {
            lock (_iNumberObject)
            {
                inumber++;
                return App.dataPath + App.FtHostLogFileName + "_" + GetTodaysDate() + "_" + sRandomnumber + ".txt";
            }
        }

        /// <summary>
        /// The method picks 5 characters from a 36-character alphabet, giving 36^5 = 60,466,176
        /// possible suffixes. It creates a new Random on each call and returns an empty string if
        /// anything throws.
        /// </summary>
        private static string Get5DigitRandomString()
        {
            string result = string.Empty;
            try
            {
                Random rnd = new Random();
                const string range = "abcdefghijklmnopqrstuvwxyz0123456789";
                result = new string(
                           Enumerable.Range(0, 5)
                                     .Select(x => range[rnd.Next(0, range.Length)])
                                     .ToArray()
                       );
            }
            catch
            {
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void WriteLogFile_Debug(string logToBeWritten)
        {
            try
            {
                StreamWriter streamWriter = null;
                try
                {
                    // LogPath is set only on the first debug call. Later calls keep the current
                    // name, which may already have rolled over.
                    PopulateLogPath();

                    // The loop picks the file to write. A missing path gets a new writer and ends
                    // the loop, and an existing file of 2 MiB or less ends it to be appended to. A
                    // larger file switches LogPath to a fresh timestamped name and checks again.
                    while (true)
                    {
                        if (!File.Exists(LogPath))
                        {
                            streamWriter = new StreamWriter(LogPath);
                            break;
                        }
                        else
                        {
                            try
                            {
                                using (FileStream fileStream = new FileStream(LogPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                                {
                                    // The limit 2 * 1024 * 1024 is 2,097,152 bytes. Unlike
                                    // WriteLogFile, the full file is kept and writing moves to a
                                    // new one.
                                    if (fileStream != null && fileStream.Length > 2 * 1024 * 1024)
                                    {
                                        LogPath = GetLogPath();
                                        try
                                        {
                                            if (streamWriter != null)
                                                streamWriter.Close();
                                        }
                                        catch (Exception e)
                                        {
                                        }
                                        continue;
                                    }
                                }
                                break;
                            }
                            catch (Exception ignore)
                            {
                                //dont let this halt the main logging process
                                break;
                            }

                        }
                    }
                    // The writer is null here when the loop ended on an existing file, or on an
                    // exception while checking its size. In both cases the line is appended to
                    // LogPath.
                    if (streamWriter == null)
                        streamWriter = File.AppendText(LogPath);
                    // Debug lines also carry App.fileaccessprocessid between the timestamp and the
                    // text.
                    streamWriter.WriteLine("Data Time : " + DateTime.Now.ToString("MM-dd-yyyy hh:mm:ss.fff tt") + "--> " + App.fileaccessprocessid.ToString() + " --> " + logToBeWritten);
                }
                catch (Exception ex)
                {
                }

                if (streamWriter != null)
                {
                    streamWriter.Close();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The timestamp is day-first and 24-hour with seconds (ddMMyyyyHHmmss, 14 digits). An
        /// alphabetical listing of debug files therefore groups them by day of month, not by time.
        /// </summary>
        private static string GetTodaysDate()
        {
            string todaysDate = string.Empty;
            try
            {
                todaysDate = DateTime.Now.ToString("ddMMyyyyHHmmss");
            }
            catch (Exception ex)
            {
            }
            return todaysDate;
        }
    }
}
