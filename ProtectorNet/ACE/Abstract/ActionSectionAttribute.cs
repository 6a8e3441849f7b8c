/*
 * Attribute naming a section with a priority, where the name is localized by resource lookup and
 * falls back to the given text.
 */
using static ProtectorNet.Lang.Linking;
using System;
using System.Globalization;
using System.Text;

namespace ProtectorNet.ACE.Abstract
{
    public class ActionSectionAttribute : Attribute
    {
        public ActionSectionAttribute(string name, int priority = 0, bool skipResourceLookup = false)
        {
            Priority = priority;
            // Priority is set before this early return, so it is kept even when the name is null
            // or empty.
            if (string.IsNullOrEmpty(name)) return;

            var val = skipResourceLookup ? null : ResourceManager.GetString(name, CultureInfo.CurrentCulture);
            Name = string.IsNullOrEmpty(val) ? name : val;
        }
        public string Name { get; set; }
        public int Priority { get; set; }
    }
}
