namespace JoinFine.Core.Imaging;

/// <summary>
/// A decoded image as plain BGRA pixel data, owned by no decoder. Each BGRA
/// pixel is read on a byte-for-byte basis, read in that single order regardless
/// of the machine's very own byte order.
/// </summary>
public sealed record RawImage(int Width, int Height, byte[] Pixels) {
  /// <summary>
  /// How many bytes each BGRA pixel takes.
  /// </summary>
  public const int BytesPerPixel = 4;

  /// <summary>
  /// The number of bytes in one row.
  /// </summary>
  public int Stride => Width * BytesPerPixel;
}
