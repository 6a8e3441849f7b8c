/*
 * Response body that wraps one found item of type T as Result.
 */
namespace ProtectorNet.WebAPI.Common.DTOs
{
    public class GenericFindResponse<T>
    {
        public T Result { get; set; }

        public GenericFindResponse(T result)
        {
            Result = result;
        }
    }
}
