/*
 * Property-only models for three JSON replies: a status-and-code envelope whose message holds
 * server settings and sync credentials, a list of share resources, and an envelope whose message
 * is plain text.
 */
using System.Collections.Generic;

namespace BranoVo
{
    public class BrivedorSyncClass
    {
        public string status { get; set; }
        public int code { get; set; }

        public BrivedorSyncMessage message { get; set; }
    }

    public class BrivedorSyncMessage
    {
        
        public string cmdUtilityServerIP { get; set; }
        public string cmdUtilityServer { get; set; }
        /// <summary>
        /// Typed as object, unlike its string neighbours, so a value of any type fits.
        /// </summary>
        public object faceWebApiServerIP { get; set; }
        public string webApiServer { get; set; }
        public string webApiServerIP { get; set; }
        public object faceWebApiServer { get; set; }
        public string dedup { get; set; }
        public string sync_username { get; set; }
        public string sync_password { get; set; }
    }

    public class FileShareClass
    {
        public List<ShareResource> share_resources { get; set; }
    }

    public class ShareResource
    {
        public string share_id { get; set; }
        public string resource_path { get; set; }
        public int resource_type { get; set; }
        public string resource_name { get; set; }
        /// <summary>
        /// Size is kept as text, while resource_type is a number.
        /// </summary>
        public string resource_size { get; set; }
    }

    public class FileShareAPIClass {
        public string status { get; set; }
        public int code { get; set; }
        public string message { get; set; }
    }
}
