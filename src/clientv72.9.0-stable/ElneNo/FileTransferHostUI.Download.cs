using System;

namespace BranoVo
{
    // Download to the viewer (H2V): enumeration, file data, completion, zip folders.
    public partial class FileTransferHostUI
    {
        public void InitiateBackupFromHost(int con, bool isUDP)
        {
            throw new NotImplementedException();
        }

        public void StartH2VBackup(int con, bool isUDP)
        {
            throw new NotImplementedException();
        }

        public void InitiateResumeBackupH2V(int con, bool isUDP)
        {
            throw new NotImplementedException();
        }

        public void SendH2VCompleteACK(int con, bool isUDP)
        {
            throw new NotImplementedException();
        }

        public void GetZipFolderDetails(int con, bool isUDP)
        {
            throw new NotImplementedException();
        }
    }
}
