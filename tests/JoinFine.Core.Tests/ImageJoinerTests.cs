/*
 * Runs ImageJoiner.Join on small images written to a temporary folder and checks the written file,
 * the returned layout and the progress reports. It covers a worked layout with gap and fill
 * colour, each kind of refusal the joiner throws, cancelling between placements, and every output
 * format. Steps records each report and then runs OnReport, so a test can act at a chosen point of
 * the join.
 */
using ImageMagick;
using JoinFine.Core.Imaging;
using JoinFine.Core.Layout;

namespace JoinFine.Core.Tests;

public class ImageJoinerTests
{
    private sealed class Steps : IProgress<JoinProgress>
    {
        public List<JoinProgress> Seen { get; } = [];
        public Action? OnReport { get; init; }

        public void Report(JoinProgress value)
        {
            Seen.Add(value);
            // Runs after the report is stored, so a cancel made here still leaves that report in
            // Seen.
            OnReport?.Invoke();
        }
    }

    private static (byte R, byte G, byte B) ColorAt(MagickImage image, int x, int y)
    {
        var color = image.GetPixels().GetPixel(x, y).ToColor()!;
        return (color.R, color.G, color.B);
    }

    [Fact]
    public void JoinsRowsWithGapAndBlankColor()
    {
        using var folder = new TempFolder();
        IReadOnlyList<IReadOnlyList<string>> rows =
        [
            [folder.Image("a.png", 40, 20, "red"), folder.Image("b.jpg", 30, 30, "lime")],
            [folder.Image("c.png", 10, 20, "blue")],
        ];
        var steps = new Steps();
        var output = folder.File("out.png");

        // The smallest height, 20, is the common side, so a becomes 40x20, b 20x20 and c 10x20;
        // with a gap of 4, row 0 spans 40+4+20=64 and row 1 starts at y 24 and ends at 44.
        var layout = ImageJoiner.Join(rows, new FitRule(FitMode.ShrinkToSmallest), 4, new Rgb(255, 255, 0), output, 90, steps, 2);

        using var written = new MagickImage(output);
        Assert.Equal((64u, 44u), (written.Width, written.Height));
        Assert.Equal((64, 44), (layout.Width, layout.Height));
        Assert.Equal(((byte)255, (byte)0, (byte)0), ColorAt(written, 20, 10));
        // The JPEG tile is lossy, so its lime is checked within a margin rather than exactly.
        var jpeg = ColorAt(written, 54, 10);
        Assert.True(jpeg.R < 20 && jpeg.G > 235 && jpeg.B < 20, $"{jpeg}");
        Assert.Equal(((byte)0, (byte)0, (byte)255), ColorAt(written, 5, 34));
        // (42,10) falls in the gap between a and b, and (30,34) lies right of c in the shorter
        // second row; both show the blank colour.
        Assert.Equal(((byte)255, (byte)255, (byte)0), ColorAt(written, 42, 10));
        Assert.Equal(((byte)255, (byte)255, (byte)0), ColorAt(written, 30, 34));
        Assert.Equal([new(1, 3), new(2, 3), new(3, 3)], steps.Seen);
    }

    [Fact]
    public void RefusesWhatItCannotJoin()
    {
        using var folder = new TempFolder();
        var wide = folder.Image("wide.png", 100, 1);
        IReadOnlyList<IReadOnlyList<string>> rows = [[wide]];

        Assert.Throws<ArgumentException>(() =>
            ImageJoiner.Join(rows, new FitRule(FitMode.ShrinkToSmallest), 0, null, folder.File("out.txt"), 90));

        // At a fixed height of 200 the 100x1 picture becomes 20000x200, past the longest WebP
        // side; at height 2000 it becomes 200000x2000, which PNG refuses for its pixel count.
        var tooLong = Assert.Throws<JoinTooLargeException>(() =>
            ImageJoiner.Join(rows, new FitRule(FitMode.FixedHeight, 200), 0, null, folder.File("out.webp"), 90));
        Assert.Equal((SizeCheck.SideTooLong, 20000, 200), (tooLong.Check, tooLong.Layout.Width, tooLong.Layout.Height));
        var tooMany = Assert.Throws<JoinTooLargeException>(() =>
            ImageJoiner.Join(rows, new FitRule(FitMode.FixedHeight, 2000), 0, null, folder.File("out.png"), 90));
        Assert.Equal(SizeCheck.TooManyPixels, tooMany.Check);

        // A text file named as a PNG fails to read, and the exception names that file.
        var text = folder.Text("notes.png");
        var failed = Assert.Throws<JoinFailedException>(() =>
            ImageJoiner.Join([[wide, text]], new FitRule(FitMode.ShrinkToSmallest), 0, null, folder.File("out.png"), 90));
        Assert.Equal(text, failed.FilePath);

        using var cancel = new CancellationTokenSource();
        // Cancelling from the first report stops the join before a second picture is placed.
        var steps = new Steps { OnReport = cancel.Cancel };
        Assert.ThrowsAny<OperationCanceledException>(() => ImageJoiner.Join([[wide, wide, wide]],
            new FitRule(FitMode.ShrinkToSmallest), 0, null, folder.File("out.png"), 90, steps, 1, cancel.Token));
        Assert.Single(steps.Seen);
        // Only the two inputs remain, so no refused, failed or cancelled join left an output file.
        Assert.Equal(["notes.png", "wide.png"], Directory.GetFiles(folder.Path).Select(Path.GetFileName).Order());
    }

    public static TheoryData<string> Formats() => [.. OutputFormat.All.Select(format => format.Name)];

    [Theory]
    [MemberData(nameof(Formats))]
    public void WritesEveryFormat(string name)
    {
        using var folder = new TempFolder();
        var format = OutputFormat.FromName(name)!;
        var output = folder.File("out" + format.Extensions[0]);

        // At height 12 the 16x8 picture becomes 24x12 and the 8x8 one 12x12, so with a gap of 2
        // the width is 24+2+12=38.
        var layout = ImageJoiner.Join([[folder.Image("a.png", 16, 8), folder.Image("b.png", 8, 8, "blue")]],
            new FitRule(FitMode.FixedHeight, 12), 2, null, output, 80);

        Assert.Equal(OutputFormat.FromPath(output), format);
        using var written = new MagickImage(output);
        Assert.Equal((38u, 12u), (written.Width, written.Height));
        Assert.Equal((38, 12), (layout.Width, layout.Height));
    }
}
