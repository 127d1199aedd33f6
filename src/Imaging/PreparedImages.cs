using System.Runtime.ExceptionServices;
using ImageMagick;

namespace JoinFine.Core.Imaging;

/// <summary>
/// Decodes and edits images on worker threads ahead of the thread that uses them,
/// and hands them over in the order they are used. Workers only go ahead as far as
/// the held pixels allow.
/// </summary>
internal sealed class PreparedImages
{
    private readonly IReadOnlyList<ImageRequest> _requests;
    private readonly Func<ImageRequest, MagickImage> _prepare;
    private readonly MagickImage?[] _ready;
    private readonly ExceptionDispatchInfo?[] _failures;
    private int _next;
    private int _heldCount;
    private long _heldPixels;
    private bool _stopped;
    private readonly object _gate = new();

    public static void ForEachInOrder(
        IReadOnlyList<ImageRequest> requests,
        int threads,
        Func<ImageRequest, MagickImage> prepare,
        Action<int, MagickImage> use,
        CancellationToken cancellationToken)
    {
        var images = new PreparedImages(requests, prepare);

        using CancellationTokenRegistration registration = cancellationToken.Register(images.Stop);

        // Dedicated threads, because a worker blocks while the held pixels are at
        // their limit.
        var workers = new List<Task>();

        try
        {
            // No more workers than requests, so a short list starts no idle threads.
            int count = Math.Min(threads, requests.Count);

            while (workers.Count < count)
                workers.Add(Task.Factory.StartNew(
                    images.Work,
                    CancellationToken.None,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Default));

            for (int i = 0; i < requests.Count; i++)
            {
                // The image is disposed before Release, so the foreground holds its pixels until
                // they are really freed.
                using (MagickImage image = images.Take(i, cancellationToken))
                    use(i, image);

                // Only after the image has been used and disposed, so its pixels
                // count until then.
                images.Release(i);
            }
        }
        finally
        {
            // Whatever was running stops at its next claim. It must not return
            // while workers are still touching images.
            images.Stop();
            // WaitAll also rethrows a worker fault, but Work catches all errors from prepare, so
            // here it only waits.
            Task.WaitAll(workers.ToArray());
            // Images still in _ready were prepared but never taken, and only this method disposes
            // them.
            images.DisposeUnused();
        }
    }

    private PreparedImages(
        IReadOnlyList<ImageRequest> requests,
        Func<ImageRequest, MagickImage> prepare)
    {
        _requests = requests;
        _prepare = prepare;
        _ready = new MagickImage?[requests.Count];
        _failures = new ExceptionDispatchInfo?[requests.Count];
    }

    private void Work()
    {
        while (Claim() is { } index)
        {
            MagickImage? image = null;
            ExceptionDispatchInfo? failure = null;

            try
            {
                image = _prepare(_requests[index]);
            }
            catch (Exception exception)
            {
                // The foreground sees the failure when it reaches this image, in
                // its own order.
                failure = ExceptionDispatchInfo.Capture(exception);
            }

            // Storing the result and pulsing under the gate wakes a Take waiting on this index.
            lock (_gate)
            {
                _ready[index] = image;
                _failures[index] = failure;
                Monitor.PulseAll(_gate);
            }
        }
    }

    private int? Claim()
    {
        lock (_gate)
        {
            while (true)
            {
                // Once stopped, no new index is handed out, so the workers finish what they have
                // and exit.
                if (_stopped || _next >= _requests.Count)
                    return null;

                long pixels = _requests[_next].Pixels;

                // The pixels are counted when an index is claimed, before decoding, so the budget
                // also covers images still being prepared.
                if (HeldPixels.CanHold(_heldCount, _heldPixels, pixels))
                {
                    _heldCount++;
                    _heldPixels += pixels;

                    // Indices are claimed in ascending order, so a worker is never ahead on an
                    // image the foreground will need later than one it is blocked on.
                    return _next++;
                }

                // The gate is freed while waiting; Release or Stop pulses it so the claim is
                // checked again.
                Monitor.Wait(_gate);
            }
        }
    }

    private MagickImage Take(int index, CancellationToken cancellationToken)
    {
        lock (_gate)
        {
            // The wait ends on a result, a failure, or a stop, so a stop ends it even when the
            // image never arrives.
            while (_ready[index] is null && _failures[index] is null && !_stopped)
                Monitor.Wait(_gate);

            // Checked only now, because after a stop the image this wanted never
            // arrives and waiting longer would never end.
            cancellationToken.ThrowIfCancellationRequested();

            // Rethrown with the worker's stack trace kept, on the image the
            // foreground asked for.
            _failures[index]?.Throw();

            MagickImage image = _ready[index]!;

            // Ownership passes to the caller, so DisposeUnused leaves it alone.
            _ready[index] = null;

            return image;
        }
    }

    private void Release(int index)
    {
        lock (_gate)
        {
            // This is the only place the count and pixels go down, so a taken image counts until
            // the foreground releases it.
            _heldCount--;
            _heldPixels -= _requests[index].Pixels;
            Monitor.PulseAll(_gate);
        }
    }

    private void Stop()
    {
        lock (_gate)
        {
            _stopped = true;
            Monitor.PulseAll(_gate);
        }
    }

    private void DisposeUnused()
    {
        // After the workers have stopped, so none is still using one of these.
        foreach (MagickImage? image in _ready)
            image?.Dispose();
    }
}
