/*
 * The result of one call to the lock vendor's cloud API: whether it succeeded, the error text when
 * it did not, and the object the call returned.
 */
namespace ProtectorNet.Kaba;

public class KabaAPIResponse<T>
{
    public bool IsSuccess { get; set; }
    public string ErrorMessage { get; set; }
    public T ResponseObject { get; set; }
}
