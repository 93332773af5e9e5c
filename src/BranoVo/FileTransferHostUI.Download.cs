using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BranoVo.Properties;
using BranoVo.Transfer;
using FileBrowser.cs;

namespace BranoVo
{
    // Download to the viewer (H2V): enumeration, file data, completion, zip folders.
    public partial class FileTransferHostUI
    {
        private const int H2V_CHUNK_SIZE = 1024 * 1024;

        /// <summary>
        /// 21: the viewer sends the selected items; H2VEnum answers their enumeration and total size.
        /// </summary>
        public void InitiateBackupFromHost(int con, bool isUDP)
        {
            new H2VEnum(con, isUDP, this).GetH2VSelectedFilesFolderList();
        }

        /// <summary>
        /// 42: sends the files the viewer asks for, each from its start.
        /// </summary>
        public void StartH2VBackup(int con, bool isUDP)
        {
            SendRequestedFiles(false, con, isUDP);
        }

        /// <summary>
        /// 43: as 42, each file from the offset the viewer already has.
        /// </summary>
        public void InitiateResumeBackupH2V(int con, bool isUDP)
        {
            SendRequestedFiles(true, con, isUDP);
        }

        /// <summary>
        /// Per file the viewer sends a string path (int32 0 when done, -5 when stopped) and, when
        /// resuming, an int64 offset. An unreadable file answers 46; else int32 0, the int64 size, the
        /// chunks from the offset (int32 length and bytes) and int32 0, or -5 when the transfer stops.
        /// </summary>
        private void SendRequestedFiles(bool resume, int con, bool isUDP)
        {
            UpdateUI(strings.String_Transferringfiles);
            string path;
            while ((path = ReceivePath(con, isUDP)) != null)
            {
                long offset = resume ? ReceiveInt64(con, isUDP) : 0;

                if (!SendFile(path, offset, con, isUDP))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Sends one file; false when the transfer was stopped.
        /// </summary>
        private bool SendFile(string path, long offset, int con, bool isUDP)
        {
            FileStream fileStream;
            string error;
            if (!LongFilePathHandler.OpenFileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, out fileStream, out error))
            {
                RPCFTLog.WriteLogFile(con + " -> E @ SendFile, skipped : " + error);
                App.H2VPartialTransferFailureDic[con] = true;
                SendInt32(JALVERAConstants.JALVERA_HFT_CMD_H2VSKIP_DELETED, con, isUDP);
                return true;
            }

            using (fileStream)
            {
                SendInt32(0, con, isUDP);
                SendInt64(fileStream.Length, con, isUDP);
                fileStream.Seek(offset, SeekOrigin.Begin);

                byte[] buffer = new byte[H2V_CHUNK_SIZE];
                while (true)
                {
                    if (App.GetstopFT(con))
                    {
                        RPCFTLog.WriteLogFile(con + " -> H2V stopped at : " + path);
                        SendInt32(-5, con, isUDP);
                        return false;
                    }

                    int read;
                    try
                    {
                        read = fileStream.Read(buffer, 0, buffer.Length);
                    }
                    catch (IOException ex)
                    {
                        RPCFTLog.WriteLogFile(con + " -> E @ SendFile, read failed : " + ex.Message);
                        App.H2VPartialTransferFailureDic[con] = true;
                        SendInt32(-5, con, isUDP);
                        return false;
                    }
                    if (read == 0)
                    {
                        break;
                    }

                    // A WebSocket message carries the whole array, so the last chunk gets its own.
                    byte[] chunk = read == buffer.Length ? buffer : buffer.Take(read).ToArray();
                    SendInt32(read, con, isUDP);
                    SocketCommunication.GetInstance.Send(chunk, read, con, isUDP);
                }
                SendInt32(0, con, isUDP);
            }
            return true;
        }

        /// <summary>
        /// 52: the viewer has all it asked for; the ACK, the final status, and the zip made for it goes.
        /// </summary>
        public void SendH2VCompleteACK(int con, bool isUDP)
        {
            SendInt32(JALVERAConstants.JALVERA_HFT_CMD_FT_END, con, isUDP);
            ShowTransferResult(App.H2VPartialTransferFailureDic, con);
            App.DeleteZipFileIfExists(con);
        }

        /// <summary>
        /// 80: JSON ZipFolderInput; zips one folder, several items, or one file in the temp folder and
        /// answers ZipFolderOutPut. The viewer then downloads the zip with 21/42 and 52 deletes it.
        /// </summary>
        public void GetZipFolderDetails(int con, bool isUDP)
        {
            ZipFolderInput input;
            if (!ReadJsonInput(con, isUDP, out input))
            {
                return;
            }

            ZipFolderOutPut output = new ZipFolderOutPut();
            output.status = "failed";
            if (input != null && input.folderpath != null && input.folderpath.Count > 0)
            {
                output.folderpath = input.folderpath;
                List<string> paths = input.folderpath.Select(x => WindowsPath(x)).ToList();

                App.DeleteZipFileIfExists(con);
                CreateZipFile createZipFile = new CreateZipFile();
                App.CreateZipFileObjDic[con] = createZipFile;

                string zipFilePath = string.Empty;
                bool bCreated;
                if (paths.Count > 1)
                {
                    bCreated = createZipFile.CreateZipFilesFolders(paths, Path.GetTempPath(), ref zipFilePath);
                }
                else if (input.isfolder)
                {
                    bCreated = createZipFile.CreateZipFolder(paths[0], Path.GetTempPath(), ref zipFilePath);
                }
                else
                {
                    bCreated = createZipFile.CreateZipFiles(paths, Path.GetTempPath(), ref zipFilePath);
                }

                if (bCreated)
                {
                    App.currenttransferzipfileDic[con] = zipFilePath;
                    output.zipfilepath = zipFilePath;
                    output.size = new FileInfo(zipFilePath).Length;
                    output.status = "success";
                }
            }
            RPCFTLog.WriteLogFile(con + " -> Zip folder : " + output.status + " " + output.zipfilepath);
            SendJson(output, con, isUDP);
        }
    }
}
