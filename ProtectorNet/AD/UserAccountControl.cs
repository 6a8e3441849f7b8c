/*
 * Names the bits of a directory user's account control value. Each member is a single bit, so a
 * value is tested with a bitwise AND.
 */
namespace ProtectorNet.AD
{
    /// <summary>
    /// This list is as per Microsoft, but could be made configurable,
    /// will easily get obsolete.
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/bb680950(v=vs.85).aspx
    /// </summary>
    public enum UserAccountControl
    {
        SCRIPT = 0x0001,
        /// <summary>
        /// For example, a value of 0x0202 is NORMAL_ACCOUNT plus ACCOUNTDISABLE, and (value &amp;
        /// 0x0002) != 0 marks the account as disabled.
        /// </summary>
        ACCOUNTDISABLE = 0x0002,
        HOMEDIR_REQUIRED = 0x0008,
        LOCKOUT = 0x0010,
        PASSWD_NOTREQD = 0x0020,
        PASSWD_CANT_CHANGE = 0x0040,
        ENCRYPTED_TEXT_PWD_ALLOWED = 0x0080,
        TEMP_DUPLICATE_ACCOUNT = 0x0100,
        NORMAL_ACCOUNT = 0x0200,
        INTERDOMAIN_TRUST_ACCOUNT = 0x0800,
        WORKSTATION_TRUST_ACCOUNT = 0x1000,
        SERVER_TRUST_ACCOUNT = 0x2000,
        DONT_EXPIRE_PASSWORD = 0x1_0000,
        MNS_LOGON_ACCOUNT = 0x2_0000,
        SMARTCARD_REQUIRED = 0x4_0000,
        TRUSTED_FOR_DELEGATION = 0x8_0000,
        NOT_DELEGATED = 0x10_0000,
        USE_DES_KEY_ONLY = 0x20_0000,
        DONT_REQ_PREAUTH = 0x40_0000,
        PASSWORD_EXPIRED = 0x80_0000,
        TRUSTED_TO_AUTH_FOR_DELEGATION = 0x100_0000,
        PARTIAL_SECRETS_ACCOUNT = 0x400_0000
    }
}
