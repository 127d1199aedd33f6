namespace JoinFine.Core.Layout;

public readonly record struct FitRule(FitMode Mode, int Length = 0)
{
    /// <summary>
    /// True only for FixedWidth and FixedHeight, the modes that carry a Length.
    /// </summary>
    public bool UsesLength => Mode is FitMode.FixedWidth or FitMode.FixedHeight;
}
