/*
 * Handles the host side of a host-to-viewer listing. It reads a compressed JSON array of selected
 * paths, converts each with WindowsPath, and splits them with IsFilePathMoreThan248. Long paths go
 * out at once in a single message. The rest are walked by LocalFolderFileEnumerationForTransfer in
 * batches of up to 1000, each sent as H2VEnumItemsInfoWithStatus with status "inprogress" until a
 * short batch is marked "completed". Only after a successful final send is the 8-byte total size
 * of the normal-path files written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FileBrowser.cs;
using BranoVo.Transfer;
using System.Collections.ObjectModel;
using System.IO;
using Newtonsoft.Json;
using System.Security;
namespace BranoVo
{
    /// <summary>
    /// One listed entry. Files carry a byte size and a last-write time formatted MM/dd/yyyy
    /// HH:mm:ss. Folders have size 0, lmd "0" and a path ending in a backslash. type holds
    /// JALVERAConstants.FILE or FOLDER.
    /// </summary>
    public class TransferFileDetails
    {
        public string filepath;
        public long size;
        public string lmd;
        public int type;
        public bool isHidden;
        public bool isReadonly;
    }

    /// <summary>
    /// Body of each message; the property names are the JSON keys sent, and status is "inprogress"
    /// or "completed".
    /// </summary>
    public class H2VEnumItemsInfoWithStatus
    {
        public string status { get; set; }
        public List<TransferFileDetails> h2v_items_details { get; set; }
        public List<TransferFileDetails> h2v_long_path_items_details { get; set; }
    }
    
    class H2VEnum
    {
        private FileTransferHostUI MInstance;
        private int con;
        private bool transfer;

        public H2VEnum(int connection, bool UDPtransfer, FileTransferHostUI mInstance)
        {
            this.MInstance = mInstance;
            this.con = connection;
            this.transfer = UDPtransfer;
        }


        /// <summary>
        /// Any exception, including one from the socket, is logged here and not rethrown.
        /// </summary>
        public void GetH2VSelectedFilesFolderList()
        {
            try
            {
                string json = string.Empty;



                if (CommonEnum.GetInstance.ReadJsonDataChuckWise(ref json, this.con, transfer))
                {


                    RPCFTLog.WriteLogFile(con.ToString() + " -> " + "Received Selected Files List and Ready for Enumeration ");

                    List<string> TempH2VFileDetailslist = null;
                    List<string> TempH2VFileDetailslistLongPathFileFolder = null;

                    try
                    {
                        // A body that is not a JSON string array is ignored, which leaves both
                        // lists null.
                        TempH2VFileDetailslist = JsonConvert.DeserializeObject<List<string>>(json);
                    }
                    catch (Exception)
                    {
                    }

                    if (TempH2VFileDetailslist != null)
                    {

                        RPCFTLog.WriteLogFile(con.ToString() + " -> " + "Total files selected = " + TempH2VFileDetailslist.Count());

                        // Paths are converted before measuring, so the split uses the converted
                        // form and both lists hold converted paths.
                        TempH2VFileDetailslistLongPathFileFolder = TempH2VFileDetailslist.Select(x => MInstance.WindowsPath(x)).Where(y => CommonEnum.GetInstance.IsFilePathMoreThan248(y)).ToList();
                        TempH2VFileDetailslist = TempH2VFileDetailslist.Select(x => MInstance.WindowsPath(x)).Where(y => !CommonEnum.GetInstance.IsFilePathMoreThan248(y)).ToList();
                    }

                    long ltotalsize = 0;
                    int nfiles = 0;

                    // With a null list the enumeration throws inside its own try and returns
                    // false, so no total size is sent.
                    if (this.H2VFileEnumeration(TempH2VFileDetailslist, TempH2VFileDetailslistLongPathFileFolder, ref ltotalsize, ref nfiles))
                    {
                        //Adding File Log
                        RPCFTLog.WriteLogFile(con.ToString() + " -> " + "Total H2V item(s) count = " + nfiles);
                        RPCFTLog.WriteLogFile(con.ToString() + " -> " + "Total H2V Transfer size = " + ltotalsize);

                        // Send the total transfer size
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(ltotalsize), 8, con, transfer);
                    }

                    if (!App.GetstopFT(con))
                    {
                        MInstance.UpdateUI(BranoVo.Properties.strings.String_Transferringfiles);
                    }
                    else
                    {
                        MInstance.UpdateUI(BranoVo.Properties.strings.String_Filetransferstopped);
                    }

                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> " + "E @ GetH2VSelectedFilesFolderList : " + ex.ToString());
            }

            return;
        }

        /// <summary>
        /// Returns true only when the final batch send succeeded. ltotalsize and nfiles count only
        /// entries under the long-path limit; long entries found during the walk travel in
        /// h2v_long_path_items_details instead.
        /// </summary>
        bool H2VFileEnumeration(List<string> h2vselectedlist, List<string> h2vselectedlongfilelist, ref long ltotalsize, ref int nfiles)
        {
            RPCFTLog.WriteLogFile(con.ToString() + " -> H2V " + "H2VFileEnumeration() Enumerate & Send Data to Viewer");

            bool bRetVal = false;
            bool val = true;

            try
            {
                if (!App.GetstopFT(con))
                {//Check If the file path is greater than 248 then sending the large file path folders/files to viewer machine.
                    //assign data
                    if (h2vselectedlongfilelist != null && h2vselectedlongfilelist.Count > 0)
                    {
                        // Selected long-path entries carry only filepath; size, lmd and type stay
                        // at their defaults.
                        H2VEnumItemsInfoWithStatus resultDetailsLongPath = new H2VEnumItemsInfoWithStatus();
                        ObservableCollection<TransferFileDetails> TempFileDetails = new ObservableCollection<TransferFileDetails>(h2vselectedlongfilelist.Select(x =>
                        new TransferFileDetails()
                        {
                            filepath = x

                        }));

                        resultDetailsLongPath.h2v_long_path_items_details = TempFileDetails.ToList();
                        resultDetailsLongPath.status = "inprogress";
                        string json_Result = JsonConvert.SerializeObject(resultDetailsLongPath);

                        if (App.TestingLogEnable)
                            RPCFTLog.WriteLogFile(con.ToString() + " -> " + "H2V Long Path SerializeObject Json");

                        val = CommonEnum.GetInstance.SendJsonDataChunkWise(json_Result, con, transfer);

                        if (App.TestingLogEnable)
                            RPCFTLog.WriteLogFile(con.ToString() + " -> " + "H2V Long Path Data Count : " + TempFileDetails.Count);

                        h2vselectedlongfilelist.Clear();
                        TempFileDetails.Clear();
                    }
                }

                // A false send means the stop flag was set while sending, so the walk is skipped.
                if (val == false)
                {
                    bRetVal = false;
                    return bRetVal;
                }

                CArchiveList H2VReceivedlistFromViewer = new CArchiveList();
                h2vselectedlist.ForEach(x =>
                {
                    H2VReceivedlistFromViewer.add(x);
                });


                LocalFolderFileEnumerationForTransfer enumobj = new LocalFolderFileEnumerationForTransfer(this.MInstance.JALVERA_FT_V_OSTYPE, this.con);
                enumobj.Init_input_list(ref H2VReceivedlistFromViewer);

                int nSetMaxSize = 1000;

                string status = string.Empty;

                bool valConnectEstablished = false;

                do
                {
                    List<TransferFileDetails> TempFileDetails = new List<TransferFileDetails>();

                    H2VEnumItemsInfoWithStatus result = new H2VEnumItemsInfoWithStatus();

                    List<TransferFileDetails> filesListLongFile = new List<TransferFileDetails>();

                    // ncount counts everything GetNextSet processed, including entries later moved
                    // to the long list, so the completed test does not depend on the filtering
                    // below.
                    int ncount = enumobj.GetNextSet(ref TempFileDetails, nSetMaxSize, this.con);

                    if (TempFileDetails != null)
                    {
                        filesListLongFile = TempFileDetails.Where(x => x != null && !string.IsNullOrEmpty(x.filepath) && CommonEnum.GetInstance.IsFilePathMoreThan248(x.filepath)).ToList();



                        TempFileDetails = TempFileDetails.Where(x => x != null && !string.IsNullOrEmpty(x.filepath) && !CommonEnum.GetInstance.IsFilePathMoreThan248(x.filepath)).ToList();


                        nfiles = nfiles + TempFileDetails.Count;
                        ltotalsize = ltotalsize + TempFileDetails.Select(x => x.size).Sum();
                    }

                    // Example: 2500 entries give batches of 1000, 1000 and 500, and the last one
                    // is completed. With exactly 1000, the second call returns 0 and an empty
                    // completed batch is sent. A stop also makes GetNextSet return 0, which ends
                    // the loop.
                    if (ncount < nSetMaxSize)
                        status = "completed";
                    else
                        status = "inprogress";

                    result.h2v_items_details = TempFileDetails;
                    result.h2v_long_path_items_details = filesListLongFile;
                    result.status = status;

                    string json_Result = JsonConvert.SerializeObject(result);

                    if (App.TestingLogEnable)
                        RPCFTLog.WriteLogFile(con.ToString() + " -> " + "H2V SerializeObject Json");

                    valConnectEstablished = CommonEnum.GetInstance.SendJsonDataChunkWise(json_Result, con, transfer);

                    if (App.TestingLogEnable)
                        RPCFTLog.WriteLogFile(con.ToString() + " -> " + "Transfered Data Count : " + TempFileDetails.Count + " // Status : " + result.status);

                    TempFileDetails.Clear();

                } while (status == "inprogress" && !App.GetstopFT(con));

                if (valConnectEstablished == true)
                {
                    bRetVal = true;
                }

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> E @ H2VFileEnumeration : " + ex.ToString());
            }



            return bRetVal;
        }
    }





}
