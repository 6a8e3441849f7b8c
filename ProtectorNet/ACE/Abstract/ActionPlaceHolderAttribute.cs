/*
 * Property attribute holding placeholder text, looked up as a resource key with no culture
 * argument and falling back to the key itself; null or empty input leaves Value null.
 */
using static ProtectorNet.Lang.Linking;
using System;
using System.Text;

namespace ProtectorNet.ACE.Abstract
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ActionPlaceHolderAttribute : Attribute
    {
        public ActionPlaceHolderAttribute(string value, bool skipResourceLookup = false)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var val = skipResourceLookup ? null : ResourceManager.GetString(value);
                Value = string.IsNullOrEmpty(val) ? value : val;
            }
        }
        public string Value { get; set; }
    }
}
