/*
 * Checks the layout on the pictures a row holds and the row editing around it: the placements each
 * fit mode gives, wrapping and editing rows, moves to a drop target, matching new rows to old ones
 * and syncing a list. Rows parses and Show prints items with | between rows.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using JoinFine.Core.Layout;

namespace JoinFine.Core.Tests;

public class LayoutTests
{
    private static string Show<T>(IReadOnlyList<IReadOnlyList<T>> rows) => string.Join("|", rows.Select(row => string.Concat(row)));

    private static IReadOnlyList<IReadOnlyList<char>> Rows(string shown) =>
        [.. shown.Split('|').Select(row => (IReadOnlyList<char>)row.ToArray())];

    /// <summary>
    /// Sizes 40x20, 30x30 and 10x20, gap 2: shrinking shares height 20, enlarging 30; a fixed
    /// height of 5 makes the 10x20 picture 2.5 wide, rounded to 3; a fixed width of 30 makes it 60
    /// tall.
    /// </summary>
    [Theory]
    [InlineData(FitMode.ShrinkToSmallest, 0, "62x42 0,0,40,20 42,0,20,20 0,22,10,20")]
    [InlineData(FitMode.EnlargeToLargest, 0, "92x62 0,0,60,30 62,0,30,30 0,32,15,30")]
    [InlineData(FitMode.FixedHeight, 5, "17x12 0,0,10,5 12,0,5,5 0,7,3,5")]
    [InlineData(FitMode.FixedWidth, 30, "62x92 0,0,30,15 32,0,30,30 0,32,30,60")]
    public void CalculatesEachFitMode(FitMode mode, int length, string expected)
    {
        IReadOnlyList<IReadOnlyList<PixelSize>> rows = [[new(40, 20), new(30, 30)], [new(10, 20)]];

        var fit = new FitRule(mode, length);
        var layout = JoinLayoutCalculator.Calculate(rows, fit, 2);

        var shown = string.Join(" ", layout.Placements.Select(p => $"{p.X},{p.Y},{p.Width},{p.Height}"));
        Assert.Equal(expected, $"{layout.Width}x{layout.Height} {shown}");
        Assert.Equal([(0, 0), (0, 1), (1, 0)], layout.Placements.Select(p => (p.Row, p.Index)));
        Assert.Equal(length != 0, fit.UsesLength);
    }

    [Fact]
    public void ArrangesRows()
    {
        var rows = RowArranger.Wrap("abcde".ToArray(), 2);
        Assert.Equal("ab|cd|e", Show(rows));
        Assert.Equal("abc", Show(RowArranger.SingleRow("abc".ToArray())));
        Assert.Equal("a|b", Show(RowArranger.SingleColumn("ab".ToArray())));
        // Append adds to the last row without wrapping it, so e grows to efg.
        Assert.Equal("ab|cd|efg", Show(RowArranger.Append(rows, "fg".ToArray())));
        Assert.Equal("fg", Show(RowArranger.Append([], "fg".ToArray())));
        // Removing the only item of a row drops the row too.
        Assert.Equal("a|cd", Show(RowArranger.Remove(rows, new HashSet<char> { 'b', 'e' })));
    }

    /// <summary>
    /// Index counts items as they stand before the move, moved items keep their old order, and a
    /// new row at the row count goes after the last row.
    /// </summary>
    [Theory]
    [InlineData("amb|cd", "m", 0, 3, false, "abm|cd")]
    [InlineData("amb|cd", "bm", 1, 1, false, "a|cmbd")]
    [InlineData("ab|cd", "d", 0, 0, true, "d|ab|c")]
    [InlineData("ab|cd", "a", 2, 0, true, "b|cd|a")]
    public void MovesItems(string before, string moved, int row, int index, bool isNewRow, string after)
    {
        var rows = RowArranger.Move(Rows(before), moved.ToHashSet(), new RowDropTarget(row, index, isNewRow));

        Assert.Equal(after, Show(rows));
    }

    [Theory]
    [InlineData(2, 0, false)]
    [InlineData(3, 0, true)]
    [InlineData(0, 3, false)]
    [InlineData(-1, 0, true)]
    public void RefusesMovesOutOfRange(int row, int index, bool isNewRow)
    {
        // With two rows, a new row may go at 0 to 2 and an item at 0 to a row's length; anything
        // past those is refused.
        Assert.Throws<ArgumentOutOfRangeException>(() =>
            RowArranger.Move(Rows("ab|cd"), new HashSet<char> { 'a' }, new RowDropTarget(row, index, isNewRow)));
    }

    [Fact]
    public void MatchesRowsToTheOldRowsTheyContinue()
    {
        // A new row gets the index of an old row whose items it starts with or that start it, as
        // ab with abc and fgy with fg, and null otherwise.
        Assert.Equal([0, null, 2, null], RowReuse.Match(Rows("abc|de|fg"), Rows("ab|xd|fgy|zw")));
    }

    [Fact]
    public void SyncsAListWithoutMovingItemsThatKeptTheirOrder()
    {
        var list = new ObservableCollection<char>("abcdee");
        var removed = new List<char>();
        list.CollectionChanged += (_, change) =>
        {
            if (change.Action == NotifyCollectionChangedAction.Remove)
                removed.AddRange(change.OldItems!.Cast<char>());
        };

        // b, d and one e keep their order and stay put; a is taken out and put back, c and the
        // extra e go, and f is added.
        ListSync.SyncTo(list, "bdaef".ToArray());

        Assert.Equal("bdaef", string.Concat(list));
        Assert.Equal("ace", string.Concat(removed.Order()));
    }
}
