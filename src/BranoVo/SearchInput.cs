/*
 * Field-only request (index, folder, pattern) and reply (index, status, HostFileDetails list) for
 * one search.
 */
namespace BranoVo
{
    class SearchInput
    {
        public int index;
        public string folderpath;
        public string searchpattern;
    }


    class SearchOutput
    {
        public int index;
        public string status;
        public System.Collections.Generic.List<HostFileDetails> fileslist;
    }

}
