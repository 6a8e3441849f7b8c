/*
 * Property attribute that holds string hints telling an editor how to show an action parameter.
 * The constants are the hint values, and several can be given at once.
 */
using System.Collections.Generic;

namespace ProtectorNet.ACE.Abstract
{
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class UIHintsAttribute : System.Attribute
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

        public const string   MacAddress = "mac";

        public const string Seconds = "seconds";

        public const string MilliSeconds = "mseconds";

        public const string Minutes = "minutes";
        public const string Flag = "flag";
        public const string Any = "any";

        public const string SoftwareInput = "swInput";

        public UIHintsAttribute(params string[] hints)
        {
            // The params array is copied into a new list, so giving no arguments leaves Hints
            // empty. An explicit null array makes the List constructor throw
            // ArgumentNullException.
            Hints = new List<string>(hints);
        }

        public IEnumerable<string> Hints { get; set; }

    }
}
