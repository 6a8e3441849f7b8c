/*
 * Turns a local credential record into a create request for the lock vendor's cloud and returns
 * the identifier the cloud assigns to it. HandleKabaCredential picks the vendor credential type,
 * KabaRequestInformation builds the payload for that type, and the server call does the network
 * work. Every failure comes back as an ErrorMessage with no ResponseObject rather than as an
 * exception, whether it happens while building the payload or is reported by the server.
 */
using ProtectorNet.Db;
using ProtectorNet.Kaba;
using ProtectorNet.CommonActors;
using ProtectorNet.Kaba.DTO.Credentials;
using ProtectorNet.Kaba.Enums;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Obsidian.Kaba
{
    public class KabaHandler : IKabaHandler
    {
        private readonly IKabaServer _kabaServer;
        public KabaHandler(IKabaServer kabaServer)
        {
            _kabaServer = kabaServer;
        }
        public async Task<KabaAPIResponse<string>> HandleKabaCredential(Card credential, Guid tenantId, User user)
        {
            KabaAPIResponse<string> response = new KabaAPIResponse<string>();
            // Kaba card credentials and Credential ID Mobile cards are always sent as RFID, even when
            // CredentialType is KabaMobileCredential. Otherwise only KabaMobileCredential maps to the mobile type, and every
            // other credential type falls through to a PIN code.
            var kabaCredentialType = credential.CredentialType == CredentialType.KabaCredential || credential.CardType == CardType.CredentialID_Mobile
                ? KabaFunctions.RFID
                : credential.CredentialType == CredentialType.KabaMobileCredential ? KabaFunctions.MOBILE : KabaFunctions.CODE;
            var requestInformation = KabaRequestInformation(kabaCredentialType, credential);
            if (requestInformation is null)
            {
                response.ErrorMessage = "Invalid credential type.";
                return response;
            }
            var credentialConfiguration = new CredentialConfiguration() { Name = requestInformation.CredentialName(credential.Name) };
            var kabaCredentialRequest = new KabaCredentialRequest() { Information = requestInformation, Configuration = credentialConfiguration };
            var kabaResponse = await _kabaServer.CreateCredential(kabaCredentialType, tenantId, kabaCredentialRequest);
            if (!kabaResponse.IsSuccess)
            {
                response.ErrorMessage = kabaResponse.ErrorMessage;
                return response;
            }
            // The ID is read from the response through the same payload object that built the
            // request.
            response.ResponseObject = requestInformation.CredentialIDFromResponse(kabaResponse);
            return response;
        }
        private CredentialRequestInformation KabaRequestInformation(KabaFunctions credentialType, Card credential)
        {
            switch (credentialType)
            {
                case KabaFunctions.RFID:
                    // The card number is written as lowercase hex, left-padded with zeros to 20
                    // characters; for example, 255 becomes 000000000000000000ff.
                    return new CredentialInformationRFID()
                    {
                        RfidNumber = credential.CardNumber.ToString("x").PadLeft(20, '0'),
                    };
                case KabaFunctions.CODE:
                    // PINs are zero-padded to six digits, so 42 is sent as 000042; longer PINs are
                    // sent as they are, with no padding or truncation.
                    return new CredentialInformationCODE() { Code = credential.PinNumber.ToString().PadLeft(6, '0') };
                case KabaFunctions.MOBILE:
                    // Only an exactly empty name takes this branch; a null name does not.
                    if (credential.Name == "")
                    {
                        // With an empty name a custom identifier is built; for example, user 7,
                        // card 0 and PIN 1234 give 7-0-1234. It is written back to
                        // credential.Name, so the caller's object changes and CredentialName later
                        // sees the generated name.
                        var name = $"{credential.UserId}-{credential.CardNumber}-{credential.PinNumber}";
                        credential.Name = name;

                        return new CredentialInformationMobile()
                        {
                            Identifier = name,
                            IdentifierType = "custom",
                            MobileAppId = 0
                        };
                    }
                    // A non-empty name is sent as the identifier with the identifier type phone.
                    return new CredentialInformationMobile()
                    {
                        Identifier = credential.Name,
                        IdentifierType = "phone",
                        MobileAppId = 0
                    };
                // Returns null, which the caller reports as an invalid credential type.
                default:
                    return null;
            }
        }
    }
}
