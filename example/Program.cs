using JoinFine.Core;
using JoinFine.Core.Imaging;
using JoinFine.Core.Layout;

// Joins the images among PATH... (files, or folders standing for the images in them) into OUTPUT,
// PER_ROW to a row, under a free name so that nothing is overwritten.
if (args.Length < 3 || OutputFormat.FromPath(args[0]) is null
    || !int.TryParse(args[1], out var perRow) || perRow < JoinConstants.Arrangement.MinPerRow)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- OUTPUT PER_ROW PATH...");
    return 2;
}

var extensions = OutputFormat.All.SelectMany(format => format.Extensions).ToArray();
var dropped = DroppedPaths.Expand(args[2..], extensions);
Console.WriteLine($"{dropped.EmptyDirectories} folder(s) held no image");

var sizes = ImageLoader.ReadSizes(dropped.Paths, ThreadCount.Max);
var readable = new List<string>();
for (var at = 0; at < sizes.Length; at++)
{
    if (sizes[at] is null)
        Console.WriteLine($"cannot read {dropped.Paths[at]}");
    else
        readable.Add(dropped.Paths[at]);
}
if (readable.Count == 0)
{
    Console.Error.WriteLine("no image to join");
    return 1;
}

var rows = RowArranger.Wrap(readable, perRow);
var output = Path.GetFullPath(args[0]);
var directory = Path.GetDirectoryName(output)!;
var name = OutputNames.FreeName(directory, Path.GetFileNameWithoutExtension(output));
output = Path.Combine(directory, name + Path.GetExtension(output));

try
{
    var layout = ImageJoiner.Join(rows, new FitRule(FitMode.ShrinkToSmallest), JoinConstants.Layout.DefaultGap, Rgb.White,
        output, JoinConstants.Imaging.DefaultQuality, new Progress(step => Console.WriteLine($"placed {step.Placed} of {step.Count}")));
    Console.WriteLine($"wrote {output}, {layout.Width}x{layout.Height}");
    return 0;
}
catch (JoinFailedException failed)
{
    Console.Error.WriteLine($"cannot join: {failed.FilePath}: {failed.Message}");
    return 1;
}
catch (JoinTooLargeException tooLarge)
{
    Console.Error.WriteLine($"cannot join: {tooLarge.Layout.Width}x{tooLarge.Layout.Height} is {tooLarge.Check} for {tooLarge.Format.Name}");
    return 1;
}

// Reports on the calling thread, so the lines come out in order, unlike Progress<T>'s posts to the
// pool.
sealed class Progress(Action<JoinProgress> report) : IProgress<JoinProgress>
{
    public void Report(JoinProgress value) => report(value);
}
