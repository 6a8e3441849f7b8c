/*
 * Provides localized default names and descriptions read from the embedded resource set
 * "ProtectorNet.Lang.DefaultNames": each static string property hands its own name to a shared
 * ResourceManager as the key, along with the class-wide resourceCulture. The manager is created on
 * the first property read and reused for every lookup after it. Because resourceCulture is static,
 * assigning Culture changes the language for every subsequent read across all threads, and while
 * it is null each thread's CurrentUICulture decides. Many entries come as separate Name and
 * Description keys that are fetched independently.
 */
namespace ProtectorNet.Lang {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class DefaultNames {
        
        /// <summary>
        /// Null until the first ResourceManager access, then fixed for the life of the process.
        /// Every property in this class goes through the instance stored here.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Shared by all lookups in the class. Null means each GetString call uses the calling
        /// thread's CurrentUICulture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// Prevents instantiation from other assemblies. The suppression attribute only stops the
        /// analyzer from reporting that this constructor is never called.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DefaultNames() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Lazy creation means the resources are not opened until one of these strings is
                // actually needed. Concurrent first reads can create more than one manager, and
                // only the last assignment is retained.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name has to match the manifest name of the embedded .resources
                    // data. If it does not, each later GetString throws
                    // MissingManifestResourceException rather than returning null.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ProtectorNet.Lang.DefaultNames", typeof(DefaultNames).Assembly);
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
        
        public static string Area_Description {
            get {
                // Worked example of the lookup path used throughout: with Culture set to de-AT,
                // GetString("Area_Description") checks de-AT, then de, then the neutral resources.
                // It returns null only if none of the three contains the key.
                return ResourceManager.GetString("Area_Description", resourceCulture);
            }
        }
        
        public static string Area_Name {
            get {
                return ResourceManager.GetString("Area_Name", resourceCulture);
            }
        }
        
        public static string Door_Description {
            get {
                return ResourceManager.GetString("Door_Description", resourceCulture);
            }
        }
        
        public static string Door_HolidayDoorGroupTimeZone_CardDuringHoliday {
            get {
                // A Name entry and its _Description entry are separate keys. One can resolve from
                // a translation while the other falls back to the neutral text.
                return ResourceManager.GetString("Door_HolidayDoorGroupTimeZone_CardDuringHoliday", resourceCulture);
            }
        }
        
        public static string Door_HolidayDoorGroupTimeZone_CardDuringHoliday_Description {
            get {
                return ResourceManager.GetString("Door_HolidayDoorGroupTimeZone_CardDuringHoliday_Description", resourceCulture);
            }
        }
        
        public static string Door_HolidayDoorGroupTimeZone_ClosedDuringHoliday {
            get {
                return ResourceManager.GetString("Door_HolidayDoorGroupTimeZone_ClosedDuringHoliday", resourceCulture);
            }
        }
        
        public static string Door_HolidayDoorGroupTimeZone_ClosedDuringHoliday_Description {
            get {
                return ResourceManager.GetString("Door_HolidayDoorGroupTimeZone_ClosedDuringHoliday_Description", resourceCulture);
            }
        }
        
        public static string Door_Notifications {
            get {
                // The match against the resource entry name is exact and case-sensitive. A
                // differently cased key in the resource file would not be found.
                return ResourceManager.GetString("Door_Notifications", resourceCulture);
            }
        }
        
        public static string Door_Reader_Notifications {
            get {
                return ResourceManager.GetString("Door_Reader_Notifications", resourceCulture);
            }
        }
        
        public static string Door_TimeZone_AlwaysCard {
            get {
                // Each read performs a new lookup, so the same property can return different text
                // before and after Culture is changed.
                return ResourceManager.GetString("Door_TimeZone_AlwaysCard", resourceCulture);
            }
        }
        
        public static string Door_TimeZone_AlwaysCard_Description {
            get {
                return ResourceManager.GetString("Door_TimeZone_AlwaysCard_Description", resourceCulture);
            }
        }
        
        public static string Door_TimeZone_AlwaysUnlocked {
            get {
                return ResourceManager.GetString("Door_TimeZone_AlwaysUnlocked", resourceCulture);
            }
        }
        
        public static string Door_TimeZone_AlwaysUnlocked_Description {
            get {
                return ResourceManager.GetString("Door_TimeZone_AlwaysUnlocked_Description", resourceCulture);
            }
        }
        
