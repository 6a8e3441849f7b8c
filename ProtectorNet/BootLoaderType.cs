namespace ProtectorNet
{
  /// <summary>
  /// Declared out of numeric order. Each boot updater is two below its loader (12/14, 13/15).
  /// </summary>
  public enum BootLoaderType
  {
    PRS = 14, // 0x0000000E
    ODM = 15, // 0x0000000F
    PRS_BOOT_UPDATER = 12, // 0x0000000C
    ODM_BOOT_UPDATER = 13, // 0x0000000D
  }
}
