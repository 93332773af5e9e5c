/*
 * Wraps a WebSocketSharp connection for a second channel. The constructor configures TLS 1.2,
 * certificate checking and an optional proxy, then connects. The message handler pushes binary
 * frames and ordinary text frames onto separate concurrent queues, which the receive methods poll
 * from the caller's thread. isConnected2 turns true only when a text frame carries success_code
 * 201, and false on close, error, error_code 405 or CloseConnection. A send retries once after 10
 * ms; a second failure or a binary receive timeout ends the process.
 */
using FileBrowser.cs;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Threading;
using WebSocketSharp;
using WebSocketSharp.Net;

namespace WebSocketClient_Con2
{
    public class JALVERAWebSocketClient_Con2
    {
        private WebSocket ws2;
        private object _handle2;
        private ConcurrentQueue<byte[]> _binaryMessageQueue2;
        private ConcurrentQueue<String> _textMessageQueue2;
        public bool isConnected2;
        public event EventHandler onDisconnected2;


        public JALVERAWebSocketClient_Con2(string url, string urlProxy, string usernameProxy, string passwordProxy)
        {
            // ServicePointManager's callback is process-wide, so it affects other HTTPS clients in
            // the process too; the bypass flag sets it to null.
            if (!BranoVo.App.bByPassCertificateValidation)
            {
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate2;
            }
            else
            {
                ServicePointManager.ServerCertificateValidationCallback = null;
            }

            
            try
            {
                ws2 = new WebSocket(url);
                
                if (ws2 != null)
                {
                    // Lock object held while the binary-message handler enqueues.
                    _handle2 = new object();
                    ws2.OnOpen += new EventHandler(ws_OnOpen_Con2);
                    ws2.OnMessage += new EventHandler<MessageEventArgs>(ws_OnMessage_Con2);
                    ws2.OnError += new EventHandler<WebSocketSharp.ErrorEventArgs>(ws_OnError_Con2);
                    ws2.OnClose += new EventHandler<CloseEventArgs>(ws_OnClose_Con2);
                    ws2.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                    ws2.SslConfiguration.ServerCertificateValidationCallback = ValidateServerCertificate2;
                    this._binaryMessageQueue2 = new ConcurrentQueue<byte[]>();
                    this._textMessageQueue2 = new ConcurrentQueue<String>();
                    // A null urlProxy connects directly; otherwise the proxy and its credentials
                    // are applied before Connect.
                    if (urlProxy != null)
                    {
                        ws2.SetProxy(urlProxy, usernameProxy, passwordProxy);
                    }
                    // Connect does not set isConnected2; the flag waits for the server's 201
                    // success text.
                    ws2.Connect();
                    RPCFTLog.WriteLogFile("JALVERAWebSocketClient_Con() is connect true :");
                }
                else
                {
                    isConnected2 = false;
                    RPCFTLog.WriteLogFile("JALVERAWebSocketClient_Con2() is connect false :");

                }

            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown, so no partly built client reaches the caller.
                RPCFTLog.WriteLogFile("JALVERAWebSocketClient_Con2() ex : " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Accepts the certificate only when SslPolicyErrors is None; any policy error, or an
        /// exception while logging, returns false.
        /// </summary>
        public static bool ValidateServerCertificate2(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                {
                    RPCFTLog.WriteLogFile("Certificate validation success");
                    return true; // Good certificate.
                }
                else
                {
                    RPCFTLog.WriteLogFile("Certificate validation error");
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ ValidateServerCertificate [" + ex.ToString() + "]");
            }

            return false;
        }

        private void ws_OnClose_Con2(object sender, CloseEventArgs e)
        {
            try
            {
                isConnected2 = false;
                String strReason = "";
                if (e.Reason != null)
                {
                    strReason = e.Reason.ToString();
                }
                RPCFTLog.WriteLogFile("ws_OnClose_Con2 code : " + e.Code.ToString() + ", Reason : " + strReason);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ws_OnClose_Con2 : " + ex.ToString());
            }
        }

        private void ws_OnError_Con2(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            try
            {
                isConnected2 = false;
                String strMsg = "";
                if (e.Exception != null)
                {
                    strMsg = e.Exception.ToString();
                }
                RPCFTLog.WriteLogFile("on error msg 2 : " + e.Message + ", error : " + strMsg);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ws_OnError_Con2 : " + ex.ToString());
            }


        }

        /// <summary>
        /// Runs on WebSocketSharp's receive side. Binary frames with data are queued. Text frames
        /// are matched by substring for the 201 success and 405 error markers, and any other text
        /// is queued.
        /// </summary>
        private void ws_OnMessage_Con2(object sender, MessageEventArgs e)
        {
            if (e.IsBinary)
            {
                lock (_handle2)
                {
                    {
                        try
                        {
                            if (e.RawData != null)
                            {
                                this._binaryMessageQueue2.Enqueue(e.RawData);
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("e.Rawdata is null");
                            }
                        }
                        catch (Exception exc)
                        {
                            RPCFTLog.WriteLogFile("exception: " + exc.ToString());
                        }
                    }
                }
            }
            else
            {
                if (e.IsText)
                {
                    RPCFTLog.WriteLogFile("websock 2 : " + e.Data);
                    if (e.Data.Contains("\"success_code\":\"201\""))
                    {
                        isConnected2 = true;
                    }
                    else if (e.Data.Contains("\"error_code\":\"405\""))
                    {
                        isConnected2 = false;
                        RPCFTLog.WriteLogFile("Error 405 2");
                        try
                        {
                            // Raised with null sender and args; if no handler is attached, the
                            // resulting exception is swallowed by the empty catch.
                            onDisconnected2.Invoke(null, null);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        this._textMessageQueue2.Enqueue(e.Data);
                    }
                }
            }

        }

        private void ws_OnOpen_Con2(object sender, EventArgs e)
        {
        }

        /* Received Data as byte array*/
        public byte[] RecieveDataAsBinary_Con2(int nTimeout = 0)
        {
            if (nTimeout > -1) //-Block: Do a blocking wait without a timeout. -Else: Wait with a timeout
            {
                int nIteration = 0;
                // Turns nTimeout into a count of 50 ms sleeps. Values above 2000 are divided by
                // 50, so 5000 gives 100 sleeps (about 5 s). Anything from 0 to 2000 gives 400
                // sleeps, about 20 s.
                nTimeout = nTimeout > 2000 ? (nTimeout / 50) : 400;
                while (this._binaryMessageQueue2.Count <= 0)
                {
                    nIteration++;
                    System.Threading.Thread.Sleep(50);
                    // Passing the limit logs, notifies the host and exits the process, so the
                    // method does not return on timeout.
                    if (nIteration > nTimeout)
                    {
                        RPCFTLog.WriteLogFile("timeout exception in RDAB 2 "+ nIteration.ToString() + " > " + nTimeout.ToString());
                        BranoVo.App.SendHostClosetoPopup();
                        System.Environment.Exit(0);
                        Application.Current.Shutdown();
                      
                    }
                }

            }
            else
            {
                // A negative nTimeout polls every 100 ms with no limit.
                while (this._binaryMessageQueue2.Count <= 0)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            
            byte[] ret = null;
            
            // TryDequeue takes the oldest frame; ret stays null if the queue was emptied between
            // the wait and this call.
            this._binaryMessageQueue2.TryDequeue(out ret);
          
            return ret;
        }

        /// <summary>
        /// Waits for a queued text message, polling every 100 ms. It throws SocketException when
        /// isConnected2 is false after any sleep, so an unconnected client still sleeps once before
        /// throwing.
        /// </summary>
        public String RecieveDataAsString(int nTimeout = 0)
        {
            String ret = String.Empty;
            while (this._textMessageQueue2.Count <= 0)
            {
                System.Threading.Thread.Sleep(100);
                if (!isConnected2)
                {
                    throw new System.Net.Sockets.SocketException();
                }
            }
            this._textMessageQueue2.TryDequeue(out ret);
            return ret;
        }
        
        /// <summary>
        /// Sends text through the shared SendAndCheck helper, retrying once after 10 ms. It returns
        /// true on success and false only for null input. A second failure logs the socket state,
        /// notifies the host and exits the process.
        /// </summary>
        public bool SendData(string strData)
        {
            if (strData != null)
            {
                if (!WebSocketClient.JALVERAWebSocketClient.SendAndCheck(ws2, strData))
                {
                    System.Threading.Thread.Sleep(10);
                    if (!WebSocketClient.JALVERAWebSocketClient.SendAndCheck(ws2, strData))
                    {
                        RPCFTLog.WriteLogFile("Send Failed... readyState of socket is " + ws2.ReadyState.ToString());
                        BranoVo.App.SendHostClosetoPopup();
                        System.Environment.Exit(0);
                        Application.Current.Shutdown();
                        throw new System.Net.Sockets.SocketException();
                    }
                }
                return true;
            }
            else
            {
                RPCFTLog.WriteLogFile("Send: strData is null");
            }
            return false;
        }
        
        /// <summary>
        /// Same retry-then-exit pattern as SendData, for binary payloads.
        /// </summary>
        public bool SendData_Con2(byte[] byteData)
        {
            if (byteData != null)
            {
                if (!WebSocketClient.JALVERAWebSocketClient.SendAndCheck(ws2, byteData))
                {
                    System.Threading.Thread.Sleep(10);
                    if (!WebSocketClient.JALVERAWebSocketClient.SendAndCheck(ws2, byteData))
                    {
                        RPCFTLog.WriteLogFile("Send Failed... readyState of socket is " + ws2.ReadyState.ToString());
                        BranoVo.App.SendHostClosetoPopup();

                        System.Environment.Exit(0);
                        Application.Current.Shutdown();

                        throw new System.Net.Sockets.SocketException();
                    }
                }
                return true;
            }
            else
            {
                RPCFTLog.WriteLogFile("Send: byteData is null");
            }
            return false;
        }
        /// <summary>
        /// Clears isConnected2 directly as well as through the close handler, so it reads false as
        /// soon as this returns.
        /// </summary>
        public void CloseConnection()
        {
            ws2.Close();
            isConnected2 = false;
        }
    }
}
