namespace ProtectorNet.Biometrics.DTOs.Credentials;

/// <summary>
/// Represents a template for a face image, including the image and its associated template data.
/// </summary>
public class FaceTemplate
{
    /// <summary>
    /// Gets or sets the face image.
    /// </summary>
    public string? Image { get; set; }

    /// <summary>
    /// Gets or sets the face template.
    /// </summary>
    public string? Template { get; set; }

    /// <summary>
    /// Gets or sets the secondary template data associated with the face image.
    /// </summary>
    public string? Template2 { get; set; }
}
