/*
 * Action result with one settable Item property and a parameterless constructor, so it can be
 * created empty and filled in afterwards. Nothing in this class assigns Item, so it stays null
 * until a caller sets it.
 */
using ProtectorLibrary.Common.Linking;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Database.SQL.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Email;
using ProtectorNet.Lang;
using ProtectorNet.Linking.NodeConfigurations;
using ProtectorNet.Lockset.Schlage.Common.Net.HID.Utilities;
using ProtectorNet.NCE;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.PanelChangeTracker.Abstract;
using ProtectorNet.TaskManager;
using ProtectorNet.Utilities;

namespace ProtectorNet.ACE
{
    public class StubbedActionResult : IActionResult
    {
        public object Item { get; set; }
        public StubbedActionResult() { }
    }
}
