/*
 * Searches a folder tree page by page for entries whose lowercased name contains a pattern,
 * turning each hit into a HostFileDetails. GetNextSet works in three phases: it drains the seeded
 * input list, resumes the find handle left open by the previous call through GetNextItem, then
 * opens queued subfolders with GetFirstItem and steps on with GetNextItem. Every folder it meets
 * that is not excluded is added to m_folder_queue, so the walk reaches all levels. The find
 * handle, parent path and m_bNextItem carry the position between calls, and
 * App.bAbortSearchDic[con] is polled to stop early.
 */
using FileBrowser.cs;
using BranoVo.Transfer;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.AccessControl;

namespace BranoVo
{
    class SearchEnumeration
    {
        /// <summary>
        /// Folder being enumerated, always ending in a backslash; GetNextItem prefixes it to each
        /// name, and it is cleared when enumeration ends.
        /// </summary>
        private string m_strParentPath;
        /// <summary>
        /// True while m_hFindFile has entries left to read; GetNextItem returns 0 at once while it
        /// is false.
        /// </summary>
        private bool m_bNextItem;
        /// <summary>
        /// Seed paths set by Init_input_list and read in GetNextSet's first phase.
        /// </summary>
        private CArchiveList m_filelst;
        /// <summary>
        /// Folders found but not yet opened; every enumeration step adds to it, and GetNextSet's
        /// last phase drains it.
        /// </summary>
        private CArchiveList m_folder_queue;

        /// <summary>
        /// Open FindFirstFile handle, or INVALID_HANDLE_VALUE when none is open; it is kept between
        /// GetNextSet calls so a page can stop partway through a folder.
        /// </summary>
        private IntPtr m_hFindFile;
        private Win32API.DirEnumerator.WIN32_FIND_DATA m_lpFindFileData;
        /// <summary>
        /// Chooses the timestamp text: 6 and 7 get fixed invariant-culture patterns, any other
        /// value the current culture's default.
        /// </summary>
        private int VersionOsType;

        /// <summary>
        /// Resets the enumeration state; m_filelst is not touched here, and the constructor sets it
        /// right after.
        /// </summary>
        private void Init(int versionostype)
        {
            m_hFindFile = new IntPtr(Win32API.INVALID_HANDLE_VALUE);
            m_lpFindFileData = new Win32API.DirEnumerator.WIN32_FIND_DATA();
            m_strParentPath = string.Empty;
            m_bNextItem = false;
            m_folder_queue = new CArchiveList();
            VersionOsType = versionostype;
        }

        /// <summary>
        /// Joins the two 32-bit halves of the size: high 1 and low 5 give 2^32 + 5 = 4294967301.
        /// </summary>
        private long Calculate_FileSize(ref Win32API.DirEnumerator.WIN32_FIND_DATA FindFileData)
        {
            long lFileSize = 0;

            if (FindFileData.nFileSizeHigh == 0x00000000)
            {
                lFileSize = FindFileData.nFileSizeLow;
            }
            else
            {
                lFileSize = (((long)(FindFileData.nFileSizeHigh)) << 32) | FindFileData.nFileSizeLow;
            }

            return lFileSize;
        }

        /// <summary>
        /// True for the . and .. entries, so GetFirstItem neither reports nor queues them.
        /// </summary>
        private bool BasicFilter(string strItem)
        {
            bool b_FilterText = false;
            if (strItem == ".")
                b_FilterText = true;
            else if (strItem == "..")
                b_FilterText = true;
            return b_FilterText;
        }

        /// <summary>
        /// Matched by exact, case-sensitive full path, so these folders are neither queued nor
        /// reported; a path spelled another way is not matched.
        /// </summary>
        private List<string> ExcludeFolders = new List<string>() { @"C:\Program Files (x86)", @"C:\Program Files", @"C:\ProgramData", @"C:\Windows" };
        public SearchEnumeration(int versionostype)
        {
            Init(versionostype);
            m_filelst = new CArchiveList();
        }

