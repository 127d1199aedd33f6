/*
 * Coordinates ImageMagick's process-wide thread limit with the work that uses it. Work holds a
 * shared read lock, and changing the limit needs the write lock, so a change waits until running
 * work ends. Working(threads) also holds a monitor for its whole lifetime, so only one custom
 * limit is active at a time.
 */
using ImageMagick;

namespace JoinFine.Core.Imaging;

internal static class MagickThreads
{
    private static readonly ReaderWriterLockSlim Gate = new();
    private static readonly object Changing = new();

    public static Work Working()
    {
        Gate.EnterReadLock();
        return default;
    }

    public static WorkWith Working(int threads)
    {
        Monitor.Enter(Changing);
        var before = Change(threads);
        Gate.EnterReadLock();
        return new WorkWith(before);
    }

    private static int Change(int threads)
    {
        Gate.EnterWriteLock();
        try
        {
            var before = (int)ResourceLimits.Thread;
            ResourceLimits.Thread = (ulong)threads;
            return before;
        }
        finally
        {
            Gate.ExitWriteLock();
        }
    }

    public readonly struct Work : IDisposable
    {
        public void Dispose() => Gate.ExitReadLock();
    }

    public readonly struct WorkWith(int before) : IDisposable
    {
        public void Dispose()
        {
            // The read lock is released first because Change needs the write lock on the same
            // gate; the previous limit is then restored.
            Gate.ExitReadLock();
            Change(before);
            Monitor.Exit(Changing);
        }
    }
}
