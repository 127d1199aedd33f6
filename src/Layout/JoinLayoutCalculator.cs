namespace JoinFine.Core.Layout;

/// <summary>
/// Works out where each picture goes: every picture keeps its aspect ratio and shares one side
/// with the rest, as the fit rule says, rows go top to bottom and pictures left to right.
/// </summary>
public static class JoinLayoutCalculator
{
    /// <summary>
    /// The layout of <paramref name="rows"/>, <paramref name="gap"/> pixels apart between pictures
    /// and between rows, with no gap on the outer edges. Each picture sits at the top of its row,
    /// a row is as tall as its tallest picture, and placements come in reading order.
    /// </summary>
    public static JoinLayout Calculate(IReadOnlyList<IReadOnlyList<PixelSize>> rows, FitRule fit, int gap)
    {
        ArgumentNullException.ThrowIfNull(rows);

        var all = rows.SelectMany(row => row);
        // The side every picture shares: a height, except in FixedWidth where it is the width.
        var common = fit.Mode switch
        {
            FitMode.ShrinkToSmallest => all.Min(size => size.Height),
            FitMode.EnlargeToLargest => all.Max(size => size.Height),
            _ => fit.Length,
        };

        var placements = new List<ImagePlacement>();
        var width = 0;
        var y = 0;

        for (var row = 0; row < rows.Count; row++)
        {
            var x = 0;
            var rowHeight = 0;

            for (var index = 0; index < rows[row].Count; index++)
            {
                var size = Fit(rows[row][index], fit.Mode, common);
                placements.Add(new ImagePlacement(row, index, x, y, size.Width, size.Height));
                x += size.Width + gap;
                rowHeight = Math.Max(rowHeight, size.Height);
            }

            // The last picture's gap is taken back, since there is none on the outer edge.
            width = Math.Max(width, x - gap);
            y += rowHeight + gap;
        }

        return new JoinLayout(
            Math.Max(JoinConstants.Layout.MinPixels, width),
            Math.Max(JoinConstants.Layout.MinPixels, y - gap),
            placements);
    }

    private static PixelSize Fit(PixelSize size, FitMode mode, int common)
    {
        if (mode == FitMode.FixedWidth)
            return new PixelSize(common, Side(common / size.AspectRatio));

        return new PixelSize(Side(common * size.AspectRatio), common);
    }

    private static int Side(double length) => Math.Max(JoinConstants.Layout.MinPixels, Pixels.RoundToInt(length));
}
