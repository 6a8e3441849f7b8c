/*
 * Turns stored door, reader and panel notifications into localized message text. Each handler
 * takes a tenant id and a StoredNotification and matches its StateVal, either exactly or by
 * prefix. It then picks a template from the Notifications resources, fills it with names from the
 * With* lookups for user, reader, card, panel or door, and returns the formatted string. Compound
 * states carry extra values after colons, which handlers split out and sometimes parse into enums
 * to show their descriptions. Most handlers return null for a StateVal they do not recognise, the
 * input-state handlers fall back to their first template, and the two door time-zone handlers
 * return an empty string or throw.
 */
namespace ProtectorNet.Notifications;

using System.Globalization;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;

using ProtectorNet.Lang;
using ProtectorNet.CommonActors;

public partial class MessageGenerator
{
    /// <summary>
    /// Four exact, case-sensitive states are handled. All but PIN_VALID pass user, reader and card
    /// number to the template in that order, and PIN_VALID passes only user and reader. The related
    /// records are optional, so a missing UserNotification, ReaderNotification or CardNotification
    /// hands a null id to its lookup. Any other StateVal, null included, gives null.
    /// </summary>
    private async Task<string> HandleReaderAccessGranted(Guid tenantId, StoredNotification notification)
    {
        if (notification.StateVal == "ACCESS_GRANTED")
        {
            var strLookup = Notifications.ReaderNotificationValidCardReadTitle;
            // The lookups are awaited one after another, and the template receives them as {0}
            // user, {1} reader and {2} card number.
            var userName = await WithUserName(tenantId, notification.UserNotification?.UserId);
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            var cardNumber = await WithCardNumber(tenantId, notification.CardNotification?.CardId);
            return string.Format(strLookup, userName, readerName, cardNumber);
        }
        // MASTER uses the same three lookups and argument order as a granted read, with its own
        // template.
        if (notification.StateVal == "MASTER")
        {
            var strLookup = Notifications.ReaderNotificationCardMasterTitle;
            var userName = await WithUserName(tenantId, notification.UserNotification?.UserId);
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            var cardNumber = await WithCardNumber(tenantId, notification.CardNotification?.CardId);
            return string.Format(strLookup, userName, readerName, cardNumber);
        }
        if (notification.StateVal == "PIN_VALID")
        {
            // No card lookup is made for a PIN entry, so this template gets only two arguments.
            var strLookup = Notifications.EventReaderCardPinValidTitle;
            var userName = await WithUserName(tenantId, notification.UserNotification?.UserId);
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            return string.Format(strLookup, userName, readerName);
        }
        if (notification.StateVal == "FIRST_CARD_IN_ACTIVATED")
        {
            var strLookup = Notifications.ReaderNotificationFirstCardInTitle;
            var userName = await WithUserName(tenantId, notification.UserNotification?.UserId);
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            var cardNumber = await WithCardNumber(tenantId, notification.CardNotification?.CardId);
            return string.Format(strLookup, userName, readerName, cardNumber);
        }
        return null;
    }

    /// <summary>
    /// StateVal must not be null here, since StartsWith is called on it. Both prefix tests ignore
    /// case using the current culture.
    /// </summary>
    private async Task<string> HandleReaderTripleSwipe(Guid tenantId, StoredNotification notification)
    {
        // This test must come before the plain TRIPLE_SWIPE_ACTIVATED test. That shorter prefix
        // also matches every value starting with TRIPLE_SWIPE_ACTIVATED_BY_USER and would send a
        // user activation to the action template.
        if (notification.StateVal.StartsWith("TRIPLE_SWIPE_ACTIVATED_BY_USER", StringComparison.CurrentCultureIgnoreCase))
        {
            var strLookup = Notifications.ReaderNotificationTripleSwipeActivatedTitle;
            var userName = await WithUserName(tenantId, notification.UserNotification?.UserId);
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            return string.Format(strLookup, userName, readerName);
        }

        if (notification.StateVal.StartsWith("TRIPLE_SWIPE_ACTIVATED", StringComparison.CurrentCultureIgnoreCase))
        {
            // The value has the form TRIPLE_SWIPE_ACTIVATED:<code>. Only the second part is read,
            // and any further parts are ignored.
            var split = notification.StateVal.Split(':');
            var actionDescription = "";
            // The else binds to the inner if, so the code is tried as a PanelActionCode first and
            // only on failure as a ReaderSpecialActionCode, both case-sensitively. With no second
            // part, or when neither parse succeeds, the description stays empty and the template
            // shows no action. Enum.TryParse also accepts numeric text, so a number is taken as a
            // PanelActionCode.
            if (split.Length > 1)
                if (Enum.TryParse<PanelActionCode>(split[1], out var panelActionCode))
                    actionDescription = DescriptiveEnumHelper.GetDescriptionForEnum(panelActionCode);
                else if (Enum.TryParse<ReaderSpecialActionCode>(split[1], out var readerSpecialActionCode))
                    actionDescription = DescriptiveEnumHelper.GetDescriptionForEnum(readerSpecialActionCode);

            var strLookup = Notifications.ReaderNotificationTripleSwipeActionActivatedTitle;
            // The action template gets the reader and the action description but no user name.
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            return string.Format(strLookup, readerName, actionDescription);
        }

        return null;
    }

