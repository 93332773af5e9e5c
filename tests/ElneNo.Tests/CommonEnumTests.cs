using BranoVo;
using Xunit;

// CommonEnum encodes every JSON message (gzip + UTF-8) and normalises the paths the enumerators open.
public class CommonEnumTests
{
    [Fact]
    public void JsonEncodingRoundTripsUnicodeText()
    {
        // Accented and CJK characters check that UTF-8 survives both directions.
        string json = "{\"folderpath\":\"C:\\\\Données\\\\日本\",\"index\":3}";

        byte[] compressed = CommonEnum.GetInstance.ZipStringToByteArray(json);

        // 0x1f 0x8b is the gzip header, so the output is a gzip stream rather than raw deflate.
        Assert.Equal(new byte[] { 0x1f, 0x8b }, new[] { compressed[0], compressed[1] });
        Assert.Equal(json, CommonEnum.GetInstance.UnZipByteArrayToString(compressed));
    }

    [Fact]
    public void JsonLargerThanOneCopyBufferRoundTrips()
    {
        // 1024 * 50 * 3 + 17 = 153,617 characters: several whole buffer lengths plus a remainder.
        string json = new string('x', 1024 * 50 * 3 + 17);

        Assert.Equal(json, CommonEnum.GetInstance.UnZipByteArrayToString(CommonEnum.GetInstance.ZipStringToByteArray(json)));
    }

    [Fact]
    public void NormalizeFilePathPrefixesLongAndUncPathsOnly()
    {
        // "C:\" plus 250 characters is 253, long enough to get the \\?\ prefix.
        string longPath = @"C:\" + new string('a', 250);

        Assert.Equal(@"C:\short\file.txt", CommonEnum.GetInstance.NormalizeFilePath(@"C:\short\file.txt"));
        Assert.Equal(@"\\?\" + longPath, CommonEnum.GetInstance.NormalizeFilePath(longPath));
        // UNC paths become \\?\UNC\ with the leading backslashes dropped, even when short.
        Assert.Equal(@"\\?\UNC\server\share\file.txt", CommonEnum.GetInstance.NormalizeFilePath(@"\\server\share\file.txt"));
        // An already prefixed path is not prefixed twice.
        Assert.Equal(@"\\?\" + longPath, CommonEnum.GetInstance.NormalizeFilePath(@"\\?\" + longPath));
        // Empty input gives empty output rather than a prefix.
        Assert.Equal(string.Empty, CommonEnum.GetInstance.NormalizeFilePath(string.Empty));
    }
}
