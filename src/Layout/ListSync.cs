namespace JoinFine.Core.Layout;

/// <summary>
/// Edits a list so its contents end up equal to a target arrangement, keeping any item the two
/// agree on in place. An item still wanted is never removed and reinserted, because anything held
/// on it, such as a scroll position, belongs to the item rather than to where it sits.
/// </summary>
public static class ListSync
{
    /// <summary>
    /// Makes <paramref name="list"/> hold the same items, equal and in the same order, as
    /// <paramref name="target"/>. Where the two already agree the item keeps its place; where they
    /// do not, the item is removed and inserted, so anything held on it lets go of it.
    /// </summary>
    /// <typeparam name="T">
    /// The item being arranged. Equality tells the two arrangements' agreeing items apart from a
    /// different item taking its place.
    /// </typeparam>
    public static void SyncTo<T>(IList<T> list, IReadOnlyList<T> target)
    {
        ArgumentNullException.ThrowIfNull(list);
        ArgumentNullException.ThrowIfNull(target);

        // Marks the longest run of items already in target order; only those survive, so the
        // fewest items are removed and reinserted.
        var stillWanted = Kept(list, target);

        if (Array.TrueForAll(stillWanted, keep => !keep))
        {
            list.Clear();
        }
        else
        {
            // Removes from the back so earlier indexes stay valid while later items go.
            for (var at = stillWanted.Length - 1; at >= 0; at--)
            {
                if (!stillWanted[at])
                {
                    list.RemoveAt(at);
                }
            }
        }

        var comparer = EqualityComparer<T>.Default;

        for (var at = 0; at < target.Count; at++)
        {
            // After removals the kept items are in target order, so each mismatch at a position is
            // an item to insert there; kept items shift right until their own position comes up.
            if (at >= list.Count || !comparer.Equals(list[at], target[at]))
            {
                list.Insert(at, target[at]);
            }
        }
    }

    /// <summary>
    /// The largest set of items from <paramref name="list"/> that already stand in the same order
    /// as in <paramref name="target"/>, marked by their position in <paramref name="list"/>.
    /// </summary>
    private static bool[] Kept<T>(IList<T> list, IReadOnlyList<T> target)
    {
        // With duplicate items the last position in target wins, so equal items map to one desired
        // index.
        var desired = new Dictionary<T, int>(target.Count);

        for (var at = 0; at < target.Count; at++)
        {
            desired[target[at]] = at;
        }

        var kept = new List<int>();
        var desiredIndexes = new int[list.Count];
        var predecessors = new int[list.Count];

        for (var at = 0; at < list.Count; at++)
        {
            predecessors[at] = -1;

            // Items absent from target can never be kept and get no predecessor.
            if (!desired.TryGetValue(list[at], out var position))
            {
                desiredIndexes[at] = -1;
                continue;
            }

            desiredIndexes[at] = position;

            // Binary search over kept, which holds for each run length the list index ending the
            // run with the smallest desired index; those desired indexes rise strictly, so the
            // search finds the first not below position.
            var low = 0;
            var high = kept.Count;

            while (low < high)
            {
                var middle = (low + high) / 2;

                // Strictly less, so an equal desired index replaces rather than extends, and a
                // kept run never repeats a target position.
                if (desiredIndexes[kept[middle]] < position)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }

            if (low > 0)
            {
                // Records the run this item extends, so the whole run can be walked back from its
                // last item.
                predecessors[at] = kept[low - 1];
            }

            if (low == kept.Count)
            {
                kept.Add(at);
            }
            else
            {
                kept[low] = at;
            }
        }

        var stillWanted = new bool[list.Count];
        // Walks back from the end of the longest run; an empty or wholly unwanted list yields all
        // false.
        var chain = kept.Count > 0 ? kept[^1] : -1;

        while (chain >= 0)
        {
            stillWanted[chain] = true;
            chain = predecessors[chain];
        }

        return stillWanted;
    }
}
