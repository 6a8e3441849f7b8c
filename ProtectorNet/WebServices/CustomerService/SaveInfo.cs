/*
 * Request body of a new e-mail template save (POST /api/Customer/Email/Templates/{id}): the save's
 * name with the subject and body it keeps.
 */
namespace ProtectorNet.WebServices.CustomerService
{
    public class SaveInfo
    {
        public string Name { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }
}
