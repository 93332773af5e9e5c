/*
 * Declares kernel32 directory enumeration: FindFirstFileW opens a search handle and fills a
 * find-data struct, FindNextFileW refills it for each further entry, and FindClose releases the
 * handle. Two struct layouts match the native WIN32_FIND_DATAW, one keeping the attributes as a
 * raw uint and the other as FileAttributes, whose int underlying type has the same 4-byte size.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace BranoVo
{
    /// <summary>
    /// kernel32 directory enumeration used by the search and transfer enumerators.
    /// </summary>
    public class Win32API
    {
        /// <summary>
        /// FindFirstFile returns this as an IntPtr when it fails, so compare the handle with new
        /// IntPtr(INVALID_HANDLE_VALUE); SetLastError lets Marshal.GetLastWin32Error give the
        /// cause.
        /// </summary>
        public const int INVALID_HANDLE_VALUE = -1;

        public class DirEnumerator
        {
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct WIN32_FIND_DATA
            {
                public uint dwFileAttributes;
                public FILETIME ftCreationTime;
                public FILETIME ftLastAccessTime;
                public FILETIME ftLastWriteTime;
                /// <summary>
                /// The size is split into 32-bit halves: ((ulong)nFileSizeHigh &lt;&lt; 32) |
                /// nFileSizeLow, so high 1 and low 5 give 4294967301.
                /// </summary>
                public uint nFileSizeHigh;
                public uint nFileSizeLow;
                public uint dwReserved0;
                public uint dwReserved1;
                /// <summary>
                /// ByValTStr with the Unicode charset inlines a fixed 260-character buffer,
                /// matching the native layout so the fields after it land at the right offsets.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
                public string cFileName;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
                public string cAlternateFileName;
            }

            [DllImport("kernel32.dll", EntryPoint = "FindFirstFileW", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr FindFirstFile(string lpFileName, ref WIN32_FIND_DATA lpFindFileData);

            [DllImport("kernel32.dll", EntryPoint = "FindNextFileW", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool FindNextFile(IntPtr hFindFile, ref WIN32_FIND_DATA lpFindFileData);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool FindClose(IntPtr hFindFile);
        }
    }

    /// <summary>
    /// FindFirstFileW / FindNextFileW data with the attributes as FileAttributes
    /// (FileTransferHostUI.FindFirstFileW, used by LocalFolderFileEnumerationForTransfer).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WIN32_FIND_DATAW
    {
        public FileAttributes dwFileAttributes;
        public FILETIME ftCreationTime;
        public FILETIME ftLastAccessTime;
        public FILETIME ftLastWriteTime;
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
        public uint dwReserved0;
        public uint dwReserved1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
        public string cAlternateFileName;
    }
}
