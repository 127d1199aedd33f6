namespace JoinFine.Core.Imaging;

internal static class FileSystemFailure
{
    /// <summary>
    /// True for a failure of the file system; IOException also covers missing files and
    /// directories.
    /// </summary>
    public static bool Is(Exception exception) => exception is IOException or UnauthorizedAccessException;
}
