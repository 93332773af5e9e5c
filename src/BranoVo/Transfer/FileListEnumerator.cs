/*
 * Walks files and folders breadth-first with the Win32 FindFirstFile and FindNextFile calls,
 * handing out results in batches of at most nSetMaxSize. A batch first drains the copied input
 * list, then continues the directory search left open by the last call, then pops queued folders
 * and searches each in turn. Every folder found along the way is appended to m_folder_queue, so
 * its contents are visited later. The search handle, find-data buffer and parent path are shared,
 * so a first-item call must open a directory before the next-item calls continue it. The Info
 * variants count entries and sum sizes instead of returning paths.
 */
using BranoVo;
using BranoVo.Transfer;
using System;
using System.Collections.Generic;
using System.Linq;
using DirEnumerator = BranoVo.Win32API.DirEnumerator;

class CFileListEnumerator
{
    //File
    private String m_strParentPath;
    /// <summary>
    /// True after a successful first-item call and until a next-item call runs out of entries; the
    /// next-item methods return 0 while it is false.
    /// </summary>
    private bool m_bNextItem;
    /// <summary>
    /// Private copy of the caller's input paths, consumed once across batches through its own
    /// cursor.
    /// </summary>
    private CArchiveList m_filelst;
    /// <summary>
    /// Folders waiting to be searched, read in FIFO order; get only moves the cursor, so entries
    /// stay in the list after being read.
    /// </summary>
    CArchiveList m_folder_queue;
    /// <summary>
    /// The one open search handle; INVALID_HANDLE_VALUE marks that no search is open.
    /// </summary>
    private IntPtr m_hFindFile = new IntPtr(Win32API.INVALID_HANDLE_VALUE);
    /// <summary>
    /// Reused by every FindFirstFile/FindNextFile call on m_hFindFile, so its name and size fields
    /// always describe the most recent entry.
    /// </summary>
    private DirEnumerator.WIN32_FIND_DATA m_lpFindFileData = new DirEnumerator.WIN32_FIND_DATA();

    private void Init()
    {
        m_hFindFile = new IntPtr(Win32API.INVALID_HANDLE_VALUE);
        m_lpFindFileData = new DirEnumerator.WIN32_FIND_DATA();
        m_strParentPath = String.Empty;
        m_bNextItem = false;
        m_folder_queue = new CArchiveList();
    }

    /// <summary>
    /// Joins the two 32-bit halves into a 64-bit size: high 1 and low 16 give 4294967296 + 16 =
    /// 4294967312.
    /// </summary>
    private Int64 Calculate_FileSize(ref DirEnumerator.WIN32_FIND_DATA FindFileData)
    {
        Int64 lFileSize = 0;
        if (FindFileData.nFileSizeHigh == 0)
        {
            lFileSize = FindFileData.nFileSizeLow;
        }
        else
        {
            lFileSize = (Int64)(FindFileData.nFileSizeHigh) << 32 | FindFileData.nFileSizeLow;
        }
        return lFileSize;
    }

    /// <summary>
    /// Returns true for the "." and ".." directory entries so callers can skip them.
    /// </summary>
    private bool BasicFilter(string strItem)
    {
        bool blnNeedFilter = false;
        if (strItem == ".")
        {
            blnNeedFilter = true;
        }
        else if (strItem == "..")
        {
            blnNeedFilter = true;
        }
        return blnNeedFilter;
    }



    /// <summary>
    /// Opens a one-shot search on an existing file's path to read its size from the find data, then
    /// closes it. It returns 0 when the path is not a file or the search fails.
    /// </summary>
    private Int64 GetFileSize(string strFilePath)
    {
        Int64 llFileSize = 0;
        string resultPath;
        if (LongFilePathHandler.PathFileStatus(strFilePath, out resultPath) == PathStatus.FileExists)
        {
            IntPtr hSearch = new IntPtr(Win32API.INVALID_HANDLE_VALUE);
            DirEnumerator.WIN32_FIND_DATA FileData = new DirEnumerator.WIN32_FIND_DATA();

            hSearch = DirEnumerator.FindFirstFile(CommonEnum.GetInstance.NormalizeFilePath(strFilePath), ref FileData);
            IntPtr INVALID_HANDLE_VALUE = new IntPtr(Win32API.INVALID_HANDLE_VALUE);
            if (hSearch != INVALID_HANDLE_VALUE)
            {
                llFileSize = this.Calculate_FileSize(ref FileData);
                if (DirEnumerator.FindClose(hSearch))
                    hSearch = INVALID_HANDLE_VALUE;
            }
        }
        return llFileSize;
    }

