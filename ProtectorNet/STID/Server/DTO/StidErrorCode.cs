/*
 * Names the card service's numeric result codes. A member without an explicit value takes the
 * previous value plus one, so each explicit assignment restarts the count. Casting an integer that
 * has no member, such as 5 or 700, still yields a StidErrorCode, just an unnamed one for which
 * Enum.IsDefined returns false.
 */
namespace ProtectorNet.STID.Server.DTO
{
    public enum StidErrorCode
    {
        /// <summary>
        /// Counting starts at 1, so InvalidSiteId is 2, InvalidVCardId 3 and AuthenticationDenied
        /// 4. The value 0 has no name, yet it is what an unset field of this type holds.
        /// </summary>
        TokenNotActive = 1,
        InvalidSiteId,
        InvalidVCardId,
        AuthenticationDenied,
        /// <summary>
        /// Values 5 to 7 and 9 have no member.
        /// </summary>
        InvalidFileFormat = 8,
        VCardsExportFailed = 10,
        VCardsReportFailed ,
        /// <summary>
        /// From 13 the run climbs one by one to LastNameCannotBeEmpty at 45. Inserting or removing
        /// a member inside this run shifts every later value before 47 and breaks matching against
        /// the service's numbers.
        /// </summary>
        APILimit = 13,
        CreditsInsufficient,
        VCardAlreadyActive,
        PendingRevokeCannotBeResent,
        SchemeAndHostnameInvalid,
        VCardIdEmpty,
        EmailNotSent,
        VirtualCardEmailSent,
        VCardNotExist,
        PendingRevokeCannotBeDeleted,
        VirtualCardDeleted,
        ActivatedCSNCannotBeDeleted,
        VCardDeletedSuccess,
        VCardCannotBeDeletedMobile,
        VCardNotActive,
        ActivatedCSNCannotBeRevoked,
        VirtualCardRevokedSuccess,
        ExcelFileCannotBeAccessed,
        ImportDataMismatch,
        FileMustBeExcel,
        BlueMobileIdConfigNotExist,
        BlueMobileIdConfigProtocolInvalid,
        VCardAlreadyExists,
        VCardCreatedButPrivateIDDuplicate,
        PrivateIdNotUnique,
        ConfigDataIncorrect,
        VirtualCardImported,
        VirtualCardNotImported,
        EmailInvalid,
        SpecialCharactersNotAllowed,
        PhoneNumberInvalid,
        FirstNameCannotBeEmpty,
        LastNameCannotBeEmpty,

        LanguageMustBeENorFR = 47,
        /// <summary>
        /// From 49 the run ends with VirtualCardPrivateIdCannotBeEdited at 75, which leaves 76
        /// unnamed.
        /// </summary>
        LanguageNotExist = 49,
        VCardDeletedSuccessfully,
        PrivateIDShouldBeDecimal,
        PrivateIDShouldBeHex,
        DuplicatePrivateIdExist,
        PrivateIdShouldNotBeEmptyOrNull,
        ConfigIdDoesNotExist,
        EnteredField1IsInvalid,
        VirtualCardEmailCannotBeEdited,
        VirtualCardConfigCannotBeEdited,
        NoSiteExist,
        NoConfigExist,
        NoVCardExist,
        VCardNotExistInThisSite,
        SiteNotExistInThisCompany,
        EnteredField2IsInvalid,
        EnteredField3IsInvalid,
        EnteredField4IsInvalid,
        EnteredField5IsInvalid,
        VCardNotCreated,
        VCardEmailAlreadyExist,
        InvalidConfigIdOrPrivateId,
        ActivatedCSNDeletedSuccessfully,
        ActivatedCSNCannotBeDeletedOrRevoked,
        SiteCardPrivateIdInvalid,
        ConfigDoesNotExistInThisSite,
        VirtualCardPrivateIdCannotBeEdited,
        PhotoNameDoesNotExistInThisSite = 77,
        CardLayoutNameDoesNotExistInThisSite,
        InvalidCardLayoutName,
        InvalidPhotoName,
        /// <summary>
        /// 81 is skipped, and this run reaches VirtualCardAlreadyActivated at 98.
        /// </summary>
        PhotoNameShouldBeLessThan30Chars = 82,
        PhotoMustBeLessThan200KB,
        PhotoNameShouldBeUnique,
        PhotoUploadedSuccessfully,
        InvalidImageType,
        PleaseUploadAnyPhoto,
        CardLayoutNameShouldBeLessThan30Chars,
        PhotoCannotBeAssignedWithoutLayoutName,
        CardLayoutNameCannotBeChanged,
        PhotoNameCannotBeChanged,
        MaxCombinedSizeOfImagesShouldNotBeGreaterThan100MB,
        UploadingHasStarted,
        FileAlreadyInQueueForSite,
        PleaseUploadAnyFile,
        VCardUpdatedSuccessfully,
        CSNCannotBeTransferable,
        VirtualCardAlreadyActivated,
        /// <summary>
        /// The block starting at 600 runs up to VisitorTimeZoneCannotBeEmpty at 612.
        /// </summary>
        NoImportHistoryExist = 600,
        VisitorCardEndDateTimeShouldBeGreaterThanStartDateTime,
        VisitorCardTimezoneInvalid,
        VisitorDateTimeFormatInvalid,
        VisitorCardHasBeenExpired,
        VisitorCardIsNonTransferable,
        VCardUpdatedSuccessfullyNonTransferable,
        CardLayoutCannotBeAssignedToCSN,
        VCardUpdatedSuccessfullyCardLayoutCannotBeAssignedToCSN,
        VCardNotUpdatedSuccessfully,
        VisitorStartDateTimeCannotBeEmpty,
        VisitorEndDateTimeCannotBeEmpty,
        VisitorTimeZoneCannotBeEmpty,
        /// <summary>
        /// 613 and the values from 615 to 627 have no member.
        /// </summary>
        EndDateShouldBeGreaterThanCurrentTime = 614,
        InvalidSecurityCode = 628,
        CannotImportOCBConfigInV1OrV2 = 633,
        /// <summary>
        /// Follows 633, so Max10000VCardsAllowedPerFile is 634 and OCBConfigCannotBeAssignedInV1 is
        /// 635.
        /// </summary>
        Max10000VCardsAllowedPerFile,
        OCBConfigCannotBeAssignedInV1
    }
}
