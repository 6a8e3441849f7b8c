namespace ProtectorNet.Lang {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class InputInfo {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal InputInfo() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ProtectorNet.Lang.InputInfo", typeof(InputInfo).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string AccessPrivilegeGroup_Description_Description {
            get {
                return ResourceManager.GetString("AccessPrivilegeGroup_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string AccessPrivilegeGroup_Description_Label {
            get {
                return ResourceManager.GetString("AccessPrivilegeGroup_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string AccessPrivilegeGroup_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("AccessPrivilegeGroup_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holiday time zone group id.
        /// </summary>
        public static string AccessPrivilegeGroup_HolidayTimeZoneGroupId_Description {
            get {
                return ResourceManager.GetString("AccessPrivilegeGroup_HolidayTimeZoneGroupId_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holiday time zone group id.
        /// </summary>
        public static string AccessPrivilegeGroup_HolidayTimeZoneGroupId_Label {
            get {
                return ResourceManager.GetString("AccessPrivilegeGroup_HolidayTimeZoneGroupId_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string AccessPrivilegeGroup_Name_Description {
            get {
                return ResourceManager.GetString("AccessPrivilegeGroup_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string AccessPrivilegeGroup_Name_Label {
            get {
                return ResourceManager.GetString("AccessPrivilegeGroup_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string AccessPrivilegeGroup_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("AccessPrivilegeGroup_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email.
        /// </summary>
        public static string Administrator_Email_Description {
            get {
                return ResourceManager.GetString("Administrator_Email_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email.
        /// </summary>
        public static string Administrator_Email_Label {
            get {
                return ResourceManager.GetString("Administrator_Email_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email.
        /// </summary>
        public static string Administrator_Email_PlaceHolder {
            get {
                return ResourceManager.GetString("Administrator_Email_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First name.
        /// </summary>
        public static string Administrator_FirstName_Description {
            get {
                return ResourceManager.GetString("Administrator_FirstName_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First name.
        /// </summary>
        public static string Administrator_FirstName_Label {
            get {
                return ResourceManager.GetString("Administrator_FirstName_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First name.
        /// </summary>
        public static string Administrator_FirstName_PlaceHolder {
            get {
                return ResourceManager.GetString("Administrator_FirstName_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Full access.
        /// </summary>
        public static string Administrator_FullAccess_Description {
            get {
                return ResourceManager.GetString("Administrator_FullAccess_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Full access.
        /// </summary>
        public static string Administrator_FullAccess_Label {
            get {
                return ResourceManager.GetString("Administrator_FullAccess_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Full access.
        /// </summary>
        public static string Administrator_FullAccess_PlaceHolder {
            get {
                return ResourceManager.GetString("Administrator_FullAccess_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last name.
        /// </summary>
        public static string Administrator_LastName_Description {
            get {
                return ResourceManager.GetString("Administrator_LastName_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last name.
        /// </summary>
        public static string Administrator_LastName_Label {
            get {
                return ResourceManager.GetString("Administrator_LastName_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last name.
        /// </summary>
        public static string Administrator_LastName_PlaceHolder {
            get {
                return ResourceManager.GetString("Administrator_LastName_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password confirmation.
        /// </summary>
        public static string Administrator_PasswordConfirmation_Description {
            get {
                return ResourceManager.GetString("Administrator_PasswordConfirmation_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password confirmation.
        /// </summary>
        public static string Administrator_PasswordConfirmation_Label {
            get {
                return ResourceManager.GetString("Administrator_PasswordConfirmation_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password confirmation.
        /// </summary>
        public static string Administrator_PasswordConfirmation_PlaceHolder {
            get {
                return ResourceManager.GetString("Administrator_PasswordConfirmation_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        public static string Administrator_Password_Description {
            get {
                return ResourceManager.GetString("Administrator_Password_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        public static string Administrator_Password_Label {
            get {
                return ResourceManager.GetString("Administrator_Password_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        public static string Administrator_Password_PlaceHolder {
            get {
                return ResourceManager.GetString("Administrator_Password_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Address.
        /// </summary>
        public static string BiometricIntegrator_Address_Description {
            get {
                return ResourceManager.GetString("BiometricIntegrator_Address_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Address.
        /// </summary>
        public static string BiometricIntegrator_Address_PlaceHolder {
            get {
                return ResourceManager.GetString("BiometricIntegrator_Address_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string BiometricIntegrator_Name_Description {
            get {
                return ResourceManager.GetString("BiometricIntegrator_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string BiometricIntegrator_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("BiometricIntegrator_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        public static string BiometricIntegrator_Password_Description {
            get {
                return ResourceManager.GetString("BiometricIntegrator_Password_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        public static string BiometricIntegrator_Password_PlaceHolder {
            get {
                return ResourceManager.GetString("BiometricIntegrator_Password_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Username.
        /// </summary>
        public static string BiometricIntegrator_Username_Description {
            get {
                return ResourceManager.GetString("BiometricIntegrator_Username_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Username.
        /// </summary>
        public static string BiometricIntegrator_Username_PlaceHolder {
            get {
                return ResourceManager.GetString("BiometricIntegrator_Username_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Address additional.
        /// </summary>
        public static string CameraIntegrator_AddressAdditional_Description {
            get {
                return ResourceManager.GetString("CameraIntegrator_AddressAdditional_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Address additional.
        /// </summary>
        public static string CameraIntegrator_AddressAdditional_PlaceHolder {
            get {
                return ResourceManager.GetString("CameraIntegrator_AddressAdditional_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Address.
        /// </summary>
        public static string CameraIntegrator_Address_Description {
            get {
                return ResourceManager.GetString("CameraIntegrator_Address_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Address.
        /// </summary>
        public static string CameraIntegrator_Address_PlaceHolder {
            get {
                return ResourceManager.GetString("CameraIntegrator_Address_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string CameraIntegrator_Name_Description {
            get {
                return ResourceManager.GetString("CameraIntegrator_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string CameraIntegrator_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("CameraIntegrator_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        public static string CameraIntegrator_Password_Description {
            get {
                return ResourceManager.GetString("CameraIntegrator_Password_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        public static string CameraIntegrator_Password_PlaceHolder {
            get {
                return ResourceManager.GetString("CameraIntegrator_Password_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Playback sync.
        /// </summary>
        public static string CameraIntegrator_PlaybackSync_Description {
            get {
                return ResourceManager.GetString("CameraIntegrator_PlaybackSync_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Username.
        /// </summary>
        public static string CameraIntegrator_Username_Description {
            get {
                return ResourceManager.GetString("CameraIntegrator_Username_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Username.
        /// </summary>
        public static string CameraIntegrator_Username_PlaceHolder {
            get {
                return ResourceManager.GetString("CameraIntegrator_Username_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Card number.
        /// </summary>
        public static string Card_CardNumber_Description {
            get {
                return ResourceManager.GetString("Card_CardNumber_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Card number.
        /// </summary>
        public static string Card_CardNumber_Label {
            get {
                return ResourceManager.GetString("Card_CardNumber_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Card number.
        /// </summary>
        public static string Card_CardNumber_PlaceHolder {
            get {
                return ResourceManager.GetString("Card_CardNumber_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pin number.
        /// </summary>
        public static string Card_PinNumber_Description {
            get {
                return ResourceManager.GetString("Card_PinNumber_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pin number.
        /// </summary>
        public static string Card_PinNumber_Label {
            get {
                return ResourceManager.GetString("Card_PinNumber_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pin number.
        /// </summary>
        public static string Card_PinNumber_PlaceHolder {
            get {
                return ResourceManager.GetString("Card_PinNumber_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pin only.
        /// </summary>
        public static string Card_PinOnly_Description {
            get {
                return ResourceManager.GetString("Card_PinOnly_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pin only.
        /// </summary>
        public static string Card_PinOnly_Label {
            get {
                return ResourceManager.GetString("Card_PinOnly_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pin only.
        /// </summary>
        public static string Card_PinOnly_PlaceHolder {
            get {
                return ResourceManager.GetString("Card_PinOnly_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Site code.
        /// </summary>
        public static string Card_SiteCode_Description {
            get {
                return ResourceManager.GetString("Card_SiteCode_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Site code.
        /// </summary>
        public static string Card_SiteCode_Label {
            get {
                return ResourceManager.GetString("Card_SiteCode_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Site code.
        /// </summary>
        public static string Card_SiteCode_PlaceHolder {
            get {
                return ResourceManager.GetString("Card_SiteCode_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server address.
        /// </summary>
        public static string CommunicationServer_ServerAddress_Description {
            get {
                return ResourceManager.GetString("CommunicationServer_ServerAddress_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server address.
        /// </summary>
        public static string CommunicationServer_ServerAddress_Label {
            get {
                return ResourceManager.GetString("CommunicationServer_ServerAddress_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server address.
        /// </summary>
        public static string CommunicationServer_ServerAddress_PlaceHolder {
            get {
                return ResourceManager.GetString("CommunicationServer_ServerAddress_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server port.
        /// </summary>
        public static string CommunicationServer_ServerPort_Description {
            get {
                return ResourceManager.GetString("CommunicationServer_ServerPort_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server port.
        /// </summary>
        public static string CommunicationServer_ServerPort_Label {
            get {
                return ResourceManager.GetString("CommunicationServer_ServerPort_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server port.
        /// </summary>
        public static string CommunicationServer_ServerPort_PlaceHolder {
            get {
                return ResourceManager.GetString("CommunicationServer_ServerPort_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dealer email.
        /// </summary>
        public static string Customer_DealerEmail_Description {
            get {
                return ResourceManager.GetString("Customer_DealerEmail_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dealer email.
        /// </summary>
        public static string Customer_DealerEmail_Label {
            get {
                return ResourceManager.GetString("Customer_DealerEmail_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dealer email.
        /// </summary>
        public static string Customer_DealerEmail_PlaceHolder {
            get {
                return ResourceManager.GetString("Customer_DealerEmail_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dealer name.
        /// </summary>
        public static string Customer_DealerName_Description {
            get {
                return ResourceManager.GetString("Customer_DealerName_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dealer name.
        /// </summary>
        public static string Customer_DealerName_Label {
            get {
                return ResourceManager.GetString("Customer_DealerName_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dealer name.
        /// </summary>
        public static string Customer_DealerName_PlaceHolder {
            get {
                return ResourceManager.GetString("Customer_DealerName_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dealer phone number.
        /// </summary>
        public static string Customer_DealerPhoneNumber_Description {
            get {
                return ResourceManager.GetString("Customer_DealerPhoneNumber_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dealer phone number.
        /// </summary>
        public static string Customer_DealerPhoneNumber_Label {
            get {
                return ResourceManager.GetString("Customer_DealerPhoneNumber_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dealer phone number.
        /// </summary>
        public static string Customer_DealerPhoneNumber_PlaceHolder {
            get {
                return ResourceManager.GetString("Customer_DealerPhoneNumber_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dealer website.
        /// </summary>
        public static string Customer_DealerWebsite_Description {
            get {
                return ResourceManager.GetString("Customer_DealerWebsite_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dealer website.
        /// </summary>
        public static string Customer_DealerWebsite_Label {
            get {
                return ResourceManager.GetString("Customer_DealerWebsite_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dealer website.
        /// </summary>
        public static string Customer_DealerWebsite_PlaceHolder {
            get {
                return ResourceManager.GetString("Customer_DealerWebsite_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable LDAP.
        /// </summary>
        public static string Customer_EnableLDAP_Description {
            get {
                return ResourceManager.GetString("Customer_EnableLDAP_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable LDAP.
        /// </summary>
        public static string Customer_EnableLDAP_Label {
            get {
                return ResourceManager.GetString("Customer_EnableLDAP_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LDAP address.
        /// </summary>
        public static string Customer_LDAPAddress_Description {
            get {
                return ResourceManager.GetString("Customer_LDAPAddress_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LDAP address.
        /// </summary>
        public static string Customer_LDAPAddress_Label {
            get {
                return ResourceManager.GetString("Customer_LDAPAddress_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LDAP address.
        /// </summary>
        public static string Customer_LDAPAddress_PlaceHolder {
            get {
                return ResourceManager.GetString("Customer_LDAPAddress_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aes flag.
        /// </summary>
        public static string DoorPanel_AesFlag_Description {
            get {
                return ResourceManager.GetString("DoorPanel_AesFlag_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aes flag.
        /// </summary>
        public static string DoorPanel_AesFlag_Label {
            get {
                return ResourceManager.GetString("DoorPanel_AesFlag_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aes flag.
        /// </summary>
        public static string DoorPanel_AesFlag_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_AesFlag_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aes key.
        /// </summary>
        public static string DoorPanel_AesKey_Description {
            get {
                return ResourceManager.GetString("DoorPanel_AesKey_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aes key.
        /// </summary>
        public static string DoorPanel_AesKey_Label {
            get {
                return ResourceManager.GetString("DoorPanel_AesKey_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aes key.
        /// </summary>
        public static string DoorPanel_AesKey_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_AesKey_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connection mode.
        /// </summary>
        public static string DoorPanel_ConnectionMode_Description {
            get {
                return ResourceManager.GetString("DoorPanel_ConnectionMode_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connection mode.
        /// </summary>
        public static string DoorPanel_ConnectionMode_Label {
            get {
                return ResourceManager.GetString("DoorPanel_ConnectionMode_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connection mode.
        /// </summary>
        public static string DoorPanel_ConnectionMode_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_ConnectionMode_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string DoorPanel_Description_Description {
            get {
                return ResourceManager.GetString("DoorPanel_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string DoorPanel_Description_Label {
            get {
                return ResourceManager.GetString("DoorPanel_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string DoorPanel_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dns IP address.
        /// </summary>
        public static string DoorPanel_DnsIPAddress_Description {
            get {
                return ResourceManager.GetString("DoorPanel_DnsIPAddress_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dns IP address.
        /// </summary>
        public static string DoorPanel_DnsIPAddress_Label {
            get {
                return ResourceManager.GetString("DoorPanel_DnsIPAddress_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dns IP address.
        /// </summary>
        public static string DoorPanel_DnsIPAddress_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_DnsIPAddress_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable door contact.
        /// </summary>
        public static string DoorPanel_EnableDoorContact_Description {
            get {
                return ResourceManager.GetString("DoorPanel_EnableDoorContact_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable door contact.
        /// </summary>
        public static string DoorPanel_EnableDoorContact_Label {
            get {
                return ResourceManager.GetString("DoorPanel_EnableDoorContact_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable door contact.
        /// </summary>
        public static string DoorPanel_EnableDoorContact_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_EnableDoorContact_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forced open blocking time after door closed.
        /// </summary>
        public static string DoorPanel_ForcedOpenBlockingTimeAfterDoorClosed_Description {
            get {
                return ResourceManager.GetString("DoorPanel_ForcedOpenBlockingTimeAfterDoorClosed_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forced open blocking time after door closed.
        /// </summary>
        public static string DoorPanel_ForcedOpenBlockingTimeAfterDoorClosed_Label {
            get {
                return ResourceManager.GetString("DoorPanel_ForcedOpenBlockingTimeAfterDoorClosed_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forced open blocking time after door closed.
        /// </summary>
        public static string DoorPanel_ForcedOpenBlockingTimeAfterDoorClosed_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_ForcedOpenBlockingTimeAfterDoorClosed_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forced open buzzer additional time.
        /// </summary>
        public static string DoorPanel_ForcedOpenBuzzerAdditionalTime_Description {
            get {
                return ResourceManager.GetString("DoorPanel_ForcedOpenBuzzerAdditionalTime_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forced open buzzer additional time.
        /// </summary>
        public static string DoorPanel_ForcedOpenBuzzerAdditionalTime_Label {
            get {
                return ResourceManager.GetString("DoorPanel_ForcedOpenBuzzerAdditionalTime_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forced open buzzer additional time.
        /// </summary>
        public static string DoorPanel_ForcedOpenBuzzerAdditionalTime_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_ForcedOpenBuzzerAdditionalTime_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Gateway IP address.
        /// </summary>
        public static string DoorPanel_GatewayIPAddress_Description {
            get {
                return ResourceManager.GetString("DoorPanel_GatewayIPAddress_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Gateway IP address.
        /// </summary>
        public static string DoorPanel_GatewayIPAddress_Label {
            get {
                return ResourceManager.GetString("DoorPanel_GatewayIPAddress_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Gateway IP address.
        /// </summary>
        public static string DoorPanel_GatewayIPAddress_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_GatewayIPAddress_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HTTP server mode.
        /// </summary>
        public static string DoorPanel_HTTPServerMode_Description {
            get {
                return ResourceManager.GetString("DoorPanel_HTTPServerMode_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HTTP server mode.
        /// </summary>
        public static string DoorPanel_HTTPServerMode_Label {
            get {
                return ResourceManager.GetString("DoorPanel_HTTPServerMode_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HTTP server mode.
        /// </summary>
        public static string DoorPanel_HTTPServerMode_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_HTTPServerMode_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Integrated motion enabled.
        /// </summary>
        public static string DoorPanel_IntegratedMotionEnabled_Description {
            get {
                return ResourceManager.GetString("DoorPanel_IntegratedMotionEnabled_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Integrated motion enabled.
        /// </summary>
        public static string DoorPanel_IntegratedMotionEnabled_Label {
            get {
                return ResourceManager.GetString("DoorPanel_IntegratedMotionEnabled_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Integrated motion enabled.
        /// </summary>
        public static string DoorPanel_IntegratedMotionEnabled_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_IntegratedMotionEnabled_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lcd back light duty.
        /// </summary>
        public static string DoorPanel_LcdBackLightDuty_Description {
            get {
                return ResourceManager.GetString("DoorPanel_LcdBackLightDuty_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lcd back light duty.
        /// </summary>
        public static string DoorPanel_LcdBackLightDuty_Label {
            get {
                return ResourceManager.GetString("DoorPanel_LcdBackLightDuty_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lcd back light duty.
        /// </summary>
        public static string DoorPanel_LcdBackLightDuty_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_LcdBackLightDuty_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lcd back light mode.
        /// </summary>
        public static string DoorPanel_LcdBackLightMode_Description {
            get {
                return ResourceManager.GetString("DoorPanel_LcdBackLightMode_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lcd back light mode.
        /// </summary>
        public static string DoorPanel_LcdBackLightMode_Label {
            get {
                return ResourceManager.GetString("DoorPanel_LcdBackLightMode_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lcd back light mode.
        /// </summary>
        public static string DoorPanel_LcdBackLightMode_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_LcdBackLightMode_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lcd back light on time.
        /// </summary>
        public static string DoorPanel_LcdBackLightOnTime_Description {
            get {
                return ResourceManager.GetString("DoorPanel_LcdBackLightOnTime_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lcd back light on time.
        /// </summary>
        public static string DoorPanel_LcdBackLightOnTime_Label {
            get {
                return ResourceManager.GetString("DoorPanel_LcdBackLightOnTime_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lcd back light on time.
        /// </summary>
        public static string DoorPanel_LcdBackLightOnTime_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_LcdBackLightOnTime_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motion minimum hold time.
        /// </summary>
        public static string DoorPanel_MotionMinimumHoldTime_Description {
            get {
                return ResourceManager.GetString("DoorPanel_MotionMinimumHoldTime_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motion minimum hold time.
        /// </summary>
        public static string DoorPanel_MotionMinimumHoldTime_Label {
            get {
                return ResourceManager.GetString("DoorPanel_MotionMinimumHoldTime_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motion minimum hold time.
        /// </summary>
        public static string DoorPanel_MotionMinimumHoldTime_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_MotionMinimumHoldTime_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motion off detections.
        /// </summary>
        public static string DoorPanel_MotionOffDetections_Description {
            get {
                return ResourceManager.GetString("DoorPanel_MotionOffDetections_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motion off detections.
        /// </summary>
        public static string DoorPanel_MotionOffDetections_Label {
            get {
                return ResourceManager.GetString("DoorPanel_MotionOffDetections_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motion off detections.
        /// </summary>
        public static string DoorPanel_MotionOffDetections_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_MotionOffDetections_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motion on detections.
        /// </summary>
        public static string DoorPanel_MotionOnDetections_Description {
            get {
                return ResourceManager.GetString("DoorPanel_MotionOnDetections_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motion on detections.
        /// </summary>
        public static string DoorPanel_MotionOnDetections_Label {
            get {
                return ResourceManager.GetString("DoorPanel_MotionOnDetections_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motion on detections.
        /// </summary>
        public static string DoorPanel_MotionOnDetections_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_MotionOnDetections_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motion total sampling.
        /// </summary>
        public static string DoorPanel_MotionTotalSampling_Description {
            get {
                return ResourceManager.GetString("DoorPanel_MotionTotalSampling_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motion total sampling.
        /// </summary>
        public static string DoorPanel_MotionTotalSampling_Label {
            get {
                return ResourceManager.GetString("DoorPanel_MotionTotalSampling_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motion total sampling.
        /// </summary>
        public static string DoorPanel_MotionTotalSampling_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_MotionTotalSampling_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string DoorPanel_Name_Description {
            get {
                return ResourceManager.GetString("DoorPanel_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string DoorPanel_Name_Label {
            get {
                return ResourceManager.GetString("DoorPanel_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string DoorPanel_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Panel IP address.
        /// </summary>
        public static string DoorPanel_PanelIPAddress_Description {
            get {
                return ResourceManager.GetString("DoorPanel_PanelIPAddress_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Panel IP address.
        /// </summary>
        public static string DoorPanel_PanelIPAddress_Label {
            get {
                return ResourceManager.GetString("DoorPanel_PanelIPAddress_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Panel IP address.
        /// </summary>
        public static string DoorPanel_PanelIPAddress_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_PanelIPAddress_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Panel mac address.
        /// </summary>
        public static string DoorPanel_PanelMacAddress_Description {
            get {
                return ResourceManager.GetString("DoorPanel_PanelMacAddress_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Panel mac address.
        /// </summary>
        public static string DoorPanel_PanelMacAddress_Label {
            get {
                return ResourceManager.GetString("DoorPanel_PanelMacAddress_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Panel mac address.
        /// </summary>
        public static string DoorPanel_PanelMacAddress_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_PanelMacAddress_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Panel model.
        /// </summary>
        public static string DoorPanel_PanelModel_Description {
            get {
                return ResourceManager.GetString("DoorPanel_PanelModel_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Panel model.
        /// </summary>
        public static string DoorPanel_PanelModel_Label {
            get {
                return ResourceManager.GetString("DoorPanel_PanelModel_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Panel password.
        /// </summary>
        public static string DoorPanel_PanelPassword_Description {
            get {
                return ResourceManager.GetString("DoorPanel_PanelPassword_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Panel password.
        /// </summary>
        public static string DoorPanel_PanelPassword_Label {
            get {
                return ResourceManager.GetString("DoorPanel_PanelPassword_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Panel password.
        /// </summary>
        public static string DoorPanel_PanelPassword_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_PanelPassword_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Panel subnet mask.
        /// </summary>
        public static string DoorPanel_PanelSubnetMask_Description {
            get {
                return ResourceManager.GetString("DoorPanel_PanelSubnetMask_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Panel subnet mask.
        /// </summary>
        public static string DoorPanel_PanelSubnetMask_Label {
            get {
                return ResourceManager.GetString("DoorPanel_PanelSubnetMask_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Panel subnet mask.
        /// </summary>
        public static string DoorPanel_PanelSubnetMask_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_PanelSubnetMask_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset APB daily.
        /// </summary>
        public static string DoorPanel_ResetAPBDaily_Description {
            get {
                return ResourceManager.GetString("DoorPanel_ResetAPBDaily_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset APB daily.
        /// </summary>
        public static string DoorPanel_ResetAPBDaily_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_ResetAPBDaily_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Running mode.
        /// </summary>
        public static string DoorPanel_RunningMode_Description {
            get {
                return ResourceManager.GetString("DoorPanel_RunningMode_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Running mode.
        /// </summary>
        public static string DoorPanel_RunningMode_Label {
            get {
                return ResourceManager.GetString("DoorPanel_RunningMode_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Running mode.
        /// </summary>
        public static string DoorPanel_RunningMode_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_RunningMode_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Site id.
        /// </summary>
        public static string DoorPanel_SiteId_Description {
            get {
                return ResourceManager.GetString("DoorPanel_SiteId_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Site id.
        /// </summary>
        public static string DoorPanel_SiteId_Label {
            get {
                return ResourceManager.GetString("DoorPanel_SiteId_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Site id.
        /// </summary>
        public static string DoorPanel_SiteId_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_SiteId_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tamper sensor enabled.
        /// </summary>
        public static string DoorPanel_TamperSensorEnabled_Description {
            get {
                return ResourceManager.GetString("DoorPanel_TamperSensorEnabled_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tamper sensor enabled.
        /// </summary>
        public static string DoorPanel_TamperSensorEnabled_Label {
            get {
                return ResourceManager.GetString("DoorPanel_TamperSensorEnabled_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tamper sensor enabled.
        /// </summary>
        public static string DoorPanel_TamperSensorEnabled_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_TamperSensorEnabled_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tamper sensor sensitivity.
        /// </summary>
        public static string DoorPanel_TamperSensorSensitivity_Description {
            get {
                return ResourceManager.GetString("DoorPanel_TamperSensorSensitivity_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tamper sensor sensitivity.
        /// </summary>
        public static string DoorPanel_TamperSensorSensitivity_Label {
            get {
                return ResourceManager.GetString("DoorPanel_TamperSensorSensitivity_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tamper sensor sensitivity.
        /// </summary>
        public static string DoorPanel_TamperSensorSensitivity_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_TamperSensorSensitivity_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wifi disable power saving.
        /// </summary>
        public static string DoorPanel_WifiDisablePowerSaving_Description {
            get {
                return ResourceManager.GetString("DoorPanel_WifiDisablePowerSaving_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wifi disable power saving.
        /// </summary>
        public static string DoorPanel_WifiDisablePowerSaving_Label {
            get {
                return ResourceManager.GetString("DoorPanel_WifiDisablePowerSaving_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wifi disable power saving.
        /// </summary>
        public static string DoorPanel_WifiDisablePowerSaving_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_WifiDisablePowerSaving_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wifi hidden SSID.
        /// </summary>
        public static string DoorPanel_WifiHiddenSSID_Description {
            get {
                return ResourceManager.GetString("DoorPanel_WifiHiddenSSID_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wifi hidden SSID.
        /// </summary>
        public static string DoorPanel_WifiHiddenSSID_Label {
            get {
                return ResourceManager.GetString("DoorPanel_WifiHiddenSSID_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wifi hidden SSID.
        /// </summary>
        public static string DoorPanel_WifiHiddenSSID_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_WifiHiddenSSID_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wifi network type.
        /// </summary>
        public static string DoorPanel_WifiNetworkType_Description {
            get {
                return ResourceManager.GetString("DoorPanel_WifiNetworkType_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wifi network type.
        /// </summary>
        public static string DoorPanel_WifiNetworkType_Label {
            get {
                return ResourceManager.GetString("DoorPanel_WifiNetworkType_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wifi network type.
        /// </summary>
        public static string DoorPanel_WifiNetworkType_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_WifiNetworkType_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wifi passphrase.
        /// </summary>
        public static string DoorPanel_WifiPassphrase_Description {
            get {
                return ResourceManager.GetString("DoorPanel_WifiPassphrase_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wifi passphrase.
        /// </summary>
        public static string DoorPanel_WifiPassphrase_Label {
            get {
                return ResourceManager.GetString("DoorPanel_WifiPassphrase_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wifi passphrase.
        /// </summary>
        public static string DoorPanel_WifiPassphrase_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_WifiPassphrase_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wifi SSID.
        /// </summary>
        public static string DoorPanel_WifiSSID_Description {
            get {
                return ResourceManager.GetString("DoorPanel_WifiSSID_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wifi SSID.
        /// </summary>
        public static string DoorPanel_WifiSSID_Label {
            get {
                return ResourceManager.GetString("DoorPanel_WifiSSID_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wifi SSID.
        /// </summary>
        public static string DoorPanel_WifiSSID_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_WifiSSID_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wifi security type.
        /// </summary>
        public static string DoorPanel_WifiSecurityType_Description {
            get {
                return ResourceManager.GetString("DoorPanel_WifiSecurityType_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wifi security type.
        /// </summary>
        public static string DoorPanel_WifiSecurityType_Label {
            get {
                return ResourceManager.GetString("DoorPanel_WifiSecurityType_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wifi security type.
        /// </summary>
        public static string DoorPanel_WifiSecurityType_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorPanel_WifiSecurityType_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string DoorTimeZone_Description_Description {
            get {
                return ResourceManager.GetString("DoorTimeZone_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string DoorTimeZone_Description_Label {
            get {
                return ResourceManager.GetString("DoorTimeZone_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string DoorTimeZone_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorTimeZone_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string DoorTimeZone_Name_Description {
            get {
                return ResourceManager.GetString("DoorTimeZone_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string DoorTimeZone_Name_Label {
            get {
                return ResourceManager.GetString("DoorTimeZone_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string DoorTimeZone_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("DoorTimeZone_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to AAPB ignore door contact.
        /// </summary>
        public static string Door_AAPBIgnoreDoorContact_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_AAPBIgnoreDoorContact_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to APB exclude security.
        /// </summary>
        public static string Door_APBExcludeSecurity_Description {
            get {
                return ResourceManager.GetString("Door_APBExcludeSecurity_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to APB exclude security.
        /// </summary>
        public static string Door_APBExcludeSecurity_Label {
            get {
                return ResourceManager.GetString("Door_APBExcludeSecurity_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to APB exclude security.
        /// </summary>
        public static string Door_APBExcludeSecurity_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_APBExcludeSecurity_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to APB exclude supervisor label.
        /// </summary>
        public static string Door_APBExcludeSupervisorLabel {
            get {
                return ResourceManager.GetString("Door_APBExcludeSupervisorLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to APB exclude supervisor.
        /// </summary>
        public static string Door_APBExcludeSupervisor_Description {
            get {
                return ResourceManager.GetString("Door_APBExcludeSupervisor_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to APB exclude supervisor.
        /// </summary>
        public static string Door_APBExcludeSupervisor_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_APBExcludeSupervisor_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to APB ignore door contact.
        /// </summary>
        public static string Door_APBIgnoreDoorContact_Description {
            get {
                return ResourceManager.GetString("Door_APBIgnoreDoorContact_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to APB ignore door contact.
        /// </summary>
        public static string Door_APBIgnoreDoorContact_Label {
            get {
                return ResourceManager.GetString("Door_APBIgnoreDoorContact_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to APB report user location.
        /// </summary>
        public static string Door_APBReportUserLocation_Description {
            get {
                return ResourceManager.GetString("Door_APBReportUserLocation_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to APB report user location.
        /// </summary>
        public static string Door_APBReportUserLocation_Label {
            get {
                return ResourceManager.GetString("Door_APBReportUserLocation_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to APB report user location.
        /// </summary>
        public static string Door_APBReportUserLocation_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_APBReportUserLocation_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to APB soft.
        /// </summary>
        public static string Door_APBSoft_Description {
            get {
                return ResourceManager.GetString("Door_APBSoft_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to APB soft.
        /// </summary>
        public static string Door_APBSoft_Label {
            get {
                return ResourceManager.GetString("Door_APBSoft_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to APB soft.
        /// </summary>
        public static string Door_APBSoft_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_APBSoft_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to APB time out.
        /// </summary>
        public static string Door_APBTimeOut_Description {
            get {
                return ResourceManager.GetString("Door_APBTimeOut_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to APB time out.
        /// </summary>
        public static string Door_APBTimeOut_Label {
            get {
                return ResourceManager.GetString("Door_APBTimeOut_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to APB time out.
        /// </summary>
        public static string Door_APBTimeOut_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_APBTimeOut_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allowed held open time.
        /// </summary>
        public static string Door_AllowedHeldOpenTime_Description {
            get {
                return ResourceManager.GetString("Door_AllowedHeldOpenTime_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allowed held open time.
        /// </summary>
        public static string Door_AllowedHeldOpenTime_Label {
            get {
                return ResourceManager.GetString("Door_AllowedHeldOpenTime_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allowed held open time.
        /// </summary>
        public static string Door_AllowedHeldOpenTime_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_AllowedHeldOpenTime_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio address.
        /// </summary>
        public static string Door_AperioAddress_Description {
            get {
                return ResourceManager.GetString("Door_AperioAddress_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio address.
        /// </summary>
        public static string Door_AperioAddress_Label {
            get {
                return ResourceManager.GetString("Door_AperioAddress_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio address.
        /// </summary>
        public static string Door_AperioAddress_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_AperioAddress_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto opener not opened by card.
        /// </summary>
        public static string Door_AutoOpenerNotOpenedByCard_Description {
            get {
                return ResourceManager.GetString("Door_AutoOpenerNotOpenedByCard_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto opener not opened by card.
        /// </summary>
        public static string Door_AutoOpenerNotOpenedByCard_Label {
            get {
                return ResourceManager.GetString("Door_AutoOpenerNotOpenedByCard_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto opener not opened by card.
        /// </summary>
        public static string Door_AutoOpenerNotOpenedByCard_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_AutoOpenerNotOpenedByCard_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto opener open with motion.
        /// </summary>
        public static string Door_AutoOpenerOpenWithMotion_Description {
            get {
                return ResourceManager.GetString("Door_AutoOpenerOpenWithMotion_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto opener open with motion.
        /// </summary>
        public static string Door_AutoOpenerOpenWithMotion_Label {
            get {
                return ResourceManager.GetString("Door_AutoOpenerOpenWithMotion_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto opener open with motion.
        /// </summary>
        public static string Door_AutoOpenerOpenWithMotion_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_AutoOpenerOpenWithMotion_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto opener open with rex.
        /// </summary>
        public static string Door_AutoOpenerOpenWithRex_Description {
            get {
                return ResourceManager.GetString("Door_AutoOpenerOpenWithRex_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto opener open with rex.
        /// </summary>
        public static string Door_AutoOpenerOpenWithRex_Label {
            get {
                return ResourceManager.GetString("Door_AutoOpenerOpenWithRex_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto opener open with rex.
        /// </summary>
        public static string Door_AutoOpenerOpenWithRex_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_AutoOpenerOpenWithRex_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Door_Description_Description {
            get {
                return ResourceManager.GetString("Door_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Door_Description_Label {
            get {
                return ResourceManager.GetString("Door_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Door_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable forced open buzzer stopped by door close.
        /// </summary>
        public static string Door_DisableForcedOpenBuzzerStoppedByDoorClose_Description {
            get {
                return ResourceManager.GetString("Door_DisableForcedOpenBuzzerStoppedByDoorClose_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable forced open buzzer stopped by door close.
        /// </summary>
        public static string Door_DisableForcedOpenBuzzerStoppedByDoorClose_Label {
            get {
                return ResourceManager.GetString("Door_DisableForcedOpenBuzzerStoppedByDoorClose_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable forced open buzzer stopped by door close.
        /// </summary>
        public static string Door_DisableForcedOpenBuzzerStoppedByDoorClose_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_DisableForcedOpenBuzzerStoppedByDoorClose_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable forced open buzzer.
        /// </summary>
        public static string Door_DisableForcedOpenBuzzer_Description {
            get {
                return ResourceManager.GetString("Door_DisableForcedOpenBuzzer_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable forced open buzzer.
        /// </summary>
        public static string Door_DisableForcedOpenBuzzer_Label {
            get {
                return ResourceManager.GetString("Door_DisableForcedOpenBuzzer_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable forced open buzzer.
        /// </summary>
        public static string Door_DisableForcedOpenBuzzer_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_DisableForcedOpenBuzzer_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable forced open.
        /// </summary>
        public static string Door_DisableForcedOpen_Description {
            get {
                return ResourceManager.GetString("Door_DisableForcedOpen_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable forced open.
        /// </summary>
        public static string Door_DisableForcedOpen_Label {
            get {
                return ResourceManager.GetString("Door_DisableForcedOpen_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable forced open.
        /// </summary>
        public static string Door_DisableForcedOpen_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_DisableForcedOpen_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable held open buzzer stopped by door close.
        /// </summary>
        public static string Door_DisableHeldOpenBuzzerStoppedByDoorClose_Description {
            get {
                return ResourceManager.GetString("Door_DisableHeldOpenBuzzerStoppedByDoorClose_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable held open buzzer stopped by door close.
        /// </summary>
        public static string Door_DisableHeldOpenBuzzerStoppedByDoorClose_Label {
            get {
                return ResourceManager.GetString("Door_DisableHeldOpenBuzzerStoppedByDoorClose_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable held open buzzer stopped by door close.
        /// </summary>
        public static string Door_DisableHeldOpenBuzzerStoppedByDoorClose_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_DisableHeldOpenBuzzerStoppedByDoorClose_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable held open buzzer.
        /// </summary>
        public static string Door_DisableHeldOpenBuzzer_Description {
            get {
                return ResourceManager.GetString("Door_DisableHeldOpenBuzzer_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable held open buzzer.
        /// </summary>
        public static string Door_DisableHeldOpenBuzzer_Label {
            get {
                return ResourceManager.GetString("Door_DisableHeldOpenBuzzer_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable held open buzzer.
        /// </summary>
        public static string Door_DisableHeldOpenBuzzer_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_DisableHeldOpenBuzzer_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable held open.
        /// </summary>
        public static string Door_DisableHeldOpen_Description {
            get {
                return ResourceManager.GetString("Door_DisableHeldOpen_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable held open.
        /// </summary>
        public static string Door_DisableHeldOpen_Label {
            get {
                return ResourceManager.GetString("Door_DisableHeldOpen_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable held open.
        /// </summary>
        public static string Door_DisableHeldOpen_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_DisableHeldOpen_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable lock after door open.
        /// </summary>
        public static string Door_DisableLockAfterDoorOpen_Description {
            get {
                return ResourceManager.GetString("Door_DisableLockAfterDoorOpen_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable lock after door open.
        /// </summary>
        public static string Door_DisableLockAfterDoorOpen_Label {
            get {
                return ResourceManager.GetString("Door_DisableLockAfterDoorOpen_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable lock after door open.
        /// </summary>
        public static string Door_DisableLockAfterDoorOpen_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_DisableLockAfterDoorOpen_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable unlock by motion.
        /// </summary>
        public static string Door_DisableUnlockByMotion_Description {
            get {
                return ResourceManager.GetString("Door_DisableUnlockByMotion_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable unlock by motion.
        /// </summary>
        public static string Door_DisableUnlockByMotion_Label {
            get {
                return ResourceManager.GetString("Door_DisableUnlockByMotion_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable unlock by motion.
        /// </summary>
        public static string Door_DisableUnlockByMotion_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_DisableUnlockByMotion_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable visitor pass.
        /// </summary>
        public static string Door_DisableVisitorPass_Description {
            get {
                return ResourceManager.GetString("Door_DisableVisitorPass_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable visitor pass.
        /// </summary>
        public static string Door_DisableVisitorPass_Label {
            get {
                return ResourceManager.GetString("Door_DisableVisitorPass_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable visitor pass.
        /// </summary>
        public static string Door_DisableVisitorPass_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_DisableVisitorPass_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not unlock if paired door open.
        /// </summary>
        public static string Door_DoNotUnlockIfPairedDoorOpen_Description {
            get {
                return ResourceManager.GetString("Door_DoNotUnlockIfPairedDoorOpen_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not unlock if paired door open.
        /// </summary>
        public static string Door_DoNotUnlockIfPairedDoorOpen_Label {
            get {
                return ResourceManager.GetString("Door_DoNotUnlockIfPairedDoorOpen_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not unlock if paired door open.
        /// </summary>
        public static string Door_DoNotUnlockIfPairedDoorOpen_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_DoNotUnlockIfPairedDoorOpen_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not unlock on emergency alarm.
        /// </summary>
        public static string Door_DoNotUnlockOnEmergencyAlarm_Description {
            get {
                return ResourceManager.GetString("Door_DoNotUnlockOnEmergencyAlarm_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not unlock on emergency alarm.
        /// </summary>
        public static string Door_DoNotUnlockOnEmergencyAlarm_Label {
            get {
                return ResourceManager.GetString("Door_DoNotUnlockOnEmergencyAlarm_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not unlock on emergency alarm.
        /// </summary>
        public static string Door_DoNotUnlockOnEmergencyAlarm_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_DoNotUnlockOnEmergencyAlarm_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door time zone id.
        /// </summary>
        public static string Door_DoorTimeZoneId_Description {
            get {
                return ResourceManager.GetString("Door_DoorTimeZoneId_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door time zone id.
        /// </summary>
        public static string Door_DoorTimeZoneId_Label {
            get {
                return ResourceManager.GetString("Door_DoorTimeZoneId_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door time zone id.
        /// </summary>
        public static string Door_DoorTimeZoneId_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_DoorTimeZoneId_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dual credential first card must be supervisor.
        /// </summary>
        public static string Door_DualCredentialFirstCardMustBeSupervisor_Description {
            get {
                return ResourceManager.GetString("Door_DualCredentialFirstCardMustBeSupervisor_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dual credential first card must be supervisor.
        /// </summary>
        public static string Door_DualCredentialFirstCardMustBeSupervisor_Label {
            get {
                return ResourceManager.GetString("Door_DualCredentialFirstCardMustBeSupervisor_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dual credential first card must be supervisor.
        /// </summary>
        public static string Door_DualCredentialFirstCardMustBeSupervisor_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_DualCredentialFirstCardMustBeSupervisor_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable APB.
        /// </summary>
        public static string Door_EnableAPB_Description {
            get {
                return ResourceManager.GetString("Door_EnableAPB_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable APB.
        /// </summary>
        public static string Door_EnableAPB_Label {
            get {
                return ResourceManager.GetString("Door_EnableAPB_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable APB.
        /// </summary>
        public static string Door_EnableAPB_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_EnableAPB_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Handicap opener exists.
        /// </summary>
        public static string Door_HandicapOpenerExists_Description {
            get {
                return ResourceManager.GetString("Door_HandicapOpenerExists_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Handicap opener exists.
        /// </summary>
        public static string Door_HandicapOpenerExists_Label {
            get {
                return ResourceManager.GetString("Door_HandicapOpenerExists_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Handicap opener exists.
        /// </summary>
        public static string Door_HandicapOpenerExists_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_HandicapOpenerExists_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Handicap unlock delay.
        /// </summary>
        public static string Door_HandicapUnlockDelay_Description {
            get {
                return ResourceManager.GetString("Door_HandicapUnlockDelay_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Handicap unlock delay.
        /// </summary>
        public static string Door_HandicapUnlockDelay_Label {
            get {
                return ResourceManager.GetString("Door_HandicapUnlockDelay_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Handicap unlock delay.
        /// </summary>
        public static string Door_HandicapUnlockDelay_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_HandicapUnlockDelay_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Handicap unlock time.
        /// </summary>
        public static string Door_HandicapUnlockTime_Description {
            get {
                return ResourceManager.GetString("Door_HandicapUnlockTime_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Handicap unlock time.
        /// </summary>
        public static string Door_HandicapUnlockTime_Label {
            get {
                return ResourceManager.GetString("Door_HandicapUnlockTime_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Handicap unlock time.
        /// </summary>
        public static string Door_HandicapUnlockTime_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_HandicapUnlockTime_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holiday time zone group id.
        /// </summary>
        public static string Door_HolidayTimeZoneGroupId_Description {
            get {
                return ResourceManager.GetString("Door_HolidayTimeZoneGroupId_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holiday time zone group id.
        /// </summary>
        public static string Door_HolidayTimeZoneGroupId_Label {
            get {
                return ResourceManager.GetString("Door_HolidayTimeZoneGroupId_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holiday time zone group id.
        /// </summary>
        public static string Door_HolidayTimeZoneGroupId_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_HolidayTimeZoneGroupId_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Index on panel.
        /// </summary>
        public static string Door_IndexOnPanel_Description {
            get {
                return ResourceManager.GetString("Door_IndexOnPanel_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Index on panel.
        /// </summary>
        public static string Door_IndexOnPanel_Label {
            get {
                return ResourceManager.GetString("Door_IndexOnPanel_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Index on panel.
        /// </summary>
        public static string Door_IndexOnPanel_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_IndexOnPanel_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inside area id.
        /// </summary>
        public static string Door_InsideAreaId_Description {
            get {
                return ResourceManager.GetString("Door_InsideAreaId_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inside area id.
        /// </summary>
        public static string Door_InsideAreaId_Label {
            get {
                return ResourceManager.GetString("Door_InsideAreaId_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inside area id.
        /// </summary>
        public static string Door_InsideAreaId_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_InsideAreaId_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inside reader id.
        /// </summary>
        public static string Door_InsideReaderId_Description {
            get {
                return ResourceManager.GetString("Door_InsideReaderId_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inside reader id.
        /// </summary>
        public static string Door_InsideReaderId_Label {
            get {
                return ResourceManager.GetString("Door_InsideReaderId_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inside reader id.
        /// </summary>
        public static string Door_InsideReaderId_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_InsideReaderId_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Door_Name_Description {
            get {
                return ResourceManager.GetString("Door_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Door_Name_Label {
            get {
                return ResourceManager.GetString("Door_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Door_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outside area id.
        /// </summary>
        public static string Door_OutsideAreaId_Description {
            get {
                return ResourceManager.GetString("Door_OutsideAreaId_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outside area id.
        /// </summary>
        public static string Door_OutsideAreaId_Label {
            get {
                return ResourceManager.GetString("Door_OutsideAreaId_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outside area id.
        /// </summary>
        public static string Door_OutsideAreaId_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_OutsideAreaId_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outside reader id.
        /// </summary>
        public static string Door_OutsideReaderId_Description {
            get {
                return ResourceManager.GetString("Door_OutsideReaderId_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outside reader id.
        /// </summary>
        public static string Door_OutsideReaderId_Label {
            get {
                return ResourceManager.GetString("Door_OutsideReaderId_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outside reader id.
        /// </summary>
        public static string Door_OutsideReaderId_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_OutsideReaderId_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parent panel id.
        /// </summary>
        public static string Door_ParentPanelId_Description {
            get {
                return ResourceManager.GetString("Door_ParentPanelId_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parent panel id.
        /// </summary>
        public static string Door_ParentPanelId_Label {
            get {
                return ResourceManager.GetString("Door_ParentPanelId_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parent panel id.
        /// </summary>
        public static string Door_ParentPanelId_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_ParentPanelId_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Play sound on door open.
        /// </summary>
        public static string Door_PlaySoundOnDoorOpen_Description {
            get {
                return ResourceManager.GetString("Door_PlaySoundOnDoorOpen_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Play sound on door open.
        /// </summary>
        public static string Door_PlaySoundOnDoorOpen_Label {
            get {
                return ResourceManager.GetString("Door_PlaySoundOnDoorOpen_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Play sound on door open.
        /// </summary>
        public static string Door_PlaySoundOnDoorOpen_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_PlaySoundOnDoorOpen_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Priority.
        /// </summary>
        public static string Door_Priority_Description {
            get {
                return ResourceManager.GetString("Door_Priority_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Priority.
        /// </summary>
        public static string Door_Priority_Label {
            get {
                return ResourceManager.GetString("Door_Priority_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Priority.
        /// </summary>
        public static string Door_Priority_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_Priority_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Security level id.
        /// </summary>
        public static string Door_SecurityLevelId_Description {
            get {
                return ResourceManager.GetString("Door_SecurityLevelId_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Security level id.
        /// </summary>
        public static string Door_SecurityLevelId_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_SecurityLevelId_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Smart power control.
        /// </summary>
        public static string Door_SmartPowerControl_Description {
            get {
                return ResourceManager.GetString("Door_SmartPowerControl_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlock delay.
        /// </summary>
        public static string Door_UnlockDelay_Description {
            get {
                return ResourceManager.GetString("Door_UnlockDelay_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlock delay.
        /// </summary>
        public static string Door_UnlockDelay_Label {
            get {
                return ResourceManager.GetString("Door_UnlockDelay_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlock delay.
        /// </summary>
        public static string Door_UnlockDelay_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_UnlockDelay_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlock time.
        /// </summary>
        public static string Door_UnlockTime_Description {
            get {
                return ResourceManager.GetString("Door_UnlockTime_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlock time.
        /// </summary>
        public static string Door_UnlockTime_Label {
            get {
                return ResourceManager.GetString("Door_UnlockTime_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlock time.
        /// </summary>
        public static string Door_UnlockTime_PlaceHolder {
            get {
                return ResourceManager.GetString("Door_UnlockTime_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use global buzzer.
        /// </summary>
        public static string Door_UseGlobalBuzzer_Description {
            get {
                return ResourceManager.GetString("Door_UseGlobalBuzzer_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number of IO 8 expanders.
        /// </summary>
        public static string ElevatorPanel_NumberOfIO8Expanders_Description {
            get {
                return ResourceManager.GetString("ElevatorPanel_NumberOfIO8Expanders_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number of IO 8 expanders.
        /// </summary>
        public static string ElevatorPanel_NumberOfIO8Expanders_Label {
            get {
                return ResourceManager.GetString("ElevatorPanel_NumberOfIO8Expanders_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number of IO 8 expanders.
        /// </summary>
        public static string ElevatorPanel_NumberOfIO8Expanders_PlaceHolder {
            get {
                return ResourceManager.GetString("ElevatorPanel_NumberOfIO8Expanders_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to British floor numbering.
        /// </summary>
        public static string Elevator_BritishFloorNumbering_Description {
            get {
                return ResourceManager.GetString("Elevator_BritishFloorNumbering_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to British floor numbering.
        /// </summary>
        public static string Elevator_BritishFloorNumbering_Label {
            get {
                return ResourceManager.GetString("Elevator_BritishFloorNumbering_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to British floor numbering.
        /// </summary>
        public static string Elevator_BritishFloorNumbering_PlaceHolder {
            get {
                return ResourceManager.GetString("Elevator_BritishFloorNumbering_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Button sensing.
        /// </summary>
        public static string Elevator_ButtonSensing_Description {
            get {
                return ResourceManager.GetString("Elevator_ButtonSensing_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Button sensing.
        /// </summary>
        public static string Elevator_ButtonSensing_Label {
            get {
                return ResourceManager.GetString("Elevator_ButtonSensing_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Button sensing.
        /// </summary>
        public static string Elevator_ButtonSensing_PlaceHolder {
            get {
                return ResourceManager.GetString("Elevator_ButtonSensing_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Elevator_Description_Description {
            get {
                return ResourceManager.GetString("Elevator_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Elevator_Description_Label {
            get {
                return ResourceManager.GetString("Elevator_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Elevator_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("Elevator_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input wait time.
        /// </summary>
        public static string Elevator_InputWaitTime_Description {
            get {
                return ResourceManager.GetString("Elevator_InputWaitTime_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Elevator_Name_Description {
            get {
                return ResourceManager.GetString("Elevator_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Elevator_Name_Label {
            get {
                return ResourceManager.GetString("Elevator_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Elevator_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("Elevator_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parent panel id.
        /// </summary>
        public static string Elevator_ParentPanelId_Description {
            get {
                return ResourceManager.GetString("Elevator_ParentPanelId_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parent panel id.
        /// </summary>
        public static string Elevator_ParentPanelId_Label {
            get {
                return ResourceManager.GetString("Elevator_ParentPanelId_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parent panel id.
        /// </summary>
        public static string Elevator_ParentPanelId_PlaceHolder {
            get {
                return ResourceManager.GetString("Elevator_ParentPanelId_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable SSL.
        /// </summary>
        public static string EmailConfiguration_EnableSSL_Description {
            get {
                return ResourceManager.GetString("EmailConfiguration_EnableSSL_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable SSL.
        /// </summary>
        public static string EmailConfiguration_EnableSSL_Label {
            get {
                return ResourceManager.GetString("EmailConfiguration_EnableSSL_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable SSL.
        /// </summary>
        public static string EmailConfiguration_EnableSSL_PlaceHolder {
            get {
                return ResourceManager.GetString("EmailConfiguration_EnableSSL_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Host address.
        /// </summary>
        public static string EmailConfiguration_HostAddress_Description {
            get {
                return ResourceManager.GetString("EmailConfiguration_HostAddress_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Host address.
        /// </summary>
        public static string EmailConfiguration_HostAddress_Label {
            get {
                return ResourceManager.GetString("EmailConfiguration_HostAddress_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Host address.
        /// </summary>
        public static string EmailConfiguration_HostAddress_PlaceHolder {
            get {
                return ResourceManager.GetString("EmailConfiguration_HostAddress_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Host port.
        /// </summary>
        public static string EmailConfiguration_HostPort_Description {
            get {
                return ResourceManager.GetString("EmailConfiguration_HostPort_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Host port.
        /// </summary>
        public static string EmailConfiguration_HostPort_Label {
            get {
                return ResourceManager.GetString("EmailConfiguration_HostPort_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Host port.
        /// </summary>
        public static string EmailConfiguration_HostPort_PlaceHolder {
            get {
                return ResourceManager.GetString("EmailConfiguration_HostPort_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        public static string EmailConfiguration_Password_Description {
            get {
                return ResourceManager.GetString("EmailConfiguration_Password_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        public static string EmailConfiguration_Password_Label {
            get {
                return ResourceManager.GetString("EmailConfiguration_Password_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        public static string EmailConfiguration_Password_PlaceHolder {
            get {
                return ResourceManager.GetString("EmailConfiguration_Password_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reply address.
        /// </summary>
        public static string EmailConfiguration_ReplyAddress_Description {
            get {
                return ResourceManager.GetString("EmailConfiguration_ReplyAddress_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reply address.
        /// </summary>
        public static string EmailConfiguration_ReplyAddress_Label {
            get {
                return ResourceManager.GetString("EmailConfiguration_ReplyAddress_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reply address.
        /// </summary>
        public static string EmailConfiguration_ReplyAddress_PlaceHolder {
            get {
                return ResourceManager.GetString("EmailConfiguration_ReplyAddress_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send test email.
        /// </summary>
        public static string EmailConfiguration_SendTestEmail_Description {
            get {
                return ResourceManager.GetString("EmailConfiguration_SendTestEmail_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send test email.
        /// </summary>
        public static string EmailConfiguration_SendTestEmail_Label {
            get {
                return ResourceManager.GetString("EmailConfiguration_SendTestEmail_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send test email.
        /// </summary>
        public static string EmailConfiguration_SendTestEmail_PlaceHolder {
            get {
                return ResourceManager.GetString("EmailConfiguration_SendTestEmail_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Username.
        /// </summary>
        public static string EmailConfiguration_Username_Description {
            get {
                return ResourceManager.GetString("EmailConfiguration_Username_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Username.
        /// </summary>
        public static string EmailConfiguration_Username_Label {
            get {
                return ResourceManager.GetString("EmailConfiguration_Username_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Username.
        /// </summary>
        public static string EmailConfiguration_Username_PlaceHolder {
            get {
                return ResourceManager.GetString("EmailConfiguration_Username_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string FloorTimeZone_Description_Description {
            get {
                return ResourceManager.GetString("FloorTimeZone_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string FloorTimeZone_Description_Label {
            get {
                return ResourceManager.GetString("FloorTimeZone_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string FloorTimeZone_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("FloorTimeZone_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string FloorTimeZone_Name_Description {
            get {
                return ResourceManager.GetString("FloorTimeZone_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string FloorTimeZone_Name_Label {
            get {
                return ResourceManager.GetString("FloorTimeZone_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string FloorTimeZone_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("FloorTimeZone_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Floor_Description_Description {
            get {
                return ResourceManager.GetString("Floor_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Floor_Description_Label {
            get {
                return ResourceManager.GetString("Floor_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Floor_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("Floor_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disabled.
        /// </summary>
        public static string Floor_Disabled_Description {
            get {
                return ResourceManager.GetString("Floor_Disabled_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disabled.
        /// </summary>
        public static string Floor_Disabled_Label {
            get {
                return ResourceManager.GetString("Floor_Disabled_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disabled.
        /// </summary>
        public static string Floor_Disabled_PlaceHolder {
            get {
                return ResourceManager.GetString("Floor_Disabled_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor number.
        /// </summary>
        public static string Floor_FloorNumber_Description {
            get {
                return ResourceManager.GetString("Floor_FloorNumber_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor number.
        /// </summary>
        public static string Floor_FloorNumber_Label {
            get {
                return ResourceManager.GetString("Floor_FloorNumber_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor number.
        /// </summary>
        public static string Floor_FloorNumber_PlaceHolder {
            get {
                return ResourceManager.GetString("Floor_FloorNumber_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor time zone id.
        /// </summary>
        public static string Floor_FloorTimeZoneId_Description {
            get {
                return ResourceManager.GetString("Floor_FloorTimeZoneId_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor time zone id.
        /// </summary>
        public static string Floor_FloorTimeZoneId_Label {
            get {
                return ResourceManager.GetString("Floor_FloorTimeZoneId_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor time zone id.
        /// </summary>
        public static string Floor_FloorTimeZoneId_PlaceHolder {
            get {
                return ResourceManager.GetString("Floor_FloorTimeZoneId_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holiday time zone group id.
        /// </summary>
        public static string Floor_HolidayTimeZoneGroupId_Label {
            get {
                return ResourceManager.GetString("Floor_HolidayTimeZoneGroupId_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holiday time zone group id.
        /// </summary>
        public static string Floor_HolidayTimeZoneGroupId_PlaceHolder {
            get {
                return ResourceManager.GetString("Floor_HolidayTimeZoneGroupId_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Floor_Name_Description {
            get {
                return ResourceManager.GetString("Floor_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Floor_Name_Label {
            get {
                return ResourceManager.GetString("Floor_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Floor_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("Floor_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parent id.
        /// </summary>
        public static string Floor_ParentId_Description {
            get {
                return ResourceManager.GetString("Floor_ParentId_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parent id.
        /// </summary>
        public static string Floor_ParentId_Label {
            get {
                return ResourceManager.GetString("Floor_ParentId_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parent id.
        /// </summary>
        public static string Floor_ParentId_PlaceHolder {
            get {
                return ResourceManager.GetString("Floor_ParentId_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holiday time zone group id.
        /// </summary>
        public static string Flor_HolidayTimeZoneGroupId_Description {
            get {
                return ResourceManager.GetString("Flor_HolidayTimeZoneGroupId_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Customer identifier.
        /// </summary>
        public static string HolidayDoorGroupTimeZone_CustomerIdentifier_Description {
            get {
                return ResourceManager.GetString("HolidayDoorGroupTimeZone_CustomerIdentifier_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Customer identifier.
        /// </summary>
        public static string HolidayDoorGroupTimeZone_CustomerIdentifier_Label {
            get {
                return ResourceManager.GetString("HolidayDoorGroupTimeZone_CustomerIdentifier_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Customer identifier.
        /// </summary>
        public static string HolidayDoorGroupTimeZone_CustomerIdentifier_PlaceHolder {
            get {
                return ResourceManager.GetString("HolidayDoorGroupTimeZone_CustomerIdentifier_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayDoorGroupTimeZone_Description_Description {
            get {
                return ResourceManager.GetString("HolidayDoorGroupTimeZone_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayDoorGroupTimeZone_Description_Label {
            get {
                return ResourceManager.GetString("HolidayDoorGroupTimeZone_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayDoorGroupTimeZone_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("HolidayDoorGroupTimeZone_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayDoorGroupTimeZone_Name_Description {
            get {
                return ResourceManager.GetString("HolidayDoorGroupTimeZone_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayDoorGroupTimeZone_Name_Label {
            get {
                return ResourceManager.GetString("HolidayDoorGroupTimeZone_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayDoorGroupTimeZone_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("HolidayDoorGroupTimeZone_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayDoorGroup_Description_Description {
            get {
                return ResourceManager.GetString("HolidayDoorGroup_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayDoorGroup_Description_Label {
            get {
                return ResourceManager.GetString("HolidayDoorGroup_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayDoorGroup_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("HolidayDoorGroup_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayDoorGroup_Name_Description {
            get {
                return ResourceManager.GetString("HolidayDoorGroup_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayDoorGroup_Name_Label {
            get {
                return ResourceManager.GetString("HolidayDoorGroup_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayDoorGroup_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("HolidayDoorGroup_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Customer identifier.
        /// </summary>
        public static string HolidayFloorGroupTimeZone_CustomerIdentifier_Description {
            get {
                return ResourceManager.GetString("HolidayFloorGroupTimeZone_CustomerIdentifier_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Customer identifier.
        /// </summary>
        public static string HolidayFloorGroupTimeZone_CustomerIdentifier_Label {
            get {
                return ResourceManager.GetString("HolidayFloorGroupTimeZone_CustomerIdentifier_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Customer identifier.
        /// </summary>
        public static string HolidayFloorGroupTimeZone_CustomerIdentifier_PlaceHolder {
            get {
                return ResourceManager.GetString("HolidayFloorGroupTimeZone_CustomerIdentifier_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayFloorGroupTimeZone_Description_Description {
            get {
                return ResourceManager.GetString("HolidayFloorGroupTimeZone_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayFloorGroupTimeZone_Description_Label {
            get {
                return ResourceManager.GetString("HolidayFloorGroupTimeZone_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayFloorGroupTimeZone_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("HolidayFloorGroupTimeZone_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayFloorGroupTimeZone_Name_Description {
            get {
                return ResourceManager.GetString("HolidayFloorGroupTimeZone_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayFloorGroupTimeZone_Name_Label {
            get {
                return ResourceManager.GetString("HolidayFloorGroupTimeZone_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayFloorGroupTimeZone_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("HolidayFloorGroupTimeZone_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayFloorGroup_Description_Description {
            get {
                return ResourceManager.GetString("HolidayFloorGroup_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayFloorGroup_Description_Label {
            get {
                return ResourceManager.GetString("HolidayFloorGroup_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayFloorGroup_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("HolidayFloorGroup_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayFloorGroup_Name_Description {
            get {
                return ResourceManager.GetString("HolidayFloorGroup_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayFloorGroup_Name_Label {
            get {
                return ResourceManager.GetString("HolidayFloorGroup_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayFloorGroup_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("HolidayFloorGroup_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayOutputGroup_Description_Description {
            get {
                return ResourceManager.GetString("HolidayOutputGroup_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayOutputGroup_Description_Label {
            get {
                return ResourceManager.GetString("HolidayOutputGroup_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayOutputGroup_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("HolidayOutputGroup_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayOutputGroup_Name_Description {
            get {
                return ResourceManager.GetString("HolidayOutputGroup_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayOutputGroup_Name_Label {
            get {
                return ResourceManager.GetString("HolidayOutputGroup_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayOutputGroup_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("HolidayOutputGroup_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Customer identifier.
        /// </summary>
        public static string HolidayUserGroupTimeZone_CustomerIdentifier_Description {
            get {
                return ResourceManager.GetString("HolidayUserGroupTimeZone_CustomerIdentifier_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Customer identifier.
        /// </summary>
        public static string HolidayUserGroupTimeZone_CustomerIdentifier_Label {
            get {
                return ResourceManager.GetString("HolidayUserGroupTimeZone_CustomerIdentifier_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Customer identifier.
        /// </summary>
        public static string HolidayUserGroupTimeZone_CustomerIdentifier_PlaceHolder {
            get {
                return ResourceManager.GetString("HolidayUserGroupTimeZone_CustomerIdentifier_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayUserGroupTimeZone_Description_Description {
            get {
                return ResourceManager.GetString("HolidayUserGroupTimeZone_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayUserGroupTimeZone_Description_Label {
            get {
                return ResourceManager.GetString("HolidayUserGroupTimeZone_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayUserGroupTimeZone_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("HolidayUserGroupTimeZone_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayUserGroupTimeZone_Name_Description {
            get {
                return ResourceManager.GetString("HolidayUserGroupTimeZone_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayUserGroupTimeZone_Name_Label {
            get {
                return ResourceManager.GetString("HolidayUserGroupTimeZone_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayUserGroupTimeZone_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("HolidayUserGroupTimeZone_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Customer identifier.
        /// </summary>
        public static string HolidayUserGroup_CustomerIdentifier_Description {
            get {
                return ResourceManager.GetString("HolidayUserGroup_CustomerIdentifier_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Customer identifier.
        /// </summary>
        public static string HolidayUserGroup_CustomerIdentifier_Label {
            get {
                return ResourceManager.GetString("HolidayUserGroup_CustomerIdentifier_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Customer identifier.
        /// </summary>
        public static string HolidayUserGroup_CustomerIdentifier_PlaceHolder {
            get {
                return ResourceManager.GetString("HolidayUserGroup_CustomerIdentifier_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayUserGroup_Description_Description {
            get {
                return ResourceManager.GetString("HolidayUserGroup_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayUserGroup_Description_Label {
            get {
                return ResourceManager.GetString("HolidayUserGroup_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string HolidayUserGroup_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("HolidayUserGroup_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayUserGroup_Name_Description {
            get {
                return ResourceManager.GetString("HolidayUserGroup_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayUserGroup_Name_Label {
            get {
                return ResourceManager.GetString("HolidayUserGroup_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string HolidayUserGroup_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("HolidayUserGroup_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Holiday_Description_Description {
            get {
                return ResourceManager.GetString("Holiday_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Holiday_Description_Label {
            get {
                return ResourceManager.GetString("Holiday_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Holiday_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("Holiday_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initial date.
        /// </summary>
        public static string Holiday_InitialDate_Description {
            get {
                return ResourceManager.GetString("Holiday_InitialDate_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initial date.
        /// </summary>
        public static string Holiday_InitialDate_Label {
            get {
                return ResourceManager.GetString("Holiday_InitialDate_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initial date.
        /// </summary>
        public static string Holiday_InitialDate_PlaceHolder {
            get {
                return ResourceManager.GetString("Holiday_InitialDate_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Holiday_Name_Description {
            get {
                return ResourceManager.GetString("Holiday_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Holiday_Name_Label {
            get {
                return ResourceManager.GetString("Holiday_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Holiday_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("Holiday_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Will reoccur.
        /// </summary>
        public static string Holiday_WillReoccur_Description {
            get {
                return ResourceManager.GetString("Holiday_WillReoccur_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Will reoccur.
        /// </summary>
        public static string Holiday_WillReoccur_Label {
            get {
                return ResourceManager.GetString("Holiday_WillReoccur_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Will reoccur.
        /// </summary>
        public static string Holiday_WillReoccur_PlaceHolder {
            get {
                return ResourceManager.GetString("Holiday_WillReoccur_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string InitialConfiguration_Description_Description {
            get {
                return ResourceManager.GetString("InitialConfiguration_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string InitialConfiguration_Description_Label {
            get {
                return ResourceManager.GetString("InitialConfiguration_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string InitialConfiguration_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("InitialConfiguration_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First name.
        /// </summary>
        public static string InitialConfiguration_FirstName_Description {
            get {
                return ResourceManager.GetString("InitialConfiguration_FirstName_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First name.
        /// </summary>
        public static string InitialConfiguration_FirstName_Label {
            get {
                return ResourceManager.GetString("InitialConfiguration_FirstName_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First name.
        /// </summary>
        public static string InitialConfiguration_FirstName_PlaceHolder {
            get {
                return ResourceManager.GetString("InitialConfiguration_FirstName_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last name.
        /// </summary>
        public static string InitialConfiguration_LastName_Description {
            get {
                return ResourceManager.GetString("InitialConfiguration_LastName_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last name.
        /// </summary>
        public static string InitialConfiguration_LastName_Label {
            get {
                return ResourceManager.GetString("InitialConfiguration_LastName_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last name.
        /// </summary>
        public static string InitialConfiguration_LastName_PlaceHolder {
            get {
                return ResourceManager.GetString("InitialConfiguration_LastName_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string InitialConfiguration_Name_Description {
            get {
                return ResourceManager.GetString("InitialConfiguration_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string InitialConfiguration_Name_Label {
            get {
                return ResourceManager.GetString("InitialConfiguration_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string InitialConfiguration_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("InitialConfiguration_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password confirmation.
        /// </summary>
        public static string InitialConfiguration_PasswordConfirmation_Description {
            get {
                return ResourceManager.GetString("InitialConfiguration_PasswordConfirmation_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password confirmation.
        /// </summary>
        public static string InitialConfiguration_PasswordConfirmation_Label {
            get {
                return ResourceManager.GetString("InitialConfiguration_PasswordConfirmation_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password confirmation.
        /// </summary>
        public static string InitialConfiguration_PasswordConfirmation_PlaceHolder {
            get {
                return ResourceManager.GetString("InitialConfiguration_PasswordConfirmation_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        public static string InitialConfiguration_Password_Description {
            get {
                return ResourceManager.GetString("InitialConfiguration_Password_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        public static string InitialConfiguration_Password_Label {
            get {
                return ResourceManager.GetString("InitialConfiguration_Password_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        public static string InitialConfiguration_Password_PlaceHolder {
            get {
                return ResourceManager.GetString("InitialConfiguration_Password_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time zone.
        /// </summary>
        public static string InitialConfiguration_TimeZone_Description {
            get {
                return ResourceManager.GetString("InitialConfiguration_TimeZone_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time zone.
        /// </summary>
        public static string InitialConfiguration_TimeZone_Label {
            get {
                return ResourceManager.GetString("InitialConfiguration_TimeZone_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time zone.
        /// </summary>
        public static string InitialConfiguration_TimeZone_PlaceHolder {
            get {
                return ResourceManager.GetString("InitialConfiguration_TimeZone_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Username.
        /// </summary>
        public static string InitialConfiguration_Username_Description {
            get {
                return ResourceManager.GetString("InitialConfiguration_Username_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Username.
        /// </summary>
        public static string InitialConfiguration_Username_Label {
            get {
                return ResourceManager.GetString("InitialConfiguration_Username_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Username.
        /// </summary>
        public static string InitialConfiguration_Username_PlaceHolder {
            get {
                return ResourceManager.GetString("InitialConfiguration_Username_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Map_Description_Label {
            get {
                return ResourceManager.GetString("Map_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Map_Name_Description {
            get {
                return ResourceManager.GetString("Map_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Map_Name_Label {
            get {
                return ResourceManager.GetString("Map_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Map_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("Map_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Partition id.
        /// </summary>
        public static string Map_PartitionId_Description {
            get {
                return ResourceManager.GetString("Map_PartitionId_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Partition id.
        /// </summary>
        public static string Map_PartitionId_Label {
            get {
                return ResourceManager.GetString("Map_PartitionId_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Site id.
        /// </summary>
        public static string Map_SiteId_Description {
            get {
                return ResourceManager.GetString("Map_SiteId_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Site id.
        /// </summary>
        public static string Map_SiteId_Label {
            get {
                return ResourceManager.GetString("Map_SiteId_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string OneTimeRunTimeZone_Description_Description {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string OneTimeRunTimeZone_Description_Label {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string OneTimeRunTimeZone_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door id.
        /// </summary>
        public static string OneTimeRunTimeZone_DoorId_Description {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_DoorId_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door id.
        /// </summary>
        public static string OneTimeRunTimeZone_DoorId_Label {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_DoorId_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door id.
        /// </summary>
        public static string OneTimeRunTimeZone_DoorId_PlaceHolder {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_DoorId_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor id.
        /// </summary>
        public static string OneTimeRunTimeZone_FloorId_Description {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_FloorId_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor id.
        /// </summary>
        public static string OneTimeRunTimeZone_FloorId_Label {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_FloorId_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor id.
        /// </summary>
        public static string OneTimeRunTimeZone_FloorId_PlaceHolder {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_FloorId_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mode.
        /// </summary>
        public static string OneTimeRunTimeZone_Mode_Description {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_Mode_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mode.
        /// </summary>
        public static string OneTimeRunTimeZone_Mode_Label {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_Mode_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mode.
        /// </summary>
        public static string OneTimeRunTimeZone_Mode_PlaceHolder {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_Mode_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string OneTimeRunTimeZone_Name_Description {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string OneTimeRunTimeZone_Name_Label {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string OneTimeRunTimeZone_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start time.
        /// </summary>
        public static string OneTimeRunTimeZone_StartTime_Description {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_StartTime_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start time.
        /// </summary>
        public static string OneTimeRunTimeZone_StartTime_Label {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_StartTime_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start time.
        /// </summary>
        public static string OneTimeRunTimeZone_StartTime_PlaceHolder {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_StartTime_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stop time.
        /// </summary>
        public static string OneTimeRunTimeZone_StopTime_Description {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_StopTime_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stop time.
        /// </summary>
        public static string OneTimeRunTimeZone_StopTime_Label {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_StopTime_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stop time.
        /// </summary>
        public static string OneTimeRunTimeZone_StopTime_PlaceHolder {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_StopTime_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time span state.
        /// </summary>
        public static string OneTimeRunTimeZone_TimeSpanState_Description {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_TimeSpanState_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time span state.
        /// </summary>
        public static string OneTimeRunTimeZone_TimeSpanState_Label {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_TimeSpanState_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time span state.
        /// </summary>
        public static string OneTimeRunTimeZone_TimeSpanState_PlaceHolder {
            get {
                return ResourceManager.GetString("OneTimeRunTimeZone_TimeSpanState_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default input usage.
        /// </summary>
        public static string PanelInputConfiguration_DefaultInputUsage_Description {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_DefaultInputUsage_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default input usage.
        /// </summary>
        public static string PanelInputConfiguration_DefaultInputUsage_Label {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_DefaultInputUsage_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default input usage.
        /// </summary>
        public static string PanelInputConfiguration_DefaultInputUsage_PlaceHolder {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_DefaultInputUsage_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not report events.
        /// </summary>
        public static string PanelInputConfiguration_DoNotReportEvents_Description {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_DoNotReportEvents_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not report events.
        /// </summary>
        public static string PanelInputConfiguration_DoNotReportEvents_Label {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_DoNotReportEvents_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not report events.
        /// </summary>
        public static string PanelInputConfiguration_DoNotReportEvents_PlaceHolder {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_DoNotReportEvents_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door index.
        /// </summary>
        public static string PanelInputConfiguration_DoorIndex_Description {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_DoorIndex_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door index.
        /// </summary>
        public static string PanelInputConfiguration_DoorIndex_Label {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_DoorIndex_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door index.
        /// </summary>
        public static string PanelInputConfiguration_DoorIndex_PlaceHolder {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_DoorIndex_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Index on panel.
        /// </summary>
        public static string PanelInputConfiguration_IndexOnPanel_Description {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_IndexOnPanel_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Index on panel.
        /// </summary>
        public static string PanelInputConfiguration_IndexOnPanel_Label {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_IndexOnPanel_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Index on panel.
        /// </summary>
        public static string PanelInputConfiguration_IndexOnPanel_PlaceHolder {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_IndexOnPanel_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input action code.
        /// </summary>
        public static string PanelInputConfiguration_InputActionCode_Description {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_InputActionCode_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input action code.
        /// </summary>
        public static string PanelInputConfiguration_InputActionCode_Label {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_InputActionCode_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input action code.
        /// </summary>
        public static string PanelInputConfiguration_InputActionCode_PlaceHolder {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_InputActionCode_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input target.
        /// </summary>
        public static string PanelInputConfiguration_InputTarget_Description {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_InputTarget_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input target.
        /// </summary>
        public static string PanelInputConfiguration_InputTarget_Label {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_InputTarget_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input target.
        /// </summary>
        public static string PanelInputConfiguration_InputTarget_PlaceHolder {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_InputTarget_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input usage.
        /// </summary>
        public static string PanelInputConfiguration_InputUsage_Description {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_InputUsage_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input usage.
        /// </summary>
        public static string PanelInputConfiguration_InputUsage_Label {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_InputUsage_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input usage.
        /// </summary>
        public static string PanelInputConfiguration_InputUsage_PlaceHolder {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_InputUsage_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is inverted.
        /// </summary>
        public static string PanelInputConfiguration_IsInverted_Description {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_IsInverted_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is inverted.
        /// </summary>
        public static string PanelInputConfiguration_IsInverted_Label {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_IsInverted_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is inverted.
        /// </summary>
        public static string PanelInputConfiguration_IsInverted_PlaceHolder {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_IsInverted_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is supervised.
        /// </summary>
        public static string PanelInputConfiguration_IsSupervised_Description {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_IsSupervised_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is supervised.
        /// </summary>
        public static string PanelInputConfiguration_IsSupervised_Label {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_IsSupervised_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is supervised.
        /// </summary>
        public static string PanelInputConfiguration_IsSupervised_PlaceHolder {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_IsSupervised_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string PanelInputConfiguration_Name_Description {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string PanelInputConfiguration_Name_Label {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string PanelInputConfiguration_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("PanelInputConfiguration_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default relay usage.
        /// </summary>
        public static string PanelRelayConfiguration_DefaultRelayUsage_Description {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_DefaultRelayUsage_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default relay usage.
        /// </summary>
        public static string PanelRelayConfiguration_DefaultRelayUsage_Label {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_DefaultRelayUsage_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default relay usage.
        /// </summary>
        public static string PanelRelayConfiguration_DefaultRelayUsage_PlaceHolder {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_DefaultRelayUsage_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not report events.
        /// </summary>
        public static string PanelRelayConfiguration_DoNotReportEvents_Description {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_DoNotReportEvents_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not report events.
        /// </summary>
        public static string PanelRelayConfiguration_DoNotReportEvents_Label {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_DoNotReportEvents_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not report events.
        /// </summary>
        public static string PanelRelayConfiguration_DoNotReportEvents_PlaceHolder {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_DoNotReportEvents_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door index.
        /// </summary>
        public static string PanelRelayConfiguration_DoorIndex_Description {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_DoorIndex_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door index.
        /// </summary>
        public static string PanelRelayConfiguration_DoorIndex_Label {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_DoorIndex_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Door index.
        /// </summary>
        public static string PanelRelayConfiguration_DoorIndex_PlaceHolder {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_DoorIndex_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Index on panel.
        /// </summary>
        public static string PanelRelayConfiguration_IndexOnPanel_Description {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_IndexOnPanel_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Index on panel.
        /// </summary>
        public static string PanelRelayConfiguration_IndexOnPanel_Label {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_IndexOnPanel_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Index on panel.
        /// </summary>
        public static string PanelRelayConfiguration_IndexOnPanel_PlaceHolder {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_IndexOnPanel_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is normally closed.
        /// </summary>
        public static string PanelRelayConfiguration_IsNormallyClosed_Description {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_IsNormallyClosed_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is normally closed.
        /// </summary>
        public static string PanelRelayConfiguration_IsNormallyClosed_Label {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_IsNormallyClosed_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is normally closed.
        /// </summary>
        public static string PanelRelayConfiguration_IsNormallyClosed_PlaceHolder {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_IsNormallyClosed_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string PanelRelayConfiguration_Name_Description {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string PanelRelayConfiguration_Name_Label {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string PanelRelayConfiguration_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Relay usage.
        /// </summary>
        public static string PanelRelayConfiguration_RelayUsage_Description {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_RelayUsage_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Relay usage.
        /// </summary>
        public static string PanelRelayConfiguration_RelayUsage_Label {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_RelayUsage_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Relay usage.
        /// </summary>
        public static string PanelRelayConfiguration_RelayUsage_PlaceHolder {
            get {
                return ResourceManager.GetString("PanelRelayConfiguration_RelayUsage_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable tamper sensor.
        /// </summary>
        public static string Panel_EnableTamperSensor_Description {
            get {
                return ResourceManager.GetString("Panel_EnableTamperSensor_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable tamper sensor.
        /// </summary>
        public static string Panel_EnableTamperSensor_Label {
            get {
                return ResourceManager.GetString("Panel_EnableTamperSensor_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable tamper sensor.
        /// </summary>
        public static string Panel_EnableTamperSensor_PlaceHolder {
            get {
                return ResourceManager.GetString("Panel_EnableTamperSensor_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Partition_Description_Description {
            get {
                return ResourceManager.GetString("Partition_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Partition_Description_Label {
            get {
                return ResourceManager.GetString("Partition_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Partition_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("Partition_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Partition_Name_Description {
            get {
                return ResourceManager.GetString("Partition_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Partition_Name_Label {
            get {
                return ResourceManager.GetString("Partition_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Partition_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("Partition_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Back to back filter enabled.
        /// </summary>
        public static string Reader_BackToBackFilterEnabled_Description {
            get {
                return ResourceManager.GetString("Reader_BackToBackFilterEnabled_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Back to back filter enabled.
        /// </summary>
        public static string Reader_BackToBackFilterEnabled_Label {
            get {
                return ResourceManager.GetString("Reader_BackToBackFilterEnabled_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Back to back filter enabled.
        /// </summary>
        public static string Reader_BackToBackFilterEnabled_PlaceHolder {
            get {
                return ResourceManager.GetString("Reader_BackToBackFilterEnabled_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Back to back interference interval.
        /// </summary>
        public static string Reader_BackToBackInterferenceInterval_Description {
            get {
                return ResourceManager.GetString("Reader_BackToBackInterferenceInterval_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Back to back interference interval.
        /// </summary>
        public static string Reader_BackToBackInterferenceInterval_Label {
            get {
                return ResourceManager.GetString("Reader_BackToBackInterferenceInterval_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Back to back interference interval.
        /// </summary>
        public static string Reader_BackToBackInterferenceInterval_PlaceHolder {
            get {
                return ResourceManager.GetString("Reader_BackToBackInterferenceInterval_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bit field.
        /// </summary>
        public static string Reader_BitField_Description {
            get {
                return ResourceManager.GetString("Reader_BitField_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bit field.
        /// </summary>
        public static string Reader_BitField_Label {
            get {
                return ResourceManager.GetString("Reader_BitField_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bit field.
        /// </summary>
        public static string Reader_BitField_PlaceHolder {
            get {
                return ResourceManager.GetString("Reader_BitField_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Block keypad after 5 attempts.
        /// </summary>
        public static string Reader_BlockKeypadAfter5Attempts_Description {
            get {
                return ResourceManager.GetString("Reader_BlockKeypadAfter5Attempts_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Reader_Description_Description {
            get {
                return ResourceManager.GetString("Reader_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Reader_Description_Label {
            get {
                return ResourceManager.GetString("Reader_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Reader_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("Reader_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Index on panel.
        /// </summary>
        public static string Reader_IndexOnPanel_Description {
            get {
                return ResourceManager.GetString("Reader_IndexOnPanel_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Index on panel.
        /// </summary>
        public static string Reader_IndexOnPanel_Label {
            get {
                return ResourceManager.GetString("Reader_IndexOnPanel_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Index on panel.
        /// </summary>
        public static string Reader_IndexOnPanel_PlaceHolder {
            get {
                return ResourceManager.GetString("Reader_IndexOnPanel_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Key pad interval.
        /// </summary>
        public static string Reader_KeyPadInterval_Description {
            get {
                return ResourceManager.GetString("Reader_KeyPadInterval_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Key pad interval.
        /// </summary>
        public static string Reader_KeyPadInterval_Label {
            get {
                return ResourceManager.GetString("Reader_KeyPadInterval_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Key pad interval.
        /// </summary>
        public static string Reader_KeyPadInterval_PlaceHolder {
            get {
                return ResourceManager.GetString("Reader_KeyPadInterval_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keypad enabled.
        /// </summary>
        public static string Reader_KeypadEnabled_Description {
            get {
                return ResourceManager.GetString("Reader_KeypadEnabled_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keypad enabled.
        /// </summary>
        public static string Reader_KeypadEnabled_Label {
            get {
                return ResourceManager.GetString("Reader_KeypadEnabled_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keypad enabled.
        /// </summary>
        public static string Reader_KeypadEnabled_PlaceHolder {
            get {
                return ResourceManager.GetString("Reader_KeypadEnabled_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Reader_Name_Description {
            get {
                return ResourceManager.GetString("Reader_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Reader_Name_Label {
            get {
                return ResourceManager.GetString("Reader_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Reader_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("Reader_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parent panel id.
        /// </summary>
        public static string Reader_ParentPanelId_Description {
            get {
                return ResourceManager.GetString("Reader_ParentPanelId_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parent panel id.
        /// </summary>
        public static string Reader_ParentPanelId_Label {
            get {
                return ResourceManager.GetString("Reader_ParentPanelId_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parent panel id.
        /// </summary>
        public static string Reader_ParentPanelId_PlaceHolder {
            get {
                return ResourceManager.GetString("Reader_ParentPanelId_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reader action valid user only.
        /// </summary>
        public static string Reader_ReaderActionValidUserOnly_Description {
            get {
                return ResourceManager.GetString("Reader_ReaderActionValidUserOnly_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Special action code 0.
        /// </summary>
        public static string Reader_SpecialActionCode0_Description {
            get {
                return ResourceManager.GetString("Reader_SpecialActionCode0_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Special action code 0.
        /// </summary>
        public static string Reader_SpecialActionCode0_Label {
            get {
                return ResourceManager.GetString("Reader_SpecialActionCode0_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Special action code 0.
        /// </summary>
        public static string Reader_SpecialActionCode0_PlaceHolder {
            get {
                return ResourceManager.GetString("Reader_SpecialActionCode0_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Special action code 1.
        /// </summary>
        public static string Reader_SpecialActionCode1_Description {
            get {
                return ResourceManager.GetString("Reader_SpecialActionCode1_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Special action code 1.
        /// </summary>
        public static string Reader_SpecialActionCode1_Label {
            get {
                return ResourceManager.GetString("Reader_SpecialActionCode1_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Special action code 1.
        /// </summary>
        public static string Reader_SpecialActionCode1_PlaceHolder {
            get {
                return ResourceManager.GetString("Reader_SpecialActionCode1_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Special action code 2.
        /// </summary>
        public static string Reader_SpecialActionCode2_Description {
            get {
                return ResourceManager.GetString("Reader_SpecialActionCode2_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Special action code 2.
        /// </summary>
        public static string Reader_SpecialActionCode2_Label {
            get {
                return ResourceManager.GetString("Reader_SpecialActionCode2_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Special action code 2.
        /// </summary>
        public static string Reader_SpecialActionCode2_PlaceHolder {
            get {
                return ResourceManager.GetString("Reader_SpecialActionCode2_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Special action code 3.
        /// </summary>
        public static string Reader_SpecialActionCode3_Description {
            get {
                return ResourceManager.GetString("Reader_SpecialActionCode3_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Special action code 3.
        /// </summary>
        public static string Reader_SpecialActionCode3_Label {
            get {
                return ResourceManager.GetString("Reader_SpecialActionCode3_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Special action code 3.
        /// </summary>
        public static string Reader_SpecialActionCode3_PlaceHolder {
            get {
                return ResourceManager.GetString("Reader_SpecialActionCode3_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Special action code 4.
        /// </summary>
        public static string Reader_SpecialActionCode4_Description {
            get {
                return ResourceManager.GetString("Reader_SpecialActionCode4_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Special action code 4.
        /// </summary>
        public static string Reader_SpecialActionCode4_Label {
            get {
                return ResourceManager.GetString("Reader_SpecialActionCode4_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Special action code 4.
        /// </summary>
        public static string Reader_SpecialActionCode4_PlaceHolder {
            get {
                return ResourceManager.GetString("Reader_SpecialActionCode4_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Triple swipe enabled.
        /// </summary>
        public static string Reader_TripleSwipeEnabled_Description {
            get {
                return ResourceManager.GetString("Reader_TripleSwipeEnabled_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Triple swipe enabled.
        /// </summary>
        public static string Reader_TripleSwipeEnabled_Label {
            get {
                return ResourceManager.GetString("Reader_TripleSwipeEnabled_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Triple swipe enabled.
        /// </summary>
        public static string Reader_TripleSwipeEnabled_PlaceHolder {
            get {
                return ResourceManager.GetString("Reader_TripleSwipeEnabled_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string SecurityLevel_Description_Description {
            get {
                return ResourceManager.GetString("SecurityLevel_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string SecurityLevel_Description_Label {
            get {
                return ResourceManager.GetString("SecurityLevel_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string SecurityLevel_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("SecurityLevel_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disabled.
        /// </summary>
        public static string SecurityLevel_Disabled_Description {
            get {
                return ResourceManager.GetString("SecurityLevel_Disabled_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disabled.
        /// </summary>
        public static string SecurityLevel_Disabled_Label {
            get {
                return ResourceManager.GetString("SecurityLevel_Disabled_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disabled.
        /// </summary>
        public static string SecurityLevel_Disabled_PlaceHolder {
            get {
                return ResourceManager.GetString("SecurityLevel_Disabled_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Level.
        /// </summary>
        public static string SecurityLevel_Level_Description {
            get {
                return ResourceManager.GetString("SecurityLevel_Level_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Level.
        /// </summary>
        public static string SecurityLevel_Level_Label {
            get {
                return ResourceManager.GetString("SecurityLevel_Level_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Level.
        /// </summary>
        public static string SecurityLevel_Level_PlaceHolder {
            get {
                return ResourceManager.GetString("SecurityLevel_Level_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string SecurityLevel_Name_Description {
            get {
                return ResourceManager.GetString("SecurityLevel_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string SecurityLevel_Name_Label {
            get {
                return ResourceManager.GetString("SecurityLevel_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string SecurityLevel_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("SecurityLevel_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Site_Description_Description {
            get {
                return ResourceManager.GetString("Site_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Site_Description_Label {
            get {
                return ResourceManager.GetString("Site_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Site_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("Site_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Site_Name_Description {
            get {
                return ResourceManager.GetString("Site_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Site_Name_Label {
            get {
                return ResourceManager.GetString("Site_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Site_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("Site_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time zone.
        /// </summary>
        public static string Site_TimeZone_Description {
            get {
                return ResourceManager.GetString("Site_TimeZone_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time zone.
        /// </summary>
        public static string Site_TimeZone_Label {
            get {
                return ResourceManager.GetString("Site_TimeZone_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time zone.
        /// </summary>
        public static string Site_TimeZone_PlaceHolder {
            get {
                return ResourceManager.GetString("Site_TimeZone_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Account number.
        /// </summary>
        public static string SystemSettings_AccountNumber_Description {
            get {
                return ResourceManager.GetString("SystemSettings_AccountNumber_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Account number.
        /// </summary>
        public static string SystemSettings_AccountNumber_Label {
            get {
                return ResourceManager.GetString("SystemSettings_AccountNumber_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Account number.
        /// </summary>
        public static string SystemSettings_AccountNumber_PlaceHolder {
            get {
                return ResourceManager.GetString("SystemSettings_AccountNumber_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string SystemSettings_Description_Description {
            get {
                return ResourceManager.GetString("SystemSettings_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string SystemSettings_Description_Label {
            get {
                return ResourceManager.GetString("SystemSettings_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string SystemSettings_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("SystemSettings_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string SystemSettings_Name_Description {
            get {
                return ResourceManager.GetString("SystemSettings_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string SystemSettings_Name_Label {
            get {
                return ResourceManager.GetString("SystemSettings_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string SystemSettings_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("SystemSettings_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Original install date.
        /// </summary>
        public static string SystemSettings_OriginalInstallDate_Description {
            get {
                return ResourceManager.GetString("SystemSettings_OriginalInstallDate_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Original install date.
        /// </summary>
        public static string SystemSettings_OriginalInstallDate_Label {
            get {
                return ResourceManager.GetString("SystemSettings_OriginalInstallDate_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Original install date.
        /// </summary>
        public static string SystemSettings_OriginalInstallDate_PlaceHolder {
            get {
                return ResourceManager.GetString("SystemSettings_OriginalInstallDate_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Secure manual pin.
        /// </summary>
        public static string SystemSettings_SecureManualPin_Description {
            get {
                return ResourceManager.GetString("SystemSettings_SecureManualPin_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Secure manual pin.
        /// </summary>
        public static string SystemSettings_SecureManualPin_Label {
            get {
                return ResourceManager.GetString("SystemSettings_SecureManualPin_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Secure manual pin.
        /// </summary>
        public static string SystemSettings_SecureManualPin_PlaceHolder {
            get {
                return ResourceManager.GetString("SystemSettings_SecureManualPin_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Appears in monitoring.
        /// </summary>
        public static string UserDescriptionField_AppearsInMonitoring_Description {
            get {
                return ResourceManager.GetString("UserDescriptionField_AppearsInMonitoring_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Appears in monitoring.
        /// </summary>
        public static string UserDescriptionField_AppearsInMonitoring_Label {
            get {
                return ResourceManager.GetString("UserDescriptionField_AppearsInMonitoring_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Format string.
        /// </summary>
        public static string UserDescriptionField_FormatString_Description {
            get {
                return ResourceManager.GetString("UserDescriptionField_FormatString_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Format string.
        /// </summary>
        public static string UserDescriptionField_FormatString_Label {
            get {
                return ResourceManager.GetString("UserDescriptionField_FormatString_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Format string.
        /// </summary>
        public static string UserDescriptionField_FormatString_PlaceHolder {
            get {
                return ResourceManager.GetString("UserDescriptionField_FormatString_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mandatory.
        /// </summary>
        public static string UserDescriptionField_Mandatory_Description {
            get {
                return ResourceManager.GetString("UserDescriptionField_Mandatory_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mandatory.
        /// </summary>
        public static string UserDescriptionField_Mandatory_Label {
            get {
                return ResourceManager.GetString("UserDescriptionField_Mandatory_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string UserDescriptionField_Name_Description {
            get {
                return ResourceManager.GetString("UserDescriptionField_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string UserDescriptionField_Name_Label {
            get {
                return ResourceManager.GetString("UserDescriptionField_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string UserDescriptionField_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("UserDescriptionField_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type.
        /// </summary>
        public static string UserDescriptionField_Type_Description {
            get {
                return ResourceManager.GetString("UserDescriptionField_Type_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Customer identifier.
        /// </summary>
        public static string UserTimeZone_CustomerIdentifier_Description {
            get {
                return ResourceManager.GetString("UserTimeZone_CustomerIdentifier_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Customer identifier.
        /// </summary>
        public static string UserTimeZone_CustomerIdentifier_Label {
            get {
                return ResourceManager.GetString("UserTimeZone_CustomerIdentifier_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Customer identifier.
        /// </summary>
        public static string UserTimeZone_CustomerIdentifier_PlaceHolder {
            get {
                return ResourceManager.GetString("UserTimeZone_CustomerIdentifier_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string UserTimeZone_Description_Description {
            get {
                return ResourceManager.GetString("UserTimeZone_Description_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string UserTimeZone_Description_Label {
            get {
                return ResourceManager.GetString("UserTimeZone_Description_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string UserTimeZone_Description_PlaceHolder {
            get {
                return ResourceManager.GetString("UserTimeZone_Description_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string UserTimeZone_Name_Description {
            get {
                return ResourceManager.GetString("UserTimeZone_Name_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string UserTimeZone_Name_Label {
            get {
                return ResourceManager.GetString("UserTimeZone_Name_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string UserTimeZone_Name_PlaceHolder {
            get {
                return ResourceManager.GetString("UserTimeZone_Name_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow background BLE.
        /// </summary>
        public static string User_AllowBackgroundBLE_Description {
            get {
                return ResourceManager.GetString("User_AllowBackgroundBLE_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow background BLE.
        /// </summary>
        public static string User_AllowBackgroundBLE_Label {
            get {
                return ResourceManager.GetString("User_AllowBackgroundBLE_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow background BLE.
        /// </summary>
        public static string User_AllowBackgroundBLE_PlaceHolder {
            get {
                return ResourceManager.GetString("User_AllowBackgroundBLE_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Can disengage emergency alarm.
        /// </summary>
        public static string User_CanDisengageEmergencyAlarm_Description {
            get {
                return ResourceManager.GetString("User_CanDisengageEmergencyAlarm_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Can disengage emergency alarm.
        /// </summary>
        public static string User_CanDisengageEmergencyAlarm_Label {
            get {
                return ResourceManager.GetString("User_CanDisengageEmergencyAlarm_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Can disengage emergency alarm.
        /// </summary>
        public static string User_CanDisengageEmergencyAlarm_PlaceHolder {
            get {
                return ResourceManager.GetString("User_CanDisengageEmergencyAlarm_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Can triple swipe.
        /// </summary>
        public static string User_CanTripleSwipe_Description {
            get {
                return ResourceManager.GetString("User_CanTripleSwipe_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Can triple swipe.
        /// </summary>
        public static string User_CanTripleSwipe_Label {
            get {
                return ResourceManager.GetString("User_CanTripleSwipe_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Can triple swipe.
        /// </summary>
        public static string User_CanTripleSwipe_PlaceHolder {
            get {
                return ResourceManager.GetString("User_CanTripleSwipe_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dis allow remote unlock.
        /// </summary>
        public static string User_DisAllowRemoteUnlock_Description {
            get {
                return ResourceManager.GetString("User_DisAllowRemoteUnlock_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dis allow remote unlock.
        /// </summary>
        public static string User_DisAllowRemoteUnlock_Label {
            get {
                return ResourceManager.GetString("User_DisAllowRemoteUnlock_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dis allow remote unlock.
        /// </summary>
        public static string User_DisAllowRemoteUnlock_PlaceHolder {
            get {
                return ResourceManager.GetString("User_DisAllowRemoteUnlock_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expires on.
        /// </summary>
        public static string User_ExpiresOn_Description {
            get {
                return ResourceManager.GetString("User_ExpiresOn_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expires on.
        /// </summary>
        public static string User_ExpiresOn_Label {
            get {
                return ResourceManager.GetString("User_ExpiresOn_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expires on.
        /// </summary>
        public static string User_ExpiresOn_PlaceHolder {
            get {
                return ResourceManager.GetString("User_ExpiresOn_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First card in enabled.
        /// </summary>
        public static string User_FirstCardInEnabled_Description {
            get {
                return ResourceManager.GetString("User_FirstCardInEnabled_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First card in enabled.
        /// </summary>
        public static string User_FirstCardInEnabled_Label {
            get {
                return ResourceManager.GetString("User_FirstCardInEnabled_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First card in enabled.
        /// </summary>
        public static string User_FirstCardInEnabled_PlaceHolder {
            get {
                return ResourceManager.GetString("User_FirstCardInEnabled_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First name.
        /// </summary>
        public static string User_FirstName_Description {
            get {
                return ResourceManager.GetString("User_FirstName_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First name.
        /// </summary>
        public static string User_FirstName_Label {
            get {
                return ResourceManager.GetString("User_FirstName_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First name.
        /// </summary>
        public static string User_FirstName_PlaceHolder {
            get {
                return ResourceManager.GetString("User_FirstName_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Handicap opener.
        /// </summary>
        public static string User_HandicapOpener_Description {
            get {
                return ResourceManager.GetString("User_HandicapOpener_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Handicap opener.
        /// </summary>
        public static string User_HandicapOpener_Label {
            get {
                return ResourceManager.GetString("User_HandicapOpener_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Handicap opener.
        /// </summary>
        public static string User_HandicapOpener_PlaceHolder {
            get {
                return ResourceManager.GetString("User_HandicapOpener_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is master.
        /// </summary>
        public static string User_IsMaster_Description {
            get {
                return ResourceManager.GetString("User_IsMaster_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is master.
        /// </summary>
        public static string User_IsMaster_Label {
            get {
                return ResourceManager.GetString("User_IsMaster_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is master.
        /// </summary>
        public static string User_IsMaster_PlaceHolder {
            get {
                return ResourceManager.GetString("User_IsMaster_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is security.
        /// </summary>
        public static string User_IsSecurity_Description {
            get {
                return ResourceManager.GetString("User_IsSecurity_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is security.
        /// </summary>
        public static string User_IsSecurity_Label {
            get {
                return ResourceManager.GetString("User_IsSecurity_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is security.
        /// </summary>
        public static string User_IsSecurity_PlaceHolder {
            get {
                return ResourceManager.GetString("User_IsSecurity_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is supervisor.
        /// </summary>
        public static string User_IsSupervisor_Description {
            get {
                return ResourceManager.GetString("User_IsSupervisor_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is supervisor.
        /// </summary>
        public static string User_IsSupervisor_Label {
            get {
                return ResourceManager.GetString("User_IsSupervisor_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is supervisor.
        /// </summary>
        public static string User_IsSupervisor_PlaceHolder {
            get {
                return ResourceManager.GetString("User_IsSupervisor_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last name.
        /// </summary>
        public static string User_LastName_Description {
            get {
                return ResourceManager.GetString("User_LastName_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last name.
        /// </summary>
        public static string User_LastName_Label {
            get {
                return ResourceManager.GetString("User_LastName_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last name.
        /// </summary>
        public static string User_LastName_PlaceHolder {
            get {
                return ResourceManager.GetString("User_LastName_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Path to profile picture thumbnail.
        /// </summary>
        public static string User_PathToProfilePictureThumbnail_Description {
            get {
                return ResourceManager.GetString("User_PathToProfilePictureThumbnail_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Path to profile picture thumbnail.
        /// </summary>
        public static string User_PathToProfilePictureThumbnail_Label {
            get {
                return ResourceManager.GetString("User_PathToProfilePictureThumbnail_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Path to profile picture thumbnail.
        /// </summary>
        public static string User_PathToProfilePictureThumbnail_PlaceHolder {
            get {
                return ResourceManager.GetString("User_PathToProfilePictureThumbnail_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Path to profile picture.
        /// </summary>
        public static string User_PathToProfilePicture_Description {
            get {
                return ResourceManager.GetString("User_PathToProfilePicture_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Path to profile picture.
        /// </summary>
        public static string User_PathToProfilePicture_Label {
            get {
                return ResourceManager.GetString("User_PathToProfilePicture_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Path to profile picture.
        /// </summary>
        public static string User_PathToProfilePicture_PlaceHolder {
            get {
                return ResourceManager.GetString("User_PathToProfilePicture_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Privacy override.
        /// </summary>
        public static string User_PrivacyOverride_Description {
            get {
                return ResourceManager.GetString("User_PrivacyOverride_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Privacy override.
        /// </summary>
        public static string User_PrivacyOverride_Label {
            get {
                return ResourceManager.GetString("User_PrivacyOverride_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Privacy override.
        /// </summary>
        public static string User_PrivacyOverride_PlaceHolder {
            get {
                return ResourceManager.GetString("User_PrivacyOverride_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Security level id.
        /// </summary>
        public static string User_SecurityLevelId_Description {
            get {
                return ResourceManager.GetString("User_SecurityLevelId_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Security level id.
        /// </summary>
        public static string User_SecurityLevelId_Label {
            get {
                return ResourceManager.GetString("User_SecurityLevelId_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Security level id.
        /// </summary>
        public static string User_SecurityLevelId_PlaceHolder {
            get {
                return ResourceManager.GetString("User_SecurityLevelId_PlaceHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Started on.
        /// </summary>
        public static string User_StartedOn_Description {
            get {
                return ResourceManager.GetString("User_StartedOn_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Started on.
        /// </summary>
        public static string User_StartedOn_Label {
            get {
                return ResourceManager.GetString("User_StartedOn_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Started on.
        /// </summary>
        public static string User_StartedOn_PlaceHolder {
            get {
                return ResourceManager.GetString("User_StartedOn_PlaceHolder", resourceCulture);
            }
        }
    }
}
