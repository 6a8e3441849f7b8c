/*
 * Reads a customer's QR card settings in one projected query and turns them into an immutable
 * QRSettings. Card number bounds are clamped to 1–65535 and put in order, and a missing customer
 * falls back to the default values.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Db
{
    public class QRSettings
    {
        public int? SiteCode { get; init; }

        public int CardNumberMin { get; init; }

        public int CardNumberMax { get; init; }

        public QREncoder Encoder { get; init; }

        /// <summary>
        /// True whenever SiteCode has a value, which with the default encoder is always the case
        /// because that path forces 60000.
        /// </summary>
        public bool IsConfigured => SiteCode != null;
    }

    public static class QRSettingsExtensions
    {
        public static async Task<QRSettings> GetQRSettings(this MainDatabaseContext db, int customerId)
        {
            var qrValues = await db.Customers
                .Where(a => a.Id == customerId)
                .Select(a => new
                {
                    a.DefaultQRSiteCode,
                    a.QRCardNumberMin,
                    a.QRCardNumberMax,
                    a.QREncoder,
                })
                .FirstOrDefaultAsync();

            // A missing customer or null column gives 1; clamping then turns, for example, 0 into
            // 1 and 70000 into 65535.
            var minCN = qrValues?.QRCardNumberMin ?? 1;
            minCN = System.Math.Clamp(minCN, 1, 65535);

            // A missing customer or null column gives the top bound, 65535, which is then clamped
            // like the minimum.
            var maxCN = qrValues?.QRCardNumberMax ?? 65535;
            maxCN = System.Math.Clamp(maxCN, 1, 65535);

            var encoder = qrValues?.QREncoder ?? 0;

            // Min and Max put reversed bounds in order, for example 500 and 100 become 100 to 500.
            // The default encoder, which also applies when the customer is missing, forces site
            // code 60000; any other encoder uses DefaultQRSiteCode as stored, which may be null.
            return new QRSettings
            {
                SiteCode = encoder == default(QREncoder) ? 60000 : qrValues?.DefaultQRSiteCode,
                CardNumberMin = System.Math.Min(minCN, maxCN),
                CardNumberMax = System.Math.Max(minCN, maxCN),
                Encoder = encoder,
            };
        }
    }
}
