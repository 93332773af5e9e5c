using System.Collections.Generic;
using System.Linq;
using BranoVo;
using FileBrowser.cs;
using Xunit;

// V2H (16): the host tells the viewer which of its items exist here already; the items inside a
// folder that is missing here are taken out of the check with it.
public class V2HExistenceTests
{
    [Fact]
    public void MissingFolderTakesOutOnlyTheItemsInsideIt()
    {
        Existence existence = new Existence(0);
        existence.fileFolderList = new List<V2HEnumItemsInfo>
        {
            new V2HEnumItemsInfo { filepath = @"C:\Users\me\Photos\a.jpg", type = JALVERAConstants.FILE },
            new V2HEnumItemsInfo { filepath = @"C:\Users\me\Photos 2020\b.jpg", type = JALVERAConstants.FILE },
            new V2HEnumItemsInfo { filepath = @"C:\Users\me\Photos2", type = JALVERAConstants.FOLDER },
        };

        existence.AddFilesInFolder(@"C:\Users\me\Photos");

        Assert.Equal(new[] { @"C:\Users\me\Photos 2020\b.jpg", @"C:\Users\me\Photos2" }, existence.fileFolderList.Select(x => x.filepath));
    }
}
