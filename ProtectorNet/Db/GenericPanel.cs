/*
 * A HardwarePanel subclass whose SetDefaults override is empty, so calling it changes nothing.
 */
namespace ProtectorNet.Db
{
    public class GenericPanel : HardwarePanel    
    {
        public override void SetDefaults()
        {

        }
    }
}