    /// <summary>
    /// The caller's list is copied, so later adds to arcLst don't reach this enumerator.
    /// </summary>
    public CFileListEnumerator(ref CArchiveList arcLst)
    {
        Init();
        Init_input_list(ref arcLst);
    }

    public CFileListEnumerator()
    {
        Init();
        m_filelst = new CArchiveList();
    }

    ~CFileListEnumerator()
    {
        if (m_filelst != null)
            m_filelst.clear_list();

        if (m_folder_queue != null)
            m_folder_queue.clear_list();

        // Closes a search still open when the object is finalized, e.g. if a batch stopped
        // mid-directory.
        if (m_hFindFile != new IntPtr(Win32API.INVALID_HANDLE_VALUE))
            DirEnumerator.FindClose(m_hFindFile);
    }

    //Enumerator interface methods
    public void Init_input_list(ref CArchiveList arcLst)
    {
        m_filelst = new CArchiveList();
        String strItem = String.Empty;
        // Copies from arcLst's current cursor onward, so entries already read are not copied; the
        // rewind afterwards lets the caller read arcLst again from the start.
        while (arcLst.get(ref strItem) == 1)
        {
            m_filelst.add(strItem);
        }
        arcLst.goto_beginning();
    }

    /// <summary>
    /// Return one item in one time
    /// </summary>
    public int GetFirstItem(string strParentPath, ref string strFirstIem)
    {
        int nRetItem = 1;
        // Adds a trailing backslash so names can be appended directly to the stored parent path.
        // strParentPath must be non-empty, since Last() throws on an empty string.
        if (strParentPath.Last() != '\\')
            strParentPath += "\\";

        string resultPath;
        if (LongFilePathHandler.PathFileStatus(strParentPath, out resultPath) == PathStatus.DirectoryExists)
        {
            m_strParentPath = strParentPath;
            strParentPath += "*.*";
            var normalizeStr = CommonEnum.GetInstance.NormalizeFilePath(strParentPath);
            //Find the first file
            if (m_hFindFile != new IntPtr(Win32API.INVALID_HANDLE_VALUE))
                DirEnumerator.FindClose(m_hFindFile);
            // A search left open from an earlier directory was closed just above, because this
            // field holds only one handle.
            m_hFindFile = DirEnumerator.FindFirstFile(normalizeStr, ref m_lpFindFileData);
            IntPtr INVALID_HANDLE_VALUE = new IntPtr(Win32API.INVALID_HANDLE_VALUE);
            if (m_hFindFile != INVALID_HANDLE_VALUE)
            {
                bool bFirstItemFind = false;

                // Skips "." and ".." until a real entry is found or FindNextFile reports no more.
                // A folder found here is queued for later traversal.
                do
                {
                    if (!BasicFilter(m_lpFindFileData.cFileName))
                    {
                        strFirstIem = m_strParentPath + m_lpFindFileData.cFileName;
                        bFirstItemFind = true;
                        if (LongFilePathHandler.PathFileStatus(strFirstIem, out resultPath) == PathStatus.DirectoryExists)
                        {
                            m_folder_queue.add(strFirstIem);
                        }
                    }
                }
                while ((!bFirstItemFind) && (DirEnumerator.FindNextFile(m_hFindFile, ref m_lpFindFileData)));
                // A directory holding only "." and ".." yields no item: the handle is closed and 0
                // is returned.
                if (!bFirstItemFind)
                {
                    nRetItem = 0;
                    if (DirEnumerator.FindClose(m_hFindFile))
                        m_hFindFile = INVALID_HANDLE_VALUE;
                }
            }
            else
                nRetItem = 0;
        }
        else
            nRetItem = 0;

        // m_bNextItem and m_strParentPath are set together, so GetNextItem either continues this
        // directory or returns 0 at once.
        if (nRetItem == 1)
        {
            m_bNextItem = true;
        }
        else
        {
            m_bNextItem = false;
            m_strParentPath = String.Empty;
        }

        return nRetItem;
    }

