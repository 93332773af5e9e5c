/*
 * Provides shared transfer helpers through one lazily created instance: compressed JSON framing
 * over a connection, GZip packing of strings, and checks on paths and names. SendJsonDataChunkWise
 * and ReadJsonDataChuckWise are the two ends of one wire format. The text is GZip-compressed UTF-8
 * sent in pieces, each preceded by a 4-byte Int32 length, and ends with a length of 0 for success
 * or -5 when the sender's stop flag was set. Both ends pass the same connection id and UDP flag to
 * SocketCommunication and consult App.GetstopFT for that id. NormalizeFilePath adds the
 * extended-length prefix that the enumeration code uses for long and UNC paths.
 */
using FileBrowser.cs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BranoVo;
using BranoVo.Transfer;
using System.Windows;

namespace BranoVo
{
    class CommonEnum
    {
        private static object _lockMoveObject = new object();

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both passed the outer one from each building an
        /// instance.
        /// </summary>
        public static CommonEnum GetInstance
        {

            get
            {
                if (instance == null)
                {
                    lock (_lockMoveObject)
                    {
                        if (instance == null)
                        {
                            instance = new CommonEnum();
                        }

                    }
                }
                return instance;
            }

        }
        private CommonEnum()
        { }

        private static CommonEnum instance = null;
        #region Follow Code Factor

        #region  FT Functions

        /// <summary>
        /// Reads pieces until a length of zero or less arrives, appends each piece to one buffer,
        /// then decompresses the whole buffer at once, because split GZip data only decodes after
        /// it is joined. Returns false when the terminator is -5 or when decompression yields null;
        /// any other terminator counts as success. If no piece arrives before the terminator, json
        /// keeps the caller's value and the result only says whether that value is null.
        /// </summary>
        public bool ReadJsonDataChuckWise(ref string json, int con, bool bUDPtransfer)
        {
            //Adding File Log
            RPCFTLog.WriteLogFile(con.ToString() + " -> " + "ReadJsonDataChuckWise() Executed");

            bool bResult = false;

            List<byte> compressedByteData = new List<byte>();

            byte[] rCount = new byte[4];
            SocketCommunication.GetInstance.Receive(ref rCount, 4, 0,con,bUDPtransfer);
            // BitConverter uses the machine's byte order, the same way SendJsonDataChunkWise
            // writes the lengths.
            int comByteLength = BitConverter.ToInt32(rCount, 0);

            while (comByteLength > 0)
            {

                byte[] recievedCompressedData = new byte[comByteLength];
                SocketCommunication.GetInstance.Receive(ref recievedCompressedData, comByteLength, 0,con,bUDPtransfer);
                compressedByteData.AddRange(recievedCompressedData);

                byte[] recievedRem = new byte[4];
                SocketCommunication.GetInstance.Receive(ref recievedRem, 4, 0,con,bUDPtransfer);
                comByteLength = BitConverter.ToInt32(recievedRem, 0);
            }

            // On -5 the bytes gathered so far are dropped without being decompressed.
            if (comByteLength == -5)
            {
                bResult = false;
                //Adding File Log
                RPCFTLog.WriteLogFile(con.ToString() + " -> " + "ReadJsonDataChuckWise stopped , recieved -5");
            }
            else
            {
                if (compressedByteData.Count > 0)
                {
                    json = UnZipByteArrayToString(compressedByteData.ToArray());
                }
                bResult = json != null;

            }



            return bResult;

        }

        /// <summary>
        /// Compresses the text and writes it in pieces of 51200 bytes, then a remainder, each
        /// behind a 4-byte length, and finally a 4-byte terminator. Example: 120000 compressed
        /// bytes give count 2, two full pieces covering 102400 bytes, a remainder of 17600, then 0.
        /// If the stop flag turns on part way, the remaining pieces are skipped, -5 is sent as the
        /// terminator and false is returned. Exceptions are logged and rethrown.
        /// </summary>
        public bool SendJsonDataChunkWise(string json, int con, bool transfer)
        {
            bool isSuccessful = true;

            try
            {

                byte[] comdata = ZipStringToByteArray(json);


                if (App.TestingLogEnable)
                    RPCFTLog.WriteLogFile(con.ToString() + " -> " + "Zip Json");

                int chunkSize = 1024 * 50;

                List<byte> rList = new List<byte>(comdata);

                int count = rList.Count / chunkSize;

                // The stop flag is checked before each piece, so an abort skips the rest but still
                // keeps the framing readable for the receiver.
                for (int i = 0; i < count; i++)
                {
                    if (!App.GetstopFT(con))
                    {
                        byte[] sChunkdata = rList.GetRange(i * chunkSize, chunkSize).ToArray();

                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(sChunkdata.Length), 4, con, transfer);
                        SocketCommunication.GetInstance.Send(sChunkdata, sChunkdata.Length, con, transfer);
                    }

                }

                if (!App.GetstopFT(con))
                {
                    //H2VFileEnum 340 and 440: Whenever multiple folders are transferred from Host, FT is going to stop
                    int rem = rList.Count - (count * chunkSize);

                    // rem is zero when the length is an exact multiple of chunkSize; no empty
                    // piece is sent, because a zero length would be read as the terminator.
                    if (rem > 0)
                    {
                        byte[] sChunkdataRem = rList.GetRange(count * chunkSize, rem).ToArray();

                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(sChunkdataRem.Length), 4, con, transfer);
                        SocketCommunication.GetInstance.Send(sChunkdataRem, sChunkdataRem.Length, con, transfer);
                    }

                }

