using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BranoVo.Transfer;
using FileBrowser.cs;

namespace BranoVo
{
    // Browse messages: alive ACK, create folder, speed test, folder list, listing, search.
    public partial class FileTransferHostUI
    {
        /// <summary>
        /// A search set smaller than this ends the search, so a full set of 100 never ends it by
        /// itself.
        /// </summary>
        private const int SEARCH_SET_SIZE = 100;

        /// <summary>
        /// 172: the viewer checks that the session is alive; one byte 172 answers.
        /// </summary>
        public void SendAliveACK(int con, bool isUDP)
        {
            SocketCommunication.GetInstance.Send(new byte[] { JALVERAConstants.JALVERA_FT_CMD_ACK_SESSIONALIVE }, 1, con, isUDP);
        }

        /// <summary>
        /// 1: string path; creates the folder (and its parents) and answers 11, or 12 on failure.
        /// </summary>
        public void CreateNewRemoteFolder(int con, bool isUDP)
        {
            int result = JALVERAConstants.JALVERA_FT_CMD_CREATE_NEW_FOLDER_FAILED;
            // A null path answers failure without touching the disk.
            string path = ReceivePath(con, isUDP);
            if (path != null)
            {
                string error;
                if (LongFilePathHandler.CreateLongPathDirectories(path, out error))
                {
                    result = JALVERAConstants.JALVERA_FT_CMD_CREATE_NEW_FOLDER_SUCCESS;
                }
                else
                {
                    RPCFTLog.WriteLogFile(con + " -> E @ CreateNewRemoteFolder : " + error);
                }
            }
            SendInt32(result, con, isUDP);
        }

        /// <summary>
        /// 73: int32 n and n bytes; answers n once they have all arrived, so the viewer can time it.
        /// </summary>
        public void CalculateInternetSpeed(int con, bool isUDP)
        {
            int size = ReceiveInt32(con, isUDP);
            // Zero or a negative size reads no payload and is echoed back as it came.
            if (size > 0)
            {
                byte[] data = new byte[size];
                SocketCommunication.GetInstance.Receive(ref data, size, 0, con, isUDP);
            }
            SendInt32(size, con, isUDP);
        }

        /// <summary>
        /// 238: JSON string, a folder ("" for the drives); answers the JSON list of its direct children.
        /// </summary>
        public void SendFoldersFilesToViewer(int con, bool isUDP)
        {
            string folderPath;
            if (!ReadJsonInput(con, isUDP, out folderPath))
            {
                return;
            }
            SendJson(GetFolderItems(folderPath, con), con, isUDP);
        }

        /// <summary>
        /// 83: JSON SearchInput {index, folderpath}; answers the folder's children in SearchOutput sets
        /// of up to 100 until "completed", or earlier when the listing is aborted.
        /// </summary>
        public void GetLisitingPathAndSendJsonDataToViewer(int con, bool isUDP)
        {
            // Cleared before reading, so an abort left over from an earlier listing does not cut
            // this one short. An abort raised during the loop stops it after the current set.
            App.bAbortListingDic[con] = false;
            SearchInput input;
            if (!ReadJsonInput(con, isUDP, out input))
            {
                return;
            }

            // Null input still gets one empty set marked completed, with index 0.
            List<HostFileDetails> items = input == null ? new List<HostFileDetails>() : GetFolderItems(input.folderpath, con);
            int sent = 0;
            bool completed;
            // Runs at least once, so an empty folder still sends one completed set. For 250 items
            // the sets are 100, 100 and 50, and the last is marked completed.
            do
            {
                List<HostFileDetails> set = items.Skip(sent).Take(SEARCH_SET_SIZE).ToList();
                sent += set.Count;
                completed = sent >= items.Count || App.bAbortListingDic[con];
                SendSearchOutput(input, set, completed, con, isUDP);
            }
            while (!completed);
        }

