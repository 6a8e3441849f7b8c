namespace ProtectorNet.Lang {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class LinkingMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LinkingMessages() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ProtectorNet.Lang.LinkingMessages", typeof(LinkingMessages).Assembly);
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
        ///   Looks up a localized string similar to Action plan '{0}': action {1} failed after {2} ms: {3}.
        /// </summary>
        public static string ActionPlanActionFailEnd {
            get {
                return ResourceManager.GetString("ActionPlanActionFailEnd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Action plan '{0}': action {1} started.
        /// </summary>
        public static string ActionPlanActionStart {
            get {
                return ResourceManager.GetString("ActionPlanActionStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Action plan '{0}': action {1} finished in {2} ms.
        /// </summary>
        public static string ActionPlanActionSuccessEnd {
            get {
                return ResourceManager.GetString("ActionPlanActionSuccessEnd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Action plan '{0}' finished.
        /// </summary>
        public static string ActionPlanFinished {
            get {
                return ResourceManager.GetString("ActionPlanFinished", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Action plan '{0}' is invalid: {1}.
        /// </summary>
        public static string ActionPlanInvalid {
            get {
                return ResourceManager.GetString("ActionPlanInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Action plan '{0}' started.
        /// </summary>
        public static string ActionPlanStarted {
            get {
                return ResourceManager.GetString("ActionPlanStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No actions defined.
        /// </summary>
        public static string NoActionsDefined {
            get {
                return ResourceManager.GetString("NoActionsDefined", resourceCulture);
            }
        }
    }
}
