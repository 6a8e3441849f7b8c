/*
 * Response that carries a set of action definitions in addition to whatever BaseResponse holds.
 */
using ProtectorNet.WebAPI.Common.DTOs;

using ProtectorNet.ACE.DocGenerator;


namespace ProtectorNet.WebServices.LinkingService
{
    public class ActionDefinitionResponse : BaseResponse
    {
        public IEnumerable<ActionDefinition> Results { get; } = new List<ActionDefinition>();

        public ActionDefinitionResponse(IEnumerable<ActionDefinition> results)
        {
            // This replaces the empty-list default, so a null argument leaves Results null.
            Results = results;
        }
    }
}
