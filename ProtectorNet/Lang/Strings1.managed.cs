/*
 * Returns localized messages from the embedded resource set "ProtectorNet.Lang.ByteTables": every
 * static string property passes its own name as the key to a shared, lazily created
 * ResourceManager, together with the class-wide resourceCulture. Several entries carry composite
 * format placeholders, so the calling code is expected to pass the returned text to string.Format
 * with enough arguments. The class does no formatting, validation or caching of its own beyond
 * holding the manager. Lookups need no prior call, and changing Culture affects every later read
 * in all threads.
 */
namespace ProtectorNet.Lang {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class ByteTables {
        
        /// <summary>
        /// Holds the single manager once the first property read has created it. It is never reset
        /// afterwards, so the base name and assembly are fixed for the process lifetime.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null by default, which makes every lookup follow the current thread's CurrentUICulture
        /// until Culture is assigned.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// Only code inside the assembly can construct this type, and all of its useful members are
        /// static. The attribute exists solely to quiet the unused-code analyzer rule.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ByteTables() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The manager is created on demand. Without a lock, simultaneous first reads may
                // each build one, and the last assignment wins; both instances read identical
                // resources.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // If no embedded resources match this base name, construction still succeeds.
                    // The failure appears later, as MissingManifestResourceException on the first
                    // GetString.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ProtectorNet.Lang.ByteTables", typeof(ByteTables).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Device_MaximumConfigEntries {
            get {
                // Looks up the entry by exact, case-sensitive name. A missing entry in every
                // culture on the fallback chain yields null rather than an exception.
                return ResourceManager.GetString("Device_MaximumConfigEntries", resourceCulture);
            }
        }
        
        public static string Door_DuplicateReaderNum {
            get {
                // Like every getter here, this re-reads the resource on each access, so the
                // current Culture at the time of the read decides the language.
                return ResourceManager.GetString("Door_DuplicateReaderNum", resourceCulture);
            }
        }
        
        public static string Elevator_MaximumConfigEntries {
            get {
                return ResourceManager.GetString("Elevator_MaximumConfigEntries", resourceCulture);
            }
        }
        
        public static string Holiday_DuplicateIndex {
            get {
                return ResourceManager.GetString("Holiday_DuplicateIndex", resourceCulture);
            }
        }
        
        public static string Input_MaximumConfigEntries {
            get {
                return ResourceManager.GetString("Input_MaximumConfigEntries", resourceCulture);
            }
        }
        
        public static string Output_MaximumConfigEntries {
            get {
                return ResourceManager.GetString("Output_MaximumConfigEntries", resourceCulture);
            }
        }
        
        public static string Reader_MaximumConfigEntries {
            get {
                return ResourceManager.GetString("Reader_MaximumConfigEntries", resourceCulture);
            }
        }
        
        public static string Table_DuplicateValue {
            get {
                // An entry stored with a non-string value would make GetString throw
                // InvalidOperationException instead of returning text.
                return ResourceManager.GetString("Table_DuplicateValue", resourceCulture);
            }
        }
        
        public static string Table_ExpectedConstant {
            get {
                return ResourceManager.GetString("Table_ExpectedConstant", resourceCulture);
            }
        }
        
        public static string Table_MaxCapacity {
            get {
                return ResourceManager.GetString("Table_MaxCapacity", resourceCulture);
            }
        }
        
        public static string TableUpdateProcess_Comm_SendFailedPanelOffline {
            get {
                // The TableUpdateProcess entries are independent keys. A translation may cover
                // only some of them, and the rest fall back to the neutral text one by one.
                return ResourceManager.GetString("TableUpdateProcess_Comm_SendFailedPanelOffline", resourceCulture);
            }
        }
        
        public static string TableUpdateProcess_Comm_SendFailedPanelOutOfDate {
            get {
                return ResourceManager.GetString("TableUpdateProcess_Comm_SendFailedPanelOutOfDate", resourceCulture);
            }
        }
        
        public static string TableUpdateProcess_Comm_SendingData {
            get {
                return ResourceManager.GetString("TableUpdateProcess_Comm_SendingData", resourceCulture);
            }
        }
        
        public static string TableUpdateProcess_Comm_TableCommandCreated {
            get {
                return ResourceManager.GetString("TableUpdateProcess_Comm_TableCommandCreated", resourceCulture);
            }
        }
        
        public static string TableUpdateProcess_Comm_TableCommandCreateFailed {
            get {
                return ResourceManager.GetString("TableUpdateProcess_Comm_TableCommandCreateFailed", resourceCulture);
            }
        }
        
        public static string TableUpdateProcess_Comm_TableSendFailed {
            get {
                return ResourceManager.GetString("TableUpdateProcess_Comm_TableSendFailed", resourceCulture);
            }
        }
        
        public static string TableUpdateProcess_Comm_TableSending {
            get {
                return ResourceManager.GetString("TableUpdateProcess_Comm_TableSending", resourceCulture);
            }
        }
        
        public static string TableUpdateProcess_Comm_TableSent {
            get {
                return ResourceManager.GetString("TableUpdateProcess_Comm_TableSent", resourceCulture);
            }
        }
        
        public static string TableUpdateProcess_Comm_UpdateComplete {
            get {
                return ResourceManager.GetString("TableUpdateProcess_Comm_UpdateComplete", resourceCulture);
            }
        }
        
        public static string TableUpdateProcess_GatheringDataStarted {
            get {
                return ResourceManager.GetString("TableUpdateProcess_GatheringDataStarted", resourceCulture);
            }
        }
        
        public static string TableUpdateProcess_GatheringTableComplete {
            get {
                return ResourceManager.GetString("TableUpdateProcess_GatheringTableComplete", resourceCulture);
            }
        }
        
