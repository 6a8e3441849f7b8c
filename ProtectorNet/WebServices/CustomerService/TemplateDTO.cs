/*
 * An e-mail template as the template list returns it: its saves and the one in use.
 */
using System.Collections.Generic;
using ProtectorNet.Db;

namespace ProtectorNet.WebServices.CustomerService
{
    public class TemplateDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public TemplateType Type { get; set; }
        public int CurrentSaveId { get; set; }
        public List<SaveDTO> Saves { get; set; }
    }
}
