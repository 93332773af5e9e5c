/*
 * Packs files and folders into a .zip under a caller-given output folder by one of three routes:
 * zipping one existing folder, writing listed files straight into an archive, or copying a mixed
 * list into a new staging folder and zipping that. Each public method first ensures the output
 * folder exists, picks an unused name from ten random characters plus App.fileaccessprocessid, and
 * logs start and end. True means the archive was made, with its path passed back through the ref
 * argument. The staging folder path lives in a field so Dispose can stop the copy process and
 * delete that folder; the zip itself stays.
 */
using System;
using FileBrowser.cs;
using System.IO.Compression;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Diagnostics;
using BranoVo.Transfer;
using System.Linq;

namespace BranoVo
{
    /// <summary>
    /// Creates zip files from files and folders
    /// </summary>
    public class CreateZipFile : IDisposable
    {
        private bool disposedValue = false;
        /// <summary>
        /// One Process is reused for every folder copy; Dispose kills it if it is still running and
        /// then disposes it.
        /// </summary>
        private Process proc = new Process();
        /// <summary>
        /// Staging folder set by GetZipFolderPath and read by Dispose, which deletes it along with
        /// everything copied into it.
        /// </summary>
        string zipfilefolderpath = string.Empty;
        public CreateZipFile()
        {

        }

