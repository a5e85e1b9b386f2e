using System;
using System.ServiceModel;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Math;
using LORVIVIO.Rag.Contracts.Data;
using LORVIVIO.Rag.Contracts.Services;

namespace LORVIVIO.Rag.Clients
{

    /// <summary>
    /// Client for the game's widget service. Every member forwards straight to the channel with no
    /// local caching, so each call is one remote round trip. Most members come in pairs, one
    /// addressing the widget by path and one by id, and GetWidgetId and GetWidgetPath convert
    /// between the two. Once the channel faults, every later call on this instance fails and a new
    /// client has to be created through RagClientFactory.
    /// </summary>
    public class WidgetClient : ClientBase<IWidgetService>, IWidgetService
    {

        #region Constructor(s)

        public WidgetClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        #endregion // Constructor(s)

        #region IWidgetService Interface Methods

        #region Widget Lookup

        /// <summary>
        /// Determines whether a widget exists at the specified path.
        /// </summary>
        /// <param name="widgetPath">The path to the widget in question.</param>
        /// <returns>True if the widget exists; otherwise false.</returns>
        public bool WidgetExists(String widgetPath)
        {
            // A path names the groups and then the widget, separated by '/', as in
            // "Group/Sub/Widget".
            return (this.Channel.WidgetExists(widgetPath));
        }

        /// <summary>
        /// Determines whether a widget exists with the specified id.
        /// </summary>
        /// <param name="widgetId">The id of the widget in question.</param>
        /// <returns>True if the widget exists; otherwise false.</returns>
        public bool WidgetExists(UInt32 widgetId)
        {
            // Get ids from GetWidgetId rather than building them, because the id overloads accept
            // only values the service knows.
            return (this.Channel.WidgetExists(widgetId));
        }

        /// <summary>
        /// Gets the id for the widget at th specified path.
        /// </summary>
        /// <param name="widgetPath">The path to the widget that the id is being asked for.</param>
        /// <returns>The id for the specified widget.</returns>
        public UInt32 GetWidgetId(String widgetPath)
        {
            // Looking up the id once and then using the id overloads avoids sending the full path
            // on every call.
            return (this.Channel.GetWidgetId(widgetPath));
        }

        /// <summary>
        /// Gets the path for the widget with the specified id.
        /// </summary>
        /// <param name="widgetId">The id of the widget that the path is being asked for.</param>
        /// <returns>The path for the specified widget.</returns>
        public String GetWidgetPath(UInt32 widgetId)
        {
            // The inverse of GetWidgetId: it turns an id back into its '/'-separated path.
            return (this.Channel.GetWidgetPath(widgetId));
        }
        #endregion // Widget Lookup

        #region Bank Reference / Unreferencing

        /// <summary>
        /// Adds a bank reference to the bank at the provided path. If this is the first reference to the bank
        /// that bank is created.
        /// </summary>
        /// <param name="bankPath">The path to the bank that the reference is being added to.</param>
        public void AddBankReference(String bankPath)
        {
            // References are counted, and according to the summary the first one creates the bank.
            // Pair each call with a RemoveBankReference so the count returns to where it started.
            this.Channel.AddBankReference(bankPath);
        }

        /// <summary>
        /// Adds a bank reference to the widget with the provided id. If this is the first reference to the widgets bank
        /// that bank is created.
        /// </summary>
        /// <param name="widgetId">The id to the widget that the reference is being added to.</param>
        public void AddBankReference(UInt32 widgetId)
        {
            // This shares the same count as the path overload. The id picks the widget whose bank
            // gets the reference.
            this.Channel.AddBankReference(widgetId);
        }

        /// <summary>
        /// Removes a bank reference from the bank at the provided path.
        /// </summary>
        /// <param name="bankPath">The path to the bank that the reference is being removed from.</param>
        public void RemoveBankReference(String bankPath)
        {
            // Call this once for each AddBankReference this caller made, using the same path.
            this.Channel.RemoveBankReference(bankPath);
        }

