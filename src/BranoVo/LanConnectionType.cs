namespace BranoVo
{
    /// <summary>
    /// Members take the default values in declaration order: client is 0, dynamicclient 1 and
    /// dynamicserver 2.
    /// </summary>
    public enum LanConnectionType
    {
        client,
        dynamicclient,
        dynamicserver
    }
}
