/*
 * Four kinds of user description field, each with a Description attribute that repeats its own
 * member name.
 */
using System.ComponentModel;

namespace ProtectorNet.CommonActors
{
    public enum UserDescriptionType
    {
        [Description("String")]
        String,
        [Description("Checkbox")]
        Checkbox,
        [Description("Dropdown")]
        Dropdown,
        [Description("Date")]
        Date
    }
}
