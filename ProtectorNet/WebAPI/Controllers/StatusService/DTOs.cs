/*
 * Defines the shapes for status queries and their results, with no behaviour of their own. A paged
 * request derives from GenericPagedRequest, with the record type as its type argument, and adds
 * optional filters. Every status record derives from BaseStatusRecord, and each device kind adds
 * its own fields. StatusNode groups items of one type under a typed, named parent.
 */
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;

namespace ProtectorNet.WebAPI.Controllers.StatusService
{
    public class StatusPagedRequest<T> : GenericPagedRequest<T>
    {
        /// <summary>
        /// These filters are nullable, so a request can leave one unset, which is a different value
        /// from false or the enum's default.
        /// </summary>
        public StatusEntityCategory? GroupBy { get; set; }
        public bool? Online { get; set; }
        public HealthStatus? Health { get; set; }
        public string Type { get; set; }
    }

    public class InputStatusPagedRequest : StatusPagedRequest<IOStatusRecord>
    {
        /// <summary>
        /// Plain bools, so a request that leaves out these flags gets false.
        /// </summary>
        public bool ManagedOnly { get; set; }
        public bool AuxOnly { get; set; }
    }

    public class OutputStatusPagedRequest: StatusPagedRequest<IOStatusRecord> 
    {
        public bool AuxOnly { get; set; }
    }

    public class StatusMetadataResponse
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public StatusEntityCategory Category { get; set; }
        public string VariableType { get; set; }
        public string Feature { get; set; }
        public bool Persist { get; set; }

        public List<string> SupportedTypes { get; set; }

        public List<string> Warning { get; set; }
        public List<string> Criticals { get; set; }

        /// <summary>
        /// Nullable, so a threshold that is not set stays distinct from a threshold of 0.
        /// </summary>
        public int? WarningMinValue { get; set; }
        public int? CriticalMinValue { get; set; }
        public int? WarningMaxValue { get; set; }

        public Dictionary<string, string> Values { get; set; }
    }

    public class StatusNode<T>
    {
        public StatusEntityCategory Type { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is null only if a caller assigns null.
        /// </summary>
        public List<T> Nodes { get; set; } = new List<T>();
    }

    public class BaseStatusRecord
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// The StatusEntityCategory enum, as opposed to Type, which is a free string here.
        /// </summary>
        public StatusEntityCategory Category { get; set; }
        public string Type { get; set; }
        public string StatusId { get; set; }
        public bool Online { get; set; }

        /// <summary>
        /// Plain ints, so a record with no parent or partition still carries 0.
        /// </summary>
        public int ParentId { get; set; }
        public int PartitionId { get; set; }
        public HealthStatus Health { get; set; }

        // Custom states
        public Dictionary<string, string> State { get; set; }
    }

    public class PanelStatusRecord : BaseStatusRecord
    {
        public int? IntegrationConfigId { get; set; }
        public string ExternalDeviceId { get; set; }
        public StatusManager.Abstract.Enums.PanelFeatures Features { get; set; }
    }

    public class DoorStatusRecord : BaseStatusRecord
    {
        /// <summary>
        /// The new modifier hides the base string Type. Code that holds the object as a
        /// BaseStatusRecord reads and writes the separate base property, not this enum.
        /// </summary>
        public new DoorEntityType Type { get; set; }
        public string PanelMacAddress { get; set; }
        public int? IndexOnPanel { get; set; }
        public int Cameras { get; set; }
        public StatusManager.Abstract.Enums.DoorFeatures Features { get; set; }
        public string AssaLockStatus { get; set; }
    }

    public class ElevatorStatusRecord : BaseStatusRecord
    {
        public string PanelMacAddress { get; set; }
        public int? IndexOnPanel { get; set; }
        public int Cameras { get; set; }
        /// <summary>
        /// Each floor is a full BaseStatusRecord with its own online state, health and state map.
        /// It is not a summary of the elevator.
        /// </summary>
        public List<FloorStatusRecord> Floors { get; set; }
    }
    public class FloorStatusRecord : BaseStatusRecord
    {
        public string PanelMacAddress { get; set; }
        public int? IndexOnPanel { get; set; }
        public int FloorNumber { get; set; }
    }

    public class IOStatusRecord : BaseStatusRecord
    {
        public string Function { get; set; }
        public int? DoorIndex { get; set; }
        public string AssociatedDoor { get; set; }
        public int? IndexOnPanel { get; set; }
        public bool SoftwareInput { get; set; }
    }

    public class AlarmPartitionStatusRecord : BaseStatusRecord
    {
        public int Index { get; set; }
    }

    public class CameraIntegratorStatusRecord : BaseStatusRecord
    {
        public string PartitionName { get; set; }
    }

    public class CameraStatusRecord : BaseStatusRecord
    {
        public string IpAddress { get; set; }
        public bool Enable { get; set; }
        public bool SupportPTZ { get; set; }

        public Cameras.Abstract.Enums.CameraAbilities Abilities { get; set; }
        public int? PrimaryProfileId { get; set; }
        public int? SecondaryProfileId { get; set; }

        /// <summary>
        /// Items are database CameraPreset objects, while Profiles uses a view model from the
        /// camera integration service.
        /// </summary>
        public List<Db.CameraPreset> PTZPresets { get; set; }
        public List<WebServices.CameraIntegrationService.CameraProfileViewModel> Profiles { get; set; }
    }

    public class IntercomStatusRecord : BaseStatusRecord
    {
        public IntercomStatusRecord() { }

        /// <summary>
        /// The intercom row as it stands in the database, without live state.
        /// </summary>
        public IntercomStatusRecord(Db.IntercomDevice device)
        {
            Id = device.Id;
            Name = device.Name;
            Description = device.Description;
            Category = device.Category;
            Type = device.Type;
            StatusId = device.Identifier;
            ParentId = device.ParentId;
            PartitionId = device.PartitionId;
            Model = device.Model;
            Extension = device.Extension;
        }

        public string Model { get; set; }
        public int Extension { get; set; }
    }
}