        public static string TableUpdateProcess_Generate_PanelBusy {
            get {
                // Generate_PanelBusy and Send_PanelBusy are two distinct keys. Nothing in this
                // class chooses between them; the caller picks the property.
                return ResourceManager.GetString("TableUpdateProcess_Generate_PanelBusy", resourceCulture);
            }
        }
        
        public static string TableUpdateProcess_InsufficientLicense {
            get {
                return ResourceManager.GetString("TableUpdateProcess_InsufficientLicense", resourceCulture);
            }
        }
        
        public static string TableUpdateProcess_NotifyingCommServer {
            get {
                return ResourceManager.GetString("TableUpdateProcess_NotifyingCommServer", resourceCulture);
            }
        }
        
        public static string TableUpdateProcess_Send_PanelBusy {
            get {
                return ResourceManager.GetString("TableUpdateProcess_Send_PanelBusy", resourceCulture);
            }
        }
        
        public static string TableUpdateProcess_Start {
            get {
                // Caching in ResourceManager means the first read for a culture loads its resource
                // set and later reads reuse it.
                return ResourceManager.GetString("TableUpdateProcess_Start", resourceCulture);
            }
        }
        
        public static string TableUpdateProcess_TableCreateFailedIOError {
            get {
                return ResourceManager.GetString("TableUpdateProcess_TableCreateFailedIOError", resourceCulture);
            }
        }
        
        public static string TableUpdateProcess_TableCreationError {
            get {
                return ResourceManager.GetString("TableUpdateProcess_TableCreationError", resourceCulture);
            }
        }
        
        public static string TableUpdateProcess_TableValidated {
            get {
                return ResourceManager.GetString("TableUpdateProcess_TableValidated", resourceCulture);
            }
        }
        
        public static string TableUpdateProcess_TableValidateFailed {
            get {
                return ResourceManager.GetString("TableUpdateProcess_TableValidateFailed", resourceCulture);
            }
        }
        
        public static string TimeZone_DuplicateEntry {
            get {
                // Duplicate-entry and capacity messages are fetched like every other entry. Any
                // checks they describe are carried out by other code before the text is requested.
                return ResourceManager.GetString("TimeZone_DuplicateEntry", resourceCulture);
            }
        }
        
        public static string TimeZone_ExceededSpans {
            get {
                return ResourceManager.GetString("TimeZone_ExceededSpans", resourceCulture);
            }
        }
        
        public static string User_DuplicateCredential {
            get {
                return ResourceManager.GetString("User_DuplicateCredential", resourceCulture);
            }
        }
        
        public static string User_MaxSiteCodes {
            get {
                // User_MaxSiteCodes is the last of the alphabetically ordered getters. Property
                // order does not influence lookup, so the properties that follow need not keep
                // that order.
                return ResourceManager.GetString("User_MaxSiteCodes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Table append door number.
        /// </summary>
        public static string TableAppendDoorNumber {
            get {
                // The summaries on this and the next properties show the neutral text. Other
                // cultures may word it differently but are reached through the same key.
                return ResourceManager.GetString("TableAppendDoorNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Table append elevator floor number.
        /// </summary>
        public static string TableAppendElevatorFloorNumber {
            get {
                return ResourceManager.GetString("TableAppendElevatorFloorNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Table append IO number.
        /// </summary>
        public static string TableAppendIONumber {
            get {
                return ResourceManager.GetString("TableAppendIONumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Table update process gateway updated locks pending.
        /// </summary>
        public static string TableUpdateProcess_GatewayUpdatedLocksPending {
            get {
                return ResourceManager.GetString("TableUpdateProcess_GatewayUpdatedLocksPending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Table update process panel already updated.
        /// </summary>
        public static string TableUpdateProcess_PanelAlreadyUpdated {
            get {
                return ResourceManager.GetString("TableUpdateProcess_PanelAlreadyUpdated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update process credentials: {0}, {1}.
        /// </summary>
        public static string UpdateProcess_Credentials {
            get {
                // With two placeholders, string.Format needs at least two arguments. Passing one
                // throws FormatException for {1}, and arguments beyond the second are ignored.
                return ResourceManager.GetString("UpdateProcess_Credentials", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update process delete assignments: {0}, {1}, {2}.
        /// </summary>
        public static string UpdateProcess_DeleteAssignments {
            get {
                // Worked example: string.Format(UpdateProcess_DeleteAssignments, "a", "b") throws
                // FormatException, because {2} has no matching argument; a third argument is
                // required.
                return ResourceManager.GetString("UpdateProcess_DeleteAssignments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update process error with description: {0}, {1}, {2}, {3}.
        /// </summary>
        public static string UpdateProcess_ErrorWithDescription {
            get {
                // The highest index is {3}, so callers must pass four arguments. A translated text
                // that uses a higher index would raise FormatException even when the neutral text
                // formats correctly.
                return ResourceManager.GetString("UpdateProcess_ErrorWithDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update process update assignments: {0}, {1}.
        /// </summary>
        public static string UpdateProcess_UpdateAssignments {
            get {
                // Same argument count as UpdateProcess_Credentials. If a translation omits a
                // placeholder, the matching argument is simply not shown, and no error occurs.
                return ResourceManager.GetString("UpdateProcess_UpdateAssignments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User max timezones: {0}, {1}.
        /// </summary>
        public static string User_MaxTimezones {
            get {
                // The last accessor. Its two placeholders must be filled by the caller, and a null
                // return from a missing key would make string.Format throw ArgumentNullException.
                return ResourceManager.GetString("User_MaxTimezones", resourceCulture);
            }
        }
    }
}
