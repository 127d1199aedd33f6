namespace JoinFine.Core.Imaging;

/// <summary>
/// A color as three bytes, red, green and blue. The transparency lives on the
/// fill layer, not in the color itself.
/// </summary>
public readonly record struct Rgb(byte R, byte G, byte B) {
  /// <summary>
  /// Every channel at 255; with no alpha byte here, transparency comes from the fill layer.
  /// </summary>
  public static readonly Rgb White = new(255, 255, 255);
  /// <summary>
  /// Every channel at 0, the opposite end of the same byte range.
  /// </summary>
  public static readonly Rgb Black = new(0, 0, 0);
}