        public static string Door_TimeZone_Card9to5 {
            get {
                // The key literal is the only connection to the resource entry. Renaming the
                // property without the literal leaves the lookup unchanged, while renaming the
                // literal alone breaks it.
                return ResourceManager.GetString("Door_TimeZone_Card9to5", resourceCulture);
            }
        }
        
        public static string Door_TimeZone_Card9to5_Description {
            get {
                return ResourceManager.GetString("Door_TimeZone_Card9to5_Description", resourceCulture);
            }
        }
        
        public static string Door_TimeZone_LockedDown {
            get {
                return ResourceManager.GetString("Door_TimeZone_LockedDown", resourceCulture);
            }
        }
        
        public static string Door_TimeZone_LockedDown_Description {
            get {
                return ResourceManager.GetString("Door_TimeZone_LockedDown_Description", resourceCulture);
            }
        }
        
        public static string Elevator_Notifications {
            get {
                return ResourceManager.GetString("Elevator_Notifications", resourceCulture);
            }
        }
        
        public static string Elevator_Reader_Notifications {
            get {
                return ResourceManager.GetString("Elevator_Reader_Notifications", resourceCulture);
            }
        }
        
        public static string Floor_HolidayGroup_Description {
            get {
                // In this group the Description getter comes before the Name getter, which follows
                // the alphabetical order of the keys. Order has no bearing on which entry is read.
                return ResourceManager.GetString("Floor_HolidayGroup_Description", resourceCulture);
            }
        }
        
        public static string Floor_HolidayGroup_Name {
            get {
                return ResourceManager.GetString("Floor_HolidayGroup_Name", resourceCulture);
            }
        }
        
        public static string Floor_HolidayTimeZone_ClosedDuringHoliday_Description {
            get {
                return ResourceManager.GetString("Floor_HolidayTimeZone_ClosedDuringHoliday_Description", resourceCulture);
            }
        }
        
        public static string Floor_HolidayTimeZone_ClosedDuringHoliday_Name {
            get {
                return ResourceManager.GetString("Floor_HolidayTimeZone_ClosedDuringHoliday_Name", resourceCulture);
            }
        }
        
        public static string Floor_Name {
            get {
                // GetString throws InvalidOperationException if the value stored under this key is
                // not a string.
                return ResourceManager.GetString("Floor_Name", resourceCulture);
            }
        }
        
        public static string Floor_TimeZone_CardAlways_Description {
            get {
                return ResourceManager.GetString("Floor_TimeZone_CardAlways_Description", resourceCulture);
            }
        }
        
        public static string Floor_TimeZone_CardAlways_Name {
            get {
                return ResourceManager.GetString("Floor_TimeZone_CardAlways_Name", resourceCulture);
            }
        }
        
        public static string Floor_TimeZone_LockedAlways_Description {
            get {
                return ResourceManager.GetString("Floor_TimeZone_LockedAlways_Description", resourceCulture);
            }
        }
        
        public static string Floor_TimeZone_LockedAlways_Name {
            get {
                return ResourceManager.GetString("Floor_TimeZone_LockedAlways_Name", resourceCulture);
            }
        }
        
        public static string Floor_TimeZone_UnlockedAlways_Description {
            get {
                return ResourceManager.GetString("Floor_TimeZone_UnlockedAlways_Description", resourceCulture);
            }
        }
        
        public static string Floor_TimeZone_UnlockedAlways_Name {
            get {
                return ResourceManager.GetString("Floor_TimeZone_UnlockedAlways_Name", resourceCulture);
            }
        }
        
        public static string Holiday_Christmas {
            get {
                // Both holiday names are plain lookups. Any date or calendar meaning is handled
                // outside this class.
                return ResourceManager.GetString("Holiday_Christmas", resourceCulture);
            }
        }
        
        public static string Holiday_NewYears {
            get {
                return ResourceManager.GetString("Holiday_NewYears", resourceCulture);
            }
        }
        
        public static string HolidayGroup_NoHolidays {
            get {
                // HolidayGroup entries are looked up individually, and the same per-key culture
                // fallback applies to each one.
                return ResourceManager.GetString("HolidayGroup_NoHolidays", resourceCulture);
            }
        }
        
