namespace JoinFine.Core.Layout;

/// <summary>
/// Where pictures go in the rows under consideration: the whole set in a single row, each picture
/// alone in its own row, or an exact set of rows, and where incoming and taken pictures fall within
/// them. None of it knows what a picture is or what path it was loaded from.
/// </summary>
public static class RowArranger
{
    /// <summary>
    /// Every item in a single row, in <paramref name="items"/>'s order.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<T>> SingleRow<T>(IReadOnlyList<T> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        // An empty list still needs perRow of at least 1, so Max keeps Wrap's check from throwing;
        // the result has no rows.
        return Wrap(items, Math.Max(JoinConstants.Arrangement.MinPerRow, items.Count));
    }

    /// <summary>
    /// Each item in a row of its own, with nothing wrapping to sit beside it, in
    /// <paramref name="items"/>'s order.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<T>> SingleColumn<T>(IReadOnlyList<T> items) => Wrap(items, 1);

    /// <summary>
    /// <paramref name="items"/> laid out in rows <paramref name="perRow"/> long, wrapping like
    /// reading lines: the last row holds what is left over, and items are never split between two
    /// rows.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<T>> Wrap<T>(IReadOnlyList<T> items, int perRow)
    {
        ArgumentNullException.ThrowIfNull(items);
        ArgumentOutOfRangeException.ThrowIfLessThan(perRow, JoinConstants.Arrangement.MinPerRow);

        // Chunk gives full rows and a shorter last one: 5 items at 2 per row give rows of 2, 2 and
        // 1.
        return new List<IReadOnlyList<T>>(items.Chunk(perRow));
    }

    /// <summary>
    /// <paramref name="items"/> appended to the last row of <paramref name="rows"/>, unless there is
    /// no row yet, in which case they form the first.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<T>> Append<T>(IReadOnlyList<IReadOnlyList<T>> rows, IReadOnlyList<T> items)
    {
        ArgumentNullException.ThrowIfNull(rows);
        ArgumentNullException.ThrowIfNull(items);

        if (items.Count == 0)
        {
            // Returns the same instance, so callers can see nothing changed.
            return rows;
        }

        if (rows.Count == 0)
        {
            return SingleRow(items);
        }

        var arrangement = new List<IReadOnlyList<T>>();
        // Every row but the last is shared as is; only the last is rebuilt.
        arrangement.AddRange(rows.Take(rows.Count - 1));

        arrangement.Add(rows[^1].Concat(items).ToArray());
        return arrangement;
    }

    /// <summary>
    /// <paramref name="rows"/> with the items in <paramref name="removed"/> taken out, and any row
    /// left empty dropped.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<T>> Remove<T>(
        IReadOnlyList<IReadOnlyList<T>> rows,
        IReadOnlySet<T> removed)
    {
        ArgumentNullException.ThrowIfNull(rows);
        ArgumentNullException.ThrowIfNull(removed);

        return new List<IReadOnlyList<T>>(WithoutEmptyRows(rows.Select(row => Keep(row, removed))));
    }

    private static List<T> Keep<T>(IReadOnlyList<T> row, IReadOnlySet<T> taken) =>
        row.Where(item => !taken.Contains(item)).ToList();

    private static IEnumerable<IReadOnlyList<T>> WithoutEmptyRows<T>(IEnumerable<IReadOnlyList<T>> rows) =>
        rows.Where(row => row.Count > 0);

    /// <summary>
    /// <paramref name="rows"/> with <paramref name="moved"/> taken out where they are and placed at
    /// <paramref name="target"/>: before the item now at <c>target.Index</c> within row
    /// <c>target.Row</c>, or into a row of their own at <c>target.Row</c> when
    /// <see cref="RowDropTarget.IsNewRow"/> is set, on the gap the mouse opens between two rows
    /// rather than inside one. Items between where they left and where they arrive close on their
    /// own, and a never-dropped item stays where it was in its row. Rows left empty are dropped.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="target"/> has a negative row or index, or <c>target.Row</c> is not a row in
    /// <paramref name="rows"/>, or, in an existing row, <c>target.Index</c> is not a position
    /// within it.
    /// </exception>
    public static IReadOnlyList<IReadOnlyList<T>> Move<T>(
        IReadOnlyList<IReadOnlyList<T>> rows,
        IReadOnlySet<T> moved,
        RowDropTarget target)
    {
        ArgumentNullException.ThrowIfNull(rows);
        ArgumentNullException.ThrowIfNull(moved);
        ArgumentOutOfRangeException.ThrowIfNegative(target.Row);
        ArgumentOutOfRangeException.ThrowIfNegative(target.Index);
        // A new row may go one past the last row, onto the end; an existing row must already
        // exist.
        ArgumentOutOfRangeException.ThrowIfGreaterThan(target.Row, target.IsNewRow ? rows.Count : rows.Count - 1);

        // Taken items keep their reading order across rows, whatever order the set holds them in.
        var taken = rows.SelectMany(row => row).Where(moved.Contains).ToList();

        if (taken.Count == 0)
        {
            // Returns the same instance when no moved item is present, so the target index is
            // never checked.
            return rows;
        }

        var arrangement = new List<List<T>>();

        for (var row = 0; row < rows.Count; row++)
        {
            var items = Keep(rows[row], moved);

            if (target.IsNewRow)
            {
                if (row == target.Row)
                {
                    // The new row is added before this row's own items, so it lands above the row
                    // at target.Row.
                    arrangement.Add(taken);
                }
            }
            else if (row == target.Row)
            {
                // The index counts positions in the row before removal, so the end of the row is
                // allowed.
                ArgumentOutOfRangeException.ThrowIfGreaterThan(target.Index, rows[row].Count);
                // Counts only the staying items before the index, converting a position in the old
                // row to one in the row with moved items taken out: index 3 in [a,m,b,c] with m
                // moved inserts at 2.
                items.InsertRange(rows[row].Take(target.Index).Count(item => !moved.Contains(item)), taken);
            }

            arrangement.Add(items);
        }

        // Appending after the last row is the one case the loop never reaches.
        if (target.IsNewRow && target.Row == rows.Count)
        {
            arrangement.Add(taken);
        }

        // Rows emptied by taking out moved items are dropped only after insertion, so target.Row
        // still refers to the row before the move.
        return new List<IReadOnlyList<T>>(WithoutEmptyRows(arrangement));
    }
}
