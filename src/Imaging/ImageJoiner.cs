/*
 * Joins a grid of image files into one saved image. It reads every file's displayed size, has the
 * layout calculator turn those sizes into placements, and refuses layouts that the output format
 * rejects before any canvas is allocated. Each placement is then decoded at a reduced scale where
 * possible, resized to its exact box and composited onto the canvas, with progress reported after
 * each one. The canvas is written to a temporary file that replaces the output only after a
 * complete, uncancelled write. The ImageMagick thread limit given by the caller stays in force for
 * the whole call and is restored when it returns.
 */
using ImageMagick;
using JoinFine.Core.Layout;

namespace JoinFine.Core.Imaging;

public static class ImageJoiner
{
    /// <summary>
    /// Placements address the input as rows[Row][Index], so every placement's Row and Index must be
    /// valid in rows; an output path whose extension OutputFormat does not recognise throws
    /// ArgumentException.
    /// </summary>
    public static JoinLayout Join(IReadOnlyList<IReadOnlyList<string>> rows, FitRule fit, int gap, Rgb? blankColor, string outputPath,
        int quality, IProgress<JoinProgress>? progress = null, int? threads = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(rows);
        ArgumentException.ThrowIfNullOrEmpty(outputPath);
        var format = OutputFormat.FromPath(outputPath) ?? throw new ArgumentException(null, nameof(outputPath));
        var limit = ThreadCount.Clamp(threads ?? ThreadCount.Max);
        // Disposed at the end of the method, after Save, so the limit also covers encoding.
        using var work = MagickThreads.Working(limit);
        // Sizes are read one file at a time before any decoding, and cancellation is checked
        // before each file; the nested lists mirror rows, so one placement indexes both.
        var sizes = rows.Select(row => row.Select(path => ReadSize(path, cancellationToken)).ToList()).ToList();
        var layout = JoinLayoutCalculator.Calculate(sizes, fit, gap);
        var check = format.CheckSize(layout);
        if (check != SizeCheck.Ok)
            throw new JoinTooLargeException(check, format, layout);
        var requests = layout.Placements.Select(placement => new ImageRequest(
            rows[placement.Row][placement.Index], sizes[placement.Row][placement.Index], placement)).ToList();
        // With no blank colour, uncovered gaps stay transparent, which Save later keeps or
        // flattens.
        using var canvas = CreateCanvas(layout, blankColor, outputPath);
        // The callback reports index + 1, so after the first placement of N the progress reads 1
        // of N.
        PreparedImages.ForEachInOrder(requests, limit, Prepare, (index, image) =>
        {
            Place(canvas, image, requests[index]);
            progress?.Report(new JoinProgress(index + 1, requests.Count));
        }, cancellationToken);
        Save(canvas, format, outputPath, quality, cancellationToken);
        return layout;
    }

    private static MagickImage CreateCanvas(JoinLayout layout, Rgb? blankColor, string outputPath)
    {
        var color = blankColor is { } c ? new MagickColor(c.R, c.G, c.B) : MagickColors.Transparent;
        try
        {
            return new MagickImage(color, (uint)layout.Width, (uint)layout.Height);
        }
        catch (Exception e) when (ImageLoader.IsImageFailure(e))
        {
            throw new JoinFailedException(outputPath, e);
        }
    }

    private static PixelSize ReadSize(string path, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            return ImageLoader.ReadSize(path);
        }
        catch (Exception e) when (ImageLoader.IsImageFailure(e))
        {
            throw new JoinFailedException(path, e);
        }
    }

    private static MagickImage Prepare(ImageRequest request)
    {
        try
        {
            var target = new PixelSize(request.Placement.Width, request.Placement.Height);
            // The shrunken decode is followed by a resize that ignores aspect ratio, so the result
            // fills the placement box exactly even when the box's proportions differ slightly from
            // the source.
            var image = ImageLoader.Read(request.Path, ImageLoader.ShrunkReadSettings(request.Source, target, JoinConstants.Imaging.JoinJpegDecodeMargin));
            try
            {
                image.Resize(new MagickGeometry((uint)request.Placement.Width, (uint)request.Placement.Height) { IgnoreAspectRatio = true });
                return image;
            }
            catch
            {
                // Disposed before rethrowing so a failed resize does not leak the decoded image.
                image.Dispose();
                throw;
            }
        }
        catch (Exception e) when (ImageLoader.IsImageFailure(e))
        {
            throw new JoinFailedException(request.Path, e);
        }
    }

    private static void Place(MagickImage canvas, MagickImage image, ImageRequest request)
    {
        try
        {
            // Over blends transparent pixels onto the blank background; opaque images use Copy,
            // which overwrites the area directly.
            canvas.Composite(image, request.Placement.X, request.Placement.Y,
                image.HasAlpha ? CompositeOperator.Over : CompositeOperator.Copy);
        }
        catch (Exception e) when (ImageLoader.IsImageFailure(e))
        {
            throw new JoinFailedException(request.Path, e);
        }
    }

    internal static void Save(MagickImage canvas, OutputFormat format, string outputPath, int quality,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // An opaque canvas drops its alpha channel. A transparent canvas saved to a format
            // without alpha is flattened onto white, not onto the blank colour.
            if (canvas.IsOpaque)
                canvas.Alpha(AlphaOption.Off);
            else if (!format.SupportsAlpha)
            {
                canvas.BackgroundColor = MagickColors.White;
                canvas.Alpha(AlphaOption.Remove);
            }
            Write(canvas, format, outputPath, quality, cancellationToken);
        }
        catch (Exception e) when (ImageLoader.IsImageFailure(e))
        {
            // When the failure came during cancellation, the cancellation exception is thrown
            // instead of JoinFailedException.
            cancellationToken.ThrowIfCancellationRequested();
            throw new JoinFailedException(outputPath, e);
        }
    }

    private static void Write(MagickImage canvas, OutputFormat format, string outputPath, int quality, CancellationToken cancellationToken)
    {
        // The temporary file sits beside the output with a random middle part, for example
        // "out.png.k3f9x2qa.tmp".
        var temporaryPath = $"{outputPath}.{Path.GetFileNameWithoutExtension(Path.GetRandomFileName())}.tmp";
        try
        {
            // CreateNew fails rather than overwriting an existing file with the same name.
            using (var stream = new FileStream(temporaryPath, FileMode.CreateNew, FileAccess.ReadWrite))
                format.Write(canvas, stream, quality, cancellationToken);
            // Checked after writing so a cancelled save never replaces the existing output.
            cancellationToken.ThrowIfCancellationRequested();
            File.Move(temporaryPath, outputPath, overwrite: true);
        }
        catch
        {
            try
            {
                // A file-system error during cleanup is swallowed so the original exception is the
                // one rethrown.
                File.Delete(temporaryPath);
            }
            catch (Exception cleanup) when (FileSystemFailure.Is(cleanup))
            {
            }
            throw;
        }
    }
}
