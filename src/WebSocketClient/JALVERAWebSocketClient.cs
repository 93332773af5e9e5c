/*
 * Wraps one WebSocketSharp connection, identified by index, turning its event callbacks into
 * blocking receive calls. The constructor sets TLS validation, handlers and an optional proxy,
 * then calls Connect. ws_OnMessage puts binary frames and most text frames into two concurrent
 * queues, which RecieveDataAsBinary and RecieveDataAsString poll with short sleeps. isConnected
 * becomes true only when a text frame with success code 201 arrives, and close, error or a 405
 * frame clear it. A receive on an empty queue before the 201 frame therefore throws
 * SocketException after its first poll. A final send failure or receive timeout on connection 0
 * ends the whole process, while other connections throw SocketException.
 */
using FileBrowser.cs;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using WebSocketSharp;

namespace WebSocketClient
{
    public class JALVERAWebSocketClient
    {
        private WebSocketSharp.WebSocket ws;
        /// <summary>
        /// This lock object serialises the binary branch of ws_OnMessage. It is created only after
        /// the socket object exists.
        /// </summary>
        private Object _handle;
        private ConcurrentQueue<byte[]> _binaryMessageQueue;
        private ConcurrentQueue<string> _textMessageQueue;
        /// <summary>
        /// The flag is written from WebSocketSharp's event callbacks and read by the polling
        /// receivers. It starts false.
        /// </summary>
        public bool isConnected = false;
        /// <summary>
        /// This connection number is taken from con and prefixes every log line. Connection 0 is
        /// the one whose failure exits the process.
        /// </summary>
        private int index;


        /// <summary>
        /// The event is raised only for a 405 text frame, with null sender and null args. Close and
        /// error events do not raise it.
        /// </summary>
        public event EventHandler onDisconnected = null;

        public JALVERAWebSocketClient(string url, string urlProxy, string usernameProxy, string passwordProxy, int con = 0)
        {
            // ServicePointManager's callback is process-wide, so it affects other .NET web
            // requests in the process, and null restores default validation. The WebSocket's own
            // SslConfiguration below uses ValidateServerCertificate however the flag is set.
            if (BranoVo.App.bByPassCertificateValidation == false)
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
            else
                ServicePointManager.ServerCertificateValidationCallback = null;
            index = con;
            try
            {
                ws = new WebSocketSharp.WebSocket(url);
                if (ws != null)
                {
                    _handle = new object();
                    ws.OnOpen += ws_OnOpen;
                    ws.OnMessage += ws_OnMessage;
                    ws.OnError += ws_OnError;
                    ws.OnClose += ws_OnClose;
                    // Only TLS 1.2 is enabled for the secure WebSocket handshake.
                    ws.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                    ws.SslConfiguration.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);

                    // The queues exist before Connect, so ws_OnMessage has somewhere to put frames
                    // that arrive as soon as the socket opens.
                    _binaryMessageQueue = new ConcurrentQueue<byte[]>();
                    _textMessageQueue = new ConcurrentQueue<string>();

                    // The proxy is applied only when its URL is non-null, and an empty string
                    // still counts as given.
                    if (urlProxy != null)
                        ws.SetProxy(urlProxy, usernameProxy, passwordProxy);
                    // The log line below is written once Connect returns, whatever its outcome.
                    // isConnected stays false until the server's 201 text frame.
                    ws.Connect();
                    RPCFTLog.WriteLogFile(index.ToString() + " -> JALVERAWebSocketClient() is connect true :");
                }
                else
                {
                    isConnected = false;
                    RPCFTLog.WriteLogFile(index.ToString() + " -> JALVERAWebSocketClient() is connect false :");                
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> JALVERAWebSocketClient() ex : " + ex.Message);
                // The exception is rethrown after logging, so the caller never receives a
                // half-built client.
                throw;
            }
        }
        /// <summary>
        /// A certificate is accepted only when SslPolicyErrors is None. Any policy error, such as a
        /// name mismatch or an untrusted chain, rejects it, and an exception while logging also
        /// yields false.
        /// </summary>
        public static bool ValidateServerCertificate(
                        object sender,
                        X509Certificate certificate,
                        X509Chain chain,
                        SslPolicyErrors sslPolicyErrors)
        {
            try
            {

                if (sslPolicyErrors == SslPolicyErrors.None)
                {
                    RPCFTLog.WriteLogFile("Certificate validation success");
                    return true;
                }
                else
                {
                    RPCFTLog.WriteLogFile("Certificate validation error");
                    return false;
                }
            }
            catch (Exception vcEX)
            {
                RPCFTLog.WriteLogFile("Exception @ ValidateServerCertificate [" + vcEX.ToString() + "]");
            }
            return false;

        }