        /// <summary>
        /// Removes a bank reference from the widget with the provided id.
        /// </summary>
        /// <param name="widgetId">The id to the widget that the reference is being removed from.</param>
        public void RemoveBankReference(UInt32 widgetId)
        {
            // Call this once for each AddBankReference made with this id.
            this.Channel.RemoveBankReference(widgetId);
        }
        #endregion // Bank Reference / Unreferencing

        #region Widget Synchronisation

        /// <summary>
        /// The timeout is sent unchanged, and leaving it out sends 0. This client attaches no unit
        /// or meaning to the value.
        /// </summary>
        public void SendSyncCommand(UInt32 timeout = 0)
        {
            this.Channel.SendSyncCommand(timeout);
        }
        #endregion // Widget Synchronisation

        #region Button Widget

        /// <summary>
        /// Presses the button widget at the given path on the remote instance.
        /// </summary>
        /// <param name="widgetPath">
        /// The widget path to the RAG button specified as the group names and the widget
        /// name separated with '/'s.
        /// </param>
        public void PressButton(String widgetPath)
        {
            // Any value the button acts on has to be written before this call. WarpService writes
            // its string widget first for this reason.
            this.Channel.PressButton(widgetPath);
        }

        /// <summary>
        /// Presses the button widget with the given id on the remote instance.
        /// </summary>
        /// <param name="widgetId">The id of the widget to press.</param>
        public void PressButton(UInt32 widgetId)
        {
            // Same as the path overload, addressed by id.
            this.Channel.PressButton(widgetId);
        }

        /// <summary>
        /// Checks whether the button widget at the given path is present on the remote
        /// instance. If it is then it is pressed.
        /// </summary>
        /// <param name="widgetPath">The widget path to the RAG button specified as the group names and the widget name separated with '/'s.</param>
        /// <param name="button">The VCR button to push.</param>
        public void PressVCRButton(String widgetPath, VCRButton button)
        {
            // button selects which control of the VCR widget is pushed. The widget itself is
            // chosen by the path.
            this.Channel.PressVCRButton(widgetPath, button);
        }

        /// <summary>
        /// Checks whether the button widget at the given path is present on the remote
        /// instance. If it is then it is pressed.
        /// </summary>
        /// <param name="widgetId">The id of the widget to press.</param>
        /// <param name="button">The VCR button to push.</param>
        public void PressVCRButton(UInt32 widgetId, VCRButton button)
        {
            this.Channel.PressVCRButton(widgetId, button);
        }
        #endregion // WidgetButton Methods

        #region WidgetBool Methods

        /// <summary>
        /// Checks if the bool widget at the given path is present on the remote instance.
        /// If it is the value is returned otherwise false is returned.
        /// </summary>
        /// <param name="widgetPath">
        /// The widget path to the RAG bool specified as the group names and the widget
        /// name separated with '/'s.
        /// </param>
        /// <returns>
        /// The value of the widget at the specified path or false if the widget couldn't
        /// be found on the remote instance.
        /// </returns>
        public bool ReadBoolWidget(String widgetPath)
        {
            // A missing widget reads as false, the same as a real false. Call WidgetExists first
            // when the two must be told apart.
            return (this.Channel.ReadBoolWidget(widgetPath));
        }

        /// <summary>
        /// Checks if the bool widget at the given path is present on the remote instance.
        /// If it is the value is returned otherwise false is returned.
        /// </summary>
        /// <param name="widgetId">The id of the widget that the value should be read from.</param>
        /// <returns>
        /// The value of the widget at the specified path or false if the widget couldn't
        /// be found on the remote instance.
        /// </returns>
        public bool ReadBoolWidget(UInt32 widgetId)
        {
            // The same false fallback applies when reading by id.
            return (this.Channel.ReadBoolWidget(widgetId));
        }
        #endregion // WidgetBool Methods

