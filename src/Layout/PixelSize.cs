namespace JoinFine.Core.Layout;

/// <summary>
/// A size in whole pixels.
/// </summary>
public readonly record struct PixelSize(int Width, int Height)
{
    /// <summary>
    /// Width over height, so a height times this gives the width that keeps the shape.
    /// </summary>
    public double AspectRatio => (double)Width / Height;
}
