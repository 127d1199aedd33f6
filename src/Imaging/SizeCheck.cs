namespace JoinFine.Core.Imaging;

/// <summary>
/// Whether a planned collage fits the encoder it's headed for, and if not, in
/// which way it doesn't.
/// </summary>
public enum SizeCheck {
  /// <summary>
  /// Fits.
  /// </summary>
  Ok,

  /// <summary>
  /// Has more pixels than the format can store.
  /// </summary>
  TooManyPixels,

  /// <summary>
  /// A side is longer than the format allows.
  /// </summary>
  SideTooLong
}
