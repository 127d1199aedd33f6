using System;
using System.Collections.Generic;
using System.Linq;

namespace JoinFine.Core.Imaging;

/// <summary>
/// Every thread count the app will accept.
/// </summary>
public static class ThreadCount {
  /// <summary>
  /// The most threads there are: every processor.
  /// </summary>
  public static int Max => Environment.ProcessorCount;

  /// <summary>
  /// The thread counts that can be chosen, from 1 to <paramref name="max"/>,
  /// all listed when there are 8 or fewer; otherwise doubling up to 4, then
  /// spaced 4 apart and topped off at the exact maximum.
  /// </summary>
  public static IReadOnlyList<int> OptionsFor(int max) {
    // With 8 or fewer processors, every count from 1 to max is listed in order; a max of 0 lists
    // nothing.
    if (max <= JoinConstants.Imaging.MaxThreadsListedAll) {
      return Enumerable.Range(JoinConstants.Imaging.MinThreads, max - JoinConstants.Imaging.MinThreads + 1).ToList();
    }

    var spaced = new List<int>();
    // This doubles while under 4 and then steps by 4. A max of 12 yields 1, 2, 4 and 8 here, and
    // 12 is added below.
    for (var threads = JoinConstants.Imaging.MinThreads; threads < max;
         threads = threads < JoinConstants.Imaging.ThreadOptionStep ? threads * 2 : threads + JoinConstants.Imaging.ThreadOptionStep) {
      spaced.Add(threads);
    }

    // Added after the loop so the exact maximum is always last, even between steps. A max of 10
    // gives 1, 2, 4, 8 and 10.
    spaced.Add(max);
    return spaced;
  }

  /// <summary>
  /// The thread counts you can choose on this machine.
  /// </summary>
  public static IReadOnlyList<int> Options { get; } = OptionsFor(Max);

  /// <summary>
  /// Holds a thread count between 1 and <see cref="Max"/>.
  /// </summary>
  public static int Clamp(int threads) => Math.Clamp(threads, JoinConstants.Imaging.MinThreads, Max);

  /// <summary>
  /// The highest listed count that doesn't go above <paramref name="threads"/>,
  /// with the first listed count as the floor.
  /// </summary>
  public static int Snap(int threads) => Snap(threads, Options);

  /// <summary>
  /// <see cref="Snap(int)"/> against the list given.
  /// </summary>
  public static int Snap(int threads, IReadOnlyList<int> options) =>
    options.LastOrDefault(option => option <= threads, options[0]);
}
