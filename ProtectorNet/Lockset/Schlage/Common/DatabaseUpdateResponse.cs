/*
 * Response data with an update id, a Queue integer and error messages.
 */
namespace ProtectorNet.Lockset.Schlage.Common;

public class DatabaseUpdateResponse
{
    public int UpdateId { get; set; }
    public int Queue { get; set; }
    /// <summary>
    /// With no initializer this list is null until something assigns it.
    /// </summary>
    public List<string> Errors{ get; set; }
}
