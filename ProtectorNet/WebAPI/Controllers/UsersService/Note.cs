/*
 * Holds a note's text value together with a Class string.
 */
namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    public class Note
    {
        public string Value { get; set; }
        public string Class { get; set; }
    }
}
