namespace LORVIVIO.Editor.Controls.Resources {
    /// <summary>
    ///   A strongly-typed resource class for the control strings.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class StringTable {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal StringTable() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LORVIVIO.Editor.Controls.Resources.StringTable", typeof(StringTable).Assembly);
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
        ///   Looks up a localized string similar to '{0}' is not empty or a whole number from -128 to 127. The value stays {1}..
        /// </summary>
        internal static string NullableByteSpinnerErrMsg {
            get {
                return ResourceManager.GetString("NullableByteSpinnerErrMsg", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The value must be between {0} and {1}. The current value is {2}..
        /// </summary>
        internal static string SpinnerRangeErrMsg {
            get {
                return ResourceManager.GetString("SpinnerRangeErrMsg", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to '{0}' is not a number. The value stays {1}..
        /// </summary>
        internal static string FloatSpinnerErrMsg {
            get {
                return ResourceManager.GetString("FloatSpinnerErrMsg", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to '{0}' is not a whole number. The value stays {1}..
        /// </summary>
        internal static string IntegerSpinnerErrMsg {
            get {
                return ResourceManager.GetString("IntegerSpinnerErrMsg", resourceCulture);
            }
        }
    }
}
