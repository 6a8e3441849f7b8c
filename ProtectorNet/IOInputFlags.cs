/*
 * Input option bits, combined with OR into a single byte.
 */
namespace ProtectorNet
{
  public enum IOInputFlags : byte
  {
    Supervised = 1,
    Inverted = 2,
    DoNotReport = 4,
    SoftwareInput = 0x10,
    SoftwareInputInitValue = 0x20,
    UseLinkedInput = 0x40,
    UseLinkedRelay = 0x80,
  }
}
