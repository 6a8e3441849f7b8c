/*
 * Supplies localized text for administrative log entries: each static string property looks up the
 * resource key of the same name in the embedded resource set
 * "ProtectorNet.Lang.AdministrativeLog". Every property goes through the one lazily created
 * ResourceManager and passes the shared resourceCulture, so a single Culture assignment changes
 * the language of all later lookups in the class, on every thread. No setup call is needed,
 * because the first property read builds the manager. Getters return the raw resource text, and
 * any placeholder filling is left to the caller.
 */
namespace ProtectorNet.Lang {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class AdministrativeLog {
        
        /// <summary>
        /// Cached manager, null until ResourceManager is first read. After that, every lookup
        /// reuses it along with the resource sets it has already loaded for each culture.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Culture passed to every GetString call in this class. While it stays null,
        /// ResourceManager uses the calling thread's CurrentUICulture at the moment of each lookup.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// The internal constructor stops code outside the assembly from creating instances, and
        /// since every member is static an instance would serve no purpose. The attribute only
        /// silences the analyzer warning that the constructor is never called.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AdministrativeLog() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The manager is built on first access rather than at type load. There is no lock,
                // so two threads reading this at the same time for the first time can each
                // construct a manager, and the later assignment is the one kept; both use the same
                // base name and assembly.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must equal the manifest name of the embedded .resources data,
                    // or the first GetString throws MissingManifestResourceException. The class's
                    // own assembly anchors the search, and satellite assemblies for other cultures
                    // are located relative to it.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ProtectorNet.Lang.AdministrativeLog", typeof(AdministrativeLog).Assembly);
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
        
        public static string AcknowledgedAlert {
            get {
                // Worked example of the lookup every property here performs: with Culture null and
                // CurrentUICulture fr-CA, GetString("AcknowledgedAlert") tries fr-CA, then fr,
                // then the neutral resources in the main assembly. It returns the first match, or
                // null if none of them has the key.
                return ResourceManager.GetString("AcknowledgedAlert", resourceCulture);
            }
        }
        
        public static string Added {
            get {
                // Keys match case-sensitively by default, so the literal must equal the resource
                // entry name exactly: "added" would not find an entry named "Added", and the
                // property would return null.
                return ResourceManager.GetString("Added", resourceCulture);
            }
        }
        
        public static string AddedChildToTarget {
            get {
                // Each getter performs a fresh lookup instead of storing the result, so a Culture
                // change applies from the next read on. Strings already handed out stay in the old
                // language.
                return ResourceManager.GetString("AddedChildToTarget", resourceCulture);
            }
        }
        
        public static string AddedChildToTarget_Short {
            get {
                // The _Short entry is a separate key, and nothing in this class links it to
                // AddedChildToTarget. Each entry must exist in the resources, or only the missing
                // one comes back null.
                return ResourceManager.GetString("AddedChildToTarget_Short", resourceCulture);
            }
        }
        
        public static string AddedChildToTargetWithTZ {
            get {
                // A separate key from AddedChildToTarget. Choosing between the plain and WithTZ
                // text is up to the caller, because this class holds no logic for it.
                return ResourceManager.GetString("AddedChildToTargetWithTZ", resourceCulture);
            }
        }
        
        public static string AddedChildToTargetWithTZ_Short {
            get {
                return ResourceManager.GetString("AddedChildToTargetWithTZ_Short", resourceCulture);
            }
        }
        
        public static string AddedPermToTarget {
            get {
                // If the value stored under a key is not a string, GetString throws
                // InvalidOperationException rather than returning null. Every entry read through
                // this class therefore has to be string-typed.
                return ResourceManager.GetString("AddedPermToTarget", resourceCulture);
            }
        }
        
        public static string AddedPermToTarget_Short {
            get {
                return ResourceManager.GetString("AddedPermToTarget_Short", resourceCulture);
            }
        }
        
        public static string AddedTargetToChild {
            get {
                return ResourceManager.GetString("AddedTargetToChild", resourceCulture);
            }
        }
        
        public static string AddedTargetToChild_Short {
            get {
                return ResourceManager.GetString("AddedTargetToChild_Short", resourceCulture);
            }
        }
        
        public static string AdminEnrollment {
            get {
                // A translation that lacks this key does not fail: the lookup continues down the
                // culture chain to the neutral resources before giving up.
                return ResourceManager.GetString("AdminEnrollment", resourceCulture);
            }
        }
        
        public static string AdminLockoutReset {
            get {
                return ResourceManager.GetString("AdminLockoutReset", resourceCulture);
            }
        }
        
