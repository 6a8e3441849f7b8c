namespace ProtectorNet.Biometrics.DTOs.Credentials;
/// <summary>
/// Represents a card with a name and card number.
/// </summary>
public class Card
{
    /// <summary>
    /// Gets or sets the name associated with the card.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the card number.
    /// </summary>
    public int CardNumber { get; set; }
}
