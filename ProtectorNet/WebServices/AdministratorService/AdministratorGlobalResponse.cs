/*
 * The administrator as saved, answered by the privileges update.
 */
namespace ProtectorNet.WebServices.AdministratorService
{
    public class AdministratorGlobalResponse<T>
    {
        public T Result { get; set; }

        public AdministratorGlobalResponse(T result)
        {
            Result = result;
        }
    }
}