        public static string ApprovedTarget {
            get {
                return ResourceManager.GetString("ApprovedTarget", resourceCulture);
            }
        }
        
        public static string AuthConfigUpdated {
            get {
                return ResourceManager.GetString("AuthConfigUpdated", resourceCulture);
            }
        }
        
        public static string ChangedPassword {
            get {
                // The text is returned unformatted. If it holds composite placeholders, the caller
                // supplies the arguments, and the number of arguments must cover the highest
                // placeholder index.
                return ResourceManager.GetString("ChangedPassword", resourceCulture);
            }
        }
        
        public static string Deleted {
            get {
                return ResourceManager.GetString("Deleted", resourceCulture);
            }
        }
        
        public static string DisabledParamForTarget {
            get {
                return ResourceManager.GetString("DisabledParamForTarget", resourceCulture);
            }
        }
        
        public static string Disconnected {
            get {
                // Disconnected and DisconnectedAll are two separate entries, and each resolves
                // through the culture fallback independently of the other.
                return ResourceManager.GetString("Disconnected", resourceCulture);
            }
        }
        
        public static string DisconnectedAll {
            get {
                return ResourceManager.GetString("DisconnectedAll", resourceCulture);
            }
        }
        
        public static string DisengageEmergencyAlarm {
            get {
                return ResourceManager.GetString("DisengageEmergencyAlarm", resourceCulture);
            }
        }
        
        public static string EnabledParamForTarget {
            get {
                return ResourceManager.GetString("EnabledParamForTarget", resourceCulture);
            }
        }
        
        public static string ExecutedTarget {
            get {
                return ResourceManager.GetString("ExecutedTarget", resourceCulture);
            }
        }
        
        public static string FirmwareUpdateMode {
            get {
                return ResourceManager.GetString("FirmwareUpdateMode", resourceCulture);
            }
        }
        
