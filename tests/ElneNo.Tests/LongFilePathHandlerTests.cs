using System;
using System.IO;
using BranoVo.Transfer;
using Xunit;

// LongFilePathHandler's path rules, which folder creation and every transfer rest on.
public class LongFilePathHandlerTests
{
    /// <summary>
    /// Neither a drive root nor a share root is ever returned: C:\Users and \\server\share have no
    /// parent here and give null. A trailing separator is ignored.
    /// </summary>
    [Theory]
    [InlineData(@"C:\Users\me\file.txt", @"C:\Users\me")]
    [InlineData(@"C:\Users\me\", @"C:\Users")]
    [InlineData(@"C:\Users", null)]
    [InlineData(@"\\server\share\dir\file.txt", @"\\server\share\dir")]
    [InlineData(@"\\server\share", null)]
    [InlineData(@"\\?\C:\a\b", @"\\?\C:\a")]
    [InlineData(@"\\?\UNC\server\share\dir", @"\\?\UNC\server\share")]
    public void ParentDirectoryStopsAtDriveAndShareRoots(string path, string parent)
    {
        string error;

        Assert.Equal(parent, LongFilePathHandler.GetLongPathParentDirectoryName(path, out error));
    }

    [Fact]
    public void ParentOfLongPathGetsTheLongPathPrefix()
    {
        // "C:\" plus 260 is 263 characters, so the parent comes back with the \\?\ prefix.
        string folder = @"C:\" + new string('d', 260);
        string error;

        Assert.Equal(@"\\?\" + folder, LongFilePathHandler.GetLongPathParentDirectoryName(folder + @"\file.txt", out error));
        // An empty path gives null and a non-empty error instead of throwing.
        Assert.Null(LongFilePathHandler.GetLongPathParentDirectoryName(string.Empty, out error));
        Assert.NotEmpty(error);
    }

    /// <summary>
    /// Only the text after the last dot of the last segment counts, "/" separates too, and dots in
    /// folder names are ignored.
    /// </summary>
    [Theory]
    [InlineData(@"C:\docs\report.pdf", ".pdf")]
    [InlineData(@"C:\docs\archive.tar.gz", ".gz")]
    [InlineData("folder/sub/notes.txt", ".txt")]
    [InlineData(@"C:\release.v2\README", "")]
    [InlineData(@"C:\docs\noext", "")]
    public void ExtensionIsTakenAfterTheLastSeparatorOnly(string path, string extension)
    {
        string error;

        Assert.Equal(extension, LongFilePathHandler.GetLongPathExtension(path, out error));
    }

    [Fact]
    public void ShortPathItemDetailsDescribeARealFile()
    {
        string path = Path.Combine(Path.GetTempPath(), "elneno-details-" + Guid.NewGuid().ToString("N") + ".bin");
        File.WriteAllBytes(path, new byte[1234]);
        // A whole-second time so the value read back compares exactly.
        DateTime lastWrite = new DateTime(2024, 3, 5, 14, 30, 0, DateTimeKind.Local);
        File.SetLastWriteTime(path, lastWrite);
        try
        {
            ExtendedFileInfo details;
            string error;

            // The handler's error text becomes the failure message.
            Assert.True(LongFilePathHandler.GetLongFilePathItemDetails(path, out details, out error), error);
            Assert.Equal(1234, details.Size);
            Assert.Equal(Path.GetFileName(path), details.FileName);
            Assert.Equal(0, details.Type);
            Assert.False(details.IsDirectory);
            Assert.Equal(lastWrite, details.LastWriteTime);
            // A short path is returned as given, without a prefix.
            Assert.Equal(path, details.FilePath);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
