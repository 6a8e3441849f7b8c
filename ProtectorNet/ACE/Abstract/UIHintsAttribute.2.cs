/*
 * Property attribute holding a list of hint strings; the constants supply the known hint values,
 * including unit markers for seconds, milliseconds and minutes.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.ACE.Abstract
{
    [AttributeUsage(AttributeTargets.Property)]
    public class UIHintsAttribute : Attribute
    {
        public const string VariableOnly = "variableonly";
        public const string PhoneNumber = "phone";
        public const string Password = "password";
        public const string TextArea = "textarea";
        public const string ForeignKey = "foreignkey";
        public const string NoEngageGateway = "noEngageGateway";
        public const string URL = "url";
        public const string EmailAddress = "email";
        public const string MultiEmailAddresses = "emails";
        public const string IPAddress = "ip";
        public const string MacAddress = "mac";
        public const string Seconds = "seconds";
        public const string MilliSeconds = "mseconds";
        public const string Minutes = "minutes";
        public const string Flag = "flag";
        public const string Any = "any";

        /// <summary>
        /// params lets callers list hints inline, and with no arguments Hints is empty. The array
        /// is copied into a new List, so later changes to the array do not reach Hints, while an
        /// explicit null array makes the List constructor throw ArgumentNullException.
        /// </summary>
        public UIHintsAttribute(params string[] hints)
        {
            Hints = new List<string>(hints);
        }

        /// <summary>
        /// The setter allows the list built at construction to be replaced.
        /// </summary>
        public IEnumerable<string> Hints { get; set; }
    }
}
