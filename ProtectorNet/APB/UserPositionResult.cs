/*
 * Plain data types recording a user's position as an area number together with the user's cards,
 * each identified by site code and card number.
 */
using System.Collections.Generic;

namespace ProtectorNet.APB
{
    public class UserPositionResult
    {
        public int UserId { get; set; }
        public List<CardInfo> Cards { get; set; }

        public int AreaNumber { get; set; }
    }




    public class CardInfo
    {
        public int SiteCode { get; set; }
        public int CardNumber { get; set; }
    }

    public enum APBStatusCode
    {
        Valid,
        HardViolation,
        SoftViolation
    }
}
