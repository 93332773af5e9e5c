namespace BranoVo
{
    /// <summary>
    /// One item of a folder listing or a search result as the viewer reads it.
    /// nType: JALVERAConstants.FILE, FOLDER or DRIVE.
    /// </summary>
    public class HostFileDetails
    {
        public int nType;
        public string m_name;
        public string m_FullPath;
        public string lsize;
        public string m_lmd;
    }
}