        /// <summary>
        /// Empties both lists when the object is collected.
        /// </summary>
        ~SearchEnumeration()
        {
            if (m_filelst != null) { m_filelst.clear_list(); }
            if (m_folder_queue != null) { m_folder_queue.clear_list(); }
        }

        /// <summary>
        /// Copies every item of arcLst into a new m_filelst, replacing any earlier seed, then
        /// rewinds arcLst so the caller can read it again; get returns 1 while an item was read.
        /// </summary>
        public void Init_input_list(ref CArchiveList arcLst)
        {
            m_filelst = new CArchiveList();

            string strdata = string.Empty;
            while (arcLst.get(ref strdata) == 1)
            {
                m_filelst.add(strdata);
            }

            arcLst.goto_beginning();
        }
        /// <summary>
        /// Opens strParentPath and moves to its first entry other than . and .., returning 1 if one
        /// was found and 0 otherwise. A 1 does not mean a match: isFile is true only when the
        /// entry's name contains the pattern, for files and folders alike, and only then is
        /// sfileinfoitem filled. A folder that is found is queued unless excluded, whether or not
        /// it matches. On 1 the handle stays open for GetNextItem; on 0 it is closed and the parent
        /// path cleared.
        /// </summary>
        public int GetFirstItem(string strParentPath, ref string strFirstIem, ref bool isFile, string searchparttern, ref HostFileDetails sfileinfoitem, int con)
        {
            int nStatus = 1;
            sfileinfoitem = new HostFileDetails();
            isFile = false;

            // An empty path makes Last() throw, so strParentPath must be non-empty; the trailing
            // backslash lets names be appended directly.
            if ((strParentPath.Last() != '\\'))
            {
                strParentPath += "\\";
            }

            bool bFolderExists = false;
            string sErrMessage;
            PathStatus status = LongFilePathHandler.PathFileStatus(strParentPath, out sErrMessage);
            if (status == PathStatus.DirectoryExists)
            {
                bFolderExists = true;
            }

            if (bFolderExists == true)
            {
                this.m_strParentPath = strParentPath;
                // Asks for every entry; the pattern is applied afterwards by name.
                strParentPath += "*.*";
                string normalizestr = CommonEnum.GetInstance.NormalizeFilePath(strParentPath);
                this.m_hFindFile = Win32API.DirEnumerator.FindFirstFile(normalizestr, ref this.m_lpFindFileData);
                IntPtr hFile = new IntPtr(Win32API.INVALID_HANDLE_VALUE);
                if (m_hFindFile != hFile)
                {
                    bool bFileFound = false;
                    // Loops only to skip . and .. or to stop on abort; the first other entry ends
                    // the loop whether or not it matches.
                    do
                    {
                        // Aborting here leaves bFileFound false, so the handle is closed and 0 is
                        // returned.
                        if (App.bAbortSearchDic[con])
                        {
                            break;
                        }
                        if (BasicFilter(this.m_lpFindFileData.cFileName) == false)
                        {
                            strFirstIem = this.m_strParentPath + this.m_lpFindFileData.cFileName;
                            bFileFound = true;

                            if (LongFilePathHandler.PathFileStatus(strFirstIem, out sErrMessage) == PathStatus.DirectoryExists)
                            {
                                if (!ExcludeFolders.Contains(strFirstIem))
                                {
                                    m_folder_queue.add(strFirstIem);
                                    // The name is lowercased but the pattern is not, so the
                                    // pattern must be lowercase to match; an empty pattern matches
                                    // every name.
                                    if (m_lpFindFileData.cFileName.ToLower().Contains(searchparttern))
                                    {
                                        isFile = true;
                                        sfileinfoitem.nType = JALVERAConstants.FOLDER;
                                        sfileinfoitem.m_name = m_lpFindFileData.cFileName;
                                        sfileinfoitem.m_FullPath = strFirstIem;
                                        sfileinfoitem.lsize = "0";

                                        // Rebuilds the 64-bit FILETIME from its halves: the high
                                        // part shifted left 32 plus the low part read as unsigned,
                                        // so a low half with its top bit set is not taken as
                                        // negative. FromFileTime then converts it to local time.
                                        Int64 ftc_dwhighdatetime_ = m_lpFindFileData.ftLastWriteTime.dwHighDateTime;
                                        ftc_dwhighdatetime_ = ftc_dwhighdatetime_ << 32;
                                        if (VersionOsType == 6)
                                        {
                                            // Day first, two-digit year, 24-hour time followed by
                                            // an AM/PM designator.
                                            sfileinfoitem.m_lmd = (DateTime.FromFileTime(ftc_dwhighdatetime_ + (uint)m_lpFindFileData.ftLastWriteTime.dwLowDateTime).ToString("dd/MM/yy HH:mm:ss tt", CultureInfo.InvariantCulture));
                                        }
                                        else if (VersionOsType == 7)
                                        {
                                            // Month first, four-digit year, 24-hour time.
                                            sfileinfoitem.m_lmd = (DateTime.FromFileTime(ftc_dwhighdatetime_ + (uint)m_lpFindFileData.ftLastWriteTime.dwLowDateTime).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                                        }
                                        else
                                        {
                                            sfileinfoitem.m_lmd = (DateTime.FromFileTime(ftc_dwhighdatetime_ + (uint)m_lpFindFileData.ftLastWriteTime.dwLowDateTime).ToString());
                                        }
                                    }
                                }
                            }
                            else if (m_lpFindFileData.cFileName.ToLower().Contains(searchparttern)) // for files
                            {
                                isFile = true;
                                sfileinfoitem.nType = JALVERAConstants.FILE;
                                sfileinfoitem.m_name = m_lpFindFileData.cFileName;
                                sfileinfoitem.m_FullPath = strFirstIem;

                                // Rebuilds the size from its halves, lifting a negative low half
                                // by 2^32 to its unsigned value. Example: low -1 and high 2 give
                                // 4294967295 + 2 × 4294967296 = 12884901887.
                                Int64 nsize_ = m_lpFindFileData.nFileSizeLow;
                                if (m_lpFindFileData.nFileSizeLow < 0)
                                    nsize_ = nsize_ + 0x100000000L;
                                if (m_lpFindFileData.nFileSizeHigh > 0)
                                    nsize_ = nsize_ + m_lpFindFileData.nFileSizeHigh * 0x100000000L;
                                sfileinfoitem.lsize = nsize_.ToString();

                                Int64 ftc_dwhighdatetime = m_lpFindFileData.ftLastWriteTime.dwHighDateTime;
                                ftc_dwhighdatetime = ftc_dwhighdatetime << 32;
                                if (VersionOsType == 6)
                                {
                                    sfileinfoitem.m_lmd = (DateTime.FromFileTime(ftc_dwhighdatetime + (uint)m_lpFindFileData.ftLastWriteTime.dwLowDateTime).ToString("dd/MM/yy HH:mm:ss tt", CultureInfo.InvariantCulture));
                                }
                                else if (VersionOsType == 7)
                                {
                                    sfileinfoitem.m_lmd = (DateTime.FromFileTime(ftc_dwhighdatetime + (uint)m_lpFindFileData.ftLastWriteTime.dwLowDateTime).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                                }
                                else
                                {
                                    sfileinfoitem.m_lmd = (DateTime.FromFileTime(ftc_dwhighdatetime + (uint)m_lpFindFileData.ftLastWriteTime.dwLowDateTime).ToString());
                                }
                            }
                        }
                    }
                    while (bFileFound == false && Win32API.DirEnumerator.FindNextFile(this.m_hFindFile, ref this.m_lpFindFileData) == true);

                    // Reached when the folder held only . and .. or the search was aborted.
                    if (bFileFound == false)
                    {
                        nStatus = 0;
                        if (Win32API.DirEnumerator.FindClose(this.m_hFindFile) == true)
                        {
                            this.m_hFindFile = new IntPtr(Win32API.INVALID_HANDLE_VALUE);
                        }
                    }
                }
                else
                {
                    nStatus = 0;
                }
            }
            else
            {
                nStatus = 0;
            }

            // m_bNextItem tells GetNextItem whether a handle is ready to continue.
            if (nStatus == 1)
            {
                m_bNextItem = true;
            }
            else
            {
                m_bNextItem = false;
                m_strParentPath = string.Empty;
            }
            return nStatus;
        }
        /// <summary>
        /// Advances the open handle to its next entry and reports it as GetFirstItem does: it
        /// returns 1 for any entry read, with isFile true only on a name match. When no entry is
        /// left, or on abort, it closes the handle, clears the parent path and returns 0, so later
        /// calls return 0 until GetFirstItem opens another folder.
        /// </summary>
        public int GetNextItem(ref string strNextItem, ref bool isFile, string ssearch, ref HostFileDetails sfileinfoitem, int con)
        {
            int nStatus = 1;

            strNextItem = string.Empty;
            sfileinfoitem = new HostFileDetails();
            isFile = false;
            if (m_bNextItem == true)
            {
                IntPtr hFile = new IntPtr(Win32API.INVALID_HANDLE_VALUE);
                if (this.m_hFindFile != hFile)
                {
                    bool bFileFound = false;
                    // bFileFound ends the loop after one entry, so each call advances at most one
                    // entry.
                    while (bFileFound == false && Win32API.DirEnumerator.FindNextFile(this.m_hFindFile, ref this.m_lpFindFileData) == true)
                    {
                        // An abort after FindNextFile leaves bFileFound false, which closes the
                        // handle below.
                        if (App.bAbortSearchDic[con])
                        {
                            break;
                        }

                        strNextItem = this.m_strParentPath + this.m_lpFindFileData.cFileName;
                        bFileFound = true;
                        string sErrMessage;
                        if (LongFilePathHandler.PathFileStatus(strNextItem, out sErrMessage) == PathStatus.DirectoryExists)
                        {
                            if (!ExcludeFolders.Contains(strNextItem))
                            {
                                m_folder_queue.add(strNextItem);
                                if (m_lpFindFileData.cFileName.ToLower().Contains(ssearch))
                                {
                                    isFile = true;
                                    sfileinfoitem.nType = JALVERAConstants.FOLDER;
                                    sfileinfoitem.m_name = m_lpFindFileData.cFileName;
                                    sfileinfoitem.m_FullPath = strNextItem;
                                    sfileinfoitem.lsize = "0";

                                    Int64 ftc_dwhighdatetime_ = m_lpFindFileData.ftLastWriteTime.dwHighDateTime;
                                    ftc_dwhighdatetime_ = ftc_dwhighdatetime_ << 32;
                                    if (VersionOsType == 6)
                                    {
                                        sfileinfoitem.m_lmd = (DateTime.FromFileTime(ftc_dwhighdatetime_ + (uint)m_lpFindFileData.ftLastWriteTime.dwLowDateTime).ToString("dd/MM/yy HH:mm:ss tt", CultureInfo.InvariantCulture));
                                    }
                                    else if (VersionOsType == 7)
                                    {
                                        sfileinfoitem.m_lmd = (DateTime.FromFileTime(ftc_dwhighdatetime_ + (uint)m_lpFindFileData.ftLastWriteTime.dwLowDateTime).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                                    }
                                    else
                                    {
                                        sfileinfoitem.m_lmd = (DateTime.FromFileTime(ftc_dwhighdatetime_ + (uint)m_lpFindFileData.ftLastWriteTime.dwLowDateTime).ToString());
                                    }
                                }
                            }
                        }
                        else if (m_lpFindFileData.cFileName.ToLower().Contains(ssearch)) // for files
                        {
                            isFile = true;
                            sfileinfoitem.nType = JALVERAConstants.FILE;
                            sfileinfoitem.m_name = m_lpFindFileData.cFileName;
                            sfileinfoitem.m_FullPath = strNextItem;

                            Int64 nsize_ = m_lpFindFileData.nFileSizeLow;
                            if (m_lpFindFileData.nFileSizeLow < 0)
                                nsize_ = nsize_ + 0x100000000L;
                            if (m_lpFindFileData.nFileSizeHigh > 0)
                                nsize_ = nsize_ + m_lpFindFileData.nFileSizeHigh * 0x100000000L;
                            sfileinfoitem.lsize = nsize_.ToString();

                            Int64 ftc_dwhighdatetime = m_lpFindFileData.ftLastWriteTime.dwHighDateTime;
                            ftc_dwhighdatetime = ftc_dwhighdatetime << 32;
                            if (VersionOsType == 6)
                            {
                                sfileinfoitem.m_lmd = (DateTime.FromFileTime(ftc_dwhighdatetime + (uint)m_lpFindFileData.ftLastWriteTime.dwLowDateTime).ToString("dd/MM/yy HH:mm:ss tt", CultureInfo.InvariantCulture));
                            }
                            else if (VersionOsType == 7)
                            {
                                sfileinfoitem.m_lmd = (DateTime.FromFileTime(ftc_dwhighdatetime + (uint)m_lpFindFileData.ftLastWriteTime.dwLowDateTime).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                sfileinfoitem.m_lmd = (DateTime.FromFileTime(ftc_dwhighdatetime + (uint)m_lpFindFileData.ftLastWriteTime.dwLowDateTime).ToString());
                            }


                        }
                    }

                    if (bFileFound == false)
                    {
                        nStatus = 0;
                        m_bNextItem = false;
                        m_strParentPath = string.Empty;

                        if (Win32API.DirEnumerator.FindClose(this.m_hFindFile) == true)
                        {
                            this.m_hFindFile = new IntPtr(Win32API.INVALID_HANDLE_VALUE);
                        }
                    }
                }
                else
                {
                    nStatus = 0;
                }
            }
            else
            {
                nStatus = 0;
            }

            return nStatus;
        }

        /// <summary>
        /// Fills arrOutput with matches and returns how many entries were examined, not how many
        /// matched: with nSetMaxSize 100 a call may look at 100 entries and add only 3. A result
        /// below nSetMaxSize means the seed list, open handle and folder queue ran out before the
        /// limit, or the search was aborted.
        /// </summary>
        public int GetNextSet(ref List<HostFileDetails> arrOutput, string searchparttern, int con, int nSetMaxSize = 100)
        {
            int nCount = 0;

            String strNextItem = string.Empty;


            // Phase one reads seed paths, each counted whether or not it matches.
            while ((nCount < nSetMaxSize) && (m_filelst.get(ref strNextItem) == 1))
            {
                if (App.bAbortSearchDic[con])
                {
                    break;
                }
                nCount++;
                string sErrMessage;
                if (LongFilePathHandler.PathFileStatus(strNextItem, out sErrMessage) == PathStatus.DirectoryExists)
                {
                    // A seed folder is queued for descent and reported only if its own name
                    // matches.
                    if (!ExcludeFolders.Contains(strNextItem))
                    {
                        m_folder_queue.add(strNextItem);
                        DirectoryInfo directoryInfo = new DirectoryInfo(strNextItem);
                        if (directoryInfo.Name.ToLower().Contains(searchparttern))
                        {
                            var objNxtItem = new HostFileDetails();
                            objNxtItem.nType = JALVERAConstants.FOLDER; //directory
                            objNxtItem.m_name = directoryInfo.Name;
                            objNxtItem.lsize = "0";
                            objNxtItem.m_FullPath = strNextItem;

                            if (VersionOsType == 6)
                            {
                                objNxtItem.m_lmd = directoryInfo.LastWriteTime.ToString("dd/MM/yy HH:mm:ss tt", CultureInfo.InvariantCulture);
                            }
                            else if (VersionOsType == 7)
                            {
                                objNxtItem.m_lmd = directoryInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                objNxtItem.m_lmd = directoryInfo.LastWriteTime.ToString();
                            }

                            arrOutput.Add(objNxtItem);
                        }
                    }

                }
                else
                {
                    string errorMessage;
                    ExtendedFileInfo finfo;
                    // A seed file's size and last-write time come from GetLongFilePathItemDetails;
                    // a path it cannot read is logged and skipped but still counted.
                    if (LongFilePathHandler.GetLongFilePathItemDetails(strNextItem, out finfo, out errorMessage))
                    {
                        if (finfo.FileName.ToLower().Contains(searchparttern))
                        {
                            var objNxtItem = new HostFileDetails();
                            objNxtItem.nType = JALVERAConstants.FILE; //Files
                            objNxtItem.m_name = finfo.FileName;
                            objNxtItem.lsize = finfo.Size.ToString();
                            objNxtItem.m_FullPath = strNextItem;

                            if (VersionOsType == 6)
                            {
                                objNxtItem.m_lmd = finfo.LastWriteTime.ToString("dd/MM/yy HH:mm:ss tt", CultureInfo.InvariantCulture);
                            }
                            else if (VersionOsType == 7)
                            {
                                objNxtItem.m_lmd = finfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                objNxtItem.m_lmd = finfo.LastWriteTime.ToString();
                            }

                            arrOutput.Add(objNxtItem);

                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("E @ GetNextSet " + errorMessage);
                    }

                }
            }

            // Phase two resumes a folder left open by the previous call; on a first call
            // m_bNextItem is false and GetNextItem returns 0 at once.
            if (nCount >= nSetMaxSize)
            {
                return nCount;
            }
            String strSubtreeFirstItem = string.Empty;
            bool IsFile = false;
            var objFirstSubItem = new HostFileDetails();
            while (nCount < nSetMaxSize
                && GetNextItem(ref strSubtreeFirstItem, ref IsFile, searchparttern, ref objFirstSubItem, con)
                == 1)
            {
                if (App.bAbortSearchDic[con])
                {
                    break;
                }
                nCount++;
                // Entries that do not match still count toward the limit.
                if (IsFile == true)
                {
                    arrOutput.Add(objFirstSubItem);
                }
            }
            if (nCount >= nSetMaxSize)
            {
                return nCount;
            }

            // Phase three opens each queued folder and reads it until the limit; if the limit
            // falls partway through a folder, the handle stays open for phase two of the next
            // call. A folder that yields no entry is not counted, so many empty folders can be
            // passed in one call.
            while (nCount < nSetMaxSize && m_folder_queue.get(ref strNextItem) == 1)
            {
                if (App.bAbortSearchDic[con])
                {
                    break;
                }

                if (GetFirstItem(strNextItem, ref strSubtreeFirstItem, ref IsFile, searchparttern, ref objFirstSubItem, con)
              == 1)
                {
                    if (IsFile == true)
                    {
                        arrOutput.Add(objFirstSubItem);
                    }

                    // Counts the entry that GetFirstItem read.
                    nCount++;

                    while (nCount < nSetMaxSize
                        && GetNextItem(ref strSubtreeFirstItem, ref IsFile, searchparttern, ref objFirstSubItem, con)
                        == 1)
                    {
                        if (App.bAbortSearchDic[con])
                        {
                            break;
                        }
                        nCount++;
                        if (IsFile == true)
                        {
                            arrOutput.Add(objFirstSubItem);
                        }
                    }
                }
            }

            return nCount;
        }
    }
}
