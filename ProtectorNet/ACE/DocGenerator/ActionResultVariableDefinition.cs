/*
 * Gives the name, description and type of one variable that an action result exposes.
 */
namespace ProtectorNet.ACE.DocGenerator
{
    public class ActionResultVariableDefinition
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
    }
}