    /// <summary>
    /// Both card format states show the text after the last colon. When StateVal has no colon,
    /// Split returns it whole, so a bare UNKNOWN_CARD_FORMAT shows that word itself as the format.
    /// </summary>
    private async Task<string> HandleReaderCredentialError(Guid tenantId, StoredNotification notification)
    {
        if (notification.StateVal.StartsWith("UNKNOWN_CARD_FORMAT", StringComparison.CurrentCultureIgnoreCase))
        {
            var strLookup = Notifications.ReaderUnknownCardFormat;
            var panelName = await WithPanelName(tenantId, notification.PanelNotification?.PanelId);
            // For UNKNOWN_CARD_FORMAT:x:y the last part y is shown, not x.
            return string.Format(strLookup, panelName, notification.StateVal.Split(':').Last());
        }

        if (notification.StateVal.StartsWith("LOCKED_CARD_FORMAT", StringComparison.CurrentCultureIgnoreCase))
        {
            var strLookup = Notifications.ReaderLockedCardFormat;
            var panelName = await WithPanelName(tenantId, notification.PanelNotification?.PanelId);
            // Unlike the unknown format, the locked format also passes the panel id and the
            // partition id, which makes the card format the fourth argument.
            return string.Format(strLookup, panelName, notification.PanelNotification?.PanelId, notification.PartitionId, notification.StateVal.Split(':').Last());
        }

        return null;
    }

    /// <summary>
    /// Every reader status uses one argument order: panel name, panel id, partition id, reader
    /// name. In each branch the reader name is looked up before the panel name. Matches are exact
    /// and case-sensitive, and any other value gives null.
    /// </summary>
    private async Task<string> HandleReaderStatus(Guid tenantId, StoredNotification notification)
    {
        if (notification.StateVal == "KEYPAD_BLOCKED")
        {
            var strLookup = Notifications.ReaderNotificationKeypadBlocked;
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            return string.Format(strLookup, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId, readerName);
        }
        if (notification.StateVal == "PIN_EXPECTED")
        {
            var strLookup = Notifications.ReaderNotificationExceptingPin;
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            return string.Format(strLookup, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId, readerName);
        }
        if (notification.StateVal == "TAMPER_NORMAL")
        {
            var strLookup = Notifications.ReaderNotificationTamperNormal;
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            return string.Format(strLookup, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId, readerName);
        }
        if (notification.StateVal == "TAMPER_TAMPERED")
        {
            var strLookup = Notifications.ReaderNotificationTamperTampered;
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            return string.Format(strLookup, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId, readerName);
        }
        if (notification.StateVal == "ONLINE")
        {
            var strLookup = Notifications.ReaderNotificationConnectionOnline;
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            return string.Format(strLookup, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId, readerName);
        }
        if (notification.StateVal == "OFFLINE")
        {
            var strLookup = Notifications.ReaderNotificationConnectionOffline;
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            return string.Format(strLookup, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId, readerName);
        }
        if (notification.StateVal == "SECURE")
        {
            var strLookup = Notifications.ReaderNotificationConnectionSecure;
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            return string.Format(strLookup, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId, readerName);
        }
        if (notification.StateVal == "SECURE_FAIL")
        {
            var strLookup = Notifications.ReaderNotificiationConnectionSecureFail;
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            return string.Format(strLookup, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId, readerName);
        }
        if (notification.StateVal == "NOT_ENCRYPTED")
        {
            var strLookup = Notifications.ReaderNotificationNotEncrypted;
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            return string.Format(strLookup, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId, readerName);
        }
        if (notification.StateVal == "NOT_ENCRYPTED_KEYPAD")
        {
            var strLookup = Notifications.ReaderNotificationNotEncryptedKeypad;
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            return string.Format(strLookup, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId, readerName);
        }
        return null;
    }

