using System.IO;

namespace JoinFine.Core.Imaging;

/// <summary>
/// Reduces a drop to files: a dropped file is kept as it is, and a dropped directory stands for
/// every image directly in it rather than being opened itself. The subdirectories beneath it are
/// not followed.
/// </summary>
public static class DroppedPaths
{
    /// <summary>
    /// <paramref name="paths"/> with each directory replaced by the files inside it whose extension
    /// is among <paramref name="extensions"/>. Extensions are case-insensitive, and files come in
    /// the order the directory listed them in.
    /// </summary>
    /// <remarks>
    /// A directory that cannot be read is left in the drop as it is, for the loading to refuse. One
    /// that is readable but holds no matching file is counted as empty.
    /// </remarks>
    public static DroppedFiles Expand(IEnumerable<string> paths, IReadOnlyCollection<string> extensions)
    {
        ArgumentNullException.ThrowIfNull(paths);
        ArgumentNullException.ThrowIfNull(extensions);

        var expanded = new List<string>();
        var empty = 0;

        foreach (var path in paths)
        {
            // Anything that is not an existing directory, including a missing path, passes through
            // unchanged.
            if (!Directory.Exists(path))
            {
                expanded.Add(path);
                continue;
            }

            try
            {
                // ToArray forces the listing inside the try, so a failure while enumerating is
                // caught here rather than later.
                var files = Directory
                    .EnumerateFiles(path)
                    .Where(file => HasExtension(file, extensions))
                    .ToArray();

                expanded.AddRange(files);

                // Empty is counted per readable directory with no match, not per file.
                if (files.Length == 0)
                {
                    empty++;
                }
            }
            catch (Exception failure) when (FileSystemFailure.Is(failure))
            {
                expanded.Add(path);
            }
        }

        return new DroppedFiles(expanded, empty);
    }

    private static bool HasExtension(string path, IReadOnlyCollection<string> extensions) =>
        extensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);
}
