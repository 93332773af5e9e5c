/*
 * Walks the selected paths breadth-first with Win32 FindFirstFile and FindNextFile and turns each
 * entry into a TransferFileDetails. Init_input_list copies the selected paths into m_filelst.
 * Folders met along the way go to m_folder_queue and are opened later, so a parent is listed
 * before its contents. GetNextSet hands out bounded batches; the open search handle,
 * m_strParentPath and m_bNextItem carry the position in a half-read folder from one call to the
 * next. GetEnumData is a separate walk that lists everything in one call through
 * GetFilesAndFolderEnum and the counter i.
 */
using FileBrowser.cs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using BranoVo.Transfer;
using Win32 = BranoVo.Win32API.DirEnumerator;

namespace BranoVo
{
    class LocalFolderFileEnumerationForTransfer
    {
        private string m_strParentPath;
        /// <summary>
        /// True while GetNextItem may keep reading the folder that GetFirstItem opened.
        /// </summary>
        private bool m_bNextItem;
        /// <summary>
        /// Selected input paths, consumed by GetNextSet or GetEnumData.
        /// </summary>
        private CArchiveList m_filelst;
        /// <summary>
        /// Folders found but not yet opened; each one is read to its end before the next is taken.
        /// </summary>
        private CArchiveList m_folder_queue;
        /// <summary>
        /// Search handle kept open between calls while a folder is only partly read;
        /// INVALID_HANDLE_VALUE when no search is active.
        /// </summary>
        private IntPtr m_hFindFile;
        private Win32.WIN32_FIND_DATA m_lpFindFileData;
        private int VersionOsType;
        /// <summary>
        /// Running count of listed entries, used by GetEnumData and GetFilesAndFolderEnum.
        /// </summary>
        private int i;
        private int con;

        private void Init(int versionostype)
        {
            m_hFindFile = new IntPtr(Win32API.INVALID_HANDLE_VALUE);
            m_lpFindFileData = new Win32.WIN32_FIND_DATA();
            m_strParentPath = "";
            m_bNextItem = false;
            m_folder_queue = new CArchiveList();
            VersionOsType = versionostype;
        }

        /// <summary>
        /// True for the "." and ".." entries, which Win32 returns for the folder itself and its
        /// parent and which are not listed.
        /// </summary>
        private bool BasicFilter(string strItem)
        {
            bool bRetVal = false;

            if (strItem == ".")
            {
                bRetVal = true;
            }
            else if (strItem == "..")
            {
                bRetVal = true;
            }
            return bRetVal;
        }

        public LocalFolderFileEnumerationForTransfer(int versionostype, int connection)
        {
            Init(versionostype);
            this.con = connection;
            m_filelst = new CArchiveList();
        }

        /// <summary>
        /// Closes a search handle still open at collection, for example after a batch filled up
        /// mid-folder and no further GetNextSet call followed.
        /// </summary>
        ~LocalFolderFileEnumerationForTransfer()
        {
            if (m_filelst != null)
                m_filelst.clear_list();

            if (m_folder_queue != null)
                m_folder_queue.clear_list();

            if (m_hFindFile != new IntPtr(Win32API.INVALID_HANDLE_VALUE))
                Win32.FindClose(m_hFindFile);
        }

        //CArchiveList* arcLst is a list of folders and files to transfer from host to view
        public void Init_input_list(ref CArchiveList arcLst)
        {
            // A fresh list replaces the constructor's, so entries from an earlier call are
            // dropped.
            m_filelst = new CArchiveList();
            string strItem = string.Empty;
            while (arcLst.get(ref strItem) == 1)
            {
                m_filelst.add(strItem);
            }
            arcLst.goto_beginning();
        }

