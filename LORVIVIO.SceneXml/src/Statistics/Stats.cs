/*
 * Collects per-scene statistics for drawable geometry, collision geometry and texture dictionaries
 * into three dictionaries, reads them from scene XML, writes them back into it and renders an HTML
 * advice report. Data arrives in one of three ways: LoadStatistics with a reader streams a stats
 * element through ParseStatistics, LoadStatistics with a document reads it by XPath through
 * ParseStats, and CreateStatistics runs ParseStatsForExport on a file and then Generate, which
 * walks the scene and sizes objects from archive files on disk. Geometry and collision entries
 * read from XML are kept only when Scene.FindObject finds their guid. Save rewrites the stats
 * section of an existing file from the dictionaries. ExportReport compares sizes and counts with
 * static limits, some of which ParseConfigurationLimits replaces from export configuration each
 * time an instance is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Xml;
using System.Xml.XPath;
using LORVIVIO.Configuration;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.ManagedRage;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.SceneXml.Statistics
{
    /// <summary>
    /// Holds the three dictionaries that the loaders, Generate, Save and ExportReport all share.
    /// Every add path checks ContainsKey first, so the first entry for a key is kept and later
    /// passes only update its fields.
    /// </summary>
    public class Stats : BaseStats
    {
        #region Static Member Data
        /// <summary>
        /// File-local Xml document reference.
        /// </summary>
        private static XmlDocument s_document;
        
        /// <summary>
        /// Multiple that is used as a hackfile to bump the size levels up.
        /// </summary>
        private static int m_sMagicMultiplier = 6;

        /// <summary>
        /// Every byte limit here is scaled by the multiplier of 6, so the trailing size notes give
        /// the unscaled figure. For this one, 15 &lt;&lt; 20 is 15,728,640 bytes, and times 6 that
        /// is 94,371,840, which PrettyByteText prints as "90 Mbyte(s)". ExportReport applies it to
        /// drawables and txds together.
        /// </summary>
        private static int m_sByteLimit = (15 << 20) * m_sMagicMultiplier; // 15 Mb

        /// <summary>
        /// Hard total limit: 26,214,400 × 6 = 157,286,400 bytes, well inside int range. A total
        /// above it adds a second, stronger advice line on top of the soft one.
        /// </summary>
        private static int m_sByteMaxLimit = (25 << 20) * m_sMagicMultiplier; // 25 Mb

        /// <summary>
        /// Soft limit for one txd: 5,242,880 × 6 = 31,457,280 bytes. A txd above it moves the
        /// report's texture state off Fine.
        /// </summary>
        private static int m_sTxdByteLimit = (5 << 20) * m_sMagicMultiplier; // 5 Mb

        /// <summary>
        /// Soft limit for one drawable, also 31,457,280 bytes. ExportReport lists by name each
        /// drawable above it.
        /// </summary>
        private static int m_sDrawableByteLimit = (5 << 20) * m_sMagicMultiplier; // 5 Mb

        /// <summary>
        /// Hard limit for one txd: 10,485,760 × 6 = 62,914,560 bytes. Only txds above this value
        /// get their own named line in the report.
        /// </summary>
        private static int m_sTxdByteMaxLimit = (10 << 20) * m_sMagicMultiplier; // 10 Mb

        /// <summary>
        /// Hard limit for one drawable, 62,914,560 bytes. A drawable above it can move the drawable
        /// state to Maxed.
        /// </summary>
        private static int m_sDrawableByteMaxLimit = (10 << 20) * m_sMagicMultiplier; // 10 Mb

        /// <summary>
        /// Default cap on the number of entries typed Object. ParseConfigurationLimits replaces it
        /// when configuration gives a positive value.
        /// </summary>
        private static int m_sDrawableCountLimit = 25;

        /// <summary>
        /// Default cap on the number of texture dictionaries, replaced the same way as the drawable
        /// count.
        /// </summary>
        private static int m_sTxdCountLimit = 10;

        /// <summary>
        /// Largest allowed ratio of LOD distance to bounding-sphere radius. With 10, an object of
        /// radius 5 may have a LOD distance up to 50 before ExportReport flags it.
        /// </summary>
        private static float m_sBoundDrawableDistanceRatio = 10.0f;

        /// <summary>
        /// Shared by all instances and created by the first constructor that runs
        /// ParseConfigurationLimits.
        /// </summary>
        private static ConfigExportView m_sExportConfiguration = null;
        #endregion // Static Member Data

        #region Enumerations
        /// <summary>
        /// Worst limit a category reaches while ExportReport scans its entries. It decides which
        /// warning lines are written.
        /// </summary>
        private enum LimitState
        {
            Fine,
            Over,
            Maxed,
        }
        #endregion // Enumerations

        #region Properties
        /// <summary>
        /// Only ParseStats sets this after construction; the streaming and export loaders leave it
        /// at the false the constructor gives.
        /// </summary>
        public bool ValidStatistics
        {
            get { return m_validStatistics; }
            set { m_validStatistics = value; }
        }
        /// <summary>
        /// Backing field, and being public it can also be written directly.
        /// </summary>
        public bool m_validStatistics = false;

        /// <summary>
        /// Keyed by texture dictionary name. Generate looks names up lower-cased.
        /// </summary>
        public Dictionary<String, TxdStats> TxdStats
        {
            get { return m_txdStats; }
            set { m_txdStats = value; }
        }
        private Dictionary<String, TxdStats> m_txdStats;

        /// <summary>
        /// Keyed by object guid. Each entry carries size, poly figures and an ObjectTypes tag that
        /// ExportReport counts by.
        /// </summary>
        public Dictionary<Guid, DrawableStats> GeometryStats
        {
            get { return m_geometryStats; }
            set { m_geometryStats = value; }
        }
        private Dictionary<Guid, DrawableStats> m_geometryStats;

        /// <summary>
        /// Keyed by object guid. Save writes these entries without a size attribute.
        /// </summary>
        public Dictionary<Guid, DrawableStats> CollisionStats
        {
            get { return m_collisionStats; }
            set { m_collisionStats = value; }
        }
        private Dictionary<Guid, DrawableStats> m_collisionStats;

        #endregion // Properties

        #region Constructor(s)
        /// <param name="scene"></param>
        public Stats(Scene scene)
            : base(Path.GetFileNameWithoutExtension(scene.Filename), scene)
        {
            // Starts with empty dictionaries and invalid statistics. ParseConfigurationLimits runs
            // last, and because the limits are static it may change values seen by every instance.
            this.TxdStats = new Dictionary<String, LORVIVIO.SceneXml.Statistics.TxdStats>();
            this.GeometryStats = new Dictionary<Guid, DrawableStats>();
            this.CollisionStats = new Dictionary<Guid, DrawableStats>();
            this.ValidStatistics = false;
            this.ParseConfigurationLimits();
        }
        #endregion // Constructor(s)

        #region Private Methods
        /// <summary>
        /// Parses data from the configuration file to use as the limit values
        /// </summary>
        private void ParseConfigurationLimits()
        {
            // The first call builds the configuration view and later instances reuse it.
            if (null == m_sExportConfiguration)
            {
                m_sExportConfiguration = new ConfigExportView();
            }

            float maxBoundDrawableDistanceRatio = m_sExportConfiguration.GetBoundDrawableDistanceRatio();
            // A value of zero or below leaves the current static value in force, whether that is
            // the built-in default or an earlier positive value.
            if (maxBoundDrawableDistanceRatio > 0.0f)
            {
                m_sBoundDrawableDistanceRatio = maxBoundDrawableDistanceRatio;
            }

            int drawableCountLimit = m_sExportConfiguration.GetDrawableCountLimit();
            if (drawableCountLimit > 0)
            {
                m_sDrawableCountLimit = drawableCountLimit;
            }

            int txdCountLimit = m_sExportConfiguration.GetTxdCountLimit();
            if (txdCountLimit > 0)
            {
                m_sTxdCountLimit = txdCountLimit;
            }
        }

        /// <summary>
        /// Reads one geometry element's attributes at the reader's position into a new
        /// DrawableStats. A missing attribute gives an empty name, Guid.Empty or zero. The Skip in
        /// the finally block moves the reader past the whole element even when parsing throws, so
        /// the caller's loop always advances.
        /// </summary>
        private DrawableStats ParseGeometryStat(XmlTextReader reader)
        {
            DrawableStats geometryStats = new DrawableStats("", this.Scene);
            try
            {
                String name = reader.GetAttribute("name");
                geometryStats.Name = (null != name ? name : String.Empty);
                String guid = reader.GetAttribute("guid");
                // Malformed guid text throws FormatException, which this method does not catch. It
                // leaves through the finally Skip and reaches the caller.
                geometryStats.Guid = (null != guid ? new Guid(guid) : Guid.Empty);
                String size = reader.GetAttribute("size");
                // Convert.ToUInt32 throws OverflowException for negative or too-large numbers, and
                // the catch below turns that into a log line. Attributes after the failing one
                // keep the values the new stat started with. For example, a size of "-1" leaves
                // size, polycount and polydensity unset while name and guid stay filled, and the
                // partial stat is still returned. Non-numeric text throws FormatException instead,
                // which escapes.
                geometryStats.Size = (null != size ? Convert.ToUInt32(size) : 0);
                String polycount = reader.GetAttribute("polycount");
                geometryStats.PolyCount = (null != polycount ? Convert.ToUInt32(polycount) : 0);
                String polydensity = reader.GetAttribute("polydensity");
                if (null != polydensity)
                {
                    float density = 0;
                    // TryParse uses the current culture and leaves density at 0 on text it cannot
                    // read, so a bad value becomes zero instead of an error.
                    float.TryParse(polydensity, out density);
                    geometryStats.PolyDensity = density;
                }
                else
                {
                    geometryStats.PolyDensity = 0.0f;
                }
            }
            catch (System.OverflowException ex)
            {
                Log.Log__ErrorCtx(reader.BaseURI, "Overflow error in scenexml stats parsing: {0}", ex.Message);
            }
            finally
            {
                reader.Skip();
            }
            return (geometryStats);
        }
                
        /// <summary>
        /// Same pattern as ParseGeometryStat for txd elements. The name is lower-cased so it
        /// matches the keys Generate builds.
        /// </summary>
        private TxdStats ParseTxdStat(XmlTextReader reader)
        {
            TxdStats txdStats = new TxdStats("", this.Scene);
            try
            {
                String name = reader.GetAttribute("name");
                txdStats.Name = ((null != name) ? name.ToLower() : String.Empty);
                String guid = reader.GetAttribute("guid");
                txdStats.Guid = (null != guid ? new Guid(guid) : Guid.Empty);
                String size = reader.GetAttribute("size");
                txdStats.Size = (null != size ? Convert.ToUInt32(size) : 0);
            }
            catch (System.OverflowException ex)
            {
                Log.Log__ErrorCtx(reader.BaseURI, "Overflow error in scenexml stats parsing: {0}", ex.Message);
            }
            finally
            {
                reader.Skip();
            }
            return (txdStats);
        }

        /// <summary>
        /// Expects the reader on the stats start element and leaves it past the matching end
        /// element. It recognises geos or geometries, collision_geometry and txds children, and
        /// skips any other child whole.
        /// </summary>
        private void ParseStatistics(XmlTextReader reader)
        {
            // An empty element has no end tag, so ReadStartElement consumes it and the method
            // returns without touching any dictionary.
            if (reader.IsEmptyElement)
            { 
                reader.ReadStartElement();
                return;
            }

            reader.ReadStartElement();
            // MoveToContent skips whitespace, comments and processing instructions. The loop runs
            // while the next content node is an element and stops at the parent's end tag or at
            // text.
            while (XmlNodeType.Element == reader.MoveToContent())
            {
                if (reader.Name == "geos" || reader.Name == "geometries")
                {
                    // An empty section is consumed, and continue goes back to the outer loop for
                    // the next section.
                    if (reader.IsEmptyElement)
                     {              
                        reader.ReadStartElement();
                        continue;
                    }

                    reader.ReadStartElement();
                    while (XmlNodeType.Element == reader.MoveToContent())
                    {
                        // Both element spellings are accepted for geometry entries, to match the
                        // two section names.
                        if (reader.Name == "geo" || reader.Name == "geometry")
                        {
                            DrawableStats geometryStat = this.ParseGeometryStat(reader);
                            // The entry is kept only if its guid is in the scene and the object is
                            // neither collision nor a container LOD reference; the first entry per
                            // guid wins.
                            Stats.AddStatIfDrawable(geometryStat, this.Scene, this.GeometryStats);
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }

                    // After the child loop the reader is on either text or the section's end tag.
                    // Stray text is read off first so that ReadEndElement sees the end tag.
                    if (reader.NodeType == XmlNodeType.Text)
                    {
                        reader.ReadString();
                    }
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        reader.ReadEndElement();
                    }
                }
                else if (reader.Name == "collision_geometry")
                {
                    if (reader.IsEmptyElement)
                    {
                        reader.ReadStartElement();
                        continue;
                    }

                    reader.ReadStartElement();
                    while (XmlNodeType.Element == reader.MoveToContent())
                    {
                        // Only elements named geometry count here; anything else in the section is
                        // skipped whole.
                        if (reader.Name == "geometry")
                        {
                            DrawableStats geometryStat = this.ParseGeometryStat(reader);
                            TargetObjectDef obj = this.Scene.FindObject(geometryStat.Guid);
                            // Collision entries only need to exist in the scene. Unlike
                            // AddStatIfDrawable, there is no object-type filter.
                            if (obj != null && !this.CollisionStats.ContainsKey(geometryStat.Guid))
                                this.CollisionStats.Add(geometryStat.Guid, geometryStat);
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }

                    if (reader.NodeType == XmlNodeType.Text)
                    {
                        reader.ReadString();
                    }
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        reader.ReadEndElement();
                    }
                }
                else if (reader.Name == "txds")
                {
                    if (reader.IsEmptyElement)
                    {
                        reader.ReadStartElement();
                        continue;
                    }

                    reader.ReadStartElement();
                    while (XmlNodeType.Element == reader.MoveToContent())
                    {
                        if (reader.Name == "txd")
                        {
                            TxdStats txdStat = this.ParseTxdStat(reader);
                            // Duplicate names, compared after lower-casing, keep the first entry.
                            if (!this.TxdStats.ContainsKey(txdStat.Name))
                            {
                                this.TxdStats.Add(txdStat.Name, txdStat);
                            }
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }

                    if (reader.NodeType == XmlNodeType.Text)
                    {
                        reader.ReadString();
                    }
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        reader.ReadEndElement();
                    }
                }
                else
                {
                    reader.Skip();
                }
            }

            // Same cleanup as inside each section, here for the stats element's own end tag.
            if (reader.NodeType == XmlNodeType.Text)
            {
                reader.ReadString();
            }
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Reads the three sections by XPath from the document root. ValidStatistics starts true,
        /// drops to false when any section has no nodes, and returns to true at the end if any
        /// dictionary holds entries. For example, a file with geometries but no collision or txd
        /// sections, and at least one kept geometry, ends true. If every section has nodes but no
        /// entry passes the scene check, it also stays true.
        /// </summary>
        private void ParseStats(XPathNavigator navigator)
        {
            try
            {
                this.ValidStatistics = true;

                XPathNodeIterator iter = null;
                // "geos/geo" is tried first. "geometries/geometry" is consulted only when that
                // finds nothing, so a document holding both reads only the geos entries.
                iter = navigator.Select(XPathExpression.Compile("/scene/stats/geos/geo"));
                if (0 == iter.Count)
                {
                    iter = navigator.Select(XPathExpression.Compile("/scene/stats/geometries/geometry"));
                }
                if (0 == iter.Count)
                {
                    this.ValidStatistics = false;
                }

                while (iter.MoveNext())
                {
                    XPathNavigator attrIter = iter.Current;

                    // "@*" selects every attribute of the current element. Each one is matched by
                    // name, and unknown names fall through and are ignored.
                    XPathNodeIterator attrNodeIter =
                        attrIter.Select(XPathExpression.Compile("@*"));
                    DrawableStats geometryStats = new DrawableStats("", this.Scene);
                    while (attrNodeIter.MoveNext())
                    {
                        XPathNavigator attrNavigator =
                            attrNodeIter.Current;

                        // In an untyped document attribute values report String as their
                        // ValueType. Any other type is passed over.
                        if (typeof(String) != attrNavigator.ValueType)
                            continue;

                        String value = (attrNavigator.TypedValue as String);
                        try
                        {
                            if ("name" == attrNavigator.Name)
                            {
                                geometryStats.Name = value;
                            }
                            else if ("guid" == attrNavigator.Name)
                            {
                                // A malformed guid throws FormatException, which the inner catch
                                // does not take. The outer handler logs it and ends the parse,
                                // leaving later sections unread and ValidStatistics at whatever
                                // value it had then.
                                geometryStats.Guid = new Guid(value);
                            }
                            else if ("size" == attrNavigator.Name)
                            {
                                geometryStats.Size = Convert.ToUInt32(value);
                            }
                            else if ("polycount" == attrNavigator.Name)
                            {
                                geometryStats.PolyCount = Convert.ToUInt32(value);
                            }
                            else if ("polydensity" == attrNavigator.Name)
                            {
                                float density = 0;
                                float.TryParse(value, out density);
                                geometryStats.PolyDensity = density;
                            }
                        }
                        catch (System.OverflowException ex)
                        {
                            // The try wraps one attribute, so after an overflow the loop still
                            // reads the remaining attributes; ParseGeometryStat instead stops at
                            // the first failure.
                            Log.Log__ErrorCtx(navigator.BaseURI, "Overflow error in scenexml stats parsing: {0}", ex.Message);
                        }
                    }

                    // The same drawable filter as the streaming path applies: the guid must be in
                    // the scene, the object must not be collision or a container LOD reference,
                    // and the first entry per guid wins.
                    Stats.AddStatIfDrawable(geometryStats, this.Scene, this.GeometryStats);
                }
                
                // A missing collision section alone clears ValidStatistics here, but the final
                // check can set it back.
                XPathNodeIterator collIter = navigator.Select(XPathExpression.Compile("/scene/stats/collision_geometry/geometry"));
                if (0 == collIter.Count)
                {
                    this.ValidStatistics = false;
                }

                while (collIter.MoveNext())
                {
                    XPathNavigator collNavigator = collIter.Current;

                    XPathNodeIterator collAttrNodeIter =
                        collNavigator.Select(XPathExpression.Compile("@*"));
                    DrawableStats geometryStats = new DrawableStats("", this.Scene);
                    while (collAttrNodeIter.MoveNext())
                    {
                        XPathNavigator attrNavigator =
                            collAttrNodeIter.Current;

                        if (typeof(String) != attrNavigator.ValueType)
                            continue;

                        String value = (attrNavigator.TypedValue as String);
                        try
                        {
                            if ("name" == attrNavigator.Name)
                            {
                                geometryStats.Name = value;
                            }
                            else if ("guid" == attrNavigator.Name)
                            {
                                geometryStats.Guid = new Guid(value);
                            }
                            else if ("size" == attrNavigator.Name)
                            {
                                geometryStats.Size = Convert.ToUInt32(value);
                            }
                            else if ("polycount" == attrNavigator.Name)
                            {
                                geometryStats.PolyCount = Convert.ToUInt32(value);
                            }
                            else if ("polydensity" == attrNavigator.Name)
                            {
                                float density = 0;
                                float.TryParse(value, out density);
                                geometryStats.PolyDensity = density;
                            }
                        }
                        catch (System.OverflowException ex)
                        {
                            Log.Log__ErrorCtx(navigator.BaseURI, "Overflow error in scenexml stats parsing: {0}", ex.Message);
                        }
                    }

                    // Collision entries need only a matching scene object, and the first per guid
                    // is kept.
                    TargetObjectDef obj = this.Scene.FindObject(geometryStats.Guid);
                    if (obj != null && !this.CollisionStats.ContainsKey(geometryStats.Guid))
                        this.CollisionStats.Add(geometryStats.Guid, geometryStats);
                }

                XPathNodeIterator txdIter =
                    navigator.Select(XPathExpression.Compile("/scene/stats/txds/txd"));
                if (0 == txdIter.Count)
                {
                    this.ValidStatistics = false;
                }

                while (txdIter.MoveNext())
                {
                    XPathNavigator txdNavigator = txdIter.Current;

                    XPathNodeIterator attrNodeIter =
                        txdNavigator.Select(XPathExpression.Compile("@*"));
                    TxdStats txdStats = new TxdStats("", this.Scene);
                    while (attrNodeIter.MoveNext())
                    {
                        XPathNavigator attrNavigator = attrNodeIter.Current;
                        if (typeof(String) != attrNavigator.ValueType)
                            continue;

                        String value = (attrNavigator.TypedValue as String);
                        // Txd attributes have no per-attribute catch, so an overflow in size also
                        // reaches the outer handler and ends the parse. Names keep their written
                        // case here, unlike ParseTxdStat.
                        if ("name" == attrNavigator.Name)
                        {
                            txdStats.Name = value;
                        }
                        else if ("size" == attrNavigator.Name)
                        {
                            txdStats.Size = Convert.ToUInt32(value);
                        }
                        else if ("guid" == attrNavigator.Name)
                        {
                            txdStats.Guid = new Guid(value);
                        }
                    }
                    
                    if (!this.TxdStats.ContainsKey(txdStats.Name))
                    {
                        this.TxdStats.Add(txdStats.Name, txdStats);
                    }
                }

                // If we have any stats then assume we have some valid ones
                if (this.TxdStats.Count > 0 || this.GeometryStats.Count > 0 || this.CollisionStats.Count > 0)
                {
                    // Entries already in the dictionaries before this call also count toward this
                    // result.
                    this.ValidStatistics = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception ends up here, and entries added before it stay in the
                // dictionaries.
                Log.Log__Exception(ex, "Unhandled exception parsing XML stats.");
                return;
            }
        }

        /// <summary>
        /// Reads geometry and collision the same way ParseStats does, but ignores txds and never
        /// changes ValidStatistics. It runs before Generate, so sizes found on disk replace the
        /// parsed ones.
        /// </summary>
        private void ParseStatsForExport(XPathNavigator navigator)
        {
            try
            {
                XPathNodeIterator iter = null;
                // Same preference as ParseStats: geos/geo first, geometries/geometry only when the
                // first finds no nodes.
                iter = navigator.Select(XPathExpression.Compile("/scene/stats/geos/geo"));
                // Support for alternatives (so we can go back to dcc exports optionally)
                if (0 == iter.Count)
                {
                    iter = navigator.Select(XPathExpression.Compile("/scene/stats/geometries/geometry"));
                }

                while (iter.MoveNext())
                {
                    XPathNavigator attrIter = iter.Current;

                    XPathNodeIterator attrNodeIter = attrIter.Select(XPathExpression.Compile("@*"));
                    DrawableStats geometryStats = new DrawableStats("", this.Scene);
                    while (attrNodeIter.MoveNext())
                    {
                        XPathNavigator attrNavigator =
                            attrNodeIter.Current;

                        if (typeof(String) != attrNavigator.ValueType)
                            continue;

                        String value = (attrNavigator.TypedValue as String);
                        try
                        {
                            if ("name" == attrNavigator.Name)
                            {
                                geometryStats.Name = value;
                            }
                            else if ("guid" == attrNavigator.Name)
                            {
                                geometryStats.Guid = new Guid(value);
                            }
                            else if ("size" == attrNavigator.Name)
                            {
                                geometryStats.Size = Convert.ToUInt32(value);
                            }
                            else if ("polycount" == attrNavigator.Name)
                            {
                                geometryStats.PolyCount = Convert.ToUInt32(value);
                            }
                            else if ("polydensity" == attrNavigator.Name)
                            {
                                float density = 0;
                                float.TryParse(value, out density);
                                geometryStats.PolyDensity = density;
                            }
                        }
                        catch (System.OverflowException ex)
                        {
                            Log.Log__ErrorCtx(navigator.BaseURI, "Overflow error in scenexml stats parsing: {0}", ex.Message);
                        }
                    }
                    // Drawable entries here go through the same scene and type filter as the other
                    // loaders.
                    Stats.AddStatIfDrawable(geometryStats, this.Scene, this.GeometryStats);
                }

                // The collision loop has no per-attribute catch, so an overflow or bad guid goes
                // to the outer handler and ends the parse.
                XPathNodeIterator collIter = navigator.Select(XPathExpression.Compile("/scene/stats/collision_geometry/geometry"));
                while (collIter.MoveNext())
                {
                    XPathNavigator collNavigator = collIter.Current;

                    XPathNodeIterator collAttrNodeIter = collNavigator.Select(XPathExpression.Compile("@*"));
                    DrawableStats geometryStats = new DrawableStats("", this.Scene);
                    while (collAttrNodeIter.MoveNext())
                    {
                        XPathNavigator attrNavigator = collAttrNodeIter.Current;

                        if (typeof(String) != attrNavigator.ValueType)
                            continue;

                        String value = (attrNavigator.TypedValue as String);
                        if ("name" == attrNavigator.Name)
                        {
                            geometryStats.Name = value;
                        }
                        else if ("guid" == attrNavigator.Name)
                        {
                            geometryStats.Guid = new Guid(value);
                        }
                        else if ("size" == attrNavigator.Name)
                        {
                            geometryStats.Size = Convert.ToUInt32(value);
                        }
                        else if ("polycount" == attrNavigator.Name)
                        {
                            geometryStats.PolyCount = Convert.ToUInt32(value);
                        }
                        else if ("polydensity" == attrNavigator.Name)
                        {
                            float density = 0;
                            float.TryParse(value, out density);
                            geometryStats.PolyDensity = density;
                        }
                    }

                    // Only a matching scene object is required, and the first collision entry per
                    // guid is kept.
                    TargetObjectDef obj = this.Scene.FindObject(geometryStats.Guid);
                    if (obj != null && !this.CollisionStats.ContainsKey(geometryStats.Guid))
                        this.CollisionStats.Add(geometryStats.Guid, geometryStats);
                }
            }
            catch (Exception ex)
            {
                // Entries gathered before the exception stay, and Generate still runs after this
                // method returns.
                Log.Log__Exception(ex, "Unhandled exception parsing stats.");
                return;
            }
        }

        /// <param name="filename"></param>
        private void LoadForExport(String filename)
        {
            XmlDocument document = new XmlDocument();
            // With no resolver set, external DTDs and entities are not fetched while the file
            // loads.
            document.XmlResolver = null;
            try
            {
                // An XmlException is logged instead of thrown, and ParseStatsForExport still runs
                // on the document. Other exceptions, such as a missing file, are not caught and
                // leave the method.
                document.Load(filename);
            }
            catch (XmlException ex)
            {
                Log.Log__Exception(ex, "XML parse exception");
            }

            ParseStatsForExport(document.CreateNavigator()); //select nodes from the ROOT navigator.
        }

        /// <param name="document"></param>
        private void Load(XmlDocument document)
        {
            ParseStats(document.CreateNavigator()); //select nodes from the ROOT navigator.
        }

        /// <param name="reader"></param>
        private void Load(XmlTextReader reader)
        {
            this.ParseStatistics(reader);
        }
        
        /// <param name="filename"></param>
        /// <param name="mapStream"></param>
        private void Generate(String filename, String mapStream)
        {
            // Walks every scene object depth-first and fills entries from the scene and from
            // archive files under mapStream. Entries that already exist keep their parsed fields
            // except Type and Size, which this pass overwrites when it has a value for them.
            String statsPath = mapStream;
            foreach (TargetObjectDef obj in this.Scene.Walk(Scene.WalkMode.DepthFirst))
            {
                // Non-objects, MiloTri objects and container LOD reference objects never reach the
                // size logic. Of those, only collision objects and MiloTri objects get entries.
                if (!obj.IsObject() || obj.IsMiloTri() || obj.IsContainerLODRefObject())
                {
                    if (obj.IsCollision())
                    {
                        if (!this.CollisionStats.ContainsKey(obj.Guid))
                        {
                            // This placeholder carries only the name, with no size or poly data;
                            // Save later writes it like any other collision entry.
                            DrawableStats geometryStat = new DrawableStats(obj.Name, this.Scene);
                            this.CollisionStats.Add(obj.Guid, geometryStat);
                        }
                    }
                    else if (obj.IsMiloTri())
                    {
                        if (!this.GeometryStats.ContainsKey(obj.Guid))
                        {
                            DrawableStats geometryStat = new DrawableStats(obj.Name, this.Scene);
                            // This tag makes ExportReport count the entry as an interior
                            // reference, not as a drawable.
                            geometryStat.Type = ObjectTypes.InteriorReference;
                            this.GeometryStats.Add(obj.Guid, geometryStat);
                        }
                        else
                        {
                            this.GeometryStats[obj.Guid].Type = ObjectTypes.InteriorReference;
                        }
                    }

                    continue;
                }

                ObjectTypes itype = ObjectTypes.Unknown;
                // Every kind of reference becomes Reference and everything else becomes Object.
                // Only Object entries count toward the drawable count limit.
                if (obj.IsInternalRef() || obj.IsRefObject() || obj.IsXRef() || obj.IsRefInternalObject())
                {
                    itype = ObjectTypes.Reference;
                }
                else
                {
                    itype = ObjectTypes.Object;
                }

				if (!obj.DontExport())
				{
					// Type is set here only on an entry that already exists. Entries created
					// further down in the LOD-folder branch get no Type from this pass.
					if (this.GeometryStats.ContainsKey(obj.Guid))
					{
						this.GeometryStats[obj.Guid].Type = itype;
					}

					// For example, statsPath "out\block" and object "rock01" give
					// "out\block\rock01.idr.zip", or "out\block\rock01.ift.zip" when the object is
					// a fragment.
					String path = String.Format("{0}\\{1}.idr.zip", statsPath, obj.Name);
					if (obj.IsFragment())
					{
						path = String.Format("{0}\\{1}.ift.zip", statsPath, obj.Name);
					}

					FileInfo fi = new FileInfo(path);
					if (fi.Exists)
					{
						if (!this.GeometryStats.ContainsKey(obj.Guid))
						{
							DrawableStats geometryStats = new DrawableStats(obj.Name, this.Scene);
							geometryStats.Type = itype;
							this.GeometryStats.Add(obj.Guid, geometryStats);
						}

						// The on-disk length, cast to uint, replaces any size parsed from XML.
						this.GeometryStats[obj.Guid].Size = (uint)fi.Length;
					}
					else if (obj.HasLODChildren())
					{
						// Quick hack, lets see if the folder exists
						String folder = (statsPath + "\\" + obj.Name);
						// An object with no archive but with LOD children is sized by summing the
						// top-level files in a folder named after it; files of 1,000 and 2,500
						// bytes give 3,500. If that folder is missing, the entry is left as it
						// was.
						if (Directory.Exists(folder))
						{
							String[] files = Directory.GetFiles(folder, "*.*", SearchOption.TopDirectoryOnly);
							uint size = 0;
							foreach (String file in files)
							{
								fi = new FileInfo(file);
								if (fi.Exists)
								{
									size += (uint)fi.Length;
								}
							}

							if (!this.GeometryStats.ContainsKey(obj.Guid))
							{
								DrawableStats geometryStats = new DrawableStats(obj.Name, this.Scene);
								this.GeometryStats.Add(obj.Guid, geometryStats);
							}

							this.GeometryStats[obj.Guid].Size = size;
						}
					}

					// Each exporting object that names a txd adds one to that txd's usage count.
					if (obj.Attributes.ContainsKey(AttrNames.OBJ_TXD))
					{
						String txd = obj.GetAttribute(AttrNames.OBJ_TXD, AttrDefaults.OBJ_TXD);
						// The name is lower-cased so the key matches the names ParseTxdStat
						// stores.
						txd = txd.ToLower();
						String txdPath = String.Format("{0}\\{1}.itd.zip", statsPath, txd);
						if (this.TxdStats.ContainsKey(txd))
						{
							this.TxdStats[txd].Usage += 1;
							// A size of zero is treated as not yet known, so the archive file is
							// looked up again.
							if (0 == this.TxdStats[txd].Size)
							{
								// Maybe we have the files now though?
								fi = new FileInfo(txdPath);
								if (fi.Exists)
								{
									this.TxdStats[txd].Size = (uint)fi.Length;
								}
							}
						}
						else
						{
							fi = new FileInfo(txdPath);

							// A missing archive gives size 0, which lets a later object using the
							// same txd try the lookup again.
							int fileSize = 0;
							if (fi.Exists)
								fileSize = (int)fi.Length;

							TxdStats txdStat = new TxdStats(txd, this.Scene);
							txdStat.Usage = 1;
							txdStat.Size = (uint)fileSize;
							this.TxdStats.Add(txd, txdStat);
						}
					}
				}
				else
				{
					// Dont export, but never.. add
					if (!this.GeometryStats.ContainsKey(obj.Guid))
					{
						// Objects that are not exported are still recorded, with size 0 so they
						// add nothing to the report totals.
						DrawableStats geometryStats = new DrawableStats(obj.Name, this.Scene);
						this.GeometryStats.Add(obj.Guid, geometryStats);
					}

					// Just leave the size as 'nill'
					this.GeometryStats[obj.Guid].Size = 0;
				}
            }
        }

        /// <param name="node"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        private static void SetAttribute(ref XmlNode node, String name, Object value)
        {
            // Builds the attribute from s_document, so this works only after Save has assigned it.
            // The value is formatted with String.Format, so numbers follow the current culture,
            // and SetNamedItem replaces any attribute with the same name.
            XmlNode attr = s_document.CreateAttribute(name);
            attr.Value = String.Format("{0}", value);
            node.Attributes.SetNamedItem(attr);
        }

        /// <summary>
        /// Adds the statistic to the geometry stats if its a valid drawable (not a collision object, etc)
        /// </summary>
        /// <param name="stat"></param>
        private static void AddStatIfDrawable(DrawableStats stat, Scene scene, Dictionary<Guid, DrawableStats> geometryStats)
        {
            // Rejects a guid that is not in the scene, collision objects, container LOD reference
            // objects and guids already present.
            TargetObjectDef obj = scene.FindObject(stat.Guid);
            if (obj != null && !obj.IsCollision() && !obj.IsContainerLODRefObject() && !geometryStats.ContainsKey(stat.Guid))
            {
                geometryStats.Add(stat.Guid, stat);
            }
        }

        /// <param name="bytes"></param>
        private String PrettyByteText(int bytes)
        {
            // Thresholds are 1 KiB and 1 MiB, and shifts truncate: 1,536 gives "1 Kbyte(s)". For
            // 1,572,864 the whole part is 1 and the fraction 524,288, giving "1.5 Mbyte(s)". For
            // 3,145,728 there is no fraction, so it gives "3 Mbyte(s)".
            if (bytes < (1 << 10))
            {
                return String.Format("{0} byte(s)", bytes);
            }
            if (bytes < (1 << 20))
            {
                return String.Format("{0} Kbyte(s)", (bytes >> 10));
            }
            int whole = bytes >> 20;
            int divisor = (1 << 20);
            int fraction = bytes - whole * divisor;
            if (fraction > 0)
            {
                return String.Format("{0} Mbyte(s)", ((double)bytes / divisor).ToString("F1"));
            }
            return String.Format("{0} Mbyte(s)", (bytes >> 20));
        }
        #endregion // Private Methods

        #region Public Methods
        /// <param name="filename"></param>
        /// <param name="mapStream"></param>
        public void CreateStatistics(String filename, String mapStream)
        {
            // Parsing comes first so that Generate's disk sizes and types overwrite what the file
            // held.
            LoadForExport(filename);
            Generate(filename, mapStream);
        }

        /// <param name="document"></param>
        public void LoadStatistics(XmlDocument document)
        {
            Load(document);
        }

        /// <param name="reader"></param>
        public void LoadStatistics(XmlTextReader reader)
        {
            Load(reader);
        }

        /// <param name="filename"></param>
        public void Save(String filename)
        {
            // Loads the existing file and writes the stats back into that same file. If there is
            // no scene element, the method returns without saving anything.
            s_document = new XmlDocument();
            s_document.XmlResolver = null;
            s_document.Load(filename);

            XmlNode root = s_document.DocumentElement;
            XmlNode sceneNode = root.SelectSingleNode("/scene");
            if (null == sceneNode)
                return;

            // A missing stats element or section is created empty, so Save also works on a file
            // that has no stats yet.
            XmlNode statsNode = sceneNode.SelectSingleNode("stats");
            if (null == statsNode)
            {
                statsNode = s_document.CreateElement("stats");
                sceneNode.AppendChild(statsNode);
            }

            XmlNode geometriesNode = statsNode.SelectSingleNode("geometries");
            if (null == geometriesNode)
            {
                geometriesNode = s_document.CreateElement("geometries");
                statsNode.AppendChild(geometriesNode);
            }
            // RemoveAll clears the section's children and attributes, so each save rebuilds the
            // section entirely from the dictionary.
            geometriesNode.RemoveAll();

            foreach (KeyValuePair<Guid, DrawableStats> geometryKVP in this.GeometryStats)
            {
                XmlNode geometryNode = s_document.CreateElement("geometry");
                // Guids are written in upper case; the Guid constructor reads either case back.
                SetAttribute(ref geometryNode, "guid", geometryKVP.Key.ToString().ToUpper());
                SetAttribute(ref geometryNode, "name", geometryKVP.Value.Name);
                SetAttribute(ref geometryNode, "polycount", geometryKVP.Value.PolyCount);
                SetAttribute(ref geometryNode, "polydensity", geometryKVP.Value.PolyDensity);
                SetAttribute(ref geometryNode, "size", geometryKVP.Value.Size);
                geometriesNode.AppendChild(geometryNode);
            }

            XmlNode collisionsNode = statsNode.SelectSingleNode("collision_geometry");
            if (null == collisionsNode)
            {
                collisionsNode = s_document.CreateElement("collision_geometry");
                statsNode.AppendChild(collisionsNode);
            }
            collisionsNode.RemoveAll();
            // Collision entries are written without a size attribute.
            foreach (KeyValuePair<Guid, DrawableStats> geometryKVP in this.CollisionStats)
            {
                XmlNode geometryNode = s_document.CreateElement("geometry");
                SetAttribute(ref geometryNode, "guid", geometryKVP.Key.ToString().ToUpper());
                SetAttribute(ref geometryNode, "name", geometryKVP.Value.Name);
                SetAttribute(ref geometryNode, "polycount", geometryKVP.Value.PolyCount);
                SetAttribute(ref geometryNode, "polydensity", geometryKVP.Value.PolyDensity);
                collisionsNode.AppendChild(geometryNode);
            }

            XmlNode txdsNode = statsNode.SelectSingleNode("txds");
            if (null == txdsNode)
            {
                txdsNode = s_document.CreateElement("txds");
                statsNode.AppendChild(txdsNode);
            }
            txdsNode.RemoveAll();
            foreach (TxdStats txdStat in this.TxdStats.Values)
            {
                XmlNode txdNode = s_document.CreateElement("txd");

                // Fixes the nasty Guid issue....
                var txdGuid = Guid.NewGuid();
                // Each save writes a newly generated guid for each txd, so txd guids differ
                // between saves. Readers key txds by name, so lookups do not depend on them.
                String guid = txdGuid.ToString().ToUpper();

                SetAttribute(ref txdNode, "guid", guid);
                SetAttribute(ref txdNode, "name", txdStat.Name);
                SetAttribute(ref txdNode, "size", txdStat.Size);
                txdsNode.AppendChild(txdNode);
            }

            s_document.Save(filename);
        }

        /// <summary>
        /// HT_EXPORT_REPORT [2012]
        /// </summary>
        /// <param name="rootpath"></param>
        public void ExportReport(String rootpath)
        {
            // The report goes into the parent of rootpath as Name plus ".html"; for example,
            // rootpath "out\block" puts it in "out".
            String reportpath = Directory.GetParent(rootpath).FullName;
            String filename = Path.Combine(reportpath, Name) + ".html";
            // Sizes are summed as long so that many uint values cannot overflow the total.
            long txdStatSize = this.TxdStats.Values.Sum(txdStat => (long)txdStat.Size);
            long geoStatSize = this.GeometryStats.Values.Sum(geoStat => (long)geoStat.Size);

            long izipfile_total = 0;
            long statsTotal = txdStatSize + geoStatSize;
            if (Directory.Exists(rootpath))
            {
                // Only *.ibn.zip archives at the top level of rootpath are summed. The report
                // prints this total as the collision size.
                String[] files = Directory.GetFiles(rootpath, "*.ibn.zip", SearchOption.TopDirectoryOnly);
                foreach (String file in files)
                {
                    if (File.Exists(file))
                    {
                        FileInfo fileinfo = new FileInfo(file);
                        izipfile_total += fileinfo.Length;
                    }
                }
            }
            else
            {
                Log.Log__Warning("Map root export path {0} does not exist.  Statistics report will be incorrect.", rootpath);
            }

            // Only entries typed Object count as drawables. References and interior references are
            // counted separately, while polys are summed over all entries.
            int drawableCount = this.GeometryStats.Values.Count(geoStat => geoStat.Type == ObjectTypes.Object);
            long objectPolyTotal = this.GeometryStats.Values.Sum(geoStat => (long)geoStat.PolyCount);
            int referenceCount = this.GeometryStats.Values.Count(geoStat => geoStat.Type == ObjectTypes.Reference);
            int interiorCount = this.GeometryStats.Values.Count(geoStat => geoStat.Type == ObjectTypes.InteriorReference);
            int collisionCount = this.CollisionStats.Values.Count;
            long collisionPolyTotal = this.CollisionStats.Values.Sum(collStat => (long)collStat.PolyCount);

            Dictionary<TargetObjectDef, float> hugeLODs = new Dictionary<TargetObjectDef, float>();

            LimitState drawablelimit = LimitState.Fine;
            foreach (KeyValuePair<Guid, DrawableStats> pair in this.GeometryStats)
            {
                // The first entry above the soft limit moves Fine to Over. Once the state is no
                // longer Fine, an entry above the hard limit sets Maxed.
                if (pair.Value.Size > m_sDrawableByteLimit && drawablelimit == LimitState.Fine)
                {
                    drawablelimit = LimitState.Over;
                }
                else if (pair.Value.Size > m_sDrawableByteMaxLimit)
                {
                    drawablelimit = LimitState.Maxed;
                }

                // Each geometry key comes either from the scene walk or passed a FindObject check
                // when it was loaded.
                TargetObjectDef obj = this.Scene.FindObject(pair.Key);
                float lodDistance = obj.GetAttribute(AttrNames.OBJ_LOD_DISTANCE,
                    AttrDefaults.OBJ_LOD_DISTANCE);
                // Half the local bounding-box diagonal serves as the bounding-sphere radius; half
                // extents of (3, 4, 0) give 5.
                Vector3f halfExtents = (obj.LocalBoundingBox.Max - obj.LocalBoundingBox.Centre());
                float boundSphereDistance = (float)halfExtents.Magnitude();

                // With radius 5 and LOD distance 80 the ratio is 16. That is above 10, so the
                // suggested distance is 10 × 5 = 50. Each object is recorded once.
                float lodToSphereRatio = lodDistance / boundSphereDistance;
                if (lodToSphereRatio > m_sBoundDrawableDistanceRatio && !hugeLODs.ContainsKey(obj))
                {
                    float suggestedLod = (m_sBoundDrawableDistanceRatio * boundSphereDistance);
                    hugeLODs.Add(obj, suggestedLod);
                }
            }

            LimitState texturelimit = LimitState.Fine;
            foreach (KeyValuePair<String, TxdStats> pair in this.TxdStats)
            {
                if (pair.Value.Size > m_sTxdByteLimit && texturelimit == LimitState.Fine)
                    texturelimit = LimitState.Over;
                else if (pair.Value.Size > m_sTxdByteMaxLimit)
                    texturelimit = LimitState.Maxed;
            }

            // The writer replaces any existing report, and the finally block disposes it even if
            // rendering throws.
            StreamWriter s = new StreamWriter(filename);
            try
            {
                // The tools-root environment variable forms the image URLs. If it is unset,
                // String.Format puts an empty string in its place.
                String toolsPath = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
                HtmlTextWriter text = new HtmlTextWriter(s);
                text.RenderBeginTag(HtmlTextWriterTag.Html);

                // Head and Title render.
                text.RenderBeginTag(HtmlTextWriterTag.Head);
                {
                    text.RenderBeginTag(HtmlTextWriterTag.Title);
                    text.Write(String.Format("Solvitra Map Export Report: {0}", Path.GetFileNameWithoutExtension(this.Scene.Filename)));
                    text.RenderEndTag();
                }

                // CSS Style render
                {
                    // Style attributes queued here are taken by the next RenderBeginTag, which is
                    // the body tag. They therefore render as the body's inline style, and the
                    // style element itself stays empty.
                    text.AddAttribute(HtmlTextWriterAttribute.Type, "text/css");
                    text.RenderBeginTag(HtmlTextWriterTag.Style);

                    text.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, "lightgray");
                    text.AddStyleAttribute(HtmlTextWriterStyle.BackgroundImage,
                        String.Format("url('file://{0}/dcc/current/max2012/UI/RsImages/Jalnelin_logo_bw_keyline.png') no-repeat fixed;", toolsPath));
                    text.AddStyleAttribute(HtmlTextWriterStyle.FontFamily, "'Helvetica', sans-serif");
                    text.RenderEndTag();
                }

                text.RenderEndTag(); // </head>

                // Body Section
                text.RenderBeginTag(HtmlTextWriterTag.Body);
                {
                    // Generate body strings
                    String drawablesStr = String.Format("{0} drawable(s), {1} polys using {2}", drawableCount, objectPolyTotal, PrettyByteText((int)geoStatSize));
                    // The collision line reports the ibn archive total gathered above, not a sum
                    // over collision entries.
                    String txdsStr = String.Format("{0} txd(s) using {1}", this.TxdStats.Count, PrettyByteText((int)txdStatSize));
                    String collisionPrimStr = String.Format("{0} collision meshes/primitives, {1} polys using {2}", collisionCount, collisionPolyTotal, PrettyByteText((int)izipfile_total));
                    String referencesStr = String.Format("{0} reference(s)", referenceCount);
                    String interiorReferences = String.Format("{0} interior reference(s)", interiorCount);
                    String dawableAndtexturesStr = String.Format("txds and drawables using {0}", PrettyByteText((int)statsTotal));

                    // Write h1 block
                    text.RenderBeginTag(HtmlTextWriterTag.H1);
                    text.Write(String.Format("Export summary for {0}", this.Name));
                    text.RenderEndTag();

                    // Write <ul> summary list
                    text.RenderBeginTag(HtmlTextWriterTag.Ul);

                    AddSummaryListEntry(text, drawablesStr);
                    AddSummaryListEntry(text, txdsStr);
                    AddSummaryListEntry(text, collisionPrimStr);
                    AddSummaryListEntry(text, referencesStr);
                    AddSummaryListEntry(text, interiorReferences);
                    AddSummaryListEntry(text, dawableAndtexturesStr);
                    
                    text.RenderEndTag(); // </ul>

                    // Advice </h1>
                    text.RenderBeginTag(HtmlTextWriterTag.H1);
                    text.Write("Advice");
                    text.RenderEndTag();

                    // Advice <p>
                    text.RenderBeginTag(HtmlTextWriterTag.P);
                    text.Write("Any help that can be given to improve the container will be listed here.");
                    text.RenderEndTag();

                    // Advice <ul>
                    text.RenderBeginTag(HtmlTextWriterTag.Ul);

                    // The two total checks are independent, so a total above the hard limit
                    // produces both lines.
                    if (statsTotal > m_sByteLimit)
                    {
                        AddSummaryListEntry(text, String.Format("Your block is using {0} for your models and txds (discounting xrefs). An average to aim for would be closer to {1}", PrettyByteText((int)statsTotal), PrettyByteText(m_sByteLimit)));
                    }
                    if (statsTotal > m_sByteMaxLimit)
                    {
                        AddSummaryListEntry(text, String.Format("You REALLY need to fix the memory usage before your next checkin or you'll be killing the streaming in the game", PrettyByteText((int)statsTotal), PrettyByteText(m_sByteLimit)));
                    }
                    // Count limits are strict: exactly the limit adds no line.
                    if (drawableCount > m_sDrawableCountLimit)
                    {
                        AddSummaryListEntry(text, String.Format("You have {0} drawable objects when it should be below {1}", drawableCount, m_sDrawableCountLimit));
                    }
                    if (this.TxdStats.Count > m_sTxdCountLimit)
                    {
                        AddSummaryListEntry(text, String.Format("You have {0} txds when it should be below {1}", this.TxdStats.Count, m_sTxdCountLimit));
                    }
                    if (drawablelimit != LimitState.Fine)
                    {
                        String str = String.Format("You have the following exported drawables that are over {0} this will REALLY hurt the memory and streaming, please fix them:", PrettyByteText(m_sDrawableByteLimit));
                        AddSummaryListEntry(text, str);

                        if (drawablelimit == LimitState.Maxed)
                        {
                            str = String.Format("(NO REALLY SOME ARE > {0} FIX THEM NOW BEFORE CHECKIN)", PrettyByteText(m_sDrawableByteMaxLimit));
                            AddSummaryListEntry(text, str);
                        }
                    }
                    
                    // Every drawable above the soft limit is listed, whatever state the scan
                    // reached.
                    foreach (KeyValuePair<Guid, DrawableStats> pair in this.GeometryStats)
                    {
                        if (pair.Value.Size > m_sDrawableByteLimit)
                        {
                            String line = String.Format("{0} is {1}", pair.Value.Name, PrettyByteText((int)pair.Value.Size));
                            AddSummaryListEntry(text, line);
                        }
                    }

                    if (texturelimit != LimitState.Fine)
                    {
                        String str = String.Format("You have the following exported texture dictionaries that are over {0} this will REALLY hurt the memory and streaming, please fix them:", PrettyByteText(m_sTxdByteLimit));
                        AddSummaryListEntry(text, str);

                        if (texturelimit == LimitState.Maxed)
                        {
                            str = String.Format("(NO REALLY SOME ARE > {0} FIX THEM NOW BEFORE CHECKIN)", PrettyByteText(m_sTxdByteMaxLimit));
                            AddSummaryListEntry(text, str);
                        }
                    }

                    // Only txds above the hard limit are listed by name, although the heading
                    // above appears for any txd above the soft limit.
                    foreach (KeyValuePair<String, TxdStats> pair in this.TxdStats)
                    {
                        if (pair.Value.Size > m_sTxdByteMaxLimit)
                        {
                            String line = String.Format("{0} is {1}", pair.Value.Name, PrettyByteText((int)pair.Value.Size));
                            AddSummaryListEntry(text, line);
                        }
                    }

                    if (hugeLODs.Count > 0)
                    {
                        String str = String.Format("You have {0} objects whose LOD distances are too large for the size of the object.  You may want to lower these draw distances.", hugeLODs.Count);
                        AddSummaryListEntry(text, str);

                        foreach (KeyValuePair<TargetObjectDef, float> pair in hugeLODs)
                        {
                            // Subtracting 0.5 and then rounding, which uses round-half-to-even,
                            // gives 50.3 → 49.8 → 50 and 47.5 → 47.0 → 47.
                            float roundedValue = (float)(Math.Round(pair.Value - 0.5f));
                            str = String.Format("{0}'s LOD distance should be reduced to {1}.", pair.Key.Name, roundedValue);
                            AddSummaryListEntry(text, str);
                        }
                    }


                    text.RenderEndTag(); // </ul>
                }
                text.RenderEndTag();
            }
            finally
            {
                s.Dispose();
            }
        }

        /// <param name="writer"></param>
        /// <param name="entry"></param>
        private void AddSummaryListEntry(HtmlTextWriter writer, String entry)
        {
            // The style attribute is queued and consumed by the li tag that follows, so each item
            // gets its own bullet image.
            String toolsPath = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            writer.AddAttribute(HtmlTextWriterAttribute.Style,
                String.Format("list-style-image: url('file://{0}/dcc/current/max2012/UI/RsImages/StarBullet.png')", toolsPath));
            writer.RenderBeginTag(HtmlTextWriterTag.Li);
            writer.Write(entry);
            writer.RenderEndTag();
        }
        #endregion // Public Methods
    } // Stats
} // LORVIVIO.SceneXml.Statistics
