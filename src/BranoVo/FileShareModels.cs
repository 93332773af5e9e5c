/*
 * Field-only models for a zip request (source paths, zip path, type, folder flag) and its result
 * with status and size.
 */
using System.Collections.Generic;

namespace BranoVo
{
    public class ZipFolderInput
    {
        public List<string> folderpath;
        public string zipfilepath;
        public string type;
        public bool isfolder;
    }
    public class ZipFolderOutPut
    {
        public List<string> folderpath;
        public string zipfilepath;
        public string status;
        public long size;
    }
}
