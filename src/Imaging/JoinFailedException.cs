/*
 * Exceptions for joins. One wraps an image or file failure together with the path involved and the
 * inner message; the other carries the failed size check, format and layout.
 */
using JoinFine.Core.Layout;

namespace JoinFine.Core.Imaging;

public sealed class JoinFailedException(string filePath, Exception innerException)
    : Exception(innerException.Message, innerException)
{
    public string FilePath { get; } = filePath;
}

public sealed class JoinTooLargeException(SizeCheck check, OutputFormat format, JoinLayout layout) : Exception
{
    public SizeCheck Check { get; } = check;
    public OutputFormat Format { get; } = format;
    public JoinLayout Layout { get; } = layout;
}
