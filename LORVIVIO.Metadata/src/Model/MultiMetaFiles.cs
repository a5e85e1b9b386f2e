/*
 * Presents several metadata files that share one structure definition as a single editable tree,
 * so that one edit can be applied to all of them. A constructor either loads each file as a
 * MetaFile or takes ready ones, then builds a fresh tunable tree from the shared definition.
 * ResolveAndListen pairs every tunable in that tree with the tunable at the same name path in each
 * file. Where all files agree, the combined tunable shows that value, and from then on every
 * property change on a combined tunable is copied back to its paired tunables. Saving by filename
 * writes only that file, while Serialise to an XmlDocument writes the combined tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Xml;
using LORVIVIO.Base.Editor;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Metadata.Util;

namespace LORVIVIO.Metadata.Model
{
    public class MultiMetaFiles : HierarchicalModelBase, IMetaFile, IWeakEventListener
    {
        #region Constants
        public const String DEFAULT_FILE_EXTENSION = "meta";
        public const String DEFAULT_XML_VERSION = "1.0";
        public const String DEFAULT_XML_ENCODING = "utf-8";
        #endregion Constants

        #region Private Members

        /// <summary>
        /// With two or more files this holds the names joined by ", " (for example "a.meta,
        /// b.meta"), so it is then not a single path.
        /// </summary>
        private String m_filename;
        private Structure m_definition;
        private StructureTunable m_members;
        private Dictionary<String, MetaFile> m_metaFiles;
        /// <summary>
        /// Maps each tunable of the combined tree to its matches, one entry per file in MetaFiles
        /// enumeration order, null where that file has no tunable at the same path; filled by
        /// ResolveAndListen and read by ReceiveWeakEvent.
        /// </summary>
        private Dictionary<ITunable, List<ITunable>> m_resolvedTunables;
        #endregion // Private Members

        #region Properties

        [Description("Metadata IO file path."), Category("MetaFile")]
        public String Filename
        {
            get { return this.m_filename; }
            private set { this.m_filename = value; }
        }

        [Category("MetaFile"), Description("StructureMember definition link.")]
        public Structure Definition
        {
            get { return (this.m_definition); }
            private set { this.m_definition = value; }
        }

        [Description("Data"), Category("Data")]
        public StructureTunable Members
        {
            get { return (this.m_members); }
            private set { this.m_members = value; }
        }

        [Category("Children"), Description("Child metadata files.")]
        public Dictionary<String, MetaFile> MetaFiles
        {
            get { return (this.m_metaFiles); }
            private set { this.m_metaFiles = value; }
        }

        public bool HasInternalFiles
        {
            get { return false; }
        }

        public IEnumerable<String> GetInternalFilenames
        {
            get { yield break; }
        }

        #endregion Properties
        
        #region Constructor(s)
        /// <summary>
        /// Loads the files from disk. The first file's root element name, as a friendly type name,
        /// picks the definition from defDict; if it is absent the constructor throws
        /// ParserException after the debug assert. A null or empty list leaves no definition, no
        /// members and no files.
        /// </summary>
        public MultiMetaFiles(List<String> filenames, StructureDictionary defDict)
            : base(null)
        {
            this.SetDefaults();
            this.m_resolvedTunables = new Dictionary<ITunable, List<ITunable>>();
            if (filenames != null)
            {
                foreach (String filename in filenames)
                {
                    // Null plus a string concatenates as empty, so "a.meta" and "b.meta" give
                    // "a.meta, b.meta, "; the trailing ", " is cut at the end of the constructor.
                    this.Filename = this.Filename + filename + ", ";
                }

                if (filenames.Count > 0)
                {
                    // Only the first file is parsed here, just for its root element name; every
                    // file is loaded again as a MetaFile in Deserialise.
                    XmlDocument firstFileDoc = new XmlDocument();
                    firstFileDoc.Load(filenames[0]);
                    System.String datatype = Namespace.ConvertDataTypeToFriendlyName(firstFileDoc.DocumentElement.Name);
                    if (defDict.ContainsKey(datatype))
                    {
                        this.Definition = defDict[datatype];
                        StructMember member = new StructMember(this.Definition, this.Definition);
                        // The combined tree is new, built from the definition and stored under its
                        // friendly type name; it keeps the values TunableFactory gives it until
                        // ResolveAndListen copies agreed values in.
                        ITunable root = TunableFactory.Create(tunableParent: null, definition: member);
                        this.Members.Add(member.FriendlyTypeName, root);

                        this.Deserialise(filenames, defDict);
                        this.ResolveAndListen();
                    }
                    else
                    {
                        String msg = String.Format("Structure dictionary does not contain type {0}.", datatype);
                        Debug.Assert(defDict.ContainsKey(datatype), msg);
                        throw new Parser.ParserException(msg);
                    }
                }
            }

            if (this.Filename != null && this.Filename.Length >= 2)
                this.Filename = this.Filename.Substring(0, this.Filename.Length - 2);
        }

        /// <summary>
        /// Wraps MetaFiles loaded elsewhere. The first file's Definition builds the combined tree,
        /// and a later file with a different Definition instance is logged and skipped. Unlike
        /// Deserialise, this does not set the files' ParentModel.
        /// </summary>
        public MultiMetaFiles(List<MetaFile> files)
            : base(null)
        {
            this.SetDefaults();
            this.m_resolvedTunables = new Dictionary<ITunable, List<ITunable>>();
            if (files != null)
            {
                foreach (MetaFile file in files)
                {
                    this.Filename = this.Filename + file.Filename + ", ";

                    if (Definition == null)
                    {
                        this.Definition = file.Definition;
                        StructMember member = new StructMember(this.Definition, this.Definition);
                        ITunable root = TunableFactory.Create(tunableParent: null, definition: member);
                        this.Members.Add(member.FriendlyTypeName, root);
                    }

                    Debug.Assert(file.Definition == this.Definition, "Trying to create a multi meta file with different definitions.");
                    if (file.Definition == this.Definition)
                        this.MetaFiles.Add(file.Filename, file);
                    else
                        Metadata.Log.Error("Trying to create a multi meta file with different definitions.");
                }
            }

            if (this.Filename != null && this.Filename.Length >= 2)
                this.Filename = this.Filename.Substring(0, this.Filename.Length - 2);

            this.ResolveAndListen();
        }

        /// <summary>
        /// Needs Members and MetaFiles filled first. It records match lists for the whole tree,
        /// seeds each combined tunable from its matches, and only then subscribes, so value changes
        /// made while seeding do not reach ReceiveWeakEvent.
        /// </summary>
        private void ResolveAndListen()
        {
            foreach (ITunable root in this.Members.Values)
            {
                this.ResolveMembers(root);
            }

            foreach (KeyValuePair<ITunable, List<ITunable>> pair in this.m_resolvedTunables)
            {
                Debug.Print(pair.Value.Count.ToString());
                Debug.Assert(pair.Value.Count == this.MetaFiles.Count, "Error while resolving tunables in a multi meta file, was unable to found certain tunables in the attached files");
                if (pair.Value.Count > 0)
                {
                    // Compares each match with the one before it and stops at the first
                    // difference; for values 3, 3, 5 the second comparison fails.
                    bool sameValue = true;
                    ITunable prevMember = null;
                    foreach (ITunable member in pair.Value)
                    {
                        if (prevMember != null)
                        {
                            if (prevMember.HasSameValue(member) == false)
                            {
                                sameValue = false;
                                break;
                            }
                        }

                        prevMember = member;
                    }

                    // On disagreement the combined tunable keeps its own value, except a
                    // BoolTunable, which becomes null to show a mixed state.
                    if (sameValue)
                    {
                        pair.Key.SetTunableValue(pair.Value[0]);
                    }

                    else if (pair.Key is BoolTunable)
                    {
                        ((BoolTunable)pair.Key).Value = null;
                    }
                }

                // InheritParent is merged the same way: true, true, false across three files gives
                // null, all true gives true.
                if(pair.Key.CanInheritParent)
                {
                    bool? inheritParent = pair.Value[0].InheritParent;
                    bool sameValue = true;

                    foreach (ITunable member in pair.Value)
                    {
                        if(member.InheritParent != inheritParent)
                            sameValue = false;
                    }

                    if(sameValue)
                        pair.Key.InheritParent = inheritParent;
                    else
                        pair.Key.InheritParent = null;
                }

                // String.Empty subscribes to every property; through the weak event manager the
                // tunable holds this listener only weakly.
                PropertyChangedEventManager.AddListener(pair.Key, this, String.Empty);
            }
        }
        #endregion // Constructor(s)

        #region Public Functions

        /// <summary>
        /// Writes only the MetaFile registered under exactly this filename, with its own values; an
        /// unknown filename writes nothing and raises no error.
        /// </summary>
        public void Serialise(string filename)
        {
            try
            {
                if (this.MetaFiles.ContainsKey(filename))
                {
                    this.MetaFiles[filename].Serialise(filename);
                }
            }
            catch (System.Exception ex)
            {
                String msg = String.Format("Exception serialising metadata to file {0}.  See InnerException.", filename);
                throw new Parser.ParserException(msg, ex);
            }
        }

        /// <summary>
        /// Builds one document from the combined tree rather than from any single file.
        /// </summary>
        public void Serialise(out XmlDocument document)
        {
            try
            {
                this.SaveTo(out document);
            }
            catch (System.Exception ex)
            {
                String msg = String.Format("Exception serialising metadata to XML.  See InnerException.");
                throw new Parser.ParserException(msg, ex);
            }
        }

        /// <summary>
        /// Loads each file as a MetaFile parented to this object. Files with a different Definition
        /// instance are logged and left out, and a repeated filename makes Dictionary.Add throw.
        /// </summary>
        public void Deserialise(List<String> filenames, StructureDictionary defDict)
        {
            foreach (String filename in filenames)
            {
                MetaFile metaFile = new MetaFile(filename, defDict);
                metaFile.ParentModel = this;
                if (this.Definition == null)
                    this.Definition = metaFile.Definition;
                Debug.Assert(metaFile.Definition == this.Definition, "Trying to create a multi meta file with different definitions.");

                if (metaFile.Definition == this.Definition)
                    this.MetaFiles.Add(filename, metaFile);
                else
                    Metadata.Log.Error("Trying to create a multi meta file with different definitions.");
            }
        }
        #endregion // Public Functions

        #region Private Functions
        private void SetDefaults()
        {
            this.Definition = null;
            this.Members = new StructureTunable(this);
            this.MetaFiles = new Dictionary<String, MetaFile>();
        }

        /// <summary>
        /// Writes a declaration and a root element named after the escaped data type, then one
        /// element per direct child of each root tunable; each root is expected to be a
        /// StructureTunable here.
        /// </summary>
        private void SaveTo(out XmlDocument document)
        {
            document = new XmlDocument();
            XmlDeclaration declaration = document.CreateXmlDeclaration(DEFAULT_XML_VERSION, "UTF-8", null);
            document.AppendChild(declaration);

            XmlElement root = document.CreateElement(XmlEscape.EscapeDataTypeString(this.Definition.DataType));
            document.AppendChild(root);

            foreach (ITunable tunable in this.Members.Values)
            {
                StructureTunable structTunable = tunable as StructureTunable;
                foreach (ITunable child in structTunable.Values)
                {
                    // An exception while writing one child drops only that child; the loop goes on
                    // with the rest.
                    try
                    {
                        // Children inheriting from their parent are not written.
                        if (child.InheritParent == true)
                            continue;

                        Debug.Assert(tunable is ITunableSerialisable, "Unsupported ITunable, its not serialisable (internal error).");
                        if (!(child is ITunableSerialisable))
                            continue;

                        XmlElement element = (child as ITunableSerialisable).Serialise(document, false);
                        // For pointers with policy None or SimpleOwner the element also gets a
                        // type attribute: the pointed-to tunable's friendly type name, or the
                        // value itself when it is a string.
                        if (child is PointerTunable)
                        {
                            PointerMember.PointerPolicy policy = (((child as PointerTunable).Definition) as PointerMember).Policy;
                            if (policy == PointerMember.PointerPolicy.None ||
                                policy == PointerMember.PointerPolicy.SimpleOwner)
                            {
                                if ((child as PointerTunable).Value is ITunable)
                                {
                                    element.SetAttribute("type", ((child as PointerTunable).Value as ITunable).Definition.FriendlyTypeName);
                                }
                                else if ((child as PointerTunable).Value is string)
                                {
                                    element.SetAttribute("type", (child as PointerTunable).Value as string);
                                }
                            }
                        }
                        root.AppendChild(element);
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Depth first, records the match list for this tunable and then for every tunable below
        /// it, so each node of the combined tree gets an entry.
        /// </summary>
        private void ResolveMembers(ITunable tunableRoot)
        {
            this.m_resolvedTunables.Add(tunableRoot, this.GetTunablesFromFiles(tunableRoot));
            if(tunableRoot is StructureTunable)
            {
                foreach (ITunable innerTunable in (tunableRoot as StructureTunable).Values)
                {
                    ResolveMembers(innerTunable);
                }
            }
        }

        /// <summary>
        /// Always one entry per file, null where nothing matched, so the list length equals the
        /// file count.
        /// </summary>
        private List<ITunable> GetTunablesFromFiles(ITunable sourceTunable)
        {
            List<ITunable> foundMembers = new List<ITunable>();
            foreach(MetaFile file in this.m_metaFiles.Values)
            {
                foundMembers.Add(this.GetTunableFromFile(file, sourceTunable));
            }
            
            return foundMembers;
        }

        /// <summary>
        /// Matches by slash-separated name path, not by reference, since each file holds its own
        /// tunable tree.
        /// </summary>
        private ITunable GetTunableFromFile(MetaFile file, ITunable sourceTunable)
        {
            String sourceTunablePath = GetTunablePath(sourceTunable);
            return GetTunableFromFile(file, sourceTunablePath);
        }

        /// <summary>
        /// Tries each root of the file and returns the first match; an empty path or no match gives
        /// null.
        /// </summary>
        private ITunable GetTunableFromFile(MetaFile file, string tunablePath)
        {
            string[] parts = tunablePath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 0)
            {
                foreach(ITunable root in file.Members.Values)
                {
                    ITunable foundTunable = GetTunableFromFile(root, tunablePath);
                    if (foundTunable != null)
                        return foundTunable;
                        
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the first segment at this tunable or, depth first, anywhere below it, not only
        /// among direct children, then searches the rest from the node that matched. For "A/B/C" at
        /// root A: A matches, "B/C" searched from A finds B, whose frame searches "C" from B. A
        /// missing segment gives null; an empty path returns rootTunable.
        /// </summary>
        private ITunable GetTunableFromFile(ITunable rootTunable, string tunablePath)
        {
            string[] parts = tunablePath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            ITunable foundTunable = null;
            if (parts.Length > 0)
            {
                if (rootTunable.Name == parts[0])
                {
                    foundTunable = rootTunable;
                }
                else
                {
                    if (rootTunable is StructureTunable)
                    {
                        foreach (ITunable innerTunable in (rootTunable as StructureTunable).Values)
                        {
                            foundTunable = GetTunableFromFile(innerTunable, tunablePath);
                            if (foundTunable != null)
                            {
                                break;
                            }
                        }
                    }
                }

                // Only the frame whose own root matched continues with the rest of the path; a
                // match found among children was already continued in that child's frame.
                if (foundTunable != null && foundTunable == rootTunable)
                {
                    if (parts.Length > 1)
                    {
                        int firstIndex = tunablePath.IndexOf('/');
                        string substring = tunablePath.Substring(firstIndex + 1);
                        foundTunable = GetTunableFromFile(foundTunable, substring);
                    }
                }
            }
            else
            {
                foundTunable = rootTunable;
            }

            return foundTunable;
        }

        /// <summary>
        /// Walks ParentModel upward while it is an ITunable, then reverses; "Speed" under "Root"
        /// gives "Root/Speed".
        /// </summary>
        private String GetTunablePath(ITunable root)
        {
            ITunable innerModel = root.ParentModel as ITunable;
            List<System.String> names = new List<string>();
            names.Add(root.Name);
            while (innerModel != null)
            {
                names.Add(innerModel.Name);
                innerModel = innerModel.ParentModel as ITunable;
            }

            names.Reverse();

            String tunablePath = String.Empty;
            foreach (string name in names)
            {
                tunablePath += name + "/";
            }

            tunablePath = tunablePath.TrimEnd(new char[] { '/' });
            return tunablePath;
        }
        #endregion Private Functions

        #region IWeakEventListener

        /// <summary>
        /// Copies the changed combined tunable's value to every matched tunable in the files;
        /// InheritParent is copied only when not null, since null marks a mixed state. Returns true
        /// in every case.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, Object sender, EventArgs e)
        {
            if (sender is ITunable)
            {
                if (this.m_resolvedTunables.ContainsKey(sender as ITunable))
                {
                    List<ITunable> resolvedTunables = this.m_resolvedTunables[sender as ITunable];
                    foreach (ITunable resolvedTunable in resolvedTunables)
                    {
                        resolvedTunable.SetTunableValue(sender as ITunable);

                        if ((sender as ITunable).InheritParent != null)
                        {
                            resolvedTunable.InheritParent = (sender as ITunable).InheritParent;
                        }
                    }
                }
            }

            return true;
        }
        #endregion // IWeakEventListener
    }

}
