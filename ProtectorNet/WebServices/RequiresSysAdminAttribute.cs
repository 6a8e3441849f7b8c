/*
 * Attribute that binds an endpoint to the "RequiresSysAdmin" policy name.
 */
using Microsoft.AspNetCore.Authorization;

namespace ProtectorNet.WebServices
{
    public class RequiresSysAdminAttribute : AuthorizeAttribute
    {
        public RequiresSysAdminAttribute()
        {
            Policy = "RequiresSysAdmin";
        }
    }
}
