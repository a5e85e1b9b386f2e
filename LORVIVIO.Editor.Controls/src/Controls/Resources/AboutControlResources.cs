namespace LORVIVIO.Editor.Controls.Resources {
    /// <summary>
    ///   A strongly-typed resource class for the about box strings.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class AboutControlResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal AboutControlResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LORVIVIO.Editor.Controls.Resources.AboutControlResources", typeof(AboutControlResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all resource lookups
        ///   using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unknown.
        /// </summary>
        internal static string DefaultBuildTime {
            get {
                return ResourceManager.GetString("DefaultBuildTime", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unknown.
        /// </summary>
        internal static string DefaultConfiguration {
            get {
                return ResourceManager.GetString("DefaultConfiguration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Standard.
        /// </summary>
        internal static string DefaultEdition {
            get {
                return ResourceManager.GetString("DefaultEdition", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unknown Product.
        /// </summary>
        internal static string DefaultProductName {
            get {
                return ResourceManager.GetString("DefaultProductName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unknown.
        /// </summary>
        internal static string DefaultProject {
            get {
                return ResourceManager.GetString("DefaultProject", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unknown.
        /// </summary>
        internal static string DefaultToolsBranch {
            get {
                return ResourceManager.GetString("DefaultToolsBranch", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to 0.0.0.0.
        /// </summary>
        internal static string DefaultVersion {
            get {
                return ResourceManager.GetString("DefaultVersion", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Development.
        /// </summary>
        internal static string DevelopmentVersion {
            get {
                return ResourceManager.GetString("DevelopmentVersion", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Release.
        /// </summary>
        internal static string ReleaseVersion {
            get {
                return ResourceManager.GetString("ReleaseVersion", resourceCulture);
            }
        }
    }
}
