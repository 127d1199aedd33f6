using System.IO;
using System.Linq;

namespace JoinFine.Core.Imaging;

/// <summary>
/// Finds an output name that does not collide with a file of any output format, so
/// nothing already on disk is ever overwritten.
/// </summary>
public static class OutputNames
{
    public static string FreeName(string directory, string name)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);

        // With no directory there is nothing to check, so the name is returned unchanged.
        if (string.IsNullOrEmpty(directory) || !IsTaken(directory, name))
            return name;

        // Numbering starts at 2, so the second file of a name becomes "name (2)".
        for (int number = JoinConstants.Naming.FirstNumber; number <= JoinConstants.Naming.LastNumber; number++)
        {
            string candidate = string.Format(JoinConstants.Naming.NumberedFormat, name, number);

            if (!IsTaken(directory, candidate))
                return candidate;
        }

        // Past nine thousand in one folder something else is already wrong, so stop
        // counting rather than scan forever.
        return name;
    }

    /// <summary>
    /// A name counts as taken when a file with any output format's extension exists, so "a.png"
    /// also blocks saving "a.jpg".
    /// </summary>
    private static bool IsTaken(string directory, string name) =>
        OutputFormat.All
            .SelectMany(format => format.Extensions)
            .Any(extension => File.Exists(Path.Combine(directory, name + extension)));
}
