using System;
using System.Threading;
using FileBrowser.cs;
using Newtonsoft.Json;

namespace BranoVo
{
    // Text messages of a WebSocket connection (HostMainClass.ReceiveDataForSecondConn), other than the stop (45).
    public partial class FileTransferHostUI
    {
        /// <summary>
        /// A JSON WebSockDataString {protocol, information, con}: the viewer's session id, OS type and
        /// version, a further connection to open, and the start and stop of a UDP connection.
        /// </summary>
        public void ReceiveWebSocketText(string text, int index, JALVERANinjaWebSocketClient webSockClient)
        {
            WebSockDataString data = null;
            try
            {
                data = JsonConvert.DeserializeObject<WebSockDataString>(text);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(index + " -> E @ ReceiveWebSocketText : " + ex.Message);
            }
            if (data == null)
            {
                RPCFTLog.WriteLogFile(index + " -> text message skipped");
                return;
            }

            int value;
            HostMainClass hostMain;
            switch (data.protocol)
            {
                case JALVERAConstants.JALVERA_FT_CMD_FILEACCESSSESSIONID:
                    App.ViewerSessionId = data.information;
                    break;
                case JALVERAConstants.JALVERA_FT_CMD_OSTYPE:
                    if (int.TryParse(data.information, out value))
                    {
                        App.fileaccessviewerostype = value;
                    }
                    break;
                case JALVERAConstants.JALVERA_SEND_VIEWERVER_GET_HOSTVER:
                    if (int.TryParse(data.information, out value))
                    {
                        App.m_iFTViewerVersion = value;
                    }
                    webSockClient.SendData(JsonConvert.SerializeObject(new WebSockDataString { protocol = JALVERAConstants.JALVERA_SEND_VIEWERVER_GET_HOSTVER, information = JALVERAConstants.FT_HOSTVERSION.ToString(), con = data.con }));
                    break;
                case JALVERAConstants.JALVERA_FT_CMD_MULTIPLECONNECTIONINDEX:
                    if (!HostMainClassDic.ContainsKey(data.con))
                    {
                        Thread connectThread = new Thread(() => StartHostConnection(data.con));
                        connectThread.SetApartmentState(ApartmentState.STA);
                        connectThread.Start();
                    }
                    break;
                case JALVERAConstants.JALVERA_FT_CMD_UDPCONNECTION:
                    if (HostMainClassDic.TryGetValue(data.con, out hostMain))
                    {
                        hostMain.InitializeUDPSocket(data.information);
                        webSockClient.SendData(JsonConvert.SerializeObject(new WebSockDataString { protocol = JALVERAConstants.JALVERA_FT_CMD_STARTUDPCONNECTION, information = hostMain.GetLocalPairInfo(true), con = data.con }));
                        hostMain.LaunchUDPConnection();
                    }
                    break;
                case JALVERAConstants.JALVERA_FT_CMD_UDPCONNECTIONSTOP:
                    if (HostMainClassDic.TryGetValue(data.con, out hostMain))
                    {
                        hostMain.StopUdpConnection();
                    }
                    break;
                default:
                    RPCFTLog.WriteLogFile(index + " -> unknown text message : " + data.protocol);
                    break;
            }
        }
    }
}
