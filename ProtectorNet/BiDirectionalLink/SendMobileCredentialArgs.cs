/*
 * Sends a mobile credential to one panel addressed by MAC. It carries the reader, panel, site,
 * site code and an unsigned card number.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.BiDirectionalLink;

public class SendMobileCredentialArgs : TargetPanelByEventArgs
{
    public SendMobileCredentialArgs(Guid tenantId, string macAddress, int readerId, int panelId, int siteId, int siteCode, uint cardNumber) :
        base(tenantId, macAddress)
	{
        // The readerId parameter is stored as ReaderIndex.
        ReaderIndex = readerId;
        PanelId = panelId;
        SiteId = siteId;
        SiteCode = siteCode;
        CardNumber = cardNumber;
    }

    public int ReaderIndex { get; }

    public int PanelId { get;  }

    public int SiteId { get;  }

    public int SiteCode { get;  }

    public uint CardNumber { get;  }
}
