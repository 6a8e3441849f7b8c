/*
 * Holds one id string with its allow flag, and nothing more.
 */
namespace ProtectorNet.Db
{
    public class PrivilegeTemplateArrayItem
    {
        public string Id { get; set; }

        public bool Allow { get; set; }
    }
}
