/*
 * Wraps WebSocket connections for a numbered set of channels and routes byte-level sends and
 * receives to LAN, UDP, WebSocket or printer sockets according to App.connType. On the WebSocket
 * path, a background receive loop reassembles each message and sorts it: binary messages go to a
 * queue, and text messages either change the connection flag or go to a text queue. Blocking
 * callers then poll those queues. SocketCommunication is a process-wide singleton. Sockets are
 * first registered per index through its setters, then read back by Receive and Send. On fatal
 * errors on channel 0, the process ends after cleanup calls into App.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using Ninja.WebSockets;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using FileBrowser.cs;
using System.IO;

namespace BranoVo
{
    /// <summary>
    /// Holds one WebSocket channel, identified by index. When App.bUseOldWebsocket is set, every
    /// public member delegates to OldwebSock and the Ninja socket, queues and semaphore are not
    /// used.
    /// </summary>
    public class JALVERANinjaWebSocketClient
    {
        /// <summary>
        /// Stays null until the handshake started by ConnectAsync completes, so sends or closes
        /// that run earlier reach a null socket.
        /// </summary>
        WebSocket websocket;
        WebSocketClientFactory _factory = new WebSocketClientFactory();
        /// <summary>
        /// Lets only one send run at a time, because a System.Net.WebSockets socket allows one
        /// outstanding send.
        /// </summary>
        SemaphoreSlim Sendsemaphore = new SemaphoreSlim(1, 1);
        public WebSocketClient.JALVERAWebSocketClient OldwebSock;
        /// <summary>
        /// Filled by the receive loop and drained by RecieveDataAsBinary. Each entry is one
        /// complete reassembled message, in arrival order.
        /// </summary>
        ConcurrentQueue<byte[]> _binaryMessageQueue = new ConcurrentQueue<byte[]>();
        /// <summary>
        /// Holds text messages that are neither the 201 success nor the 405 error reply, for
        /// RecieveDataAsString.
        /// </summary>
        ConcurrentQueue<string> _textMessageQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Shared by connect, send and receive. It is never cancelled in this class, so those calls
        /// end only by completing, failing or closing.
        /// </summary>
        CancellationTokenSource token = new CancellationTokenSource();
        /// <summary>
        /// Becomes true only when a text message containing the 201 success code arrives, not when
        /// the handshake ends. A close, a receive error, a send error, a 405 reply or
        /// CloseConnection sets it back to false.
        /// </summary>
        private bool bIsSocketConnected = false;
        /// <summary>
        /// Channel number used in log lines. Index 0 is special: failures on it end the whole
        /// process.
        /// </summary>
        private int index;

        /// <summary>
        /// On the old path, this reports OldwebSock's state, and false when OldwebSock is null. The
        /// setter only writes the Ninja-path flag.
        /// </summary>
        public bool isConnected
        {
            get
            {
                if (App.bUseOldWebsocket)
                {
                    return (OldwebSock != null) && OldwebSock.isConnected;
                }
                else
                    return bIsSocketConnected;
            }

            set
            {
                bIsSocketConnected = value;
            }
        }

        /// <summary>
        /// Raised with null sender and args when a 405 error reply arrives. Exceptions thrown by
        /// listeners are logged and swallowed.
        /// </summary>
        public event EventHandler onDisconnected;
        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors is None. Any policy error, and
        /// any exception while logging, makes it return false.
        /// </summary>
        public static bool ValidateServerCertificate(
            object sender,
            System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain,
            System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                {
                    RPCFTLog.WriteLogFile("Certificate validation success");
                    return true;
                }
                RPCFTLog.WriteLogFile("Certificate validation error");
                return false;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ ValidateServerCertificate [" + ex.ToString() + "]");
            }
            return false;
        }
        /// <summary>
        /// Either starts a Ninja connection asynchronously or constructs the old client
        /// synchronously. Exceptions from the old client's constructor are logged, with the full
        /// text only when testing logs are enabled, and rethrown.
        /// </summary>
        public JALVERANinjaWebSocketClient(string url, string urlProxy, string usernameProxy, string passwordProxy, int con = 0)
        {
            try
            {
                index = con;
                if (!App.bUseOldWebsocket)
                {
                    // ServicePointManager settings are process-wide, so creating any instance
                    // forces TLS 1.2 and replaces the validation callback for all other
                    // connections in the process as well.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    // Assigns either this class's validator or null to the global callback,
                    // depending on App.bByPassCertificateValidation.
                    if (!App.bByPassCertificateValidation)
                    {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback
                                = ValidateServerCertificate;
                    }
                    else
                    {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback
                                = null;
                    }
                    // Not awaited, so the constructor returns before the socket exists. Connection
                    // failures inside ConnectAsync are only logged and never reach the caller.
                    ConnectAsync(url);
                }
                else
                {
                    OldwebSock = new WebSocketClient.JALVERAWebSocketClient(url, urlProxy, usernameProxy, passwordProxy, index);
                }
            }
            catch (Exception ex)
            {
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile(index.ToString() + " -> E @ JALVERANinjaWebSocketClient : " + ex.ToString());
                }
                else
                {
                    RPCFTLog.WriteLogFile(index.ToString() + " -> E @ JALVERANinjaWebSocketClient");
                }
                // Rethrows after logging, so the caller of new sees the original exception.
                throw;
            }
        }
        /// <summary>
        /// Connects with default client options. On success, it hands control to the receive loop.
        /// On failure, it logs and leaves websocket null and the flag false.
        /// </summary>
        public async Task ConnectAsync(string url)
        {
            try
            {
                RPCFTLog.WriteLogFile("ConnectAsync Start");
                websocket = await _factory.ConnectAsync(new Uri(url), new WebSocketClientOptions() { }, token.Token).ConfigureAwait(false);
                RPCFTLog.WriteLogFile("ConnectAsync End");
                // Started without await, so the receive loop keeps running in the background after
                // ConnectAsync's task completes.
                ReceiveAsync();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> E @ ConnectAsync : " + ex.ToString());
            }
        }

        /// <summary>
        /// Sends the whole array as a single final binary message under the send semaphore. Any
        /// failure is handled here rather than thrown.
        /// </summary>
        public async Task SendBytesAsync(byte[] bytes)
        {
            try
            {
                // Waiting before the send keeps concurrent callers' messages from interleaving on
                // the socket.
                await Sendsemaphore.WaitAsync().ConfigureAwait(false);
                await websocket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Binary, true, token.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // After a failed send, the flag drops to false. The channel's zip file is removed
                // through App, and on channel 0 the process exits with code 0 after two App
                // notifications. Other channels just return.
                RPCFTLog.WriteLogFile(index.ToString() + " -> E @ SendBytesAsync : " + ex.Message);
                bIsSocketConnected = false;
                App.DeleteZipFileIfExists(index);
                if (index==0)
                {
                    App.CallEndTimeFileAccessAPI();
                    App.SendHostClosetoPopup();
                    Environment.Exit(0);
                }
            }
            finally
            {
                // Always releases, including after the catch. Environment.Exit on channel 0 does
                // not run this finally in a way callers observe.
                Sendsemaphore.Release();
            }
        }

        /// <summary>
        /// Same flow as SendBytesAsync, but the string is UTF-8 encoded and sent as one final text
        /// frame.
        /// </summary>
        public async Task SendTextAsync(string text)
        {
            try
            {
                await Sendsemaphore.WaitAsync().ConfigureAwait(false);
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                await websocket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, token.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> E @ SendTextAsync : " + ex.Message);
                bIsSocketConnected = false;
                App.DeleteZipFileIfExists(index);
                if (index == 0)
                {
                    App.CallEndTimeFileAccessAPI();
                    App.SendHostClosetoPopup();
                    Environment.Exit(0);
                }
            }
            finally
            {
                Sendsemaphore.Release();
            }
        }

        /// <summary>
        /// Runs for the socket's lifetime. Each outer iteration reads one full message and
        /// dispatches it by type. The loop ends on a Close message or on any exception, and both
        /// set the flag false so that pollers stop waiting.
        /// </summary>
        public async Task ReceiveAsync()
        {
            try
            {
                while (true)
                {
                    // A fresh stream per message keeps fragments of separate messages from mixing.
                    using (var memoryStream = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            // A new 1 MiB buffer is allocated for each fragment read. Only
                            // result.Count bytes of it are copied into the stream.
                            byte[] frame = new byte[1048576];
                            result = await websocket.ReceiveAsync(new ArraySegment<byte>(frame), token.Token).ConfigureAwait(false);
                            // A Close message stops the loop without replying with a close of its
                            // own.
                            if (result.MessageType == WebSocketMessageType.Close)
                            {
                                bIsSocketConnected = false;
                                RPCFTLog.WriteLogFile(this.index.ToString() + " -> Close @ ReceiveAsync");
                                return;
                            }
                            // Fragments are appended in order until EndOfMessage. For example, a 3
                            // MiB binary message arrives as at least three reads and is queued as
                            // one 3 MiB array.
                            await memoryStream.WriteAsync(frame, 0, result.Count, CancellationToken.None).ConfigureAwait(false);
                        } while (!result.EndOfMessage);

                        // Message types other than Text and Binary are dropped after reassembly.
                        if (result.MessageType == WebSocketMessageType.Text)
                        {
                            HandleTextData(memoryStream);
                        }
                        else if (result.MessageType == WebSocketMessageType.Binary)
                        {
                            HandleBinaryData(memoryStream);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs only the exception message. Callers learn of the failure through the
                // cleared flag, not through an exception.
                RPCFTLog.WriteLogFile(this.index.ToString() + " -> E @ ReceiveAsync Error : " + ex.Message);
                bIsSocketConnected = false;
            }
        }
        /// <summary>
        /// Copies the reassembled bytes out of the stream, so the queued array stays valid after
        /// the stream is disposed.
        /// </summary>
        private void HandleBinaryData(MemoryStream memoryStream)
        {
            var frame = memoryStream.ToArray();
            _binaryMessageQueue.Enqueue(frame);
        }
        /// <summary>
        /// Decodes the message as UTF-8 and logs it. It then matches plain substrings rather than
        /// parsing JSON, so the exact quoting in the two patterns must match what the server sends.
        /// </summary>
        private void HandleTextData(MemoryStream memoryStream)
        {
            var frame = Encoding.UTF8.GetString(memoryStream.ToArray());
            RPCFTLog.WriteLogFileWSstring(this.index.ToString() + " -> websock str : " + frame);
            // The success reply is consumed here and not queued. This is the only place the
            // channel becomes connected on the Ninja path.
            if (frame.Contains("\"success_code\":\"201\""))
            {
                bIsSocketConnected = true;
            }
            else if (frame.Contains("\"error_code\":\"405\""))
            {
                // The 405 reply marks the channel disconnected, so pending pollers throw
                // SocketException. Listeners are then notified. The reply itself is not queued.
                bIsSocketConnected = false;
                RPCFTLog.WriteLogFile(this.index.ToString() + " -> Inside on msg error 405");
                try
                {
                    // Copying the delegate to a local before the null check would keep it from
                    // becoming null between the check and the call. Here it is read twice.
                    if (onDisconnected != null) // check for any listeners
                        onDisconnected(null, null);
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile(this.index.ToString() + " -> Exception in ws_OnMessage.... " + ex.ToString());
                }
            }
            else
                _textMessageQueue.Enqueue(frame);
        }

        /// <summary>
        /// Blocks the calling thread until a binary message is queued, polling the queue. A timeout
        /// or disconnect triggers the same cleanup as a failed send and then throws
        /// SocketException. A negative timeout waits without limit, and only a disconnect ends that
        /// wait.
        /// </summary>
        public byte[] RecieveDataAsBinary(int nTimeout = 0)
        {
            byte[] ArrToReceive = null;
            if (!App.bUseOldWebsocket)
            {
                if (nTimeout > -1)
                {
                    int i = 0;
                    // Converts the timeout into a poll count of 5 ms sleeps. For example, 10000
                    // becomes 2000 polls, about 10 s. Any value of 2000 or less, including 0,
                    // becomes 4000 polls, about 20 s. Thread.Sleep can overshoot, so real waits
                    // run longer.
                    nTimeout = nTimeout > 2000 ? nTimeout / 5 : 4000;
                    // A message already queued is returned even if the flag is false, because the
                    // check happens only inside the loop.
                    while (_binaryMessageQueue.Count <= 0)
                    {
                        i++;
                        Thread.Sleep(5);
                        // The flag is checked after every sleep, so a disconnect ends the wait
                        // within roughly 5 ms instead of waiting out the full count.
                        if(!bIsSocketConnected)
                        {
                            RPCFTLog.WriteLogFile(this.index.ToString() + " -> websocket disconnected @ RecieveDataAsBinary 1");
                            App.DeleteZipFileIfExists(index);
                            if (index == 0)
                            {
                                App.CallEndTimeFileAccessAPI();
                                App.SendHostClosetoPopup();
                                Environment.Exit(0);
                            }
                            throw new SocketException();
                        }
                        // i counts polls, not milliseconds, so the logged pair compares poll
                        // counts.
                        if (i > nTimeout)
                        {
                            RPCFTLog.WriteLogFile(this.index.ToString() + " -> timeout exception in RDAB " + i.ToString() + " > " + nTimeout.ToString());
                            App.DeleteZipFileIfExists(index);
                            if (index == 0)
                            {
                                App.CallEndTimeFileAccessAPI();
                                App.SendHostClosetoPopup();
                                Environment.Exit(0);
                            }
                            throw new SocketException();
                        }
                    }
                }
                else
                {
                    // Infinite mode polls every 50 ms and ends only when a message arrives or the
                    // flag goes false.
                    while (_binaryMessageQueue.Count <= 0)
                    {
                        Thread.Sleep(50);
                        if (!bIsSocketConnected)
                        {
                            RPCFTLog.WriteLogFile(this.index.ToString() + " -> websocket disconnected @ RecieveDataAsBinary 2");
                            App.DeleteZipFileIfExists(index);
                            if (index == 0)
                            {
                                App.CallEndTimeFileAccessAPI();
                                App.SendHostClosetoPopup();
                                Environment.Exit(0);
                            }
                            throw new SocketException();
                        }
                    }
                }
                // Callers are expected to be the only consumer of this queue. If another thread
                // dequeued first, TryDequeue leaves ArrToReceive null and null is returned.
                _binaryMessageQueue.TryDequeue(out ArrToReceive);
            }
            else
            {
                if (OldwebSock != null)
                {
                    // nTimeout is passed through unchanged; the old client applies its own meaning
                    // to it.
                    ArrToReceive = OldwebSock.RecieveDataAsBinary(nTimeout);
                }
            }
            return ArrToReceive;
        }
        /// <summary>
        /// Unlike the binary version, it has no timeout and no cleanup. It polls every 50 ms until
        /// a text message arrives, and throws SocketException as soon as the flag is false. The
        /// Ninja path ignores nTimeout.
        /// </summary>
        public string RecieveDataAsString(int nTimeout = 0)
        {
            string strReceivedData = string.Empty;
            if (!App.bUseOldWebsocket)
            {
                // Needs the flag to be true while waiting, so it fails at once if called before
                // the 201 success reply has arrived.
                while (_textMessageQueue.Count <= 0)
                {
                    Thread.Sleep(50);
                    if (!bIsSocketConnected)
                        throw new SocketException();
                }
                _textMessageQueue.TryDequeue(out strReceivedData);
            }
            else
            {

                if (OldwebSock != null)
                {
                    strReceivedData = OldwebSock.RecieveDataAsString(nTimeout);
                }
            }
            return strReceivedData;
        }

        /// <summary>
        /// Returns false for null, otherwise the flag after the send. It does not check the flag
        /// first, so it can send the text that precedes the success reply. The old path always
        /// returns true.
        /// </summary>
        public bool SendData(string strData)
        {
            if (!App.bUseOldWebsocket)
            {
                if (strData == null)
                    return false;
                // Runs the async send on the thread pool and blocks until it finishes. Send
                // failures are caught inside SendTextAsync, so Wait normally does not throw.
                Task.Run(() => SendTextAsync(strData)).Wait();
                // A false result here means the send failed, or the channel was already marked
                // down.
                return bIsSocketConnected;
            }
            else
            {
                if (OldwebSock != null)
                {
                    OldwebSock.SendData(strData);
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike the string overload, it refuses to send while the flag is false. It throws
        /// SocketException instead of returning false, so binary traffic needs the 201 success
        /// reply first.
        /// </summary>
        public bool SendData(byte[] byteData)
        {
            if (!App.bUseOldWebsocket)
            {
                if (byteData == null)
                    return false;
                // A null array returns false before this check, so null input never throws.
                if (!bIsSocketConnected)
                {
                    RPCFTLog.WriteLogFile(this.index.ToString() + " -> websocket disconnected @ SendData");
                    throw new SocketException();
                }
                // Blocks the caller until the binary send completes or fails. On channel 0, a
                // failure exits the process before this returns.
                Task.Run(() => SendBytesAsync(byteData)).Wait();
                return bIsSocketConnected;
            }
            else
            {
                if (OldwebSock != null)
                {
                    OldwebSock.SendData(byteData);
                }
            }
            return true;
        }

        /// <summary>
        /// Marks the channel down, then closes the socket and waits for the close. Any error is
        /// logged, never thrown.
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                if (!App.bUseOldWebsocket)
                {
                    // Clearing the flag first makes threads polling the queues throw
                    // SocketException promptly, rather than waiting on a socket that is closing.
                    bIsSocketConnected = false;
                    Task.Run(() => CloseSocket()).Wait();
                    RPCFTLog.WriteLogFile(this.index.ToString() + " -> Host CloseConnection");
                }
                else
                {
                    if (OldwebSock != null)
                    {
                        OldwebSock.CloseConnection();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(this.index.ToString() + " -> E @ CloseConnection : " + ex.Message);
            }
        }

        /// <summary>
        /// Sends a normal-closure frame when a socket exists. A null socket makes this a no-op, and
        /// close errors are only logged.
        /// </summary>
        private async Task CloseSocket()
        {
            try {
            if (websocket != null)
            {
                await websocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Close Connection", CancellationToken.None).ConfigureAwait(false);
            }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(this.index.ToString() + " -> E @ CloseSocket : " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Singleton registry of active sockets. Channels 0 and 2 are read through dedicated fields;
    /// every other channel number is read only from the dictionaries. Receive and Send pick the
    /// transport from App.connType, then the socket from the channel number.
    /// </summary>
    public class SocketCommunication
    {
        /// <summary>
        /// Created lazily by GetInstance and never reset, so registered sockets persist for the
        /// whole process.
        /// </summary>
        private static SocketCommunication instance;
        private static readonly object _lock = new object();
        /// <summary>
        /// Private, so GetInstance is the only way to obtain the registry.
        /// </summary>
        private SocketCommunication()
        {

        }

        /// <summary>
        /// Fields for channels 0 and 2. The unindexed setters write only these fields, never the
        /// dictionaries.
        /// </summary>
        private Socket m_lanSock;
        private JALVERANinjaWebSocketClient m_WebSock;
        private JALVERANinjaWebSocketClient m_WebSock2;
        private WebSocketClient.JALVERAWebSocketClient m_PrinterWebSock;
        private Socket m_lanSock2;
        private RPCUDPSocket m_UDPSock;
        private RPCUDPSocket m_UDPSock2;
        /// <summary>
        /// Lookup for channel numbers other than 0 and 2. A channel that was never registered
        /// through an indexed setter makes the indexer throw KeyNotFoundException in Receive and
        /// Send.
        /// </summary>
        private Dictionary<int, JALVERANinjaWebSocketClient> m_WebSockDic = new Dictionary<int, JALVERANinjaWebSocketClient>();
        private Dictionary<int, RPCUDPSocket> m_UDPSockDic = new Dictionary<int, RPCUDPSocket>();
        private Dictionary<int, Socket> m_LanSockDic = new Dictionary<int, Socket>();
        /// <summary>
        /// Double-checked locking: the lock is taken only while the instance is still null, and the
        /// second check stops two racing threads from both creating it.
        /// </summary>
        public static SocketCommunication GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lock)
                    {
                        if (instance == null)
                        {
                            instance = new SocketCommunication();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Sets only the channel 0 LAN field, leaving the dictionary unchanged.
        /// </summary>
        public void SetSocketObject(Socket sock)
        {
            m_lanSock = sock;
        }
        /// <summary>
        /// Registers the socket under any index. Indexes 0 and 2 also update their fields, because
        /// Receive and Send read those channels from the fields, not the dictionary.
        /// </summary>
        public void SetSocketObject(Socket sock,int index)
        {
            m_LanSockDic[index] = sock;
            // Connections 0 and 2 are read and written through their own fields.
            if (index == 0) m_lanSock = sock;
            else if (index == 2) m_lanSock2 = sock;
        }
        /// <summary>
        /// Sets only the channel 0 WebSocket field, so CheckIfConnected, Receive and Send see it as
        /// channel 0.
        /// </summary>
        public void SetSocketObject(JALVERANinjaWebSocketClient webSock)
        {
            m_WebSock = webSock;
        }
        /// <summary>
        /// The printer socket is used only when App.connType is 5.
        /// </summary>
        public void SetPrinterSocketObject(WebSocketClient.JALVERAWebSocketClient webSock)
        {
            m_PrinterWebSock = webSock;
        }
        /// <summary>
        /// Same rule as the LAN overload: the dictionary always receives the socket, and channels 0
        /// and 2 also update their fields.
        /// </summary>
        public void SetSocketObject(JALVERANinjaWebSocketClient webSock, int index)
        {
            m_WebSockDic[index] = webSock;
            if (index == 0) m_WebSock = webSock;
            else if (index == 2) m_WebSock2 = webSock;
        }
        public void SetSocketObject(RPCUDPSocket udpSock)
        {
            m_UDPSock = udpSock;
        }
        /// <summary>
        /// Same rule for UDP sockets.
        /// </summary>
        public void SetSocketObject(RPCUDPSocket udpSock, int index)
        {
            m_UDPSockDic[index] = udpSock;
            if (index == 0) m_UDPSock = udpSock;
            else if (index == 2) m_UDPSock2 = udpSock;
        }
        /// <summary>
        /// Sets the channel 2 WebSocket field without adding it to the dictionary.
        /// </summary>
        public void SetSecondSocketObject(JALVERANinjaWebSocketClient webSock2)
        {
            m_WebSock2 = webSock2;
        }
        /// <summary>
        /// Sets the channel 2 LAN field only.
        /// </summary>
        public void SetSocketSecondObject(Socket sock)
        {
            m_lanSock2 = sock;
        }
        public void SetSocketSecondObject(RPCUDPSocket sock)
        {
            m_UDPSock2 = sock;
        }
        /// <summary>
        /// Reports true if any channel-0 socket of any transport is connected. Channel 2 and
        /// dictionary sockets are never consulted. The printer socket counts only when App.connType
        /// is 5.
        /// </summary>
        public bool CheckIfConnected()
        {
            bool bLanSockConnected = false, bWebsockConnected = false, bUdpSockConnected = false;
            if (m_lanSock != null)
            {
                if (m_lanSock.Connected == true)
                {
                    bLanSockConnected = true;
                }
            }
            if (m_WebSock != null)
            {
                if (m_WebSock.isConnected == true)
                {
                    bWebsockConnected = true;
                }
            }
            if (m_UDPSock != null)            
            {
                if (m_UDPSock.IsConnected) 
                {

                    bUdpSockConnected = true;
                }
            }

            // The printer result reuses the WebSocket flag, so either one being connected makes
            // the result true.
            if (App.connType == 5)
            {
                if (m_PrinterWebSock != null)
                {
                    if (m_PrinterWebSock.isConnected == true)
                    {
                        bWebsockConnected = true;
                    }
                }
            }
            return (bLanSockConnected || bWebsockConnected || bUdpSockConnected);
        }
        /// <summary>
        /// Reads one unit of data for a channel. LAN and UDP fill the caller's buffer in place up
        /// to SizeToSend bytes. The WebSocket and printer paths replace ArrToSend with a new array
        /// holding one whole message, whose length need not equal SizeToSend. SizeToSend of zero or
        /// less does nothing.
        /// </summary>
        public void Receive(ref byte[] ArrToSend, int SizeToSend, int timeOut = 0, int con = 0, bool transfer = false)
        {
            // Despite the names, iNumBytesReceived holds the bytes still needed and
            // iRemainingBytes holds the write offset.
            int iNumBytesReceived = SizeToSend, iRemainingBytes;
            // An unmatched connType falls through every branch and leaves the buffer untouched.
            if (SizeToSend > 0)
            {
                // LAN reads loop until exactly SizeToSend bytes have arrived, because a single
                // Socket.Receive may return fewer bytes.
                if (App.connType == 1 || App.connType == 3)
                {
                    if (con == 0)
                    {
                        if (m_lanSock != null)
                        {
                            // A negative timeOut means wait forever. Any other value, including 0,
                            // applies the fixed 20-second limit below rather than timeOut itself.
                            if (timeOut < 0)
                            {
                                // A Socket.ReceiveTimeout of 0 means no limit. The value persists
                                // on the socket for later reads.
                                m_lanSock.ReceiveTimeout = 0; //infinite timeout
                                do
                                {
                                    // Trace: SizeToSend 100, first read returns 40, so 60 bytes
                                    // remain. The next pass reads into offset 40 for up to 60
                                    // bytes, and the loop stops when 0 remain.
                                    iRemainingBytes = SizeToSend - iNumBytesReceived;
                                    if (iRemainingBytes < 0)
                                    {
                                        if (App.TestingLogEnable)
                                        {
                                            RPCFTLog.WriteLogFile("Error: Data Received More than Required");
                                        }
                                        return;
                                    }
                                    {
                                        // Argument order is buffer, offset, size. The offset
                                        // advances by what was read, and the size shrinks to what
                                        // is still missing.
                                        int iBytesReceived = m_lanSock.Receive(ArrToSend, iRemainingBytes, iNumBytesReceived, SocketFlags.None);
                                        // A zero-byte read means the peer closed the connection
                                        // gracefully. It is thrown as SocketException so callers
                                        // handle it like a network failure.
                                        if (iBytesReceived == 0) // the viewer has closed the connection
                                            throw new SocketException();
                                        iNumBytesReceived -= iBytesReceived;
                                    }
                                } while (iNumBytesReceived > 0);
                            }
                            else
                            {
                                // When 20 seconds pass with no data, Socket.Receive throws
                                // SocketException, which propagates to the caller.
                                m_lanSock.ReceiveTimeout = 20000; //timeout of 20 seconds for testing
                                do
                                {
                                    iRemainingBytes = SizeToSend - iNumBytesReceived;
                                    if (iRemainingBytes < 0)
                                    {
                                        if (App.TestingLogEnable)
                                        {
                                            RPCFTLog.WriteLogFile("Error: Data Received More than Required");
                                        }
                                        return;
                                    }
                                    {
                                        int iBytesReceived = m_lanSock.Receive(ArrToSend, iRemainingBytes, iNumBytesReceived, SocketFlags.None);
                                        if (iBytesReceived == 0) // the viewer has closed the connection
                                            throw new SocketException();
                                        iNumBytesReceived -= iBytesReceived;
                                    }
                                } while (iNumBytesReceived > 0);
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("LAN: Socket null");
                        }
                    }
                    else if (con == 2)
                    {
                        // Same read loop as channel 0, on the channel-2 field.
                        if (m_lanSock2 != null)
                        {
                            if (timeOut < 0)
                            {
                                m_lanSock2.ReceiveTimeout = 0; //infinite timeout
                                do
                                {
                                    iRemainingBytes = SizeToSend - iNumBytesReceived;
                                    if (iRemainingBytes < 0)
                                    {
                                        if (App.TestingLogEnable)
                                        {
                                            RPCFTLog.WriteLogFile("Error: Data Received More than Required");
                                        }
                                        return;
                                    }
                                    {
                                        int iBytesReceived = m_lanSock2.Receive(ArrToSend, iRemainingBytes, iNumBytesReceived, SocketFlags.None);
                                        if (iBytesReceived == 0) // the viewer has closed the connection
                                            throw new SocketException();
                                        iNumBytesReceived -= iBytesReceived;
                                    }
                                } while (iNumBytesReceived > 0);
                            }
                            else
                            {
                                m_lanSock2.ReceiveTimeout = 20000; //timeout of 20 seconds for testing
                                do
                                {
                                    iRemainingBytes = SizeToSend - iNumBytesReceived;
                                    if (iRemainingBytes < 0)
                                    {
                                        if (App.TestingLogEnable)
                                        {
                                            RPCFTLog.WriteLogFile("Error: Data Received More than Required");
                                        }
                                        return;
                                    }
                                    {
                                        int iBytesReceived = m_lanSock2.Receive(ArrToSend, iRemainingBytes, iNumBytesReceived, SocketFlags.None);
                                        if (iBytesReceived == 0) // the viewer has closed the connection
                                            throw new SocketException();
                                        iNumBytesReceived -= iBytesReceived;
                                    }
                                } while (iNumBytesReceived > 0);
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("LAN: Socket null");
                        }
                    }
                    else
                    {
                        // Same loop for other channels, using the dictionary. Each lookup repeats
                        // the indexer, which throws if the channel is unregistered.
                        if (m_LanSockDic[con] != null)
                        {
                            if (timeOut < 0)
                            {
                                m_LanSockDic[con].ReceiveTimeout = 0; //infinite timeout
                                do
                                {
                                    iRemainingBytes = SizeToSend - iNumBytesReceived;
                                    if (iRemainingBytes < 0)
                                    {
                                        if (App.TestingLogEnable)
                                        {
                                            RPCFTLog.WriteLogFile("Error: Data Received More than Required");
                                        }
                                        return;
                                    }
                                    {
                                        int iBytesReceived = m_LanSockDic[con].Receive(ArrToSend, iRemainingBytes, iNumBytesReceived, SocketFlags.None);
                                        if (iBytesReceived == 0) // the viewer has closed the connection
                                            throw new SocketException();
                                        iNumBytesReceived -= iBytesReceived;
                                    }
                                } while (iNumBytesReceived > 0);
                            }
                            else
                            {
                                m_LanSockDic[con].ReceiveTimeout = 20000; //timeout of 20 seconds for testing
                                do
                                {
                                    iRemainingBytes = SizeToSend - iNumBytesReceived;
                                    if (iRemainingBytes < 0)
                                    {
                                        if (App.TestingLogEnable)
                                        {
                                            RPCFTLog.WriteLogFile("Error: Data Received More than Required");
                                        }
                                        return;
                                    }
                                    {
                                        int iBytesReceived = m_LanSockDic[con].Receive(ArrToSend, iRemainingBytes, iNumBytesReceived, SocketFlags.None);
                                        if (iBytesReceived == 0) // the viewer has closed the connection
                                            throw new SocketException();
                                        iNumBytesReceived -= iBytesReceived;
                                    }
                                } while (iNumBytesReceived > 0);
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("LAN: Socket null");
                        }
                    }

                }
                else if (App.connType == 2 || App.connType == 4 || App.connType == 6)
                {
                    // UDP is chosen only when transfer is true and App marks the channel as UDP.
                    // Otherwise the WebSocket is read. Because of short-circuiting, the UDP
                    // dictionary in App is consulted only for transfers.
                    if (con == 0)
                    {
                        if (transfer && App.IsUdpConnectionDic[con])
                        {
                            if (m_UDPSock != null)
                            {
                                if (timeOut < 0)
                                {
                                    // UDP gets the same -1 for a negative timeOut, but a flat 0
                                    // otherwise. The caller's timeOut value itself is not passed
                                    // on.
                                    m_UDPSock.RecieveDataAsBinary(ref ArrToSend, SizeToSend, -1);
                                }
                                else
                                {
                                    m_UDPSock.RecieveDataAsBinary(ref ArrToSend, SizeToSend, 0);
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("UDPSOCK 1 : Socket null");
                            }
                        }
                        else
                        {
                            if (m_WebSock != null)
                            {
                                if (timeOut < 0)
                                {
                                    // -1 selects the WebSocket's unlimited wait. A non-negative
                                    // value is passed through and becomes a poll count inside
                                    // RecieveDataAsBinary.
                                    ArrToSend = m_WebSock.RecieveDataAsBinary(-1);
                                }
                                else
                                {
                                    ArrToSend = m_WebSock.RecieveDataAsBinary(timeOut);
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("WEBSOCK 1 : Socket null");
                            }
                        }
                    }
                    else if (con == 2)
                    {
                        if (transfer && App.IsUdpConnectionDic[con])
                        {
                            if (m_UDPSock2 != null)
                            {
                                if (timeOut < 0)
                                {
                                    m_UDPSock2.RecieveDataAsBinary(ref ArrToSend, SizeToSend, -1);
                                }
                                else
                                {
                                    m_UDPSock2.RecieveDataAsBinary(ref ArrToSend, SizeToSend, 0);
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("UDPSOCK 2 : Socket null");
                            }
                        }
                        else
                        {
                            if (m_WebSock2 != null)
                            {
                                if (timeOut < 0)
                                {
                                    ArrToSend = m_WebSock2.RecieveDataAsBinary(-1);
                                }
                                else
                                {
                                    ArrToSend = m_WebSock2.RecieveDataAsBinary(timeOut);
                                }
                                // A null result is only logged, so the caller receives null in
                                // ArrToSend.
                                if (ArrToSend == null)
                                {
                                    RPCFTLog.WriteLogFile("ArrToReceive 2 is null");
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("WEBSOCK 2: Socket null");
                            }
                        }
                    }
                    else
                    {
                        // Reads the UDP flag for the same channel number as the socket dictionary,
                        // so both must contain that channel.
                        if (transfer && App.IsUdpConnectionDic[con])
                        {
                            if (m_UDPSockDic[con] != null)
                            {
                                if (timeOut < 0)
                                {
                                    m_UDPSockDic[con].RecieveDataAsBinary(ref ArrToSend, SizeToSend, -1);
                                }
                                else
                                {
                                    m_UDPSockDic[con].RecieveDataAsBinary(ref ArrToSend, SizeToSend, 0);
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("UDPSOCK Socket null -> : " + con.ToString());
                            }
                        }
                        else
                        {
                            // The null check runs only after the indexer succeeds; an absent key
                            // throws before reaching it.
                            if (m_WebSockDic[con] != null)
                            {
                                if (timeOut < 0)
                                {
                                    ArrToSend = m_WebSockDic[con].RecieveDataAsBinary(-1);
                                }
                                else
                                {
                                    ArrToSend = m_WebSockDic[con].RecieveDataAsBinary(timeOut);
                                }
                                if (ArrToSend == null)
                                {
                                    RPCFTLog.WriteLogFile("ArrToReceive " + con.ToString() + " is null");
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("WEBSOCK " + con.ToString() + " : Socket null");
                            }
                        }
                    }
                }
                else if(App.connType == 5)
                {
                    // The printer socket ignores con and transfer. Every channel number reads the
                    // same socket.
                    if (m_PrinterWebSock != null)
                    {
                        if (timeOut < 0)
                        {
                            ArrToSend = m_PrinterWebSock.RecieveDataAsBinary(-1);
                        }
                        else
                        {
                            ArrToSend = m_PrinterWebSock.RecieveDataAsBinary(timeOut);
                        }
                    }
                    else                
                        RPCFTLog.WriteLogFile("Printer WEBSOCK : receive Socket null");
                }
            }
        }

        /// <summary>
        /// Writes data on a channel, choosing the transport the same way Receive does. LAN and UDP
        /// honour SizeToSend. The WebSocket and printer paths send the whole array regardless of
        /// SizeToSend. SizeToSend of zero or less sends nothing.
        /// </summary>
        public void Send(byte[] ArrToSend, int SizeToSend, int con = 0, bool transfer = false)
        {
            if (SizeToSend > 0)
            {
                if (App.connType == 1 || App.connType == 3)
                {
                    if (con == 0)
                    {
                        if (m_lanSock != null)
                        {
                            // Socket.Send sends the first SizeToSend bytes. It blocks until the
                            // system has accepted them and throws on socket errors.
                            m_lanSock.Send(ArrToSend, SizeToSend, SocketFlags.None);
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("LAN: (send) Socket null");
                        }
                    }
                    else if (con == 2)
                    {
                        if (m_lanSock2 != null)
                        {
                            m_lanSock2.Send(ArrToSend, SizeToSend, SocketFlags.None);
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("LAN Second  (send) Socket null");
                        }
                    }
                    else
                    {
                        // Unlike channels 0 and 2, a null LAN socket here is skipped without a log
                        // line.
                        if (m_LanSockDic[con] != null)
                        {
                            m_LanSockDic[con].Send(ArrToSend, SizeToSend, SocketFlags.None);
                        }
                    }
                }
                else if (App.connType == 2 || App.connType == 4 || App.connType == 6)
                {
                    if (con == 0)
                    {
                        // Same UDP-or-WebSocket choice as in Receive, keyed by transfer and App's
                        // per-channel flag.
                        if (transfer && App.IsUdpConnectionDic[con])
                        {
                            if (m_UDPSock != null)
                            {
                                m_UDPSock.SendData(ArrToSend, SizeToSend);
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("UDPSOCK 1 : Socket null");
                            }
                        }
                        else
                        {
                            if (m_WebSock != null)
                            {
                                // Channels 0 and 2 and the printer pause 1 ms before each
                                // WebSocket send. Dictionary channels do not.
                                Thread.Sleep(1);
                                m_WebSock.SendData(ArrToSend);
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("WEBSOCK: (send) Socket null");
                            }
                        }
                    }
                    else if (con == 2)
                    {
                        if (transfer && App.IsUdpConnectionDic[con])
                        {
                            if (m_UDPSock2 != null)
                            {
                                m_UDPSock2.SendData(ArrToSend, SizeToSend);
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("UDPSOCK 2 : Socket null");
                            }
                        }
                        else
                        {
                            if (m_WebSock2 != null)
                            {
                                Thread.Sleep(1);
                                m_WebSock2.SendData(ArrToSend);
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("WEBSOCK 2: (send) Socket null");
                            }
                        }
                    }
                    else
                    {
                        if (transfer && App.IsUdpConnectionDic[con])
                        {
                            if (m_UDPSockDic[con] != null)
                            {
                                m_UDPSockDic[con].SendData(ArrToSend, SizeToSend);
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("UDPSOCK Socket null -> : " + con.ToString());
                            }
                        }
                        else
                        {
                            if (m_WebSockDic[con] != null)
                            {
                                // The bool result of SendData is discarded, so a failed send on
                                // this path is seen only by a later call that checks the
                                // connection.
                                m_WebSockDic[con].SendData(ArrToSend);
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("WEBSOCK: (send) Socket null -> " + con.ToString());
                            }
                        }
                    }
                }
                else if (App.connType == 5)
                {
                    // Printer sends ignore con and transfer and go through the separately
                    // registered printer socket.
                    if (m_PrinterWebSock != null)
                    {
                        Thread.Sleep(1);
                        m_PrinterWebSock.SendData(ArrToSend);
                    }
                    else
                        RPCFTLog.WriteLogFile("Printer WEBSOCK : send Socket null");
                }
            }
        }
    }
}
