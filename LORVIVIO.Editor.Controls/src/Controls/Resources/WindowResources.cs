namespace LORVIVIO.Editor.Controls.Resources {
    /// <summary>
    ///   A strongly-typed resource class for the window strings.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class WindowResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal WindowResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LORVIVIO.Editor.Controls.Resources.WindowResources", typeof(WindowResources).Assembly);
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
        ///   Looks up a localized string similar to Bugstar Not Running.
        /// </summary>
        internal static string BugstarNotRunningCaption {
            get {
                return ResourceManager.GetString("BugstarNotRunningCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bugstar is not running. Start Bugstar and try again to create a bug..
        /// </summary>
        internal static string BugstarNotRunningMessage {
            get {
                return ResourceManager.GetString("BugstarNotRunningMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The bug could not be created..
        /// </summary>
        internal static string CreateBugFailedMsg {
            get {
                return ResourceManager.GetString("CreateBugFailedMsg", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The application log could not be emailed..
        /// </summary>
        internal static string EmailApplicationLogFailedMsg {
            get {
                return ResourceManager.GetString("EmailApplicationLogFailedMsg", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to LORVIVIO.Editor.Controls.RsWindow.NotifyOwnerActivate.
        /// </summary>
        internal static string NotifyOwnerActivate {
            get {
                return ResourceManager.GetString("NotifyOwnerActivate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The application log could not be opened..
        /// </summary>
        internal static string ViewApplicationLogFailedMsg {
            get {
                return ResourceManager.GetString("ViewApplicationLogFailedMsg", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The application log folder could not be opened..
        /// </summary>
        internal static string ViewApplicationLogFolderFailedMsg {
            get {
                return ResourceManager.GetString("ViewApplicationLogFolderFailedMsg", resourceCulture);
            }
        }
    }
}
