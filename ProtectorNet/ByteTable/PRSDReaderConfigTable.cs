/*
 * Holds the settings of one reader as plain properties checked by data annotations, with ReaderNum
 * required. LinkedDevice is the only computed member: it is worked out afresh on every read from
 * ForElevator, IsInside and DeviceId, so it has no setter and changes only through them.
 * SetDefaults passes the whole object to DefaultsModelManager.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ByteTable;

/// <summary>
/// Per-reader settings for one panel. Validate adds nothing, so only the attribute rules apply:
/// ReaderNum must be 0-7, and OtherSideReaderNum must be 0-7 when set.
/// </summary>
public class PRSDReaderConfigTable : IValidatableObject, ISupportDefaultValues
{
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
    [Range(0, 7)]
    public int ReaderNum { get; set; }

    [Range(0, 7)] public int? OtherSideReaderNum { get; set; }

    public int DeviceId { get; set; }
    public int KeyPadInputInterval { get; set; }
    public int BackToBackInterferenceFilterInterval { get; set; }
    public int? ReaderActionId { get; set; }
    public int? ReaderTSAction0Id { get; set; }
    public int? ReaderTSAction1Id { get; set; }
    public int? ReaderTSAction2Id { get; set; }
    public int? ReaderTSAction3Id { get; set; }
    public int? ReaderTSAction4Id { get; set; }
    public bool TripleSwipeEnabled { get; set; }
    public bool KeypadEnabled { get; set; }
    public bool BackToBackFilterEnabled { get; set; }
    public bool UserActionDisable { get; set; }
    public bool ReaderActionValidUserOnly { get; set; }
    public bool BlockKeypadAfter5Attempts { get; set; }
    public bool Disabled { get; set; }
    public int SameCardFilterInterval { get; set; }
    public int ReaderInputInterval { get; set; }
    public int DoorIndex { get; set; }
    public bool OSDPEncryptedDataOnly { get; set; }
    public int? OSDPAddress { get; set; }
    public ReaderSamplingMode SamplingMode { get; set; }

    /// <summary>
    /// ForElevator wins over IsInside, and both win over DeviceId. A DeviceId of 0 with neither
    /// flag set gives None.
    /// </summary>
    public ReaderLinkedDevice LinkedDevice
    {
        get
        {
            if(ForElevator) return ReaderLinkedDevice.Reader_Linked_Elevator;
            // Example: ForElevator false, IsInside false and DeviceId 12 give
            // Reader_Linked_Door_Outside. The test is against 0, so a negative DeviceId also
            // counts as outside.
            return IsInside ? ReaderLinkedDevice.Reader_Linked_Door_Inside : DeviceId != default ? ReaderLinkedDevice.Reader_Linked_Door_Outside : ReaderLinkedDevice.Reader_Linked_None;
        }
    }

    /// <summary>
    /// Setting IsInside to true gives Reader_Linked_Door_Inside even when DeviceId is 0, unless
    /// ForElevator is also true.
    /// </summary>
    public bool IsInside { get; set; }
    public bool ForElevator { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // A new empty list is returned on each call, so this method never reports an error of its
        // own.
        return new List<ValidationResult>();
    }

    public void SetDefaults()
    {
        CommonActors.DefaultsModelManager.SetToDefaults(this);
    }
}