        #region WidgetColor Methods

        /// <summary>
        /// Reads this colour widget specified from the target we are currently binded to.
        /// </summary>
        /// <param name="widgetPath">The widget path to the RAG colour specified as the group names and the widget name separated with '/'s.</param>
        /// <returns>The value of the widget at the specified path or grey if the widget couldn't be found on the remote instance.</returns>
        public Colour ReadColourWidget(String widgetPath)
        {
            // A missing widget reads as grey, so grey alone does not prove the widget exists.
            return (this.Channel.ReadColourWidget(widgetPath));
        }

        /// <summary>
        /// Reads this colour widget specified from the target we are currently binded to.
        /// </summary>
        /// <param name="widgetId">The id of the widget that the value should be read from.</param>
        /// <returns>
        /// The value of the widget at the specified path or grey if the widget couldn't
        /// be found on the remote instance.
        /// </returns>
        public Colour ReadColourWidget(UInt32 widgetId)
        {
            // The same grey fallback applies when reading by id.
            return (this.Channel.ReadColourWidget(widgetId));
        }
        #endregion // WidgetColour Methods

        #region WidgetFloat Methods

        /// <summary>
        /// Checks if the float widget at the given path is present on the remote instance. If it
        /// is the value is returned otherwise zero is returned.
        /// </summary>
        /// <param name="widgetPath">The widget path to the rag float widget specified as the group names and the widget name separated with '/'s.</param>
        /// <returns>The value of the widget at the specified path or zero if the widget couldn't be found on the remote instance.</returns>
        public float ReadFloatWidget(String widgetPath)
        {
            // Zero also stands for a missing widget. Check WidgetExists whenever zero is a legal
            // value for the widget.
            return (this.Channel.ReadFloatWidget(widgetPath));
        }

        /// <summary>
        /// Checks if the float widget at the given path is present on the remote instance. If it
        /// is the value is returned otherwise zero is returned.
        /// </summary>
        /// <param name="widgetId">The id of the widget that the value should be read from.</param>
        /// <returns>The value of the widget at the specified path or zero if the widget couldn't be found on the remote instance.</returns>
        public float ReadFloatWidget(UInt32 widgetId)
        {
            // The same zero fallback applies when reading by id.
            return (this.Channel.ReadFloatWidget(widgetId));
        }

        /// <summary>
        /// Checks if the given float widget is present. If it is the low and high limits are returned.
        /// </summary>
        /// <param name="widgetPath">The widget path to the RAG float widget specified as the group names and the widget name separated with '/'s.</param>
        /// <returns>A range containing the low and high limits.</returns>
        public Range<float> ReadFloatWidgetLimits(String widgetPath)
        {
            // The returned Range<float> holds the widget's low and high limits. Read it before
            // writing when the accepted span matters.
            return (this.Channel.ReadFloatWidgetLimits(widgetPath));
        }

        /// <summary>
        /// Checks if the given float widget is present. If it is the low and high limits are returned.
        /// </summary>
        /// <param name="widgetId">The id of the widget that the limits should be read from.</param>
        /// <returns>A range containing the low and high limits.</returns>
        public Range<float> ReadFloatWidgetLimits(UInt32 widgetId)
        {
            // Same limits as the path overload, addressed by id.
            return (this.Channel.ReadFloatWidgetLimits(widgetId));
        }
        #endregion // WidgetFloat Methods

        #region WidgetInteger Methods

        /// <summary>
        /// Checks if the integer widget at the given path is present on the remote instance.
        /// If it is the value is returned otherwise zero is returned.
        /// </summary>
        /// <param name="widgetPath">
        /// The widget path to the RAG int specified as the group names and the widget name
        /// separated with '/'s.
        /// </param>
        /// <returns>
        /// The value of the widget at the specified path or zero if the widget couldn't
        /// be found on the remote instance.
        /// </returns>
        public int ReadIntWidget(String widgetPath)
        {
            // Zero doubles as the missing-widget value, as it does for floats.
            return (this.Channel.ReadIntWidget(widgetPath));
        }

