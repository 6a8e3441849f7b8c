/*
 * Class attribute holding an action's warning message, looked up as a resource key with no culture
 * argument and falling back to the key itself; null or empty input leaves WarningMessage null.
 */
using static ProtectorNet.Lang.Linking;
using System;
using System.Text;

namespace ProtectorNet.ACE.Abstract
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActionWarningAttribute : Attribute
    {
        public ActionWarningAttribute(string message, bool skipResourceLookup = false)
        {
            if (!string.IsNullOrEmpty(message))
            {
                var val = skipResourceLookup ? null : ResourceManager.GetString(message);
                WarningMessage = string.IsNullOrEmpty(val) ? message : val;
            }
        }
        public string WarningMessage { get; set; }
    }
}
