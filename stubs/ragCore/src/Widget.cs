// Stand-in for ragCore.Widget of the engine's RAG tool library: the base of every widget of the game's banks,
// with its identity, its place in the bank hierarchy, XML and JSON persistence and remote packet handling.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using LitJson;

namespace ragCore
{
    /// <summary>
    /// A widget of one of the game's banks. Persisted widgets are written as
    /// &lt;Widget Path="\Bank\Group\Title" ...&gt; elements, the path made of the titles above them.
    /// </summary>
    public abstract class Widget
    {
        #region Fields
        protected String m_Title;
        protected String m_Memo;
        #endregion // Fields

        protected Widget(BankPipe pipe, UInt32 id, String title, String memo, Color fillColor, Boolean readOnly)
        {
            Pipe = pipe;
            Id = id;
            m_Title = title;
            m_Memo = memo;
            FillColor = fillColor;
            ReadOnly = readOnly;
        }

        #region Properties
        public BankPipe Pipe { get; private set; }
        public UInt32 Id { get; private set; }
        public String Title { get { return m_Title; } }
        public String Memo { get { return m_Memo; } }
        public Color FillColor { get; private set; }
        public Boolean ReadOnly { get; private set; }

        /// <summary>
        /// The group this widget is in; null for a bank.
        /// </summary>
        public Widget Parent { get; set; }

        public virtual String HelpTitle { get { return Title; } }

        /// <summary>
        /// Whether the widget's value is saved with Serialize.
        /// </summary>
        public virtual Boolean AllowPersist { get { return false; } }
        #endregion // Properties

        /// <summary>
        /// Raised whenever the widget's value changes, from either side.
        /// </summary>
        public event EventHandler ValueChanged;

        #region Abstract Methods
        public abstract Int32 GetWidgetTypeGUID();

        /// <summary>
        /// Sends the widget's value to the game.
        /// </summary>
        public abstract void UpdateRemote();
        #endregion // Abstract Methods

        #region Virtual Methods
        public virtual void AddChild(Widget widget)
        {
        }

        public virtual void RemoveChild(Widget widget)
        {
        }

        /// <summary>
        /// Takes the widget out of its group.
        /// </summary>
        public virtual void Destroy()
        {
            if (Parent != null)
            {
                Parent.RemoveChild(this);
            }
        }

        public virtual void Serialize(XmlTextWriter writer, String path)
        {
        }

        /// <summary>
        /// Reads the widget's value from the element the reader stands on.
        /// </summary>
        public virtual void DeSerialize(XmlTextReader reader)
        {
        }

        /// <summary>
        /// Adds the widget's value to data; false when it has nothing to add.
        /// </summary>
        public virtual Boolean SerializeToJSON(JsonData data)
        {
            return (false);
        }

        public virtual void DeSerializeFromJSON(JsonData data)
        {
        }

        public virtual void FindWidgetWithMatchingString(Boolean includeGroup, Boolean matchCase, Boolean matchWholeWord, Boolean exactMatch, Boolean checkHelpDesc, String text, ref List<Widget> list, Int32 depthToSearch)
        {
            if (MatchStringWithWidgetText(text, Title, matchCase, matchWholeWord, exactMatch) ||
                (checkHelpDesc && MatchStringWithWidgetText(text, Memo, matchCase, matchWholeWord, exactMatch)))
            {
                list.Add(this);
            }
        }

        /// <summary>
        /// This widget when path[index] is its title and the last element of path; then index
        /// moves past it.
        /// </summary>
        public virtual Widget ComparePath(String[] path, ref Int32 index)
        {
            if (index == path.Length - 1 && path[index] == Title)
            {
                index++;
                return (this);
            }
            return (null);
        }

        /// <summary>
        /// The widgets below this one that path (from index) names; null, as a widget that is not a
        /// group has none.
        /// </summary>
        public virtual List<Widget> FindWidgetsFromPath(String[] path, Int32 index)
        {
            return (null);
        }

