/*
 * Plain data object describing one action for the documentation generator: its texts, implementing
 * type, parameters, which outcomes it supports and its result.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.ACE.DocGenerator
{
    public class ActionDefinition
    {
        public ActionDefinition()
        {
            // Starts empty so parameters can be added without a null check.
            Parameters = new List<ActionParameterDefinition>();
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Explanation { get; set; }
        /// <summary>
        /// null! only silences the nullable warning; the value stays null until set.
        /// </summary>
        public Type Type { get; set; } = null!;
        public List<ActionParameterDefinition> Parameters { get; set; }
        public bool SupportsFail { get; set; }
        public bool SupportsTimeOut { get; set; }
        public bool SupportsSuccess { get; set; }
        public string Category { get; set; }
        public string Warning { get; set; } = null!;
        public ActionResultDefinition Result { get; set; }
    }
}
