/*
 * Sends the host's upload list to the viewer over SocketCommunication as one binary record per
 * path, then an end marker and the total byte size. DoUpload drives the flow. It loads the
 * CArchiveList into the shared enumerator and sums file counts and sizes with a separate
 * enumerator, so the main one still starts at the beginning. It then pulls batches of up to 1000
 * paths and hands each batch to send_upload_list_info_to_Viewer. Each stage checks App.GetstopFT
 * for the connection, so a stop from the viewer ends enumeration early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using FileBrowser.cs;
using System.Threading;
using System.Globalization;
using System.Collections.Concurrent;
using Newtonsoft.Json;

namespace BranoVo
{
	class CFileTransfer
	{
		/// <summary>
		/// Archive list used by the size pass and the send pass; DoUpload and GetTotalUploadSize
		/// each replace it with the caller's list.
		/// </summary>
		private CArchiveList m_InputList;
		private CFileListEnumerator m_file_lst_enum;
		/// <summary>
		/// Running totals of files and bytes, created once in the constructor and added to by every
		/// size pass of this instance.
		/// </summary>
		private CProgressInfo m_progress_info;
		FileTransferHostUI MInstance;
		public long TotalSize;

		public CFileTransfer(FileTransferHostUI MainInstance)
		{
			m_InputList = new CArchiveList();
			m_file_lst_enum = new CFileListEnumerator();
			m_progress_info = new CProgressInfo();
			MInstance = MainInstance;
		}
		public int send_upload_list_info_to_Viewer(List<string> m_ftList, int con, bool transfer)
		{
			int result = 1;
			int path_len = 0;
			foreach (string fileSource in m_ftList)
			{
				// Paths of 248 or more characters are skipped and only flagged as a partial
				// failure for this connection, so the rest of the batch still goes out.
				if (fileSource.Length >= 248)
				{
					App.H2VPartialTransferFailureDic[con] = true;
					continue;
				}
				// A stop request ends the batch with result 0, which makes DoUpload leave its send
				// loop.
				if (App.GetstopFT(con))
				{
					result = 0;
					break;
				}

				if (!Directory.Exists(fileSource))//File
				{
					string FileinfoError = string.Empty;
					Transfer.ExtendedFileInfo fileinfo;
					// A file whose details cannot be read is logged, flagged as a partial failure
					// and skipped without sending any bytes for it.
					if (!Transfer.LongFilePathHandler.GetLongFilePathItemDetails(fileSource, out fileinfo, out FileinfoError))
					{
						RPCFTLog.WriteLogFile("E @ send_upload_list_info_to_Viewer " + FileinfoError);
						App.H2VPartialTransferFailureDic[con] = true;
						continue;
					}
					// A record is a 4-byte path length, the UTF-8 path, an 8-byte size, a 4-byte
					// date length and then the date text. The length fields count bytes, not
					// characters, so paths with non-ASCII characters stay aligned.
					byte[] byt = System.Text.Encoding.UTF8.GetBytes(fileSource);
					path_len = byt.Length;
					//send length of the path
					SocketCommunication.GetInstance.Send(BitConverter.GetBytes(path_len), 4, con, transfer);
					//send actual path;
					SocketCommunication.GetInstance.Send(byt, path_len, con, transfer);

					//send filesize and last modified date
					Int64 filesize = fileinfo.Size;
					// Invariant culture keeps the month/day order and separators independent of
					// the host's regional settings.
					string to_send_date = fileinfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
					byte[] size = BitConverter.GetBytes(filesize);

					byte[] dateinbytes = System.Text.Encoding.UTF8.GetBytes(to_send_date);
					int dateinbytesi = dateinbytes.Length;
					byte[] dateinbyteslen = BitConverter.GetBytes(dateinbytesi);

					SocketCommunication.GetInstance.Send(size, 8, con, transfer);
					SocketCommunication.GetInstance.Send(dateinbyteslen, 4, con, transfer);
					SocketCommunication.GetInstance.Send(dateinbytes, dateinbytesi, con, transfer);
				}
				else // its a folder
				{
					string encode = fileSource;
					// A backslash is appended when missing, so C:\Data is sent as C:\Data\.
					if (!fileSource.EndsWith("\\"))
					{
						encode += "\\";
					}
					byte[] byt = System.Text.Encoding.UTF8.GetBytes(encode);
					path_len = byt.Length;
					//send length of the path
					SocketCommunication.GetInstance.Send(BitConverter.GetBytes(path_len), 4, con, transfer);
					//send actual path;
					SocketCommunication.GetInstance.Send(byt, path_len, con, transfer);

					//send filesize and last modified date
					Int64 filesize = 0;
					string to_send_date = "0";
					byte[] size = BitConverter.GetBytes(filesize);

					byte[] dateinbytes = System.Text.Encoding.UTF8.GetBytes(to_send_date);
					int dateinbytesi = dateinbytes.Length;
					byte[] dateinbyteslen = BitConverter.GetBytes(dateinbytesi);

					SocketCommunication.GetInstance.Send(size, 8, con, transfer);
					SocketCommunication.GetInstance.Send(dateinbyteslen, 4, con, transfer);
					SocketCommunication.GetInstance.Send(dateinbytes, dateinbytesi, con, transfer);
				}
			}
			return result;
		}

		public int DoUpload(CArchiveList m_SendInputList, int con, bool transfer)
		{
			App.abortFTDic[con] = false;
			m_InputList = m_SendInputList;
			int result = 1;
			// Loads the list into the enumerator that produces the batches sent below.
			m_file_lst_enum.Init_input_list(ref m_InputList);
			// Calc the total size.
			calculate_total_progress_info(con);
			List<string> File_list = new List<string>();
			long total = 0;
			// GetNextSet fills File_list with up to 1000 paths; a result of 0 or less ends the
			// loop.
			if (!App.GetstopFT(con))
				result = m_file_lst_enum.GetNextSet(ref File_list, 1000);
			
			// Archive set info
			while (result > 0)
			{
				if (send_upload_list_info_to_Viewer(File_list, con, transfer) != 1)
					break;
				total += File_list.Count();
				File_list.Clear();

				result = m_file_lst_enum.GetNextSet(ref File_list, 1000);
			}

			// done with enumeration, send -5 if stopped
			int MSG_HB_DONE_WITH_ENUMERATION = 0;
			if (App.GetstopFT(con))
				MSG_HB_DONE_WITH_ENUMERATION = -5;

			byte[] b = BitConverter.GetBytes(MSG_HB_DONE_WITH_ENUMERATION);
			SocketCommunication.GetInstance.Send(b, 4, con, transfer);

			// Once done with enumeration send total backupset size also
			if (!App.GetstopFT(con))
			{
				byte[] sendBytes = BitConverter.GetBytes(TotalSize);
				SocketCommunication.GetInstance.Send(sendBytes, 8, con, transfer);
				RPCFTLog.WriteLogFile("TotalSize : " + TotalSize.ToString());
			}
			RPCFTLog.WriteLogFile("Total files to Transfer : [" + total.ToString() + "]");

			if (!App.GetstopFT(con))
			{
				MInstance.UpdateUI(Properties.strings.String_Transferringfiles);
			}
			else
			{
				MInstance.UpdateUI(Properties.strings.String_Filetransferstopped);
			}
			return result;

		}

		public void calculate_total_progress_info(int con)
		{
			// A separate enumerator over the same list leaves m_file_lst_enum untouched for the
			// send pass.
			CFileListEnumerator local_file_lst_enum = new CFileListEnumerator(ref m_InputList);
			long size = 0;
			long total_path = 0;
			int ret = local_file_lst_enum.GetNextSetInfo(ref total_path, ref size, 1000);
			while (ret > 0)
			{
				m_progress_info.inc_total_files(total_path);
				m_progress_info.add_to_total_size(size);
				ret = local_file_lst_enum.GetNextSetInfo(ref total_path, ref size, 1000);
				Thread.Sleep(10);// To avoid enumeration hogging cpu.

				// Checked after each batch, so a stop leaves TotalSize at the partial sum reached
				// so far.
				if (App.GetstopFT(con))// If cancel pressed in viewer
				{
					break;
				}
			}
			TotalSize = m_progress_info.get_total_size();
			Int64 total = m_progress_info.get_total_files();
			RPCFTLog.WriteLogFile("Total item(s) count = " + total);
			RPCFTLog.WriteLogFile("Total Backup set size = " + TotalSize);
		}

		/// <summary>
		/// Runs the same size pass as calculate_total_progress_info, but without stop checks and
		/// without setting TotalSize. It also reloads the main enumerator and returns the
		/// accumulated byte total.
		/// </summary>
		public Int64 GetTotalUploadSize(CArchiveList m_SendInputList)
		{
			m_InputList = m_SendInputList;
			m_file_lst_enum.Init_input_list(ref m_InputList);
			CFileListEnumerator local_file_lst_enum = new CFileListEnumerator(ref m_InputList);
			long size = 0;
			long total_path = 0;
			int ret = local_file_lst_enum.GetNextSetInfo(ref total_path, ref size, 1000);
			while (ret > 0)
			{
				m_progress_info.inc_total_files(total_path);
				m_progress_info.add_to_total_size(size);
				ret = local_file_lst_enum.GetNextSetInfo(ref total_path, ref size, 1000);
				Thread.Sleep(10);// To avoid enumeration hogging cpu.
			}
			return m_progress_info.get_total_size();
		}
	}

}
