/*
 * The property names that PUT /api/Users/{userId}/Credentials/{id} reads from a credential edit
 * (GenericUpdateRequest.Properties); each name is sent as written here.
 */
namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    /// <summary>
    /// Every value is built with nameof, so each constant holds exactly its own identifier as text,
    /// and renaming a constant also changes the string it carries.
    /// </summary>
    public static class CustomFieldNames
    {
        /// <summary>
        /// For example, CredentialName holds the string "CredentialName".
        /// </summary>
        public const string CredentialName = nameof(CredentialName);
        public const string PinNumber = nameof(PinNumber);
        /// <summary>
        /// SiteCodeCredential and SiteCodeNumber are separate keys with different string values,
        /// even though both name a site code.
        /// </summary>
        public const string SiteCodeCredential = nameof(SiteCodeCredential);
        public const string SiteCodeNumber = nameof(SiteCodeNumber);
        public const string Type = nameof(Type);
        public const string CredentialAction = nameof(CredentialAction);
        public const string SiteCodeInfoCard = nameof(SiteCodeInfoCard);
        public const string CardTypeInfoCard = nameof(CardTypeInfoCard);
        public const string FingerprintCredentialTemplates = nameof(FingerprintCredentialTemplates);
        public const string FaceCredentialTemplates = nameof(FaceCredentialTemplates);
        public const string CredentialUpdateSpecial = nameof(CredentialUpdateSpecial);
    }
}