        void ws_OnClose(object sender, WebSocketSharp.CloseEventArgs e)
        {
            try
            {

                // Clearing the flag makes any receiver polling an empty queue throw
                // SocketException on its next pass.
                isConnected = false;
                string strExeptionReason = string.Empty;
                if (e.Reason != null)
                    strExeptionReason = e.Reason.ToString();
                RPCFTLog.WriteLogFile(index.ToString() + " -> JALVERA ws_OnClose code : " + e.Code.ToString() + ", Reason : " + strExeptionReason);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> E @ JALVERA ws_OnClose : " + ex.ToString());
            }
        }

        void ws_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            try
            {
                // Any error clears the flag whatever the socket's state, which stops later
                // receives once their queue is empty.
                isConnected = false;
                string strExeptionReason = string.Empty;
                if (e.Exception != null)
                    strExeptionReason = e.Exception.ToString();
                RPCFTLog.WriteLogFile(index.ToString() + " -> JALVERA on error msg : " + e.Message + ", error : " + strExeptionReason);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> E @ JALVERA ws_OnError : " + ex.ToString());
            }
        }

        void ws_OnMessage(object sender, MessageEventArgs e)
        {
            // Binary frames are queued whole. A null RawData is logged and dropped.
            if (e.IsBinary)
            {
                lock (_handle)
                {
                    try
                    {
                        if (e.RawData != null)
                        {
                            _binaryMessageQueue.Enqueue(e.RawData);
                        }
                        else
                            RPCFTLog.WriteLogFile(index.ToString() + " -> JALVERA e.Rawdata is null");
                        return;
                    }
                    catch (Exception cp2ws)
                    {
                        RPCFTLog.WriteLogFile(index.ToString() + " -> JALVERA exception: " + cp2ws.ToString());
                    }
                }
            }
            else if (e.IsText)
            {
                RPCFTLog.WriteLogFileWSstring(index.ToString() + " -> JALVERA websock 1 str : " + e.Data);
                // Matching is by substring, so the text must contain "success_code":"201" exactly,
                // with no spaces around the colon. The 201 and 405 frames are handled here and
                // never queued, and every other text frame goes to the text queue.
                if (e.Data.Contains("\"success_code\":\"201\""))
                {
                    isConnected = true;
                    RPCFTLog.WriteLogFile(index.ToString() + " -> JALVERA websock 1 : " + e.Data);
                }
                else if (e.Data.Contains("\"error_code\":\"405\""))
                {
                    isConnected = false;
                    RPCFTLog.WriteLogFile(index.ToString() + " -> JALVERA websock 1 : " + e.Data);
                    RPCFTLog.WriteLogFile(index.ToString() + " -> JALVERA Error 405");
                    try
                    {
                        // The handler runs on the WebSocketSharp callback. An exception from it is
                        // logged here and not passed back into the library.
                        if (onDisconnected != null)
                        {
                            onDisconnected(null, null);
                        }
                    }
                    catch (Exception ew)
                    {
                        RPCFTLog.WriteLogFile(index.ToString() + " -> Exception in JALVERA onDisconnected ws_OnMessage.... " + ew.ToString());
                    }
                }
                else
                    _textMessageQueue.Enqueue(e.Data);
            }
        }

