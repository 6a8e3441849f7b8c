/*
 * Marked Obsolete; it carries no fields, and PopulateFieldsFromData ignores the data and returns
 * an empty instance.
 */
namespace ProtectorNet.Controllers
{
    using System;

    [Obsolete]
    public class HeresYourNewIDPanelCommand
    {
        private HeresYourNewIDPanelCommand()
        { }

        public static HeresYourNewIDPanelCommand PopulateFieldsFromData(byte[] data)
        {
            return new HeresYourNewIDPanelCommand();
        }
    }
}
