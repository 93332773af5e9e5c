/*
 * Wraps a native peer-to-peer library through P/Invoke to give one file-transfer connection a
 * direct data channel. GetUDPPairInfo initialises the library with a STUN URL and two callbacks
 * and returns the local pair info. After the caller fills remotepairinfo, ConnectToViewerUDP runs
 * ConnectP2P on a new thread, which blocks in p2p_connect. The library then calls loopCallBackFunc
 * with the session handle; it runs a four-byte ping/pong check, sets IsConnected and waits on a
 * named event until a closing state change or CloseConnection signals it. SendData and
 * RecieveDataAsBinary move raw bytes over that session and close it on any failure.
 */
using System;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using FileBrowser.cs;

namespace BranoVo
{
	public class RPCUDPSocket : IDisposable
	{
		/// <summary>
		/// Raised by the native side with the session handle once a peer link is up. The delegate
		/// is stored in a field so it stays reachable while native code holds its pointer.
		/// </summary>
		public delegate void loopFunc(long p2phandle, long handle, long context);
		public loopFunc loopFuncDelegate;

		public delegate void onStateChangeFunc(long p2phandle, long state, long context);
		public onStateChangeFunc onStateChangeFuncDelegate;
		public const string P2PDLLName = "p2pft-win.dll";


		/// <summary>
		/// Handle from p2p_init, used for pair info and connect. p2pSessionHandle is the
		/// per-session handle from the loop callback, used for reads, writes and close.
		/// </summary>
		private long p2pHandle = 0;
		private bool bishost = false;
		private long p2pSessionHandle = 0;
		private bool _p2ponstatechangesuccess = false;
		private bool _p2ploopcallbacksuccess = false;
		private int con = 0;

		public bool IsConnectionFailed = false;

		/// <summary>
		/// Return shape of p2p_read_msg: n is the count of bytes read, and 0 or less is treated as
		/// failure.
		/// </summary>
		private struct msg_return
		{
			public long n;
			public unsafe char* done;
		}

		private struct p2p_pair_info_return
		{
			public unsafe char* r0;
			public long r1;
		}

		/// <summary>
		/// Pointer-plus-length string passed by value to the native exports. The bytes are not
		/// null-terminated and must stay pinned for the duration of the call.
		/// </summary>
		private struct GoString
		{
			public unsafe char* p;
			public long n;
		}

		/// <summary>
		/// Pointer, length and capacity view of a buffer; len and cap are set to the number of
		/// bytes the native side may read or fill.
		/// </summary>
		public struct GoSlice
		{
			public unsafe void* data;
			public long len;
			public long cap;
		}