        //A parentpath is either a directory or a single file
        //1. parentpath is a directory
        //  if there is an item in the directory, the item becomes FileDetails and 1 is returned
        //  if the directory is empty or there are no more items to enumerate, 0 is returned
        //2. parentpath is not a directory
        //  0 is returned
        public int GetFirstItem(string strParentPath, ref TransferFileDetails sfileinfoitem, int con)
        {
            int bRetVal = 1;
            sfileinfoitem = new TransferFileDetails();

            // The trailing backslash lets names be appended directly to m_strParentPath; an empty
            // path makes Last() throw. Example: C:\Data becomes C:\Data\ and is searched with
            // C:\Data\*.*.
            if (strParentPath.Last() != '\\')
                strParentPath += "\\";
            //Long Filepaths fix start
            string status;
            if (LongFilePathHandler.PathFileStatus(strParentPath, out status) == PathStatus.DirectoryExists)
            {
                m_strParentPath = strParentPath;

                strParentPath += "*.*";

                // Only the search pattern is normalized; m_strParentPath keeps the plain form, so
                // listed paths carry no \\?\ prefix.
                var finalnormalizedPath = CommonEnum.GetInstance.NormalizeFilePath(strParentPath);


                m_hFindFile = Win32.FindFirstFile(finalnormalizedPath, ref m_lpFindFileData);

                IntPtr hObject = new IntPtr(Win32API.INVALID_HANDLE_VALUE);
                if (m_hFindFile != hObject)
                {
                    bool bVal = false;
                    do
                    {
                        if (!App.GetstopFT(con))
                        {//item is valid when its not "." or ".."
                            if (!BasicFilter(m_lpFindFileData.cFileName))
                            {
                                string tempurl = m_strParentPath + m_lpFindFileData.cFileName;//Filepath

                                bVal = true;
                                //Long Filepaths fix start  
                                if (LongFilePathHandler.PathFileStatus(tempurl, out status) == PathStatus.DirectoryExists)
                                {
                                    // A subfolder is reported now and also queued, so its contents
                                    // come out only when GetNextSet later takes it from the queue.
                                    m_folder_queue.add(tempurl);
                                    sfileinfoitem = GetFolderItemDetails(tempurl);
                                }
                                else
                                {
                                    sfileinfoitem = GetFileItemDetailsWin32(m_lpFindFileData, tempurl); //tempurl path of file
                                }
                                //Long Filepaths fix end
                            }
                        }
                        else
                        {
                            if (Win32.FindClose(m_hFindFile))
                            {
                                m_hFindFile = hObject;
                            }
                            // On a stop the handle is closed and 0 is returned at once, without
                            // resetting m_bNextItem or m_strParentPath.
                            return 0;
                        }

                    }
                    while (!bVal && Win32.FindNextFile(m_hFindFile, ref m_lpFindFileData));

                    // Nothing besides "." and ".." was found, so the folder counts as empty and
                    // its handle is closed now.
                    if (!bVal)
                    {
                        bRetVal = 0;

                        if (Win32.FindClose(m_hFindFile))
                        {
                            m_hFindFile = hObject;
                        }
                    }

                }
                else
                {
                    bRetVal = 0;
                }
            }
            else
            {
                bRetVal = 0;
            }

            // On success GetNextItem can continue with the same handle; on failure the parent path
            // is cleared so that no stale prefix is used.
            if (bRetVal == 1)
                m_bNextItem = true;
            else
            {
                m_bNextItem = false;
                m_strParentPath = string.Empty;
            }

            return bRetVal;
        }

        //the current parentpath has more items to enumerate
        //a folder becomes FileDetails and 1 is returned
        //a file becomes FileDetails and 1 is returned
        //if no more items to enumerate, 0 is returned
        public int GetNextItem(ref TransferFileDetails sfileinfoitem, int con)
        {
            int bRetVal = 1;
            sfileinfoitem = new TransferFileDetails();
            if (m_bNextItem)
            {
                IntPtr hObject = new IntPtr(Win32API.INVALID_HANDLE_VALUE);
                if (m_hFindFile != hObject)
                {
                    bool bVal = false;
                    // Reads one entry per call: setting bVal ends the loop after the first entry,
                    // and the loop ends with no entry only when FindNextFile reports no more.
                    while (!bVal && Win32.FindNextFile(m_hFindFile, ref m_lpFindFileData))
                    {
                        if (!App.GetstopFT(con))
                        {
                            string tempurl = m_strParentPath + m_lpFindFileData.cFileName;
                            bVal = true;
                            //Long Filepaths fix start  
                            string status;
                            if (LongFilePathHandler.PathFileStatus(tempurl, out status) == PathStatus.DirectoryExists)
                            {
                                m_folder_queue.add(tempurl);
                                sfileinfoitem = GetFolderItemDetails(tempurl);
                            }
                            else
                            {
                                sfileinfoitem = GetFileItemDetailsWin32(m_lpFindFileData, tempurl);
                            }
                            //Long Filepaths fix end
                        }
                        else
                        {
                            if (Win32.FindClose(m_hFindFile))
                            {
                                m_hFindFile = hObject;
                            }
                            return 0;
                        }
                    }

                    // The folder is exhausted, so its state is reset and its handle closed; later
                    // calls return 0 until GetFirstItem opens another folder.
                    if (!bVal)
                    {
                        bRetVal = 0;
                        m_bNextItem = false;
                        m_strParentPath = string.Empty;

                        if (Win32.FindClose(m_hFindFile))
                        {
                            m_hFindFile = hObject;
                        }
                    }
                }
                else
                {
                    bRetVal = 0;
                }
            }
            else
            {
                bRetVal = 0;
            }
            return bRetVal;
        }

