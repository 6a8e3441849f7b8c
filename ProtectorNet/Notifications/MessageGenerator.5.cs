/*
 * MessageGenerator builds localized message text for stored notifications through nested
 * asynchronous step machines that all follow the same pattern. Each machine reads
 * notification.StateVal and picks a template and a branch index. It then awaits a name lookup on
 * the generator for the tenant and the related id, and formats the name with the branch's extra
 * arguments into a string. MoveNext moves the result or any exception onto the builder's task. The
 * public fields must be filled, and state must be negative, before the first MoveNext so that the
 * start path runs.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Notifications.Abstract;
using LangNotifications = ProtectorNet.Lang.Notifications;

namespace ProtectorNet.Notifications
{
    public partial class MessageGenerator
    {
        private sealed partial class ConvertToOldStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            /// <summary>
            /// Does nothing; the builder gets this instance directly through
            /// AwaitUnsafeOnCompleted, so no machine has to be recorded here.
            /// </summary>
            [DebuggerHidden]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Builds the alarm panel error text. StateVal MASTERCODE, ACCESSCODE or INTEGRATIONID
        /// selects the AlarmPanelError template and a fixed reason, the panel name is fetched, and
        /// both are formatted into the template. Any other StateVal faults the task with
        /// NotImplementedException.
        /// </summary>
        private sealed class AlarmPanelErrorStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            /// <summary>
            /// Negative before the first MoveNext and while running; 0, 1 or 2 while suspended,
            /// naming the branch to finish on resume; -2 once the task has a result or an
            /// exception.
            /// </summary>
            public int state;

            /// <summary>
            /// Produces the Task&lt;string&gt; for this work; the string or exception set on it is
            /// what awaiting code receives.
            /// </summary>
            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<string> builder;

            /// <summary>
            /// Tenant scope passed to the panel name lookup.
            /// </summary>
            public global::System.Guid tenantId;

            /// <summary>
            /// Supplies StateVal and the optional AlarmPanelNotification; when that is null, a null
            /// panel id is passed to the lookup.
            /// </summary>
            public global::ProtectorNet.Db.StoredNotification notification;

            /// <summary>
            /// Instance whose WithAlarmPanelName supplies the panel name.
            /// </summary>
            public global::ProtectorNet.Notifications.MessageGenerator generator;

            private string statusValue;

            /// <summary>
            /// The templates and names are kept per branch in fields so that they survive a
            /// suspension; only the pair for the chosen branch is ever set.
            /// </summary>
            private string masterCodeTemplate;

            private string masterCodeName;

            private string accessCodeTemplate;

            private string accessCodeName;

            private string integrationTemplate;

            private string integrationName;

            /// <summary>
            /// Holds the pending name lookup while suspended; it is cleared on resume so the
            /// machine stops referring to the finished task.
            /// </summary>
            private global::System.Runtime.CompilerServices.TaskAwaiter<string> awaiter;

            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                string result;
                try
                {
                    // TryComplete returns false only after it has registered a continuation; the
                    // task then stays pending and MoveNext runs again later.
                    if (!TryComplete(out result))
                    {
                        return;
                    }
                }
                catch (Exception exception)
                {
                    // Any exception from the lookup or from formatting, including
                    // NotImplementedException for an unknown StateVal, goes onto the task instead
                    // of propagating to the code that called MoveNext.
                    state = -2;
                    builder.SetException(exception);
                    return;
                }
                // Setting -2 before SetResult records that the machine has finished and will not
                // be resumed.
                state = -2;
                builder.SetResult(result);
            }

            private bool TryComplete(out string result)
            {
                // A negative state means this is the first entry; 0 to 2 means the saved branch is
                // being resumed.
                int num = state;
                global::System.Runtime.CompilerServices.TaskAwaiter<string> nameAwaiter;
                if (num < 0)
                {
                    statusValue = notification.StateVal;
                    // Only these three exact, case-sensitive values are accepted; the branch index
                    // picked here later chooses the reason text.
                    switch (statusValue)
                    {
                        case "MASTERCODE":
                            masterCodeTemplate = LangNotifications.AlarmPanelError;
                            num = 0;
                            break;
                        case "ACCESSCODE":
                            accessCodeTemplate = LangNotifications.AlarmPanelError;
                            num = 1;
                            break;
                        case "INTEGRATIONID":
                            integrationTemplate = LangNotifications.AlarmPanelError;
                            num = 2;
                            break;
                        default:
                            throw new NotImplementedException(notification.StateVal);
                    }
                    // Example: StateVal ACCESSCODE gives branch 1, so the panel name is fetched
                    // for this tenant and later formatted with Invalid Access Code as the second
                    // argument.
                    nameAwaiter = generator.WithAlarmPanelName(tenantId, notification.AlarmPanelNotification?.AlarmPanelId).GetAwaiter();
                    // If the lookup has already finished, execution falls straight through to
                    // formatting with num still holding the branch index, and nothing suspends.
                    if (!nameAwaiter.IsCompleted)
                    {
                        // Saving the branch index in state is what tells the resume path below
                        // which template and reason to use.
                        state = num;
                        awaiter = nameAwaiter;
                        AlarmPanelErrorStateMachine stateMachine = this;
                        // Arranges for MoveNext to be called again once the lookup completes.
                        builder.AwaitUnsafeOnCompleted(ref nameAwaiter, ref stateMachine);
                        result = null;
                        return false;
                    }
                }
                else
                {
                    // On resume the saved awaiter is taken back and its field cleared, and state
                    // returns to -1 to mark the machine as running again.
                    nameAwaiter = awaiter;
                    awaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter<string>);
                    state = -1;
                }
                // GetResult rethrows a failed lookup, and MoveNext turns that into a faulted task.
                switch (num)
                {
                    case 0:
                        masterCodeName = nameAwaiter.GetResult();
                        result = string.Format(masterCodeTemplate, masterCodeName, "Invalid Master Code");
                        break;
                    case 1:
                        accessCodeName = nameAwaiter.GetResult();
                        result = string.Format(accessCodeTemplate, accessCodeName, "Invalid Access Code");
                        break;
                    // The default covers branch 2, INTEGRATIONID, the only other index that can
                    // reach this point.
                    default:
                        integrationName = nameAwaiter.GetResult();
                        result = string.Format(integrationTemplate, integrationName, "Invalid Integration ID");
                        break;
                }
                return true;
            }

            /// <summary>
            /// Empty, for the same reason as in the other machines.
            /// </summary>
            [DebuggerHidden]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Builds action plan status text from StateVal: STARTED or FINISHED with the plan name,
        /// FAILED with either a stored message or the plan name plus a no-actions text. Any other
        /// value gives an empty string.
        /// </summary>
        private sealed class ActionPlanMessageStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            /// <summary>
            /// Same meaning as in the alarm panel machine: negative while running, 0 to 2 while
            /// suspended, -2 when done.
            /// </summary>
            public int state;

            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<string> builder;

            public global::System.Guid tenantId;

            public global::ProtectorNet.Db.StoredNotification notification;

            /// <summary>
            /// Instance whose WithActionPlanName supplies the plan name.
            /// </summary>
            public global::ProtectorNet.Notifications.MessageGenerator generator;

            private string statusValue;

            private string startedTemplate;

            private string actionPlanName;

            private string finishedTemplate;

            private string finishedPlanName;

            private string invalidTemplate;

            private string invalidPlanName;

            /// <summary>
            /// Pending plan name lookup, kept only while suspended.
            /// </summary>
            private global::System.Runtime.CompilerServices.TaskAwaiter<string> awaiter;

            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                string result;
                try
                {
                    // A false return means a continuation was registered and the task is still
                    // pending.
                    if (!TryComplete(out result))
                    {
                        return;
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions from the lookup or from formatting end up on the task.
                    state = -2;
                    builder.SetException(exception);
                    return;
                }
                state = -2;
                builder.SetResult(result);
            }

            private bool TryComplete(out string result)
            {
                int num = state;
                global::System.Runtime.CompilerServices.TaskAwaiter<string> nameAwaiter;
                if (num < 0)
                {
                    statusValue = notification.StateVal;
                    // Matching is exact and case-sensitive; the chosen index decides the template
                    // and the arguments used after the lookup.
                    switch (statusValue)
                    {
                        case "STARTED":
                            startedTemplate = LinkingMessages.ActionPlanStarted;
                            num = 0;
                            break;
                        case "FINISHED":
                            finishedTemplate = LinkingMessages.ActionPlanFinished;
                            num = 1;
                            break;
                        case "FAILED":
                            // When a MessageNotification is attached, its Message is the whole
                            // result and no plan name is fetched.
                            if (notification.MessageNotification != null)
                            {
                                result = notification.MessageNotification?.Message;
                                return true;
                            }
                            invalidTemplate = LinkingMessages.ActionPlanInvalid;
                            num = 2;
                            break;
                        default:
                            // An unrecognized StateVal ends the task at once with an empty string,
                            // unlike the alarm panel machines, which throw.
                            statusValue = null;
                            result = string.Empty;
                            return true;
                    }
                    // A missing ActionPlanNotification passes a null plan id to
                    // WithActionPlanName.
                    nameAwaiter = generator.WithActionPlanName(tenantId, notification.ActionPlanNotification?.ActionPlanId).GetAwaiter();
                    if (!nameAwaiter.IsCompleted)
                    {
                        // The saved index lets the resume path pick the started, finished or
                        // invalid template.
                        state = num;
                        awaiter = nameAwaiter;
                        ActionPlanMessageStateMachine stateMachine = this;
                        builder.AwaitUnsafeOnCompleted(ref nameAwaiter, ref stateMachine);
                        result = null;
                        return false;
                    }
                }
                else
                {
                    // The resume path restores the awaiter, clears its field and marks the machine
                    // as running with -1.
                    nameAwaiter = awaiter;
                    awaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter<string>);
                    state = -1;
                }
                switch (num)
                {
                    case 0:
                        actionPlanName = nameAwaiter.GetResult();
                        result = string.Format(startedTemplate, actionPlanName);
                        break;
                    case 1:
                        finishedPlanName = nameAwaiter.GetResult();
                        result = string.Format(finishedTemplate, finishedPlanName);
                        break;
                    // Branch 2, FAILED without a stored message, adds
                    // LinkingMessages.NoActionsDefined as the second format argument.
                    default:
                        invalidPlanName = nameAwaiter.GetResult();
                        result = string.Format(invalidTemplate, invalidPlanName, LinkingMessages.NoActionsDefined);
                        break;
                }
                return true;
            }

            /// <summary>
            /// Empty, as in the other machines.
            /// </summary>
            [DebuggerHidden]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Builds alarm panel online or offline text: both states use the AlarmPanelStatus template
        /// with the panel name and a localized state word. Any other StateVal faults the task.
        /// </summary>
        private sealed class AlarmPanelStatusStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            /// <summary>
            /// Negative while running, 0 for ONLINE or 1 for OFFLINE while suspended, -2 when done.
            /// </summary>
            public int state;

            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<string> builder;

            public global::System.Guid tenantId;

            public global::ProtectorNet.Db.StoredNotification notification;

            public global::ProtectorNet.Notifications.MessageGenerator generator;

            private string statusValue;

            private string onlineTemplate;

            private string onlineName;

            private string offlineTemplate;

            private string offlineName;

            /// <summary>
            /// Pending panel name lookup, kept only while suspended.
            /// </summary>
            private global::System.Runtime.CompilerServices.TaskAwaiter<string> awaiter;

            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                string result;
                try
                {
                    if (!TryComplete(out result))
                    {
                        return;
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions, including NotImplementedException for an unknown StateVal, fault
                    // the task.
                    state = -2;
                    builder.SetException(exception);
                    return;
                }
                state = -2;
                builder.SetResult(result);
            }

            private bool TryComplete(out string result)
            {
                int num = state;
                global::System.Runtime.CompilerServices.TaskAwaiter<string> nameAwaiter;
                if (num < 0)
                {
                    statusValue = notification.StateVal;
                    // Only ONLINE and OFFLINE, matched exactly, are accepted.
                    switch (statusValue)
                    {
                        case "ONLINE":
                            onlineTemplate = LangNotifications.AlarmPanelStatus;
                            num = 0;
                            break;
                        case "OFFLINE":
                            offlineTemplate = LangNotifications.AlarmPanelStatus;
                            num = 1;
                            break;
                        default:
                            throw new NotImplementedException(notification.StateVal);
                    }
                    // A null AlarmPanelNotification passes a null id to the lookup.
                    nameAwaiter = generator.WithAlarmPanelName(tenantId, notification.AlarmPanelNotification?.AlarmPanelId).GetAwaiter();
                    if (!nameAwaiter.IsCompleted)
                    {
                        state = num;
                        awaiter = nameAwaiter;
                        AlarmPanelStatusStateMachine stateMachine = this;
                        builder.AwaitUnsafeOnCompleted(ref nameAwaiter, ref stateMachine);
                        result = null;
                        return false;
                    }
                }
                else
                {
                    nameAwaiter = awaiter;
                    awaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter<string>);
                    state = -1;
                }
                // There are only two branches, so any value other than 0 is OFFLINE; Enums.Online
                // or Enums.Offline is the second format argument.
                if (num == 0)
                {
                    onlineName = nameAwaiter.GetResult();
                    result = string.Format(onlineTemplate, onlineName, Enums.Online);
                }
                else
                {
                    offlineName = nameAwaiter.GetResult();
                    result = string.Format(offlineTemplate, offlineName, Enums.Offline);
                }
                return true;
            }

            /// <summary>
            /// Empty, as in the other machines.
            /// </summary>
            [DebuggerHidden]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Builds door debug text from a StateVal of the form RULE:MODE or RULE:MODE:MINUTES. It
        /// picks a template for SCHEDULE, HOLIDAY or OTR, describes the mode and fetches the door
        /// name. Short or unknown input yields an empty string instead of an error.
        /// </summary>
        private sealed class DoorDebugStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            public int state;

            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<string> builder;

            public global::System.Guid tenantId;

            public global::ProtectorNet.Db.StoredNotification notification;

            public global::ProtectorNet.Notifications.MessageGenerator generator;

            private string[] parts;

            private string rawRuleType;

            private string modeDescription;

            /// <summary>
            /// Parse target for the first enum tried on the mode segment.
            /// </summary>
            private DoorTimeZoneMode parsedMode;

            /// <summary>
            /// Stays 0 unless a third segment parses as an int.
            /// </summary>
            private int overrideMinutes;

            /// <summary>
            /// Fallback parse target, used only when the mode does not parse as DoorTimeZoneMode.
            /// </summary>
            private UnmanagedDoorTimeZoneMode parsedUnmanagedMode;

            private string ruleType;

            private string scheduleTemplate;

            private string scheduleDoorName;

            private string holidayTemplate;

            private string holidayDoorName;

            private string otrTemplate;

            private string otrDoorName;

            /// <summary>
            /// Pending door name lookup, kept only while suspended.
            /// </summary>
            private global::System.Runtime.CompilerServices.TaskAwaiter<string> awaiter;

            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                string result;
                try
                {
                    if (!TryComplete(out result))
                    {
                        return;
                    }
                }
                catch (Exception exception)
                {
                    // Clearing the parsed segments together with the state drops references the
                    // finished machine would otherwise keep.
                    state = -2;
                    parts = null;
                    rawRuleType = null;
                    modeDescription = null;
                    builder.SetException(exception);
                    return;
                }
                state = -2;
                parts = null;
                rawRuleType = null;
                modeDescription = null;
                builder.SetResult(result);
            }

            private bool TryComplete(out string result)
            {
                int num = state;
                global::System.Runtime.CompilerServices.TaskAwaiter<string> nameAwaiter;
                if (num < 0)
                {
                    // StateVal is split on colons; a null StateVal throws here and faults the
                    // task.
                    parts = notification.StateVal.Split(':');
                    // Fewer than two segments, for example SCHEDULE with no colon, gives an empty
                    // message and no lookup.
                    if (parts.Length < 2)
                    {
                        result = string.Empty;
                        return true;
                    }
                    rawRuleType = parts[0];
                    modeDescription = string.Empty;
                    // The mode is parsed case-insensitively, first as DoorTimeZoneMode and then as
                    // UnmanagedDoorTimeZoneMode; if neither parses, the description stays empty
                    // and a message is still produced.
                    if (Enum.TryParse(parts[1], true, out parsedMode))
                    {
                        modeDescription = DescriptiveEnumHelper.GetDescriptionForEnum(parsedMode);
                    }
                    else if (Enum.TryParse(parts[1], true, out parsedUnmanagedMode))
                    {
                        modeDescription = DescriptiveEnumHelper.GetDescriptionForEnum(parsedUnmanagedMode);
                    }
                    overrideMinutes = 0;
                    // Minutes are read only with exactly three segments. SCHEDULE:<mode>:15 gives
                    // 15, SCHEDULE:<mode> gives 0, and four or more segments also give 0. A
                    // non-numeric third segment leaves 0, because TryParse writes 0 when it fails.
                    if (parts.Length == 3)
                    {
                        int.TryParse(parts[2], out overrideMinutes);
                    }
                    ruleType = rawRuleType;
                    // The rule type is matched exactly; an unknown one returns an empty message
                    // before any lookup.
                    switch (ruleType)
                    {
                        case "SCHEDULE":
                            scheduleTemplate = LangNotifications.DoorDebugNotificationStandardTZChanged;
                            num = 0;
                            break;
                        case "HOLIDAY":
                            holidayTemplate = LangNotifications.DoorDebugNotificationHTZChanged;
                            num = 1;
                            break;
                        case "OTR":
                            otrTemplate = LangNotifications.DoorDebugNotificationOTRChanged;
                            num = 2;
                            break;
                        default:
                            result = string.Empty;
                            return true;
                    }
                    // A null DoorNotification passes a null door id to WithDoorName.
                    nameAwaiter = generator.WithDoorName(tenantId, notification.DoorNotification?.DoorId).GetAwaiter();
                    if (!nameAwaiter.IsCompleted)
                    {
                        state = num;
                        awaiter = nameAwaiter;
                        DoorDebugStateMachine stateMachine = this;
                        builder.AwaitUnsafeOnCompleted(ref nameAwaiter, ref stateMachine);
                        result = null;
                        return false;
                    }
                }
                else
                {
                    nameAwaiter = awaiter;
                    awaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter<string>);
                    state = -1;
                }
                // All three templates receive the door name, the mode description and the minutes,
                // in that order.
                switch (num)
                {
                    case 0:
                        scheduleDoorName = nameAwaiter.GetResult();
                        result = string.Format(scheduleTemplate, scheduleDoorName, modeDescription, overrideMinutes);
                        break;
                    case 1:
                        holidayDoorName = nameAwaiter.GetResult();
                        result = string.Format(holidayTemplate, holidayDoorName, modeDescription, overrideMinutes);
                        break;
                    default:
                        otrDoorName = nameAwaiter.GetResult();
                        result = string.Format(otrTemplate, otrDoorName, modeDescription, overrideMinutes);
                        break;
                }
                return true;
            }

            /// <summary>
            /// Empty, as in the other machines.
            /// </summary>
            [DebuggerHidden]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Builds door override text. RESUMED formats only the door name. Otherwise StateVal is
        /// KIND:MODE[:MINUTES] with a kind of AUTO, MANUAL or TIME, and an unknown kind or mode
        /// faults the task.
        /// </summary>
        private sealed class DoorOverrideStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            /// <summary>
            /// Negative while running, 0 to 3 while suspended for RESUMED, AUTO, MANUAL or TIME, -2
            /// when done.
            /// </summary>
            public int state;

            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<string> builder;

            public global::System.Guid tenantId;

            public global::ProtectorNet.Db.StoredNotification notification;

            public global::ProtectorNet.Notifications.MessageGenerator generator;

            private string[] parts;

            private string overrideKind;

            private string modeDescription;

            /// <summary>
            /// Stays 0 unless a third segment parses as an int.
            /// </summary>
            private int overrideMinutes;

            private string disabledTemplate;

            private string disabledDoorName;

            private string overrideKindValue;

            private string autoResumeTemplate;

            private string autoDoorName;

            private string manualTemplate;

            private string manualDoorName;

            private string timerTemplate;

            private string timerDoorName;

            /// <summary>
            /// Pending door name lookup, kept only while suspended.
            /// </summary>
            private global::System.Runtime.CompilerServices.TaskAwaiter<string> awaiter;

            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                string result;
                try
                {
                    if (!TryComplete(out result))
                    {
                        return;
                    }
                }
                catch (Exception exception)
                {
                    // The parsed segments are cleared on both completion paths, as in the debug
                    // machine.
                    state = -2;
                    parts = null;
                    overrideKind = null;
                    modeDescription = null;
                    builder.SetException(exception);
                    return;
                }
                state = -2;
                parts = null;
                overrideKind = null;
                modeDescription = null;
                builder.SetResult(result);
            }

            private bool TryComplete(out string result)
            {
                int num = state;
                global::System.Runtime.CompilerServices.TaskAwaiter<string> nameAwaiter;
                if (num < 0)
                {
                    // RESUMED carries no segments, so it skips parsing and goes straight to the
                    // name lookup.
                    if (notification.StateVal == "RESUMED")
                    {
                        disabledTemplate = LangNotifications.DoorNotificationTZModeOverrideDisabled;
                        num = 0;
                    }
                    else
                    {
                        parts = notification.StateVal.Split(':');
                        // Fewer than two segments gives an empty message and no lookup.
                        if (parts.Length < 2)
                        {
                            result = string.Empty;
                            return true;
                        }
                        overrideKind = parts[0];
                        // Unlike the debug machine, the mode must parse as DoorTimeZoneMode;
                        // Enum.Parse throws on an unknown name, which faults the task.
                        modeDescription = DescriptiveEnumHelper.GetDescriptionForEnum(Enum.Parse<DoorTimeZoneMode>(parts[1], true));
                        overrideMinutes = 0;
                        // The third segment is read whenever there are more than two segments, so
                        // TIME:<mode>:30:x still gives 30 minutes.
                        if (parts.Length > 2)
                        {
                            int.TryParse(parts[2], out overrideMinutes);
                        }
                        overrideKindValue = overrideKind;
                        // Kinds are matched exactly and case-sensitively, so a lowercase auto
                        // reaches the throwing default.
                        switch (overrideKindValue)
                        {
                            case "AUTO":
                                autoResumeTemplate = LangNotifications.DoorNotificationTZModeOverrideAutoResumeEnabled;
                                num = 1;
                                break;
                            case "MANUAL":
                                manualTemplate = LangNotifications.DoorNotificationTZModeOverrideEnabled;
                                num = 2;
                                break;
                            case "TIME":
                                timerTemplate = LangNotifications.DoorNotificationTitleTZOverrideWithTimer;
                                num = 3;
                                break;
                            default:
                                throw new NotImplementedException(overrideKind);
                        }
                    }
                    // A null DoorNotification passes a null door id to WithDoorName.
                    nameAwaiter = generator.WithDoorName(tenantId, notification.DoorNotification?.DoorId).GetAwaiter();
                    if (!nameAwaiter.IsCompleted)
                    {
                        state = num;
                        awaiter = nameAwaiter;
                        DoorOverrideStateMachine stateMachine = this;
                        builder.AwaitUnsafeOnCompleted(ref nameAwaiter, ref stateMachine);
                        result = null;
                        return false;
                    }
                }
                else
                {
                    nameAwaiter = awaiter;
                    awaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter<string>);
                    state = -1;
                }
                // Argument counts differ by branch: RESUMED uses the name only, MANUAL adds the
                // mode, and AUTO and TIME add the mode and the minutes.
                switch (num)
                {
                    case 0:
                        disabledDoorName = nameAwaiter.GetResult();
                        result = string.Format(disabledTemplate, disabledDoorName);
                        break;
                    case 1:
                        autoDoorName = nameAwaiter.GetResult();
                        result = string.Format(autoResumeTemplate, autoDoorName, modeDescription, overrideMinutes);
                        break;
                    case 2:
                        manualDoorName = nameAwaiter.GetResult();
                        result = string.Format(manualTemplate, manualDoorName, modeDescription);
                        break;
                    default:
                        timerDoorName = nameAwaiter.GetResult();
                        result = string.Format(timerTemplate, timerDoorName, modeDescription, overrideMinutes);
                        break;
                }
                return true;
            }

            /// <summary>
            /// Empty, as in the other machines.
            /// </summary>
            [DebuggerHidden]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
            }
        }

        private sealed partial class DoorNotificationStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            /// <summary>
            /// Has the same type as state in the machines above.
            /// </summary>
            public int State;

            /// <summary>
            /// Has the same type as the builder fields above.
            /// </summary>
            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<string> Builder;

            public global::System.Guid tenantId;

            public global::ProtectorNet.Db.StoredNotification notification;

            /// <summary>
            /// Has the same type as the generator fields above.
            /// </summary>
            public global::ProtectorNet.Notifications.MessageGenerator Generator;

            private string firstName;

            private string cardTemplate;

            private string elevatorName;

            private object elevatorNameArg;

            private string firstLabel;

            private object floorNameArg;

            private string secondLabel;

            private object thirdArg;

            private string cardNumber;

            private string fourthName;

            private string elevatorNameNoCard;

            private object elevatorNameNoCardArg;

            private string floorNameNoCard;

            private string sixthName;

            private string seventhName;

            private object fifthArg;

            private string fifthLabel;

            private object sixthArg;

            private string sixthLabel;

            private object seventhArg;

            private string eighthName;

            private string ninthName;

            private string tenthName;

            private object eighthArg;

            private string eighthLabel;

            /// <summary>
            /// Has the same TaskAwaiter&lt;string&gt; type as the awaiter fields above.
            /// </summary>
            private global::System.Runtime.CompilerServices.TaskAwaiter<string> awaiter;
        }
    }
}