        /// <summary>
        /// Checks if the integer widget at the given path is present on the remote instance.
        /// If it is the value is returned otherwise zero is returned.
        /// </summary>
        /// <param name="widgetId">The id of the widget that the value should be read from.</param>
        /// <returns>
        /// The value of the widget at the specified path or zero if the widget couldn't
        /// be found on the remote instance.
        /// </returns>
        public int ReadIntWidget(UInt32 widgetId)
        {
            // The same zero fallback applies when reading by id.
            return (this.Channel.ReadIntWidget(widgetId));
        }
        #endregion // WidgetInteger Methods

        #region WidgetString Methods

        /// <summary>
        /// Checks if the string widget at the given path is present on the remote instance.
        /// If it is the value is returned otherwise null is returned.
        /// </summary>
        /// <param name="widgetPath">
        /// The widget path to the RAG string specified as the group names and the widget name
        /// separated with '/'s.
        /// </param>
        /// <returns>
        /// The value of the widget at the specified path or null if the widget couldn't be
        /// found on the remote instance.
        /// </returns>
        public String ReadStringWidget(String widgetPath)
        {
            // A null result marks a missing widget, so check for null before using the result.
            return (this.Channel.ReadStringWidget(widgetPath));
        }

        /// <summary>
        /// Checks if the string widget with the given id is present on the remote instance.
        /// If it is the value is returned otherwise null is returned.
        /// </summary>
        /// <param name="widgetId">The id of the widget that the value should be read from.</param>
        /// <returns>
        /// The value of the widget with the specified id or null if the widget couldn't be
        /// found on the remote instance.
        /// </returns>
        public String ReadStringWidget(UInt32 widgetId)
        {
            // The same null fallback applies when reading by id.
            return (this.Channel.ReadStringWidget(widgetId));
        }
        #endregion // WidgetString Methods

        #region WidgetVector Methods

        /// <summary>
        /// Reads the 2D vector value of the specified widget from the remote target.
        /// </summary>
        /// <param name="widgetPath">The widget path to the rag vector specified as the group names and the widget name separated with '/'s.</param>
        /// <returns>The 2D vector that was successfully read or zero if not.</returns>
        public Vector2f ReadVector2Widget(String widgetPath)
        {
            // A missing widget reads as the zero vector, so absence cannot be told from a real
            // zero without WidgetExists.
            return (this.Channel.ReadVector2Widget(widgetPath));
        }

        /// <summary>
        /// Reads the 2D vector value of the specified widget from the remote target.
        /// </summary>
        /// <param name="widgetId">The id of the widget that the value should be read from.</param>
        /// <returns>The 2D vector that was successfully read or zero if not.</returns>
        public Vector2f ReadVector2Widget(UInt32 widgetId)
        {
            // The same zero-vector fallback applies when reading by id.
            return (this.Channel.ReadVector2Widget(widgetId));
        }

        /// <summary>
        /// Reads the 3D vector value of the specified widget from the remote target.
        /// </summary>
        /// <param name="widgetPath">The widget path to the rag vector specified as the group names and the widget name separated with '/'s.</param>
        /// <returns>The 3D vector that was successfully read or zero if not.</returns>
        public Vector3f ReadVector3Widget(String widgetPath)
        {
            // A missing widget reads as the zero vector, just as for 2D.
            return (this.Channel.ReadVector3Widget(widgetPath));
        }

        /// <summary>
        /// Reads the 3D vector value of the specified widget from the remote target.
        /// </summary>
        /// <param name="widgetId">The id of the widget that the value should be read from.</param>
        /// <returns>The 3D vector that was successfully read or zero if not.</returns>
        public Vector3f ReadVector3Widget(UInt32 widgetId)
        {
            // The same zero-vector fallback applies when reading by id.
            return (this.Channel.ReadVector3Widget(widgetId));
        }