                int val = 0;

                if (App.GetstopFT(con))
                {
                    //Adding File Log
                    RPCFTLog.WriteLogFile(con.ToString() + " -> " + "SendJsonDataChunkWise - AbortFT : Send -5 to Viewer");

                    val = -5;
                    isSuccessful = false;

                }

                // The terminator is sent even after an abort, so that the reader's loop can end.
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(val), 4, con, transfer);

                json = string.Empty;
                Array.Clear(comdata, 0, comdata.Length);

                if (App.TestingLogEnable)
                    RPCFTLog.WriteLogFile(con.ToString() + " -> " + "Sent Json");
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> " + "E @ SendJsonDataChunkWise : " + ex.ToString());
                throw;
            }

            return isSuccessful;
        }

        /// <summary>
        /// The GZipStream is disposed in its own inner using before ToArray, because only disposal
        /// writes the final block and footer; MemoryStream.ToArray still works after the stream is
        /// closed.
        /// </summary>
        public byte[] ZipStringToByteArray(string str)
        {
            using (var msi = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            using (var mso = new MemoryStream())
            {
                using (var gs = new GZipStream(mso, CompressionMode.Compress))
                {
                    CopyTo(msi, gs);
                }

                return mso.ToArray();
            }
        }

        /// <summary>
        /// Returns string.Empty for null or empty input, and null when the bytes are not valid GZip
        /// data; ReadJsonDataChuckWise treats that null as failure.
        /// </summary>
        public string UnZipByteArrayToString(byte[] bytes)
        {
            string strRetVal = string.Empty;

            try
            {
                if (bytes != null && bytes.Length > 0)
                {
                    using (var msi = new MemoryStream(bytes))
                    using (var mso = new MemoryStream())
                    {
                        using (var gs = new GZipStream(msi, CompressionMode.Decompress))
                        {
                            CopyTo(gs, mso);
                        }

                        return Encoding.UTF8.GetString(mso.ToArray());
                    }
                }
            }
            catch(Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UnZipByteArrayToString : " + ex.ToString());
                strRetVal = null;
            }
            

            return strRetVal;
        }

        /// <summary>
        /// Copies in 50 KB blocks until Read returns 0 at the end of the source, writing only the
        /// bytes actually read in each pass.
        /// </summary>
        public void CopyTo(Stream src, Stream dest)
        {
            byte[] bytes = new byte[1024 * 50];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        /// <summary>
        /// Counts UTF-8 bytes, not characters, and compares them with App.iMaxFilePathLength using
        /// &gt;=. Example: a 100-character path whose characters take three bytes each counts as
        /// 300. Null or empty input gives false.
        /// </summary>
        public bool IsFilePathMoreThan248(string TempItem)
        {
            bool bRetVal = false;

            if (!string.IsNullOrEmpty(TempItem))
            {

                byte[] TempItem_bytearray = Encoding.UTF8.GetBytes(TempItem);

                if (TempItem_bytearray != null && TempItem_bytearray.Length >= App.iMaxFilePathLength)
                {
                    bRetVal = true;
                }
            }

            if (App.TestingLogEnable)
                RPCFTLog.WriteLogFile("IsFilePathMoreThan248 Check for Item: " + TempItem + " , Result: " + bRetVal + ", App.iMaxFilePathLength:" + App.iMaxFilePathLength);

            return bRetVal;
        }

        /// <summary>
        /// In effect, this returns true exactly when a non-empty string fails the pattern of ASCII
        /// letters, digits, underscore, space, apostrophe and hyphen. A failed match breaks on the
        /// first character, and a matching string holds no OtherLetter or accented letter.
        /// IsUnicodeSpecialString receives the same value. An empty string fails the pattern, but
        /// the loop never runs, so the method returns false and leaves the flag untouched. A null
        /// string makes Regex.IsMatch throw.
        /// </summary>
        public bool IsSpecialCharacter(string hostDes, ref bool IsUnicodeSpecialString)
        {
            bool containsSpecialCharacter = false;

            bool foundChar = false;

            Regex r = new Regex("^[a-zA-Z0-9_ '-]+$");
            if (!r.IsMatch(hostDes))
            {
                containsSpecialCharacter = true;
            }
            else
            {
                containsSpecialCharacter = false;
            }

            foreach (char charecter in hostDes.ToCharArray())
            {
                if (char.GetUnicodeCategory(charecter) == UnicodeCategory.OtherLetter || containsSpecialCharacter == true || IsLetterWithDiacritics(charecter))
                {
                    foundChar = true;
                    IsUnicodeSpecialString = true;
                    break;
                }
                else
                {
                    foundChar = false;
                    IsUnicodeSpecialString = false;
                }
            }

            return foundChar;
        }
        /// <summary>
        /// Same test as IsSpecialCharacter without the ref flag, except that any non-empty string
        /// with a trimmed length of exactly 8 also returns true. For example, "abcd1234" returns
        /// true although it matches the pattern. Empty input returns false.
        /// </summary>
        public bool IsSpecialCharacterS(string hostDes)
        {
            bool containsSpecialCharacter = false;
            bool foundChar = false;

            Regex r = new Regex("^[a-zA-Z0-9_ '-]+$");
            if (!r.IsMatch(hostDes))
            {
                containsSpecialCharacter = true;
            }
            else
            {
                containsSpecialCharacter = false;
            }

            foreach (char charecter in hostDes.ToCharArray())
            {
                //If Special character or Unicode character found , return
                if (char.GetUnicodeCategory(charecter) == UnicodeCategory.OtherLetter || containsSpecialCharacter == true || IsLetterWithDiacritics(charecter) || hostDes.Trim().Length == 8)
                {
                    foundChar = true;
                    break;
                }
                else
                    foundChar = false;
            }

            return foundChar;
        }
        /// <summary>
        /// A non-empty string that fails the pattern or contains '|' returns true on its first
        /// character. Empty input returns false, because the loop never runs.
        /// </summary>
        public bool IsSpecialCharacterForPK(string PK)
        {
            bool containsSpecialCharacter = false;
            bool foundChar = false;

            Regex r = new Regex(@"^[a-zA-Z0-9-/!/@/#/$/%/^/&/*""/(/)/{/}/;/'\/:/'/<\[\]/,/>/?/ /./=/+/`/~/_//-s]+$");
            if (!r.IsMatch(PK))
            {
                containsSpecialCharacter = true;
            }
            else
            {
                containsSpecialCharacter = false;
            }

            foreach (char charecter in PK.ToCharArray())
            {
                if (char.GetUnicodeCategory(charecter) == UnicodeCategory.OtherLetter || containsSpecialCharacter == true || IsLetterWithDiacritics(charecter) || PK.Contains("|"))
                {
                    foundChar = true;
                    break;
                }
                else
                    foundChar = false;
            }


            return foundChar;
        }

        /// <summary>
        /// Decomposes the character with Unicode form D and counts it when the result is a base
        /// letter followed only by non-spacing marks. Example: 'é' becomes 'e' plus a combining
        /// acute accent and returns true, while 'e' stays one character and returns false.
        /// </summary>
        public bool IsLetterWithDiacritics(char c)
        {
            string formD = c.ToString().Normalize(NormalizationForm.FormD);
            if (formD.Length > 1 && char.IsLetter(formD[0]))
            {
                return formD.Skip(1).All(c2 => CharUnicodeInfo.GetUnicodeCategory(c2) == UnicodeCategory.NonSpacingMark);
            }
            return false;
        }

        /// <summary>
        /// Paths of 248 characters or fewer that are not UNC are returned unchanged.
        /// </summary>
        public string NormalizeFilePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            
            // Prefix with \\?\ to handle paths longer than MAX_PATH (260) characters.
            if (path.Length > 248 || path.StartsWith(@"\\"))
            {
                // A path already starting with \\?\ also starts with \\, so this check keeps the
                // prefix from being added twice.
                if (!path.StartsWith(@"\\?\"))
                {
                    if (path.StartsWith(@"\\"))
                    {
                        // UNC paths need the \\?\UNC prefix, so that \\server\share
                        // becomes \\?\UNC\server\share.
                        path = @"\\?\UNC" + path.Substring(1);
                    }
                    else
                    {
                        // prefix the \\?\ if path has drive letter
                        path = @"\\?\" + path;
                    }
                }
            }

            return path;
        }

        #endregion
        #endregion
    }

}
