/*
 * The vendor cloud's wire form (E-Plex REST, JSON): The vendor's answer to a command: its status, and an error code with its text (0 is no error).
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public sealed class CommandResultDTO
{
    public int CommandID { get; set; }
    public int Status { get; set; }
    public int ErrorCode { get; set; }
    public string ErrorString { get; set; }
    public bool IsSuccess => ErrorCode == 0;
}
