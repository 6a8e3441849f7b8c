/*
 * Result codes the server puts in the Result element of every response header;
 * ValnebexResponseHeader.Result casts the raw integer to this enum. Only RequestSucceeded counts
 * as success. FailedToConnectToVideoServer triggers a retry, and GroupHasNoDevices is skipped
 * quietly in the group sync.
 */
namespace ProtectorNet.CameraIntegration.ValnebexV1
{
    public partial class ValnebexV2CameraSyncronizer
    {

        /// <summary>
        /// Values fall in bands: 0 to 5, 100 to 101, 1000 to 1016 and 2000 to 2005. An undefined
        /// number still casts without error.
        /// </summary>
        public enum ValnebexReturnCodes
        {
            RequestSucceeded = 0,
            RequestTimedOut = 1,
            ServerBusy = 2,
            UndefinedError = 3,
            UserNotAuthorized = 4,
            FailedToConnectToVideoServer = 5,

            ExceptionWhenExecutingRequest = 100,
            ResponseIsEmpty = 101,

            SiteListIsEmpty = 1000,
            SiteHasNoDevices = 1001,
            InvalidPassword = 1002,
            InvalidUser = 1003,
            StreamContextNotFound = 1004,
            SiteIsNotConnected = 1005,
            SiteIsNotFound = 1006,
            PlaybackNotFoundForThisDevice = 1007,
            GroupHasNoDevices = 1008,
            NoAuthorizationToViewSiteList = 1009,
            VideoFormatNotSupported = 1010,
            SiteAssistantHasNoStoredMacros = 1011,
            SiteHasNoGroups = 1012,
            LoginFailedLicenseLimitReached = 1013,
            StartingTheStreamFailedLicenseLimitReached = 1014,
            RecordedDataNotFound = 1015,
            ValnebexAppOutOfData = 1016,

            InternalConnectivityError = 2000,
            NoUsernameOrPasswordSupplied = 2001,
            ClientNotLoggedIn = 2002,
            UserDidNotSupplySiteName = 2003,
            FailedToSerializeDataForResponse = 2004,
            FailedToDeserializeDataFromResponse = 2005,
        }

    }
}
