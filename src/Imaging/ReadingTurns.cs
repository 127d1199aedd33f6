/*
 * Limits how many reads run at once, both by count and by total pixels, and starts them strictly
 * first come, first served. RunAsync queues the caller with its pixel count and waits for its
 * turn. It then runs the read on the thread pool and, in Leave, returns the count and pixels. Each
 * change to the queue, the thread limit or the held totals calls AdmitWaiting, under one lock, to
 * start whatever now fits.
 */
using System.Collections;

namespace JoinFine.Core.Imaging;

/// <summary>
/// Keeps file reads within a thread count and a pixel budget, and admits them in
/// the order they asked.
/// </summary>
public sealed class ReadingTurns
{
    private readonly object _gate = new();
    private readonly Queue<Waiting> _waiting = new();
    private int _readingCount;
    private long _readingPixels;
    private int _threads = ThreadCount.Max;

    public void SetThreads(int threads)
    {
        lock (_gate)
        {
            _threads = threads;
            // Raising the limit starts waiting reads at once; lowering it leaves running reads
            // alone and only holds back new ones.
            AdmitWaiting();
        }
    }

    public async Task<T> RunAsync<T>(long pixels, Func<T> read)
    {
        await EnterAsync(pixels).ConfigureAwait(false);

        try
        {
            return await Task.Run(read).ConfigureAwait(false);
        }
        finally
        {
            // In finally, so a read that throws still returns its share and lets the queue move.
            Leave(pixels);
        }
    }

    private Task EnterAsync(long pixels)
    {
        // Continuations run asynchronously because SetResult is called inside the lock, and an
        // awaiting caller must not resume while it is held.
        var waiting = new Waiting(
            pixels,
            new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously));

        lock (_gate)
        {
            _waiting.Enqueue(waiting);
            AdmitWaiting();
        }

        return waiting.Turn.Task;
    }

    private void Leave(long pixels)
    {
        lock (_gate)
        {
            _readingCount--;
            _readingPixels -= pixels;
            AdmitWaiting();
        }
    }

    private void AdmitWaiting()
    {
        // Stops at the first waiter that does not fit, so a large read is never overtaken by
        // smaller ones behind it.
        while (_waiting.TryPeek(out Waiting waiting)
               && _readingCount < _threads
               && HeldPixels.CanHold(_readingCount, _readingPixels, waiting.Pixels))
        {
            _waiting.Dequeue();
            _readingCount++;
            _readingPixels += waiting.Pixels;
            waiting.Turn.SetResult();
        }
    }

    private readonly record struct Waiting(long Pixels, TaskCompletionSource Turn);
}