        //a range of nSetMaxSize items are enumerated into a list
        //the return value is the number of items enumerated
        public int GetNextSet(ref List<TransferFileDetails> arrOutput, int nSetMaxSize, int con)
        {
            int size = 0;

            string folderName = string.Empty;
            TransferFileDetails fileinfoitem = new TransferFileDetails();
            //Getting next input folder or file path , convert it,Check folder or File and Find all files or Folders under that folder to add into Queue

            while (size < nSetMaxSize && m_filelst.get(ref folderName) == 1)
            {
                if (!App.GetstopFT(con))
                {
                    size++;
                    //Long Filepaths fix start  
                    Debug.WriteLine("GetNextSet(): Folder for Queue : " + folderName);
                    string status;
                    if (LongFilePathHandler.PathFileStatus(folderName, out status) == PathStatus.DirectoryExists)
                    {

                        //Handle long file path
                        m_folder_queue.add(folderName);
                        fileinfoitem = GetFolderItemDetails(folderName);
                        arrOutput.Add(fileinfoitem);
                    }
                    else
                    {
                        //Handle long file path items
                        fileinfoitem = GetFileItemDetailsFileInfo(folderName);
                        if (!string.IsNullOrEmpty(fileinfoitem.filepath))
                        {
                            arrOutput.Add(fileinfoitem);
                        }
                    }
                }
                else
                {
                    // A stop returns 0 even though arrOutput may already hold entries from this
                    // call.
                    return 0;
                }
                
            }
            if (size < nSetMaxSize)
            {
                // Phase two finishes the folder left open when the previous call's batch filled up
                // part way.
                while (size < nSetMaxSize && GetNextItem(ref fileinfoitem, con) == 1)
                {
                    if (!App.GetstopFT(con))
                    {
                        arrOutput.Add(fileinfoitem);
                        size++;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            //get next queued folder and continue
            if (size < nSetMaxSize)
            {
                // Phase three opens queued folders in order, and a folder that GetFirstItem
                // reports empty adds nothing. When the batch fills inside a folder, its handle
                // stays open for phase two of the next call. Example: with a limit of 1000 and 10
                // slots already used, a folder of 1500 entries gives 990 now and the other 510
                // first in the next call.
                while (size < nSetMaxSize && m_folder_queue.get(ref folderName) == 1)
                {
                    if (!App.GetstopFT(con))
                    {
                        if (GetFirstItem(folderName, ref fileinfoitem, con) == 1)
                        {
                            arrOutput.Add(fileinfoitem);
                            size++;

                            while (size < nSetMaxSize && GetNextItem(ref fileinfoitem, con) == 1)
                            {
                                arrOutput.Add(fileinfoitem);
                                size++;
                            }
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            // Apart from stops, a result below nSetMaxSize means the input list, the open folder
            // and the queue are all exhausted.
            return size;
        }

        /// <summary>
        /// Rebuilds the 64-bit size from the two 32-bit halves. A low half that reads as negative
        /// has its top bit set, and adding 2^32 restores the unsigned value, so -1 becomes
        /// 4294967295. The high half is scaled by 2^32, so high 1 and low 0 give 4294967296. If an
        /// exception occurs, the item is returned with the fields already set.
        /// </summary>
        private TransferFileDetails GetFileItemDetailsWin32(Win32.WIN32_FIND_DATA Win32FileItem, string FilePath)
        {
            TransferFileDetails sFileItem = new TransferFileDetails();
            try
            {
                sFileItem.filepath = FilePath;

                long numberOfBytes = Win32FileItem.nFileSizeLow;
                if (Win32FileItem.nFileSizeLow < 0)
                {
                    numberOfBytes = numberOfBytes + 0x100000000;
                }
                if (Win32FileItem.nFileSizeHigh > 0)
                {
                    numberOfBytes = numberOfBytes + (Win32FileItem.nFileSizeHigh * 0x100000000);
                }

                sFileItem.size = numberOfBytes;

                // The FILETIME halves are joined the same way, with the low part cast to uint so
                // it is not sign-extended. FromFileTime gives local time, which is written with
                // the invariant culture.
                var high = (long)Win32FileItem.ftLastWriteTime.dwHighDateTime << 32;

                sFileItem.lmd = DateTime.FromFileTime(high + (uint)Win32FileItem.ftLastWriteTime.dwLowDateTime).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                sFileItem.type = JALVERAConstants.FILE;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetFileItemDetailsWin32 : " + ex.ToString());
            }

            return sFileItem;
        }
        /// <summary>
        /// Hidden and read-only come from the attribute lookup and stay false when the lookup
        /// fails.
        /// </summary>
        private TransferFileDetails GetFolderItemDetails(string FolderPath)
        {
            TransferFileDetails sFileItem = new TransferFileDetails();

            try
            {
                //Ensure the folder path has a trailing backslash
                if (!FolderPath.EndsWith(@"\"))
                {
                    FolderPath += @"\";
                }

                sFileItem.filepath = FolderPath;
                sFileItem.size = 0L;
                sFileItem.lmd = "0";
                sFileItem.type = JALVERAConstants.FOLDER;
                
                if(LongFilePathHandler.GetLongFolderAttributes(FolderPath, out uint attributes, out string err))
                {
                    sFileItem.isHidden = (attributes & (uint)FileAttributes.Hidden) != 0;
                    sFileItem.isReadonly = (attributes & (uint)FileAttributes.ReadOnly) != 0;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetFolderItemDetails : " + ex.ToString());
            }

            return sFileItem;
        }
        /// <summary>
        /// If the lookup fails, filepath stays null; GetNextSet and GetEnumData test for this to
        /// drop the item.
        /// </summary>
        private TransferFileDetails GetFileItemDetailsFileInfo(string FilePath)
        {
            TransferFileDetails sFileItem = new TransferFileDetails();

            try
            {
                string err = string.Empty;
                ExtendedFileInfo extendedFileInfo;
                if(LongFilePathHandler.GetLongFilePathItemDetails(FilePath, out extendedFileInfo, out err))
                {
                    sFileItem.filepath = FilePath;
                    sFileItem.size = extendedFileInfo.Size;
                    sFileItem.lmd = extendedFileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    sFileItem.type = JALVERAConstants.FILE;
                }
                else
                {
                    RPCFTLog.WriteLogFile("E @ GetFileItemDetailsFileInfo " + err);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetFileItemDetailsFileInfo : " + ex.ToString());
            }

            return sFileItem;
        }

        /// <summary>
        /// Lists the selected paths first, then each queued folder through GetFilesAndFolderEnum.
        /// That method adds subfolders to the same queue, so the second loop runs until the whole
        /// tree is read. Returns the count of listed entries, or 0 on a stop even after entries
        /// were added.
        /// </summary>
        public int GetEnumData(ref List<TransferFileDetails> arrOutput)
        {
            RPCFTLog.WriteLogFile("### File Enumaration Start");

            string folderName = string.Empty;
            TransferFileDetails fileinfoitem = new TransferFileDetails();
            i = 0;

            while (m_filelst.get(ref folderName) == 1)
            {
                if (!App.GetstopFT(con))
                {
                    //if folder, push onto queue
                    string status;
                    if (LongFilePathHandler.PathFileStatus(folderName, out status) == PathStatus.DirectoryExists)
                    {
                        m_folder_queue.add(folderName);
                        fileinfoitem = GetFolderItemDetails(folderName);
                        arrOutput.Add(fileinfoitem);
                        i++;
                    }
                    //if file path convert the filepath
                    else
                    {
                        fileinfoitem = GetFileItemDetailsFileInfo(folderName);
                        if (!string.IsNullOrEmpty(fileinfoitem.filepath))
                        {
                            arrOutput.Add(fileinfoitem);
                            i++;
                        }
                    }
                }
                else
                {
                    return 0;
                }
            }

            // The queue grows while it is drained, so a folder is taken only after all folders
            // queued before it are listed.
            while (m_folder_queue.get(ref folderName) == 1)
            {
                if (!App.GetstopFT(con))
                {
                    GetFilesAndFolderEnum(folderName, ref arrOutput);
                }
                else
                {
                    return 0;
                }
            }



            RPCFTLog.WriteLogFile("### File Enumaration End");

            return i;
        }

        /// <summary>
        /// Lists a whole folder with its own search handle, separate from m_hFindFile, and closes
        /// that handle in finally even when an exception ends the loop. Subfolders are queued
        /// without a trailing backslash and reported with one. Files get size and time as in
        /// GetFileItemDetailsWin32. Hidden and read-only come from the find data for both kinds.
        /// </summary>
        private void GetFilesAndFolderEnum(string folderPath, ref List<TransferFileDetails> FileDetails)
        {
            IntPtr INVALID_HANDLE_VALUE = new IntPtr(Win32API.INVALID_HANDLE_VALUE);
            WIN32_FIND_DATAW findData;

            IntPtr findHandle = INVALID_HANDLE_VALUE;

            try
            {
                findHandle = FileTransferHostUI.FindFirstFileW(folderPath + @"\*", out findData);//Check * is required for sub folder check
                if (findHandle != INVALID_HANDLE_VALUE)
                {
                    // The stop flag is checked after each entry, so a stop leaves the folder
                    // partly listed.
                    do
                    {
                        if (findData.cFileName != "." && findData.cFileName != "..")
                        {
                            i = i + 1;
                            string fullpath = folderPath + (folderPath.EndsWith(@"\") ? "" : @"\") + findData.cFileName;

                            Debug.WriteLine("GetFilesAndFolderEnums() >>Folder Path: " + fullpath);
                            Debug.WriteLine("GetFilesAndFolderEnums() >>Attributes: " + findData.dwFileAttributes);
                            TransferFileDetails properties = new TransferFileDetails();
                            properties.isHidden = (findData.dwFileAttributes & FileAttributes.Hidden) != 0;
                            properties.isReadonly = (findData.dwFileAttributes & FileAttributes.ReadOnly) != 0;

                            if ((findData.dwFileAttributes & FileAttributes.Directory) != 0)
                            {
                                m_folder_queue.add(fullpath);

                                if (!fullpath.EndsWith(@"\"))
                                    fullpath += @"\";

                                properties.filepath = fullpath;
                                properties.size = 0;
                                properties.lmd = "0";
                                properties.type = JALVERAConstants.FOLDER;

                                FileDetails.Add(properties);
                            }
                            else
                            {
                                properties.filepath = fullpath;

                                long numberOfBytes = findData.nFileSizeLow;
                                if (findData.nFileSizeLow < 0)
                                {
                                    numberOfBytes = numberOfBytes + 0x100000000;
                                }
                                if (findData.nFileSizeHigh > 0)
                                {
                                    numberOfBytes = numberOfBytes + (findData.nFileSizeHigh * 0x100000000);
                                }

                                properties.size = numberOfBytes;

                                var high = (long)findData.ftLastWriteTime.dwHighDateTime << 32;

                                properties.lmd = DateTime.FromFileTime(high + (uint)findData.ftLastWriteTime.dwLowDateTime).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                                properties.type = JALVERAConstants.FILE;

                                FileDetails.Add(properties);
                            }

                        }
                    } while (FileTransferHostUI.FindNextFile(findHandle, out findData) && !App.GetstopFT(con));


                }
            }
            finally
            {
                if (findHandle != INVALID_HANDLE_VALUE)
                {
                    FileTransferHostUI.FindClose(findHandle);
                }
            }
            
        }
    }
}
