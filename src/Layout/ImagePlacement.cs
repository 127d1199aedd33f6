/*
 * Immutable value giving one image's row, index, position (X, Y) and size.
 */
namespace JoinFine.Core.Layout;

public readonly record struct ImagePlacement(
    int Row,
    int Index,
    int X,
    int Y,
    int Width,
    int Height);