        /// <summary>
        /// 78: JSON SearchInput {index, folderpath ("" for the fixed drives), searchpattern}; answers the
        /// matches in SearchOutput sets until "completed", or earlier when the search is aborted.
        /// </summary>
        public void SendSearchJsonDataToViewer(int con, bool isUDP)
        {
            App.bAbortSearchDic[con] = false;
            SearchInput input;
            if (!ReadJsonInput(con, isUDP, out input))
            {
                return;
            }
            if (input == null)
            {
                SendSearchOutput(null, new List<HostFileDetails>(), true, con, isUDP);
                return;
            }

            CArchiveList searchFolders = new CArchiveList();
            if (string.IsNullOrEmpty(input.folderpath))
            {
                // Only fixed drives that are ready are searched when no folder is given.
                foreach (DriveInfo drive in DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Fixed && x.IsReady))
                {
                    searchFolders.add(drive.Name);
                }
            }
            else
            {
                searchFolders.add(WindowsPath(input.folderpath));
            }

            SearchEnumeration search = new SearchEnumeration(JALVERA_FT_V_OSTYPE);
            search.Init_input_list(ref searchFolders);
            // The pattern is lower-cased and null becomes "", so it is never null.
            string pattern = (input.searchpattern ?? string.Empty).ToLower();
            bool completed;
            do
            {
                List<HostFileDetails> set = new List<HostFileDetails>();
                int count = search.GetNextSet(ref set, pattern, con, SEARCH_SET_SIZE);
                completed = count < SEARCH_SET_SIZE || App.bAbortSearchDic[con];
                SendSearchOutput(input, set, completed, con, isUDP);
            }
            while (!completed);
        }

        private void SendSearchOutput(SearchInput input, List<HostFileDetails> set, bool completed, int con, bool isUDP)
        {
            SearchOutput output = new SearchOutput();
            output.index = input == null ? 0 : input.index;
            output.status = completed ? "completed" : "inprogress";
            output.fileslist = set;
            SendJson(output, con, isUDP);
        }

        /// <summary>
        /// The direct children of a folder, folders first, or the drives when the folder is empty.
        /// </summary>
        private List<HostFileDetails> GetFolderItems(string folderPath, int con)
        {
            List<HostFileDetails> items = new List<HostFileDetails>();
            if (string.IsNullOrEmpty(folderPath))
            {
                // Every drive is listed, ready or not, with size "0" and no date.
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    items.Add(new HostFileDetails { nType = JALVERAConstants.DRIVE, m_name = drive.Name, m_FullPath = drive.Name, lsize = "0", m_lmd = string.Empty });
                }
                return items;
            }

            List<string> files;
            List<string> folders;
            string error;
            if (!LongFilePathHandler.GetFilesAndDirectories(WindowsPath(folderPath), out files, out folders, out error))
            {
                RPCFTLog.WriteLogFile(con + " -> E @ GetFolderItems : " + error);
                return items;
            }

            // Folders come before files.
            foreach (string path in folders.Concat(files))
            {
                ExtendedFileInfo details;
                if (!LongFilePathHandler.GetLongFilePathItemDetails(path, out details, out error))
                {
                    RPCFTLog.WriteLogFile(con + " -> E @ GetFolderItems : " + error);
                    // An item whose details cannot be read is left out; the rest are still listed.
                    continue;
                }

                HostFileDetails item = new HostFileDetails();
                item.nType = details.IsDirectory ? JALVERAConstants.FOLDER : JALVERAConstants.FILE;
                item.m_name = details.FileName;
                item.m_FullPath = path;
                item.lsize = details.IsDirectory ? "0" : details.Size.ToString();
                item.m_lmd = FormatLastWriteTime(details.LastWriteTime);
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// The date format of the viewer's OS type, as SearchEnumeration writes it.
        /// </summary>
        private string FormatLastWriteTime(DateTime lastWriteTime)
        {
            if (JALVERA_FT_V_OSTYPE == 6)
            {
                return lastWriteTime.ToString("dd/MM/yy HH:mm:ss tt", CultureInfo.InvariantCulture);
            }
            if (JALVERA_FT_V_OSTYPE == 7)
            {
                return lastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }
            // OS types other than 6 and 7 get the host's current culture format.
            return lastWriteTime.ToString();
        }
    }
}
