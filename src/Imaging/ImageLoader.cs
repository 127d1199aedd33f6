/*
 * Reads image dimensions as displayed, decodes images into sRGB, and makes BGRA thumbnails. Size
 * probing parses only the header where it can: for data beginning with JpegSignature it parses a
 * leading block of bytes, and otherwise the file path. A sideways orientation swaps the reported
 * width and height. Decoding may use a JPEG size hint so large photos decode at a fraction of full
 * size. Every read is auto-oriented, so decoded dimensions match the probed ones. Failures that
 * IsImageFailure recognises become false or null results here and JoinFailedException in the
 * joiner.
 */
using System.Buffers;
using System.Runtime.CompilerServices;
using ImageMagick;
using JoinFine.Core.Layout;

namespace JoinFine.Core.Imaging;

public static class ImageLoader
{
    private static readonly object WholeReadGate = new();
    private static ReadOnlySpan<byte> JpegSignature => [0xFF, 0xD8];

    /// <summary>
    /// The result has the same length and order as paths, and unreadable files stay null; each
    /// worker writes only its own index, so no lock is needed.
    /// </summary>
    public static PixelSize?[] ReadSizes(IReadOnlyList<string> paths, int threads)
    {
        var sizes = new PixelSize?[paths.Count];
        var options = new ParallelOptions { MaxDegreeOfParallelism = ThreadCount.Clamp(threads) };
        Parallel.For(0, paths.Count, options, index =>
        {
            if (TryReadSize(paths[index], out var size))
                sizes[index] = size;
        });
        return sizes;
    }

    public static bool TryReadSize(string path, out PixelSize size)
    {
        try
        {
            // The shared read lock keeps this probe from overlapping a change to the thread limit.
            using var limit = MagickThreads.Working();
            size = ReadSize(path);
            return true;
        }
        catch (Exception e) when (IsImageFailure(e))
        {
            size = default;
            return false;
        }
    }

    /// <summary>
    /// Returns null on failure. Greater makes Thumbnail only shrink, so an image already shorter
    /// than height keeps its size.
    /// </summary>
    public static RawImage? TryReadThumbnail(string path, PixelSize size, int height)
    {
        try
        {
            var settings = ShrunkReadSettings(size, FitHeight(size, height), JoinConstants.Imaging.ThumbnailJpegDecodeMargin);
            using var limit = MagickThreads.Working();
            using var image = Read(path, settings);
            image.Thumbnail(new MagickGeometry { Greater = true, Height = (uint)height });
            return new RawImage((int)image.Width, (int)image.Height, image.ToByteArray(MagickFormat.Bgra));
        }
        catch (Exception e) when (IsImageFailure(e))
        {
            return null;
        }
    }

    public static long ThumbnailPixels(PixelSize size, int height)
    {
        // Uses the same FitHeight as TryReadThumbnail; for example, with AspectRatio 1.5 and
        // height 200 the thumbnail is 300 × 200 = 60000 pixels.
        var thumbnail = FitHeight(size, height);
        return (long)thumbnail.Width * thumbnail.Height;
    }

    private static PixelSize FitHeight(PixelSize size, int height)
    {
        if (size.Height <= height)
            return size;
        var width = Pixels.RoundToInt(height * size.AspectRatio);
        // Math.Max keeps a very tall, narrow image from rounding to zero width.
        return new PixelSize(Math.Max(1, width), height);
    }

    internal static PixelSize ReadSize(string path)
    {
        var info = ReadInfo(path);
        if (HidesOrientationFromHeader(info.Format))
        {
            // ImageMagick does not put this camera's own-display rotation in the file header.
            // Decoding is serialized for this one format only; every other format keeps parallel probing.
            lock (WholeReadGate)
            {
                using var image = Read(path);
                return new PixelSize((int)image.Width, (int)image.Height);
            }
        }

        var width = (int)info.Width;
        var height = (int)info.Height;
        // For example, a 4000 × 3000 header with RightTop orientation reports 3000 × 4000, which
        // is what Read produces after AutoOrient.
        return IsTurnedSideways(info.Orientation) ? new PixelSize(height, width) : new PixelSize(width, height);
    }

