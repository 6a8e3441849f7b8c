/*
 * Request body of an e-mail template edit (PUT /api/Customer/Email/Templates/{id}): the Id of the
 * save to overwrite with this name, subject and body.
 */
namespace ProtectorNet.WebServices.CustomerService
{
    public class UpdateEmailTemplateRequest
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }
}
