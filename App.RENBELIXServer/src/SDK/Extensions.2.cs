/*
 * Extension methods that each wrap a single SDK call and return its IRequestResult instead of
 * throwing for SDK failures. Every wrapper catches InteractiveSdkException and returns its
 * SdkRequestResult, while any other exception propagates with its original stack trace. None of
 * them checks ReadWriteResultCode, so callers must inspect it themselves. Wrappers with out
 * parameters set them to null on the SDK exception path, which meets the definite-assignment rule.
 */
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace App.RENBELIXServer.SDK
{

    public static class Extensions
    {
        /// <summary>
        /// Refreshes the partition manager with the given credentials; an SDK failure comes back as
        /// the returned result, not as an exception.
        /// </summary>
        public static IRequestResult Freshen(this IPartitionManager manager, IAccessCredentials clsCredentials)
        {
            try
            {
                return manager.Refresh(clsCredentials);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// numOutputNumber is a byte, so only values 0 to 255 can be passed. The requested state is
        /// handed to the SDK unchanged, together with the credentials.
        /// </summary>
        public static IRequestResult CommandOutput(this IPartition partition, IAccessCredentials clsCredentials, byte numOutputNumber, CommandOutputState flgCommandOutputState)
        {
            try
            {
                return partition.ActivateCommandOutput(clsCredentials, numOutputNumber, flgCommandOutputState);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Unlike most wrappers here, this one sends no credentials, only the FAP type, to
        /// ActivateFAP.
        /// </summary>
        public static IRequestResult FAP(this IPartition partition, FAPType flgFAPType)
        {
            try
            {
                return partition.ActivateFAP(flgFAPType);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Arms with the credentials and the requested armed state; the caller reads the result
        /// code to learn whether the call succeeded.
        /// </summary>
        public static IRequestResult Arm(this IPartition partition, IAccessCredentials clsCredentials, PartitionArmedState flgPartitionArmingMode)
        {
            try
            {
                return partition.ArmPartitionWithAccessCredentials(clsCredentials, flgPartitionArmingMode);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Disarm counterpart to Arm, taking only the credentials and no state.
        /// </summary>
        public static IRequestResult Disarm(this IPartition partition, IAccessCredentials clsCredentials)
        {
            try
            {
                return partition.DisarmPartitionWithAccessCredentials(clsCredentials);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Passes the credentials to the SDK call that silences trouble beeps on this partition.
        /// </summary>
        public static IRequestResult SilenceTroubleBeeps(this IPartition partition, IAccessCredentials clsCredentials)
        {
            try
            {
                return partition.SilenceTroubleBeepsForThisPartition(clsCredentials);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the door chime enabled state with the credentials; the flag is passed through as
        /// given.
        /// </summary>
        public static IRequestResult SetChimeEnabledState(this IPartition partition, IAccessCredentials clsCredentials, DoorChimeEnabledState flgDoorChimeEnabledState)
        {
            try
            {
                return partition.WriteDoorChimeEnabledState(clsCredentials,
                    flgDoorChimeEnabledState);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the partition label without credentials. It shares its name with the zone
        /// overload below, and the compiler picks between them by receiver type.
        /// </summary>
        public static IRequestResult UpdateLabel(this IPartition partition, string strLabel)
        {
            try
            {
                return partition.WritePartitionLabel(strLabel);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Freshen is overloaded for seven receiver types, and this overload is chosen for an
        /// IPartition.
        /// </summary>
        public static IRequestResult Freshen(this IPartition partition, IAccessCredentials clsCredentials)
        {
            try
            {
                return partition.Refresh(clsCredentials);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }



        /// <summary>
        /// Refreshes through the zone manager, as opposed to the per-zone Freshen further down.
        /// </summary>
        public static IRequestResult Freshen(this IZoneManager manager, IAccessCredentials clsCredentials)
        {
            try
            {
                return manager.Refresh(clsCredentials);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// true sets the zone bypass and false clears it, using the supplied credentials.
        /// </summary>
        public static IRequestResult SetBypass(this IZone zone, IAccessCredentials clsCredentials, bool flgBypass)
        {
            try
            {
                return zone.WriteZoneBypass(clsCredentials, flgBypass);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the zone label and, like the partition label wrapper, sends no credentials.
        /// </summary>
        public static IRequestResult UpdateLabel(this IZone zone, string strZoneLabel)
        {
            try
            {
                return zone.WriteZoneLabel(strZoneLabel);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Refreshes a single zone with credentials, where the zone manager overload above
        /// refreshes through the manager.
        /// </summary>
        public static IRequestResult Freshen(this IZone zone, IAccessCredentials clsCredentials)
        {
            try
            {
                return zone.Refresh(clsCredentials);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The SDK call takes no attribute values, so what is written comes from the state of the
        /// attributes object itself.
        /// </summary>
        public static IRequestResult Update(this IZoneAttributes attributes, IAccessCredentials clsCredentials)
        {
            try
            {
                return attributes.WriteZoneAttributes(clsCredentials);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Refresh counterpart to Update for zone attributes, taking the same credentials.
        /// </summary>
        public static IRequestResult Freshen(this IZoneAttributes attribute, IAccessCredentials clsCredentials)
        {
            try
            {
                return attribute.Refresh(clsCredentials);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Refreshes one access code. CreateAccessCodeAction makes this same Refresh call directly
        /// through its own ExecuteRequest, not through this wrapper.
        /// </summary>
        public static IRequestResult Freshen(this IAccessCode access, IAccessCredentials clsCredentials)
        {
            try
            {
                return access.Refresh(clsCredentials);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Wraps WriteAccessCodeLabel, the same SDK call CreateAccessCodeAction uses to name a new
        /// code.
        /// </summary>
        public static IRequestResult SetLabel(this IAccessCode access, IAccessCredentials clsCredentials, string label)
        {
            try
            {
                return access.WriteAccessCodeLabel(clsCredentials, label);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the code value as a string, forwarded to the SDK without validation here.
        /// </summary>
        public static IRequestResult SetValue(this IAccessCode access, IAccessCredentials clsCredentials, string value)
        {
            try
            {
                return access.WriteAccessCodeValue(clsCredentials, value);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Refreshes the access code manager's list; CreateAccessCodeAction issues the same call
        /// before reading AccessCodes by position.
        /// </summary>
        public static IRequestResult Freshen(this IAccessCodeManager manager, IAccessCredentials clsCredentials)
        {
            try
            {
                return manager.Refresh(clsCredentials);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Refresh for access code attributes, paired with SetAttributes below.
        /// </summary>
        public static IRequestResult Freshen(this IAccessCodeAttributes attribute, IAccessCredentials clsCredentials)
        {
            try
            {
                return attribute.Refresh(clsCredentials);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Like Update for zones, this writes whatever the attributes object currently holds, with
        /// the credentials.
        /// </summary>
        public static IRequestResult SetAttributes(this IAccessCodeAttributes attribute, IAccessCredentials clsCredentials)
        {
            try
            {
                return attribute.WriteAccessCodeAttributes(clsCredentials);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Refreshes system-level data through the system manager using the credentials.
        /// </summary>
        public static IRequestResult Freshen(this ISystemManager sysManager, IAccessCredentials clsCredentials)
        {
            try
            {
                return sysManager.Refresh(clsCredentials);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// time holds the SDK's string on a normal return and is null when an SDK exception was
        /// caught, so check the result before using it.
        /// </summary>
        public static IRequestResult GetTime(this ISystemManager sysManager, IAccessCredentials clsCredentials, out string time)
        {
            try
            {
                return sysManager.ReadSystemTimeDate(clsCredentials, out time);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                time = null;
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The time-date string is forwarded as is; this wrapper does no parsing or format checks.
        /// </summary>
        public static IRequestResult SetTime(this ISystemManager sysManager, IAccessCredentials clsCredentials, string time)
        {
            try
            {
                return sysManager.WriteSystemTimeDate(clsCredentials, time);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the partition assignments of the code at accessCodeIndex into partitionIndex,
        /// which is null on the SDK exception path.
        /// </summary>
        public static IRequestResult ReadAccessCode(this ISystemManager sysManager, IAccessCredentials clsCredentials, uint accessCodeIndex, out uint[] partitionIndex)
        {
            try
            {
                return sysManager.ReadAccessCodePartitionAssignments(clsCredentials, accessCodeIndex, out partitionIndex);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                partitionIndex = null;
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Forwards the code index and the partition index array to AddAccessCodeToPartitions
        /// unchanged.
        /// </summary>
        public static IRequestResult AddAccessCode(this ISystemManager sysManager, IAccessCredentials clsCredentials, uint accessCodeIndex, uint[] indexes)
        {
            try
            {
                return sysManager.AddAccessCodeToPartitions(clsCredentials, accessCodeIndex, indexes);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Mirror of AddAccessCode, forwarding both arguments to RemoveAccessCodeFromPartitions.
        /// </summary>
        public static IRequestResult RemoveAccessCode(this ISystemManager sysManager, IAccessCredentials clsCredentials, uint accessCodeIndex, uint[] indexes)
        {
            try
            {
                return sysManager.RemoveAccessCodeFromPartitions(clsCredentials, accessCodeIndex, indexes);
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException e)
            {
                return e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
