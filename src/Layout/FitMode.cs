namespace JoinFine.Core.Layout;

/// <summary>
/// How source images of different sizes get fitted together in one collage.
/// </summary>
public enum FitMode {
  /// <summary>
  /// Every image is shrunk to the size of the smallest one.
  /// </summary>
  ShrinkToSmallest,

  /// <summary>
  /// Every image is enlarged to the size of the largest one.
  /// </summary>
  EnlargeToLargest,

  /// <summary>
  /// Every image gets the same width, with the heights scaled to match.
  /// </summary>
  FixedWidth,

  /// <summary>
  /// Every image gets the same height, with the widths scaled to match.
  /// </summary>
  FixedHeight
}