        /// <summary>
        /// Copies each listed path into a fresh staging folder, then zips that folder into a
        /// sibling named the staging path plus .zip. Example: output folder D:\out\ and random part
        /// k3j9x0a1bq put the files in D:\out\k3j9x0a1bq_&lt;pid&gt;\ and the archive at
        /// D:\out\k3j9x0a1bq_&lt;pid&gt;.zip. A folder keeps its name as a subfolder; a file is
        /// copied by name alone.
        /// </summary>
        public bool CreateZipFilesFolders(List<string> zipfolderpath, string ZipCreationFolderPath, ref string filepath)
        {
            bool bCreated = false;
            try
            {
                if (!string.IsNullOrEmpty(ZipCreationFolderPath) && zipfolderpath.Count > 0)
                {
                    CreateDirAddAccessRule(ZipCreationFolderPath);
                    zipfilefolderpath = GetZipFolderPath(ZipCreationFolderPath);
                    var zippath = zipfilefolderpath + ".zip";
                    RPCFTLog.WriteLogFile("Copy to Folder Start : " + zipfilefolderpath);
                    bool bCopied = true;
                    // Each path has its own try, so a failure clears bCopied but later paths are
                    // still copied; a path that is neither a file nor a folder is skipped.
                    zipfolderpath.ForEach(file =>
                    {
                        try
                        {
                            string errMessage;
                            PathStatus status = LongFilePathHandler.PathFileStatus(file, out errMessage);
                            if (status == PathStatus.DirectoryExists)
                            {
                                var destPath = zipfilefolderpath;

                                if (!destPath.EndsWith("\\"))
                                {
                                    destPath += "\\";
                                }
                                destPath += System.IO.Path.GetFileName(file);

                                // xcopy's /E copies all subfolders, empty ones too, and /I treats
                                // the destination as a folder so it is created without a prompt;
                                // the quotes keep paths with spaces whole.
                                proc.StartInfo.UseShellExecute = false;
                                proc.StartInfo.CreateNoWindow = true;
                                proc.StartInfo.FileName = System.IO.Path.Combine(Environment.SystemDirectory, "xcopy.exe");
                                proc.StartInfo.Arguments = "\"" + file + "\" \"" + destPath + "\" /E /I";
                                proc.Start();
                                proc.WaitForExit();
                            }
                            else if (status == PathStatus.FileExists)
                            {
                                var destPath = zipfilefolderpath;

                                if (!destPath.EndsWith("\\"))
                                {
                                    destPath += "\\";
                                }
                                destPath += System.IO.Path.GetFileName(file);

                                if (!LongFilePathHandler.CopyLongPathFile(file, destPath, false, out errMessage))
                                {
                                    RPCFTLog.WriteLogFile("Failed to copy the file " + errMessage);
                                    bCopied = false;
                                }
                            }
                        }
                        catch (Exception) { bCopied = false; }
                    });
                    RPCFTLog.WriteLogFile("Create Zip Start : " + zippath);
                    // The zip is built only if a staging folder exists and no file copy failed;
                    // otherwise filepath keeps its incoming value and false is returned.
                    if (!string.IsNullOrEmpty(zipfilefolderpath) && bCopied)
                    {
                        // Throws if zippath already exists; the outer catch logs it and false is
                        // returned.
                        ZipFile.CreateFromDirectory(zipfilefolderpath, zippath);
                        filepath = zippath;
                        bCreated = true;
                    }
                    RPCFTLog.WriteLogFile("Create Zip End : " + zippath + ", bzipcreated : " + bCreated.ToString());
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CreateZipFolder : " + ex.ToString());
            }
            return bCreated;
        }

        /// <summary>
        /// Zips an existing folder straight into a new uniquely named file; nothing is copied, so
        /// no staging folder is made and Dispose has nothing to delete.
        /// </summary>
        public bool CreateZipFolder(string zipfolderpath, string ZipCreationFolderPath, ref string filepath)
        {
            bool bCreated = false;
            try
            {
                if (!string.IsNullOrEmpty(ZipCreationFolderPath) && !string.IsNullOrEmpty(zipfolderpath))
                {
                    CreateDirAddAccessRule(ZipCreationFolderPath);
                    var zippath = GetZipPath(ZipCreationFolderPath);
                    RPCFTLog.WriteLogFile("Create Zip Start : " + zippath);
                    if (!string.IsNullOrEmpty(zippath))
                    {
                        // Stores the folder's contents without the folder itself as root; a
                        // missing source folder throws and ends as false.
                        ZipFile.CreateFromDirectory(zipfolderpath, zippath);
                        filepath = zippath;
                        bCreated = true;
                    }
                    RPCFTLog.WriteLogFile("Create Zip End : " + zippath + ", bzipcreated : " + bCreated.ToString());
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CreateZipFolder : " + ex.ToString());
            }
            return bCreated;
        }

        /// <summary>
        /// Writes each listed file as a top-level entry named by its file name alone, so folder
        /// structure is dropped. Unlike the other routes, filepath is set even when some entries
        /// failed, so a false result can still leave a partial zip there.
        /// </summary>
        public bool CreateZipFiles(List<string> zipfolderpath, string ZipCreationFolderPath, ref string filepath)
        {
            bool bCreated = false;
            try
            {
                if (!string.IsNullOrEmpty(ZipCreationFolderPath) && zipfolderpath.Count > 0)
                {
                    CreateDirAddAccessRule(ZipCreationFolderPath);
                    var zippath = GetZipPath(ZipCreationFolderPath);
                    RPCFTLog.WriteLogFile("Create Zip Start : " + zippath);
                    bool bAdded = true;
                    // FileMode.Create truncates any file already at zippath; the archive is closed
                    // before the stream so its central directory gets written.
                    using (var fileStream = System.IO.File.Open(zippath, System.IO.FileMode.Create))
                    {
                        using (var folder = new ZipArchive(fileStream, ZipArchiveMode.Create))
                        {
                            zipfolderpath.ForEach(file =>
                            {
                                try
                                {
                                    folder.CreateEntryFromFile(file, System.IO.Path.GetFileName(file));
                                }
                                catch (Exception) { bAdded = false; }
                            });
                        }
                    }
                    filepath = zippath;
                    bCreated = bAdded;
                    RPCFTLog.WriteLogFile("Create Zip End : " + zippath + ", bzipcreated : " + bCreated.ToString());
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CreateZipFolder : " + ex.ToString());
            }
            return bCreated;
        }

        /// <summary>
        /// Only a missing folder is created and given a FullControl allow rule for the current
        /// Windows user; an existing folder is left as it is. Failures are only logged, so callers
        /// carry on regardless.
        /// </summary>
        void CreateDirAddAccessRule(string folderpath)
        {
            try
            {
                string sErrMessage;
                PathStatus status = LongFilePathHandler.PathFileStatus(folderpath, out sErrMessage);
                if (status == PathStatus.DoesNotExist)
                {
                    if (!LongFilePathHandler.CreateLongPathDirectories(folderpath, out sErrMessage))
                    {
                        RPCFTLog.WriteLogFile("E @ CreateDirAddAccessRule:Create Directory " + sErrMessage);
                        return;
                    }
                    else if (!LongFilePathHandler.SetDirectoryAccessControl(folderpath,
                        new FileSystemAccessRule(WindowsIdentity.GetCurrent().User, FileSystemRights.FullControl, AccessControlType.Allow), out sErrMessage))
                    {
                        RPCFTLog.WriteLogFile("E @ CreateDirAddAccessRule:SetDirectoryAccessControl " + sErrMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CreateDirAddAccessRule : " + ex.ToString());
            }
        }
        /// <summary>
        /// Tries up to five random names and returns the first that no file occupies, or an empty
        /// string if all five exist. The name is appended straight to ZipCreationFolderPath, so
        /// that path must end in a separator for the zip to land inside it.
        /// </summary>
        string GetZipPath(string ZipCreationFolderPath)
        {
            string zippath = string.Empty;
            try
            {
                for (var i = 0; i < 5; i++)
                {
                    string filename = ZipCreationFolderPath + Get10DigitRandomString() + "_" + App.fileaccessprocessid.ToString() + ".zip";
                    RPCFTLog.WriteLogFile("filename : " + filename);
                    if (!System.IO.File.Exists(filename))
                    {
                        zippath = filename;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetZipPath : " + ex.ToString());
            }
            return zippath;
        }
        /// <summary>
        /// Stores the first free candidate of up to five in zipfilefolderpath and creates it,
        /// stopping there even if creation fails. If every candidate exists, the field keeps its
        /// earlier value, which is returned.
        /// </summary>
        string GetZipFolderPath(string ZipCreationFolderPath)
        {
            try
            {
                for (var i = 0; i < 5; i++)
                {
                    string filename = ZipCreationFolderPath + Get10DigitRandomString() + "_" + App.fileaccessprocessid.ToString();
                    RPCFTLog.WriteLogFile("folderpath : " + filename);
                    string errMessage;
                    if (LongFilePathHandler.PathFileStatus(filename, out errMessage) == PathStatus.DoesNotExist)
                    {
                        this.zipfilefolderpath = filename;
                        if (!LongFilePathHandler.CreateLongPathDirectories(this.zipfilefolderpath, out errMessage))
                        {
                            RPCFTLog.WriteLogFile("E @ GetZipFolderPath:CreateDirectory " + errMessage);
                            break;
                        }
                        else break;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetZipFolderPath : " + ex.ToString());
            }
            return zipfilefolderpath;
        }
        /// <summary>
        /// Maps each of ten cryptographic random bytes to one of 36 characters by remainder: byte
        /// 40 gives 40 % 36 = 4, the letter e. On an exception the result is empty, leaving only
        /// the process id in the name.
        /// </summary>
        string Get10DigitRandomString()
        {
            string rstring = string.Empty;
            try
            {
                string range = "abcdefghijklmnopqrstuvwxyz0123456789";
                byte[] randomBytes = new byte[10];
                using (var rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(randomBytes);
                }
                rstring = new string(randomBytes.Select(b => range[b % range.Length]).ToArray());
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ Get10DigitRandomString : " + ex.ToString());
            }
            return rstring;
        }
        /// <summary>
        /// Kill throws when the process never started or has already exited, and the empty catch
        /// absorbs that; the staging folder is then deleted before proc is released.
        /// </summary>
        public void Dispose()
        {
            try
            {
                proc.Kill();
            }
            catch (Exception) { }
            try
            {
                string errMessage;
                if (!string.IsNullOrEmpty(this.zipfilefolderpath) &&
                    LongFilePathHandler.PathFileStatus(this.zipfilefolderpath, out errMessage) == PathStatus.DirectoryExists &&
                    !LongFilePathHandler.DeleteLongPathDirectory(this.zipfilefolderpath, true, out errMessage))
                {
                    RPCFTLog.WriteLogFile("E @ Dispose " + errMessage);
                }
            }
            catch (Exception) { }
            Dispose(true);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                proc.Dispose();
                disposedValue = true;
            }
        }
        void IDisposable.Dispose()
        {
            Dispose();
        }
    }
}
