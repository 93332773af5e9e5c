using BranoVo.Common;

namespace BranoVo
{
    /// <summary>
    /// Names of the named events shared between the host's threads and the P2P library's callbacks.
    /// </summary>
    public static class PredefinedGlobalEvents
    {
        public static string EVENT_UDP_FT_VIEWER
        {
            get { return ProductInfo.PrefixForGlobalEvents + "EVENT_UDP_FT_VIEWER_"; }
        }
    }
}
