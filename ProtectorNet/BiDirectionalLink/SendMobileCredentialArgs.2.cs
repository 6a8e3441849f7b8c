/*
 * Payload for sending a mobile credential to one panel: the reader index, panel and site ids, site
 * code and card number, on top of the tenant, customer and MAC address target.
 */
using System;

namespace ProtectorNet.BiDirectionalLink
{
    public class SendMobileCredentialArgs : TargetPanelByEventArgs
    {
        public SendMobileCredentialArgs(Guid tenantId, int customerId, string macAddress, int readerId, int panelId, int siteId, int siteCode, uint cardNumber)
        : base(tenantId, customerId, macAddress)
        {
            // The readerId argument is stored as ReaderIndex.
            ReaderIndex = readerId;
            PanelId = panelId;
            SiteId = siteId;
            SiteCode = siteCode;
            CardNumber = cardNumber;
        }

        public int ReaderIndex { get; }
        public int PanelId { get; }
        public int SiteId { get; }
        public int SiteCode { get; }
        /// <summary>
        /// Unsigned, so card values above int.MaxValue stay positive.
        /// </summary>
        public uint CardNumber { get; }
    }
}
