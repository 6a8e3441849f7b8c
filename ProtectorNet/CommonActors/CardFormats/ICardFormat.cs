/*
 * Contract for a card format that encodes a site code and card number into bytes, and decodes
 * bytes back to that pair or to null.
 */
using System;

namespace ProtectorNet.CommonActors.CardFormats
{
    public interface ICardFormat
    {
        CardType Type { get; }
        int BitLength { get; }
        bool FullFormat { get; }
        uint? FixedSiteCode { get; }
        int SiteCodeRange { get; }
        int CardNumberRange { get; }
        byte[] Encode(uint siteCode, long cardNumber);
        Tuple<uint, long>? Decode(byte[] data);
    }
}