        public static string HolidayGroup_NoHolidays_Description {
            get {
                return ResourceManager.GetString("HolidayGroup_NoHolidays_Description", resourceCulture);
            }
        }
        
        public static string HolidayGroup_StandardHolidays {
            get {
                return ResourceManager.GetString("HolidayGroup_StandardHolidays", resourceCulture);
            }
        }
        
        public static string HolidayGroup_StandardHolidays_Description {
            get {
                return ResourceManager.GetString("HolidayGroup_StandardHolidays_Description", resourceCulture);
            }
        }
        
        public static string Input_TimeZone_AlwaysMonitored_Description {
            get {
                // Once a culture's resource set has been loaded, ResourceManager keeps it cached,
                // so repeated reads of this property do not reload the file.
                return ResourceManager.GetString("Input_TimeZone_AlwaysMonitored_Description", resourceCulture);
            }
        }
        
        public static string Input_TimeZone_AlwaysMonitored_Name {
            get {
                return ResourceManager.GetString("Input_TimeZone_AlwaysMonitored_Name", resourceCulture);
            }
        }
        
        public static string IO_Notifications {
            get {
                // Returns raw text. If the entry contains placeholders, formatting is the caller's
                // job.
                return ResourceManager.GetString("IO_Notifications", resourceCulture);
            }
        }
        
        public static string Multi_Door_Name {
            get {
                // Multi_Door_Name and Single_Door_Name are unrelated keys. Choosing between them
                // is left to the code that builds the default name.
                return ResourceManager.GetString("Multi_Door_Name", resourceCulture);
            }
        }
        
        public static string Output_TimeZone_AlwaysOn_Description {
            get {
                return ResourceManager.GetString("Output_TimeZone_AlwaysOn_Description", resourceCulture);
            }
        }
        
        public static string Output_TimeZone_AlwaysOn_Name {
            get {
                return ResourceManager.GetString("Output_TimeZone_AlwaysOn_Name", resourceCulture);
            }
        }
        
        public static string Partition_Name {
            get {
                // A missing entry yields null. Callers that write the result straight into a name
                // field would then store null, not empty text.
                return ResourceManager.GetString("Partition_Name", resourceCulture);
            }
        }
        
        public static string Reader_Description {
            get {
                return ResourceManager.GetString("Reader_Description", resourceCulture);
            }
        }
        
        public static string Reader_Name {
            get {
                return ResourceManager.GetString("Reader_Name", resourceCulture);
            }
        }
        
        public static string Reader_Notifications {
            get {
                return ResourceManager.GetString("Reader_Notifications", resourceCulture);
            }
        }
        
        public static string SecurityLevel_0 {
            get {
                // There are sixteen keys, SecurityLevel_0 through SecurityLevel_15, listed in
                // string order, so SecurityLevel_10 directly follows SecurityLevel_1. Counting
                // from the top, the ninth getter is SecurityLevel_2, not SecurityLevel_8. Code
                // that maps a level number to its text must name the property or build the key
                // from the number, not rely on position.
                return ResourceManager.GetString("SecurityLevel_0", resourceCulture);
            }
        }
        
        public static string SecurityLevel_1 {
            get {
                return ResourceManager.GetString("SecurityLevel_1", resourceCulture);
            }
        }
        
        public static string SecurityLevel_10 {
            get {
                // Part of the run from 10 to 15 that string ordering places between levels 1 and
                // 2.
                return ResourceManager.GetString("SecurityLevel_10", resourceCulture);
            }
        }
        
        public static string SecurityLevel_11 {
            get {
                return ResourceManager.GetString("SecurityLevel_11", resourceCulture);
            }
        }
        
        public static string SecurityLevel_12 {
            get {
                return ResourceManager.GetString("SecurityLevel_12", resourceCulture);
            }
        }
        
        public static string SecurityLevel_13 {
            get {
                return ResourceManager.GetString("SecurityLevel_13", resourceCulture);
            }
        }
        
        public static string SecurityLevel_14 {
            get {
                return ResourceManager.GetString("SecurityLevel_14", resourceCulture);
            }
        }
        
        public static string SecurityLevel_15 {
            get {
                return ResourceManager.GetString("SecurityLevel_15", resourceCulture);
            }
        }
        
