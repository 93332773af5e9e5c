/*
 * Sets up one numbered file-transfer channel between this host and a viewer, then dispatches the
 * one-byte commands the viewer sends over it. StartConnection picks the transport from
 * App.connType: types 1 and 3 use a LAN TCP socket (as client, dynamic client or listening
 * server), and types 2 and 4 use a secure WebSocket through a proxy. A UDP path is set up
 * separately through InitializeUDPSocket and then LaunchUDPConnection. Each connect routine runs
 * the connection on a worker thread and polls a flag until a timeout. On success it registers the
 * socket with the SocketCommunication singleton under this instance's index and starts a receive
 * thread. The index also keys App dictionaries and the FileTransferHostUI owner methods, which do
 * the work for each command.
 */
using FileBrowser.cs;
using Newtonsoft.Json;
using Ninja.WebSockets;
using BranoVo.Properties;
using System;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

namespace BranoVo
{
	public class HostMainClass : IDisposable
	{
		/// <summary>
		/// Selects which socket field the receive loop and its helpers act on; Tcp means the
		/// WebSocket client, not LanSocket.
		/// </summary>
		public enum FTConnectionType
		{
			Tcp,
			Lan,
			Udp
		}

		/// <summary>
		/// Connected LAN stream socket, written by the connect or accept worker thread and read by
		/// the receive loop.
		/// </summary>
		private Socket LanSocket;

		private Thread ReceveLanThread;

		/// <summary>
		/// Set true by the LAN worker thread and polled by WaitForLanConnection; reset to false
		/// before each attempt.
		/// </summary>
		public bool IsLanConnSuccess;

		private RPCUDPSocket udpsocket;

		private Thread ConnectUDPThread;

		private Thread ReceiveUdpThread;

		private JALVERANinjaWebSocketClient webSockClient;

		private Thread ReceiveThread;

		private Thread SecondConnThread;

		public bool IsWSConnSuccess;

		/// <summary>
		/// Connection number, used as the key into App dictionaries and SocketCommunication, as a
		/// port offset and as the log prefix.
		/// </summary>
		private int index;

		/// <summary>
		/// Owner that carries out the transfer operations each received command asks for.
		/// </summary>
		private FileTransferHostUI MInstance;

		private bool disposedValue;

		/// <summary>
		/// Any earlier LAN socket is closed first, then the endpoint is chosen by
		/// lanConnectionType; for a plain client a positive FreePort wins over the derived port,
		/// and if neither applies the port stays 0.
		/// </summary>
		public void InitializeMultipleLanConnection(int FreePort)
		{
			CloseLanSocketIfRunning();
			if (MInstance.lanConnectionType == LanConnectionType.client)
			{
				int port = 0;
				if (FreePort > 0)
				{
					port = FreePort;
				}
				else if (App.connType == 1)
				{
					// Example: App.port 5000 and index 2 give port 5024.
					port = App.port + 22 + index;
				}
				else if (App.connType == 3)
				{
					// Example: App.port 5000 and index 2 give port 5012.
					port = App.port + 10 + index;
				}
				InitializeClientSocketForLanSocket(App.IP, port);
			}
			else if (MInstance.lanConnectionType == LanConnectionType.dynamicclient)
			{
				// Dynamic clients use FreePort as given, with no offset from App.port.
				InitializeClientSocketForLanSocket(MInstance.DynamicServerViewerIPAdd, FreePort);
			}
			else if (MInstance.lanConnectionType == LanConnectionType.dynamicserver)
			{
				InitializeServerSocketForLan(FreePort);
			}
		}

