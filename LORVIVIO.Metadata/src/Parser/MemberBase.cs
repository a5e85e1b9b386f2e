using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using System.Xml.XPath;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Editor.Command;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Resources;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Parser member base-class.
    /// </summary>
    public class MemberBase : ModelBase, IMember, IXmlLineInfo
    {
        #region Constants
        private static readonly String ATTR_NAME = "name";
        private static readonly String ATTR_UI_NAME = "ui_name";
        private static readonly String ATTR_UI_LIVEEDIT = "ui_liveedit";
        private static readonly String ATTR_DESCRIPTION = "description";
        private static readonly String ATTR_NOINIT = "noInit";
        private static readonly String ATTR_HIDEWIDGETS = "hideWidgets";
        private static readonly String ATTR_HIDEFROM = "hideFrom";
        private static readonly String ATTR_ONWIDGETCHANGED = "onWidgetChanged";
        private static readonly String ATTR_MINIMUM = "min";
        private static readonly String ATTR_MAXIMUM = "max";
        private static readonly String ATTR_STEP = "step";
        protected static readonly String ATTR_INIT = "init";
        private static readonly String ATTR_DECIMALPLACE = "ui_decimalplaces";

        protected static readonly XPathExpression XPATH_ATTR = XPathExpression.Compile("@*");
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Earliest line in the metadata file with member information.
        /// This will get combined with the parent structures line number.
        /// </summary>
        private int m_lineNumber;

        /// <summary>
        /// Line position in the metadata file for error handling etc.
        /// </summary>
        private int m_linePosition;

        /// <summary>
        /// Parent structure that this member belongs to.
        /// </summary>
        private Structure m_parentStructure;

        /// <summary>
        /// Name of this member.
        /// </summary>
        protected String m_name;

        /// <summary>
        /// User-specified description of this member.
        /// </summary>
        protected String m_description;

        /// <summary>
        /// Flag indicating whether PARSER.InitObject() should leave this member untouched.
        /// </summary>
        protected bool m_noInit;

        /// <summary>
        /// Flag indicating whether widgets need to be created for this member.
        /// </summary>
        protected bool m_hideWidgets;

        /// <summary>
        /// Which runtime-visitors should not be able to see this member.
        /// </summary>
        protected String[] m_hideFrom;

        /// <summary>
        /// Widget changed callback.
        /// </summary>
        protected String m_widgetChangedCallback;

        /// <summary>
        /// Member post-processed to link to other structure definitions?
        /// </summary>
        private bool postProcessed;
        
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Constructor; a member without a parent structure.
        /// </summary>
        public MemberBase()
            : this((Structure)null)
        {
        }

        public MemberBase(Structure parentStructure)
        {
            // Members start live-editable; the XmlTextReader parse may later take the parent
            // structure's setting instead.
            CanLiveEdit = true;
            m_parentStructure = parentStructure;
        }

        public MemberBase(Structure parentStructure, XmlTextReader reader)
        {
            CanLiveEdit = true;
            m_parentStructure = parentStructure;
            // The reader's line is one-based; storing it one lower makes it an offset that
            // LineNumber adds to the parent structure's line.
            m_lineNumber = (reader.LineNumber - 1);
            m_linePosition = reader.LinePosition;
        }

        /// <summary>
        /// StructureDictionary that this member belongs to.
        /// </summary>
        public StructureDictionary Dictionary
        {
            get
            {
                // Null when the member has no parent structure; callers that add errors through
                // this will fail in that case.
                return (null == m_parentStructure ? null : m_parentStructure.Dictionary);
            }
        }
        #endregion // Properties

        #region Properties
        /// <summary>
        /// Denotes a member that is part of another member, rather than part of an actual structure
        /// </summary>
        public bool IsSubMember { get; set; }

        /// <summary>
        /// Value indicating whether the member can be edited live.
        /// </summary>
        [Category("Common")]
        [Description("Value indicating whether the member can be edited live.")]
        public bool CanLiveEdit { get; protected set; }

        /// <summary>
        /// Source filename for this structure definition.
        /// </summary>
        [Category("Common")]
        [Description("Source filename for this structure definition.")]
        public String Filename
        {
            get
            {
                // Members without a parent report a placeholder name so error messages still
                // format.
                return (null == m_parentStructure ? "{Unknown File}" : m_parentStructure.Filename);
            }
        }

        /// <summary>
        /// Line number in source filename for this structure definition.
        /// </summary>
        [Category("Common")]
        [Description("Line number in source filename for this structure definition.")]
        public int LineNumber
        {
            get
            {
                // A member with a parent reports the parent's line plus its own stored offset, so
                // a member read at reader line 4 inside a structure at line 10 reports line 13.
                return (null == m_parentStructure ? m_lineNumber : (m_lineNumber + m_parentStructure.LineNumber));
            }
        }

        /// <summary>
        /// Line position in source filename for this structure definition.
        /// </summary>
        [Category("Common")]
        [Description("Line position in source filename for this structure definition.")]
        public int LinePosition
        {
            get { return m_linePosition; }
        }

        /// <summary>
        /// Member definition field.
        /// </summary>
        [Category("Common")]
        [Description("Member definition field.")]
        [Browsable(false)]
        public Structure ParentStructure
        {
            get { return m_parentStructure; }
            private set
            {
                SetPropertyValue(value, () => this.ParentStructure,
                    new PropertySetDelegate(newValue => { m_parentStructure = (Structure)newValue; }));
            }
        }

        /// <summary>
        /// Member name field.
        /// </summary>
        [Category("Common")]
        [Description("Member name field.")]
        public String Name
        {
            get { return m_name; }
            set
            {
                SetPropertyValue(value, () => this.Name,
                    new PropertySetDelegate(newValue => { m_name = (String)newValue; }));
            }
        }

        /// <summary>
        /// Member description field.
        /// </summary>
        [Category("Common")]
        [Description("Member description field.")]
        public String Description
        {
            get { return m_description; }
            set
            {
                SetPropertyValue(value, () => this.Description,
                    new PropertySetDelegate(newValue => { m_description = (String)newValue; }));
            }
        }

        /// <summary>
        /// If true PARSER.InitObject() will not modify the member.
        /// </summary>
        [Category("Common")]
        [Description("If true PARSER.InitObject() will not modify the member.")]
        public bool NoInit
        {
            get { return m_noInit; }
            set
            {
                SetPropertyValue(value, () => this.NoInit,
                    new PropertySetDelegate(newValue => { m_noInit = (bool)newValue; }));
            }
        }

        /// <summary>
        /// If true does not create widgets for this member.
        /// </summary>
        [Category("Common")]
        [Description("If true does not create widgets for this member.")]
        public bool HideWidgets
        {
            get { return m_hideWidgets; }
            set
            {
                SetPropertyValue(value, () => this.HideWidgets,
                    new PropertySetDelegate(newValue => { m_hideWidgets = (bool)newValue; }));
            }
        }

        /// <summary>
        /// Which runtime-visitors will not be able to see this member.
        /// </summary>
        [Category("Common")]
        [Description("Which runtime-visitors will not be able to see this member.")]
        public String[] HideFrom
        {
            get { return m_hideFrom; }
            set
            {
                SetPropertyValue(value, () => this.HideFrom,
                    new PropertySetDelegate(newValue => { m_hideFrom = (String[])newValue; }));
            }
        }

        /// <summary>
        /// Callback function when widget is modified.
        /// </summary>
        [Category("Events")]
        [Description("Callback function when widget is modified.")]
        public String WidgetChangedCallback
        {
            get { return m_widgetChangedCallback; }
            set
            {
                SetPropertyValue(value, () => this.WidgetChangedCallback,
                    new PropertySetDelegate(newValue => { m_widgetChangedCallback = (String)newValue; }));
            }
        }
        #endregion // Properties

        #region IMember Interface
        [Browsable(false)]
        public virtual String FriendlyTypeName
        {
            get
            {
                return ("BaseDataType");
            }

        }

        /// <summary>
        /// Name shown for this member in the user interface.
        /// </summary>
        public String FriendlyUIName { get; set; }
        #endregion // IMember Interface

        #region IXmlLineInfo Interface
        /// <summary>
        /// Members always carry line information.
        /// </summary>
        public bool HasLineInfo()
        {
            return (true);
        }
        #endregion // IXmlLineInfo Interface

        #region Public member methods.

        /// <summary>
        /// Reset this member to its default values.
        /// </summary>
        public virtual void Reset()
        {
            m_name = String.Empty;
            m_description = null;
            m_widgetChangedCallback = String.Empty;
            m_hideWidgets = false;
            m_noInit = false;
            m_hideFrom = new String[0];
        }

        /// <summary>
        /// Post-process this member.
        /// </summary>
        public void Postprocess(StructureDictionary defDict, ref Dictionary<int, Object> lookup)
        {
            // Guards against running the type-specific post-processing twice when several paths
            // reach the same member.
            if (!postProcessed)
            {
                PostprocessInternal(defDict, ref lookup);
                // The flag is set only after PostprocessInternal returns, so an exception there
                // leaves the member to be processed again.
                postProcessed = true;
            }
        }
        
        protected virtual void PostprocessInternal(StructureDictionary defDict, ref Dictionary<int, Object> lookup)
        {
        }

        /// <summary>
        /// Return status of whether this member can be instanced.  Members without a name
        /// can only be instanced when they have no parent structure or are sub-members.
        /// </summary>
        /// <returns>True if this member can be instanced, false otherwise.</returns>
        public virtual bool CanBeInstanced()
        {
            // A named member, or one without a parent structure, can always be instanced; the name
            // check treats whitespace-only as missing.
            if (!String.IsNullOrWhiteSpace(Name) || null == m_parentStructure)
            {
                return (true);
            }
            else if (IsSubMember)
            {
                return true;
            }
            else
            {
                // Only unnamed members inside a structure that are not sub-members reach this
                // error.
                Metadata.Log.Error("Unable to instance a member that doesn't have a valid name.\nLocation: {0} Line {1} Position {2}", Filename, LineNumber, LinePosition);
                return (false);
            }
        }
        #endregion // Public member methods.

        #region Parsing Helpers
        /// <summary>
        /// Parse the basic member data
        /// </summary>
        /// <param name="nav"></param>
        protected void ParseMemberData(XPathNavigator nav)
        {
            XPathNodeIterator attrIter = nav.Select(XPATH_ATTR);
            while (attrIter.MoveNext())
            {
                // Attributes whose typed value is not a string are skipped, so every branch below
                // can treat the value as text.
                if (typeof(String) != attrIter.Current.ValueType) continue;
                String value = (attrIter.Current.TypedValue as String);

                if (ATTR_NAME.Equals(attrIter.Current.Name))
                {
                    Name = (value.Clone() as String);
                    // Only a leading "m_" triggers the strip, but Replace then removes every "m_"
                    // in the name, so "m_xm_y" becomes "xy".
                    if (Name.StartsWith("m_"))
                        Name = Name.Replace("m_", "");
                }
                else if (ATTR_DESCRIPTION.Equals(attrIter.Current.Name))
                    Description = (value.Clone() as String);
                else if (ATTR_HIDEWIDGETS.Equals(attrIter.Current.Name))
                    HideWidgets = 0 == String.Compare(value, "true", true) ? true : false;
                else if (ATTR_UI_NAME.Equals(attrIter.Current.Name))
                    FriendlyUIName = (value.Clone() as String);
            }
        }

        /// <summary>
        /// Parse the "init" attribute.
        /// </summary>
        /// <param name="nav"></param>
        protected void ParseMemberInitialValueData<T>(XPathNavigator nav)
        {
            // Checked only in debug builds; in release a wrong type makes the cast below null and
            // the Parse call throws.
            Debug.Assert(this is IMemberInitialValue<T>, "Invalid type." + GetType().ToString());

            XPathNodeIterator attrIter = nav.Select(XPATH_ATTR);
            while (attrIter.MoveNext())
            {
                if (typeof(String) != attrIter.Current.ValueType) continue;
                String value = (attrIter.Current.TypedValue as String);

                if (ATTR_INIT.Equals(attrIter.Current.Name))
                {
                    IMemberInitialValue<T> member = (this as IMemberInitialValue<T>);
                    T enumValue = default(T);
                    // The initial value is assigned only when parsing succeeds, so a malformed
                    // init attribute leaves the previous value.
                    if (member.Parse(value, ref enumValue))
                    {
                        member.Init = enumValue;
                    }
                    // Stops at the first init attribute; later attributes are not examined.
                    break;
                }
            }
        }


        /// <summary>
        /// Parse the min/max range for a member's value.
        /// </summary>
        /// <param name="nav"></param>
        protected void ParseMemberRangeData<T>(XPathNavigator nav)
        {
            Debug.Assert(this is IMemberRange<T>, "Invalid type.");

            XPathNodeIterator attrIter = nav.Select(XPATH_ATTR);
            while (attrIter.MoveNext())
            {
                if (typeof(String) != attrIter.Current.ValueType) continue;
                String value = (attrIter.Current.TypedValue as String);

                // Unlike init and step, the loop does not stop here, so both min and max on one
                // element are read.
                if (ATTR_MINIMUM.Equals(attrIter.Current.Name))
                {
                    IMemberRange<T> member = (this as IMemberRange<T>);
                    T minValue = default(T);
                    if (member.ParseMin(value, ref minValue))
                    {
                        member.Minimum = minValue;
                    }
                }
                else if (ATTR_MAXIMUM.Equals(attrIter.Current.Name))
                {
                    IMemberRange<T> member = (this as IMemberRange<T>);
                    T maxValue = default(T);
                    if (member.ParseMax(value, ref maxValue))
                    {
                        member.Maximum = maxValue;
                    }
                }
            }
        }

        /// <summary>
        /// Parse the step for a member's value.
        /// </summary>
        /// <param name="nav"></param>
        protected void ParseMemberStepData<T>(XPathNavigator nav)
        {
            Debug.Assert(this is IMemberStep<T>, "Invalid type.");

            XPathNodeIterator attrIter = nav.Select(XPATH_ATTR);
            while (attrIter.MoveNext())
            {
                if (typeof(String) != attrIter.Current.ValueType) continue;
                String value = (attrIter.Current.TypedValue as String);

                if (ATTR_STEP.Equals(attrIter.Current.Name))
                {
                    IMemberStep<T> member = (this as IMemberStep<T>);
                    T stepValue = default(T);
                    if (member.Parse(value, ref stepValue))
                    {
                        member.Step = stepValue;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Parse the number of decimal places to use for the widget.
        /// </summary>
        /// <param name="nav"></param>
        protected void ParseMemberDecimalPlaceData(XPathNavigator nav)
        {
            Debug.Assert(this is IMemberDecimalPlace, "Invalid type.");

            XPathNodeIterator attrIter = nav.Select(XPATH_ATTR);
            while (attrIter.MoveNext())
            {
                if (typeof(String) != attrIter.Current.ValueType) continue;
                String value = (attrIter.Current.TypedValue as String);

                if (ATTR_DECIMALPLACE.Equals(attrIter.Current.Name))
                {
                    IMemberDecimalPlace member = (this as IMemberDecimalPlace);
                    // Starts at -1 so a failed parse never reaches the member; the value is set
                    // only on success.
                    int stepValue = -1;
                    if (member.Parse(value, ref stepValue))
                    {
                        member.DecimalPlaces = stepValue;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Parse the basic member data
        /// </summary>
        /// <param name="reader"></param>
        protected void ParseMemberData(XmlTextReader reader)
        {
            m_name = reader.GetAttribute(ATTR_NAME);

            // Unlike the navigator path, this removes every "m_" anywhere in the name, not only a
            // leading one; a missing name becomes empty.
            m_name = (null == Name ? String.Empty : Name.Replace("m_", ""));
            String uiName = reader.GetAttribute(ATTR_UI_NAME);
            FriendlyUIName = uiName;

            String uiLiveEdit = reader.GetAttribute(ATTR_UI_LIVEEDIT);
            bool isLiveEditAble = true;
            // Without a ui_liveedit attribute the member inherits the parent structure's setting,
            // or stays editable with no parent.
            if (null == uiLiveEdit)
            {
                if (ParentStructure != null)
                {
                    isLiveEditAble = ParentStructure.CanLiveEdit;
                }
            }
            else
            {
                // An unparseable ui_liveedit value falls back to editable rather than to the
                // parent's setting.
                if (!Boolean.TryParse(uiLiveEdit, out isLiveEditAble))
                    isLiveEditAble = true;
            }

            CanLiveEdit = isLiveEditAble;

            m_description = reader.GetAttribute(ATTR_DESCRIPTION);
            m_description = (null == Description ? String.Empty : Description);

            bool noInit = false;

            String atts = reader.GetAttribute(ATTR_NOINIT);

            // The whitespace test already covers null and empty; blank or invalid text leaves
            // noInit false.
            if (!String.IsNullOrEmpty(atts) && !String.IsNullOrWhiteSpace(atts))
            {
                if (!Boolean.TryParse(atts, out noInit))
                    noInit = false;
            }

            m_noInit = noInit;

            m_widgetChangedCallback = reader.GetAttribute(ATTR_ONWIDGETCHANGED);
            m_widgetChangedCallback = (null == WidgetChangedCallback ? String.Empty : WidgetChangedCallback);
            bool hideWidgets = false;

            atts = reader.GetAttribute(ATTR_HIDEWIDGETS);

            if (!String.IsNullOrEmpty(atts) && !String.IsNullOrWhiteSpace(atts))
            {
                if (!Boolean.TryParse(atts, out hideWidgets))
                    hideWidgets = false;
            }

            m_hideWidgets = hideWidgets;

            atts = reader.GetAttribute(ATTR_HIDEFROM);

            // hideFrom is only assigned when present, so without it the array keeps whatever Reset
            // or earlier parsing left, and "a,,b" yields two entries.
            if (!String.IsNullOrEmpty(atts) && !String.IsNullOrWhiteSpace(atts))
            {
                m_hideFrom = atts.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>
        /// Parse the "init" attribute.
        /// </summary>
        /// <param name="reader"></param>
        protected void ParseMemberInitialValueData<T>(XmlTextReader reader)
        {
            // Unlike the navigator overloads, these reader overloads silently skip members that do
            // not implement the interface.
            if (!(this is IMemberInitialValue<T>))
                return;

            IMemberInitialValue<T> member = (this as IMemberInitialValue<T>);
            String initial = reader.GetAttribute(ATTR_INIT);

            if (null != initial)
            {
                T enumValue = default(T);
                if (member.Parse(initial, ref enumValue))
                {
                    member.Init = enumValue;
                }
            }
        }

        /// <summary>
        /// Parse the min/max range for a member's value.
        /// </summary>
        /// <param name="reader"></param>
        protected void ParseMemberRangeData<T>(XmlTextReader reader)
        {
            if (!(this is IMemberRange<T>))
                return;

            IMemberRange<T> member = (this as IMemberRange<T>);
            // Min and max are parsed independently, so either may be set alone; their order is not
            // checked.
            String value = reader.GetAttribute(ATTR_MINIMUM);
            if (null != value)
            {
                T minValue = default(T);
                if (member.ParseMin(value, ref minValue))
                {
                    member.Minimum = minValue;
                }
            }

            value = reader.GetAttribute(ATTR_MAXIMUM);
            if (null != value)
            {
                T maxValue = default(T);
                if (member.ParseMax(value, ref maxValue))
                {
                    member.Maximum = maxValue;
                }
            }
        }

        /// <summary>
        /// Parse the step for a member's value.
        /// </summary>
        /// <param name="reader"></param>
        protected void ParseMemberStepData<T>(XmlTextReader reader)
        {
            if (!(this is IMemberStep<T>))
                return;

            IMemberStep<T> member = (this as IMemberStep<T>);
            String value = reader.GetAttribute(ATTR_STEP);

            if (null != value)
            {
                T stepValue = default(T);
                if (member.Parse(value, ref stepValue))
                {
                    member.Step = stepValue;
                }
            }
        }

        /// <summary>
        /// Parse the number of decimal places for the widget.
        /// </summary>
        /// <param name="reader"></param>
        protected void ParseMemberDecimalPlaceData(XmlTextReader reader)
        {
            if (!(this is IMemberDecimalPlace))
                return;

            IMemberDecimalPlace member = (this as IMemberDecimalPlace);
            String value = reader.GetAttribute(ATTR_DECIMALPLACE);

            if (null != value)
            {
                // -1 is only a placeholder; DecimalPlaces changes only when Parse succeeds.
                int decimalPlace = -1;
                if (member.Parse(value, ref decimalPlace))
                {
                    member.DecimalPlaces = decimalPlace;
                }
            }
        }
        #endregion // Parsing Helpers
    }

} // LORVIVIO.Metadata.Parser namespace
