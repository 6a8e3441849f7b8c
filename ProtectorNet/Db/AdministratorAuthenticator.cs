using System;

namespace ProtectorNet.Db;

/// <summary>
/// Stores one registered security key for an administrator: the key's identifier, its public key,
/// its signature counter, its credential type, its registration time and its model identifier,
/// linked by AdministratorId. On the other side, Administrator.AuthenticatorId points at a single
/// row of this type.
/// </summary>
public class AdministratorAuthenticator
{
    public int Id { get; set; }

    public byte[] AuthenticatorId { get; set; }     // CTAP Authenticator ID

    public byte[] PublicKey { get; set; }           // public key of the asymmetric key pair created for this CTAP/Administrator pair

    public uint SignatureCounter { get; set; }      // assertion signature counter used to prevent cloning
       
    public string CredType { get; set; }            // data object that describe the type of credential, in this case a public key credential

    public DateTime RegistrationDate { get; set; }  // date and time of when this credential was created
        
    public Guid Aaguid { get; set; }    // A 128-bit identifier indicating the type (e.g. make and model) of the authenticator   

    public int AdministratorId { get; set; }
    public virtual Administrator Administrator { get; set; }
}
