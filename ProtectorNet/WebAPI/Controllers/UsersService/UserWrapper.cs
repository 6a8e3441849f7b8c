/*
 * Carries a user's id, first and last name, and customer id.
 */
namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    public class UserWrapper
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int CustomerId { get; set; }
    }
}
