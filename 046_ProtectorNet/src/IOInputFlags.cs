namespace ProtectorNet
{
  /// <summary>
  /// Bit flags that can be combined: Supervised and Inverted together give 3.
  /// </summary>
  public enum IOInputFlags : byte
  {
    Supervised = 1,
    Inverted = 2,
    DoNotReport = 4,
  }
}
