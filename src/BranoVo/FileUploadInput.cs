/*
 * Field-only models for an upload request (index, file list, abort flag) and its reply, which
 * carries overall sizes, progress and an error text plus one nested per-file record with its own
 * sizes, progress and rate.
 */
using System.Collections.Generic;

namespace BranoVo
{
    class FileUploadInput
    {
        public string index;
        public List<string> fileslist;
        public bool Abort;
    }

    public class FileUploadOutput
    {
        public string index;
        public string status;
        public long uploadedsize;
        public long totalsize;
        public int progress;
        public FileUploadFileDetails filedetails;
        public string error;
    }

    public class FileUploadFileDetails
    {
        public string filename;
        public string status;
        public long uploadedsize;
        public long totalsize;
        public int progress;
        public string rate;
    }

}
