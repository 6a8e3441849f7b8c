/*
 * Response that returns global variable names as a list of strings.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.ACE.Abstract;

namespace ProtectorNet.WebServices.LinkingService
{
    public class ListGlobalVariablesResponse : BaseResponse
    {
        public List<string> Variables { get; } = new List<string>();

        public ListGlobalVariablesResponse(List<string> variables)
        {
            // This overwrites the empty default list, so a null argument leaves Variables null.
            Variables = variables;
        }
    }
}