        /// <summary>
        /// Opening the socket does not set isConnected. Only the 201 text frame does.
        /// </summary>
        void ws_OnOpen(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The queue is checked before the connection flag, so frames queued before a disconnect
        /// are still returned.
        /// </summary>
        public byte[] RecieveDataAsBinary(int nTimeout = 0)
        {
            byte[] retVal = new byte[] { };
            int nCounter = 0;
            if (nTimeout > -1)
            {

                // nTimeout becomes a count of 5 ms polls. Values above 2000 are divided by 5, so
                // 10000 gives 2000 polls, about 10 s. Values from 0 to 2000, including the default
                // 0, give 4000 polls, about 20 s. Thread.Sleep can oversleep, so these waits are
                // minimums.
                nTimeout = (nTimeout > 2000) ? (nTimeout / 5) : 4000;
                while (_binaryMessageQueue.Count <= 0)
                {
                    nCounter++;
                    Thread.Sleep(5);
                    if (isConnected == false)
                    {
                        RPCFTLog.WriteLogFile(index.ToString() + " -> websocket disconnected @ JALVERA RecieveDataAsBinary 1");
                        throw new SocketException();
                    }
                    if (nCounter > nTimeout)
                    {
                        RPCFTLog.WriteLogFile(index.ToString() + " -> JALVERA timeout exception in RDAB 1 " + nCounter.ToString() + " > " + nTimeout.ToString());
                        // On timeout the zip file for this index is removed first. For connection
                        // 0 the process then exits with code 0, so the method never returns in
                        // that case.
                        BranoVo.App.DeleteZipFileIfExists(index);
                        if (index == 0)
                        {
                            BranoVo.App.CallEndTimeFileAccessAPI();//File access Analytics.
                            BranoVo.App.SendHostClosetoPopup();
                            //All connections closed.
                            Environment.Exit(0);
                        }
                        else
                        {
                            //Socket closed.
                            throw new SocketException();
                        }
                    }
                }
            }
            else
            {
                // A negative nTimeout waits with no limit, polling every 50 ms until a frame
                // arrives or the flag drops.
                while (_binaryMessageQueue.Count <= 0)
                {
                    Thread.Sleep(50);
                    if (isConnected == false)
                    {
                        RPCFTLog.WriteLogFile(index.ToString() + " -> websocket disconnected @ JALVERA RecieveDataAsBinary 2");
                        throw new SocketException();
                    }
                }
            }
            retVal = null;
            // If another thread empties the queue between the count check and this call,
            // TryDequeue fails and null is returned.
            _binaryMessageQueue.TryDequeue(out retVal);
            return retVal;

        }

        /// <summary>
        /// The method waits with no time limit, polling every 50 ms. Text already queued is
        /// returned even after a disconnect.
        /// </summary>
        public string RecieveDataAsString(int nTimeout = 0)
        {
            string retVal = string.Empty;

            while (_textMessageQueue.Count <= 0)
            {
                Thread.Sleep(50);
                if (isConnected == false)
                {
                    throw new SocketException();
                }
            }

            _textMessageQueue.TryDequeue(out retVal);

            return retVal;
        }

        /// <summary>
        /// It returns false only for null input and true after a successful send. A double failure
        /// either exits the process (connection 0) or closes the socket and throws (other
        /// connections).
        /// </summary>
        public bool SendData(string strData)
        {
            if (strData != null)
            {

                // A failed attempt is retried once after 10 ms before the connection is given up.
                if (SendAndCheck(ws, strData) == false)
                {
                    Thread.Sleep(10);
                    if (SendAndCheck(ws, strData) == false)
                    {
                        RPCFTLog.WriteLogFile(index.ToString() + " -> JALVERA Send Failed... readyState of socket is " + ws.ReadyState.ToString());
                        BranoVo.App.DeleteZipFileIfExists(index);
                        // For connection 0, the end-time analytics call and the host-close notice
                        // go out before the process exits with code 0.
                        if (index == 0)
                        {
                            BranoVo.App.CallEndTimeFileAccessAPI();//File access Analytics.
                            BranoVo.App.SendHostClosetoPopup();
                            //All connections closed.
                            Environment.Exit(0);
                        }
                        else
                        {
                            //Socket closed.
                            CloseConnection();
                            throw new SocketException();
                        }
                    }
                }
                return true;
            }
            else
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> JALVERA Send: strData is null");
            }
            return false;
        }

        /// <summary>
        /// This is the binary twin of SendData(string), with the same null, retry, exit and throw
        /// rules.
        /// </summary>
        public bool SendData(byte[] byteData)
        {
            if (byteData != null)
            {
                if (SendAndCheck(ws, byteData) == false)
                {
                    Thread.Sleep(10);
                    if (SendAndCheck(ws, byteData) == false)
                    {
                        RPCFTLog.WriteLogFile(index.ToString() + " -> JALVERA Send Failed... readyState of socket is " + ws.ReadyState.ToString());
                        BranoVo.App.DeleteZipFileIfExists(index);
                        if (index == 0)
                        {
                            BranoVo.App.CallEndTimeFileAccessAPI();//File access Analytics.
                            BranoVo.App.SendHostClosetoPopup();
                            //All connections closed.
                            Environment.Exit(0);
                        }
                        else
                        {
                            //Socket closed.
                            CloseConnection();
                            throw new SocketException();
                        }
                    }
                }
                return true;
            }
            else
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> JALVERA Send: byteData is null");
            }
            return false;

        }

        // WebSocketSharp's Send returns nothing and throws once the socket is closed:
        // a send failed when the socket is no longer open.
        internal static bool SendAndCheck(WebSocketSharp.WebSocket socket, string strData)
        {
            try { socket.Send(strData); } catch (InvalidOperationException) { }
            return socket.ReadyState == WebSocketState.Open;
        }

        /// <summary>
        /// This is the same open-state check as the string overload, for binary frames.
        /// </summary>
        internal static bool SendAndCheck(WebSocketSharp.WebSocket socket, byte[] byteData)
        {
            try { socket.Send(byteData); } catch (InvalidOperationException) { }
            return socket.ReadyState == WebSocketState.Open;
        }

        /// <summary>
        /// Clearing isConnected here as well as in ws_OnClose means polling receivers stop without
        /// waiting for the close event.
        /// </summary>
        public void CloseConnection()
        {
            RPCFTLog.WriteLogFile(index.ToString() + " -> Host CloseConnection web Sock");
            ws.Close();
            isConnected = false;

        }
    }
}