    private static MagickImageInfo ReadInfo(string path)
    {
        var head = ReadJpegHead(path);
        if (head is not null)
        {
            try
            {
                // If the leading bytes are not enough to parse, the exception is ignored and the
                // whole file is probed instead.
                return new MagickImageInfo(head);
            }
            catch (MagickException)
            {
            }
        }
        return new MagickImageInfo(path);
    }

    private static byte[]? ReadJpegHead(string path)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        // A file shorter than JpegHeadBytes is read whole; the sharing flags let the probe open
        // files that other processes hold open for writing or deletion.
        var bytes = new byte[(int)Math.Min(JoinConstants.Imaging.JpegHeadBytes, stream.Length)];
        stream.ReadExactly(bytes);
        return bytes.AsSpan().StartsWith(JpegSignature) ? bytes : null;
    }

    internal static MagickReadSettings? ShrunkReadSettings(PixelSize source, PixelSize target, double margin)
    {
        var shorterSide = Math.Min(source.Width, source.Height);
        // Worked example with eight steps: shorter side 4000, target shorter side 500 and margin
        // 1.5 give wanted 750. One eighth gives 500, which is too small, and two eighths give
        // 1000, so the hint is 1000. Null means no fraction below full size is large enough, so
        // the image is decoded in full.
        var wanted = Math.Min(target.Width, target.Height) * margin;
        // libjpeg can decode at a whole number of eighths of the full size, which is faster.
        for (var fraction = 1; fraction < JoinConstants.Imaging.JpegDecodeSteps; fraction++)
        {
            var scaled = shorterSide * (double)fraction / JoinConstants.Imaging.JpegDecodeSteps;
            if (scaled >= wanted)
                return JpegSize((int)Math.Ceiling(scaled));
        }
        return null;
    }

    private static MagickReadSettings JpegSize(int side)
    {
        var settings = new MagickReadSettings();
        // A JPEG-specific define, so it only affects JPEG decoding.
        settings.SetDefine(MagickFormat.Jpeg, JoinConstants.Imaging.JpegSizeDefine, string.Format(JoinConstants.Imaging.JpegSizeFormat, side));
        return settings;
    }

    internal static MagickImage Read(string path, MagickReadSettings? settings = null)
    {
        var image = settings is null ? new MagickImage(path) : new MagickImage(path, settings);
        try
        {
            image.AutoOrient();
            ConvertToSrgb(image);
            return image;
        }
        catch
        {
            image.Dispose();
            throw;
        }
    }

    private static void ConvertToSrgb(MagickImage image)
    {
        var profile = image.GetColorProfile();
        // Transformed to sRGB only when the embedded profile's colour space matches the image's. A
        // failed transform is ignored, and the colour space is labelled sRGB either way.
        if (profile is not null && profile.ColorSpace == image.ColorSpace)
        {
            try
            {
                image.TransformColorSpace(ColorProfiles.SRGB);
            }
            catch (MagickException)
            {
            }
        }
        image.ColorSpace = ColorSpace.sRGB;
    }

    /// <summary>
    /// Used as the catch filter throughout, so only ImageMagick and file-system errors are handled
    /// and every other exception propagates.
    /// </summary>
    internal static bool IsImageFailure(Exception exception) => exception is MagickException || FileSystemFailure.Is(exception);

    private static bool HidesOrientationFromHeader(MagickFormat format) => format == MagickFormat.Heif;

    private static bool IsTurnedSideways(OrientationType orientation) =>
        orientation is OrientationType.RightTop or OrientationType.RightBottom or OrientationType.LeftTop or OrientationType.LeftBottom;
}
