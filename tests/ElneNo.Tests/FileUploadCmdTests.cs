using System.Xml;
using BranoVo;
using Newtonsoft.Json;
using Xunit;

// The cloud upload reads each progress line of the sync utility as XML, turns it into JSON and
// deserialises it into FileUploadCmd, whose "@" names are the line's attributes.
public class FileUploadCmdTests
{
    [Fact]
    public void ProgressLineAttributesReachFileUploadDetails()
    {
        XmlDocument document = new XmlDocument();
        document.LoadXml("<item size=\"2048\" tottrf_sz=\"1024\" tot_sz=\"2048\" per=\"50\" rate_trf=\"1.5 MB/s\" fname=\"C:\\docs\\a b.txt\"/>");

        // SerializeXmlNode names attributes with a leading "@", which FileUploadCmd's names must
        // match; every value stays a string.
        FileUploadCmd uploadCmd = JsonConvert.DeserializeObject<FileUploadCmd>(JsonConvert.SerializeXmlNode(document));

        Assert.Equal("2048", uploadCmd.item.size);
        Assert.Equal("1024", uploadCmd.item.tottrf_sz);
        Assert.Equal("2048", uploadCmd.item.tot_sz);
        Assert.Equal("50", uploadCmd.item.per);
        Assert.Equal("1.5 MB/s", uploadCmd.item.rate_trf);
        // Spaces and backslashes in a file name come through unchanged.
        Assert.Equal(@"C:\docs\a b.txt", uploadCmd.item.fname);
    }
}
