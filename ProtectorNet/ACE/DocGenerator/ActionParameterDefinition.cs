/*
 * Describes one action parameter for generated documentation and UI: its texts, whether it is
 * required, its section and ordering priorities, type, optional numeric bounds, visibility, UI
 * hints, default value and placeholder.
 */
using System.Collections.Generic;

namespace ProtectorNet.ACE.DocGenerator
{
    public class ActionParameterDefinition
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Explanation { get; set; }
        public bool Required { get; set; }
        public string Section { get; set; }
        public int SectionPriority { get; set; }
        public string Type { get; set; }
        public int? Min { get; set; }
        public int? Max { get; set; }
        public int Priority { get; set; }
        public bool Visible { get; set; }
        public List<string> UIHints { get; set; }
        public object DefaultValue { get; set; }
        public string PlaceHolder { get; set; }

    }
}
