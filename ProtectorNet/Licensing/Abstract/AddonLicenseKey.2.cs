/*
 * One add-on license entry: a value type, a 16-bit amount and an optional expiry date.
 */
namespace ProtectorNet.Licensing.Abstract;

public class AddonLicenseKey
{
    public LicenseValueType Type { get; set; }
    public ushort Value { get; set; }
    public DateTime? ExpiryDate { get; set; }
}
