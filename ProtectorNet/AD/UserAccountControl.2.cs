/*
 * Bit values of the directory userAccountControl attribute, each a distinct power of two so
 * several can be combined and tested with bitwise operations.
 */
namespace ProtectorNet.AD
{
    public enum UserAccountControl
    {
        SCRIPT                       = 1,
        /// <summary>
        /// Example: an attribute value of 514 is 512 + 2, so masking it with ACCOUNTDISABLE gives
        /// nonzero and the account counts as disabled.
        /// </summary>
        ACCOUNTDISABLE               = 2,
        HOMEDIR_REQUIRED             = 8,
        LOCKOUT                      = 16,
        PASSWD_NOTREQD               = 32,
        PASSWD_CANT_CHANGE           = 64,
        ENCRYPTED_TEXT_PWD_ALLOWED   = 128,
        TEMP_DUPLICATE_ACCOUNT       = 256,
        NORMAL_ACCOUNT               = 512,
        INTERDOMAIN_TRUST_ACCOUNT    = 2048,
        WORKSTATION_TRUST_ACCOUNT    = 4096, 
        SERVER_TRUST_ACCOUNT         = 8192, 
        DONT_EXPIRE_PASSWORD         = 65536, 
        MNS_LOGON_ACCOUNT            = 131072, 
        SMARTCARD_REQUIRED           = 262144, 
        TRUSTED_FOR_DELEGATION       = 524288,
        NOT_DELEGATED                = 1048576, 
        USE_DES_KEY_ONLY             = 2097152, 
        DONT_REQ_PREAUTH             = 4194304, 
        PASSWORD_EXPIRED             = 8388608, 
        TRUSTED_TO_AUTH_FOR_DELEGATION  = 16777216, 
        PARTIAL_SECRETS_ACCOUNT      = 67108864  
    }
}