        public static string Login {
            get {
                // Login, LoginFailed and the LoginWith entries are looked up one by one, so a
                // culture can translate some of them while the rest fall back to the neutral text.
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }
        
        public static string LoginFailed {
            get {
                return ResourceManager.GetString("LoginFailed", resourceCulture);
            }
        }
        
        public static string LoginWithOAuth {
            get {
                return ResourceManager.GetString("LoginWithOAuth", resourceCulture);
            }
        }
        
        public static string LoginWithPasswordReset {
            get {
                return ResourceManager.GetString("LoginWithPasswordReset", resourceCulture);
            }
        }
        
        public static string LoginWithTFA {
            get {
                return ResourceManager.GetString("LoginWithTFA", resourceCulture);
            }
        }
        
        public static string Modified {
            get {
                // Modified and Modified_Short follow the same rule as the other _Short pairs: they
                // are separate keys with no shared fallback between them, only the culture
                // fallback each key has on its own.
                return ResourceManager.GetString("Modified", resourceCulture);
            }
        }
        
        public static string Modified_Short {
            get {
                return ResourceManager.GetString("Modified_Short", resourceCulture);
            }
        }
        
        public static string ModifiedChildWithTZ {
            get {
                return ResourceManager.GetString("ModifiedChildWithTZ", resourceCulture);
            }
        }
        
        public static string OverrideDoorAuto {
            get {
                // The Override properties are plain lookups like all the rest. Their alphabetical
                // order in the class has no effect on which resource entry is read.
                return ResourceManager.GetString("OverrideDoorAuto", resourceCulture);
            }
        }
        
        public static string OverrideDoorResume {
            get {
                return ResourceManager.GetString("OverrideDoorResume", resourceCulture);
            }
        }
        
        public static string OverrideDoorTimed {
            get {
                return ResourceManager.GetString("OverrideDoorTimed", resourceCulture);
            }
        }
        
        public static string OverrideFloorAuto {
            get {
                return ResourceManager.GetString("OverrideFloorAuto", resourceCulture);
            }
        }
        
        public static string OverrideFloorResume {
            get {
                return ResourceManager.GetString("OverrideFloorResume", resourceCulture);
            }
        }
        
        public static string OverrideFloorTimed {
            get {
                return ResourceManager.GetString("OverrideFloorTimed", resourceCulture);
            }
        }
        
        public static string OverrideInputMonitored {
            get {
                return ResourceManager.GetString("OverrideInputMonitored", resourceCulture);
            }
        }
        
        public static string OverrideInputNotMonitored {
            get {
                return ResourceManager.GetString("OverrideInputNotMonitored", resourceCulture);
            }
        }
        
        public static string OverrideOutputActivated {
            get {
                return ResourceManager.GetString("OverrideOutputActivated", resourceCulture);
            }
        }
        
        public static string OverrideOutputDeactivated {
            get {
                return ResourceManager.GetString("OverrideOutputDeactivated", resourceCulture);
            }
        }
        
        public static string OverrideOutputToggle {
            get {
                return ResourceManager.GetString("OverrideOutputToggle", resourceCulture);
            }
        }
        
        public static string OverrideUnmanagedDoorAuto {
            get {
                return ResourceManager.GetString("OverrideUnmanagedDoorAuto", resourceCulture);
            }
        }
        
        public static string OverrideUnmanagedDoorResume {
            get {
                return ResourceManager.GetString("OverrideUnmanagedDoorResume", resourceCulture);
            }
        }
        
        public static string OverrideUnmanagedDoorTimed {
            get {
                return ResourceManager.GetString("OverrideUnmanagedDoorTimed", resourceCulture);
            }
        }
        
        public static string PulseDoor {
            get {
                // The key passed to GetString is the only link to the resource file. Renaming this
                // property alone changes nothing at run time, but renaming the literal without
                // renaming the entry makes the getter return null.
                return ResourceManager.GetString("PulseDoor", resourceCulture);
            }
        }
        
        public static string PurgedAdminActivity {
            get {
                return ResourceManager.GetString("PurgedAdminActivity", resourceCulture);
            }
        }
        
        public static string PurgedNotifications {
            get {
                return ResourceManager.GetString("PurgedNotifications", resourceCulture);
            }
        }
        
        public static string RegeneratedParamForTarget {
            get {
                return ResourceManager.GetString("RegeneratedParamForTarget", resourceCulture);
            }
        }
        
        public static string RejectedTarget {
            get {
                return ResourceManager.GetString("RejectedTarget", resourceCulture);
            }
        }
        
        public static string RemovedChildFromTarget {
            get {
                return ResourceManager.GetString("RemovedChildFromTarget", resourceCulture);
            }
        }
        
        public static string RemovedPermFromTarget {
            get {
                return ResourceManager.GetString("RemovedPermFromTarget", resourceCulture);
            }
        }
        
        public static string ResetPassword {
            get {
                // ResourceManager caches each loaded resource set, so repeated reads of this
                // property cost a dictionary lookup rather than a reload.
                return ResourceManager.GetString("ResetPassword", resourceCulture);
            }
        }
        
        public static string ResumeCrisisLevel {
            get {
                return ResourceManager.GetString("ResumeCrisisLevel", resourceCulture);
            }
        }
        
        public static string Resumed {
            get {
                return ResourceManager.GetString("Resumed", resourceCulture);
            }
        }
        
        public static string ResumeOutputLastSchedule {
            get {
                return ResourceManager.GetString("ResumeOutputLastSchedule", resourceCulture);
            }
        }
        
        public static string ResumeOutputLastState {
            get {
                return ResourceManager.GetString("ResumeOutputLastState", resourceCulture);
            }
        }
        
        public static string SetCrisisLevel {
            get {
                // SetCrisisLevel and ResumeCrisisLevel are unrelated keys here. Any pairing of the
                // two messages happens only in the code that logs them.
                return ResourceManager.GetString("SetCrisisLevel", resourceCulture);
            }
        }
        
        public static string TFAFIDOAdded {
            get {
                // Each of the three TFA entries needs its own resource value, because none of them
                // derives its text from another.
                return ResourceManager.GetString("TFAFIDOAdded", resourceCulture);
            }
        }
        
        public static string TFARemoved {
            get {
                return ResourceManager.GetString("TFARemoved", resourceCulture);
            }
        }
        
        public static string TFATOTPAdded {
            get {
                return ResourceManager.GetString("TFATOTPAdded", resourceCulture);
            }
        }
        
        public static string Updated {
            get {
                // Updated and Updated_Short are distinct keys. As with the other short forms,
                // dropping one from a translation affects only that property.
                return ResourceManager.GetString("Updated", resourceCulture);
            }
        }
        
        public static string Updated_Short {
            get {
                return ResourceManager.GetString("Updated_Short", resourceCulture);
            }
        }
        
        public static string UpdatedAll {
            get {
                return ResourceManager.GetString("UpdatedAll", resourceCulture);
            }
        }
        
        public static string UpdatedIO {
            get {
                // The last accessor ends the class. New entries need both a resource value and a
                // matching getter with an identical key literal.
                return ResourceManager.GetString("UpdatedIO", resourceCulture);
            }
        }
    }
}