        public virtual void ResetToDefault()
        {
        }

        public virtual Boolean IsModified()
        {
            return (false);
        }

        /// <summary>
        /// Runs a console command on the widget; the reply, empty when a value was set.
        /// </summary>
        public virtual String ProcessCommand(String[] args)
        {
            return (String.Format("{0} '{1}' takes no commands", GetType(), Title));
        }

        /// <summary>
        /// Sets the widget's value from its binary form.
        /// </summary>
        public virtual void ReceiveData(Byte[] bytes)
        {
        }

        /// <summary>
        /// Writes the widget's value in its binary form.
        /// </summary>
        public virtual void SendData(Stream stream)
        {
        }
        #endregion // Virtual Methods

        #region Protected Methods
        /// <summary>
        /// Starts the widget's element when it persists: path becomes the widget's own path, and
        /// the caller adds its value and ends the element.
        /// </summary>
        protected Boolean SerializeStart(XmlTextWriter writer, ref String path)
        {
            if (!AllowPersist)
            {
                return (false);
            }
            path = path + "\\" + Title;
            writer.WriteStartElement("Widget");
            writer.WriteAttributeString("Path", path);
            return (true);
        }

        /// <summary>
        /// After a value was read: sends it to the game and tells the listeners.
        /// </summary>
        protected void DeSerializeShared()
        {
            UpdateRemote();
            OnValueChanged();
        }

        protected void OnValueChanged()
        {
            EventHandler handler = ValueChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Whether widgetText holds text: all of it (exactMatch), as a whole word (matchWholeWord) or
        /// anywhere.
        /// </summary>
        protected static Boolean MatchStringWithWidgetText(String text, String widgetText, Boolean matchCase, Boolean matchWholeWord, Boolean exactMatch)
        {
            if (String.IsNullOrEmpty(text) || widgetText == null)
            {
                return (false);
            }
            StringComparison comparison = (matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
            if (exactMatch)
            {
                return (String.Equals(text, widgetText, comparison));
            }
            if (matchWholeWord)
            {
                RegexOptions options = (matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
                return (Regex.IsMatch(widgetText, "\\b" + Regex.Escape(text) + "\\b", options));
            }
            return (widgetText.IndexOf(text, comparison) >= 0);
        }
        #endregion // Protected Methods

        #region Static Methods
        /// <summary>
        /// A widget type's GUID from its four-character tag.
        /// </summary>
        public static Int32 ComputeGUID(Char a, Char b, Char c, Char d)
        {
            return ((Byte)a | ((Byte)b << 8) | ((Byte)c << 16) | ((Byte)d << 24));
        }

        /// <summary>
        /// A colour as the game sends it ("#RRGGBB", "#AARRGGBB" or a colour name); empty when none
        /// is given.
        /// </summary>
        public static Color DeserializeColor(String text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return (Color.Empty);
            }
            if (text.StartsWith("#") && text.Length == 9)
            {
                return (Color.FromArgb(Convert.ToInt32(text.Substring(1), 16)));
            }
            return (ColorTranslator.FromHtml(text));
        }

        /// <summary>
        /// The packets every widget type handles alike: DESTROY takes the widget away.
        /// </summary>
        public static Boolean RemoteHandlerBase(BankRemotePacket packet, Int32 guid, out String errorMessage)
        {
            if (packet.BankCommand == BankRemotePacket.EnumPacketType.DESTROY)
            {
                Widget widget;
                if (packet.BankPipe.RemoteToLocal<Widget>(packet.Id, out widget, out errorMessage))
                {
                    widget.Destroy();
                    return (true);
                }
                return (false);
            }
            errorMessage = String.Format("Widget type 0x{0:X8} has no handler for {1}.", guid, packet.BankCommand);
            return (false);
        }
        #endregion // Static Methods
    }
}
