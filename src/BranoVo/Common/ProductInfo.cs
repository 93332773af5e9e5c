namespace BranoVo.Common
{
    public enum ProductTypeEnum
    {
        JALVERA,
        RemoteDesktop
    }

    public enum ModuleType
    {
        FileTransfer,
        Printer,
        CommandLine
    }

    /// <summary>
    /// Names of the running product; App.OnStartup changes them for the RemoteDesktop builds and
    /// takes PrefixForGlobalEvents from JALVERASettings.ini.
    /// </summary>
    public static class ProductInfo
    {
        public static string Name = "JALVERA";
        public static string ImagePrefix = "JALVERA";
        public static ProductTypeEnum ProductType = ProductTypeEnum.JALVERA;
        public static string PrefixForGlobalEvents = string.Empty;
    }
}
