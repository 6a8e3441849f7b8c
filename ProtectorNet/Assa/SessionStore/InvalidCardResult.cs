/*
 * A plain mutable holder for a rejected card's details, with no validation of its values.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Assa.SessionStore
{
    public class InvalidCardResult
    {
        public uint CardNumber { get; set; }
        public int SiteCode { get; set; }
        public CardType CardType { get; set; }
        public CredentialType CredentialType { get; set; }
    }
}
