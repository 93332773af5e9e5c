using System;

namespace BranoVo
{
    // Upload from the viewer (V2H) and the Send To flow.
    public partial class FileTransferHostUI
    {
        public void ReceiveFilePathFromViewer(int con, bool isUDP)
        {
            throw new NotImplementedException();
        }

        public void RestoreItem(bool isFile, int con, bool isUDP)
        {
            throw new NotImplementedException();
        }

        public void SendV2HCompleteACK(int con, bool isUDP)
        {
            throw new NotImplementedException();
        }

        public void DeleteLastTempFile(int con)
        {
            throw new NotImplementedException();
        }
    }
}
