using JoinFine.Core.Layout;

namespace JoinFine.Core.Imaging;

/// <summary>
/// One image to place: its file, the size read from it and where it goes.
/// </summary>
internal sealed record ImageRequest(string Path, PixelSize Source, ImagePlacement Placement)
{
    /// <summary>
    /// The pixels held while it is prepared: the source and its placed size together.
    /// </summary>
    public long Pixels => HeldPixels.Of(Source, new PixelSize(Placement.Width, Placement.Height));
}
