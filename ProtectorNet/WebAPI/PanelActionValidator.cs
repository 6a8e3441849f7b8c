/*
 * Checks that a reader's special action codes only refer to outputs configured on the reader's
 * parent door panel. ValidateReaderSpecialActionCode reads each selected code property from the
 * reader through its expression. It passes each code to ValidateSpecialActionCode, which queries
 * the panel's relay configuration items through HasUsageInIndex or an inline query. The first
 * failing property stops the loop, and its name is the member name of the returned
 * ValidationResult.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using ProtectorNet.MultiTenant.Database;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.WebAPI;

public class PanelActionValidator
{
    /// <summary>
    /// Each expression must be a plain property access such as r =&gt; r.SomeCode. A lambda with a
    /// cast or method call in its body throws InvalidCastException at the casts below. With no
    /// expressions given, it returns Success without querying.
    /// </summary>
    public async Task<ValidationResult?> ValidateReaderSpecialActionCode(
        MainDatabaseContext db,
        Reader reader,
        params Expression<Func<Reader, ReaderSpecialActionCode>>[] props)
    {
        foreach (var propExpression in props)
        {
            var expr = (MemberExpression)propExpression.Body;
            var prop = (PropertyInfo)expr.Member;
            // The boxed enum from reflection is unboxed back to ReaderSpecialActionCode before
            // validation.
            var val = (ReaderSpecialActionCode)prop.GetValue(reader, null);
            var result = await ValidateSpecialActionCode(db, val, reader.ParentPanelId, prop.Name);

            // ValidationResult.Success is null, so this is a null check, and any non-null result
            // is a failure.
            if (result != ValidationResult.Success)
            {
                return result;
            }
        }

        return ValidationResult.Success;
    }

    /// <summary>
    /// Returns Success, which is null, or a localized error naming propName. Alarm codes pass if
    /// any relay item on the panel has usage 32, at any index. Relay codes need usage 16 at a fixed
    /// IndexOnPanel. For example, Relay3Toggle checks index 2 and reports output 3. A missing id, a
    /// panel that is not a DoorPanel or a filtered-out panel yields no items, so the check fails.
    /// </summary>
    public async Task<ValidationResult?> ValidateSpecialActionCode(MainDatabaseContext db, ReaderSpecialActionCode val, int panelId, string propName = "")
    {
        int firstAuxRelayUsageVal = (int)IORelayUsage.Aux_Out;
        const int firstAlarmOutput = (int)IORelayUsage.Alarm_Controller_Interface;
        var hasAuxProgrammed = false;
        var hasAlarmProgrammed = false;

        // Codes not listed, and the Level1 and Arm codes that only break, need no configuration
        // and fall through to Success.
        switch (val)
        {
            case ReaderSpecialActionCode.Disarm:
            case ReaderSpecialActionCode.DisarmPresets:
            case ReaderSpecialActionCode.ArmPresets:
            case ReaderSpecialActionCode.ArmPresetsWithAlarmSilenced:
                // This matches only on usage value, unlike the relay checks, which also match the
                // index.
                hasAlarmProgrammed = await db.Panels.FilterSoftDeleted()
                   .OfType<DoorPanel>()
                   .Where(e => e.Id == panelId)
                   .SelectMany(e => e.RelayConfigurationItems)
                   .Where(e => e.RelayUsageVal == firstAlarmOutput)
                   .AnyAsync();

                if (!hasAlarmProgrammed)
                    return new ValidationResult(Lang.Validation.ReaderNoAlarmConfigured, new[] { propName });

                break;
            case ReaderSpecialActionCode.Relay_on_Aux_Out0:
            case ReaderSpecialActionCode.Relay_off_Aux_Out0:
            case ReaderSpecialActionCode.Relay_pulse_Aux_Out0:
            case ReaderSpecialActionCode.Relay_toggle_Aux_Out0:
                // Relay N maps to index N-1. Only this usage value is checked, so a relay at that
                // index with another usage fails.
                hasAuxProgrammed = await HasUsageInIndex(db, firstAuxRelayUsageVal, panelId, 0);

                if (!hasAuxProgrammed)
                    return new ValidationResult(string.Format(Lang.Validation.ReaderNoAuxOutput, 1), new[] { propName });
                break;
            case ReaderSpecialActionCode.Relay_on_Aux_Out1:
            case ReaderSpecialActionCode.Relay_off_Aux_Out1:
            case ReaderSpecialActionCode.Relay_pulse_Aux_Out1:
            case ReaderSpecialActionCode.Relay_toggle_Aux_Out1:
                hasAuxProgrammed = await HasUsageInIndex(db, firstAuxRelayUsageVal, panelId, 1);

                if (!hasAuxProgrammed)
                    return new ValidationResult(string.Format(Lang.Validation.ReaderNoAuxOutput, 2), new[] { propName });
                break;
            case ReaderSpecialActionCode.Relay_on_Aux_Out2:
            case ReaderSpecialActionCode.Relay_off_Aux_Out2:
            case ReaderSpecialActionCode.Relay_pulse_Aux_Out2:
            case ReaderSpecialActionCode.Relay_toggle_Aux_Out2:
                hasAuxProgrammed = await HasUsageInIndex(db, firstAuxRelayUsageVal, panelId, 2);
                
                if (!hasAuxProgrammed)
                    return new ValidationResult(string.Format(Lang.Validation.ReaderNoAuxOutput, 3), new[] { propName });
                break;
            case ReaderSpecialActionCode.Relay_on_Aux_Out3:
            case ReaderSpecialActionCode.Relay_off_Aux_Out3:
            case ReaderSpecialActionCode.Relay_pulse_Aux_Out3:
            case ReaderSpecialActionCode.Relay_toggle_Aux_Out3:
                hasAuxProgrammed = await HasUsageInIndex(db, firstAuxRelayUsageVal, panelId, 3);
                
                if (!hasAuxProgrammed)
                    return new ValidationResult(string.Format(Lang.Validation.ReaderNoAuxOutput, "V-1"), new[] { propName });
                break;
            case ReaderSpecialActionCode.Relay_on_Aux_Out4:
            case ReaderSpecialActionCode.Relay_off_Aux_Out4:
            case ReaderSpecialActionCode.Relay_pulse_Aux_Out4:
            case ReaderSpecialActionCode.Relay_toggle_Aux_Out4:
                hasAuxProgrammed = await HasUsageInIndex(db, firstAuxRelayUsageVal, panelId, 4);

                if (!hasAuxProgrammed)
                    return new ValidationResult(string.Format(Lang.Validation.ReaderNoAuxOutput, "V-2"), new[] { propName });
                break;
            case ReaderSpecialActionCode.Relay_on_Aux_Out5:
            case ReaderSpecialActionCode.Relay_off_Aux_Out5:
            case ReaderSpecialActionCode.Relay_pulse_Aux_Out5:
            case ReaderSpecialActionCode.Relay_toggle_Aux_Out5:
                hasAuxProgrammed = await HasUsageInIndex(db, firstAuxRelayUsageVal, panelId, 5);

                if (!hasAuxProgrammed)
                    return new ValidationResult(string.Format(Lang.Validation.ReaderNoAuxOutput, "V-3"), new[] { propName });
                break;
            case ReaderSpecialActionCode.Relay_on_Aux_Out6:
            case ReaderSpecialActionCode.Relay_off_Aux_Out6:
            case ReaderSpecialActionCode.Relay_pulse_Aux_Out6:
            case ReaderSpecialActionCode.Relay_toggle_Aux_Out6:
                hasAuxProgrammed = await HasUsageInIndex(db, firstAuxRelayUsageVal, panelId, 6);

                if (!hasAuxProgrammed)
                    return new ValidationResult(string.Format(Lang.Validation.ReaderNoAuxOutput, "V-4"), new[] { propName });
                break;
            case ReaderSpecialActionCode.Relay_on_Aux_Out7:
            case ReaderSpecialActionCode.Relay_off_Aux_Out7:
            case ReaderSpecialActionCode.Relay_pulse_Aux_Out7:
            case ReaderSpecialActionCode.Relay_toggle_Aux_Out7:
                hasAuxProgrammed = await HasUsageInIndex(db, firstAuxRelayUsageVal, panelId, 7);

                if (!hasAuxProgrammed)
                    return new ValidationResult(string.Format(Lang.Validation.ReaderNoAuxOutput, "V-5"), new[] { propName });
                break;
            // These cases do nothing, so the result matches that of a code with no case.
            case ReaderSpecialActionCode.Level1SetUnlocked:
                break;
            case ReaderSpecialActionCode.Level1SetCardOnly:
                break;
            case ReaderSpecialActionCode.Level1SetCardOrPIN:
                break;
            case ReaderSpecialActionCode.Level1SetCardWithPin:
                break;
            case ReaderSpecialActionCode.Level1SetPassageTimeNoPIN:
                break;
            case ReaderSpecialActionCode.ArmFull:
                break;
            case ReaderSpecialActionCode.ArmPerimeter:
                break;
            case ReaderSpecialActionCode.ArmInterior:
                break;
            case ReaderSpecialActionCode.ArmPerimeterWithRexBeep:
                break;
            case ReaderSpecialActionCode.ArmInteriorWithRexBeep:
                break;
            case ReaderSpecialActionCode.ArmFullWithRexBeep:
                break;
            case ReaderSpecialActionCode.ArmFullyEx:
                break;
            case ReaderSpecialActionCode.ArmDelayed:
                break;
        }

        // This is reached only when no database check failed or none was needed.
        return ValidationResult.Success;
    }

    /// <summary>
    /// Builds one EF Core query that ends in AnyAsync, so the database runs an existence check. It
    /// returns true only if the given door panel has a relay item with both the given usage value
    /// and index.
    /// </summary>
    private async Task<bool> HasUsageInIndex(MainDatabaseContext db, int relayUsageVal, int panelId, int indexOnPanel)
    {
        return await db.Panels.FilterSoftDeleted()
            .OfType<DoorPanel>()
            .Where(e => e.Id == panelId)
            .SelectMany(e => e.RelayConfigurationItems)
            .Where(e => e.RelayUsageVal == relayUsageVal && e.IndexOnPanel == indexOnPanel)
            .AnyAsync();
    }
}
