/*
 * Web authentication modes; None, the first member, is 0 and the default.
 */
namespace ProtectorNet.ACE.Abstract
{
    public enum WebAuthType
    {
        /// <summary>
        /// No Authentication
        /// </summary>
        None,
        Basic,

        QueryParamAPIKey,

        HeaderAPIKey,

        Admin,

        // The names the web trigger controller uses.
        QueryAPIKey = QueryParamAPIKey,
        Session = Admin
    }

    }
