/*
 * The answer of an Entra ID call: its result, or the message of why it failed.
 */
namespace ProtectorNet.EntraID.DTO;

public class EntraResponse<T>
{
    public bool IsSuccessful { get; set; }
    public string ErrorMessage { get; set; }
    public T Result { get; set; }
}
