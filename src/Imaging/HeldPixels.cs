using JoinFine.Core.Layout;

namespace JoinFine.Core.Imaging;

/// <summary>
/// What a drop may still add to the pictures already held, measured in pixels rather than in
/// pictures, so what is already held and what a drop arrives with are one sum against one
/// ceiling.
/// </summary>
/// <remarks>
/// The ceiling is a fixed count of pixels, two hundred megapixels. The first picture is held
/// whatever it weighs.
/// </remarks>
public static class HeldPixels
{
    /// <summary>
    /// The pixel counts of <paramref name="source"/> and <paramref name="target"/> added together.
    /// </summary>
    public static long Of(PixelSize source, PixelSize target) =>
        (long)source.Width * source.Height + (long)target.Width * target.Height;

    /// <summary>
    /// Whether a picture <paramref name="pixels"/> big may be held while <paramref name="heldCount"/>
    /// pictures weighing <paramref name="heldPixels"/> combined are already held, against the
    /// ceiling over them.
    /// </summary>
    public static bool CanHold(int heldCount, long heldPixels, long pixels) =>
        heldCount == 0 || heldPixels + pixels <= JoinConstants.Imaging.MaxHeldPixels;
}