		/// <summary>
		/// Blocks the caller for up to about 10 seconds while a worker thread connects; on success
		/// the socket is registered and receiving starts, otherwise the failure is logged.
		/// </summary>
		public void InitializeClientSocketForLanSocket(string IP, int port)
		{
			// Reset before the worker starts so a true left from an earlier attempt cannot end the
			// wait at once.
			IsLanConnSuccess = false;
			Thread thread = new Thread(delegate()
			{
				LanConnectionToViewer(IP, port);
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			WaitForLanConnection();
			if (IsLanConnSuccess)
			{
				UpdateElementsPostLanConnection();
				return;
			}
			RPCFTLog.WriteLogFile(index + " -> Lan Connection Failed.");
			if (thread != null && thread.IsAlive)
			{
				// A worker still blocked in Connect after the wait expired is aborted here.
				thread.Abort();
			}
		}

		/// <summary>
		/// Same flow as the client version, except the worker blocks in Accept until a viewer
		/// connects or the 10-second wait ends.
		/// </summary>
		public void InitializeServerSocketForLan(int Port)
		{
			IsLanConnSuccess = false;
			Thread thread = new Thread(delegate()
			{
				AcceptLanConnectionFromViewer(Port);
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			WaitForLanConnection();
			if (IsLanConnSuccess)
			{
				UpdateElementsPostLanConnection();
				return;
			}
			RPCFTLog.WriteLogFile(index + " -> Lan Connection Failed.");
			if (thread != null && thread.IsAlive)
			{
				thread.Abort();
			}
		}

		/// <summary>
		/// Polls every 200 ms; the 50th pass breaks out, about 10 seconds in total, and a log line
		/// is written on passes 1, 11, 21, 31 and 41. Callers check IsLanConnSuccess themselves
		/// afterwards.
		/// </summary>
		private void WaitForLanConnection()
		{
			int waitCount = 0;
			while (!IsLanConnSuccess)
			{
				waitCount++;
				if (waitCount % 10 == 1)
				{
					RPCFTLog.WriteLogFile(index + " -> LanFailed");
				}
				if (waitCount == 50)
				{
					RPCFTLog.WriteLogFile(index + " -> Lan 10 secs Timeout");
					break;
				}
				Thread.Sleep(200);
			}
		}

		private void LanConnectionToViewer(string IP, int port)
		{
			try
			{
				// IPAddress.Parse throws on a malformed address; the catch below logs it and the
				// flag stays false, so the caller waits out the full timeout.
				IPEndPoint viewerEndPoint = new IPEndPoint(IPAddress.Parse(IP), port);
				RPCFTLog.WriteLogFile(index + " -> LAN Socket, IP : " + IP + ", Port : " + port);
				LanSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
				if (LanSocket != null)
				{
					// Setting NoDelay to false leaves Nagle's algorithm on for this socket.
					LanSocket.NoDelay = false;
					RPCFTLog.WriteLogFile(index + " -> Before Lan Socket Connection");
					LanSocket.Connect(viewerEndPoint);
					RPCFTLog.WriteLogFile(index + " -> After Lan Socket Connection, Is Lan Connected : " + LanSocket.Connected);
					// Set only after Connect returned without throwing.
					IsLanConnSuccess = true;
				}
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ LanConnectionToViewer : " + ex.ToString());
			}
		}

		private void AcceptLanConnectionFromViewer(int port)
		{
			try
			{
				Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
				RPCFTLog.WriteLogFile(index + " -> Accept Lan Connection From Viewer with port : " + port);
				if (socket != null)
				{
					// Binds every local IPv4 interface on the given port with a backlog of 10, but
					// only the first accepted connection is used.
					IPEndPoint localEP = new IPEndPoint(IPAddress.Any, port);
					socket.Bind(localEP);
					socket.Listen(10);
					LanSocket = socket.Accept();
					// Closing the listener right after the first accept frees the port and stops
					// further viewers connecting on it.
					socket.Close();
					LanSocket.NoDelay = false;
					RPCFTLog.WriteLogFile(index + " -> Lan Connection Status : " + LanSocket.Connected);
					IsLanConnSuccess = true;
				}
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ AcceptLanConnectionFromViewer : " + ex.ToString());
			}
		}

		/// <summary>
		/// The socket is registered with SocketCommunication under this index before the receive
		/// thread starts, so that thread's Receive calls read from it; any earlier LAN receive
		/// thread is aborted first.
		/// </summary>
		private void UpdateElementsPostLanConnection()
		{
			try
			{
				if (LanSocket != null && LanSocket.Connected)
				{
					RPCFTLog.WriteLogFile(index + " ->  Lan Socket Connection established");
					SocketCommunication.GetInstance.SetSocketObject(LanSocket, index);
					if (ReceveLanThread != null && ReceveLanThread.IsAlive)
					{
						ReceveLanThread.Abort();
					}
					ReceiveThread = null;
					Thread.Sleep(10);
					ReceveLanThread = new Thread(delegate()
					{
						ReceiveDataFromViewer(FTConnectionType.Lan);
					});
					ReceveLanThread.SetApartmentState(ApartmentState.STA);
					ReceveLanThread.Start();
				}
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ UpdateElementsPostLanConnection : " + ex.ToString());
			}
		}

		/// <summary>
		/// Errors from Shutdown or Close are ignored; LanSocket is null afterwards in every case.
		/// </summary>
		private void CloseLanSocketIfRunning()
		{
			try
			{
				if (LanSocket != null)
				{
					LanSocket.Shutdown(SocketShutdown.Both);
					LanSocket.Close();
				}
			}
			catch (Exception)
			{
			}
			LanSocket = null;
		}

		/// <summary>
		/// Disposes any previous UDP socket, then creates one for this index and stores the remote
		/// pair info string for the later connect.
		/// </summary>
		public void InitializeUDPSocket(string sremotepairinfo)
		{
			try
			{
				if (udpsocket != null)
				{
					udpsocket.Dispose();
				}
			}
			catch (Exception)
			{
			}
			try
			{
				udpsocket = new RPCUDPSocket(index);
				udpsocket.remotepairinfo = sremotepairinfo;
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ InitializeUDPSocket : " + ex.ToString());
			}
		}

		/// <summary>
		/// Requires InitializeUDPSocket to have created udpsocket first.
		/// </summary>
		public string GetLocalPairInfo(bool bhost)
		{
			return udpsocket.GetUDPPairInfo(bhost);
		}

		/// <summary>
		/// Returns at once; the connection wait runs on its own thread, replacing any running one.
		/// </summary>
		public void LaunchUDPConnection()
		{
			try
			{
				if (ConnectUDPThread != null && ConnectUDPThread.IsAlive)
				{
					ConnectUDPThread.Abort();
				}
				ConnectUDPThread = new Thread(delegate()
				{
					WaitForUdpConnection();
				});
				ConnectUDPThread.SetApartmentState(ApartmentState.STA);
				ConnectUDPThread.Start();
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ LaunchUDPConnection : " + ex.ToString());
			}
		}

		/// <summary>
		/// Waits one second, starts the UDP connect, then polls every 100 ms until it connects,
		/// reports failure, or 650 polls pass (about 65 seconds). Only a connected socket is marked
		/// in IsUdpConnectionDic, registered and given a receive thread.
		/// </summary>
		private void WaitForUdpConnection()
		{
			try
			{
				Thread.Sleep(1000);
				udpsocket.ConnectToViewerUDP();
				int waitCount = 0;
				while (!udpsocket.IsConnected)
				{
					if (udpsocket.IsConnectionFailed)
					{
						RPCFTLog.WriteLogFile("Udp Connect Failed, con : " + index);
						break;
					}
					Thread.Sleep(100);
					waitCount++;
					if (waitCount == 650)
					{
						RPCFTLog.WriteLogFile("Udp Connect TimeOut, con : " + index);
						break;
					}
				}
				if (udpsocket.IsConnected)
				{
					RPCFTLog.WriteLogFile("UDP Connection Success : " + index);
					App.IsUdpConnectionDic[index] = true;
					SocketCommunication.GetInstance.SetSocketObject(udpsocket, index);
					if (ReceiveUdpThread != null && ReceiveUdpThread.IsAlive)
					{
						ReceiveUdpThread.Abort();
					}
					ReceiveThread = null;
					Thread.Sleep(10);
					ReceiveUdpThread = new Thread(delegate()
					{
						ReceiveDataFromViewer(FTConnectionType.Udp);
					});
					ReceiveUdpThread.SetApartmentState(ApartmentState.STA);
					if (ReceiveUdpThread != null)
					{
						ReceiveUdpThread.Start();
					}
				}
				else
				{
					RPCFTLog.WriteLogFile("UDP Connection Failed");
				}
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ WaitForUdpConnection : " + ex.ToString());
			}
		}

		public void StopUdpConnection()
		{
			try
			{
				udpsocket.CloseConnection();
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile(index + " -> E @ StopUdpConnection : " + ex.ToString());
			}
		}

		/// <summary>
		/// Builds the proxy URL, replaces any existing client with one using the owner's proxy
		/// credentials, and polls isConnected every 200 ms for up to 100 polls, about 20 seconds.
		/// IsWSConnSuccess is true only if the client connected.
		/// </summary>
		private void InitializeClientSocketForWebSocket(bool SuiteLaunch, string vproxy)
		{
			try
			{
				RPCFTLog.WriteLogFile(index + " -> Starting WebSocket Connection.");
				IsWSConnSuccess = false;
				bool isheldesk = false;
				if (App.Productname == "Helpdesk")
				{
					isheldesk = true;
				}
				string url = GetHostWebsocketUrl(isheldesk, App.proxyTopic, index, vproxy);
				string loggedUrl = url;
				// Everything from "&token=" onward is replaced, so the log shows the URL with only
				// "&token=***" at its end; token is the last parameter, so nothing else is cut.
				int tokenPos = url.IndexOf("&token=", StringComparison.Ordinal);
				if (tokenPos >= 0)
				{
					loggedUrl = url.Substring(0, tokenPos) + "&token=***";
				}
				RPCFTLog.WriteLogFile(index + " -> wss url :[" + loggedUrl + "]");
				string userName = string.Empty;
				string password = string.Empty;
				string host = string.Empty;
				MInstance.GetProxyCredentials(out userName, out password, out host);
				try
				{
					// Close errors are swallowed; if closing threw, the old client stays and is
					// only replaced below when it reports not connected.
					if (webSockClient != null)
					{
						webSockClient.CloseConnection();
						webSockClient = null;
					}
				}
				catch (Exception)
				{
				}
				if (webSockClient == null)
				{
					webSockClient = new JALVERANinjaWebSocketClient(url, host, userName, password, index);
				}
				else if (!webSockClient.isConnected)
				{
					webSockClient = new JALVERANinjaWebSocketClient(url, host, userName, password, index);
				}
				RPCFTLog.WriteLogFile(index + " -> Waiting for WebSocket Connection.");
				int waitCount = 0;
				while (!webSockClient.isConnected)
				{
					waitCount++;
					if (waitCount % 10 == 1)
					{
						RPCFTLog.WriteLogFile(index + " -> WSFailed");
					}
					if (waitCount == 100)
					{
						RPCFTLog.WriteLogFile(index + " -> WebSock 20 secs Timeout");
						break;
					}
					Thread.Sleep(200);
				}
				if (webSockClient.isConnected)
				{
					IsWSConnSuccess = true;
					RPCFTLog.WriteLogFile(index + " -> WebSocket Connection Success.");
					// The socket is registered and the disconnect handler attached only after a
					// successful connect.
					SocketCommunication.GetInstance.SetSocketObject(webSockClient, index);
					webSockClient.onDisconnected += webSockClient_onDisconnected;
					return;
				}
				RPCFTLog.WriteLogFile(index + " -> WebSocket Connection Failed After 10 secs Wait");
				try
				{
					if (webSockClient != null)
					{
						webSockClient.CloseConnection();
					}
				}
				catch (Exception)
				{
				}
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile(index + " -> E @ initializeClientSocketForWebSocket : " + ex.ToString());
			}
		}

		/// <summary>
		/// Parameters are joined in a fixed order, username, action, machine_id, connection suffix,
		/// ping, auth, optional helpdesk, token. The suffix has no key of its own, so it ends the
		/// machine_id value, e.g. the escaped id followed by "_ft0" for connection 0 without file
		/// access.
		/// </summary>
		private string GetHostWebsocketUrl(bool isheldesk, string susername, int conindex, string vproxy)
		{
			string helpdesk = string.Empty;
			string connectionId = string.Empty;
			if (isheldesk)
			{
				helpdesk = "&helpdesk=yes";
			}
			string userName = "username=" + susername;
			// File access takes precedence over the multiple-connection version check when
			// choosing the suffix.
			if (App.bIsFileAccess)
			{
				connectionId = "_ftfa";
			}
			else if (MInstance.VersionCheckForMultipleFTConnectionIDChange())
			{
				connectionId = "_mft";
			}
			else
			{
				connectionId = "_ft";
			}
			// The index is appended as text, so "_mft" with index 3 becomes "_mft3".
			connectionId += conindex;
			string ping = "&ping=yes";
			string action = "&action=start_host_machine";
			string machineId = "&machine_id=" + Uri.EscapeDataString(App.connFromMacIdOrHostdesc);
			string auth = "&auth=true";
			string token = "&token=" + App.token;
			return "wss://" + vproxy + "/proxy/connect?" + userName + action + machineId + connectionId + ping + auth + helpdesk + token;
		}

		/// <summary>
		/// The handler unsubscribes itself before doing anything else, so it runs at most once per
		/// subscription. It then logs whether the best proxy answers a ping, closes the client and
		/// deletes this index's zip file.
		/// </summary>
		private void webSockClient_onDisconnected(object sender, EventArgs e)
		{
			webSockClient.onDisconnected -= webSockClient_onDisconnected;
			if (webSockClient != null)
			{
				RPCFTLog.WriteLogFile(index + " -> WebSock Disconnected on viewer end");
				try
				{
					bool bProxyReachable = MInstance.PingHost(App.bestProxy);
					RPCFTLog.WriteLogFile(index + " -> Ping to Proxy : " + App.bestProxy + " is " + bProxyReachable);
				}
				catch (Exception)
				{
				}
				try
				{
					webSockClient.CloseConnection();
					App.DeleteZipFileIfExists(index);
				}
				catch (Exception ex)
				{
					RPCFTLog.WriteLogFile(index + " -> webSockClient_onDisconnected : Exception :" + ex?.ToString());
				}
			}
		}

		/// <summary>
		/// Runs on its own thread, reading text messages from the WebSocket in a loop that ends
		/// only through an exception or an abort. A stop message sets the stop flags and deletes
		/// the last temp files, and any other text goes to ReceiveWebSocketText with this index.
		/// </summary>
		private void ReceiveDataForSecondConn()
		{
			try
			{
				while (true)
				{
					// Only connection types 2, 4 and 6 read here; any other type keeps looping
					// without reading.
					if (App.connType != 2 && App.connType != 4 && App.connType != 6)
					{
						continue;
					}
					if (webSockClient == null)
					{
						continue;
					}
					if (webSockClient.isConnected)
					{
						RPCFTLog.WriteLogFile(index + "-> Websock : Ready to receive data in Second Connection.");
						string message = webSockClient.RecieveDataAsString(0);
						RPCFTLog.WriteLogFile(index + " -> string data : " + message);
						if (message == JALVERAConstants.JALVERA_HFT_CMD_H2VSTOP.ToString())
						{
							RPCFTLog.WriteLogFile(index + " -> Stop H2V file transfer received.");
							// With dual-engine support the next index is stopped too, since that
							// engine uses index + 1.
							App.stopFTDic[index] = true;
							if (MInstance.VersionCheckForDualEngineSupport())
							{
								App.stopFTDic[index + 1] = true;
							}
							// The stop flags are set 100 ms before the temp files are deleted.
							Thread.Sleep(100);
							MInstance.DeleteLastTempFile(index);
							if (MInstance.VersionCheckForDualEngineSupport())
							{
								MInstance.DeleteLastTempFile(index + 1);
							}
						}
						else
						{
							MInstance.ReceiveWebSocketText(message, index, webSockClient);
						}
					}
					else
					{
						RPCFTLog.WriteLogFile(index + " -> websock not connected.");
						// Waits one second between checks while the client is not connected.
						Thread.Sleep(1000);
					}
				}
			}
			catch (ThreadAbortException)
			{
				RPCFTLog.WriteLogFile(index + " -> Second connection was forcefully closed");
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile(index + " -> Exception in ReceiveDataForSecondConn " + ex.ToString());
				RPCFTLog.WriteLogFile(index + " -> Second Conn Closed.");
			}
		}

		/// <summary>
		/// Stores the owner and index and records that no UDP connection exists yet for this index.
		/// </summary>
		public HostMainClass(FileTransferHostUI MainInstance, int i)
		{
			try
			{
				MInstance = MainInstance;
				index = i;
				App.IsUdpConnectionDic[index] = false;
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ HostMainClass : " + ex.ToString());
			}
		}

		/// <summary>
		/// Connects by App.connType, then for WebSocket types starts the binary receive loop and
		/// the text-message thread. A failed WebSocket connect only resets the mouse cursor.
		/// </summary>
		public void StartConnection(int FreePort, string vproxy)
		{
			try
			{
				RPCFTLog.WriteLogFile("StartConnection -> " + index);
				if (App.connType == 1)
				{
					InitializeMultipleLanConnection(FreePort);
				}
				else if (App.connType == 2)
				{
					InitializeClientSocketForWebSocket(SuiteLaunch: false, vproxy);
				}
				else if (App.connType == 3)
				{
					InitializeMultipleLanConnection(FreePort);
				}
				else if (App.connType == 4)
				{
					InitializeClientSocketForWebSocket(SuiteLaunch: true, vproxy);
				}
				// For type 6 no connect call runs above, so this block acts on IsWSConnSuccess as
				// left by an earlier call.
				if (App.connType == 2 || App.connType == 4 || App.connType == 6)
				{
					if (IsWSConnSuccess)
					{
						if (webSockClient != null)
						{
							if (webSockClient.isConnected)
							{
								if (ReceiveThread != null && ReceiveThread.IsAlive)
								{
									ReceiveThread.Abort();
								}
								ReceiveThread = null;
								Thread.Sleep(10);
								ReceiveThread = new Thread(delegate()
								{
									ReceiveDataFromViewer(FTConnectionType.Tcp);
								});
								ReceiveThread.SetApartmentState(ApartmentState.STA);
								ReceiveThread.Start();
							}
							else
							{
								if (webSockClient != null)
								{
									webSockClient.CloseConnection();
								}
								RPCFTLog.WriteLogFile("WEBSOCK: Socket not connected...in Reconnection");
							}
						}
					}
					else
					{
						// Mouse.OverrideCursor belongs to the WPF UI thread, so the reset is
						// marshalled through the owner's Dispatcher.
						MInstance.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new MethodInvoker(delegate
						{
							System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
						}));
					}
				}
				// The text-message thread is started whenever the WebSocket connected, except for
				// type 5; an earlier one is aborted first.
				if (IsWSConnSuccess && App.connType != 5)
				{
					if (SecondConnThread != null && SecondConnThread.IsAlive)
					{
						SecondConnThread.Abort();
					}
					SecondConnThread = new Thread(ReceiveDataForSecondConn);
					SecondConnThread.SetApartmentState(ApartmentState.STA);
					if (SecondConnThread != null)
					{
						SecondConnThread.Start();
					}
				}
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ StartConnection : " + ex.ToString());
			}
		}

		/// <summary>
		/// Reads one command byte at a time through SocketCommunication and hands each to the
		/// owner, which reads any further payload itself on the same index and transport. The loop
		/// ends when the socket field is null, when the socket reports disconnected (it is then
		/// closed), or on an exception.
		/// </summary>
		private void ReceiveDataFromViewer(FTConnectionType contype)
		{
			bool isUDP = false;
			switch (contype)
			{
			case FTConnectionType.Tcp:
				RPCFTLog.WriteLogFile(index + " -> WEBSOCK : Receive Data : Start");
				break;
			case FTConnectionType.Lan:
				RPCFTLog.WriteLogFile(index + " -> LANSOCK : Receive Data : Start");
				break;
			case FTConnectionType.Udp:
				RPCFTLog.WriteLogFile(index + " -> UDPSOCK : Receive Data : Start");
				isUDP = true;
				break;
			}
			try
			{
				while (IsSocketNotNull(contype))
				{
					if (!IsSocketConnected(contype))
					{
						ClosetheSocket(contype);
						break;
					}
					PrintLogBeforeMessage(contype);
					byte[] msg = new byte[1];
					SocketCommunication.GetInstance.Receive(ref msg, 1, -1, index, isUDP);
					PrintLogAfterMessage(contype, msg);
					// For example, a JSONLIST byte makes the owner send the folder and file
					// listing back over the same connection.
					switch (msg[0])
					{
					case JALVERAConstants.JALVERA_HFT_CMD_ACKFORONECHUNK:
						break;
					case JALVERAConstants.JALVERA_FT_CMD_DUMMYFOR_SESSIONALIVE:
						break;
					case JALVERAConstants.JALVERA_FT_CMD_CREATE_NEW_FOLDER:
						MInstance.CreateNewRemoteFolder(index, isUDP);
						break;
					// Stop variables for this index, and for index + 1 under dual-engine support,
					// are reset before the file path is read.
					case JALVERAConstants.JALVERA_FT_CMD_BACKUP:
						App.ResetV2HStopVariables(index);
						if (MInstance.VersionCheckForDualEngineSupport())
						{
							App.ResetV2HStopVariables(index + 1);
						}
						MInstance.UpdateStopOrClose(strings.String_StopFileTransfer);
						MInstance.ReceiveFilePathFromViewer(index, isUDP);
						break;
					case JALVERAConstants.JALVERA_FT_CMD_FULL_BACKUP:
						MInstance.RestoreItem(isFile: false, index, isUDP);
						break;
					case JALVERAConstants.JALVERA_FT_CMD_RESUMEBACKUP:
						MInstance.UpdateStopOrClose(strings.String_StopFileTransfer);
						MInstance.RestoreItem(isFile: true, index, isUDP);
						break;
					// The H2V stop variables are reset in the same way before the host starts its
					// backup.
					case JALVERAConstants.JALVERA_HFT_CMD_BACKUP:
						App.ResetH2VStopVariables(index);
						if (MInstance.VersionCheckForDualEngineSupport())
						{
							App.ResetH2VStopVariables(index + 1);
						}
						MInstance.UpdateStopOrClose(strings.String_StopFileTransfer);
						MInstance.InitiateBackupFromHost(index, isUDP);
						break;
					case JALVERAConstants.JALVERA_FT_CMD_FULL_BACKUP_COMPLETE:
						MInstance.SendV2HCompleteACK(index, isUDP);
						break;
					case JALVERAConstants.JALVERA_HFT_CMD_H2VBACKUP:
						MInstance.UpdateStopOrClose(strings.String_StopFileTransfer);
						MInstance.StartH2VBackup(index, isUDP);
						break;
					case JALVERAConstants.JALVERA_HFT_CMD_H2VRESUMEBACKUP:
						MInstance.UpdateStopOrClose(strings.String_StopFileTransfer);
						MInstance.InitiateResumeBackupH2V(index, isUDP);
						break;
					case JALVERAConstants.JALVERA_HFT_CMD_FT_END:
						MInstance.SendH2VCompleteACK(index, isUDP);
						break;
					// Byte value 53 is only logged, and only when testing logs are on.
					case 53:
						if (App.TestingLogEnable)
						{
							RPCFTLog.WriteLogFile("end of a loop - added for cross platform");
						}
						break;
					case JALVERAConstants.JALVERA_FT_CMD_ACK_SESSIONALIVE:
						MInstance.SendAliveACK(index, isUDP);
						break;
					case JALVERAConstants.JALVERA_FT_CMD_JSONLIST:
						MInstance.SendFoldersFilesToViewer(index, isUDP);
						break;
					case JALVERAConstants.JALVERA_FT_CMD_LocalSpeed:
						MInstance.CalculateInternetSpeed(index, isUDP);
						break;
					case JALVERAConstants.JALVERA_FT_CMD_FILEACCESSCLOUDUPLOADDETAILS:
						MInstance.SendUPLOADJsonDataToViewer(index, isUDP);
						break;
					case JALVERAConstants.JALVERA_FT_CMD_FILEACCESSSEARCHDETAILS:
						MInstance.SendSearchJsonDataToViewer(index, isUDP);
						break;
					case JALVERAConstants.JALVERA_FT_CMD_FILEACCESSZIPFOLDERDETAILS:
						MInstance.GetZipFolderDetails(index, isUDP);
						break;
					case JALVERAConstants.JALVERA_FT_CMD_FILEACCESSLISTDETAILS:
						MInstance.GetLisitingPathAndSendJsonDataToViewer(index, isUDP);
						break;
					// An unknown byte is logged and skipped, and the loop reads the next one.
					default:
						RPCFTLog.WriteLogFile("Unknown message type in con -> " + contype + " -> " + index + " : " + msg[0]);
						break;
					}
				}
			}
			catch (ThreadAbortException ex)
			{
				RPCFTLog.WriteLogFile(index + " -> ThreadAbortException @ ReceiveDataFromViewer : " + ex.ToString());
			}
			catch (SocketException ex)
			{
				ClosetheSocket(contype);
				RPCFTLog.WriteLogFile(index + " -> socket exception @ ReceiveDataFromViewer : " + ex.ToString());
			}
			catch (Exception ex)
			{
				ClosetheSocket(contype);
				RPCFTLog.WriteLogFile(index + " -> " + contype.ToString() + " EXCEPTION : ReceiveDataFromViewer :" + ex.ToString());
			}
		}

		/// <summary>
		/// Writes the received command byte to the WebSocket string log, only when testing logs are
		/// on.
		/// </summary>
		private void PrintLogAfterMessage(FTConnectionType contype, byte[] msgType)
		{
			if (App.TestingLogEnable)
			{
				switch (contype)
				{
				case FTConnectionType.Tcp:
					RPCFTLog.WriteLogFileWSstring("websock " + index + " msg : " + msgType[0]);
					break;
				case FTConnectionType.Lan:
					RPCFTLog.WriteLogFileWSstring("lansock " + index + " msg : " + msgType[0]);
					break;
				case FTConnectionType.Udp:
					RPCFTLog.WriteLogFileWSstring("udpsock " + index + " msg : " + msgType[0]);
					break;
				}
			}
		}

		private void PrintLogBeforeMessage(FTConnectionType contype)
		{
			if (App.TestingLogEnable)
			{
				switch (contype)
				{
				case FTConnectionType.Tcp:
					RPCFTLog.WriteLogFileWSstring(index + " -> WEBSOCK: Ready to Receive Data");
					break;
				case FTConnectionType.Lan:
					RPCFTLog.WriteLogFileWSstring(index + " -> LANSOCK : Ready to Receive Data");
					break;
				case FTConnectionType.Udp:
					RPCFTLog.WriteLogFileWSstring(index + " -> UDPSOCK : Ready to Receive Data");
					break;
				}
			}
		}

		/// <summary>
		/// Any value outside the three enum members counts as no socket, which ends the receive
		/// loop.
		/// </summary>
		private bool IsSocketNotNull(FTConnectionType contype)
		{
			switch (contype)
			{
			case FTConnectionType.Tcp:
				return webSockClient != null;
			case FTConnectionType.Lan:
				return LanSocket != null;
			case FTConnectionType.Udp:
				return udpsocket != null;
			default:
				return false;
			}
		}

		/// <summary>
		/// Only called after IsSocketNotNull returned true, so the field it reads is set.
		/// </summary>
		private bool IsSocketConnected(FTConnectionType contype)
		{
			switch (contype)
			{
			case FTConnectionType.Tcp:
				return webSockClient.isConnected;
			case FTConnectionType.Lan:
				return LanSocket.Connected;
			case FTConnectionType.Udp:
				return udpsocket.IsConnected;
			default:
				return false;
			}
		}

		/// <summary>
		/// A LAN socket is shut down only while connected but always closed; the fields themselves
		/// are not cleared here.
		/// </summary>
		private void ClosetheSocket(FTConnectionType contype)
		{
			switch (contype)
			{
			case FTConnectionType.Tcp:
				if (webSockClient != null)
				{
					webSockClient.CloseConnection();
				}
				break;
			case FTConnectionType.Lan:
				if (LanSocket != null)
				{
					if (LanSocket.Connected)
					{
						LanSocket.Shutdown(SocketShutdown.Both);
					}
					LanSocket.Close();
				}
				break;
			case FTConnectionType.Udp:
				StopUdpConnection();
				break;
			}
		}

		/// <summary>
		/// Only records that disposal ran; further calls change nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				disposedValue = true;
			}
		}

		/// <summary>
		/// The explicit interface form also suppresses finalization; the public Dispose below does
		/// not.
		/// </summary>
		void IDisposable.Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			Dispose(disposing: true);
		}
	}
}
