using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;
using FileBrowser.cs;
using System.Threading.Tasks;
using System.Linq;

namespace BranoVo.Transfer
{
    /// <summary>
    /// A class for handling long file paths (exceeding 260 characters) using Windows API.
    /// Provides methods to check file/directory existence, list contents, create/read/write/delete files and directories, and more.
    /// Supports paths up to 32,767 characters with '\\?\' prefix for both local and network paths.
    /// </summary>
    internal class LongFilePathHandler
    {

        /// <summary>
        /// These values are the Windows SDK constants for the calls below and must match the native
        /// headers bit for bit. A wrong value is not caught at compile time; it changes what the OS
        /// opens or reports.
        /// </summary>
        private const uint GENERIC_READ = 0x80000000;
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint FILE_SHARE_WRITE = 0x00000002;
        private const uint CREATE_ALWAYS = 2;
        private const uint OPEN_EXISTING = 3;
        /// <summary>
        /// The value 4 is the number CreateFileW uses for OPEN_ALWAYS, so an Append open creates a
        /// missing file. Positioning at the end happens later, through FileStream.Seek.
        /// </summary>
        private const uint APPEND = 4;
        /// <summary>
        /// CreateFileW only returns a handle to a directory when this flag is set. Every directory
        /// open below depends on it.
        /// </summary>
        private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
        /// <summary>
        /// GetFileAttributesW returns all ones on any failure: a missing path, denied access or a
        /// bad name. The real cause is in the last Win32 error.
        /// </summary>
        private const uint INVALID_FILE_ATTRIBUTES = 0xFFFFFFFF;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_WRITE_ATTRIBUTES = 0x00000100;
        private const uint FILE_ATTRIBUTE_REPARSE_POINT = 0x00000400;
        private const uint DACL_SECURITY_INFORMATION = 0x00000004;
        private const uint OWNER_SECURITY_INFORMATION = 0x00000001;
        private const uint GROUP_SECURITY_INFORMATION = 0x00000002;

        /// <summary>
        /// Defines FILETIME structure for Windows file time representation.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FILETIME
        {
            /// <summary>
            /// A FILETIME is a 64-bit count of 100-nanosecond ticks split into two 32-bit halves.
            /// Combine them as ((long)high &lt;&lt; 32) + low. Adding low as a uint keeps it
            /// unsigned, so low = 0xFFFFFFFF adds 4294967295 and not -1.
            /// </summary>
            public uint dwLowDateTime;
            public uint dwHighDateTime;
        }

        /// <summary>
        /// Defines SE_OBJECT_TYPE enumeration as uint constants for use in GetNamedSecurityInfoW and SetNamedSecurityInfoW.
        /// </summary>
        private enum SE_OBJECT_TYPE : uint
        {
            /// <summary>
            /// The value 1 is the native SE_FILE_OBJECT number. The enum is cast to uint because
            /// the imports declare ObjectType as uint.
            /// </summary>
            SE_FILE_OBJECT = 1,
        }

        /// <summary>
        /// Contains file information from FindFirstFileW and FindNextFileW.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WIN32_FIND_DATA
        {
            /// <summary>
            /// Field order, types and the two fixed string sizes must match the native structure.
            /// Sequential layout with CharSet.Unicode makes the marshaller copy it as UTF-16, as
            /// FindFirstFileW writes it.
            /// </summary>
            public uint dwFileAttributes;
            public FILETIME ftCreationTime;
            public FILETIME ftLastAccessTime;
            public FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            /// <summary>
            /// cFileName holds a single name component of up to 260 UTF-16 characters, not a full
            /// path. Each component of a long path still fits in it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        /// <summary>
        /// Contains file information from GetFileInformationByHandle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BY_HANDLE_FILE_INFORMATION
        {
            /// <summary>
            /// Field order must match the native structure, because GetFileInformationByHandle
            /// writes into it by position.
            /// </summary>
            public uint dwFileAttributes;
            public FILETIME ftCreationTime;
            public FILETIME ftLastAccessTime;
            public FILETIME ftLastWriteTime;
            public uint dwVolumeSerialNumber;
            /// <summary>
            /// The size is split into high and low halves. It is rebuilt as ((long)high &lt;&lt;
            /// 32) + low where it is read.
            /// </summary>
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint nNumberOfLinks;
            public uint nFileIndexHigh;
            public uint nFileIndexLow;
        }

        // External Windows API functions

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFileW(
            string lpFileName,
            uint dwDesiredAccess,
            uint dwShareMode,
            IntPtr lpSecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        /// <summary>
        /// Fills lpFileInformation only when it returns true. On false, only the last Win32 error
        /// means anything.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetFileInformationByHandle(IntPtr hFile, out BY_HANDLE_FILE_INFORMATION lpFileInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern uint GetFileAttributesW(string lpFileName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetFileAttributesW(string lpFileName, uint dwFileAttributes);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetFileTime(IntPtr hFile, ref FILETIME lpCreationTime, ref FILETIME lpLastAccessTime, ref FILETIME lpLastWriteTime);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateDirectoryW(string lpPathName, IntPtr lpSecurityAttributes);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr FindFirstFileW(string lpFileName, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool FindNextFileW(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);

        /// <summary>
        /// Every handle from FindFirstFileW must reach FindClose, and not CloseHandle, once the
        /// enumeration ends.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FindClose(IntPtr hFindFile);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool RemoveDirectoryW(string lpPathName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool DeleteFileW(string lpFileName);

        /// <summary>
        /// Unlike the kernel32 calls, this returns the Win32 error code itself, with 0 meaning
        /// success. The result is checked directly instead of through Marshal.GetLastWin32Error.
        /// The descriptor returned in pSecurityDescriptor is allocated by the OS and must be
        /// released with LocalFree.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern uint GetNamedSecurityInfoW(
            string pObjectName,
            uint ObjectType,
            uint SecurityInfo,
            out IntPtr pSidOwner,
            out IntPtr pSidGroup,
            out IntPtr pDacl,
            out IntPtr pSacl,
            out IntPtr pSecurityDescriptor);

        /// <summary>
        /// Like GetNamedSecurityInfoW, this reports failure through its return value and not the
        /// last error. Only the parts named in SecurityInfo are written; the other pointers may be
        /// zero.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern uint SetNamedSecurityInfoW(
            string pObjectName,
            uint ObjectType,
            uint SecurityInfo,
            IntPtr pSidOwner,
            IntPtr pSidGroup,
            IntPtr pDacl,
            IntPtr pSacl);

        /// <summary>
        /// Gives the byte length of a valid self-relative descriptor. This is used to size the
        /// managed copy of the descriptor from GetNamedSecurityInfoW.
        /// </summary>
        [DllImport("advapi32.dll")]
        private static extern uint GetSecurityDescriptorLength(IntPtr pSecurityDescriptor);

        /// <summary>
        /// Releases memory the OS allocated with LocalAlloc, such as the descriptor from
        /// GetNamedSecurityInfoW. Memory from Marshal.AllocHGlobal is released with
        /// Marshal.FreeHGlobal instead.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool LocalFree(IntPtr hMem);

        /// <summary>
        /// With no flags, MoveFileW fails if the destination exists. It moves a directory only
        /// within one volume, while a file may cross volumes.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool MoveFileW(string lpExistingFileName, string lpNewFileName);

        /// <summary>
        /// bFailIfExists is the inverse of an "overwrite" flag. Callers pass !overwrite.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CopyFileW(string lpExistingFileName, string lpNewFileName, bool bFailIfExists);

        /// <summary>
        /// Flushing needs a handle opened with write access, so it is only called on handles opened
        /// with GENERIC_WRITE.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FlushFileBuffers(IntPtr hFile);



        /// <summary>
        /// Checks the status of a path, determining whether it exists as a file, directory, or neither.
        /// </summary>
        /// <param name="filePath">The path to check (supports paths exceeding 260 characters).</param>
        /// <param name="errorMessage">Error message populated on failure.</param>
        /// <returns>A PathStatus value indicating the path status.</returns>
        public static PathStatus PathFileStatus(string filePath, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    errorMessage = "File path is null or empty";
                    return PathStatus.Error;
                }

                // A lone backslash or a lone double backslash has no drive or server to prefix.
                // Prefixing would give just "\\?\UNC\" or "\\?\\", so Directory.Exists decides
                // instead.
                if(filePath == "\\\\" || filePath == "\\")
                {
                    RPCFTLog.WriteLogFile("Inside \\ check");
                    if(System.IO.Directory.Exists(filePath))
                    {
                        return PathStatus.DirectoryExists;
                    }
                    else
                    {
                        return PathStatus.DoesNotExist;
                    }
                }
                string extendedPath = filePath;
                // A path that already starts with the prefix is used as is, so callers may pass
                // either form. With the prefix, Windows does not turn '/' into '\' or resolve '.'
                // and '..', so such paths must already be in final form.
                if (!extendedPath.StartsWith(@"\\?\"))
                {
                    if (extendedPath.StartsWith(@"\\"))
                        extendedPath = @"\\?\UNC" + extendedPath.Substring(1);
                    else
                        extendedPath = @"\\?\" + extendedPath;
                }

                // Windows limits extended-length paths to 32,767 characters. Longer strings are
                // rejected before any call to the OS.
                if (extendedPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): {extendedPath.Length}";
                    return PathStatus.Error;
                }

                uint attributes = GetFileAttributesW(extendedPath);
                // Any failure, including denied access, is reported as DoesNotExist, with the
                // Win32 code kept in errorMessage. Error is only used for input and exception
                // cases.
                if (attributes == INVALID_FILE_ATTRIBUTES)
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"GetFileAttributesW failed with error code {error} for path: {extendedPath}";
                    return PathStatus.DoesNotExist;
                }

                // Check if it's a directory (faster than File.GetAttributes)
                if ((attributes & FILE_ATTRIBUTE_DIRECTORY) != 0)
                    return PathStatus.DirectoryExists;

