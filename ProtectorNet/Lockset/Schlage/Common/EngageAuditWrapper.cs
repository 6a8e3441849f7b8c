using ProtectorNet.CommonActors;
using ProtectorNet.Lockset.Schlage.Common.DTO.Enums;

namespace ProtectorNet.Lockset.Schlage.Common;

/// <summary>
/// One lock audit as the gateway session decoded it, handed to the web server over the link.
/// Card reads are assembled from several audits into CardData before it is sent.
/// </summary>
public class EngageAuditWrapper
{
    public string GatewayId { get; set; }
    public string DeviceId { get; set; }
    public string LinkId { get; set; }
    public DateTime OccurredOnUTC { get; set; }
    public EngageAuditType AuditType { get; set; }
    public string AuditTypeS { get; set; }
    public EngageAuditType SecondaryAuditType { get; set; }
    public ushort Data { get; set; }
    public int CardId { get; set; }
    public int CardLength { get; set; }
    public List<byte> CardData { get; set; }
    public CardType CredentialType { get; set; }
    public string RawCardDataString { get; set; }
    public string ActualCardDataString { get; set; }
    public bool IsOverriden { get; set; }
    public bool PreviouslyOverriden { get; set; }
}
