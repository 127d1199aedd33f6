/*
 * Checks that ReadingTurns starts queued reads in the order asked, no more at once than its thread
 * count and within a pixel budget. Read records the start order and the most reads running
 * together, sleeping so that overlaps show.
 */
using JoinFine.Core.Imaging;

namespace JoinFine.Core.Tests;

public class ReadingTurnsTests
{
    private readonly object _gate = new();
    private readonly List<int> _started = [];
    private int _running;
    private int _mostAtOnce;

    public ReadingTurnsTests()
    {
        // The pool gets room for more reads than any limit here, so only ReadingTurns holds them
        // back; the test runner keeps a pool thread of its own busy.
        ThreadPool.GetMinThreads(out _, out var completionPorts);
        ThreadPool.SetMinThreads(8, completionPorts);
    }

    private int Read(int index)
    {
        lock (_gate)
        {
            _started.Add(index);
            _mostAtOnce = Math.Max(_mostAtOnce, ++_running);
        }
        Thread.Sleep(30);
        lock (_gate)
            _running--;
        return index;
    }

    [Fact]
    public async Task KeepsReadsWithinTheThreadCountInTheOrderAsked()
    {
        var turns = new ReadingTurns();
        turns.SetThreads(1);

        // A failing read gives its exception to its own task only; the reads queued after it still
        // run.
        var failing = turns.RunAsync<int>(1, () => throw new IOException());
        var reads = Enumerable.Range(0, 4).Select(index => turns.RunAsync(1, () => Read(index))).ToList();
        await Assert.ThrowsAsync<IOException>(() => failing);
        var results = await Task.WhenAll(reads);
        Assert.Equal([0, 1, 2, 3], results);
        Assert.Equal([0, 1, 2, 3], _started);
        Assert.Equal(1, _mostAtOnce);

        // Raising the count lets a second read overlap the first.
        turns.SetThreads(2);
        await Task.WhenAll(Enumerable.Range(0, 6).Select(index => turns.RunAsync(1, () => Read(index))));
        Assert.Equal(2, _mostAtOnce);
    }

    [Fact]
    public async Task KeepsReadsWithinThePixelBudget()
    {
        var turns = new ReadingTurns();
        turns.SetThreads(4);

        // Two reads of 150 million pixels together exceed the budget, so these run singly though
        // four threads are free.
        await Task.WhenAll(Enumerable.Range(0, 3).Select(index => turns.RunAsync(150_000_000, () => Read(index))));

        Assert.Equal(1, _mostAtOnce);
    }
}
