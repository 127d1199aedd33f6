/*
 * Checks the imaging helpers: expanding dropped paths, reading sizes and thumbnails, choosing
 * output formats, finding an unused output name and the thread counts offered. TempFolder's Text
 * writes a file that is no image, whatever its name.
 */
using ImageMagick;
using JoinFine.Core.Imaging;
using JoinFine.Core.Layout;

namespace JoinFine.Core.Tests;

public class ImagingTests
{
    [Fact]
    public void ExpandsDroppedFolders()
    {
        using var folder = new TempFolder();
        // Creates images/sub and keeps the path of images, so the subfolder holds a PNG that the
        // expansion does not reach.
        var images = Directory.CreateDirectory(folder.File("images/sub")).Parent!.FullName;
        folder.Text("images/a.png");
        folder.Text("images/b.JPG");
        folder.Text("images/c.txt");
        folder.Text("images/sub/d.png");
        var empty = Directory.CreateDirectory(folder.File("empty")).FullName;
        var file = folder.Text("notes.txt");
        var missing = folder.File("missing");

        // Matching goes by extension and ignores case, so text files named .png and .JPG count;
        // the plain file and the missing path follow the folder's images unchanged.
        var dropped = DroppedPaths.Expand([images, file, missing, empty], [".png", ".jpg"]);

        Assert.Equal(["a.png", "b.JPG"], dropped.Paths.Take(2).Select(Path.GetFileName).Order());
        Assert.Equal([file, missing], dropped.Paths.Skip(2));
        // Only the empty folder counts, since images held matches and the missing path is no
        // directory.
        Assert.Equal(1, dropped.EmptyDirectories);
    }

    [Fact]
    public void ReadsSizesTurnedAsTheCameraMeant()
    {
        using var folder = new TempFolder();
        var turned = folder.File("turned.jpg");
        using (var image = new MagickImage(MagickColors.Red, 30, 20))
        {
            var exif = new ExifProfile();
            // Orientation 6 turns the stored 30x20 picture on its side, so its size reads as
            // 20x30.
            exif.SetValue(ExifTag.Orientation, (ushort)6);
            image.SetProfile(exif);
            image.Orientation = OrientationType.RightTop;
            image.Write(turned);
        }
        string[] paths = [folder.Image("a.jpg", 30, 20), folder.Image("b.png", 10, 40), turned, folder.Text("c.png"), folder.File("gone.png")];

        var sizes = ImageLoader.ReadSizes(paths, 2);

        // Sizes come back in input order, with null for the text file and the missing one.
        Assert.Equal([new PixelSize(30, 20), new PixelSize(10, 40), new PixelSize(20, 30), null, null], sizes);
        Assert.False(ImageLoader.TryReadSize(paths[3], out _));
    }

    [Fact]
    public void MakesThumbnailsAsBgraPixels()
    {
        using var folder = new TempFolder();
        var large = new PixelSize(400, 200);

        // With 50 as the bound, 400x200 becomes 100x50, keeping its 2:1 shape; 40x20 already fits
        // and keeps its size.
        var thumbnail = ImageLoader.TryReadThumbnail(folder.Image("large.png", 400, 200), large, 50)!;

        Assert.Equal((100, 50), (thumbnail.Width, thumbnail.Height));
        Assert.Equal(thumbnail.Stride * thumbnail.Height, thumbnail.Pixels.Length);
        // The first pixel is opaque red, stored blue, green, red, alpha.
        Assert.Equal([0, 0, 255, 255], thumbnail.Pixels[..4]);
        Assert.Equal(100 * 50, ImageLoader.ThumbnailPixels(large, 50));
        var small = ImageLoader.TryReadThumbnail(folder.Image("small.png", 40, 20), new PixelSize(40, 20), 50)!;
        Assert.Equal((40, 20), (small.Width, small.Height));
        Assert.Null(ImageLoader.TryReadThumbnail(folder.Text("c.png"), large, 50));
    }

    [Fact]
    public void PicksOutputFormats()
    {
        Assert.Equal("JPEG", OutputFormat.FromPath("a/b.JPEG")?.Name);
        Assert.Null(OutputFormat.FromPath("b.txt"));
        Assert.Equal("JPEG XL", OutputFormat.FromName("JPEG XL")?.Name);
        Assert.Null(OutputFormat.FromName("webp"));
        var webP = OutputFormat.FromName("WebP")!;
        Assert.Equal(SizeCheck.Ok, webP.CheckSize(new JoinLayout(16383, 10, [])));
        Assert.Equal(SizeCheck.SideTooLong, webP.CheckSize(new JoinLayout(16384, 10, [])));
        // 15000x15000 keeps each side within the WebP limit but holds too many pixels in all.
        Assert.Equal(SizeCheck.TooManyPixels, webP.CheckSize(new JoinLayout(15000, 15000, [])));
    }

    [Fact]
    public void FindsAFreeOutputName()
    {
        using var folder = new TempFolder();
        folder.Text("a.png");

        // a.png makes a taken, so the free name carries (2); b is free and comes back as given.
        Assert.Equal("a (2)", OutputNames.FreeName(folder.Path, "a"));
        Assert.Equal("b", OutputNames.FreeName(folder.Path, "b"));
    }

    [Fact]
    public void OffersAndHoldsThreadCounts()
    {
        Assert.Equal([1, 2, 3, 4, 5, 6], ThreadCount.OptionsFor(6));
        var options = ThreadCount.OptionsFor(12);
        // For 12 the options are the powers of two below it and 12 itself; for 6 every count from
        // 1 is offered.
        Assert.Equal([1, 2, 4, 8, 12], options);
        // Snap moves 7 down to 4 rather than up to the nearer 8, and takes 0 and 99 to the ends.
        Assert.Equal([4, 1, 12], new[] { 7, 0, 99 }.Select(threads => ThreadCount.Snap(threads, options)));
        Assert.Equal([1, ThreadCount.Max], new[] { 0, ThreadCount.Max + 1 }.Select(ThreadCount.Clamp));
        Assert.Equal(ThreadCount.Max, ThreadCount.Options[^1]);
    }
}
