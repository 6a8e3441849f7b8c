/*
 * One saved version of an e-mail template as the template list returns it.
 */
namespace ProtectorNet.WebServices.CustomerService
{
    public class SaveDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }
}
