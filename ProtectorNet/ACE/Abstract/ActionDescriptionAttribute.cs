/*
 * Attribute carrying an action's description and optional explanation, each localized by using its
 * text as a resource key and falling back to the text itself when the lookup is skipped or yields
 * nothing.
 */
using static ProtectorNet.Lang.Linking;
using System;
using System.Globalization;
using System.Text;

namespace ProtectorNet.ACE.Abstract
{
    public class ActionDescriptionAttribute : Attribute
    {
        public ActionDescriptionAttribute(string description, string explanation = null, bool skipResourceLookup = false)
        {
            // Each value is handled separately, so a null or empty explanation leaves Explanation
            // null without affecting Description.
            if (!string.IsNullOrEmpty(explanation))
            {
                var val = skipResourceLookup ? null : ResourceManager.GetString(explanation, CultureInfo.CurrentCulture);
                Explanation = string.IsNullOrEmpty(val) ? explanation : val;
            }

            if (!string.IsNullOrEmpty(description))
            {
                var val = skipResourceLookup ? null : ResourceManager.GetString(description, CultureInfo.CurrentCulture);
                Description = string.IsNullOrEmpty(val) ? description : val;
            }
        }
        public string Explanation { get; set; }
        public string Description { get; set; }
    }
}
