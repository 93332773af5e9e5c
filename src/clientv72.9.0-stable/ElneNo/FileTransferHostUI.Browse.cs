using System;

namespace BranoVo
{
    // Browse messages: alive ACK, create folder, speed test, folder list, listing, search.
    public partial class FileTransferHostUI
    {
        public void SendAliveACK(int con, bool isUDP)
        {
            throw new NotImplementedException();
        }

        public void CreateNewRemoteFolder(int con, bool isUDP)
        {
            throw new NotImplementedException();
        }

        public void CalculateInternetSpeed(int con, bool isUDP)
        {
            throw new NotImplementedException();
        }

        public void SendFoldersFilesToViewer(int con, bool isUDP)
        {
            throw new NotImplementedException();
        }

        public void GetLisitingPathAndSendJsonDataToViewer(int con, bool isUDP)
        {
            throw new NotImplementedException();
        }

        public void SendSearchJsonDataToViewer(int con, bool isUDP)
        {
            throw new NotImplementedException();
        }
    }
}
