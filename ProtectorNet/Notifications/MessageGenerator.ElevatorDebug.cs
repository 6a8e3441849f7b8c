/*
 * Turns elevator floor debug notifications into localized text by choosing a resource format
 * string from the notification's StateVal and filling it with elevator, floor, user and card
 * names. Those names come from the WithElevatorName, WithFloorName, WithUserName and
 * WithCardNumber helpers, each awaited in turn with the tenant id. One method handles floor access
 * events, a second handles time-zone override start and end, and a third handles floor mode
 * changes. The second and third read StateVal as colon-separated fields: a keyword, a
 * FloorTimeZoneMode name and an optional timeout. Unusual input gives different results per
 * method: null, an empty string or an exception.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Notifications
{
    public partial class MessageGenerator
    {
        /// <summary>
        /// Maps the four access-event states to their formats and returns null when StateVal
        /// matches none of them, so callers must be ready for a null message. The null-conditional
        /// accesses pass a null id to the helpers when the related elevator, floor, user or card
        /// record is absent.
        /// </summary>
        public async Task<string> MessageForElevatorDebugFloor(Guid tenantId, StoredNotification notification)
        {
            switch (notification.StateVal)
            {
                case "NOT_ALLOWED_WITHOUT_CARD":
                    {
                        var format = ProtectorNet.Lang.Notifications.ElevatorFloorNotAllowedWithoutCard;
                        // Arguments are positional: elevator is index 0 and floor is index 1, and
                        // the two card cases below also pass the user as 2 and the card as 3.
                        return string.Format(format,
                            await WithElevatorName(tenantId, notification.ElevatorNotification?.ElevatorId),
                            await WithFloorName(tenantId, notification.FloorNotification?.FloorId));
                    }
                case "UNLOCKED_WITH_CARD":
                    {
                        var format = ProtectorNet.Lang.Notifications.ElevatorFloorUnlockedWithCard;
                        return string.Format(format,
                            await WithElevatorName(tenantId, notification.ElevatorNotification?.ElevatorId),
                            await WithFloorName(tenantId, notification.FloorNotification?.FloorId),
                            await WithUserName(tenantId, notification.UserNotification?.UserId),
                            await WithCardNumber(tenantId, notification.CardNotification?.CardId)
                        );
                    }
                case "UNLOCKED_WITHOUT_CARD":
                    {
                        var format = ProtectorNet.Lang.Notifications.ElevatorFloorUnlockedWithoutCard;
                        return string.Format(format,
                            await WithElevatorName(tenantId, notification.ElevatorNotification?.ElevatorId),
                            await WithFloorName(tenantId, notification.FloorNotification?.FloorId)
                        );
                    }
                case "NOT_ALLOWED_WITH_CARD":
                    {
                        var format = ProtectorNet.Lang.Notifications.ElevatorFloorNotAllowedWithCard;
                        return string.Format(format,
                            await WithElevatorName(tenantId, notification.ElevatorNotification?.ElevatorId),
                            await WithFloorName(tenantId, notification.FloorNotification?.FloorId),
                            await WithUserName(tenantId, notification.UserNotification?.UserId),
                            await WithCardNumber(tenantId, notification.CardNotification?.CardId)
                        );
                    }
            }
            return null;
        }

        public async Task<string> MessageForElevatorDebugNormalState(Guid tenantId, StoredNotification notification)
        {
            // RESUMED is tested before splitting because it carries no mode or timeout fields, and
            // so would otherwise fall into the fewer-than-two-fields branch and return an empty
            // string.
            if (notification.StateVal == "RESUMED")
            {
                var format = ProtectorNet.Lang.Notifications.ElevatorFloorTzModeOverrideDisabled;
                return string.Format(format,
                    await WithElevatorName(tenantId, notification.ElevatorNotification?.ElevatorId),
                    await WithFloorName(tenantId, notification.FloorNotification?.FloorId)
                );
            }
            // For a value shaped like TIME:<mode>:30, the fields become keyword TIME, a mode name,
            // and a timeout of 30.
            var parts = notification.StateVal.Split(':');
            // A lone keyword such as MANUAL yields an empty string here rather than null or an
            // exception.
            if (parts.Length < 2)
                return string.Empty;
            var enable = parts[0];
            // The parse ignores case and throws if the second field is not a FloorTimeZoneMode
            // member name. The message then shows the enum's descriptive text, not the raw field.
            var panelMode = DescriptiveEnumHelper.GetDescriptionForEnum((FloorTimeZoneMode)Enum.Parse(typeof(FloorTimeZoneMode), parts[1], true));
            // The timeout stays 0 when the third field is missing. TryParse also writes 0 when the
            // field is not an integer, so a value such as AUTO:<mode>:abc reports a timeout of 0.
            var timeOut = 0;
            if (parts.Length > 2)
                int.TryParse(parts[2], out timeOut);
            switch (enable)
            {
                case "AUTO":
                    {
                        var format = ProtectorNet.Lang.Notifications.ElevatorFloorTzModeOverrideEnabledWithAutoResumeAndTimeOut;
                        return string.Format(format,
                            await WithElevatorName(tenantId, notification.ElevatorNotification?.ElevatorId),
                            await WithFloorName(tenantId, notification.FloorNotification?.FloorId),
                            panelMode,
                            timeOut
                            );
                    }
                case "MANUAL":
                    {
                        var format = ProtectorNet.Lang.Notifications.ElevatorFloorTzModeOverrideEnabled;
                        return string.Format(format,
                            await WithElevatorName(tenantId, notification.ElevatorNotification?.ElevatorId),
                            await WithFloorName(tenantId, notification.FloorNotification?.FloorId),
                                panelMode
                            );
                    }
                case "TIME":
                    {
                        var format = ProtectorNet.Lang.Notifications.ElevatorFloorTzModeOverrideEnabledWithTimeOut;
                        return string.Format(format,
                            await WithElevatorName(tenantId, notification.ElevatorNotification?.ElevatorId),
                            await WithFloorName(tenantId, notification.FloorNotification?.FloorId),
                            panelMode,
                            timeOut
                            );
                    }
                default:
                    // An unrecognized keyword throws with the keyword as the exception message, so
                    // this method fails loudly where the floor-event method returns null.
                    throw new NotImplementedException(enable);
            }
        }

        public async Task<string> MessageForElevatorDebugFloorModeChanged(Guid tenantId, StoredNotification notification)
        {
            // Uses the same keyword:mode[:timeout] layout as the override method, with identical
            // rules for short input, the mode parse and the timeout default.
            var parts = notification.StateVal.Split(':');
            if (parts.Length < 2)
                return string.Empty;
            var mode = parts[0];
            var panelMode = DescriptiveEnumHelper.GetDescriptionForEnum((FloorTimeZoneMode)Enum.Parse(typeof(FloorTimeZoneMode), parts[1], true));
            var timeOut = 0;
            if (parts.Length > 2)
                int.TryParse(parts[2], out timeOut);
            switch (mode)
            {
                case "OTR":
                    {
                        var format = ProtectorNet.Lang.Notifications.ElevatorDebugFloorOTZModeChangedWithResume;
                        return string.Format(format,
                            await WithElevatorName(tenantId, notification.ElevatorNotification?.ElevatorId),
                            await WithFloorName(tenantId, notification.FloorNotification?.FloorId),
                            panelMode,
                            timeOut);
                    }
                case "HOLIDAY":
                    {
                        var format = ProtectorNet.Lang.Notifications.ElevatorDebugFloorHTZModeChangedWithResume;
                        return string.Format(format,
                            await WithElevatorName(tenantId, notification.ElevatorNotification?.ElevatorId),
                            await WithFloorName(tenantId, notification.FloorNotification?.FloorId),
                            panelMode,
                            timeOut);
                    }
                // Any keyword other than OTR or HOLIDAY, including an empty one, falls back to the
                // general time-zone format. This method therefore never throws for an unknown
                // keyword; only an invalid mode name can make it throw.
                default:
                    {
                        var format = ProtectorNet.Lang.Notifications.ElevatorDebugFloorTZModeChangedWithResume;
                        return string.Format(format,
                            await WithElevatorName(tenantId, notification.ElevatorNotification?.ElevatorId),
                            await WithFloorName(tenantId, notification.FloorNotification?.FloorId),
                            panelMode,
                            timeOut);
                    }
            }
        }
    }
}
