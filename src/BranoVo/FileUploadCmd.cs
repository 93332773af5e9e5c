/*
 * Json.NET binds FileUploadCmd's item property to the key item and each detail property to an
 * '@'-prefixed key; all six detail values, the size fields included, are kept as strings.
 */
using Newtonsoft.Json;
namespace BranoVo
{
    public class FileUploadDetails
    {
        [JsonProperty("@size")]
        public string size { get; set; }

        [JsonProperty("@tottrf_sz")]
        public string tottrf_sz { get; set; }

        [JsonProperty("@tot_sz")]
        public string tot_sz { get; set; }

        [JsonProperty("@per")]
        public string per { get; set; }

        [JsonProperty("@rate_trf")]
        public string rate_trf { get; set; }

        [JsonProperty("@fname")]
        public string fname { get; set; }
    }
    public class FileUploadCmd
    {
        public FileUploadDetails item { get; set; }
    }

}
