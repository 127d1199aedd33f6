namespace JoinFine.Core.Layout;

/// <summary>
/// Where moved pictures land: before the item at Index within row Row, or, when IsNewRow is set,
/// in a row of their own at Row, on the gap between two rows.
/// </summary>
public readonly record struct RowDropTarget(int Row, int Index, bool IsNewRow);
