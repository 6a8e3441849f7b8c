/*
 * Pairs an Allow string with a Deny string and has no validation or behaviour of its own.
 */
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db
{
    public class PrivilegeTemplateItem
    {
        public string Allow { get; set; }

        public string Deny { get; set; }
    }
}
