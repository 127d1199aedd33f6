namespace JoinFine.Core.Layout;

/// <summary>
/// Whole-pixel arithmetic. Keeping the rounding in one place is what keeps the boundaries between
/// cells agreeing on exact pixel edges instead of drifting by a fraction of a pixel each.
/// </summary>
public static class Pixels
{
    /// <summary>
    /// Rounds halves away from zero, so 2.5 becomes 3 and -2.5 becomes -3, unlike the default
    /// banker's rounding that gives 2.
    /// </summary>
    private static double Round(double value) => Math.Round(value, JoinConstants.Layout.PixelRounding);

    public static int RoundToInt(double value) => (int)Round(value);
}
