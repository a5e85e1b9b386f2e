namespace LORVIVIO.Editor.Controls.Resources {
    /// <summary>
    ///   A strongly-typed resource class for the exception window strings.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ExceptionWindowResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal ExceptionWindowResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LORVIVIO.Editor.Controls.Resources.ExceptionWindowResources", typeof(ExceptionWindowResources).Assembly);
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
        ///   Looks up a localized string similar to &lt;p&gt;{0}&lt;/p&gt;&lt;pre&gt;{1}&lt;/pre&gt;&lt;p&gt;User: {2}&lt;br/&gt;Machine: {3}&lt;/p&gt;.
        /// </summary>
        internal static string EmailBodyFormat {
            get {
                return ResourceManager.GetString("EmailBodyFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The exception report could not be emailed..
        /// </summary>
        internal static string EmailFailedMsg {
            get {
                return ResourceManager.GetString("EmailFailedMsg", resourceCulture);
            }
        }
    }
}
