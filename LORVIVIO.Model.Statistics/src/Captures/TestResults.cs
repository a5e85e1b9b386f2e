/*
 * Builds the full result set for one test from an XML item. It holds the test name; single fps,
 * frame time, script memory and ped-and-vehicle results; and collections of GPU, CPU, memory,
 * streaming memory, draw list and thread results. The XML constructor first runs the parameterless
 * one to create the empty collections, then Parse reads each known child in a fixed order. Every
 * section is parsed inside its own try block, and list sections wrap each item separately, so one
 * bad item is reported through Log.Log__Exception and skipped while the rest still load. A missing
 * section leaves its single result null or its collection empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Model.Statistics.Captures
{
    [System.Runtime.Serialization.DataContract]
    public class TestResults
    {
        #region Properties
        [System.Runtime.Serialization.DataMember]
        public string Name { get; private set; }

        [System.Runtime.Serialization.DataMember]
        public FpsResult FpsResult { get; set; }

        [System.Runtime.Serialization.DataMember]
        public FrametimeResult FrametimeResult { get; set; }

        /// <summary>
        /// These collection properties have private setters but stay mutable: callers can add or
        /// remove items, but they cannot swap the collection object itself.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public ICollection<GpuResult> GpuResults { get; private set; }

        [System.Runtime.Serialization.DataMember]
        public ICollection<CpuResult> CpuResults { get; private set; }

        [System.Runtime.Serialization.DataMember]
        public ICollection<MemoryResult> MemoryResults { get; private set; }

        [System.Runtime.Serialization.DataMember]
        public ICollection<StreamingMemoryResult> StreamingMemoryResults { get; private set; }

        [System.Runtime.Serialization.DataMember]
        public ICollection<DrawListResult> DrawListResults { get; private set; }

        [System.Runtime.Serialization.DataMember]
        public ICollection<ThreadResult> ThreadResults { get; private set; }

        [System.Runtime.Serialization.DataMember]
        public ScriptMemResult ScriptMemResult { get; set; }

        [System.Runtime.Serialization.DataMember]
        public PedAndVehicleResult PedAndVehicleResult { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Each collection starts as an empty Collection&lt;T&gt;, so a test with no result
        /// sections still exposes empty collections rather than null.
        /// </summary>
        public TestResults()
        {
            this.GpuResults = new Collection<GpuResult>();
            this.CpuResults = new Collection<CpuResult>();
            this.MemoryResults = new Collection<MemoryResult>();
            this.StreamingMemoryResults = new Collection<StreamingMemoryResult>();
            this.DrawListResults = new Collection<DrawListResult>();
            this.ThreadResults = new Collection<ThreadResult>();
        }

        /// <summary>
        /// Chaining to this() is required, because Parse adds straight into the collections and
        /// would throw NullReferenceException if they had not been created first.
        /// </summary>
        public TestResults(XElement element)
            : this()
        {
            this.Parse(element);
        }
        #endregion // Constructor(s)

        #region Private Methods
        private void Parse(XElement testElement)
        {
            // The name is read before anything else so that every later failure message can
            // include it. If the test has no name element, Name stays null and the messages show
            // an empty name.
            XElement nameElement = testElement.Element("name");
            if (nameElement != null)
            {
                Name = nameElement.Value;
            }

            XElement fpsResultElement = testElement.Element("fpsResult");
            if (fpsResultElement != null)
            {
                // A failure here is logged and swallowed, leaving FpsResult null, and parsing
                // moves on to the next section.
                try
                {
                    this.FpsResult = LORVIVIO.Model.Statistics.Captures.FpsResult.CreateFromElement(fpsResultElement);
                }
                catch (Exception e)
                {
                    Log.Log__Exception(e, "Failed to create FpsResult {0}.", this.Name);
                }
            }

            // The frame time data is read from the element msPFResult, not from an element named
            // after the property.
            XElement frametimeResultElement = testElement.Element("msPFResult");
            if (frametimeResultElement != null)
            {
                try
                {
                    this.FrametimeResult = LORVIVIO.Model.Statistics.Captures.FrametimeResult.CreateFromElement(frametimeResultElement);
                }
                catch (Exception e)
                {
                    Log.Log__Exception(e, "Failed to create FrametimeResult for {0}.", this.Name);
                }
            }

            XElement gpuResults = testElement.Element("gpuResults");
            if (gpuResults != null)
            {
                // Only children named Item are read; any other child of gpuResults is ignored.
                foreach (XElement gpuElements in gpuResults.Elements("Item"))
                {
                    // The try block wraps each item, not the whole loop. If the third of five
                    // items throws, items one, two, four and five are still added.
                    try
                    {
                        GpuResult result = new GpuResult(gpuElements);
                        // An entry whose Name is exactly TOTALS is built but not kept, so
                        // GpuResults holds only the other entries. The comparison is
                        // case-sensitive, so an entry named "Totals" would be kept.
                        if (result.Name != "TOTALS")
                        {
                            this.GpuResults.Add(result);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Log__Exception(e, "Failed to create GpuResult for {0}.", this.Name);
                    }
                }
            }

            XElement cpuResults = testElement.Element("cpuResults");
            if (cpuResults != null)
            {
                foreach (XElement cpuElements in cpuResults.Elements("Item"))
                {
                    try
                    {
                        CpuResult result = new CpuResult(cpuElements);
                        // Unlike the GPU results, every CPU entry that constructs without throwing
                        // is kept.
                        this.CpuResults.Add(result);
                    }
                    catch (Exception e)
                    {
                        Log.Log__Exception(e, "Failed to create CpuResult for {0}.", this.Name);
                    }
                }
            }

            XElement memoryResults = testElement.Element("memoryResults");
            if (memoryResults != null)
            {
                foreach (XElement memoryElements in memoryResults.Elements("Item"))
                {
                    try
                    {
                        // Items are appended in the order they appear in the XML, so each
                        // collection keeps document order, minus the items that failed.
                        MemoryResult result = new MemoryResult(memoryElements);
                        this.MemoryResults.Add(result);
                    }
                    catch (Exception e)
                    {
                        Log.Log__Exception(e, "Failed to create MemoryResult for {0}.", this.Name);
                    }
                }
            }

            XElement streamingMemoryResults = testElement.Element("streamingMemoryResults");
            if (streamingMemoryResults != null)
            {
                foreach (XElement streamingElements in streamingMemoryResults.Elements("Item"))
                {
                    try
                    {
                        // A streaming item fails as a whole if its categories repeat a name, since
                        // the StreamingMemoryResult constructor then throws. Only that item is
                        // logged and dropped.
                        StreamingMemoryResult result = new StreamingMemoryResult(streamingElements);
                        this.StreamingMemoryResults.Add(result);
                    }
                    catch (Exception e)
                    {
                        Log.Log__Exception(e, "Failed to create StreamingMemoryResult for {0}.", this.Name);
                    }
                }
            }

            XElement drawListResults = testElement.Element("drawListResults");
            if (drawListResults != null)
            {
                foreach (XElement drawListElements in drawListResults.Elements("Item"))
                {
                    try
                    {
                        DrawListResult result = new DrawListResult(drawListElements);
                        this.DrawListResults.Add(result);
                    }
                    catch (Exception e)
                    {
                        Log.Log__Exception(e, "Failed to create DrawListResults for {0}.", this.Name);
                    }
                }
            }

            XElement threadResults = testElement.Element("threadResults");
            if (threadResults != null)
            {
                foreach (XElement threadElements in threadResults.Elements("Item"))
                {
                    try
                    {
                        ThreadResult result = new ThreadResult(threadElements);
                        this.ThreadResults.Add(result);
                    }
                    catch (Exception e)
                    {
                        Log.Log__Exception(e, "Failed to create ThreadResult for {0}.", this.Name);
                    }
                }
            }

            // A scriptMemResult element that lacks its virtualMem or physicalMem child still
            // produces a ScriptMemResult, whose matching property is then null.
            XElement scriptMemResultElement = testElement.Element("scriptMemResult");
            if (scriptMemResultElement != null)
            {
                try
                {
                    this.ScriptMemResult = new ScriptMemResult(scriptMemResultElement);
                }
                catch (Exception e)
                {
                    Log.Log__Exception(e, "Failed to create ScriptMemResult for {0}.", this.Name);
                }
            }

            // The element name here is the plural pedAndVehicleResults, while the property holds a
            // single PedAndVehicleResult.
            XElement pedAndVehicleResultElement = testElement.Element("pedAndVehicleResults");
            if (pedAndVehicleResultElement != null)
            {
                try
                {
                    this.PedAndVehicleResult = new PedAndVehicleResult(pedAndVehicleResultElement);
                }
                catch (Exception e)
                {
                    Log.Log__Exception(e, "Failed to create PedAndVehicleResult for {0}.", this.Name);
                }
            }
        }
        #endregion // Private Methods
    } // TestResults
}