                // Anything without the directory bit counts as a file, including reparse points
                // that are not directories.
                return PathStatus.FileExists;
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in LongPathFileExists: {ex}";
                return PathStatus.Error;
            }
        }

        /// <summary>
        /// Gets the parent directory of a long path using Windows API.
        /// </summary>
        /// <param name="path">The path to retrieve the parent directory for (supports paths exceeding 260 characters).</param>
        /// <param name="errorMessage">Error message populated on failure.</param>
        /// <returns>Parent directory path with '\\?\' prefix for long paths, or null if no valid parent exists.</returns>
        public static string GetLongPathParentDirectoryName(string path, out string errorMessage)
        {
            // Never throws on input. Null or empty gives null with a message, and reaching a root
            // gives null without one.
            errorMessage = string.Empty;

            // Validate input
            if (string.IsNullOrEmpty(path))
            {
                errorMessage = "Path is null or empty";
                return null;
            }

            // Normalize path by removing trailing backslashes
            string normalizedPath = path.TrimEnd('\\');

            // Check if path is a UNC path
            bool isUncPath = normalizedPath.StartsWith(@"\\?\UNC\") || (normalizedPath.StartsWith(@"\\") && !normalizedPath.StartsWith(@"\\?\"));

            // Add '\\?\' prefix if not present and path is long (>= 248 for folders)
            if (!normalizedPath.StartsWith(@"\\?\") && normalizedPath.Length >= 248)
            {
                // Only paths of 248 characters or more get the prefix here, so a short input
                // yields a parent in the same unprefixed form.
                if (isUncPath)
                    normalizedPath = @"\\?\UNC" + normalizedPath.Substring(1);
                else
                    normalizedPath = @"\\?\" + normalizedPath;
            }

            // Determine minimum valid path length (drive root or UNC root)
            int minPathLength = 0;
            // The lengths are those of the prefixes themselves: "\\?\UNC\" is 8 characters and
            // "\\?\" is 4. A backslash must lie past that point for a parent to exist.
            if (normalizedPath.StartsWith(@"\\?\UNC\"))
                minPathLength = 8; // \\?\UNC\<share>
            else if (normalizedPath.StartsWith(@"\\?\"))
                minPathLength = 4; // \\?\<drive>:
            else if (isUncPath)
            {
                // For "\\srv\share\dir", the first backslash after index 2 is at 5, so
                // minPathLength is 6. The backslash at 11 then gives the parent "\\srv\share",
                // while "\\srv\share" itself gives null.
                int shareEnd = normalizedPath.IndexOf('\\', 2); // Find end of \\<server>\<share>
                minPathLength = shareEnd >= 0 ? shareEnd + 1 : normalizedPath.Length; // \\<server>\<share>
            }
            else
                minPathLength = normalizedPath.IndexOf('\\') >= 0 ? normalizedPath.IndexOf('\\') + 1 : normalizedPath.Length; // <drive>:

            // Find the last backslash to get the parent directory
            int lastBackslashIndex = normalizedPath.LastIndexOf('\\');
            // A path made only of backslashes is trimmed to "" above and ends here with null.
            if (lastBackslashIndex <= minPathLength)
            {
                // No valid parent exists (e.g., at drive root or share root)
                return null;
            }

            // Extract the parent directory path
            string parentDirectory = normalizedPath.Substring(0, lastBackslashIndex);

            // The parent never ends in a backslash. For example, "\\?\C:\a\b" gives "\\?\C:\a".
            return parentDirectory;
        }

        /// <summary>
        /// Gets the file extension of a long file path using string manipulation.
        /// Return "" or the file extension should be a great indication of whether the path is a file or directory if exists.
        /// </summary>
        /// <param name="filePath">The path of the file to get the extension for (supports paths exceeding 260 characters).</param>
        /// <param name="errorMessage">Error message populated on failure.</param>
        /// <returns>The file extension (e.g., ".txt") or empty string if no extension exists.</returns>
        public static string GetLongPathExtension(string filePath, out string errorMessage)
        {
            // Only string work is done here; the file system is never touched, so the path need
            // not exist.
            errorMessage = string.Empty;

            try
            {
                // Validate input
                if (string.IsNullOrEmpty(filePath))
                {
                    errorMessage = "File path is null or empty";
                    RPCFTLog.WriteLogFile("E @ GetLongPathExtension: " + errorMessage);
                    return string.Empty;
                }

                // Normalize path by converting forward slashes to backslashes
                string normalizedPath = filePath.Replace("/", "\\");

                // Find the last dot and the last backslash to identify the extension
                int lastDotIndex = normalizedPath.LastIndexOf('.');
                // Forward slashes were converted above, so "a.b/c" is seen as a directory "a.b"
                // holding "c" and has no extension.
                int lastBackslashIndex = normalizedPath.LastIndexOf('\\');

                // Check if there's an extension
                if (lastDotIndex == -1 || lastDotIndex < lastBackslashIndex)
                {
                    // No extension or dot is part of a directory name
                    return string.Empty;
                }

                // Extract the extension (including the leading dot)
                string extension = normalizedPath.Substring(lastDotIndex);

                // Validate extension length (reasonable check, not strictly required by Windows API)
                if (extension.Length > 32767)
                {
                    errorMessage = $"Extension length exceeds maximum allowed (32,767 characters): {extension.Length}";
                    RPCFTLog.WriteLogFile("E @ GetLongPathExtension: " + errorMessage);
                    return string.Empty;
                }

                // The leading dot is kept. "archive.tar.gz" gives ".gz", ".gitignore" gives
                // ".gitignore", and "file." gives ".".
                return extension;
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in GetLongPathExtension: {ex}";
                RPCFTLog.WriteLogFile("E @ GetLongPathExtension: " + ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the details of a long file path using GetFileInformationByHandle.
        /// </summary>
        /// <param name="filePath">The path of the file to get details for (supports paths exceeding 260 characters).</param>
        /// <param name="details">The detailed file information.</param>
        /// <param name="errorMessage">Error message populated on failure.</param>
        /// <returns>True if details were retrieved successfully; false otherwise.</returns>
        public static bool GetLongFilePathItemDetails(string filePath, out ExtendedFileInfo details, out string errorMessage)
        {
            // A null filePath fails on StartsWith and ends in the outer catch with false.
            details = null;
            errorMessage = string.Empty;

            try
            {
                // Add '\\?\' prefix if not present
                string extendedPath = filePath;
                if (!extendedPath.StartsWith(@"\\?\"))
                {
                    if (extendedPath.StartsWith(@"\\"))
                        extendedPath = @"\\?\UNC" + extendedPath.Substring(1);
                    else
                        extendedPath = @"\\?\" + extendedPath;
                }

                // Validate path length (max ~32,767 for long paths with '\\?\' prefix)
                if (extendedPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): {extendedPath.Length}";
                    return false;
                }

                // The name comes from the caller's form, so it never has the prefix. A path ending
                // in a backslash gives an empty name.
                string fileName = Path.GetFileName(filePath);

                // Fallback for short paths (<248) using standard .NET FileInfo
                if (filePath.Length <= 248)
                {
                    // FileInfo.Exists is false for a directory, so directories, and short files
                    // that are missing, always go on to the CreateFileW branch below. The
                    // threshold is checked on the unprefixed input.
                    try
                    {
                        var fileInfo = new FileInfo(filePath);
                        if (fileInfo.Exists)
                        {
                            bool isDirectory = fileInfo.Attributes.HasFlag(FileAttributes.Directory);
                            details = new ExtendedFileInfo
                            {
                                FilePath = filePath,
                                LongFilePath = extendedPath,
                                FileName = fileName,
                                Size = fileInfo.Length,
                                LastWriteTime = fileInfo.LastWriteTime,
                                Type = isDirectory ? (byte)1 : (byte)0,
                                CreationTime = fileInfo.CreationTime,
                                LastAccessTime = fileInfo.LastAccessTime,
                                FileAttributes = (uint)fileInfo.Attributes,
                                IsDirectory = isDirectory
                            };
                            return true;
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        errorMessage = "Access denied";
                        return false;
                    }
                    catch (PathTooLongException)
                    {
                        // Proceed to extended path logic
                    }
                    catch (IOException)
                    {
                        errorMessage = "IO error";
                        return false;
                    }
                    catch (Exception ex)
                    {
                        errorMessage = $"Failed to access FileInfo for short path: {ex}";
                        return false;
                    }
                }

                // Proceed to extended path logic if file is not found or path is too long
                IntPtr handle = CreateFileW(
                    extendedPath,
                    GENERIC_READ,
                    FILE_SHARE_READ | FILE_SHARE_WRITE,
                    IntPtr.Zero,
                    OPEN_EXISTING,
                    FILE_FLAG_BACKUP_SEMANTICS,
                    IntPtr.Zero);

                // The open above uses FILE_FLAG_BACKUP_SEMANTICS so a directory can be opened too.
                // Read and write sharing let it succeed while another process has the file open.
                if (handle == IntPtr.Zero || handle.ToInt64() == -1)
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"CreateFileW failed with error code {error} for path: {extendedPath}";
                    return false;
                }

                try
                {
                    BY_HANDLE_FILE_INFORMATION info;
                    if (!GetFileInformationByHandle(handle, out info))
                    {
                        int error = Marshal.GetLastWin32Error();
                        errorMessage = $"GetFileInformationByHandle failed with error code {error} for path: {extendedPath}";
                        return false;
                    }

                    // Convert FILETIME to DateTime
                    DateTime lastWriteTime = DateTime.FromFileTimeUtc(
                        ((long)info.ftLastWriteTime.dwHighDateTime << 32) + info.ftLastWriteTime.dwLowDateTime).ToLocalTime();
                    // For example, high 0x01D9A2B3 and low 0x4C5D6E7F give 0x01D9A2B34C5D6E7F
                    // ticks. FromFileTimeUtc reads this as UTC, and ToLocalTime makes it local,
                    // matching the local times FileInfo gives in the short branch.
                    DateTime creationTime = DateTime.FromFileTimeUtc(
                        ((long)info.ftCreationTime.dwHighDateTime << 32) + info.ftCreationTime.dwLowDateTime).ToLocalTime();
                    DateTime lastAccessTime = DateTime.FromFileTimeUtc(
                        ((long)info.ftLastAccessTime.dwHighDateTime << 32) + info.ftLastAccessTime.dwLowDateTime).ToLocalTime();
                    bool isDirectory = (info.dwFileAttributes & FILE_ATTRIBUTE_DIRECTORY) != 0;
                    // The size halves combine like the times. High 1 and low 5 give 4294967301
                    // bytes. Type is 1 for a directory and 0 for a file.
                    details = new ExtendedFileInfo
                    {
                        FilePath = filePath,
                        LongFilePath = extendedPath,
                        FileName = fileName,
                        Size = ((long)info.nFileSizeHigh << 32) + info.nFileSizeLow,
                        LastWriteTime = lastWriteTime,
                        Type = isDirectory ? (byte)1 : (byte)0,
                        CreationTime = creationTime,
                        LastAccessTime = lastAccessTime,
                        FileAttributes = info.dwFileAttributes,
                        IsDirectory = isDirectory
                    };
                    return true;
                }
                finally
                {
                    // Runs on every exit after a successful open, including a
                    // GetFileInformationByHandle failure, so the handle never leaks.
                    CloseHandle(handle);
                }
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in GetLongFileItemDetailsFileInfo: {ex}";
                return false;
            }
        }

        /// <summary>
        /// Gets the attributes of a long folder path using GetFileAttributesW.
        /// </summary>
        /// <param name="folderPath">The path of the folder to get attributes for (supports paths exceeding 260 characters).</param>
        /// <param name="attributes">The retrieved folder attributes.</param>
        /// <param name="errorMessage">Error message populated on failure.</param>
        /// <returns>True if attributes were retrieved successfully; false otherwise.</returns>
        public static bool GetLongFolderAttributes(string folderPath, out uint attributes, out string errorMessage)
        {
            attributes = 0;
            errorMessage = string.Empty;

            try
            {
                // Validate input
                if (string.IsNullOrEmpty(folderPath))
                {
                    errorMessage = "Folder path is empty.";
                    return false;
                }

                // Remove trailing backslash unless it’s a root folder
                string trimmedPath = folderPath;
                // "\\?\C:" names the volume device rather than its root directory, so a drive root
                // keeps its backslash. Other trailing backslashes are removed.
                if (trimmedPath.EndsWith("\\") && !trimmedPath.EndsWith(":\\"))
                {
                    trimmedPath = trimmedPath.TrimEnd('\\');
                }

                // Add '\\?\' prefix if not present
                string extendedPath = trimmedPath;
                if (!extendedPath.StartsWith(@"\\?\"))
                {
                    if (extendedPath.StartsWith(@"\\"))
                        extendedPath = @"\\?\UNC" + extendedPath.Substring(1);
                    else
                        extendedPath = @"\\?\" + extendedPath;
                }

                // Get file attributes using Windows API
                attributes = GetFileAttributesW(extendedPath);
                // On this failure, the out value holds 0xFFFFFFFF and not 0, because it is
                // assigned before the check.
                if (attributes == INVALID_FILE_ATTRIBUTES)
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"GetFileAttributesW failed with error code {error} for path: {extendedPath}";
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = "Exception in GetLongFolderAttributes: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Opens a FileStream for a long path using file protocol handling with '\\?\' prefix.
        /// </summary>
        /// <param name="filePath">The path of the file to open (supports paths exceeding 260 characters).</param>
        /// <param name="mode">The FileMode for opening the file.</param>
        /// <param name="access">The FileAccess for the stream.</param>
        /// <param name="share">The FileShare for the stream.</param>
        /// <param name="fileStream">The opened FileStream, if successful.</param>
        /// <param name="errorMessage">Error message populated on failure.</param>
        /// <returns>True if the stream was opened successfully; false otherwise.</returns>
        public static bool OpenFileStream(string filePath, FileMode mode, FileAccess access, FileShare share, out FileStream fileStream, out string errorMessage)
        {
            fileStream = null;
            errorMessage = string.Empty;

            try
            {
                // Validate input
                if (string.IsNullOrEmpty(filePath))
                {
                    errorMessage = "File path is null or empty";
                    return false;
                }

                // Add '\\?\' prefix if not present
                string extendedPath = filePath;
                if (!extendedPath.StartsWith(@"\\?\"))
                {
                    if (extendedPath.StartsWith(@"\\"))
                        extendedPath = @"\\?\UNC" + extendedPath.Substring(1);
                    else
                        extendedPath = @"\\?\" + extendedPath;
                }

                // Validate path length
                if (extendedPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): {extendedPath.Length}";
                    return false;
                }

                // Check if path is a directory (avoid opening directories as files)
                uint attributes = GetFileAttributesW(extendedPath);
                // An unreadable or missing path passes this check, so the Create modes can still
                // make a new file.
                if (attributes != INVALID_FILE_ATTRIBUTES && (attributes & FILE_ATTRIBUTE_DIRECTORY) != 0)
                {
                    errorMessage = $"Path is a directory, not a file: {extendedPath}";
                    return false;
                }

                // Fallback for short paths (<248)
                if (extendedPath.Length <= 248 && !extendedPath.StartsWith(@"\\?\UNC\"))
                {
                    // The test uses the prefixed length, so a local path of up to 244 characters
                    // (248 minus the 4-character prefix) takes this branch. UNC paths never do,
                    // because they are prefixed to "\\?\UNC\".
                    try
                    {
                        // .NET APIs don't handle '\\?\' well, use path without prefix
                        string standardPath = extendedPath.StartsWith(@"\\?\") ? extendedPath.Substring(4) : extendedPath;
                        // The returned FileStream owns the file; the caller must dispose it.
                        fileStream = new FileStream(standardPath, mode, access, share);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        errorMessage = "Failed to open FileStream for short path: " + ex.ToString();
                        return false;
                    }
                }

                // Convert FileMode to CreateFileW disposition
                uint creationDisposition;
                // The numbers are the Win32 dispositions: 1 is CREATE_NEW, 2 is CREATE_ALWAYS, 3
                // is OPEN_EXISTING, 4 is OPEN_ALWAYS and 5 is TRUNCATE_EXISTING.
                switch (mode)
                {
                    case FileMode.CreateNew:
                        creationDisposition = 1; // CREATE_NEW
                        break;
                    case FileMode.Create:
                        creationDisposition = CREATE_ALWAYS;
                        break;
                    case FileMode.Open:
                        creationDisposition = OPEN_EXISTING;
                        break;
                    case FileMode.OpenOrCreate:
                        creationDisposition = 4; // OPEN_ALWAYS
                        break;
                    case FileMode.Truncate:
                        creationDisposition = 5; // TRUNCATE_EXISTING
                        break;
                    case FileMode.Append:
                        creationDisposition = APPEND;
                        break;
                    default:
                        errorMessage = $"Unsupported Filemode: {mode}";
                        return false;
                }

                // Convert FileAccess to CreateFileW desired access
                uint desiredAccess = 0;
                // FileAccess.ReadWrite has both bits set, so it asks for GENERIC_READ |
                // GENERIC_WRITE.
                if (access.HasFlag(FileAccess.Read))
                    desiredAccess |= GENERIC_READ;
                if (access.HasFlag(FileAccess.Write))
                    desiredAccess |= GENERIC_WRITE;

                // Convert FileShare to CreateFileW share mode
                uint shareMode = 0;
                // Only the Read and Write sharing bits are carried into shareMode.
                if (share.HasFlag(FileShare.Read))
                    shareMode |= FILE_SHARE_READ;
                if (share.HasFlag(FileShare.Write))
                    shareMode |= FILE_SHARE_WRITE;

                // Call CreateFileW
                IntPtr handle = CreateFileW(
                    extendedPath,
                    desiredAccess,
                    shareMode,
                    IntPtr.Zero,
                    creationDisposition,
                    FILE_ATTRIBUTE_NORMAL,
                    IntPtr.Zero);

                // Check for invalid handle
                if (handle == IntPtr.Zero || handle.ToInt64() == -1)
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"CreateFileW failed with error code {error} for path: {extendedPath}";
                    return false;
                }

                // Create FileStream from handle
                SafeFileHandle safeHandle = null;
                try
                {
                    // With ownsHandle true, disposing safeHandle or the FileStream built on it
                    // closes the native handle. From here on, the handle must not be closed any
                    // other way.
                    safeHandle = new SafeFileHandle(handle, true);
                    if (safeHandle.IsInvalid)
                    {
                        int error = Marshal.GetLastWin32Error();
                        errorMessage = $"Invalid SafeFileHandle for path: {extendedPath}, error code: {error}";
                        return false;
                    }

                    // access is the same argument that produced desiredAccess, so the stream's
                    // access matches the rights on the handle.
                    fileStream = new FileStream(safeHandle, access);
                    // The seek happens once, at open. Later writes continue from the end that
                    // existed at that moment.
                    if (mode == FileMode.Append)
                        fileStream.Seek(0, SeekOrigin.End);
                    return true;
                }
                catch (UnauthorizedAccessException)
                {
                    errorMessage = "Access denied";
                    safeHandle.Dispose();
                    return false;
                }
                catch (IOException)
                {
                    errorMessage = "IO error";
                    safeHandle.Dispose();
                    return false;
                }
                catch (Exception ex)
                {
                    errorMessage = $"Failed to create FileStream: {ex}";
                    safeHandle.Dispose();
                    return false;
                }
            }
            catch (UnauthorizedAccessException)
            {
                errorMessage = "Access denied";
                return false;
            }
            catch (IOException)
            {
                errorMessage = "IO error";
                return false;
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in OpenFileStream: {ex}";
                return false;
            }
        }

        /// <summary>
        /// Sets the attributes, creation time, last access time, and last write time of a directory.
        /// </summary>
        /// <param name="directoryPath">The path of the directory to modify (supports paths exceeding 260 characters).</param>
        /// <param name="fileAttributes">The attributes to apply to the directory, or null to skip.</param>
        /// <param name="creationTime">The creation time to set, or null to skip.</param>
        /// <param name="lastAccessTime">The last access time to set, or null to skip.</param>
        /// <param name="lastWriteTime">The last write time to set, or null to skip.</param>
        /// <param name="errorMessage">Error message populated on failure.</param>
        /// <returns>True if the properties were set successfully; false otherwise.</returns>

        public static bool SetLongPathDirectoryProperties(string directoryPath, uint? fileAttributes, DateTime? creationTime, DateTime? lastAccessTime, DateTime? lastWriteTime, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                // Validate input
                if (string.IsNullOrEmpty(directoryPath))
                {
                    errorMessage = "Directory path is null or empty";
                    RPCFTLog.WriteLogFile("E @ SetLongPathDirectoryProperties: " + errorMessage);
                    return false;
                }
                // Add '\\?\' prefix if not present
                string extendedPath = directoryPath;
                if (!extendedPath.StartsWith(@"\\?\"))
                {
                    if (extendedPath.StartsWith(@"\\"))
                        extendedPath = @"\\?\UNC" + extendedPath.Substring(1);
                    else
                        extendedPath = @"\\?\" + extendedPath;
                }

                // Validate path length
                if (extendedPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): {extendedPath.Length}";
                    return false;
                }

                // Verify that the path exists and is a directory
                uint attributes = GetFileAttributesW(extendedPath);
                if (attributes == INVALID_FILE_ATTRIBUTES)
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"GetFileAttributesW failed with error code {error} for path: {extendedPath}";
                    return false;
                }

                if ((attributes & FILE_ATTRIBUTE_DIRECTORY) == 0)
                {
                    errorMessage = $"Path is not a directory: {extendedPath}";
                    return false;
                }

                // Set file attributes if specified
                if (fileAttributes.HasValue)
                {
                    // Attributes are applied before the times, so a failure here returns before
                    // any timestamp changes.
                    if (!SetFileAttributesW(extendedPath, fileAttributes.Value))
                    {
                        int error = Marshal.GetLastWin32Error();
                        errorMessage = $"SetFileAttributesW failed with error code {error} for path: {extendedPath}";
                        return false;
                    }
                }

                // Set creation, last access, and last write times if specified
                if (creationTime.HasValue || lastAccessTime.HasValue || lastWriteTime.HasValue)
                {
                    // Open directory handle with FILE_FLAG_BACKUP_SEMANTICS for directories
                    IntPtr handle = CreateFileW(
                        extendedPath,
                        GENERIC_WRITE,
                        FILE_SHARE_READ | FILE_SHARE_WRITE,
                        IntPtr.Zero,
                        OPEN_EXISTING,
                        FILE_FLAG_BACKUP_SEMANTICS,
                        IntPtr.Zero);

                    // GENERIC_WRITE together with FILE_FLAG_BACKUP_SEMANTICS is needed to get a
                    // directory handle that SetFileTime accepts.
                    if (handle == IntPtr.Zero || handle.ToInt64() == -1)
                    {
                        int error = Marshal.GetLastWin32Error();
                        errorMessage = $"CreateFileW failed with error code {error} for path: {extendedPath}";
                        return false;
                    }

                    try
                    {
                        // Convert DateTime to FILETIME
                        FILETIME creationFileTime = new FILETIME();
                        FILETIME lastAccessFileTime = new FILETIME();
                        FILETIME lastWriteFileTime = new FILETIME();

                        if (creationTime.HasValue)
                        {
                            DateTime utcTime = creationTime.Value.ToUniversalTime();
                            long fileTime = utcTime.ToFileTime();
                            // ToUniversalTime treats a DateTime of Kind Unspecified as local. The
                            // low half keeps bits 0–31 and the high half bits 32–63, so
                            // 0x01D9A2B34C5D6E7F becomes low 0x4C5D6E7F and high 0x01D9A2B3.
                            creationFileTime.dwLowDateTime = (uint)(fileTime & 0xFFFFFFFF);
                            creationFileTime.dwHighDateTime = (uint)(fileTime >> 32);
                        }

                        if (lastAccessTime.HasValue)
                        {
                            DateTime utcTime = lastAccessTime.Value.ToUniversalTime();
                            long fileTime = utcTime.ToFileTime();
                            lastAccessFileTime.dwLowDateTime = (uint)(fileTime & 0xFFFFFFFF);
                            lastAccessFileTime.dwHighDateTime = (uint)(fileTime >> 32);
                        }

                        if (lastWriteTime.HasValue)
                        {
                            DateTime utcTime = lastWriteTime.Value.ToUniversalTime();
                            long fileTime = utcTime.ToFileTime();
                            lastWriteFileTime.dwLowDateTime = (uint)(fileTime & 0xFFFFFFFF);
                            lastWriteFileTime.dwHighDateTime = (uint)(fileTime >> 32);
                        }

                        // Set file times
                        if (!SetFileTime(handle, ref creationFileTime, ref lastAccessFileTime, ref lastWriteFileTime))
                        {
                            int error = Marshal.GetLastWin32Error();
                            errorMessage = $"SetFileTime failed with error code {error} for path: {extendedPath}";
                            RPCFTLog.WriteLogFile("E @ SetLongPathDirectoryProperties: " + errorMessage);
                            return false;
                        }
                    }
                    finally
                    {
                        // Runs whether SetFileTime succeeds or fails, so the directory handle is
                        // always released.
                        CloseHandle(handle);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in SetLongPathDirectoryProperties: {ex}";
                RPCFTLog.WriteLogFile("E @ SetLongPathDirectoryProperties: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Sets the properties (attributes and timestamps) of a file using the provided parameters.
        /// </summary>
        /// <param name="filePath">The path of the file to modify (supports paths exceeding 260 characters).</param>
        /// <param name="fileAttributes">The file attributes to set, or null to skip.</param>
        /// <param name="creationTime">The creation time to set, or null to skip.</param>
        /// <param name="lastAccessTime">The last access time to set, or null to skip.</param>
        /// <param name="lastWriteTime">The last write time to set, or null to skip.</param>
        /// <param name="errorMessage">Error message populated on failure.</param>
        /// <returns>True if the properties were set successfully; false otherwise.</returns>
        public static bool SetLongPathFileProperties(string filePath, FileAttributes? fileAttributes, DateTime? creationTime, DateTime? lastAccessTime, DateTime? lastWriteTime, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                // Validate input
                if (string.IsNullOrEmpty(filePath))
                {
                    errorMessage = "File path is null or empty";
                    RPCFTLog.WriteLogFile("E @ SetLongPathFileProperties: " + errorMessage);
                    return false;
                }

                // Add '\\?\' prefix if not present
                string extendedPath = filePath;
                if (!extendedPath.StartsWith(@"\\?\"))
                {
                    if (extendedPath.StartsWith(@"\\"))
                        extendedPath = @"\\?\UNC" + extendedPath.Substring(1);
                    else
                        extendedPath = @"\\?\" + extendedPath;
                }

                // Validate path length
                if (extendedPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): {extendedPath.Length}";
                    RPCFTLog.WriteLogFile("E @ SetLongPathFileProperties: " + errorMessage);
                    return false;
                }

                // Verify that the path exists and is a file (not a directory)
                uint attributes = GetFileAttributesW(extendedPath);
                if (attributes == INVALID_FILE_ATTRIBUTES)
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"GetFileAttributesW failed with error code {error} for path: {extendedPath}";
                    RPCFTLog.WriteLogFile("E @ SetLongPathFileProperties: " + errorMessage);
                    return false;
                }

                // Directories are refused because the handle below is opened without
                // FILE_FLAG_BACKUP_SEMANTICS, and CreateFileW cannot open a directory that way.
                if ((attributes & FILE_ATTRIBUTE_DIRECTORY) != 0)
                {
                    errorMessage = $"Path is a directory, not a file: {extendedPath}";
                    RPCFTLog.WriteLogFile("E @ SetLongPathFileProperties: " + errorMessage);
                    return false;
                }

                // Set file attributes if specified
                if (fileAttributes.HasValue)
                {
                    // FileAttributes values are the Win32 attribute bits, so the cast needs no
                    // mapping.
                    uint winAttributes = (uint)fileAttributes.Value;
                    // Attributes are set before the times. Setting ReadOnly here still lets the
                    // FILE_WRITE_ATTRIBUTES handle below open.
                    if (!SetFileAttributesW(extendedPath, winAttributes))
                    {
                        int error = Marshal.GetLastWin32Error();
                        errorMessage = $"SetFileAttributesW failed with error code {error} for path: {extendedPath}";
                        RPCFTLog.WriteLogFile("E @ SetLongPathFileProperties: " + errorMessage);
                        return false;
                    }
                }

                // Set creation, last access, and last write times if specified
                if (creationTime.HasValue || lastAccessTime.HasValue || lastWriteTime.HasValue)
                {
                    // Open file handle with FILE_ATTRIBUTE_NORMAL
                    IntPtr handle = CreateFileW(
                        extendedPath,
                        FILE_WRITE_ATTRIBUTES, // allowed on a read-only file, unlike GENERIC_WRITE
                        FILE_SHARE_READ | FILE_SHARE_WRITE,
                        IntPtr.Zero,
                        OPEN_EXISTING,
                        FILE_ATTRIBUTE_NORMAL,
                        IntPtr.Zero);

                    if (handle == IntPtr.Zero || handle.ToInt64() == -1)
                    {
                        int error = Marshal.GetLastWin32Error();
                        errorMessage = $"CreateFileW failed with error code {error} for path: {extendedPath}";
                        RPCFTLog.WriteLogFile("E @ SetLongPathFileProperties: " + errorMessage);
                        return false;
                    }

                    try
                    {
                        // Convert DateTime to FILETIME
                        FILETIME creationFileTime = new FILETIME();
                        FILETIME lastAccessFileTime = new FILETIME();
                        FILETIME lastWriteFileTime = new FILETIME();

                        if (creationTime.HasValue)
                        {
                            DateTime utcTime = creationTime.Value.ToUniversalTime();
                            long fileTime = utcTime.ToFileTime();
                            // Same split as in SetLongPathDirectoryProperties: bits 0–31 go to the
                            // low half and bits 32–63 to the high half, after conversion to UTC.
                            creationFileTime.dwLowDateTime = (uint)(fileTime & 0xFFFFFFFF);
                            creationFileTime.dwHighDateTime = (uint)(fileTime >> 32);
                        }

                        if (lastAccessTime.HasValue)
                        {
                            DateTime utcTime = lastAccessTime.Value.ToUniversalTime();
                            long fileTime = utcTime.ToFileTime();
                            lastAccessFileTime.dwLowDateTime = (uint)(fileTime & 0xFFFFFFFF);
                            lastAccessFileTime.dwHighDateTime = (uint)(fileTime >> 32);
                        }

                        if (lastWriteTime.HasValue)
                        {
                            DateTime utcTime = lastWriteTime.Value.ToUniversalTime();
                            long fileTime = utcTime.ToFileTime();
                            lastWriteFileTime.dwLowDateTime = (uint)(fileTime & 0xFFFFFFFF);
                            lastWriteFileTime.dwHighDateTime = (uint)(fileTime >> 32);
                        }

                        // Set file times
                        if (!SetFileTime(handle, ref creationFileTime, ref lastAccessFileTime, ref lastWriteFileTime))
                        {
                            int error = Marshal.GetLastWin32Error();
                            errorMessage = $"SetFileTime failed with error code {error} for path: {extendedPath}";
                            RPCFTLog.WriteLogFile("E @ SetLongPathFileProperties: " + errorMessage);
                            return false;
                        }
                    }
                    finally
                    {
                        CloseHandle(handle);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in SetLongPathFileProperties: {ex}";
                RPCFTLog.WriteLogFile("E @ SetLongPathFileProperties: " + errorMessage);
                return false;
            }
        }

        /// <summary>
        /// Sets specific attributes (Hidden, ReadOnly) for a folder using Windows API.
        /// </summary>
        /// <param name="folderPath">The path of the folder to modify (supports paths exceeding 260 characters).</param>
        /// <param name="attributesToSet">The attributes to set (Hidden, ReadOnly). Other attributes are preserved.</param>
        /// <param name="errorMessage">Error message populated on failure.</param>
        /// <returns>True if attributes were set successfully; false otherwise.</returns>
        public static bool SetLongFolderAttributes(string folderPath, FileAttributes attributesToSet, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                        // Validate input
                        if (string.IsNullOrEmpty(folderPath))
                        {
                            errorMessage = "Folder path is empty.";
                            return false;
                        }

                        // Remove trailing backslash unless it’s a root folder
                        string trimmedPath = folderPath;
                        if (trimmedPath.EndsWith("\\") && !trimmedPath.EndsWith(":\\"))
                        {
                            trimmedPath = trimmedPath.TrimEnd('\\');
                        }
                        string extendedPath = trimmedPath;
                        if (!extendedPath.StartsWith(@"\\?\"))
                        {
                            if (extendedPath.StartsWith(@"\\"))
                                extendedPath = @"\\?\UNC" + extendedPath.Substring(1);
                            else
                                extendedPath = @"\\?\" + extendedPath;
                        }


                        // Get current attributes using Windows API
                        uint currentAttributes = GetFileAttributesW(extendedPath);
                        if (currentAttributes == INVALID_FILE_ATTRIBUTES)
                        {
                            int error = Marshal.GetLastWin32Error();
                            errorMessage = $"GetFileAttributesW failed with error code {error} for path: {extendedPath}";
                            return false;
                        }

                        // Merge new attributes (only Hidden and ReadOnly)
                        uint newAttributes = currentAttributes;
                        // Bits are only ever added, never cleared. Other flags in attributesToSet
                        // are ignored. If neither Hidden nor ReadOnly is passed, the current value
                        // is written back unchanged.
                        if ((attributesToSet & FileAttributes.Hidden) != 0)
                        {
                            newAttributes |= (uint)FileAttributes.Hidden;
                        }
                        if ((attributesToSet & FileAttributes.ReadOnly) != 0)
                        {
                            newAttributes |= (uint)FileAttributes.ReadOnly;
                        }

                        // Set attributes using Windows API
                        if (!SetFileAttributesW(extendedPath, newAttributes))
                        {
                            int error = Marshal.GetLastWin32Error();
                            errorMessage = $"SetFileAttributesW failed with error code {error} for path: {extendedPath}";
                            return false;
                        }

                        return true;
                    }
            catch (Exception ex)
            {
                errorMessage = "Exception in SetLongFolderAttributes: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Creates directories for a long path using CreateDirectoryW, handling each segment.
        /// </summary>
        /// <param name="directoryPath">The path of the directory to create (supports paths exceeding 260 characters).</param>
        /// <param name="errorMessage">Error message populated on failure.</param>
        /// <returns>True if directories were created successfully; false otherwise.</returns>
        public static bool CreateLongPathDirectories(string directoryPath, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                // Validate input
                if (string.IsNullOrEmpty(directoryPath))
                {
                    errorMessage = "Directory path is null or empty";
                    RPCFTLog.WriteLogFile("E @ CreateLongPathDirectories: " + errorMessage);
                    return false;
                }
                // Add '\\?\' prefix if not present
                string extendedPath = directoryPath;
                if (!extendedPath.StartsWith(@"\\?\"))
                {
                    if (extendedPath.StartsWith(@"\\"))
                        extendedPath = @"\\?\UNC" + extendedPath.Substring(1);
                    else
                        extendedPath = @"\\?\" + extendedPath;
                }
                // An existing directory returns true at once, before the length check and the
                // segment walk.
                uint atti = GetFileAttributesW(extendedPath);
                if (atti != INVALID_FILE_ATTRIBUTES && (atti & FILE_ATTRIBUTE_DIRECTORY) != 0)
                {
                    return true; // Directory already exists
                }


                // Validate path length
                if (extendedPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): {extendedPath.Length}";
                    RPCFTLog.WriteLogFile("E @ CreateLongPathDirectories: " + errorMessage);
                    return false;
                }

                // Collect path segments using GetLongPathParentDirectoryName
                var segments = new List<string>();
                // Segments are gathered from leaf to root. For "\\?\C:\a\b", the list is
                // "\\?\C:\a\b" then "\\?\C:\a"; the drive root "\\?\C:" is never added, because
                // its parent is null.
                string currentPath = extendedPath;

                while (!string.IsNullOrEmpty(currentPath))
                {
                    // Get the parent directory of the current path
                    string parentPath = GetLongPathParentDirectoryName(currentPath, out errorMessage);
                    // GetLongPathParentDirectoryName returns null without a message at the root,
                    // so errorMessage is empty again when the loop ends normally.
                    if (string.IsNullOrEmpty(parentPath))
                        break;

                    // Add the valid path segment
                    segments.Add(currentPath);

                    // Update currentPath to the parent for next iteration
                    currentPath = parentPath;
                }

                // Reverse to process from root to leaf
                segments.Reverse();

                // Create each directory segment
                foreach (string segment in segments)
                {
                    // Check if segment exists
                    uint attributes = GetFileAttributesW(segment);
                    // A segment that cannot be read is treated as missing. CreateDirectoryW's
                    // error code then describes the failure.
                    if (attributes == INVALID_FILE_ATTRIBUTES)
                    {
                        // Segment doesn't exist, try to create it
                        if (!CreateDirectoryW(segment, IntPtr.Zero))
                        {
                            int error = Marshal.GetLastWin32Error();
                            errorMessage = $"CreateDirectoryW failed with error code {error} for path: {segment}";
                            RPCFTLog.WriteLogFile("E @ CreateLongPathDirectories: " + errorMessage);

                            return false;
                        }
                    }
                    else if ((attributes & FILE_ATTRIBUTE_DIRECTORY) == 0)
                    {
                        // Segment exists but is not a directory (e.g., a file)
                        errorMessage = $"Path exists but is not a directory: {segment}";
                        RPCFTLog.WriteLogFile("E @ CreateLongPathDirectories: " + errorMessage);
                        return false;
                    }
                    // If segment exists and is a directory, continue to next segment
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in CreateLongPathDirectories: {ex}";
                RPCFTLog.WriteLogFile("E @ CreateLongPathDirectories: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Gets all files and directories in a long path directory using FindFirstFileW and FindNextFileW.
        /// </summary>
        /// <param name="directoryPath">The path of the directory to query (supports paths exceeding 260 characters).</param>
        /// <param name="filePaths">List of file paths (excluding '.' and '..').</param>
        /// <param name="directoryPaths">List of directory paths (excluding '.' and '..').</param>
        /// <param name="errorMessage">Error message populated on failure.</param>
        /// <returns>True if files and directories were retrieved successfully; false otherwise.</returns>
        public static bool GetFilesAndDirectories(string directoryPath, out List<string> filePaths, out List<string> directoryPaths, out string errorMessage)
        {
            // The lists are created before any check, so callers get empty lists and never null,
            // even when the method returns false.
            filePaths = new List<string>();
            directoryPaths = new List<string>();
            errorMessage = string.Empty;

            try
            {
                // Validate input
                if (string.IsNullOrEmpty(directoryPath))
                {
                    errorMessage = "Directory path is null or empty";
                    RPCFTLog.WriteLogFile("E @ GetFilesAndDirectories: " + errorMessage);
                    return false;
                }

                // Add '\\?\' prefix if not present and path is long
                string extendedPath = directoryPath;
                // Only paths over 248 characters, or starting with \\, get the prefix. A short
                // local path is listed unprefixed, and every full path built below keeps the same
                // form as the input.
                if (extendedPath.Length > 248 || extendedPath.StartsWith(@"\\"))
                {
                    if (!extendedPath.StartsWith(@"\\?\"))
                    {
                        if (extendedPath.StartsWith(@"\\"))
                            extendedPath = @"\\?\UNC" + extendedPath.Substring(1);
                        else
                            extendedPath = @"\\?\" + extendedPath;
                    }
                }

                // Validate path length
                if (extendedPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): {extendedPath.Length}";
                    RPCFTLog.WriteLogFile("E @ GetFilesAndDirectories: " + errorMessage);
                    return false;
                }

                // Verify directory exists
                uint attributes = GetFileAttributesW(extendedPath);
                if (attributes == INVALID_FILE_ATTRIBUTES)
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"GetFileAttributesW failed with error code {error} for path: {extendedPath}";
                    RPCFTLog.WriteLogFile("E @ GetFilesAndDirectories: " + errorMessage);
                    return false;
                }
                if ((attributes & FILE_ATTRIBUTE_DIRECTORY) == 0)
                {
                    errorMessage = $"Path is not a directory: {extendedPath}";
                    RPCFTLog.WriteLogFile("E @ GetFilesAndDirectories: " + errorMessage);
                    return false;
                }

                // Prepare search path (append wildcard for finding all entries)
                string searchPath = extendedPath.EndsWith(@"\") ? extendedPath + "*" : extendedPath + @"\*";

                // Start search
                WIN32_FIND_DATA findData;
                // The search pattern is the directory plus "\*". For example, "C:\data" becomes
                // "C:\data\*", and "\\?\C:\data\" becomes "\\?\C:\data\*".
                IntPtr findHandle = FindFirstFileW(searchPath, out findData);
                // FindFirstFileW signals failure with INVALID_HANDLE_VALUE (-1). Zero is also
                // treated as failure so no bogus handle reaches FindClose.
                if (findHandle == IntPtr.Zero || findHandle.ToInt64() == -1)
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"FindFirstFileW failed with error code {error} for path: {searchPath}";
                    RPCFTLog.WriteLogFile("E @ GetFilesAndDirectories: " + errorMessage);
                    return false;
                }

                // Inside this do-while, continue jumps to the loop condition, so FindNextFileW
                // still runs after '.' and '..' are skipped. Rewriting it as a while loop with the
                // call in the body would loop forever on those entries.
                try
                {
                    // Process entries
                    do
                    {
                        // Skip '.' and '..'
                        if (findData.cFileName == "." || findData.cFileName == "..")
                            continue;

                        // Construct full path
                        string fullPath = extendedPath.EndsWith(@"\")
                            ? extendedPath + findData.cFileName
                            : extendedPath + @"\" + findData.cFileName;

                        // Check if it's a directory
                        if ((findData.dwFileAttributes & FILE_ATTRIBUTE_DIRECTORY) != 0)
                        {
                            // Junctions and directory symbolic links carry the directory bit, so
                            // they are listed here together with real subdirectories.
                            directoryPaths.Add(fullPath);
                        }
                        else
                        {
                            filePaths.Add(fullPath);
                        }
                    }
                    while (FindNextFileW(findHandle, out findData));

                    // Check if enumeration ended normally (ERROR_NO_MORE_FILES)
                    int lastError = Marshal.GetLastWin32Error();
                    // Entries gathered before a failing FindNextFileW stay in filePaths and
                    // directoryPaths. A false return can come with partly filled lists.
                    if (lastError != 18)
                    {
                        errorMessage = $"FindNextFileW failed with error code {lastError} for path: {searchPath}";
                        RPCFTLog.WriteLogFile("E @ GetFilesAndDirectories: " + errorMessage);
                        return false;
                    }

                    return true;
                }
                finally
                {
                    // Close find handle
                    FindClose(findHandle);
                }
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in GetFilesAndDirectories: {ex}";
                RPCFTLog.WriteLogFile("E @ GetFilesAndDirectories: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Deletes a long path directory using file protocol handling with '\\?\' prefix.
        /// </summary>
        /// <param name="directoryPath">The path of the directory to delete (supports paths exceeding 260 characters).</param>
        /// <param name="recursive">Whether to delete subdirectories and files recursively.</param>
        /// <param name="errorMessage">Error message populated on failure.</param>
        /// <returns>True if the directory was deleted successfully; false otherwise.</returns>
        public static bool DeleteLongPathDirectory(string directoryPath, bool recursive, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                // Validate input
                if (string.IsNullOrEmpty(directoryPath))
                {
                    errorMessage = "Directory path is null or empty";
                    RPCFTLog.WriteLogFile("E @ DeleteLongPathDirectory: " + errorMessage);
                    return false;
                }

                // Add '\\?\' prefix if not present
                string extendedPath = directoryPath;
                // Each recursive call checks its own path again. A short unprefixed parent can
                // therefore produce a prefixed call for a child deeper than 248 characters.
                if (directoryPath.Length > 248 || directoryPath.StartsWith(@"\\"))
                {
                    if (!extendedPath.StartsWith(@"\\?\"))
                    {
                        if (extendedPath.StartsWith(@"\\"))
                            extendedPath = @"\\?\UNC" + extendedPath.Substring(1);
                        else
                            extendedPath = @"\\?\" + extendedPath;
                    }
                }

                // Validate path length
                if (extendedPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): {extendedPath.Length}";
                    RPCFTLog.WriteLogFile("E @ DeleteLongPathDirectory: " + errorMessage);
                    return false;
                }

                // Verify that the path exists and is a directory
                uint attributes = GetFileAttributesW(extendedPath);
                if (attributes == INVALID_FILE_ATTRIBUTES)
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"GetFileAttributesW failed with error code {error} for path: {extendedPath}";
                    RPCFTLog.WriteLogFile("E @ DeleteLongPathDirectory: " + errorMessage);
                    return false;
                }

                if ((attributes & FILE_ATTRIBUTE_DIRECTORY) == 0)
                {
                    errorMessage = $"Path is not a directory: {extendedPath}";
                    RPCFTLog.WriteLogFile("E @ DeleteLongPathDirectory: " + errorMessage);
                    return false;
                }

                // Without recursion the directory must already be empty, because RemoveDirectoryW
                // refuses a directory that still has entries.
                if (recursive)
                {
                    // Get all files and directories in the directory
                    if (!GetFilesAndDirectories(extendedPath, out List<string> filePaths, out List<string> directoryPaths, out errorMessage))
                    {
                        RPCFTLog.WriteLogFile("E @ DeleteLongPathDirectory: " + errorMessage);
                        return false;
                    }
                    // Collect errors from file deletion
                    var fileDeleteErrors = new List<string>();

                    // Delete all files in parallel
                    Parallel.ForEach(filePaths, file =>
                    {
                        if (!DeleteLongPathFile(file, out string fileErrorMessage))
                        {
                            // Parallel.ForEach runs this delegate on several threads at once, and
                            // List<T> is not thread-safe, so every Add goes through the lock.
                            lock (fileDeleteErrors)
                            {
                                fileDeleteErrors.Add("E @ DeleteLongPathFile (" + file + "): " + fileErrorMessage);
                            }
                        }
                    });

                    // Check for any file deletion errors
                    if (fileDeleteErrors.Any())
                    {
                        // If any file could not be deleted, the method stops here. Subdirectories
                        // and the directory itself are then left untouched.
                        errorMessage = string.Join("; ", fileDeleteErrors);
                        RPCFTLog.WriteLogFile("E @ DeleteLongPathDirectory: " + errorMessage);
                        return false;
                    }

                    // Recursively delete subdirectories
                    foreach (string subDir in directoryPaths)
                    {
                        // A junction or directory link is removed itself; its target's files stay
                        bool isLink = (GetFileAttributesW(subDir) & FILE_ATTRIBUTE_REPARSE_POINT) != 0;
                        // A failed GetFileAttributesW returns all ones, which includes the reparse
                        // bit. An unreadable entry is therefore treated as a link and removed
                        // without recursing into it.
                        if (!DeleteLongPathDirectory(subDir, !isLink, out errorMessage))
                        {
                            RPCFTLog.WriteLogFile("E @ DeleteLongPathDirectory: " + errorMessage);
                            return false;
                        }
                    }
                }

                // Remove read-only attribute before deletion
                uint newAttributes = FILE_ATTRIBUTE_NORMAL;
                // FILE_ATTRIBUTE_NORMAL replaces every attribute bit, not just read-only. The
                // result is ignored, so a failure here does not stop the removal attempt.
                SetFileAttributesW(extendedPath, newAttributes);

                // Flush attributes by opening the directory
                IntPtr dirHandle = CreateFileW(
                    extendedPath,
                    GENERIC_WRITE,
                    FILE_SHARE_READ | FILE_SHARE_WRITE,
                    IntPtr.Zero,
                    OPEN_EXISTING,
                    FILE_FLAG_BACKUP_SEMANTICS,
                    IntPtr.Zero);

                // The handle is opened without FILE_SHARE_DELETE. It is closed before
                // RemoveDirectoryW, because an open handle would make the removal fail. A failed
                // open is not an error; the flush is just skipped.
                if (dirHandle != IntPtr.Zero && dirHandle.ToInt64() != -1)
                {
                    FlushFileBuffers(dirHandle);
                    CloseHandle(dirHandle);
                }

                // Delete the directory using Windows API
                if (!RemoveDirectoryW(extendedPath))
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"RemoveDirectoryW failed with error code {error} for path: {extendedPath}";
                    RPCFTLog.WriteLogFile("E @ DeleteLongPathDirectory: " + errorMessage);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in DeleteLongPathDirectory: {ex}";
                RPCFTLog.WriteLogFile("E @ DeleteLongPathDirectory: " + ex.ToString());
                return false;
            }
        }


        /// <summary>
        /// Sets access control rules for a long path directory using Windows API and .NET DirectorySecurity.
        /// </summary>
        /// <param name="directoryPath">The path of the directory to modify (supports paths exceeding 260 characters).</param>
        /// <param name="accessRule">The FileSystemAccessRule to apply.</param>
        /// <param name="errorMessage">Error message populated on failure.</param>
        /// <returns>True if the access control rule was set successfully; false otherwise.</returns>

        public static bool SetDirectoryAccessControl(string directoryPath, FileSystemAccessRule accessRule, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                // Validate input
                if (string.IsNullOrEmpty(directoryPath))
                {
                    errorMessage = "Directory path is null or empty";
                    RPCFTLog.WriteLogFile("E @ SetDirectoryAccessControl: " + errorMessage);
                    return false;
                }

                // Add '\\?\' prefix if not present and path is long
                string extendedPath = directoryPath;
                bool isLongPath = false;
                // A path over 248 characters, or any path starting with \\, including UNC and
                // already-prefixed paths, goes through the native security calls. Shorter local
                // paths use the .NET API.
                if (directoryPath.Length > 248 || directoryPath.StartsWith(@"\\"))
                {
                    isLongPath = true;
                    if (!extendedPath.StartsWith(@"\\?\"))
                    {
                        if (extendedPath.StartsWith(@"\\"))
                            extendedPath = @"\\?\UNC" + extendedPath.Substring(1);
                        else
                            extendedPath = @"\\?\" + extendedPath;
                    }
                }

                // Validate path length
                if (extendedPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): {extendedPath.Length}";
                    RPCFTLog.WriteLogFile("E @ SetDirectoryAccessControl: " + errorMessage);
                    return false;
                }

                // Verify directory exists
                uint attributes = GetFileAttributesW(extendedPath);
                if (attributes == INVALID_FILE_ATTRIBUTES)
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"GetFileAttributesW failed with error code {error} for path: {extendedPath}";
                    RPCFTLog.WriteLogFile("E @ SetDirectoryAccessControl: " + errorMessage);
                    return false;
                }
                if ((attributes & FILE_ATTRIBUTE_DIRECTORY) == 0)
                {
                    errorMessage = $"Path is not a directory: {extendedPath}";
                    RPCFTLog.WriteLogFile("E @ SetDirectoryAccessControl: " + errorMessage);
                    return false;
                }

                // For short paths (<248 chars), use .NET DirectorySecurity
                if (!isLongPath)
                {
                    try
                    {
                        string standardPath = extendedPath.StartsWith(@"\\?\") ? extendedPath.Substring(4) : extendedPath;
                        DirectorySecurity dirSecurity = Directory.GetAccessControl(standardPath);
                        dirSecurity.AddAccessRule(accessRule);
                        Directory.SetAccessControl(standardPath, dirSecurity);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        errorMessage = $"Failed to set access control using .NET API: {ex}";
                        RPCFTLog.WriteLogFile("E @ SetDirectoryAccessControl: " + errorMessage);
                        return false;
                    }
                }

                // For long paths, use Windows API with '\\?\' prefix
                // Get current security descriptor
                uint result = GetNamedSecurityInfoW(
                    extendedPath,
                    (uint)SE_OBJECT_TYPE.SE_FILE_OBJECT,
                    DACL_SECURITY_INFORMATION,
                    out IntPtr pOwner,
                    out IntPtr pGroup,
                    out IntPtr pDacl,
                    out IntPtr pSacl,
                    out IntPtr pSD);

                // No descriptor was allocated when this call fails, so returning here skips
                // LocalFree on purpose.
                if (result != 0)
                {
                    errorMessage = $"GetNamedSecurityInfoW failed with error code {result} for path: {extendedPath}";
                    RPCFTLog.WriteLogFile("E @ SetDirectoryAccessControl: " + errorMessage);
                    return false;
                }

                try
                {
                    // Convert FileSystemAccessRule to ACL entry, added to the directory's current rules
                    DirectorySecurity dirSecurity = new DirectorySecurity();
                    // The OS descriptor is copied into managed bytes so DirectorySecurity can
                    // parse it. Loading only the Access section means the new rule is added to the
                    // existing DACL rather than replacing it.
                    byte[] currentDescriptor = new byte[GetSecurityDescriptorLength(pSD)];
                    Marshal.Copy(pSD, currentDescriptor, 0, currentDescriptor.Length);
                    dirSecurity.SetSecurityDescriptorBinaryForm(currentDescriptor, AccessControlSections.Access);
                    dirSecurity.AddAccessRule(accessRule);

                    // Extract the new ACL from DirectorySecurity
                    RawAcl newDacl = new RawSecurityDescriptor(dirSecurity.GetSecurityDescriptorBinaryForm(), 0).DiscretionaryAcl;
                    // Going through RawSecurityDescriptor extracts only the ACL bytes, because
                    // SetNamedSecurityInfoW takes a pointer to an ACL, not to a full descriptor.
                    byte[] aclBytes = new byte[newDacl.BinaryLength];
                    newDacl.GetBinaryForm(aclBytes, 0);
                    // The unmanaged copy must outlive SetNamedSecurityInfoW. It is freed in the
                    // inner finally, before pSD is freed in the outer one.
                    IntPtr pNewDacl = Marshal.AllocHGlobal(aclBytes.Length);
                    Marshal.Copy(aclBytes, 0, pNewDacl, aclBytes.Length);

                    // Only DACL_SECURITY_INFORMATION is passed, so owner, group and SACL stay as
                    // they are, and their zero pointers are not read.
                    try
                    {
                        // Set new security descriptor
                        result = SetNamedSecurityInfoW(
                            extendedPath,
                            (uint)SE_OBJECT_TYPE.SE_FILE_OBJECT,
                            DACL_SECURITY_INFORMATION,
                            IntPtr.Zero, // pSidOwner
                            IntPtr.Zero, // pSidGroup
                            pNewDacl,    // pDacl
                            IntPtr.Zero  // pSacl
                        );

                        if (result != 0)
                        {
                            errorMessage = $"SetNamedSecurityInfoW failed with error code {result} for path: {extendedPath}";
                            RPCFTLog.WriteLogFile("E @ SetDirectoryAccessControl: " + errorMessage);

                            return false;
                        }

                        return true;
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(pNewDacl);
                    }
                }
                finally
                {
                    // pOwner, pGroup, pDacl and pSacl point into the block behind pSD. Only pSD is
                    // freed, and none of those pointers may be used after this line.
                    LocalFree(pSD);
                }
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in SetDirectoryAccessControl: {ex}";
                RPCFTLog.WriteLogFile("E @ SetDirectoryAccessControl: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Moves a long path directory using file protocol handling with '\\?\' prefix.
        /// </summary>
        /// <param name="sourceDirName">The path of the directory to move (supports paths exceeding 260 characters).</param>
        /// <param name="destDirName">The destination path for the directory (supports paths exceeding 260 characters).</param>
        /// <param name="errorMessage">Error message populated on failure.</param>
        /// <returns>True if the directory was moved successfully; false otherwise.</returns>
        public static bool MoveLongPathDirectory(string sourceDirName, string destDirName, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                // Validate input
                if (string.IsNullOrEmpty(sourceDirName) || string.IsNullOrEmpty(destDirName))
                {
                    errorMessage = "Source or destination directory path is null or empty";
                    RPCFTLog.WriteLogFile("E @ MoveLongPathDirectory: " + errorMessage);
                    return false;
                }

                // Add '\\?\' prefix if not present and path is long
                bool isLongPath = sourceDirName.Length > 248 || destDirName.Length > 248 || sourceDirName.StartsWith(@"\\") || destDirName.StartsWith(@"\\");
                string extendedSourcePath = sourceDirName;
                string extendedDestPath = destDirName;

                if (isLongPath)
                {
                    if (!extendedSourcePath.StartsWith(@"\\?\"))
                    {
                        extendedSourcePath = extendedSourcePath.StartsWith(@"\\")
                            ? @"\\?\UNC" + extendedSourcePath.Substring(1)
                            : @"\\?\" + extendedSourcePath;
                    }
                    if (!extendedDestPath.StartsWith(@"\\?\"))
                    {
                        extendedDestPath = extendedDestPath.StartsWith(@"\\")
                            ? @"\\?\UNC" + extendedDestPath.Substring(1)
                            : @"\\?\" + extendedDestPath;
                    }
                }

                // Validate path lengths
                if (extendedSourcePath.Length > 32767 || extendedDestPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): Source: {extendedSourcePath.Length}, Dest: {extendedDestPath.Length}";
                    RPCFTLog.WriteLogFile("E @ MoveLongPathDirectory: " + errorMessage);
                    return false;
                }

                // Verify source directory exists and is a directory
                if (PathFileStatus(extendedSourcePath, out errorMessage) != PathStatus.DirectoryExists)
                {
                    // The text from PathFileStatus is appended so the underlying
                    // GetFileAttributesW code is kept in the message.
                    errorMessage = $"Source is not an existing directory: {sourceDirName}. Error: {errorMessage}";
                    RPCFTLog.WriteLogFile("E @ MoveLongPathDirectory: " + errorMessage);
                    return false;
                }

                // Verify destination does not exist
                var destExistStatus = PathFileStatus(extendedDestPath, out errorMessage);
                // Only an existing file or directory blocks the move. A DoesNotExist or Error
                // status lets it continue. errorMessage keeps this probe's text, so a later
                // success can return true with a non-empty message.
                if (destExistStatus == PathStatus.DirectoryExists || destExistStatus == PathStatus.FileExists)
                {
                    errorMessage = $"Destination already exists: {destDirName}";
                    RPCFTLog.WriteLogFile("E @ MoveLongPathDirectory: " + errorMessage);
                    return false;
                }

                // For short paths (<248 chars), use .NET Directory.Move
                if (!isLongPath)
                {
                    try
                    {
                        string standardSourcePath = extendedSourcePath.StartsWith(@"\\?\") ? extendedSourcePath.Substring(4) : extendedSourcePath;
                        string standardDestPath = extendedDestPath.StartsWith(@"\\?\") ? extendedDestPath.Substring(4) : extendedDestPath;

                        Directory.Move(standardSourcePath, standardDestPath);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        errorMessage = $"Failed to move directory using .NET API: {ex}";
                        RPCFTLog.WriteLogFile("E @ MoveLongPathDirectory: " + errorMessage);
                        return false;
                    }
                }

                // For long paths, use MoveFileW with '\\?\' prefix
                RPCFTLog.WriteLogFile("MoveFileW source: " + extendedSourcePath + " to dest: " + extendedDestPath);
                // MoveFileW is called without flags, so a directory move only succeeds within one
                // volume. An existing destination makes it fail even if the check above passed.
                if (!MoveFileW(extendedSourcePath, extendedDestPath))
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"MoveFileW failed with error code {error} for source: {extendedSourcePath} to dest: {extendedDestPath}";
                    RPCFTLog.WriteLogFile("E @ MoveLongPathDirectory: " + errorMessage);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in MoveLongPathDirectory: {ex}";
                RPCFTLog.WriteLogFile("E @ MoveLongPathDirectory: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Deletes a long path file using file protocol handling with '\\?\' prefix.
        /// </summary>
        /// <param name="filePath">The path of the file to delete (supports paths exceeding 260 characters).</param>
        /// <param name="errorMessage">Error message populated on failure.</param>
        /// <returns>True if the file was deleted successfully; false otherwise.</returns>
        public static bool DeleteLongPathFile(string filePath, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                // Validate input
                if (string.IsNullOrEmpty(filePath))
                {
                    errorMessage = "File path is null or empty";
                    RPCFTLog.WriteLogFile("E @ DeleteLongPathFile: " + errorMessage);
                    return false;
                }

                // Add '\\?\' prefix if not present and path is long
                bool isLongPath = filePath.Length > 248 || filePath.StartsWith(@"\\");
                // A path starting with \\ counts as long at any length, so every UNC path is
                // deleted through DeleteFileW.
                string extendedPath = filePath;
                if (isLongPath && !extendedPath.StartsWith(@"\\?\"))
                {
                    extendedPath = extendedPath.StartsWith(@"\\")
                        ? @"\\?\UNC" + extendedPath.Substring(1)
                        : @"\\?\" + extendedPath;
                }

                // Validate path length
                if (extendedPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): {extendedPath.Length}";
                    RPCFTLog.WriteLogFile("E @ DeleteLongPathFile: " + errorMessage);
                    return false;
                }

                // Verify file exists and is not a directory
                var fileExistStatus = PathFileStatus(extendedPath, out errorMessage);
                if (fileExistStatus == PathStatus.DirectoryExists)
                {
                    errorMessage = $"Path is a directory, not a file: {filePath}";
                    RPCFTLog.WriteLogFile("E @ DeleteLongPathFile: " + errorMessage);
                    return false;
                }
                // A missing file counts as deleted. Repeat calls, and calls for files already
                // removed by another thread, return true.
                if (fileExistStatus == PathStatus.DoesNotExist)
                {
                    return true;
                }
                // PathFileStatus returns Error only for an empty or overlong path or an exception.
                // A missing or unreadable path comes back as DoesNotExist.
                if (fileExistStatus == PathStatus.Error)
                {
                    errorMessage = $"Error checking file status: {errorMessage}";
                    RPCFTLog.WriteLogFile("E @ DeleteLongPathFile: " + errorMessage);
                    return false;
                }

                // Remove read-only attribute before deletion
                SetFileAttributesW(extendedPath, FILE_ATTRIBUTE_NORMAL);

                // For short paths (<248 chars), use .NET File.Delete
                if (!isLongPath)
                {
                    // The attribute reset above runs for both branches. File.Delete throws for a
                    // read-only file, so it depends on that reset as well.
                    try
                    {
                        // The caller's original path is passed here, unprefixed, as the .NET API
                        // expects.
                        File.Delete(filePath);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        errorMessage = $"Failed to delete file using .NET API: {ex}";
                        RPCFTLog.WriteLogFile("E @ DeleteLongPathFile: " + errorMessage);
                        return false;
                    }
                }

                // For long paths, use DeleteFileW with '\\?\' prefix
                if (!DeleteFileW(extendedPath))
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"DeleteFileW failed with error code {error} for path: {filePath}";
                    RPCFTLog.WriteLogFile("E @ DeleteLongPathFile: " + errorMessage);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in DeleteLongPathFile: {ex}";
                RPCFTLog.WriteLogFile("E @ DeleteLongPathFile: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Copies a long path file using file protocol handling with '\\?\' prefix.
        /// </summary>
        /// <param name="sourceFileName">The path of the source file to copy (supports paths exceeding 260 characters).</param>
        /// <param name="destFileName">The destination path for the file (supports paths exceeding 260 characters).</param>
        /// <param name="overwrite">Whether to allow overwriting an existing destination file.</param>
        /// <param name="errorMessage">Error message populated on failure.</param>
        /// <returns>True if the file was copied successfully; false otherwise.</returns>
        public static bool CopyLongPathFile(string sourceFileName, string destFileName, bool overwrite, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                // Validate input
                if (string.IsNullOrEmpty(sourceFileName) || string.IsNullOrEmpty(destFileName))
                {
                    errorMessage = "Source or destination file path is null or empty";
                    RPCFTLog.WriteLogFile("E @ CopyLongPathFile: " + errorMessage);
                    return false;
                }

                // Add '\\?\' prefix if not present and path is long
                bool isLongPath = sourceFileName.Length > 248 || destFileName.Length > 248 || sourceFileName.StartsWith(@"\\") || destFileName.StartsWith(@"\\");
                // If either path is long or UNC, both get the prefix so CopyFileW sees matching
                // forms.
                string extendedSourcePath = sourceFileName;
                string extendedDestPath = destFileName;

                if (isLongPath)
                {
                    if (!extendedSourcePath.StartsWith(@"\\?\"))
                    {
                        extendedSourcePath = extendedSourcePath.StartsWith(@"\\")
                            ? @"\\?\UNC" + extendedSourcePath.Substring(1)
                            : @"\\?\" + extendedSourcePath;
                    }
                    if (!extendedDestPath.StartsWith(@"\\?\"))
                    {
                        extendedDestPath = extendedDestPath.StartsWith(@"\\")
                            ? @"\\?\UNC" + extendedDestPath.Substring(1)
                            : @"\\?\" + extendedDestPath;
                    }
                }

                // Validate path lengths
                if (extendedSourcePath.Length > 32767 || extendedDestPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): Source: {extendedSourcePath.Length}, Dest: {extendedDestPath.Length}";
                    RPCFTLog.WriteLogFile("E @ CopyLongPathFile: " + errorMessage);
                    return false;
                }

                // Verify source file exists and is not a directory
                var sourceExistStatus = PathFileStatus(extendedSourcePath, out errorMessage);
                // Any status other than FileExists stops the copy, including Error. The
                // destination is not checked beforehand; overwrite decides what happens if it
                // exists.
                if (sourceExistStatus != PathStatus.FileExists)
                {
                    errorMessage = sourceExistStatus == PathStatus.DirectoryExists
                        ? $"Source is a directory, not a file: {sourceFileName}"
                        : $"Source file does not exist: {sourceFileName}. Error: {errorMessage}";
                    RPCFTLog.WriteLogFile("E @ CopyLongPathFile: " + errorMessage);
                    return false;
                }

                // For short paths (<248 chars), use .NET File.Copy
                if (!isLongPath)
                {
                    // Both branches honour overwrite: File.Copy takes it directly, and CopyFileW
                    // takes its inverse as bFailIfExists.
                    try
                    {
                        File.Copy(sourceFileName, destFileName, overwrite);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        errorMessage = $"Failed to copy file using .NET API: {ex}";
                        RPCFTLog.WriteLogFile("E @ CopyLongPathFile: " + errorMessage);
                        return false;
                    }
                }

                // For long paths, use CopyFileW with '\\?\' prefix
                if (!CopyFileW(extendedSourcePath, extendedDestPath, !overwrite))
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"CopyFileW failed with error code {error} for source: {sourceFileName} to dest: {destFileName}";
                    RPCFTLog.WriteLogFile("E @ CopyLongPathFile: " + errorMessage);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in CopyLongPathFile: {ex}";
                RPCFTLog.WriteLogFile("E @ CopyLongPathFile: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Moves a long path file using file protocol handling with '\\?\' prefix.
        /// </summary>
        /// <param name="sourceFileName">The path of the source file to move (supports paths exceeding 260 characters).</param>
        /// <param name="destFileName">The destination path for the file (supports paths exceeding 260 characters).</param>
        /// <param name="errorMessage">Error message populated on failure.</param>
        /// <returns>True if the file was moved successfully; false otherwise.</returns>
        public static bool MoveLongPathFile(string sourceFileName, string destFileName, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                // Validate input
                if (string.IsNullOrEmpty(sourceFileName) || string.IsNullOrEmpty(destFileName))
                {
                    errorMessage = "Source or destination file path is null or empty";
                    RPCFTLog.WriteLogFile("E @ MoveLongPathFile: " + errorMessage);
                    return false;
                }

                // Add '\\?\' prefix if not present and path is long
                bool isLongPath = sourceFileName.Length > 248 || destFileName.Length > 248 || sourceFileName.StartsWith(@"\\") || destFileName.StartsWith(@"\\");
                // If either path is long or UNC, both get the prefix, so MoveFileW never mixes
                // prefixed and plain forms.
                string extendedSourcePath = sourceFileName;
                string extendedDestPath = destFileName;

                if (isLongPath)
                {
                    if (!extendedSourcePath.StartsWith(@"\\?\"))
                    {
                        extendedSourcePath = extendedSourcePath.StartsWith(@"\\")
                            ? @"\\?\UNC" + extendedSourcePath.Substring(1)
                            : @"\\?\" + extendedSourcePath;
                    }
                    if (!extendedDestPath.StartsWith(@"\\?\"))
                    {
                        extendedDestPath = extendedDestPath.StartsWith(@"\\")
                            ? @"\\?\UNC" + extendedDestPath.Substring(1)
                            : @"\\?\" + extendedDestPath;
                    }
                }

                // Validate path lengths
                if (extendedSourcePath.Length > 32767 || extendedDestPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): Source: {extendedSourcePath.Length}, Dest: {extendedDestPath.Length}";
                    RPCFTLog.WriteLogFile("E @ MoveLongPathFile: " + errorMessage);
                    return false;
                }

                // Verify source file exists and is not a directory
                var sourceExistStatus = PathFileStatus(extendedSourcePath, out errorMessage);
                if (sourceExistStatus != PathStatus.FileExists)
                {
                    errorMessage = sourceExistStatus == PathStatus.DirectoryExists
                        ? $"Source is a directory, not a file: {sourceFileName}"
                        : $"Source file does not exist: {sourceFileName}. Error: {errorMessage}";
                    RPCFTLog.WriteLogFile("E @ MoveLongPathFile: " + errorMessage);
                    return false;
                }

                // Verify destination does not exist
                var destExistStatus = PathFileStatus(extendedDestPath, out errorMessage);
                // Like the directory move, an Error status for the destination does not block the
                // move. Only an existing file or directory does.
                if (destExistStatus == PathStatus.DirectoryExists || destExistStatus == PathStatus.FileExists)
                {
                    errorMessage = $"Destination already exists: {destFileName}";
                    RPCFTLog.WriteLogFile("E @ MoveLongPathFile: " + errorMessage);
                    return false;
                }

                // For short paths (<248 chars), use .NET File.Move
                if (!isLongPath)
                {
                    try
                    {
                        // File.Move throws if the destination exists, which matches the check
                        // above.
                        File.Move(sourceFileName, destFileName);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        errorMessage = $"Failed to move file using .NET API: {ex}";
                        RPCFTLog.WriteLogFile("E @ MoveLongPathFile: " + errorMessage);
                        return false;
                    }
                }

                // For long paths, use MoveFileW with '\\?\' prefix
                if (!MoveFileW(extendedSourcePath, extendedDestPath))
                {
                    // Without flags, MoveFileW can move a file to another volume by copying and
                    // deleting it.
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"MoveFileW failed with error code {error} for source: {sourceFileName} to dest: {destFileName}";
                    RPCFTLog.WriteLogFile("E @ MoveLongPathFile: " + errorMessage);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in MoveLongPathFile: {ex}";
                RPCFTLog.WriteLogFile("E @ MoveLongPathFile: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Checks if a long path file or directory is writable by appending '\\?\' prefix and attempting to open it with write access.
        /// </summary>
        /// <param name="path">The path of the file or directory to check (supports paths exceeding 260 characters).</param>
        /// <param name="errorMessage">Error message populated on failure.</param>
        /// <returns>True if the path is writable; false otherwise.</returns>
        public static bool IsPathWritable(string path, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                // Validate input
                if (string.IsNullOrEmpty(path))
                {
                    errorMessage = "Path is null or empty";
                    RPCFTLog.WriteLogFile("E @ IsPathWritable: " + errorMessage);
                    return false;
                }

                // Add '\\?\' prefix if not present
                string extendedPath = path;
                // The prefix is always added here regardless of length, so PathFileStatus and
                // CreateFileW get the same form of the path.
                if (!extendedPath.StartsWith(@"\\?\"))
                {
                    extendedPath = extendedPath.StartsWith(@"\\")
                        ? @"\\?\UNC" + extendedPath.Substring(1)
                        : @"\\?\" + extendedPath;
                }

                // Validate path length
                if (extendedPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): {extendedPath.Length}";
                    RPCFTLog.WriteLogFile("E @ IsPathWritable: " + errorMessage);
                    return false;
                }

                // Verify path exists
                var pathStatus = PathFileStatus(extendedPath, out errorMessage);
                if (pathStatus == PathStatus.DoesNotExist)
                {
                    errorMessage = $"Path does not exist: {extendedPath}";
                    RPCFTLog.WriteLogFile("E @ IsPathWritable: " + errorMessage);
                    return false;
                }
                if (pathStatus == PathStatus.Error)
                {
                    errorMessage = $"Error checking path status: {errorMessage}";
                    RPCFTLog.WriteLogFile("E @ IsPathWritable: " + errorMessage);
                    return false;
                }

                // Check if path is a directory
                if (pathStatus == PathStatus.DirectoryExists)
                {
                    // For directories, attempt to create and delete a temporary file
                    string tempFileName = Path.GetRandomFileName();
                    // Path.GetRandomFileName gives a short random name, so the probe file rarely
                    // collides with an existing entry in the directory.
                    string tempFilePath = extendedPath.EndsWith(@"\")
                        ? extendedPath + tempFileName
                        : extendedPath + @"\" + tempFileName;

                    // Try to create a temporary file with write access
                    IntPtr tempHandle = CreateFileW(
                        tempFilePath,
                        GENERIC_WRITE,
                        FILE_SHARE_READ | FILE_SHARE_WRITE,
                        IntPtr.Zero,
                        CREATE_ALWAYS,
                        FILE_ATTRIBUTE_NORMAL,
                        IntPtr.Zero);

                    if (tempHandle == IntPtr.Zero || tempHandle.ToInt64() == -1)
                    {
                        int error = Marshal.GetLastWin32Error();
                        errorMessage = $"CreateFileW failed with error code {error} for temp file: {tempFilePath}";
                        RPCFTLog.WriteLogFile("E @ IsPathWritable: " + errorMessage);
                        return false;
                    }

                    // The return value is fixed before the finally block runs. The handle is
                    // closed before DeleteFileW so the delete is not blocked by this process's own
                    // open handle. The delete result is ignored, so a leftover probe file does not
                    // change the answer.
                    try
                    {
                        return true;
                    }
                    finally
                    {
                        // Close the temporary file
                        CloseHandle(tempHandle);
                        // Clean up temporary file without error message
                        DeleteFileW(tempFilePath);
                    }
                }

                // Attempt to open the file with write access
                if (pathStatus == PathStatus.FileExists)
                {
                    // OPEN_EXISTING with GENERIC_WRITE neither creates nor truncates, so the
                    // file's content is unchanged. A read-only file, or one held open elsewhere
                    // without write sharing, reports false.
                    IntPtr handle = CreateFileW(
                        extendedPath,
                        GENERIC_WRITE,
                        FILE_SHARE_READ | FILE_SHARE_WRITE,
                        IntPtr.Zero,
                        OPEN_EXISTING,
                        FILE_ATTRIBUTE_NORMAL,
                        IntPtr.Zero);

                    if (handle == IntPtr.Zero || handle.ToInt64() == -1)
                    {
                        int error = Marshal.GetLastWin32Error();
                        errorMessage = $"CreateFileW failed with error code {error} for file: {extendedPath}";
                        RPCFTLog.WriteLogFile("E @ IsPathWritable: " + errorMessage);

                        return false;
                    }

                    try
                    {
                        return true;
                    }
                    finally
                    {
                        CloseHandle(handle);
                    }
                }

                // Reached only for a PathStatus value other than the four handled above.
                errorMessage = $"Unknown path status for: {extendedPath}";
                RPCFTLog.WriteLogFile("E @ IsPathWritable: " + errorMessage);
                return false;
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in IsPathWritable: {ex}";
                RPCFTLog.WriteLogFile("E @ IsPathWritable: " + ex.ToString());
                return false;
            }
        }
    }
}
