using System.IO;
using System.Linq;
using ImageMagick;
using JoinFine.Core.Layout;

namespace JoinFine.Core.Imaging;

/// <summary>
/// An encoding target. The name is what the UI shows, and what a restored settings
/// file stores, so it stays in English.
/// </summary>
public sealed class OutputFormat
{
    private readonly MagickFormat _format;
    private readonly Action<MagickImage>? _prepare;
    private readonly bool _watchesCancelWhileWriting;

    /// <summary>
    /// maxSide defaults to no limit and cancel watching defaults to on, so only GIF turns it off.
    /// </summary>
    private OutputFormat(
        string name,
        string[] extensions,
        bool supportsAlpha,
        bool usesQuality,
        MagickFormat format,
        Action<MagickImage>? prepare = null,
        int? maxSide = null,
        bool watchesCancelWhileWriting = true)
    {
        Name = name;
        Extensions = extensions;
        SupportsAlpha = supportsAlpha;
        UsesQuality = usesQuality;
        MaxSide = maxSide;
        _format = format;
        _prepare = prepare;
        _watchesCancelWhileWriting = watchesCancelWhileWriting;
    }

    public string Name { get; }

    /// <summary>
    /// The extension is the file extension. The first one names the file, the rest
    /// only decide which format a path belongs to.
    /// </summary>
    public IReadOnlyList<string> Extensions { get; }

    /// <summary>
    /// True when the format keeps the image's alpha channel. When false, the
    /// background colour is flattened in.
    /// </summary>
    public bool SupportsAlpha { get; }

    /// <summary>
    /// True when the quality slider applies. PNG uses a fixed compression profile
    /// instead, and the rest ignore quality entirely.
    /// </summary>
    public bool UsesQuality { get; }

    /// <summary>
    /// The longest side the format can hold, or null when there is no limit.
    /// </summary>
    public int? MaxSide { get; }

    /// <summary>
    /// The format with this name, or null when there is none.
    /// </summary>
    public static OutputFormat? FromName(string name)
    {
        // Names match case-sensitively, so a stored name must match Name exactly.
        return All.FirstOrDefault(format => string.Equals(format.Name, name, StringComparison.Ordinal));
    }

    /// <summary>
    /// Which format a path's extension asks for, or null when it names none of them.
    /// </summary>
    public static OutputFormat? FromPath(string path)
    {
        // GetExtension keeps the dot, which is how the Extensions entries are written, and a path
        // with no extension matches no format.
        string extension = Path.GetExtension(path);

        return All.FirstOrDefault(
            format => format.Extensions.Contains(extension, StringComparer.OrdinalIgnoreCase));
    }

    public SizeCheck CheckSize(JoinLayout layout)
    {
        ArgumentNullException.ThrowIfNull(layout);

        // The pixel count is taken as a long, so 50000 by 50000 gives 2.5 billion instead of
        // overflowing int, and fails the 200 million cap that holds for every format.
        if ((long)layout.Width * layout.Height > JoinConstants.Layout.MaxPixels)
            return SizeCheck.TooManyPixels;

        // Only formats with a MaxSide are checked here, and the longer side decides, so 16384 by
        // 10 fails WebP at 16383.
        if (MaxSide is { } limit && Math.Max(layout.Width, layout.Height) > limit)
            return SizeCheck.SideTooLong;

        return SizeCheck.Ok;
    }

    internal void Write(MagickImage image, Stream stream, int quality, CancellationToken cancellationToken)
    {
        // The quality is set before _prepare, so PNG's fixed value of 35 replaces whatever the
        // slider gave.
        if (UsesQuality)
            image.Quality = (uint)quality;

        _prepare?.Invoke(image);

        // GIF ignores Magick's progress handler, so for it the token is only
        // checked between steps.
        if (!_watchesCancelWhileWriting)
        {
            image.Write(stream, _format);
            return;
        }

        // Setting Cancel stops the write from inside Magick's progress callback, so a cancel takes
        // effect in the middle of a long encode.
        void Progress(object? sender, ProgressEventArgs e) => e.Cancel = cancellationToken.IsCancellationRequested;

        // Watch cancellation only while writing. Anything that runs later on the
        // same shared worker must never see a leftover cancel and die with it.
        image.Progress += Progress;

        try
        {
            image.Write(stream, _format);
        }
        finally
        {
            // The handler is removed even when Write throws, so the image never keeps a handler
            // that reads this token.
            image.Progress -= Progress;
        }
    }

    /// <summary>
    /// For PNG the quality setting picks the lossless compression level and filter
    /// in ImageMagick.
    /// </summary>
    private static void UsePngCompression(MagickImage image) => image.Quality = JoinConstants.Imaging.PngQuality;

    private static void UseJxlEffort(MagickImage image)
    {
        // Effort three keeps the encode quick.
        image.Settings.SetDefine(MagickFormat.Jxl, JoinConstants.Imaging.JxlEffortDefine, JoinConstants.Imaging.JxlEffort);
    }

    private static void UseAvifSpeed(MagickImage image)
    {
        // Speed eight keeps the encode quick.
        image.Settings.SetDefine(MagickFormat.Avif, JoinConstants.Imaging.AvifSpeedDefine, JoinConstants.Imaging.AvifSpeed);
    }

    private static void UseWebPPartitionLimit(MagickImage image)
    {
        image.Settings.SetDefine(MagickFormat.WebP, JoinConstants.Imaging.WebPPartitionLimitDefine, JoinConstants.Imaging.WebPPartitionLimit);
    }

    private static void UseLzw(MagickImage image)
    {
        // Lossless and quick.
        image.Settings.Compression = CompressionMethod.LZW;
    }

    /// <summary>
    /// Order matters to FromPath and FromName only if two formats share an extension or a name, and
    /// none do here; the first extension of each entry names new files.
    /// </summary>
    public static IReadOnlyList<OutputFormat> All { get; } =
    [
        new("PNG", [".png"], supportsAlpha: true, usesQuality: false, MagickFormat.Png, UsePngCompression),

        new("JPEG", [".jpg", ".jpeg"], supportsAlpha: false, usesQuality: true, MagickFormat.Jpeg, maxSide: JoinConstants.Imaging.JpegMaxSide),

        new("WebP", [".webp"], supportsAlpha: true, usesQuality: true, MagickFormat.WebP, UseWebPPartitionLimit, maxSide: JoinConstants.Imaging.WebPMaxSide),

        new("AVIF", [".avif"], supportsAlpha: true, usesQuality: true, MagickFormat.Avif, UseAvifSpeed, maxSide: JoinConstants.Imaging.AvifMaxSide),

        new("JPEG XL", [".jxl"], supportsAlpha: true, usesQuality: true, MagickFormat.Jxl, UseJxlEffort),

        new("TIFF", [".tif", ".tiff"], supportsAlpha: true, usesQuality: false, MagickFormat.Tiff, UseLzw),

        new("BMP", [".bmp"], supportsAlpha: false, usesQuality: false, MagickFormat.Bmp),

        new(
            "GIF",
            [".gif"],
            supportsAlpha: true,
            usesQuality: false,
            MagickFormat.Gif,
            maxSide: JoinConstants.Imaging.GifMaxSide,
            watchesCancelWhileWriting: false),
    ];
}
