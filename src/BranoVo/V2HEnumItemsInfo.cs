/*
 * Declares plain data shapes serialized with Newtonsoft.Json: a status with a list of
 * path-and-type entries, a path-and-type entry, and a file record with size, last-modified text
 * and hidden and read-only flags.
 */
using System.Collections.Generic;
using BranoVo.Transfer;
using FileBrowser.cs;
using Newtonsoft.Json;

namespace BranoVo
{
    public class V2HEnumItemsInfoWithStatus
    {
        public string status { get; set; }
        public List<V2HEnumItemsInfo> v2h_items_details_for_existence_check { get; set; }
    }

    public class V2HEnumItemsInfo
    {
        public string filepath;
        public int type;
    }

    public class LatestFileDetails
    {
        public string filepath { get; set; }
        public long size { get; set; }
        public string lmd { get; set; }
        public bool isHidden { get; set; }
        public bool isReadonly { get; set; }
    }
}