    public int GetNextItem(ref string strNextItem)
    {
        int nRetItem = 1;
        strNextItem = String.Empty;
        if (m_bNextItem)
        {
            IntPtr INVALID_HANDLE_VALUE = new IntPtr(Win32API.INVALID_HANDLE_VALUE);
            if (m_hFindFile != INVALID_HANDLE_VALUE)
            {
                bool bNextItemFind = false;
                // The body runs at most once per call, because any entry FindNextFile returns sets
                // bNextItemFind.
                while ((!bNextItemFind) && (DirEnumerator.FindNextFile(m_hFindFile, ref m_lpFindFileData)))
                {
                    strNextItem = m_strParentPath + m_lpFindFileData.cFileName;
                    bNextItemFind = true;
                    string resultPath;
                    if (LongFilePathHandler.PathFileStatus(strNextItem, out resultPath) == PathStatus.DirectoryExists)
                    {
                        m_folder_queue.add(strNextItem);
                    }
                }
                if (!bNextItemFind)
                {
                    // On exhaustion the state is cleared and the handle closed, so strNextItem
                    // stays empty and later calls return 0 until a new first-item call.
                    nRetItem = 0;
                    m_bNextItem = false;
                    m_strParentPath = String.Empty;
                    if (DirEnumerator.FindClose(m_hFindFile))
                        m_hFindFile = INVALID_HANDLE_VALUE;
                }
            }
            else
                nRetItem = 0;
        }
        else
            nRetItem = 0;
        return nRetItem;
    }

    /// <summary>
    /// Appends up to nSetMaxSize paths to arrOutput without clearing it, and returns how many were
    /// added. Repeated calls resume where the last batch stopped, because the input cursor, open
    /// search and queue cursor persist. Example: input [folder A, file B] with nSetMaxSize 3 adds A
    /// and B and queues A. GetNextItem returns 0 since no search is open yet. A is then popped and
    /// its first entry added, reaching 3, and the next call continues A through GetNextItem.
    /// </summary>
    public int GetNextSet(ref List<String> arrOutput, int nSetMaxSize = 1000)
    {
        int nRetItem = 0;
        String strItem = String.Empty;
        String strNextItem = String.Empty;

        //Get the first set of items
        while (nRetItem < nSetMaxSize && m_filelst.get(ref strItem) == 1)
        {
            arrOutput.Add(strItem);
            nRetItem++;
            string resultPath;
            if (LongFilePathHandler.PathFileStatus(strItem, out resultPath) == PathStatus.DirectoryExists)
            {
                m_folder_queue.add(strItem);
            }
        }

        // Continues whichever directory search the previous batch left open.
        while (nRetItem < nSetMaxSize && GetNextItem(ref strNextItem) == 1)
        {
            arrOutput.Add(strNextItem);
            nRetItem++;
        }

        // Breadth-first: each queued folder is searched from its first entry, and folders found
        // inside it join the end of the queue.
        while (nRetItem < nSetMaxSize && m_folder_queue.get(ref strItem) == 1)
        {
            // A folder that can't be opened or has no entries is skipped and the next queued
            // folder is tried.
            if (GetFirstItem(strItem, ref strNextItem) == 1)
            {
                arrOutput.Add(strNextItem);
                nRetItem++;
                while (nRetItem < nSetMaxSize && GetNextItem(ref strNextItem) == 1)
                {
                    arrOutput.Add(strNextItem);
                    nRetItem++;
                }
            }
        }
        return nRetItem;
    }

    // This function is used to get the first item, if the item is folder, we just return the first item in the following three functions
    public int GetFirstItemInfo(string strParentPath, ref Int64 lFileSize)
    {
        // Repeats GetFirstItem's search but reports the first entry's size from the find data
        // instead of its path. The size is taken the same way for files and folders.
        int nRetItem = 1;
        string strFirstIem = String.Empty;
        lFileSize = 0;
        if (strParentPath.Last() != '\\')
            strParentPath += "\\";
        string resultPath;
        if (LongFilePathHandler.PathFileStatus(strParentPath, out resultPath) == PathStatus.DirectoryExists)
        {
            m_strParentPath = strParentPath;
            strParentPath += "*.*";
            //Find the first file
            string normalizeString = CommonEnum.GetInstance.NormalizeFilePath(strParentPath);
            if (m_hFindFile != new IntPtr(Win32API.INVALID_HANDLE_VALUE))
                DirEnumerator.FindClose(m_hFindFile);
            m_hFindFile = DirEnumerator.FindFirstFile(normalizeString, ref m_lpFindFileData);
            IntPtr INVALID_HANDLE_VALUE = new IntPtr(Win32API.INVALID_HANDLE_VALUE);
            if (m_hFindFile != INVALID_HANDLE_VALUE)
            {
                bool bFirstItemFind = false;

                do
                {
                    if (!BasicFilter(m_lpFindFileData.cFileName))
                    {
                        strFirstIem = m_strParentPath + m_lpFindFileData.cFileName;
                        lFileSize = this.Calculate_FileSize(ref m_lpFindFileData);
                        bFirstItemFind = true;
                        if (LongFilePathHandler.PathFileStatus(strFirstIem, out resultPath) == PathStatus.DirectoryExists)
                        {
                            m_folder_queue.add(strFirstIem);
                        }
                    }
                }
                while ((!bFirstItemFind) && (DirEnumerator.FindNextFile(m_hFindFile, ref m_lpFindFileData)));
                if (!bFirstItemFind)
                {
                    nRetItem = 0;
                    if (DirEnumerator.FindClose(m_hFindFile))
                        m_hFindFile = INVALID_HANDLE_VALUE;
                }
            }
            else
                nRetItem = 0;
        }
        else
            nRetItem = 0;

        if (nRetItem == 1)
        {
            m_bNextItem = true;
        }
        else
        {
            m_bNextItem = false;
            m_strParentPath = String.Empty;
        }
        return nRetItem;
    }

