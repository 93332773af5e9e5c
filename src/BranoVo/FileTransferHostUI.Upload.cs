using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using BranoVo.Properties;
using BranoVo.Transfer;
using FileBrowser.cs;

namespace BranoVo
{
    // Upload from the viewer (V2H) and the Send To flow.
    public partial class FileTransferHostUI
    {
        private const string PART_FILE_EXTENSION = ".part";

        // The partly received file of each connection, which a stop (45) deletes.
        private ConcurrentDictionary<int, string> PartFilePathDic = new ConcurrentDictionary<int, string>();
        private ConcurrentDictionary<int, FileStream> PartFileStreamDic = new ConcurrentDictionary<int, FileStream>();

        private SendToPopup sendToStatusPopup;

        /// <summary>
        /// 16: in Send To mode first the item count and the user's Allow/Deny (95 or -6); then V2HEnum's
        /// exchange tells the viewer which of its items exist here already.
        /// </summary>
        public void ReceiveFilePathFromViewer(int con, bool isUDP)
        {
            if (App.isSendTo)
            {
                int fileCount = ReceiveInt32(con, isUDP);
                bool? allowed = Dispatcher.Invoke(() => new SendToPopup(App.username, fileCount, this).ShowDialog());
                RPCFTLog.WriteLogFile("SendTo -> " + fileCount + " item(s), allowed : " + allowed);
                if (allowed != true)
                {
                    SendInt32(JALVERAConstants.JALVERA_FT_CMD_ACCESSDENIED, con, isUDP);
                    App.stopFTDic[con] = true;
                    return;
                }

                SendInt32(JALVERAConstants.JALVERA_FT_SEND_TO_ENABLE, con, isUDP);
                Dispatcher.Invoke(() =>
                {
                    sendToStatusPopup = new SendToPopup(0, fileCount, this);
                    sendToStatusPopup.Show();
                });
            }

            new V2HEnum(con, isUDP, this).ReceiveEnumeratedItemJsonListFromViewer();
        }

