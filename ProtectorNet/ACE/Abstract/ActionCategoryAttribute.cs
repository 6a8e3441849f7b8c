/*
 * Class attribute giving an action's category, localized by using the given text as a resource key
 * and falling back to that text when the lookup is skipped or finds nothing; a null or empty
 * category leaves Category null.
 */
using static ProtectorNet.Lang.Linking;
using System;
using System.Globalization;
using System.Text;

namespace ProtectorNet.ACE.Abstract
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActionCategoryAttribute : Attribute
    {
        public ActionCategoryAttribute(string category, bool skipResourceLookup = false)
        {
            if (!string.IsNullOrEmpty(category))
            {
                var val = skipResourceLookup ? null : ResourceManager.GetString(category, CultureInfo.CurrentCulture);
                Category = string.IsNullOrEmpty(val) ? category : val;
            }
        }
        public string Category { get; set; }
    }
}
