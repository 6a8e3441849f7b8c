/*
 * A variable that is set from an IT value and read back, through a context, as OT.
 */
using ProtectorNet.ACE.Abstract;
using System.Threading.Tasks;

namespace ProtectorNet.ACE.ActionVariables
{
    public interface IActionVariable<IT, OT>
    {
        Task<OT> GetValue(IActionContext context);

        void SetValue(IT val);
    }
}
