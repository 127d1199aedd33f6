/*
 * Immutable record pairing an overall width and height with a read-only list of image placements.
 */
using System.Collections.Generic;

namespace JoinFine.Core.Layout;

public sealed record JoinLayout(
    int Width,
    int Height,
    IReadOnlyList<ImagePlacement> Placements);