        public static string SecurityLevel_2 {
            get {
                // Level 2 resumes the single-digit keys after the two-digit run.
                return ResourceManager.GetString("SecurityLevel_2", resourceCulture);
            }
        }
        
        public static string SecurityLevel_3 {
            get {
                return ResourceManager.GetString("SecurityLevel_3", resourceCulture);
            }
        }
        
        public static string SecurityLevel_4 {
            get {
                return ResourceManager.GetString("SecurityLevel_4", resourceCulture);
            }
        }
        
        public static string SecurityLevel_5 {
            get {
                return ResourceManager.GetString("SecurityLevel_5", resourceCulture);
            }
        }
        
        public static string SecurityLevel_6 {
            get {
                return ResourceManager.GetString("SecurityLevel_6", resourceCulture);
            }
        }
        
        public static string SecurityLevel_7 {
            get {
                return ResourceManager.GetString("SecurityLevel_7", resourceCulture);
            }
        }
        
        public static string SecurityLevel_8 {
            get {
                return ResourceManager.GetString("SecurityLevel_8", resourceCulture);
            }
        }
        
        public static string SecurityLevel_9 {
            get {
                // The highest single-digit key closes the group. Numerically, the highest key is
                // SecurityLevel_15.
                return ResourceManager.GetString("SecurityLevel_9", resourceCulture);
            }
        }
        
        public static string Single_Door_Name {
            get {
                // A separate lookup from Multi_Door_Name. The text is fetched in the current
                // Culture at the time of each read.
                return ResourceManager.GetString("Single_Door_Name", resourceCulture);
            }
        }
        
        public static string Site_Description {
            get {
                return ResourceManager.GetString("Site_Description", resourceCulture);
            }
        }
        
        public static string Site_Name {
            get {
                return ResourceManager.GetString("Site_Name", resourceCulture);
            }
        }
        
        public static string STID_Green_Name {
            get {
                // Looked up like every other entry, by its exact key, with the usual culture
                // fallback.
                return ResourceManager.GetString("STID_Green_Name", resourceCulture);
            }
        }
        
        public static string User_HolidayGroup {
            get {
                // User_HolidayGroup and User_HolidayGroupTimeZone are distinct keys, and each can
                // be translated or missing independently of the other.
                return ResourceManager.GetString("User_HolidayGroup", resourceCulture);
            }
        }
        
        public static string User_HolidayGroupTimeZone {
            get {
                return ResourceManager.GetString("User_HolidayGroupTimeZone", resourceCulture);
            }
        }
        
        public static string User_HolidayGroupTimeZone_Access9to5 {
            get {
                // Paired with the _Description key below. The two strings are fetched separately
                // and do not share a fallback.
                return ResourceManager.GetString("User_HolidayGroupTimeZone_Access9to5", resourceCulture);
            }
        }
        
        public static string User_HolidayGroupTimeZone_Access9to5_Description {
            get {
                return ResourceManager.GetString("User_HolidayGroupTimeZone_Access9to5_Description", resourceCulture);
            }
        }
        
        public static string User_HolidayGroupTimeZone_NoAccess {
            get {
                return ResourceManager.GetString("User_HolidayGroupTimeZone_NoAccess", resourceCulture);
            }
        }
        
        public static string User_HolidayGroupTimeZone_NoAccess_Description {
            get {
                return ResourceManager.GetString("User_HolidayGroupTimeZone_NoAccess_Description", resourceCulture);
            }
        }
        
        public static string User_TimeZone_Access9to5 {
            get {
                return ResourceManager.GetString("User_TimeZone_Access9to5", resourceCulture);
            }
        }
        
        public static string User_TimeZone_Access9to5_Description {
            get {
                return ResourceManager.GetString("User_TimeZone_Access9to5_Description", resourceCulture);
            }
        }
        
        public static string User_TimeZone_AlwaysAccess {
            get {
                // Unlike most time zone entries, this key has no matching _Description getter in
                // the class.
                return ResourceManager.GetString("User_TimeZone_AlwaysAccess", resourceCulture);
            }
        }
        
        public static string User_TimeZone_NoAccess {
            get {
                // The last accessor, which also has no _Description counterpart here. A new
                // default string needs both a resource entry and a getter whose key literal
                // matches it exactly.
                return ResourceManager.GetString("User_TimeZone_NoAccess", resourceCulture);
            }
        }
    }
}