        /// <summary>
        /// Reads the 4D vector value of the specified widget from the remote target.
        /// </summary>
        /// <param name="widgetPath">The widget path to the rag vector specified as the group names and the widget name separated with '/'s.</param>
        /// <returns>The 4D vector that was successfully read or zero if not.</returns>
        public Vector4f ReadVector4Widget(String widgetPath)
        {
            // A missing widget reads as the zero vector, just as for 2D and 3D.
            return (this.Channel.ReadVector4Widget(widgetPath));
        }

        /// <summary>
        /// Reads the 4D vector value of the specified widget from the remote target.
        /// </summary>
        /// <param name="widgetId">The id of the widget that the value should be read from.</param>
        /// <returns>The 4D vector that was successfully read or zero if not.</returns>
        public Vector4f ReadVector4Widget(UInt32 widgetId)
        {
            // The same zero-vector fallback applies when reading by id.
            return (this.Channel.ReadVector4Widget(widgetId));
        }
        
        /// <summary>
        /// Reads the matrix value of the specified widget from the remote target.
        /// </summary>
        /// <param name="widgetPath">The widget path to the rag vector specified as the group names and the widget name separated with '/'s.</param>
        /// <returns>The 3x3 matrix that was successfully read or the identity if not.</returns>
        public Matrix33f ReadMatrix33Widget(String widgetPath)
        {
            // Missing matrix widgets read as identity, not zero, which differs from the vector
            // reads above.
            return (this.Channel.ReadMatrix33Widget(widgetPath));
        }
        
        /// <summary>
        /// Reads the matrix value of the specified widget from the remote target.
        /// </summary>
        /// <param name="widgetId">The id of the widget that the value should be read from.</param>
        /// <returns>The 3x3 matrix that was successfully read or the identity if not.</returns>
        public Matrix33f ReadMatrix33Widget(UInt32 widgetId)
        {
            // The same identity fallback applies when reading by id.
            return (this.Channel.ReadMatrix33Widget(widgetId));
        }

        /// <summary>
        /// Reads the matrix value of the specified widget from the remote target.
        /// </summary>
        /// <param name="widgetPath">The widget path to the rag vector specified as the group names and the widget name separated with '/'s.</param>
        /// <returns>The 3x4 matrix that was successfully read or the identity if not.</returns>
        public Matrix34f ReadMatrix34Widget(String widgetPath)
        {
            // The same identity fallback applies to 3x4 matrices.
            return (this.Channel.ReadMatrix34Widget(widgetPath));
        }

        /// <summary>
        /// Reads the matrix value of the specified widget from the remote target.
        /// </summary>
        /// <param name="widgetId">The id of the widget that the value should be read from.</param>
        /// <returns>The 3x4 matrix that was successfully read or the identity if not.</returns>
        public Matrix34f ReadMatrix34Widget(UInt32 widgetId)
        {
            // The same identity fallback applies when reading by id.
            return (this.Channel.ReadMatrix34Widget(widgetId));
        }

        /// <summary>
        /// Reads the matrix value of the specified widget from the remote target.
        /// </summary>
        /// <param name="widgetPath">The widget path to the rag vector specified as the group names and the widget name separated with '/'s.</param>
        /// <returns>The 4x4 matrix that was successfully read or the identity if not.</returns>
        public Matrix44f ReadMatrix44Widget(String widgetPath)
        {
            // The same identity fallback applies to 4x4 matrices.
            return (this.Channel.ReadMatrix44Widget(widgetPath));
        }