    /// <summary>
    /// Advances the open search like GetNextItem, reporting the entry's size from the find data.
    /// lFileSize is reset to 0 first, so it reads 0 when nothing is left.
    /// </summary>
    public int GetNextItemInfo(ref Int64 lFileSize)
    {
        int nRetItem = 1;
        string strNextItem = String.Empty;
        lFileSize = 0;
        if (m_bNextItem)
        {
            IntPtr INVALID_HANDLE_VALUE = new IntPtr(Win32API.INVALID_HANDLE_VALUE);
            if (m_hFindFile != INVALID_HANDLE_VALUE)
            {
                bool bNextItemFind = false;
                while ((!bNextItemFind) && (DirEnumerator.FindNextFile(m_hFindFile, ref m_lpFindFileData)))
                {
                    strNextItem = m_strParentPath + m_lpFindFileData.cFileName;
                    lFileSize = this.Calculate_FileSize(ref m_lpFindFileData);
                    bNextItemFind = true;
                    string resultPath;
                    if (LongFilePathHandler.PathFileStatus(strNextItem, out resultPath) == PathStatus.DirectoryExists)
                    {
                        m_folder_queue.add(strNextItem);
                    }
                }
                if (!bNextItemFind)
                {
                    nRetItem = 0;
                    m_bNextItem = false;
                    m_strParentPath = String.Empty;
                    if (DirEnumerator.FindClose(m_hFindFile))
                        m_hFindFile = INVALID_HANDLE_VALUE;
                }
            }
            else
                nRetItem = 0;
        }
        else
            nRetItem = 0;

        return nRetItem;
    }

    /// <summary>
    /// Mirrors GetNextSet but only counts entries and sums sizes. Both outputs are reset first, so
    /// they describe this batch alone. Example: input files of 10 and 20 bytes plus a folder
    /// holding one 5-byte file gives a count of 4 and a size of 35.
    /// </summary>
    public int GetNextSetInfo(ref Int64 lFileCount, ref Int64 lSetSize, int nSetMaxSize = 1000)
    {
        int nRetItem = 0;
        String strItem = String.Empty;
        String strNextItem = String.Empty;
        lFileCount = 0;
        lSetSize = 0;

        Int64 lFileSize = 0;

        //Get the first set of items
        while (nRetItem < nSetMaxSize && m_filelst.get(ref strItem) == 1)
        {
            nRetItem++;
            string resultPath;
            // Input-list folders add to the count but not to lSetSize; they are queued so their
            // contents get sized instead.
            if (LongFilePathHandler.PathFileStatus(strItem, out resultPath) == PathStatus.DirectoryExists)
                m_folder_queue.add(strItem);           
            else
            {
                // Input-list files are sized with a separate search each, while enumerated entries
                // use the open search's find data.
                lFileSize = this.GetFileSize(strItem);
                lSetSize += lFileSize;
            }
        }

        while (nRetItem < nSetMaxSize && GetNextItemInfo(ref lFileSize) == 1)
        {
            lSetSize += lFileSize;
            nRetItem++;
        }

        while (nRetItem < nSetMaxSize && m_folder_queue.get(ref strItem) == 1)
        {
            if (GetFirstItemInfo(strItem, ref lFileSize) == 1)
            {
                lSetSize += lFileSize;
                nRetItem++;
                while (nRetItem < nSetMaxSize && GetNextItemInfo(ref lFileSize) == 1)
                {
                    lSetSize += lFileSize;
                    nRetItem++;
                }
            }
        }
        // Folders are counted too, so lFileCount always equals the return value.
        lFileCount = nRetItem;
        return nRetItem;
    }
}