		[DllImport(P2PDLLName, EntryPoint = "p2p_init", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		public static extern long p2p_init(bool host, loopFunc fn, onStateChangeFunc stateFn, GoSlice stunUrls, long context);

		[DllImport(P2PDLLName, EntryPoint = "p2p_pair_info", CallingConvention = CallingConvention.Cdecl)]
		private static extern p2p_pair_info_return p2p_pair_info(long signalHandle);

		[DllImport(P2PDLLName, EntryPoint = "p2p_connect", CallingConvention = CallingConvention.Cdecl)]
		private static extern long p2p_connect(long signalHandle, GoString value, int timeout);

		[DllImport(P2PDLLName, EntryPoint = "p2p_write_msg", CallingConvention = CallingConvention.Cdecl)]
		private static extern long p2p_write_msg(long signalHandle, GoSlice data);

		[DllImport(P2PDLLName, EntryPoint = "p2p_read_msg", CallingConvention = CallingConvention.Cdecl)]
		private static extern msg_return p2p_read_msg(long signalHandle, GoSlice data);

		[DllImport(P2PDLLName, EntryPoint = "p2p_close", CallingConvention = CallingConvention.Cdecl)]
		private static extern long p2p_close(long signalHandle);

		string stun_url = "stun:stun.fileaccess.example:443";
		public bool IsConnected { get { return _p2ploopcallbacksuccess; } }
		public string localpairinfo = string.Empty;
		public string remotepairinfo = string.Empty;

		/// <summary>
		/// Random id used both as the context value given to p2p_init and as the suffix of this
		/// instance's named event.
		/// </summary>
		long thishandle = 0;

		public RPCUDPSocket(int ncon)
		{
			con = ncon;
			thishandle = GetCurrentHandle();
			RPCFTLog.WriteLogFileWSstring(con.ToString() + ", thishandle : " + thishandle.ToString());
		}

		string GetUnquieId()
		{
			return thishandle.ToString();
		}

		public unsafe string GetUDPPairInfo(bool isudphost)
		{
			bishost = isudphost;
			RPCFTLog.WriteLogFileWSstring(con.ToString() + ", bishost : " + bishost.ToString());
			string pairInfoStr = string.Empty;
			GCHandle bytesHandle = new GCHandle();
			try
			{
				// The STUN URL goes as a one-element slice of strings: its bytes are pinned and
				// go_stun points at them.
				byte[] stun = Encoding.ASCII.GetBytes(stun_url);

				bytesHandle = GCHandle.Alloc(stun, GCHandleType.Pinned);	// We need the pointer of data, So we pin it
				GoString go_stun = new GoString();
				go_stun.p = (char*)bytesHandle.AddrOfPinnedObject();	// Data pointer of stunstrings char array
				go_stun.n = stun.Length;								// length of array

				// Actual parameter
				GoSlice go_stunurls = new GoSlice();
				// Points at a stack local, so the slice is valid only for the p2p_init call below.
				go_stunurls.data = &go_stun;
				go_stunurls.len = 1;
				go_stunurls.cap = 1;

				// Signalling server callback or loop, state change
				loopFuncDelegate = new loopFunc(loopCallBackFunc);		// Loop callback function
				onStateChangeFuncDelegate = new onStateChangeFunc(on_state_changeCallBackFunc);	// Statechange callback function

				p2pHandle = p2p_init(bishost, loopFuncDelegate, onStateChangeFuncDelegate, go_stunurls, thishandle);
				RPCFTLog.WriteLogFileWSstring(con.ToString() + ", p2pHandle : " + p2pHandle.ToString());

				// r0 is read as an ANSI C string. On any exception the method returns an empty
				// string, and localpairinfo is set to empty.
				IntPtr ptr = (IntPtr)p2p_pair_info(p2pHandle).r0;

				pairInfoStr = Marshal.PtrToStringAnsi(ptr);
			}
			catch(Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ GetUDPPairInfo : " + ex.ToString());
			}
			finally
			{
				if (bytesHandle.IsAllocated)
					bytesHandle.Free();	// free memory
			}
			this.localpairinfo = pairInfoStr;
			return pairInfoStr;
		}

		public void ConnectToViewerUDP()
		{
			try
			{
				// p2p_connect blocks, so it runs on its own STA thread and this method returns at
				// once.
				Thread t = new Thread(() => ConnectP2P());
				t.SetApartmentState(ApartmentState.STA);
				t.Start();
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ ConnectToHostUDP : " + ex.ToString());
			}
		}

		public unsafe void ConnectP2P()
		{
			GCHandle bytesHandle = new GCHandle();
			try
			{
				byte[] pairInfo = Encoding.ASCII.GetBytes(remotepairinfo);				
				
				bytesHandle = GCHandle.Alloc(pairInfo, GCHandleType.Pinned);
				GoString go_pairInfo = new GoString();
				go_pairInfo.p = (char*)bytesHandle.AddrOfPinnedObject();
				go_pairInfo.n = pairInfo.Length;
				RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P Connect Start : " + remotepairinfo);
				// Passes 60 as the timeout. Once the call returns, the flags below mark the link
				// as not connected and failed, whatever pairHandle holds.
				long pairHandle = p2p_connect(p2pHandle, go_pairInfo, 60);
				RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P Connect End : " + pairHandle.ToString());
				_p2ploopcallbacksuccess = false;
				IsConnectionFailed = true;
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile(con.ToString() + ", E @ ConnectP2P : " + ex.ToString());
			}
			finally
			{
				if (bytesHandle.IsAllocated)
					bytesHandle.Free();
			}
		}

		/// <summary>
		/// Called by the native library with the session handle. The host writes "ping" and then
		/// reads 4 bytes; the other side reads 4 bytes and then writes "pong". Any send or receive
		/// failure returns early with IsConnected still false, and the helpers have already closed
		/// the session.
		/// </summary>
		void loopCallBackFunc(long p2phandle, long handle, long context)
		{
			try
			{
				RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P loopCallBackFunc Start -> p2phandle : " + p2phandle.ToString() + ", handle : " + handle.ToString() + ", context : " + context.ToString());
				p2pSessionHandle = handle;
				if (bishost)
				{
					try
					{
						string SendStr = "ping";
						byte[] bytes = Encoding.UTF8.GetBytes(SendStr);
						SendP2PData(bytes, 4);
						RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P S msg : " + SendStr);
						Array.Clear(bytes, 0, bytes.Length);
					}
					catch (Exception ex)
					{
						RPCFTLog.WriteLogFile(con.ToString() + ", E @ P2P S msg : " + ex.ToString());
						return;
					}

					try
					{
						byte[] bytes = new byte[4];
						RecieveP2PData(ref bytes, 4);
						string RecivedStr = Encoding.UTF8.GetString(bytes, 0, 4);
						RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P R msg : " + RecivedStr);
						Array.Clear(bytes, 0, bytes.Length);
					}
					catch (Exception ex)
					{
						RPCFTLog.WriteLogFile(con.ToString() + ", E @ P2P R msg : " + ex.ToString());
						return;
					}
				}
				else
				{
					try
					{
						byte[] bytes = new byte[4];
						RecieveP2PData(ref bytes, 4);
						string RecivedStr = Encoding.UTF8.GetString(bytes, 0, 4);
						RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P R msg : " + RecivedStr);
						Array.Clear(bytes, 0, bytes.Length);
					}
					catch (Exception ex)
					{
						RPCFTLog.WriteLogFile(con.ToString() + ", E @ P2P R msg : " + ex.ToString());
						return;
					}

					try
					{
						string SendStr = "pong";
						byte[] bytes = Encoding.UTF8.GetBytes(SendStr);
						SendP2PData(bytes, 4);
						RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P S msg : " + SendStr);
						Array.Clear(bytes, 0, bytes.Length);
					}
					catch (Exception ex)
					{
						RPCFTLog.WriteLogFile(con.ToString() + ", E @ P2P S msg : " + ex.ToString());
						return;
					}
				}

				// After a good exchange this thread blocks on a manual-reset named event. Named
				// events are system-wide, so the handles opened here, in
				// on_state_changeCallBackFunc and in CloseConnection share one event. Setting it
				// releases this wait and marks the UDP link for this connection as down.
				_p2ploopcallbacksuccess = true;
				RPCFTLog.WriteLogFileWSstring(con.ToString() + ", _p2ploopcallbacksuccess : " + _p2ploopcallbacksuccess.ToString());
				RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P loopCallBackFunc End 1");
				EventWaitHandle mre = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.EVENT_UDP_FT_VIEWER + GetUnquieId());
				mre.WaitOne();
				RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P loopCallBackFunc End 2");
				App.IsUdpConnectionDic[con] = false;
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile(con.ToString() + ", E @ loopCallBackFunc : " + ex.ToString());
			}
		}

		public void on_state_changeCallBackFunc(long p2phandle, long state, long context)
		{
			try
			{
				RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P state change -> p2phandle : " + p2phandle.ToString() + ", state : " + state.ToString() + ", context : " + context.ToString());
				// State 3 only sets a flag. States 5 and 6 clear IsConnected and release the
				// waiting loop callback.
				if (state == 3)
				{
					_p2ponstatechangesuccess = true;
				}
				if (state == 6 || state == 5)
				{
					_p2ploopcallbacksuccess = false;
					EventWaitHandle mre = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.EVENT_UDP_FT_VIEWER + GetUnquieId());
					mre.Set();
					RPCFTLog.WriteLogFileWSstring(con.ToString() + ", on_state_changeCallBackFunc Event Triggered p2pSessionHandle : " + p2pSessionHandle.ToString());
				}
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ on_state_changeCallBackFunc : " + ex.ToString());
			}
		}

