/*
 * Builds Web API endpoint addresses: each call reads the base from JALVERASettings.ini, falls back
 * to the built-in default when it is blank, and appends the path for the chosen enum value.
 */
namespace BranoVo.Common
{
    public enum WebUrlEnum
    {
        UpdateEndTime,
        BrivedorSyncDetails
    }

    /// <summary>
    /// Web API addresses: the base URL is [General Settings] WebApiUrl of JALVERASettings.ini.
    /// </summary>
    public static class APIURLS
    {
        private const string DefaultWebApiUrl = "https://api.fileaccess.example";

        public static string GetWebUrl(WebUrlEnum webUrl)
        {
            IniFile objIni = new IniFile("JALVERASettings.ini");
            string baseUrl = objIni.Read("WebApiUrl", "General Settings").Trim();
            if (string.IsNullOrEmpty(baseUrl))
            {
                baseUrl = DefaultWebApiUrl;
            }
            // Removing trailing slashes keeps exactly one slash before the appended path.
            baseUrl = baseUrl.TrimEnd('/');

            switch (webUrl)
            {
                case WebUrlEnum.UpdateEndTime:
                    return baseUrl + "/fileaccess/update_end_time";
                case WebUrlEnum.BrivedorSyncDetails:
                    return baseUrl + "/fileaccess/brivedor_sync_details";
            }
            // Only undefined enum values, such as a cast integer, reach here and get the bare
            // base.
            return baseUrl;
        }
    }
}
