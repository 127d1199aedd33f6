namespace JoinFine.Core.Imaging;

/// <summary>
/// Paths lists a drop's files in their order; EmptyDirectories counts the readable directories
/// that held no matching file.
/// </summary>
public sealed record DroppedFiles(IReadOnlyList<string> Paths, int EmptyDirectories);
