/*
 * A card credential to create on the lock vendor's cloud: its RFID number as 20 hex digits.
 */
namespace ProtectorNet.Kaba.DTO.Credentials;

public class CredentialInformationRFID : CredentialRequestInformation
{
    public string RfidNumber { get; set; }
}