        /// <summary>
        /// Reads the matrix value of the specified widget from the remote target.
        /// </summary>
        /// <param name="widgetId">The id of the widget that the value should be read from.</param>
        /// <returns>The 4x4 matrix that was successfully read or the identity if not.</returns>
        public Matrix44f ReadMatrix44Widget(UInt32 widgetId)
        {
            // The same identity fallback applies when reading by id.
            return (this.Channel.ReadMatrix44Widget(widgetId));
        }
        #endregion // Vector Methods
        
        #region WidgetData Methods

        public Byte[] ReadDataWidget(String widgetPath)
        {
            // The raw bytes come back as the service sends them, with no decoding done here.
            return (this.Channel.ReadDataWidget(widgetPath));
        }

        public Byte[] ReadDataWidget(UInt32 widgetId)
        {
            // Same as the path overload, addressed by id.
            return (this.Channel.ReadDataWidget(widgetId));
        }
        #endregion // WidgetData Methods

        #region WidgetCombo Methods

        /// <summary>
        /// Checks if the given combo box widget is present. If it is, the string values stored in it are returned.
        /// </summary>
        /// <param name="widgetPath">
        /// The widget path to the RAG combo box specified as the group names and the widget name separated
        /// with '/'s.
        /// </param>
        /// <returns>
        /// The values stored in the specified combo box widget or null if the widget couldn't be found on the remote
        /// instance.
        /// </returns>
        public String[] GetComboBoxItems(String widgetPath)
        {
            // Null means the combo box was not found, so test for it before indexing into the
            // result.
            return (this.Channel.GetComboBoxItems(widgetPath));
        }

        /// <summary>
        /// Checks if the given combo box widget is present. If it is, the string values stored in it are returned.
        /// </summary>
        /// <param name="widgetId">The id of the combo box widget.</param>
        /// <returns>
        /// The values stored in the specified combo box widget or null if the widget couldn't be found on the remote
        /// instance.
        /// </returns>
        public String[] GetComboBoxItems(UInt32 widgetId)
        {
            // The same null fallback applies when reading by id.
            return (this.Channel.GetComboBoxItems(widgetId));
        }
        #endregion // WidgetCombo Methods

        #region WidgetGroup Methods

        /// <summary>
        /// Checks if the given group is present. If it is, the name of all the child widgets are returned.
        /// </summary>
        /// <param name="widgetPath">
        /// The widget path to the RAG group specified as the group names and the widget name separated with '/'s.
        /// To get the child widgets of the root group just use an empty string.
        /// </param>
        /// <returns>
        /// The name of the child widgets of the specified group or null if the widget couldn't be found on the
        /// remote instance.
        /// </returns>
        public String[] GetGroupChildNames(String widgetPath)
        {
            // The result lists the group's child names. To go deeper, append '/' and a child name
            // to the path.
            return (this.Channel.GetGroupChildNames(widgetPath));
        }

        /// <summary>
        /// Checks if the given group is present. If it is, the name of all the child widgets are returned.
        /// </summary>
        /// <param name="widgetId">The id of the group widget.</param>
        /// <returns>
        /// The name of the child widgets of the specified group or null if the widget couldn't be found on the
        /// remote instance.
        /// </returns>
        public String[] GetGroupChildNames(UInt32 widgetId)
        {
            // The same null fallback applies when reading by id.
            return (this.Channel.GetGroupChildNames(widgetId));
        }
        #endregion // WidgetGroup Methods

        #region WidgetBool Methods

        /// <summary>
        /// Writes the value of the bool widget at the given path on the remote instance.
        /// </summary>
        /// <param name="widgetPath">
        /// The widget path to the RAG bool specified as the group names and the widget
        /// name separated with '/'s.
        /// </param>
        /// <param name="value">
        /// The value to write to the specified widget.
        /// </param>
        public void WriteBoolWidget(String widgetPath, bool value)
        {
            // Writes return nothing, so a write to a missing widget is not reported here. Read the
            // value back if confirmation is needed.
            this.Channel.WriteBoolWidget(widgetPath, value);
        }

