namespace JoinFine.Core.Layout;

public readonly record struct FitRule(FitMode Mode, int Length = 0)
{
    /// <summary>
    /// True only for TargetLength and MaximumLength, the modes that carry a Length.
    /// </summary>
    public bool UsesLength => Mode is FitMode.TargetLength or FitMode.MaximumLength;
}
