using System;

namespace App.SystemManager
{
    /// <summary>
    /// An administrator of the System Manager itself (not of a tenant's web server), kept by IAuth.
    /// Only the hash of the password is kept.
    /// </summary>
    public class Administrator
    {
        public Guid Id { get; set; }
        public string Username { get; set; }
        public bool Enabled { get; set; }
        public bool SystemAdmin { get; set; }
        public string Language { get; set; }
        public string PasswordHash { get; set; }
    }
}
