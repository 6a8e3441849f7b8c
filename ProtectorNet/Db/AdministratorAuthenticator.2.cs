/*
 * Holds one registered authenticator for an administrator: credential id and public key bytes,
 * signature counter, credential type, registration date and AAGUID, linked through
 * AdministratorId.
 */
using System;

namespace ProtectorNet.Db
{
    public class AdministratorAuthenticator
    {
        public int Id { get; set; }
        public byte[] AuthenticatorId { get; set; }
        public byte[] PublicKey { get; set; }
        public uint SignatureCounter { get; set; }
        public string CredType { get; set; }
        public DateTime RegistrationDate { get; set; }
        public Guid Aaguid { get; set; }
        public int AdministratorId { get; set; }

        public virtual Administrator Administrator { get; set; }
    }
}