		/// <summary>
		/// Writes once with a slice covering the first datalen bytes. A return of 0 or less closes
		/// the session and throws, so callers see failures as exceptions.
		/// </summary>
		private unsafe void SendP2PData(byte[] dataarray, int datalen)
		{
			GCHandle bytesHandle = GCHandle.Alloc(dataarray, GCHandleType.Pinned);
			long retSend;
			try
			{
				GoSlice go_databytes = new GoSlice();
				go_databytes.data = (void*)bytesHandle.AddrOfPinnedObject();
				go_databytes.len = datalen;
				go_databytes.cap = datalen;
				retSend = p2p_write_msg(p2pSessionHandle, go_databytes);
			}
			finally
			{
				bytesHandle.Free();
			}
			if (retSend <= 0)
			{
				RPCFTLog.WriteLogFile(con.ToString() + ", handle : " + p2pSessionHandle.ToString() + ", Write : " + retSend.ToString());
				CloseConnection();
				throw new Exception("P2P Send Failed");
			}
		}

		public void SendData(byte[] dataarray, int SizeToSend)
		{
			SendP2PData(dataarray, SizeToSend);
		}

		/// <summary>
		/// Reads until datalen bytes have arrived, and resultarray must hold at least that many.
		/// Each read fills the start of a pinned scratch buffer, asking only for the bytes still
		/// missing, and the result is copied to resultarray at the running offset. Example: with
		/// datalen 10 and a first read of 6, bytes go to indexes 0-5, and the next slice asks for
		/// 4, which land at 6-9.
		/// </summary>
		private unsafe void RecieveP2PData(ref byte[] resultarray, int datalen, int nTimeout = 0)
		{
			byte[] resultbyte = new byte[datalen];
			GCHandle bytesHandle = GCHandle.Alloc(resultbyte, GCHandleType.Pinned);
			int nTotalSize = datalen;
			int baseIndex = 0;
			try
			{
				do
				{
					GoSlice data = new GoSlice();
					data.data = (void*)bytesHandle.AddrOfPinnedObject();
					data.len = nTotalSize;
					data.cap = nTotalSize;

					msg_return retRead = new msg_return();
					// With nTimeout 0 the blocking read runs on a task and is given up after 60
					// seconds, closing the session and throwing. Any other nTimeout value calls
					// the read directly with no time limit.
					if (nTimeout == 0)
					{
						var task = System.Threading.Tasks.Task.Run(() => p2p_read_msg(p2pSessionHandle, data));
						if (task.Wait(TimeSpan.FromSeconds(60)))
						{
							retRead = task.Result;
						}
						else
						{
							RPCFTLog.WriteLogFile(con.ToString() + ", handle : " + p2pSessionHandle.ToString() + ", 20 sec Timeout");
							CloseConnection();
							throw new Exception("P2P Recieve Failed - TimeOut");
						}
						task.Dispose();
					}
					else
					{
						retRead = p2p_read_msg(p2pSessionHandle, data);
					}

				
					int nRead = (int)retRead.n;
					// A read of 0 or less closes the session and throws.
					if (nRead <= 0)
					{
						RPCFTLog.WriteLogFile(con.ToString() + ", handle : " + p2pSessionHandle.ToString() + ", Read : " + nRead.ToString());
						CloseConnection();
						throw new Exception("P2P Recieve Failed");
					}
					nTotalSize -= nRead;
					Array.Copy(resultbyte, 0, resultarray, baseIndex, nRead);
					baseIndex += nRead;
					Array.Clear(resultbyte, 0, resultbyte.Length);
				}
				while (nTotalSize > 0);
			}
			finally
			{
				bytesHandle.Free();
			}
		}

