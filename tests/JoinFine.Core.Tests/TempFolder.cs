using ImageMagick;

namespace JoinFine.Core.Tests;

/// <summary>
/// A folder of its own for one test, with images made in it, removed afterwards.
/// </summary>
public sealed class TempFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("joinfine-").FullName;

    public string File(string name) => System.IO.Path.Combine(Path, name);

    /// <summary>
    /// Writes a picture of one colour, in the format its name's extension gives.
    /// </summary>
    public string Image(string name, uint width, uint height, string color = "red")
    {
        using var image = new MagickImage(new MagickColor(color), width, height);
        image.Write(File(name));
        return File(name);
    }

    public string Text(string name)
    {
        System.IO.File.WriteAllText(File(name), "no image");
        return File(name);
    }

    public void Dispose() => Directory.Delete(Path, recursive: true);
}
