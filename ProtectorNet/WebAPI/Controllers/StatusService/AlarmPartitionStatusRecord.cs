/*
 * Adds an integer Index to the shared base status fields.
 */
namespace ProtectorNet.WebAPI.Controllers.StatusService;

public class AlarmPartitionStatusRecord : BaseStatusRecord
{
    public int Index { get; set; }
}
