/*
 * Outcomes of checking a path: missing, file, directory, or failure.
 */
namespace BranoVo.Transfer
{
    public enum PathStatus
    {
        DoesNotExist,
        FileExists,
        DirectoryExists,
        Error
    }
}