        /// <summary>
        /// 17 / 35: receives the viewer's items; isFile is true for 35, the resume, where each file
        /// goes on from the bytes already in its .part file. Per item: string path (int32 0 when done,
        /// -5 when stopped), int32 type; a file also int64 size and string last-write time. Once the
        /// host's Stop is set, the next item is answered -5 and the transfer ends.
        /// </summary>
        public void RestoreItem(bool isFile, int con, bool isUDP)
        {
            UpdateUI(strings.String_Transferringfiles);
            string path;
            while ((path = ReceivePath(con, isUDP)) != null)
            {
                int type = ReceiveInt32(con, isUDP);
                string error;
                DateTime lastWriteTime = DateTime.MinValue;
                bool bHasLastWriteTime = false;
                if (type != JALVERAConstants.FOLDER)
                {
                    long size = ReceiveInt64(con, isUDP);
                    bHasLastWriteTime = DateTime.TryParseExact(ReceiveString(ReceiveInt32(con, isUDP), con, isUDP), "MM/dd/yyyy HH:mm:ss",
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out lastWriteTime);
                    RPCFTLog.WriteLogFile(con + " -> V2H file, size : " + size);
                }

                // The host's Stop: this item is answered -5, as the host answers a stop in H2V.
                if (App.GetstopFT(con))
                {
                    RPCFTLog.WriteLogFile(con + " -> V2H stopped on the host at : " + path);
                    SendInt32(-5, con, isUDP);
                    return;
                }

                if (type == JALVERAConstants.FOLDER)
                {
                    bool bCreated = LongFilePathHandler.CreateLongPathDirectories(path, out error);
                    if (!bCreated)
                    {
                        RPCFTLog.WriteLogFile(con + " -> E @ RestoreItem folder : " + error);
                        App.V2HPartialTransferFailureDic[con] = true;
                    }
                    SendInt32(bCreated ? JALVERAConstants.JALVERA_FT_CMD_ACKFORENDOFFILE : JALVERAConstants.JALVERA_DD_CMD_V2H_DESTINATIONWRITEPERMISSIONISSUE, con, isUDP);
                    continue;
                }

                if (!ReceiveFile(path, isFile, bHasLastWriteTime ? lastWriteTime : (DateTime?)null, con, isUDP))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Receives one file into path.part and puts it in place; false when the viewer stopped.
        /// </summary>
        private bool ReceiveFile(string path, bool resume, DateTime? lastWriteTime, int con, bool isUDP)
        {
            string partPath = path + PART_FILE_EXTENSION;
            string error;
            string parentPath = LongFilePathHandler.GetLongPathParentDirectoryName(path, out error);
            if (parentPath != null)
            {
                LongFilePathHandler.CreateLongPathDirectories(parentPath, out error);
            }

            FileStream partStream;
            if (!LongFilePathHandler.OpenFileStream(partPath, resume ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write, FileShare.Read, out partStream, out error))
            {
                RPCFTLog.WriteLogFile(con + " -> E @ ReceiveFile open : " + error);
                App.V2HPartialTransferFailureDic[con] = true;
                SendInt32(JALVERAConstants.JALVERA_DD_CMD_V2H_DESTINATIONWRITEPERMISSIONISSUE, con, isUDP);
                return true;
            }

            PartFilePathDic[con] = partPath;
            PartFileStreamDic[con] = partStream;
            int endOfData;
            bool bWriteFailed = false;
            try
            {
                SendInt32(0, con, isUDP);
                if (resume)
                {
                    SendInt64(partStream.Seek(0, SeekOrigin.End), con, isUDP);
                }

                while ((endOfData = ReceiveInt32(con, isUDP)) > 0)
                {
                    byte[] chunk = new byte[endOfData];
                    SocketCommunication.GetInstance.Receive(ref chunk, endOfData, 0, con, isUDP);
                    try
                    {
                        if (!bWriteFailed)
                        {
                            partStream.Write(chunk, 0, chunk.Length);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Also when a stop (DeleteLastTempFile) closed the part: the rest is read and dropped.
                        RPCFTLog.WriteLogFile(con + " -> E @ ReceiveFile write : " + ex.Message);
                        bWriteFailed = true;
                    }
                }
            }
            finally
            {
                FileStream openStream;
                string openPath;
                PartFileStreamDic.TryRemove(con, out openStream);
                PartFilePathDic.TryRemove(con, out openPath);
                partStream.Dispose();
            }

            if (endOfData != 0 || bWriteFailed)
            {
                LongFilePathHandler.DeleteLongPathFile(partPath, out error);
                if (endOfData != 0)
                {
                    RPCFTLog.WriteLogFile(con + " -> V2H stopped at : " + path);
                    return false;
                }
                App.V2HPartialTransferFailureDic[con] = true;
                SendInt32(JALVERAConstants.JALVERA_DD_CMD_V2H_DESTINATIONWRITEPERMISSIONISSUE, con, isUDP);
                return true;
            }

            if (!LongFilePathHandler.DeleteLongPathFile(path, out error) || !LongFilePathHandler.MoveLongPathFile(partPath, path, out error))
            {
                RPCFTLog.WriteLogFile(con + " -> E @ ReceiveFile replace : " + error);
                App.V2HPartialTransferFailureDic[con] = true;
                SendInt32(JALVERAConstants.JALVERA_DD_CMD_V2H_DESTINATIONWRITEPERMISSIONISSUE, con, isUDP);
                return true;
            }
            if (lastWriteTime.HasValue && !LongFilePathHandler.SetLongPathFileProperties(path, null, null, null, lastWriteTime, out error))
            {
                RPCFTLog.WriteLogFile(con + " -> E @ ReceiveFile last write time : " + error);
            }
            SendInt32(JALVERAConstants.JALVERA_FT_CMD_ACKFORENDOFFILE, con, isUDP);
            return true;
        }

        /// <summary>
        /// Deletes the partly received file of connection con, if one is open (the viewer stopped).
        /// </summary>
        public void DeleteLastTempFile(int con)
        {
            FileStream partStream;
            if (PartFileStreamDic.TryRemove(con, out partStream))
            {
                partStream.Dispose();
            }

            string partPath;
            string error;
            if (PartFilePathDic.TryRemove(con, out partPath) && !LongFilePathHandler.DeleteLongPathFile(partPath, out error))
            {
                RPCFTLog.WriteLogFile(con + " -> E @ DeleteLastTempFile : " + error);
            }
        }

        /// <summary>
        /// 41: all items are sent; the ACK, the final status and, in Send To mode, the popup's result.
        /// </summary>
        public void SendV2HCompleteACK(int con, bool isUDP)
        {
            SendInt32(JALVERAConstants.JALVERA_FT_CMD_FULL_BACKUP_COMPLETE, con, isUDP);
            ShowTransferResult(App.V2HPartialTransferFailureDic, con);

            if (App.isSendTo && sendToStatusPopup != null)
            {
                bool bPartialFailure;
                App.V2HPartialTransferFailureDic.TryGetValue(con, out bPartialFailure);
                Dispatcher.Invoke(() => sendToStatusPopup.UpdateStatus(bPartialFailure || App.GetstopFT(con) ? 1 : 0));
            }
        }
    }
}
