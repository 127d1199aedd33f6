namespace JoinFine.Core.Layout;

/// <summary>
/// Matches each new row to the old row most of whose pictures it still holds, so work keyed to
/// these rows outlives the change instead of starting over. Row indexes do not: removing one row
/// shifts every row below it.
/// </summary>
public static class RowReuse
{
    /// <summary>
    /// For each row of <paramref name="newRows"/>, the index of the old row it continues, or none
    /// where it is new. A new row continues an old row when the two share more than half of the
    /// larger of them, so no old row is continued by more than one new row.
    /// </summary>
    public static IReadOnlyList<int?> Match<T>(IReadOnlyList<IReadOnlyList<T>> oldRows, IReadOnlyList<IReadOnlyList<T>> newRows)
    {
        ArgumentNullException.ThrowIfNull(oldRows);
        ArgumentNullException.ThrowIfNull(newRows);

        var rowOf = new Dictionary<T, int>();

        for (var row = 0; row < oldRows.Count; row++)
        {
            foreach (var item in oldRows[row])
            {
                // An item in several old rows counts only for the last of them.
                rowOf[item] = row;
            }
        }

        var matched = new int?[newRows.Count];
        var shared = new Dictionary<int, int>();

        for (var row = 0; row < newRows.Count; row++)
        {
            var newRow = newRows[row];
            shared.Clear();

            foreach (var item in newRow)
            {
                if (rowOf.TryGetValue(item, out var from))
                {
                    // Counts, per old row, how many of this new row's items came from it.
                    shared[from] = shared.GetValueOrDefault(from) + 1;
                }
            }

            foreach (var (from, count) in shared)
            {
                // More than half of the larger row can be true of at most one old row and one new
                // row, since two candidates would need more than all the shared items; the break
                // just stops the search.
                if (count * 2 > Math.Max(oldRows[from].Count, newRow.Count))
                {
                    matched[row] = from;
                    break;
                }
            }
        }

        return matched;
    }
}
