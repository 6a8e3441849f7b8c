namespace ProtectorNet.Lang {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Enums {
        
        /// <summary>
        ///   Looks up a localized string similar to In memory.
        /// </summary>
        public static string ZoneAlarmInMemory_Alarm_In_Memory {
            get {
                return ResourceManager.GetString("ZoneAlarmInMemory_Alarm_In_Memory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No alarm in memory.
        /// </summary>
        public static string ZoneAlarmMemory_No_Alarm_In_Memory {
            get {
                return ResourceManager.GetString("ZoneAlarmMemory_No_Alarm_In_Memory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disabled.
        /// </summary>
        public static string ZoneAttributesBypassEnable_BypassEnable_Disabled {
            get {
                return ResourceManager.GetString("ZoneAttributesBypassEnable_BypassEnable_Disabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enabled.
        /// </summary>
        public static string ZoneAttributesBypassEnable_BypassEnable_Enabled {
            get {
                return ResourceManager.GetString("ZoneAttributesBypassEnable_BypassEnable_Enabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disabled.
        /// </summary>
        public static string ZoneAttributesChimeFunction_ChimeFunction_Disabled {
            get {
                return ResourceManager.GetString("ZoneAttributesChimeFunction_ChimeFunction_Disabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enabled.
        /// </summary>
        public static string ZoneAttributesChimeFunction_ChimeFunction_Enabled {
            get {
                return ResourceManager.GetString("ZoneAttributesChimeFunction_ChimeFunction_Enabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bypassed.
        /// </summary>
        public static string ZoneBypass_Bypassed {
            get {
                return ResourceManager.GetString("ZoneBypass_Bypassed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not bypassed.
        /// </summary>
        public static string ZoneBypass_Not_Bypassed {
            get {
                return ResourceManager.GetString("ZoneBypass_Not_Bypassed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delinquency.
        /// </summary>
        public static string ZoneDelinquency_Delinquency {
            get {
                return ResourceManager.GetString("ZoneDelinquency_Delinquency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No delinquency.
        /// </summary>
        public static string ZoneDelinquency_No_Delinquency {
            get {
                return ResourceManager.GetString("ZoneDelinquency_No_Delinquency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fault.
        /// </summary>
        public static string ZoneFault_Fault {
            get {
                return ResourceManager.GetString("ZoneFault_Fault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No fault.
        /// </summary>
        public static string ZoneFault_No_Fault {
            get {
                return ResourceManager.GetString("ZoneFault_No_Fault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Low battery.
        /// </summary>
        public static string ZoneLowBattery_LowBattery {
            get {
                return ResourceManager.GetString("ZoneLowBattery_LowBattery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No low battery.
        /// </summary>
        public static string ZoneLowBattery_No_LowBattery {
            get {
                return ResourceManager.GetString("ZoneLowBattery_No_LowBattery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Low sensitivity trouble.
        /// </summary>
        public static string ZoneLowSensitivity_LowSensitivityTrouble {
            get {
                return ResourceManager.GetString("ZoneLowSensitivity_LowSensitivityTrouble", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No low sensitivity trouble.
        /// </summary>
        public static string ZoneLowSensitivity_No_LowSensitivityTrouble {
            get {
                return ResourceManager.GetString("ZoneLowSensitivity_No_LowSensitivityTrouble", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Closed.
        /// </summary>
        public static string ZoneOpenClose_ZoneClosed {
            get {
                return ResourceManager.GetString("ZoneOpenClose_ZoneClosed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open.
        /// </summary>
        public static string ZoneOpenClose_ZoneOpen {
            get {
                return ResourceManager.GetString("ZoneOpenClose_ZoneOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tamper present.
        /// </summary>
        public static string ZoneTamper_No_TamperPresent {
            get {
                return ResourceManager.GetString("ZoneTamper_No_TamperPresent", resourceCulture);
            }
        }
    }
}
