using System.Runtime.Serialization;
using ProtectorNet.Biometrics.DTOs.Credentials;
using ProtectorNet.Biometrics.DTOs.Users;

namespace ProtectorNet.Biometrics.DTOs.Users;
/// <summary>
/// Represents a client for creating a biometric user.
/// </summary>
public class TBiometricUser
{
    /// <summary>
    /// Gets or sets the name associated with the biometric user.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the card associated with the biometric user.
    /// </summary>
    /// <remarks>Use this property to access or update the user's card information. The card may be null if not
    /// set.</remarks>
    public Card? Card { get; set; }

    /// <summary>
    /// Gets or sets the collection of face templates associated with the biometric user.
    /// </summary>
    public List<FaceTemplate>? FaceTemplates { get; set; }
}

/// <summary>
/// Represents the response for creating a biometric user.
/// </summary>
public class BiometricUserResponse
{
    /// <summary>
    /// Gets or sets the unique identifier of the biometric user.
    /// </summary>
    public int BioUserId { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the biometric card associated
    /// </summary>
    public int BioCardId { get; set; }
}


/// <summary>
/// Represents the detailed response containing information about a biometric user.
/// </summary>
[DataContract]
public class BiometricUserDetailResponse
{
    /// <summary>
    /// Gets or sets the user information in the biometric system.
    /// </summary>
    [DataMember(Name = "User")] 
    public BiometricUserDetail UserResponse { get; set; } 

    /// <summary>
    /// Gets or sets the response information from the biometric system.
    /// </summary>
    [DataMember(Name = "Response")]
    public Response Response { get; set; }
}

/// <summary>
/// Represents detailed information about a biometric user.
/// </summary>
[DataContract]
public class BiometricUserDetail
{
    /// <summary>
    /// Gets or sets the user's credential.
    /// </summary>
    [DataMember(Name = "credentials")]
    public UserDetailCredential Credentials { get; set; }

    /// <summary>
    /// Gets or sets the user's templates.
    /// </summary>
    [DataMember(Name = "fingerprint_templates")]
    public FingerPrintTempplate[] FingerTemplates { get; set; }
}

/// <summary>
/// Represents a credential of the user.
/// </summary>
[DataContract]
public class UserDetailCredential
{
    /// <summary>
    /// Gets or sets the user's faces.
    /// </summary>
    [DataMember(Name = "visualFaces")]
    public Face[] FaceTemplates { get; set; }
}

/// <summary>
/// Represents the response of a biometric user.
/// </summary>
[DataContract]
public class Response
{
    /// <summary>
    /// Gets or sets the response code.
    /// </summary>
    [DataMember(Name = "code")]
    public string Code { get; set; } 

    /// <summary>
    /// Gets or sets a link.
    /// </summary>
    [DataMember(Name = "link")]
    public string Link { get; set; }

    /// <summary>
    /// Gets or sets the response message.
    /// </summary>
    [DataMember(Name = "message")]
    public string Message { get; set; }
}

/// <summary>
/// Represents a face in the user template.
/// </summary>
[DataContract]
public class Face
{
    /// <summary>
    /// Gets or sets the normalized photo encoded as string in Base64.
    /// </summary>
    [DataMember(Name = "template_ex_normalized_image")]
    public string NormalizedPhoto { get; set; } 

    /// <summary>
    /// Gets or sets the face's templates.
    /// </summary>
    [DataMember(Name = "templates")]
    public Template[] Templates { get; set; } 

    /// <summary>
    /// Gets or sets a flag.
    /// </summary>
    [DataMember(Name = "flag")]
    public string Flag { get; set; } 
}

/// <summary>
/// Represents a user's face template.
/// </summary>
[DataContract]
public class Template
{
    /// <summary>
    /// Gets or sets the user's template encoded in Base64.
    /// </summary>
    [DataMember(Name = "template_ex")]
    public string TemplateEx { get; set; }
   
    /// <summary>
    /// Gets or sets the credential bin type.
    /// </summary>
    [DataMember(Name = "credential_bin_type")]
    public int CredentialBinType { get; set; }
}

/// <summary>
/// Represents the user's fingerprint template.
/// </summary>
[DataContract]
public class FingerPrintTempplate
{
    /// <summary>
    /// Gets or sets the fingerprint's quality.
    /// </summary>
    [DataMember(Name = "enroll_quality")]
    public string Quality { get; set; }

    /// <summary>
    /// Gets or sets the user's fingerprint template encoded as Base64.
    /// </summary>
    [DataMember(Name = "template0")]
    public string Template { get; set; }

    /// <summary>
    /// Gets or sets the fingerprint template's image.
    /// </summary>
    [DataMember(Name = "template_image0")]
    public string Image { get; set; }
}
