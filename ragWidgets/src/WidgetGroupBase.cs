/*
 * Gives every container widget a child list, locked on the list itself, and passes search,
 * serialization, reset and modified checks down to each child. The open state is a counter:
 * AddRefGroup and ReleaseGroup change it, send it to the remote side and repeat the change on
 * every ancestor group. Path lookup splits a path into segments and matches them against child
 * titles level by level. A segment may be a case-insensitive title, a "*" or empty wildcard, ".."
 * for the parent, or a title with a 1-based "[n]" suffix. Static per-view dictionaries, keyed by a
 * view guid string, record expanded groups, sorted groups and hidden banks, and SerializeGroups
 * and DeserializeGroups write and read them as XML.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Xml;
using LitJson;
using ragCore;

namespace ragWidgets
{
    /// <summary>
    /// Base class for any widget that owns other widgets; m_List doubles as the lock that every
    /// child traversal in this class takes.
    /// </summary>
    public abstract class WidgetGroupBase : Widget
    {
        protected WidgetGroupBase(BankPipe pipe, uint id, string title, string memo, bool open, Color fillColor, bool readOnly)
            : base(pipe, id, title, memo, fillColor, readOnly)
        {
            // m_Open and m_PrevOpen are counters, not flags: AddRefGroup and ReleaseGroup move
            // m_Open by one and keep its earlier value in m_PrevOpen, and a value above zero
            // counts as open.
            m_Open = m_PrevOpen = open ? 1 : 0;
        }

        /// <summary>
        /// Returns the live m_List, the same object as List. Adding to it directly skips AddChild,
        /// so Parent is not set and ChildAdded is not raised.
        /// </summary>
        public List<Widget> WidgetList
        {
            get { return m_List; }
        }

        /// <summary>
        /// Open means the counter is above zero. From 0, two AddRefGroup calls give 2 and one
        /// ReleaseGroup leaves 1, so the group is still open; values at or below zero read as
        /// closed.
        /// </summary>
        public bool IsOpen
        {
            get { return m_Open > 0; }
        }

        /// <summary>
        /// Reads the counter as it was just before the most recent AddRefGroup or ReleaseGroup.
        /// </summary>
        public bool WasOpen
        {
            get { return m_PrevOpen > 0; }
        }

        public List<Widget> List
        {
            get { return m_List; }
        }

        /// <summary>
        /// Outer key is a view guid string; the inner map goes from a group name to true when that
        /// group is expanded. This is the same object as the public field sm_expandedGroups.
        /// </summary>
        public static Dictionary<string, Dictionary<string, bool>> ExpandedWidgetViewGroups
        {
            get { return sm_expandedGroups; }
        }

        /// <summary>
        /// Same shape as the expanded map, holding sorted groups; SetSortedGroup and IsSortedGroup
        /// are the typed accessors.
        /// </summary>
        public static Dictionary<string, Dictionary<string, bool>> SortedWidgetViewGroups
        {
            get { return sm_sortedGroups; }
        }

        /// <summary>
        /// Inner keys are bank names rather than group names; SerializeGroups writes them as
        /// WidgetBank elements.
        /// </summary>
        public static Dictionary<string, Dictionary<string, bool>> HiddenWidgetViewBanks
        {
            get { return sm_hiddenBanks; }
        }

        /// <summary>
        /// A negative depth is never decremented, so every group level tests itself and recurses
        /// without limit. A positive depth n tests only the groups exactly n levels down, counting
        /// this one as 1: depth 2 skips this group and hands 1 to the children, which drop to 0 and
        /// test themselves. Depth 0 tests this group only.
        /// </summary>
        public override void FindWidgetWithMatchingString(bool includeGroup, bool matchCase, bool matchWholeWord, bool exactMatch, bool checkHelpDesc, String text, ref List<Widget> list, int depthToSearch)
        {
            if (depthToSearch > 0)
            {
                depthToSearch--;
            }

            if (depthToSearch <= 0)
            {
                // A group that matches on its title (when includeGroup is set) or its memo (when
                // checkHelpDesc is set) is added once, and its children are not searched.
                if ((includeGroup && MatchStringWithWidgetText(text, Title, matchCase, matchWholeWord, exactMatch)) ||
                    (checkHelpDesc && MatchStringWithWidgetText(text, Memo, matchCase, matchWholeWord, exactMatch)))
                {
                    list.Add(this);
                    return;
                }
            }

            // Depth is 0 here only after the last level has been tested, so recursion stops; a
            // negative depth keeps going.
            if (depthToSearch != 0)
            {
                lock (m_List)
                {
                    foreach (Widget widget in m_List)
                    {
                        widget.FindWidgetWithMatchingString(includeGroup, matchCase, matchWholeWord, exactMatch, checkHelpDesc, text, ref list, depthToSearch);
                    }
                }
            }
        }

        #region Public Child Control

        public delegate void WidgetHierarchyEventHandler(WidgetGroupBase parent, Widget child);

        /// <summary>
        /// Static, so a handler sees additions to every group in the process, not just one
        /// instance. The custom accessors combine delegates into sm_childAdded.
        /// </summary>
        public static event WidgetHierarchyEventHandler ChildAdded
        {
            add { sm_childAdded = (WidgetHierarchyEventHandler)Delegate.Combine(sm_childAdded, value); }
            remove { sm_childAdded = (WidgetHierarchyEventHandler)Delegate.Remove(sm_childAdded, value); }
        }

        /// <summary>
        /// Static counterpart of ChildAdded, raised by RemoveChild with the group and the child
        /// that left it.
        /// </summary>
        public static event WidgetHierarchyEventHandler ChildRemoved
        {
            add { sm_childRemoved = (WidgetHierarchyEventHandler)Delegate.Combine(sm_childRemoved, value); }
            remove { sm_childRemoved = (WidgetHierarchyEventHandler)Delegate.Remove(sm_childRemoved, value); }
        }

        #endregion

        /// <summary>
        /// The child is in m_List and has Parent set before base.AddChild and the ChildAdded
        /// handlers run, so both already see it as attached.
        /// </summary>
        public override void AddChild(Widget widget)
        {
            lock (m_List)
            {
                m_List.Add(widget);
            }

            widget.Parent = this;
            base.AddChild(widget);

            if (sm_childAdded != null)
            {
                sm_childAdded(this, widget);
            }
        }

        /// <summary>
        /// Runs in the opposite order to AddChild: base.RemoveChild first, then removal from the
        /// list and clearing of Parent. ChildRemoved handlers therefore see the child fully
        /// detached.
        /// </summary>
        public override void RemoveChild(Widget widget)
        {
            base.RemoveChild(widget);

            lock (m_List)
            {
                m_List.Remove(widget);
            }

            widget.Parent = null;

            if (sm_childRemoved != null)
            {
                sm_childRemoved(this, widget);
            }
        }

        /// <summary>
        /// Does nothing once Destroy has run. Otherwise it sends the open counter twice: an EVENT
        /// packet with it cast to 16 bits, which keeps only the low 16 bits of larger values, and a
        /// WIDGETGROUPEVENT packet with the full 32-bit value.
        /// </summary>
        public override void UpdateRemote()
        {
            if (m_WasDestroyed)
            {
                return;
            }

            BankRemotePacket p = new BankRemotePacket(Pipe);
            p.Begin(BankRemotePacket.EnumPacketType.EVENT,
                GetWidgetTypeGUID(),
                Id);
            {
                p.Write_s16((short)m_Open);
            }
            p.Send();

            // and send a generic widget group view event as well
            p = new BankRemotePacket(Pipe);
            p.Begin(BankRemotePacket.EnumPacketType.WIDGETGROUPEVENT,
                GetWidgetTypeGUID(),
                Id);
            {
                p.Write_s32(m_Open);
            }
            p.Send();
        }

        #region Public Child Control

        public delegate void WidgetEventHandler(Widget widget);

        public static event WidgetEventHandler WidgetDestroyed
        {
            add { sm_widgetDestroyed = (WidgetEventHandler)Delegate.Combine(sm_widgetDestroyed, value); }
            remove { sm_widgetDestroyed = (WidgetEventHandler)Delegate.Remove(sm_widgetDestroyed, value); }
        }

        #endregion

        /// <summary>
        /// WidgetDestroyed fires before anything is torn down, so handlers still see the group with
        /// its children. m_WasDestroyed is set next, so later UpdateRemote calls from this group
        /// send nothing.
        /// </summary>
        public override void Destroy()
        {
            if (sm_widgetDestroyed != null)
            {
                sm_widgetDestroyed(this);
            }

            m_WasDestroyed = true;

            // Children are copied into an array under the lock and destroyed outside it. A change
            // to m_List during a child's Destroy then does not disturb the loop, and the lock is
            // not held while child code runs.
            Widget[] local = new Widget[m_List.Count];

            int i = 0;
            lock (m_List)
            {
                for (i = 0; i < m_List.Count; i++)
                {
                    local[i] = m_List[i];
                }
            }

            foreach (Widget child in local)
            {
                child.Destroy();
            }

            // always call this, because some of the virtual stuff
            // does s special things, reguardless of the fact that
            // they don't do anything locally
            base.Destroy();
        }

        #region Public Child Control

        /// <summary>
        /// A public static field rather than an event, so any code can replace or invoke it;
        /// UpdateWindow is the caller here.
        /// </summary>
        public static WidgetEventHandler WidgetModified;

        #endregion

        /// <summary>
        /// Raises WidgetModified with this group; DeSerializeFromJSON and ResetToDefault call it
        /// once after updating all children, not once per child.
        /// </summary>
        public void UpdateWindow()
        {
            if (WidgetModified != null)
            {
                WidgetModified(this);
            }
        }

        // serialization

        public override void Serialize(XmlTextWriter writer, string path)
        {
            // recurse into each child, no?
            string all_path = path + "\\" + Title;

            // Each child gets this group's title appended to the path with a backslash, so a path
            // of "\Bank" and a title of "Audio" becomes "\Bank\Audio". The group writes nothing
            // itself.
            lock (m_List)
            {
                foreach (Widget widget in m_List)
                {
                    widget.Serialize(writer, all_path);
                }
            }
        }

        /// <summary>
        /// All children read from the one reader in list order, the same order Serialize writes
        /// them in. A child whose position has changed would read another child's data.
        /// </summary>
        public override void DeSerialize(XmlTextReader reader)
        {
            lock (m_List)
            {
                foreach (Widget widget in m_List)
                {
                    widget.DeSerialize(reader);
                }
            }
        }

        /// <summary>
        /// Builds a JSON array with one object per child, holding "name" (the title) and "type"
        /// (the full runtime type name). A child appears only if its own SerializeToJSON returns
        /// true, and an empty group gives an empty array. The method itself always reports true.
        /// </summary>
        public override bool SerializeToJSON(LitJson.JsonData data)
        {
            JsonData array = new JsonData();
            array.SetJsonType(JsonType.Array);

            lock (m_List)
            {
                foreach (Widget widget in m_List)
                {
                    JsonData widgetArray = new JsonData();

                    widgetArray["name"] = widget.Title;
                    widgetArray["type"] = widget.GetType().ToString();

                    if (widget.SerializeToJSON(widgetArray))
                    {
                        array.Add(widgetArray);
                    }
                }
            }

            data["subwidgets"] = array;

            return true;
        }

        /// <summary>
        /// Each entry's name is passed to FindFirstWidgetFromPath as a path, so a name with "/", a
        /// leading backslash or a trailing "[n]" follows path rules. The values are applied only
        /// when the stored type string equals the found widget's runtime type.
        /// </summary>
        public override void DeSerializeFromJSON(LitJson.JsonData data)
        {
            foreach (LitJson.JsonData subWidget in data["subwidgets"])
            {
                string title = (string)subWidget["name"];

                Widget rag = FindFirstWidgetFromPath(title);

                if (rag != null && rag.GetType().ToString() == (string)subWidget["type"])
                {
                    rag.DeSerializeFromJSON(subWidget);
                }
            }

            UpdateWindow();
        }

        // Override in containers that don't have a valid entry anyplace
        public override bool AllowPersist
        {
            // Groups report false and so do not persist themselves.
            get { return false; }
        }

        /// <summary>
        /// The title comparison here is exact and case-sensitive, unlike FindWidgetsFromPath. After
        /// a match, index moves past this segment and each child is tried in turn; the first
        /// non-null result wins. The group itself is never returned, only a widget found under it.
        /// </summary>
        public override Widget ComparePath(string[] path, ref int index)
        {
            if (index < path.Length && path[index] == Title)
            {
                index++;

                if (index <= path.Length)
                {
                    lock (m_List)
                    {
                        foreach (Widget widget in m_List)
                        {
                            Widget w = widget.ComparePath(path, ref index);
                            if (w != null)
                            {
                                return w;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Holds this group's lock for the whole lookup. Going down a level calls a child's
        /// override, which takes that child's lock as well, so the locks nest from root to leaf.
        /// </summary>
        public override List<Widget> FindWidgetsFromPath(string[] path, int index)
        {
            List<Widget> list;

            lock (m_List)
            {
                list = FindWidgetsFromPath(this, m_List, path, index);
            }

            return list;
        }

        public override void ResetToDefault()
        {
            lock (m_List)
            {
                foreach (Widget widget in m_List)
                {
                    widget.ResetToDefault();
                }
            }

            UpdateWindow();
        }

        #region Private Methods
        /// <summary>
        /// A path that starts with a backslash loses that backslash and splits on backslashes:
        /// "\Bank\Audio" gives ["Bank", "Audio"]. Any other path splits on "/": "Audio/Gain[2]"
        /// gives ["Audio", "Gain[2]"]. A null path returns null; an empty path becomes one empty
        /// segment, which matches all children.
        /// </summary>
        public static List<Widget> FindWidgetsFromPath(Widget parent, List<Widget> kids, string path)
        {
            if (path == null)
            {
                return null;
            }

            string[] path_split;

            if (path.StartsWith("\\"))
            {
                path_split = path.Remove(0, 1).Split(new char[] { '\\' });
            }
            else
            {
                path_split = path.Split(new char[] { '/' });
            }

            return FindWidgetsFromPath(parent, kids, path_split, 0);
        }

        public static List<Widget> FindWidgetsFromPath(Widget parent, List<Widget> kids, string[] path, int index)
        {
            List<Widget> ret = new List<Widget>();

            // The right-to-left regex splits a segment into a title and an optional trailing
            // bracketed number. "Gain[2]" gives title "Gain" and instance 2, while "Gain" leaves
            // instance at -1, meaning every match. Digits too large for an int make Int32.Parse
            // throw.
            Regex r = new Regex("^(.*?)(\\[(\\d+)\\])?$", RegexOptions.RightToLeft);
            Match m = r.Match(path[index]);

            string title = string.Empty;
            int instance = -1;
            if (m.Success)
            {
                title = m.Groups[1].Value;
                if (m.Groups.Count >= 2)
                {
                    string instanceString = m.Groups[3].Value;
                    if (instanceString != string.Empty)
                    {
                        instance = Int32.Parse(instanceString);
                    }
                }
            }

            // if "*", just yank them all
            int title_type = 0;
            // Segment kinds: 0 is a case-insensitive title match, 1 ("*" or empty) matches every
            // child, and 2 ("..") moves up a level.
            if (title == "*" || title == string.Empty)
            {
                title_type = 1;
            }
            else if (title == "..")
            {
                title_type = 2;
            }

            int seenInstances = 0;

            // ".." means the parent of the widget that owns kids, so from group G, "../X" looks
            // for X among G's siblings. An instance number is ignored here, and a missing parent
            // gives an empty list.
            if (title_type == 2)
            {
                if (parent != null && parent.Parent != null)
                {
                    if (index + 1 == path.Length)
                    {
                        ret.Add(parent.Parent);
                    }
                    else
                    {
                        ret = parent.Parent.FindWidgetsFromPath(path, index + 1);
                    }
                }

                return ret;
            }

            // seenInstances counts matching children only, starting at 1. With children A, B, A,
            // the segment "A[2]" picks the third child, while "*[2]" picks the second.
            foreach (Widget w in kids)
            {
                Widget match = null;

                switch (title_type)
                {
                    case 0:
                        if (String.Compare(w.Title, title, true) == 0)
                        {
                            match = w;
                        }
                        break;

                    case 1:
                        match = w;
                        break;
                }

                if (match != null)
                {
                    seenInstances++;

                    if (instance == -1 || instance == seenInstances)
                    {
                        // On the last segment the match is collected. Otherwise the rest of the
                        // path is handed to the match's own FindWidgetsFromPath, and results from
                        // every matching branch are gathered in child order.
                        if ((path.Length == index + 1))
                        {
                            ret.Add(match);
                        }
                        else
                        {
                            List<Widget> subWidget = match.FindWidgetsFromPath(path, index + 1);
                            if (subWidget != null)
                            {
                                ret.AddRange(subWidget);
                            }
                        }
                    }
                }
            }

            return ret;
        }
        #endregion

        /// <summary>
        /// Writes a WidgetGroups element with ExpandedGroups, SortedGroups and HiddenBanks sections
        /// in that order. Under each, a WidgetView element carries the view's Guid attribute and
        /// lists the names whose value is true. Entries set to false are dropped.
        /// </summary>
        public static void SerializeGroups(XmlTextWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("WidgetGroups");

            xmlWriter.WriteStartElement("ExpandedGroups");
            foreach (KeyValuePair<string, Dictionary<string, bool>> viewPair in sm_expandedGroups)
            {
                // The flag stays true until this view's WidgetView element has been started, so a
                // view with no true entries writes no element at all. The matching end tag is
                // written only when the flag has been cleared.
                bool hasOpenGroup = true;

                foreach (KeyValuePair<string, bool> groupPair in viewPair.Value)
                {
                    if (groupPair.Value)
                    {
                        if (hasOpenGroup)
                        {
                            // The newline whitespace only puts each element on its own line;
                            // readers here match on element names and ignore it.
                            xmlWriter.WriteWhitespace("\n");
                            xmlWriter.WriteStartElement("WidgetView");
                            xmlWriter.WriteAttributeString("Guid", viewPair.Key);
                            hasOpenGroup = false;
                        }
                        xmlWriter.WriteWhitespace("\n");
                        xmlWriter.WriteElementString("WidgetGroup", groupPair.Key);
                    }
                }

                if (!hasOpenGroup)
                {
                    xmlWriter.WriteWhitespace("\n");
                    xmlWriter.WriteEndElement();  // WidgetView
                }
            }
            xmlWriter.WriteWhitespace("\n");
            xmlWriter.WriteEndElement();    // ExpandedGroups

            xmlWriter.WriteStartElement("SortedGroups");
            foreach (KeyValuePair<string, Dictionary<string, bool>> viewPair in sm_sortedGroups)
            {
                bool hasSortedGroup = true;

                foreach (KeyValuePair<string, bool> groupPair in viewPair.Value)
                {
                    if (groupPair.Value)
                    {
                        if (hasSortedGroup)
                        {
                            xmlWriter.WriteWhitespace("\n");
                            xmlWriter.WriteStartElement("WidgetView");
                            xmlWriter.WriteAttributeString("Guid", viewPair.Key);
                            hasSortedGroup = false;
                        }
                        xmlWriter.WriteWhitespace("\n");
                        xmlWriter.WriteElementString("WidgetGroup", groupPair.Key);
                    }
                }

                if (!hasSortedGroup)
                {
                    xmlWriter.WriteWhitespace("\n");
                    xmlWriter.WriteEndElement();  // WidgetView
                }
            }
            xmlWriter.WriteWhitespace("\n");
            xmlWriter.WriteEndElement();    // SortedGroups

            xmlWriter.WriteStartElement("HiddenBanks");
            foreach (KeyValuePair<string, Dictionary<string, bool>> viewPair in sm_hiddenBanks)
            {
                bool hasHiddenBank = true;

                foreach (KeyValuePair<string, bool> bankPair in viewPair.Value)
                {
                    if (bankPair.Value)
                    {
                        if (hasHiddenBank)
                        {
                            xmlWriter.WriteWhitespace("\n");
                            xmlWriter.WriteStartElement("WidgetView");
                            xmlWriter.WriteAttributeString("Guid", viewPair.Key);
                            hasHiddenBank = false;
                        }
                        xmlWriter.WriteWhitespace("\n");
                        xmlWriter.WriteElementString("WidgetBank", bankPair.Key);
                    }
                }

                if (!hasHiddenBank)
                {
                    xmlWriter.WriteWhitespace("\n");
                    xmlWriter.WriteEndElement();  // WidgetView
                }
            }
            xmlWriter.WriteWhitespace("\n");
            xmlWriter.WriteEndElement();    // HiddenBanks

            xmlWriter.WriteEndElement();  // WidgetGroups
        }

        /// <summary>
        /// The reader must be on the root element; its name is recorded and reading stops at that
        /// element's end tag. Entries are merged into the existing dictionaries rather than
        /// replacing them: new names are added as true, and names already present keep their
        /// current value, even false.
        /// </summary>
        public static void DeserializeGroups(XmlTextReader xmlReader)
        {
            string root = xmlReader.Name;
            // Each section has its own nested loop that runs until that section's end tag, so the
            // outer loop only sees section starts, the root's end, or old-style WidgetView
            // elements.
            while (xmlReader.Read())
            {
                if (xmlReader.Name == root)
                {
                    if (!xmlReader.IsStartElement())
                    {
                        // Distinct end of the node.
                        break;
                    }
                }
                else if (xmlReader.Name == "ExpandedGroups")
                {
                    while (xmlReader.Read())
                    {
                        if (xmlReader.Name == "ExpandedGroups")
                        {
                            if (!(xmlReader.IsStartElement()))
                            {
                                // Distinct end of the node.
                                break;
                            }
                        }
                        else if (xmlReader.Name == "WidgetView")
                        {
                            string viewGuid = xmlReader.GetAttribute("Guid");
                            // A WidgetView with a missing or empty Guid is skipped without
                            // entering the inner loop. Its WidgetGroup children then reach the
                            // section loop, which ignores them.
                            if (!String.IsNullOrEmpty(viewGuid))
                            {
                                Dictionary<string, bool> viewGroups = null;
                                if (!sm_expandedGroups.TryGetValue(viewGuid, out viewGroups))
                                {
                                    viewGroups = new Dictionary<string, bool>();
                                    sm_expandedGroups.Add(viewGuid, viewGroups);
                                }

                                while (xmlReader.Read())
                                {
                                    if (xmlReader.Name == "WidgetView")
                                    {
                                        if (!(xmlReader.IsStartElement()))
                                        {
                                            // Distinct end of the node
                                            break;
                                        }
                                    }
                                    else if (xmlReader.Name == "WidgetGroup")
                                    {
                                        // ReadString returns the element's text content. Empty
                                        // names are skipped, and duplicates are ignored so Add
                                        // does not throw on a repeated key.
                                        string groupName = xmlReader.ReadString();
                                        if (!String.IsNullOrEmpty(groupName) && !viewGroups.ContainsKey(groupName))
                                        {
                                            viewGroups.Add(groupName, true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (xmlReader.Name == "SortedGroups")
                {
                    while (xmlReader.Read())
                    {
                        if (xmlReader.Name == "SortedGroups")
                        {
                            if (!(xmlReader.IsStartElement()))
                            {
                                // Distinct end of the node.
                                break;
                            }
                        }
                        else if (xmlReader.Name == "WidgetView")
                        {
                            string viewGuid = xmlReader.GetAttribute("Guid");
                            if (!String.IsNullOrEmpty(viewGuid))
                            {
                                Dictionary<string, bool> viewGroups = null;
                                if (!sm_sortedGroups.TryGetValue(viewGuid, out viewGroups))
                                {
                                    viewGroups = new Dictionary<string, bool>();
                                    sm_sortedGroups.Add(viewGuid, viewGroups);
                                }

                                while (xmlReader.Read())
                                {
                                    if (xmlReader.Name == "WidgetView")
                                    {
                                        if (!(xmlReader.IsStartElement()))
                                        {
                                            // Distinct end of the node
                                            break;
                                        }
                                    }
                                    else if (xmlReader.Name == "WidgetGroup")
                                    {
                                        string groupName = xmlReader.ReadString();
                                        if (!String.IsNullOrEmpty(groupName) && !viewGroups.ContainsKey(groupName))
                                        {
                                            viewGroups.Add(groupName, true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (xmlReader.Name == "HiddenBanks")
                {
                    while (xmlReader.Read())
                    {
                        if (xmlReader.Name == "HiddenBanks")
                        {
                            if (!(xmlReader.IsStartElement()))
                            {
                                // Distinct end of the node.
                                break;
                            }
                        }
                        else if (xmlReader.Name == "WidgetView")
                        {
                            string viewGuid = xmlReader.GetAttribute("Guid");
                            if (!String.IsNullOrEmpty(viewGuid))
                            {
                                Dictionary<string, bool> viewBanks = null;
                                if (!sm_hiddenBanks.TryGetValue(viewGuid, out viewBanks))
                                {
                                    viewBanks = new Dictionary<string, bool>();
                                    sm_hiddenBanks.Add(viewGuid, viewBanks);
                                }

                                while (xmlReader.Read())
                                {
                                    if (xmlReader.Name == "WidgetView")
                                    {
                                        if (!(xmlReader.IsStartElement()))
                                        {
                                            // Distinct end of the node
                                            break;
                                        }
                                    }
                                    else if (xmlReader.Name == "WidgetBank")
                                    {
                                        string bankName = xmlReader.ReadString();
                                        if (!String.IsNullOrEmpty(bankName) && !viewBanks.ContainsKey(bankName))
                                        {
                                            viewBanks.Add(bankName, true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                    // Backwards-compatibility for older hierarchy path specification - add to ExpandedGroups
                else if (xmlReader.Name == "WidgetView")
                {
                    string viewGuid = xmlReader.GetAttribute("Guid");
                    if (!String.IsNullOrEmpty(viewGuid))
                    {
                        Dictionary<string, bool> viewGroups = null;
                        if (!sm_expandedGroups.TryGetValue(viewGuid, out viewGroups))
                        {
                            viewGroups = new Dictionary<string, bool>();
                            sm_expandedGroups.Add(viewGuid, viewGroups);
                        }

                        while (xmlReader.Read())
                        {
                            if (xmlReader.Name == "WidgetView")
                            {
                                if (!(xmlReader.IsStartElement()))
                                {
                                    // Distinct end of the node
                                    break;
                                }
                            }
                            else if (xmlReader.Name == "WidgetGroup")
                            {
                                string groupName = xmlReader.ReadString();
                                if (!String.IsNullOrEmpty(groupName) && !viewGroups.ContainsKey(groupName))
                                {
                                    viewGroups.Add(groupName, true);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empties the expanded and hidden maps only; sorted entries in sm_sortedGroups survive
        /// this call.
        /// </summary>
        public static void ClearStatics()
        {
            sm_expandedGroups.Clear();
            sm_hiddenBanks.Clear();
        }

        /// <summary>
        /// Creates the view's map on first use and overwrites any earlier value. A false value is
        /// stored but is not written by SerializeGroups.
        /// </summary>
        public static void SetSortedGroup(string guid, string path, bool sorted)
        {
            Dictionary<string, bool> viewGroups;
            if (!sm_sortedGroups.TryGetValue(guid, out viewGroups))
            {
                viewGroups = new Dictionary<string, bool>();
                sm_sortedGroups.Add(guid, viewGroups);
            }
            viewGroups[path] = sorted;
        }

        /// <summary>
        /// An unknown view or path counts as not sorted.
        /// </summary>
        public static bool IsSortedGroup(string guid, string path)
        {
            Dictionary<string, bool> viewGroups;
            bool sorted;
            if (sm_sortedGroups.TryGetValue(guid, out viewGroups) && viewGroups.TryGetValue(path, out sorted))
            {
                return sorted;
            }
            return false;
        }

        /// <summary>
        /// Default image index for a group; subclasses may override it to return another index.
        /// </summary>
        protected virtual int GetTreeViewImageIndex()
        {
            return 1;
        }

        /// <summary>
        /// Returns true at the first modified child and skips the rest; an empty group reports
        /// false. Only children are checked, not the group's own state.
        /// </summary>
        public override bool IsModified()
        {
            lock (m_List)
            {
                foreach (Widget widget in m_List)
                {
                    if (widget.IsModified())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #region Methods
        /// <summary>
        /// Matches the (object, EventArgs) handler shape so it can be attached to a UI event; both
        /// arguments are ignored.
        /// </summary>
        public void xpander_ReleaseGroup(object sender, EventArgs e)
        {
            ReleaseGroup();
        }
        /// <summary>
        /// Decrements the counter, sends it, then repeats on each ancestor group until the parent
        /// is not a WidgetGroupBase. Each ancestor therefore counts every open descendant and stays
        /// open while any of them is open. Every level sends its own UpdateRemote.
        /// </summary>
        public void ReleaseGroup()
        {
            // m_PrevOpen keeps the open count from before this change.
            m_PrevOpen = m_Open;
            --m_Open;
            UpdateRemote();

            // propagate to all parent containers

            WidgetGroupBase parentGroup = Parent as WidgetGroupBase;
            if (parentGroup != null)
            {
                parentGroup.ReleaseGroup();
            }
        }
        public void xpander_AddRefGroup(object sender, EventArgs e)
        {
            AddRefGroup();
        }
        /// <summary>
        /// Mirror of ReleaseGroup. On a root R and child G, both at 0, G.AddRefGroup sets G to 1
        /// and then R to 1, and each sends its own update.
        /// </summary>
        public void AddRefGroup()
        {
            m_PrevOpen = m_Open;
            ++m_Open;

            UpdateRemote();

            // propagate to all parent containers

            WidgetGroupBase parentGroup = Parent as WidgetGroupBase;
            if (parentGroup != null)
            {
                parentGroup.AddRefGroup();
            }
        }

        /// <summary>
        /// Checks direct children only, not deeper descendants.
        /// </summary>
        public bool ContainsWidget(Widget widget)
        {
            bool found;
            lock (m_List)
            {
                found = m_List.Contains(widget);
            }

            return found;
        }

        /// <summary>
        /// Null and empty paths return null at once. Otherwise the result is the first match in
        /// depth-first child order.
        /// </summary>
        public Widget FindFirstWidgetFromPath(string path)
        {
            if (path == null || path == "")
            {
                return null;
            }

            List<Widget> list = FindWidgetsFromPath(path);

            if (list == null || list.Count == 0)
            {
                return null;
            }

            return list[0];
        }

        /// <summary>
        /// Takes this group's lock and passes the group as parent, so a ".." segment resolves
        /// relative to it.
        /// </summary>
        public List<Widget> FindWidgetsFromPath(string path)
        {
            List<Widget> list;

            lock (m_List)
            {
                list = FindWidgetsFromPath(this, m_List, path);
            }

            return list;
        }
        #endregion

        #region Fields

        /// <summary>
        /// Open counter; AddRefGroup and ReleaseGroup move it by one, and ancestors track their
        /// descendants' changes.
        /// </summary>
        protected int m_Open;
        protected int m_PrevOpen;
        /// <summary>
        /// Set by Destroy and checked by UpdateRemote, so a destroyed group no longer sends
        /// packets.
        /// </summary>
        protected bool m_WasDestroyed;
        /// <summary>
        /// Child list, also used as the lock object for every traversal in this class.
        /// </summary>
        protected List<Widget> m_List = new List<Widget>();

        /// <summary>
        /// Static and shared by every group instance; the three maps are reached both through these
        /// public fields and through the static properties above.
        /// </summary>
        public static Dictionary<string, Dictionary<string, bool>> sm_expandedGroups = new Dictionary<string, Dictionary<string, bool>>();
        public static Dictionary<string, Dictionary<string, bool>> sm_sortedGroups = new Dictionary<string, Dictionary<string, bool>>();
        public static Dictionary<string, Dictionary<string, bool>> sm_hiddenBanks = new Dictionary<string, Dictionary<string, bool>>();
        #endregion

        #region Internal Child Control

        /// <summary>
        /// Backing delegates for the custom static events; each is null while nothing is
        /// subscribed, which is why every raise checks for null first.
        /// </summary>
        private static WidgetHierarchyEventHandler sm_childAdded;
        private static WidgetHierarchyEventHandler sm_childRemoved;
        private static WidgetEventHandler sm_widgetDestroyed;

        #endregion
    }
}