        /// <summary>
        /// Writes the value of the bool widget with the given id on the remote instance.
        /// </summary>
        /// <param name="widgetId">The id of the widget that the value should be written to.</param>
        /// <param name="value">
        /// The value to write to the specified widget.
        /// </param>
        public void WriteBoolWidget(UInt32 widgetId, bool value)
        {
            // Same as the path overload, addressed by id.
            this.Channel.WriteBoolWidget(widgetId, value);
        }
        #endregion // WidgetBool Methods

        #region WidgetColour Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetPath">The widget path to the RAG colour specified as the group names and the widget name separated with '/'s.</param>
        /// <param name="value"></param>
        public void WriteColourWidget(String widgetPath, Colour value)
        {
            // This takes the same Colour type that ReadColourWidget returns, so a value that was
            // read can be written back as is.
            this.Channel.WriteColourWidget(widgetPath, value);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetId">The id of the widget that the value should be written to.</param>
        /// <param name="value"></param>
        public void WriteColourWidget(UInt32 widgetId, Colour value)
        {
            // Same as the path overload, addressed by id.
            this.Channel.WriteColourWidget(widgetId, value);
        }
        #endregion // WidgetColour Methods

        #region WidgetFloat Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetPath">The widget path to the rag float widget specified as the group names and the widget name separated with '/'s.</param>
        /// <param name="value"></param>
        public void WriteFloatWidget(String widgetPath, float value)
        {
            // The accepted span for this widget can be read first from ReadFloatWidgetLimits.
            this.Channel.WriteFloatWidget(widgetPath, value);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetId">The id of the widget that the value should be written to.</param>
        /// <param name="value"></param>
        public void WriteFloatWidget(UInt32 widgetId, float value)
        {
            // Same as the path overload, addressed by id.
            this.Channel.WriteFloatWidget(widgetId, value);
        }
        #endregion // WidgetFloat Methods

        #region WidgetInteger Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetPath">
        /// The widget path to the RAG int specified as the group names and the widget name
        /// separated with '/'s.
        /// </param>
        /// <param name="value">
        /// The value to write to the specified widget.
        /// </param>
        public void WriteIntWidget(String widgetPath, int value)
        {
            // Nothing is returned, so an unsuccessful write is not visible to the caller.
            this.Channel.WriteIntWidget(widgetPath, value);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetId">The id of the widget that the value should be written to.</param>
        /// <param name="value">
        /// The value to write to the specified widget.
        /// </param>
        public void WriteIntWidget(UInt32 widgetId, int value)
        {
            // Same as the path overload, addressed by id.
            this.Channel.WriteIntWidget(widgetId, value);
        }
        #endregion // WidgetInteger Methods

        #region WidgetString Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetPath">
        /// The widget path to the RAG string specified as the group names and the widget name
        /// separated with '/'s.
        /// </param>
        /// <param name="value">
        /// The value to write to the specified widget.
        /// </param>
        public void WriteStringWidget(String widgetPath, String value)
        {
            // WarpService relies on this call to set its warp string before pressing the warp
            // button.
            this.Channel.WriteStringWidget(widgetPath, value);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetId">The id of the widget that the value should be written to.</param>
        /// <param name="value">
        /// The value to write to the specified widget.
        /// </param>
        public void WriteStringWidget(UInt32 widgetId, String value)
        {
            // Same as the path overload, addressed by id.
            this.Channel.WriteStringWidget(widgetId, value);
        }
        #endregion // WidgetString Methods

        #region WidgetVector Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetPath"></param>
        /// <param name="value">
        /// The value to write to the specified widget.
        /// </param>
        public void WriteVector2Widget(String widgetPath, Vector2f value)
        {
            // Vector and matrix writes always send the whole value, because there is no
            // per-component write.
            this.Channel.WriteVector2Widget(widgetPath, value);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetId"></param>
        /// <param name="value">
        /// The value to write to the specified widget.
        /// </param>
        public void WriteVector2Widget(UInt32 widgetId, Vector2f value)
        {
            // Same as the path overload, addressed by id.
            this.Channel.WriteVector2Widget(widgetId, value);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetPath"></param>
        /// <param name="value">
        /// The value to write to the specified widget.
        /// </param>
        public void WriteVector3Widget(String widgetPath, Vector3f value)
        {
            // All three components are sent together.
            this.Channel.WriteVector3Widget(widgetPath, value);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetId"></param>
        /// <param name="value">
        /// The value to write to the specified widget.
        /// </param>
        public void WriteVector3Widget(UInt32 widgetId, Vector3f value)
        {
            // Same as the path overload, addressed by id.
            this.Channel.WriteVector3Widget(widgetId, value);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetPath"></param>
        /// <param name="value">
        /// The value to write to the specified widget.
        /// </param>
        public void WriteVector4Widget(String widgetPath, Vector4f value)
        {
            // All four components are sent together.
            this.Channel.WriteVector4Widget(widgetPath, value);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetId"></param>
        /// <param name="value">
        /// The value to write to the specified widget.
        /// </param>
        public void WriteVector4Widget(UInt32 widgetId, Vector4f value)
        {
            // Same as the path overload, addressed by id.
            this.Channel.WriteVector4Widget(widgetId, value);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetPath"></param>
        /// <param name="value">
        /// The value to write to the specified widget.
        /// </param>
        public void WriteMatrix33Widget(String widgetPath, Matrix33f value)
        {
            // The whole 3x3 matrix is sent in one call.
            this.Channel.WriteMatrix33Widget(widgetPath, value);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetId"></param>
        /// <param name="value">
        /// The value to write to the specified widget.
        /// </param>
        public void WriteMatrix33Widget(UInt32 widgetId, Matrix33f value)
        {
            // Same as the path overload, addressed by id.
            this.Channel.WriteMatrix33Widget(widgetId, value);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetPath"></param>
        /// <param name="value">
        /// The value to write to the specified widget.
        /// </param>
        public void WriteMatrix34Widget(String widgetPath, Matrix34f value)
        {
            // The whole 3x4 matrix is sent in one call.
            this.Channel.WriteMatrix34Widget(widgetPath, value);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetId"></param>
        /// <param name="value">
        /// The value to write to the specified widget.
        /// </param>
        public void WriteMatrix34Widget(UInt32 widgetId, Matrix34f value)
        {
            // Same as the path overload, addressed by id.
            this.Channel.WriteMatrix34Widget(widgetId, value);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetPath"></param>
        /// <param name="value">
        /// The value to write to the specified widget.
        /// </param>
        public void WriteMatrix44Widget(String widgetPath, Matrix44f value)
        {
            // The whole 4x4 matrix is sent in one call.
            this.Channel.WriteMatrix44Widget(widgetPath, value);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetId"></param>
        /// <param name="value">
        /// The value to write to the specified widget.
        /// </param>
        public void WriteMatrix44Widget(UInt32 widgetId, Matrix44f value)
        {
            // Same as the path overload, addressed by id.
            this.Channel.WriteMatrix44Widget(widgetId, value);
        }
        #endregion // WidgetVector Methods
        
        #region WidgetData Methods

        public void WriteDataWidget(String widgetPath, Byte[] value)
        {
            // The bytes are sent as given, with no encoding or length check done here.
            this.Channel.WriteDataWidget(widgetPath, value);
        }

        public void WriteDataWidget(UInt32 widgetId, Byte[] value)
        {
            // Same as the path overload, addressed by id.
            this.Channel.WriteDataWidget(widgetId, value);
        }
        #endregion // WidgetData Methods
        #endregion // IWidgetService Interface Methods
    } // WidgetClient

} // LORVIVIO.Rag.Clients namespace
