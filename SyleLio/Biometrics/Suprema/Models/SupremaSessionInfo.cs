/*
 * Describes a device-server session whose expiry is derived from its creation time: one created at
 * 10:00 UTC reports IsExpired from 10:50 UTC onward.
 */
using ProtectorNet.Biometrics.Abstract.Models;
using System;

namespace ProtectorNet.Biometrics.Suprema.Models
{
    public class SupremaSessionInfo : SessionInfo
    {
        public DateTime CreatedAt { get; set; }
        public DateTime ExpiresAt => CreatedAt.AddMinutes(50);
        public override bool IsExpired => DateTime.UtcNow >= ExpiresAt;

        public SupremaSessionInfo()
        {
            CreatedAt = DateTime.UtcNow;
        }
    }
}
