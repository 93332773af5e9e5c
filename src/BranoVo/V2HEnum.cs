/*
 * Handles the viewer-to-host side of enumeration. The viewer sends batches of candidate paths as
 * JSON, and the host replies with the size and last-write time of those that already exist on
 * disk. Once the viewer reports that enumeration has finished, the host reads an 8-byte total
 * transfer size. V2HEnum runs the receive loop and builds each reply, while Existence filters a
 * batch down to items found on disk, dropping entries under a folder that does not exist. Each
 * loop checks App.GetstopFT for the connection, so a stop ends the exchange early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using FileBrowser.cs;
using System.Globalization;
using Newtonsoft.Json;
using System.Collections.Concurrent;

namespace BranoVo
{
	class V2HEnum
	{
		int con = 0;
		bool transfer;
		public Int64 TotalV2HFileSize = 0;
		FileTransferHostUI MInstance;

		public V2HEnum(int connection, bool UDPtransfer, FileTransferHostUI mInstance)
		{
			MInstance = mInstance;
			con = connection;
			transfer = UDPtransfer;
		}

		public bool ReceiveEnumeratedItemJsonListFromViewer()
		{
			RPCFTLog.WriteLogFile(con.ToString() + " -> Receiving Enumerated Item Json List From Viewer");
			bool result = true;
			string receivedString = string.Empty;
			string status = string.Empty;
			try
			{
				// Each pass reads one JSON chunk, and the loop continues while the batch status is
				// "inprogress". A failed read ends the exchange with false.
				do
				{
					
					if (CommonEnum.GetInstance.ReadJsonDataChuckWise(ref receivedString, con, transfer))
					{
						V2HEnumItemsInfoWithStatus fileInfo = null;
						try
						{
							// A parse failure returns false. A null result leaves status at its
							// previous value, which is empty before the first batch, so the loop
							// then ends.
							fileInfo = JsonConvert.DeserializeObject<V2HEnumItemsInfoWithStatus>(receivedString);
						}
						catch (Exception ex)
						{
							RPCFTLog.WriteLogFile(con.ToString() + " -> E @ ReceiveEnumeratedItemJsonListFromViewer : " + ex.ToString());
							return false;
						} 
						if (fileInfo != null)
						{
							List<V2HEnumItemsInfo> v2h_items_details_for_existence_check = fileInfo.v2h_items_details_for_existence_check;
							status = fileInfo.status;
							if (v2h_items_details_for_existence_check != null)
							{
								if (App.TestingLogEnable)
								{
									RPCFTLog.WriteLogFile(con.ToString() + " -> Received Enumerated Data Count : " + v2h_items_details_for_existence_check.Count().ToString() + "  //  Status : " + status);
								}
								// Only a non-empty batch gets a reply. Its paths are converted
								// with WindowsPath before the disk checks.
								if (v2h_items_details_for_existence_check.Count() > 0)
								{
									v2h_items_details_for_existence_check = v2h_items_details_for_existence_check.Select(x => new V2HEnumItemsInfo()
									{
										filepath = MInstance.WindowsPath(x.filepath),
										type = x.type
									}).ToList();
									if (!GetV2HTransferList(v2h_items_details_for_existence_check))
									{
										return false;
									}
								}
							}
						}
					}
					else
					{
						result = false;
						return result;
					}
				}
				while (status == "inprogress" && !App.GetstopFT(con));

				// The 8-byte total size follows the last batch and is read only when not stopped.
				if (!App.GetstopFT(con))
				{
					byte[] size = new byte[8];
					SocketCommunication.GetInstance.Receive(ref size, 8, 0, con, transfer);
					TotalV2HFileSize = BitConverter.ToInt64(size, 0);
					RPCFTLog.WriteLogFile(con.ToString() + " -> Total V2H Transfer File Size : " + TotalV2HFileSize.ToString());
				}
				
			}
			catch (Exception Ex)
			{
				RPCFTLog.WriteLogFile(con.ToString() + " -> E @ ReceiveEnumeratedItemJsonListFromViewer : " + Ex.ToString());
				result = false;
			}
			
			return result;
		}

		private bool GetV2HTransferList(List<V2HEnumItemsInfo> v2htransferfiles)
		{
			Existence existence = new Existence(con);
			List<V2HEnumItemsInfo> ExistingFiles = new List<V2HEnumItemsInfo>();
			List<TransferFileDetails> FolderAndExistingFilesList = new List<TransferFileDetails>();
			if (!App.GetstopFT(con))
			{
				existence.ExistingFiles(v2htransferfiles, ref ExistingFiles);
				foreach (V2HEnumItemsInfo path in ExistingFiles)
				{
					if (App.GetstopFT(con))
					{
						break;
					}
					string singlepath = path.filepath;
					string Lpath = singlepath;
					// Control characters and characters that Windows rejects in file names are
					// stripped only for the disk lookup; data.filepath still carries the path as
					// received. Example: a?b.txt is looked up as ab.txt.
					if (Lpath.Contains("\a") || Lpath.Contains("\b") || Lpath.Contains("\f")
						|| Lpath.Contains("\n") || Lpath.Contains("\r") || Lpath.Contains("\t")
						|| Lpath.Contains("\v") || Lpath.Contains("\0")
						|| Lpath.Contains("/") || Lpath.Contains("*")
						|| Lpath.Contains("?") || Lpath.Contains("\"")
						|| Lpath.Contains("<") || Lpath.Contains(">")
						|| Lpath.Contains("|"))
					{
						Lpath = Lpath.Replace("\a", "").Replace("\b", "").Replace("\f", "").Replace("\n", "")
							.Replace("\r", "").Replace("\t", "").Replace("\v", "").Replace("\0", "")
							.Replace("*", "").Replace("?", "").Replace("\"", "").Replace("<", "")
							.Replace(">", "").Replace("|", "").Replace("/", "");
					}

					TransferFileDetails data = new TransferFileDetails();
					data.filepath = singlepath;
					data.type = path.type;
					// Folders carry size 0 and date "0", the same values the upload records use
					// for folders.
					if (path.type == JALVERAConstants.FOLDER)
					{
						data.size = 0;
						data.lmd = "0";
					}
					else
					{
						string FileinfoError = string.Empty;
						Transfer.ExtendedFileInfo fileInfo;
						// A file whose details cannot be read is logged and left out of the reply.
						if (!Transfer.LongFilePathHandler.GetLongFilePathItemDetails(Lpath, out fileInfo, out FileinfoError))
						{
							RPCFTLog.WriteLogFile("E @ GetV2HTransferList " + FileinfoError);
							continue;
						}
						data.size = fileInfo.Size;
						data.lmd = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
					}
					FolderAndExistingFilesList.Add(data);
				}
			}
			// The reply is sent even after a stop, in which case the list may be empty.
			return V2HSendExistingFilesList(FolderAndExistingFilesList);
		}

		bool V2HSendExistingFilesList(List<TransferFileDetails> FolderAndExistingpath)
		{
			if (App.TestingLogEnable)
			{
				RPCFTLog.WriteLogFile(con.ToString() + " -> Send Existing File Data to Viewer");
			}
			string receivedString = JsonConvert.SerializeObject(FolderAndExistingpath);
			return CommonEnum.GetInstance.SendJsonDataChunkWise(receivedString, con, transfer);
		}
	}

	/// <summary>
	/// Filters a batch in place: each checked item is removed from fileFolderList, and items found
	/// on disk are added to existsList.
	/// </summary>
	public class Existence
	{
		public List<V2HEnumItemsInfo> fileFolderList;
		public List<V2HEnumItemsInfo> existsList;
		int con;

		public Existence(int connection)
		{
			fileFolderList = new List<V2HEnumItemsInfo>();
			existsList = new List<V2HEnumItemsInfo>();
			con = connection;
		}

		/// <summary>
		/// Each CheckExistence call removes the item at i, and nested calls may remove more; i--
		/// keeps the index on the item that slides into that place. On a stop the method returns
		/// before ExistingFiles is assigned, so the caller keeps its own list.
		/// </summary>
		public void ExistingFiles(List<V2HEnumItemsInfo> h2vtransferfiles, ref List<V2HEnumItemsInfo> ExistingFiles)
		{
			fileFolderList = h2vtransferfiles;

			for (int i = 0; i < fileFolderList.Count(); i++)
			{
				if (!App.GetstopFT(con))
				{
					CheckExistence(fileFolderList[i]);
					i--;
				}
				else
				{
					return;
				}
			}
			ExistingFiles = existsList;
		}

		public void CheckExistence(V2HEnumItemsInfo item)
		{
			string path = item.filepath;
			bool IsdirectorReturnType = false;

			if (item.type == JALVERAConstants.FOLDER)
			{
				IsdirectorReturnType = true;
			}

			string error;
			bool IsExists = false;
			
			// A missing folder drops every entry below it without checking them. An existing
			// folder is kept, and its entries are checked next.
			if (IsdirectorReturnType)
			{
				IsExists = (Transfer.LongFilePathHandler.PathFileStatus(path, out error) == Transfer.PathStatus.DoesNotExist) ? false : true;
				if (!IsExists)
				{
					fileFolderList.Remove(item);
					AddFilesInFolder(path);
				}
				else
				{
					existsList.Add(item);
					fileFolderList.Remove(item);
					CheckFilesInFolder(path);
				}
				
			}
			else
			{
				string Lpath = path;
				if (Lpath.Contains("\a") || Lpath.Contains("\b") || Lpath.Contains("\f")
					|| Lpath.Contains("\n") || Lpath.Contains("\r") || Lpath.Contains("\t")
					|| Lpath.Contains("\v") || Lpath.Contains("\0")
					|| Lpath.Contains("/") || Lpath.Contains("*")
					|| Lpath.Contains("?") || Lpath.Contains("\"")
					|| Lpath.Contains("<") || Lpath.Contains(">")
					|| Lpath.Contains("|"))
				{
					Lpath = Lpath.Replace("\a", "").Replace("\b", "").Replace("\f", "").Replace("\n", "")
						.Replace("\r", "").Replace("\t", "").Replace("\v", "").Replace("\0", "")
						.Replace("*", "").Replace("?", "").Replace("\"", "").Replace("<", "")
						.Replace(">", "").Replace("|", "").Replace("/", "");
				}
				// Any status other than DoesNotExist counts as present.
				IsExists = (Transfer.LongFilePathHandler.PathFileStatus(Lpath, out error) == Transfer.PathStatus.DoesNotExist) ? false : true;
				if (!IsExists)
				{
					fileFolderList.Remove(item);
				}
				else
				{
					existsList.Add(item);
					fileFolderList.Remove(item);
				}
			}
		}

		/// <summary>
		/// Removes entries whose path lies under folderPath. Trimming and re-adding the backslash
		/// keeps a sibling such as C:\DataOld from matching C:\Data.
		/// </summary>
		public void AddFilesInFolder(string folderPath)
		{
			fileFolderList.RemoveAll(x => x.filepath.StartsWith(folderPath.TrimEnd('\\') + "\\"));
		}

		/// <summary>
		/// Checks entries that start with folderPath and stops at the first non-matching entry
		/// after a match. It therefore relies on a folder's entries sitting next to each other in
		/// the list.
		/// </summary>
		public void CheckFilesInFolder(string folderPath)
		{
			bool IsPathContainsDirectory = false;
			for (int i = 0; i < fileFolderList.Count(); i++)
			{
				if (!App.GetstopFT(con))
				{
					if (fileFolderList[i].filepath.StartsWith(folderPath))
					{
						IsPathContainsDirectory = true;
						CheckExistence(fileFolderList[i]);
						i--;
					}
					else if (IsPathContainsDirectory)
					{
						return;
					}
				}
				else
				{
					return;
				}
			}
		}
	}
}
