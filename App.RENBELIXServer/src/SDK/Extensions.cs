/*
 * Extension wrappers over the RENBELIX Interactive SDK that turn an InteractiveSdkException into the
 * IRequestResult it carries, so callers inspect ReadWriteResultCode instead of catching SDK
 * errors. Each method makes exactly one SDK call and returns its result unchanged on success. Any
 * other exception is rethrown with its original stack. Methods with out parameters assign them on
 * the SDK-exception path too, because C# requires every return path to do so.
 */
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace App.RENBELIXServer.SDK
{
    public static class Extensions
    {
        /// <summary>
        /// Reloads partition manager data with the given credentials, and an SDK failure comes back
        /// as its result.
        /// </summary>
        public static IRequestResult Freshen(this IPartitionManager manager, IAccessCredentials clsCredentials)
        {
            try
            {
                return manager.Refresh(clsCredentials);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sets command output numOutputNumber on this partition to the requested state. The output
        /// number is passed through with no range check here.
        /// </summary>
        public static IRequestResult CommandOutput(this IPartition partition, IAccessCredentials clsCredentials, byte numOutputNumber, CommandOutputState flgCommandOutputState)
        {
            try
            {
                return partition.ActivateCommandOutput(clsCredentials, numOutputNumber, flgCommandOutputState);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Activates the FAP of the given type. This is one of the two partition calls here without
        /// credentials; the other is UpdateLabel.
        /// </summary>
        public static IRequestResult FAP(this IPartition partition, FAPType flgFAPType)
        {
            try
            {
                return partition.ActivateFAP(flgFAPType);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Arms the partition in the given mode using the supplied credentials, and returns any
        /// SDK-reported failure as a result.
        /// </summary>
        public static IRequestResult Arm(this IPartition partition, IAccessCredentials clsCredentials, PartitionArmedState flgPartitionArmingMode)
        {
            try
            {
                return partition.ArmPartitionWithAccessCredentials(clsCredentials, flgPartitionArmingMode);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Disarms the partition with the supplied credentials, and an SDK failure is returned
        /// rather than thrown.
        /// </summary>
        public static IRequestResult Disarm(this IPartition partition, IAccessCredentials clsCredentials)
        {
            try
            {
                return partition.DisarmPartitionWithAccessCredentials(clsCredentials);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Silences trouble beeps for this partition only, authorised by the supplied credentials.
        /// </summary>
        public static IRequestResult SilenceTroubleBeeps(this IPartition partition, IAccessCredentials clsCredentials)
        {
            try
            {
                return partition.SilenceTroubleBeepsForThisPartition(clsCredentials);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the partition's door chime enabled state as given.
        /// </summary>
        public static IRequestResult SetChimeEnabledState(this IPartition partition, IAccessCredentials clsCredentials, DoorChimeEnabledState flgDoorChimeEnabledState)
        {
            try
            {
                return partition.WriteDoorChimeEnabledState(clsCredentials, flgDoorChimeEnabledState);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Writes a new partition label with no credentials. The string is handed to the SDK as is.
        /// </summary>
        public static IRequestResult UpdateLabel(this IPartition partition, string strLabel)
        {
            try
            {
                return partition.WritePartitionLabel(strLabel);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reloads this partition's data from the panel.
        /// </summary>
        public static IRequestResult Freshen(this IPartition partition, IAccessCredentials clsCredentials)
        {
            try
            {
                return partition.Refresh(clsCredentials);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reloads the zone manager's data with the given credentials.
        /// </summary>
        public static IRequestResult Freshen(this IZoneManager manager, IAccessCredentials clsCredentials)
        {
            try
            {
                return manager.Refresh(clsCredentials);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Writes the zone's bypass flag as flgBypass.
        /// </summary>
        public static IRequestResult SetBypass(this IZone zone, IAccessCredentials clsCredentials, bool flgBypass)
        {
            try
            {
                return zone.WriteZoneBypass(clsCredentials, flgBypass);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Writes a new zone label without credentials.
        /// </summary>
        public static IRequestResult UpdateLabel(this IZone zone, string strZoneLabel)
        {
            try
            {
                return zone.WriteZoneLabel(strZoneLabel);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reloads this zone's data from the panel.
        /// </summary>
        public static IRequestResult Freshen(this IZone zone, IAccessCredentials clsCredentials)
        {
            try
            {
                return zone.Refresh(clsCredentials);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the attribute object's current values, so its properties must be set before
        /// calling.
        /// </summary>
        public static IRequestResult Update(this IZoneAttributes attributes, IAccessCredentials clsCredentials)
        {
            try
            {
                return attributes.WriteZoneAttributes(clsCredentials);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Reads zone attributes back from the panel and is the counterpart of Update.
        /// </summary>
        public static IRequestResult Freshen(this IZoneAttributes attribute, IAccessCredentials clsCredentials)
        {
            try
            {
                return attribute.Refresh(clsCredentials);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Reloads a single access code slot.
        /// </summary>
        public static IRequestResult Freshen(this IAccessCode access, IAccessCredentials clsCredentials)
        {
            try
            {
                return access.Refresh(clsCredentials);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Writes the label of this access code slot, the same SDK call CreateAccessCodeAction
        /// makes through its own ExecuteRequest.
        /// </summary>
        public static IRequestResult SetLabel(this IAccessCode access, IAccessCredentials clsCredentials, string label)
        {
            try
            {
                return access.WriteAccessCodeLabel(clsCredentials, label);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Writes a new value into this access code slot directly through the SDK, not by key
        /// presses.
        /// </summary>
        public static IRequestResult SetValue(this IAccessCode access, IAccessCredentials clsCredentials, string value)
        {
            try
            {
                return access.WriteAccessCodeValue(clsCredentials, value);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reloads the access code list held by the manager.
        /// </summary>
        public static IRequestResult Freshen(this IAccessCodeManager manager, IAccessCredentials clsCredentials)
        {
            try
            {
                return manager.Refresh(clsCredentials);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reloads the attributes of an access code.
        /// </summary>
        public static IRequestResult Freshen(this IAccessCodeAttributes attribute, IAccessCredentials clsCredentials)
        {
            try
            {
                return attribute.Refresh(clsCredentials);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the access code attribute object's current values, so its properties must be set
        /// first.
        /// </summary>
        public static IRequestResult SetAttributes(this IAccessCodeAttributes attribute, IAccessCredentials clsCredentials)
        {
            try
            {
                return attribute.WriteAccessCodeAttributes(clsCredentials);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reloads system manager data.
        /// </summary>
        public static IRequestResult Freshen(this ISystemManager sysManager, IAccessCredentials clsCredentials)
        {
            try
            {
                return sysManager.Refresh(clsCredentials);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// time receives the panel's date and time as the SDK formats it. It is null when the SDK
        /// throws, so check the result code before using it.
        /// </summary>
        public static IRequestResult GetTime(this ISystemManager sysManager, IAccessCredentials clsCredentials, out string time)
        {
            try
            {
                return sysManager.ReadSystemTimeDate(clsCredentials, out time);
            }
            catch (InteractiveSdkException e)
            {
                time = null;
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The time string is passed to the SDK unchanged.
        /// </summary>
        public static IRequestResult SetTime(this ISystemManager sysManager, IAccessCredentials clsCredentials, string time)
        {
            try
            {
                return sysManager.WriteSystemTimeDate(clsCredentials, time);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the partitions that the access code at accessCodeIndex belongs to. partitionIndex
        /// is null when the SDK throws.
        /// </summary>
        public static IRequestResult ReadAccessCode(this ISystemManager sysManager, IAccessCredentials clsCredentials, uint accessCodeIndex, out uint[] partitionIndex)
        {
            try
            {
                return sysManager.ReadAccessCodePartitionAssignments(clsCredentials, accessCodeIndex, out partitionIndex);
            }
            catch (InteractiveSdkException e)
            {
                partitionIndex = default(uint[]);
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Assigns the access code at accessCodeIndex to every partition listed in indexes in one
        /// request.
        /// </summary>
        public static IRequestResult AddAccessCode(this ISystemManager sysManager, IAccessCredentials clsCredentials, uint accessCodeIndex, uint[] indexes)
        {
            try
            {
                return sysManager.AddAccessCodeToPartitions(clsCredentials, accessCodeIndex, indexes);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Removes the access code at accessCodeIndex from every partition listed in indexes in one
        /// request.
        /// </summary>
        public static IRequestResult RemoveAccessCode(this ISystemManager sysManager, IAccessCredentials clsCredentials, uint accessCodeIndex, uint[] indexes)
        {
            try
            {
                return sysManager.RemoveAccessCodeFromPartitions(clsCredentials, accessCodeIndex, indexes);
            }
            catch (InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
    }
}