    /// <summary>
    /// StateVal is upper-cased with the current culture, so ON, on and On all match. A value
    /// outside the four cases keeps the initial ON template rather than failing. The door name is
    /// the only argument.
    /// </summary>
    private async Task<string> HandleAutoOpenerEnterInputstate(Guid tenantId, StoredNotification notification)
    {
        // This initial value is the fallback for unrecognised states; the ON case assigns the same
        // template again.
        var strLookup = Notifications.DoorNotificationAutoOpenToEnterOn;
        switch (notification.StateVal.ToUpper(CultureInfo.CurrentCulture))
        {
            case "ON":
                strLookup = Notifications.DoorNotificationAutoOpenToEnterOn;
                break;
            case "OFF":
                strLookup = Notifications.DoorNotificationAutoOpenToEnterOff;
                break;
            case "NOTCONNECTED":
                strLookup = Notifications.DoorNotificationAutoOpenToEnterDisconnected;
                break;
            case "SHORT":
                strLookup = Notifications.DoorNotificationAutoOpenToEnterShorted;
                break;
        }

        var doorName = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);
        return string.Format(strLookup, doorName);
    }

    /// <summary>
    /// Same shape as the enter handler but with the exit templates; unrecognised states again fall
    /// back to the ON template.
    /// </summary>
    private async Task<string> HandleAutoOpenerExitInputstate(Guid tenantId, StoredNotification notification)
    {
        var strLookup = Notifications.DoorNotificationAutoOpenToExitOn;
        switch (notification.StateVal.ToUpper(CultureInfo.CurrentCulture))
        {
            case "ON":
                strLookup = Notifications.DoorNotificationAutoOpenToExitOn;
                break;
            case "OFF":
                strLookup = Notifications.DoorNotificationAutoOpenToExitOff;
                break;
            case "NOTCONNECTED":
                strLookup = Notifications.DoorNotificationAutoOpenToExitDisconnected;
                break;
            case "SHORT":
                strLookup = Notifications.DoorNotificationAutoOpenToExitShorted;
                break;
        }

        var doorName = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);
        return string.Format(strLookup, doorName);
    }

    /// <summary>
    /// Maps the door contact input to one of four templates in the same way, falling back to the ON
    /// template for any other value.
    /// </summary>
    private async Task<string> HandleDoorContactInputState(Guid tenantId, StoredNotification notification)
    {
        var strLookup = Notifications.DoorNotificationDoorContactOn;
        switch (notification.StateVal.ToUpper(CultureInfo.CurrentCulture))
        {
            case "ON":
                strLookup = Notifications.DoorNotificationDoorContactOn;
                break;
            case "OFF":
                strLookup = Notifications.DoorNotificationDoorContactOff;
                break;
            case "NOTCONNECTED":
                strLookup = Notifications.DoorNotificationDoorContactDisconnected;
                break;
            case "SHORT":
                strLookup = Notifications.DoorNotificationDoorContactShorted;
                break;
        }

        var doorName = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);
        return string.Format(strLookup, doorName);
    }

    /// <summary>
    /// Same mapping for the motion input, with the ON template as the fallback.
    /// </summary>
    private async Task<string> HandleDoorMotion(Guid tenantId, StoredNotification notification)
    {
        var strLookup = Notifications.DoorNotificationDoorMotionOn;
        switch (notification.StateVal.ToUpper(CultureInfo.CurrentCulture))
        {
            case "ON":
                strLookup = Notifications.DoorNotificationDoorMotionOn;
                break;
            case "OFF":
                strLookup = Notifications.DoorNotificationDoorMotionOff;
                break;
            case "NOTCONNECTED":
                strLookup = Notifications.DoorNotificationDoorMotionDisconnected;
                break;
            case "SHORT":
                strLookup = Notifications.DoorNotificationDoorMotionShorted;
                break;
        }

        var doorName = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);
        return string.Format(strLookup, doorName);
    }

    /// <summary>
    /// Only REX_DENIED is handled, as an exact match; anything else gives null.
    /// </summary>
    private async Task<string> HandleDoorDebug(Guid tenantId, StoredNotification notification)
    {
        if (notification.StateVal == "REX_DENIED")
        {
            var strLookup = Notifications.DoorDebugRequestToExitIsDenied;
            var doorName = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);
            return string.Format(strLookup, doorName);
        }
        return null;
    }

    /// <summary>
    /// StateVal is "RESUMED", or "AUTO|MANUAL|TIME:&lt;DoorTimeZoneMode&gt;[:minutes]". A value
    /// with fewer than two parts gives an empty text; an unknown kind or mode throws.
    /// </summary>
    private async Task<string> HandleDoorOverrideState(Guid tenantId, StoredNotification notification)
    {
        // RESUMED is tested before splitting, so it needs no colon parts.
        if (notification.StateVal == "RESUMED")
        {
            return string.Format(Notifications.DoorNotificationTZModeOverrideDisabled,
                await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
        }

        // Example: AUTO:<mode>:15 splits into three parts, the kind AUTO, a DoorTimeZoneMode name
        // and the minutes 15.
        var parts = notification.StateVal.Split(':');
        if (parts.Length < 2)
        {
            return string.Empty;
        }

        // Enum.Parse ignores case here but throws an ArgumentException for text that is no
        // DoorTimeZoneMode name or number. Because this runs before the kind is checked, a bad
        // mode throws before a bad kind can.
        var mode = Enum.Parse<DoorTimeZoneMode>(parts[1], true).GetDescriptionForEnum();
        var minutes = 0;
        if (parts.Length > 2)
        {
            // If the third part is not an integer, TryParse leaves minutes at 0, so
            // TIME:<mode>:abc shows 0 minutes. A two-part value also shows 0.
            int.TryParse(parts[2], out minutes);
        }

        // The kind is matched case-sensitively, unlike the mode.
        string format = parts[0] switch
        {
            "AUTO" => Notifications.DoorNotificationTZModeOverrideAutoResumeEnabled,
            "MANUAL" => Notifications.DoorNotificationTZModeOverrideEnabled,
            "TIME" => Notifications.DoorNotificationTitleTZOverrideWithTimer,
            _ => throw new NotImplementedException(parts[0])
        };

        var doorName = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);
        // The MANUAL template takes no minutes.
        return parts[0] == "MANUAL"
            ? string.Format(format, doorName, mode)
            : string.Format(format, doorName, mode, minutes);
    }

    /// <summary>
    /// StateVal is "SCHEDULE|HOLIDAY|OTR:&lt;mode&gt;:&lt;timeout&gt;". The SCHEDULE mode may be
    /// an UnmanagedDoorTimeZoneMode name or a number, so a mode that is no DoorTimeZoneMode
    /// name is shown as sent.
    /// </summary>
    private async Task<string> HandleDoorTZState(Guid tenantId, StoredNotification notification)
    {
        // Fewer than two parts gives an empty string, so a value without a colon produces no text.
        // The third part, the timeout, is not read.
        var parts = notification.StateVal.Split(':');
        if (parts.Length < 2)
        {
            return string.Empty;
        }

        // TryParse ignores case and accepts numeric text of any value, so IsDefined is needed to
        // reject a number that names no member. Such a number, like any other unparsed text, is
        // passed to the template exactly as received. Example: SCHEDULE:<defined name> shows that
        // member's description, while SCHEDULE:<undefined number> shows the number itself.
        var mode = Enum.TryParse<DoorTimeZoneMode>(parts[1], true, out var doorMode) && Enum.IsDefined(doorMode)
            ? doorMode.GetDescriptionForEnum()
            : parts[1];

        // An unknown kind throws a NotImplementedException carrying the kind text, and the kind
        // match is case-sensitive.
        string format = parts[0] switch
        {
            "SCHEDULE" => Notifications.DoorDebugNotificationStandardTZChanged,
            "HOLIDAY" => Notifications.DoorDebugNotificationHTZChanged,
            "OTR" => Notifications.DoorDebugNotificationOTRChanged,
            _ => throw new NotImplementedException(parts[0])
        };

        return string.Format(format, await WithDoorName(tenantId, notification.DoorNotification?.DoorId), mode);
    }

    /// <summary>
    /// A state outside the four cases keeps the template assigned first, while each of the four
    /// cases uses its own DoorExitButton template.
    /// </summary>
    private async Task<string> HandleDoorExitButtonInputState(Guid tenantId, StoredNotification notification)
    {
        var strLookup = Notifications.DoorNotificationTitleExitButtonOn;
        switch (notification.StateVal.ToUpper(CultureInfo.CurrentCulture))
        {
            case "ON":
                strLookup = Notifications.DoorNotificationDoorExitButtonOn;
                break;
            case "OFF":
                strLookup = Notifications.DoorNotificationDoorExitButtonOff;
                break;
            case "NOTCONNECTED":
                strLookup = Notifications.DoorNotificationDoorExitButtonDisconnected;
                break;
            case "SHORT":
                strLookup = Notifications.DoorNotificationDoorExitButtonShorted;
                break;
        }

        var doorName = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);
        return string.Format(strLookup, doorName);
    }

    /// <summary>
    /// USER_TRIGGERED_ACTION and USER_ACTION_DENIED are exact matches with the order panel name,
    /// panel id, partition id, reader name. The four trailing empty strings give any further
    /// placeholders an empty value, and string.Format ignores arguments a template does not use.
    /// </summary>
    private async Task<string> HandleReaderAction(Guid tenantId, StoredNotification notification)
    {
        if (notification.StateVal == "USER_TRIGGERED_ACTION")
        {
            var strLookup = Notifications.ReaderNotificationUserActionTriggered;
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            return string.Format(strLookup, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId, readerName, "", "", "", "");
        }
        if (notification.StateVal == "USER_ACTION_DENIED")
        {
            var strLookup = Notifications.ReaderNotificationUserActionDenied;
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            return string.Format(strLookup, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId, readerName, "", "", "", "");
        }
        // ACTION_EXECUTED is a case-insensitive prefix. The action code is the part after the last
        // colon, parsed into PanelActionCode ignoring case. Enum.Parse throws when that part is no
        // member name or number, and a bare ACTION_EXECUTED tries to parse that whole text.
        if (notification.StateVal.StartsWith("ACTION_EXECUTED", StringComparison.CurrentCultureIgnoreCase))
        {
            var strLookup = Notifications.ReaderUserActionExecuted;
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            // Here the reader name comes first and the action description second, followed by five
            // empty strings.
            return string.Format(strLookup, readerName, DescriptiveEnumHelper.GetDescriptionForEnum((PanelActionCode) Enum.Parse(typeof(PanelActionCode), notification.StateVal.Split(':').Last(), true)), "", "", "", "", "");
        }
        return null;
    }

    /// <summary>
    /// Both anti-passback outcomes share the same argument order: user, reader, card, and an empty
    /// fourth place that the notification carries nothing for.
    /// </summary>
    private async Task<string> HandleAPBStatus(Guid tenantId, StoredNotification notification)
    {
        // Both states are exact, case-sensitive matches; any other value gives null.
        if (notification.StateVal == "APB_VIOLATED_NOT_ALLOWED")
        {
            var strLookup = Notifications.ReaderNotificationApbViolatedNotAllowedWithCard;
            var userName = await WithUserName(tenantId, notification.UserNotification?.UserId);
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            var cardNumber = await WithCardNumber(tenantId, notification.CardNotification?.CardId);
            return string.Format(strLookup, userName, readerName, cardNumber, "");
        }

        if (notification.StateVal == "APB_VIOLATED_ALLOWED")
        {
            var strLookup = Notifications.ReaderNotificationApbViolatedButAllowedWithCard;
            var userName = await WithUserName(tenantId, notification.UserNotification?.UserId);
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            var cardNumber = await WithCardNumber(tenantId, notification.CardNotification?.CardId);
            return string.Format(strLookup, userName, readerName, cardNumber, "");
        }
        return null;
    }

    /// <summary>
    /// The exact states are tested first. FORCED_OPEN equals only the bare value, so
    /// FORCED_OPEN_ENDED:&lt;reason&gt; reaches the prefix test below. Each branch formats just the
    /// door name, except the ended case, which adds the reason.
    /// </summary>
    private async Task<string> HandleDoorContactState(Guid tenantId, StoredNotification notification)
    {
        if (notification.StateVal == "CLOSED")
        {
            var strLookup = Notifications.DoorNotificationDoorClosed;
            var doorName = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);
            return string.Format(strLookup, doorName);
        }
        if (notification.StateVal == "UNLOCKED_BY_REX")
        {
            var strLookup = Notifications.DoorUnlockedByREX;
            var doorName = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);
            return string.Format(strLookup, doorName);
        }
        if (notification.StateVal == "HELD_OPEN")
        {
            var strLookup = Notifications.DoorNotificationDoorHeldOpen;
            var doorName = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);
            return string.Format(strLookup, doorName);
        }
        if (notification.StateVal == "OPEN")
        {
            var strLookup = Notifications.DoorNotificationDoorOpen;
            var doorName = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);
            return string.Format(strLookup, doorName);
        }
        if (notification.StateVal == "FORCED_OPEN")
        {
            var strLookup = Notifications.DoorNotificationDoorForcedOpen;
            var doorName = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);
            return string.Format(strLookup, doorName);
        }
        if (notification.StateVal == "OPEN_WITH_MOTION")
        {
            var strLookup = Notifications.DoorNotificationDoorOpenByMotion;
            var doorName = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);
            return string.Format(strLookup, doorName);
        }
        if (notification.StateVal.StartsWith("FORCED_OPEN_ENDED", StringComparison.CurrentCultureIgnoreCase))
        {
            // The reason is the text after the last colon, parsed case-sensitively into
            // ForcedOpenStoppedBy. If it does not parse, the notification gives null rather than a
            // text without a reason.
            if (!Enum.TryParse<ForcedOpenStoppedBy>(notification.StateVal.Split(':').Last(), out var stoppedBy))
            {
                return null;
            }
            var strLookup = Notifications.DoorNotificationForcedOpenEndedBy;
            var doorName = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);
            // The reason text comes from the Enums resource whose key is ForcedOpenStoppedBy_
            // followed by the parsed value, e.g. ForcedOpenStoppedBy_<member>.
            // ResourceManager.GetString returns null for a missing key, and string.Format renders
            // that as empty.
            return string.Format(strLookup, doorName, Enums.ResourceManager.GetString("ForcedOpenStoppedBy_" + stoppedBy));
        }

        return null;
    }

    /// <summary>
    /// All lock states are exact, case-sensitive matches that format the door name, except the
    /// unlock by interior push button, whose text names the panel.
    /// </summary>
    private async Task<string> HandleDoorLockState(Guid tenantId, StoredNotification notification)
    {
        // UNLOCKED is an exact match, so UNLOCKED_BY_MOTION and UNLOCKED_BY_INTERIOR_PUSH_BUTTON
        // never match it, and the order of these tests does not matter.
        if (notification.StateVal == "UNLOCKED")
        {
            var strLookup = Notifications.DoorNotificationDoorUnlocked;
            var doorName = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);
            return string.Format(strLookup, doorName);
        }
        if (notification.StateVal == "UNLOCKED_BY_MOTION")
        {
            var strLookup = Notifications.DoorNotificationDoorUnlockedByMotion;
            var doorName = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);
            return string.Format(strLookup, doorName);
        }
        if (notification.StateVal == "UNLOCKED_BY_INTERIOR_PUSH_BUTTON")
        {
            var strLookup = Notifications.DoorUnlockedByIPB;
            // No door lookup is made here; the template gets panel name, panel id and partition
            // id.
            return string.Format(strLookup, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId);
        }
        if (notification.StateVal == "LOCKED")
        {
            var strLookup = Notifications.DoorNotificationDoorLocked;
            var doorName = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);
            return string.Format(strLookup, doorName);
        }
        return null;
    }

    /// <summary>
    /// The time-zone, privilege and work-date denials share the access-denied template with user,
    /// reader, reason and card number in that order. The card and PIN denials take their number
    /// from StateVal instead of a card lookup.
    /// </summary>
    private async Task<string> HandleReaderAccessDenied(Guid tenantId, StoredNotification notification)
    {
        if (notification.StateVal == "WRONG_TZ")
        {
            var strLookup = Notifications.ReaderNotificationTitleAccessDenied;
            var userName = await WithUserName(tenantId, notification.UserNotification?.UserId);
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            var reason = Notifications.InvalidTimeZoneMessage;
            var cardNumber = await WithCardNumber(tenantId, notification.CardNotification?.CardId);
            return string.Format(strLookup, userName, readerName, reason, cardNumber);
        }
        if (notification.StateVal == "NO_PRIVILEGE")
        {
            var strLookup = Notifications.ReaderNotificationTitleAccessDenied;
            var userName = await WithUserName(tenantId, notification.UserNotification?.UserId);
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            var reason = Notifications.InvalidPrivilegeMessage;
            var cardNumber = await WithCardNumber(tenantId, notification.CardNotification?.CardId);
            return string.Format(strLookup, userName, readerName, reason, cardNumber);
        }
        if (notification.StateVal == "WRONG_SECURITY_LEVEL")
        {
            var strLookup = Notifications.ReaderNotificationsTitleInvalidSecurityLevel;
            var userName = await WithUserName(tenantId, notification.UserNotification?.UserId);
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            return string.Format(strLookup, userName, readerName);
        }
        // CARD_INVALID:<site>:<card> is shown as site-card, e.g. CARD_INVALID:12:3456 becomes
        // 12-3456. A missing site shows ??? and a missing card shows ?????, so a bare CARD_INVALID
        // becomes ???-?????.
        if (notification.StateVal.StartsWith("CARD_INVALID", StringComparison.CurrentCultureIgnoreCase))
        {
            var split = notification.StateVal.Split(':');
            var siteCode = split.Length > 1 ? split[1] : "???";
            var cardNumber = split.Length > 2 ? split[2] : "?????";
            var strLookup = Notifications.ReaderNotificationTitleAccessDenied;
            var userName = await WithUserName(tenantId, notification.UserNotification?.UserId);
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            return string.Format(
                strLookup,
                userName,
                readerName,
                Notifications.InvalidCardRead,
                $"{siteCode}-{cardNumber}");
        }
        // This prefix test uses the default StartsWith, which is case-sensitive, unlike the
        // CARD_INVALID test. The PIN after the first colon is shown after 0-, e.g.
        // INCORRECT_PIN:1234 becomes 0-1234, and as ??? when missing.
        if (notification.StateVal.StartsWith("INCORRECT_PIN"))
        {
            var split = notification.StateVal.Split(':');
            var pinNumber = split.Length > 1 ? split[1] : "???";
            var strLookup = Notifications.ReaderNotificationTitleAccessDenied;
            var userName = await WithUserName(tenantId, notification.UserNotification?.UserId);
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            return string.Format(strLookup, userName, readerName, Notifications.InvalidPin, $"0-{pinNumber}");
        }
        if (notification.StateVal == "INVALID_LAST_WORK_DATE")
        {
            var strLookup = Notifications.ReaderNotificationTitleAccessDenied;
            var userName = await WithUserName(tenantId, notification.UserNotification?.UserId);
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            var reason = Notifications.InvalidLastWorkDate;
            var cardNumber = await WithCardNumber(tenantId, notification.CardNotification?.CardId);
            return string.Format(strLookup, userName, readerName, reason, cardNumber);
        }
        if (notification.StateVal == "INVALID_START_WORK_DATE")
        {
            var strLookup = Notifications.ReaderNotificationTitleAccessDenied;
            var userName = await WithUserName(tenantId, notification.UserNotification?.UserId);
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            var reason = Notifications.InvalidStartWorkDate;
            var cardNumber = await WithCardNumber(tenantId, notification.CardNotification?.CardId);
            return string.Format(strLookup, userName, readerName, reason, cardNumber);
        }
        // MAN_TRAP uses its own template with the panel and the reader.
        if (notification.StateVal == "MAN_TRAP")
        {
            // The arguments follow the reader status order: panel name, panel id, partition id,
            // reader name.
            var strLookup = Notifications.ReaderNotificationDoorBannedFromUnlocking;
            var readerName = await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId);
            return string.Format(strLookup, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId, readerName);
        }

        return null;
    }

    /// <summary>
    /// Only the battery and debug-mode texts name the panel. The USER_ entries format just the
    /// value after the first colon, and a missing value gives an empty argument.
    /// </summary>
    private async Task<string> HandlePanelDebug(Guid tenantId, StoredNotification notification)
    {
        // BATTERY_INFO:<a>:<b>:<c> fills up to three values after the panel name. Missing parts
        // become empty, and parts beyond the fourth are ignored.
        if (notification.StateVal.StartsWith("BATTERY_INFO", StringComparison.CurrentCultureIgnoreCase))
        {
            var split = notification.StateVal.Split(':');
            var strLookup = Notifications.PanelEventDebugPanelBatteryInfo;
            var panelName = await WithPanelName(tenantId, notification.PanelNotification?.PanelId);
            return string.Format(
                strLookup,
                panelName,
                split.Length > 1 ? split[1] : "",
                split.Length > 2 ? split[2] : "",
                split.Length > 3 ? split[3] : "");
        }

        if (notification.StateVal == "DEBUG_ACTIVATED")
        {
            var strLookup = Notifications.PanelDebugNotificationDebugModeStarted;
            var panelName = await WithPanelName(tenantId, notification.PanelNotification?.PanelId);
            return string.Format(strLookup, panelName);
        }

        if (notification.StateVal == "DEBUG_DEACTIVATED")
        {
            var strLookup = Notifications.PanelDebugNotificationDebugModeStopped;
            var panelName = await WithPanelName(tenantId, notification.PanelNotification?.PanelId);
            return string.Format(strLookup, panelName);
        }

        // The holiday time-zone mode is parsed as a PanelActionCode, ignoring case. Enum.Parse
        // throws for text that is no member name or number.
        if (notification.StateVal.StartsWith("USER_HTZ_MODE", StringComparison.CurrentCultureIgnoreCase))
        {
            var split = notification.StateVal.Split(':');
            return string.Format(
                Notifications.UserDebugNotificationHolidayTimeZoneMode,
                split.Length > 1 ? DescriptiveEnumHelper.GetDescriptionForEnum((PanelActionCode) Enum.Parse(typeof(PanelActionCode), split[1], true)) : "");
        }
        if (notification.StateVal.StartsWith("USER_HG", StringComparison.CurrentCultureIgnoreCase))
        {
            var split = notification.StateVal.Split(':');
            return string.Format(
                Notifications.UserDebugNotificationUserHolidayGroupIndex,
                split.Length > 1 ? split[1] : "");
        }
        // The time-zone mode is parsed as UserTimeZoneMode and throws in the same way, while the
        // index entries show the raw text.
        if (notification.StateVal.StartsWith("USER_TZ_MODE", StringComparison.CurrentCultureIgnoreCase))
        {
            var split = notification.StateVal.Split(':');
            return string.Format(
                Notifications.UserDebugNotificationUserTimeZoneMode,
                split.Length > 1 ? DescriptiveEnumHelper.GetDescriptionForEnum((UserTimeZoneMode) Enum.Parse(typeof(UserTimeZoneMode), split[1], true)) : "");
        }
        if (notification.StateVal.StartsWith("USER_TZ_INDEX", StringComparison.CurrentCultureIgnoreCase))
        {
            var split = notification.StateVal.Split(':');
            return string.Format(
                Notifications.UserDebugNotificationUserTimeZoneIndex,
                split.Length > 1 ? split[1] : "");
        }

        return null;
    }

    /// <summary>
    /// Not async: each result is already known, so it is wrapped with Task.FromResult, and tenantId
    /// is not used. StateVal must not be null, since StartsWith is called on it.
    /// </summary>
    private Task<string> HandlePanelError(Guid tenantId, StoredNotification notification)
    {
        if (notification.StateVal.StartsWith("UNKNOWN_EVENT", StringComparison.CurrentCultureIgnoreCase))
        {
            var split = notification.StateVal.Split(':');
            // UNKNOWN_EVENT needs at least six colon parts; with fewer, only the generic title is
            // returned.
            if (split.Length < 6)
            {
                return Task.FromResult(Notifications.UnknownNotificationTitle);
            }
            // The parts are passed out of order: {0} gets part 5, {1} part 3, {2} part 4, {3} part
            // 1 and {4} part 2. Example: UNKNOWN_EVENT:a:b:c:d:e gives the arguments e, c, d, a,
            // b, and parts after the sixth are ignored.
            return Task.FromResult(string.Format(Notifications.UnknownNotificationMessage, split[5], split[3], split[4], split[1], split[2]));
        }
        // Any other panel error gives a completed task whose result is null.
        return Task.FromResult<string>(null);
    }
}
