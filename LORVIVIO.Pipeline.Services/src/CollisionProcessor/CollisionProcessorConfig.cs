/*
 * Loads and saves the collision-processing configuration: a list of input asset names and a list
 * of CollisionProcessorTask entries. Load parses the file through the private constructor and
 * passes the branch along so each task can expand environment variables in its config filename.
 * Save writes the same Inputs and Tasks layout back under a CollisionProcessorConfig root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Configuration;

namespace LORVIVIO.Pipeline.Services.CollisionProcessor
{
    public class CollisionProcessorConfig
    {
        #region Constants
        private static readonly String CONFIG_ROOT = "CollisionProcessorConfig";
        private static readonly String CONFIG_TASKS = "Tasks";
        private static readonly String CONFIG_TASK = "Task";
        private static readonly String CONFIG_INPUTS = "Inputs";
        private static readonly String CONFIG_INPUT = "Input";
        #endregion // Constants

        #region Properties
        public IEnumerable<CollisionProcessorTask> Tasks { get; private set; }
        public IEnumerable<String> InputAssets { get; private set; }
        public String OutputAsset { get; private set; }
        #endregion // Properties

        #region Constructors
        private CollisionProcessorConfig(IBranch branch, String filename)
        {
            XDocument xmlDoc = XDocument.Load(filename);
            // The Inputs and Tasks elements are both required, because their Element lookups run
            // immediately and a missing one throws NullReferenceException. The selection itself is
            // deferred and reads the document each time InputAssets is enumerated.
            this.InputAssets = from xmlInputElem in xmlDoc.Root.Element(CONFIG_INPUTS).Elements(CONFIG_INPUT)
                               select xmlInputElem.Value;
            // Load up Collision Processor tasks.
            this.Tasks = from xmlTaskElem in xmlDoc.Root.Element(CONFIG_TASKS).Elements(CONFIG_TASK)
                         select new CollisionProcessorTask(branch, xmlTaskElem);
        }
        
        public CollisionProcessorConfig(IEnumerable<String> inputAssets, IEnumerable<CollisionProcessorTask> tasks)
        {
            // Both sequences are stored as given, not copied.
            this.InputAssets = inputAssets;
            this.Tasks = tasks;   
        }
        #endregion // Constructors

        #region Static Controller Methods
        public static CollisionProcessorConfig Load(IBranch branch, String filename)
        {
            return (new CollisionProcessorConfig(branch, filename));
        }
        #endregion // Static Controller Methods

        #region Controller Methods
        public void Save(String filename)
        {
            // Each task is written under the element name Task, the name the loader looks for, so
            // a saved file reloads with the same structure.
            XDocument xmlDoc = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                new XElement(CONFIG_ROOT,
                    new XElement(CONFIG_INPUTS,
                        from input in this.InputAssets
                        select new XElement(CONFIG_INPUT, input)),
                    new XElement(CONFIG_TASKS, 
                        from task in this.Tasks
                        select task.ToXElement(CONFIG_TASK)))
            );
            xmlDoc.Save(filename);
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.Pipeline.Services.CollisionProcessor namespace
