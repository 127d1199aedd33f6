namespace JoinFine.Core.Imaging;

/// <summary>
/// Placed counts the images placed so far, from 1 up to Count.
/// </summary>
public readonly record struct JoinProgress(int Placed, int Count);