		public void RecieveDataAsBinary(ref byte[] resultarray, int SizeToRecieve, int nTimeout = 0)
		{
			RecieveP2PData(ref resultarray, SizeToRecieve, nTimeout);
		}

		/// <summary>
		/// Closes the session handle and sets the named event so a thread waiting in
		/// loopCallBackFunc can finish.
		/// </summary>
		public void CloseConnection()
		{
			long nCloseValue = p2p_close(p2pSessionHandle);
			RPCFTLog.WriteLogFileWSstring(con.ToString() + ", p2pCloseHandle : " + nCloseValue.ToString());
			EventWaitHandle mre = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.EVENT_UDP_FT_VIEWER + GetUnquieId());
			mre.Set();
			RPCFTLog.WriteLogFileWSstring(con.ToString() + ", CloseConnection Event Triggered p2pSessionHandle : " + p2pSessionHandle.ToString());
		}

		private static readonly Random handleRandom = new Random();

		/// <summary>
		/// Returns a value from 100000000 to 999999998, since Next excludes its upper bound. The
		/// lock is needed because Random is not thread-safe and this instance is shared; on an
		/// exception the method falls back to 1.
		/// </summary>
		private long GetCurrentHandle()
		{
			try
			{
				lock (handleRandom)
				{
					return handleRandom.Next(100000000, 999999999);
				}
			}
			catch (Exception)
			{
			}
			return 1;
		}

		#region IDisposable Support
		private bool disposedValue = false; // To detect redundant calls

		/// <summary>
		/// Only records that disposal happened; no native handle is closed here.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				disposedValue = true;
			}
		}

		/// <summary>
		/// The explicit interface call also suppresses finalization; the public Dispose does not.
		/// </summary>
		void IDisposable.Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		#endregion
	}
}
