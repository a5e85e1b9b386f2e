/*
 * Builds an HTML report that compares the contents of a level's vehicle pack files with the
 * vehicle metadata for each selected platform. GenerateReport runs as the body of GenerationTask:
 * it loads the metadata into a GameVehicles object, reads the vehicles.rpf and *_mods.rpf entry
 * names for each platform, and then writes four sections. The first two sections cover each
 * platform: pack entries the metadata never names, and names the metadata needs that the packs
 * lack. The last two list variations and kits whose reference count is zero. The page is built in
 * memory and only then copied to Filename with an .html extension.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Linq;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Report;
using LORVIVIO.Platform;
using LORVIVIO.Configuration;
using ILevel = LORVIVIO.Model.Common.ILevel;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Model.Vehicle.Game;
using System.IO;
using System.Web.UI;
using LORVIVIO.ManagedRage;

namespace LORVIVIO.Model.Report2.Reports.GameAssetUsage
{
    /// <summary>
    /// Reports on the vehicle asset usage for a particular level. This lists the
    /// assets inside the vehicle rpf files that are not referenced by the vehicle
    /// metadata, the referenced assets that cannot be found, and the vehicle
    /// variations and modification kits that are not referenced.
    /// </summary>
    public class VehicleAssetUsageReport : Model.Report.Report, IReportFileProvider, IDynamicLevelReport
    {
        #region Class

        /// <summary>
        /// Maps a pack file's key to the entry names read from it; keys only group entries and are
        /// never compared against metadata names.
        /// </summary>
        private class RpfEntries : Dictionary<String, List<String>>
        {
            /// <summary>
            /// Flattens every pack's list into one list in dictionary enumeration order, keeping
            /// duplicates, so a name found in two packs appears twice.
            /// </summary>
            public List<String> AllEntries()
            {
                List<String> entries = new List<String>();
                foreach (List<String> e in this.Values)
                {
                    entries.AddRange(e);
                }
                return entries;
            }
        }
        #endregion // Class

        #region Constants
        /// <summary>
        /// The name of this report.
        /// </summary>
        private const String ReportName = "Vehicle Asset Usage";

        /// <summary>
        /// The description of this report.
        /// </summary>
        private const String ReportDescription =
            "Provides lists detailing the vehicle asset usage in the game.";

        #endregion // Constants

        /// <summary>
        /// Holds one pair of entry groups per platform, filled once in GenerateReport and read by
        /// both comparison sections.
        /// </summary>
        private class PlatformEntries : Dictionary<LORVIVIO.Platform.Platform, VehicleRpfEntries>
        {
        }

        /// <summary>
        /// Keeps vehicles.rpf entries apart from modification-pack entries because NotFound checks
        /// each kind of metadata name against only one of the two groups.
        /// </summary>
        private class VehicleRpfEntries
        {
            public RpfEntries ModEntries { get; set; }

            public RpfEntries VehicleEntries { get; set; }
        }

        #region Member Data
        /// <summary>
        /// The generation task for this report.
        /// </summary>
        private ITask _generationTask;
        #endregion // Member Data

        /// <summary>
        /// Initialises a new instance of the <see cref="VehicleAssetUsageReport"/> class.
        /// </summary>
        public VehicleAssetUsageReport()
        {
            this.Name = ReportName;
            this.Description = ReportDescription;
        }

        /// <summary>
        /// Gets the filter string to use when showing dialogs for this report.
        /// </summary>
        public String Filter
        {
            // Dialog filter in description|pattern form, so save dialogs show only .html files.
            get { return "HTML (Html File)|*.html"; }
        }

        /// <summary>
        /// Gets the supported file extenion for this report.
        /// </summary>
        public String SupportedExtension
        {
            get { return ".html"; }
        }

        /// <summary>
        /// Gets or sets the filename that the reports should be saved to.
        /// </summary>
        public String Filename
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the generation task for this report.
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                // Created lazily so every read returns the same task instance, bound to
                // GenerateReport.
                if (this._generationTask == null)
                {
                    this._generationTask = new ActionTask(
                        "Generating report", this.GenerateReport);
                }
                return this._generationTask;
            }
        }

        /// <summary>
        /// Gets the lists of statistics that are required to generate this report.
        /// </summary>
        public IEnumerable<StreamableStat> RequiredStats
        {
            // The report reads pack files and metadata directly, so it asks for no streamed
            // statistics.
            get { return Enumerable.Empty<StreamableStat>(); }
        }

        /// <summary>
        /// Generates the report.
        /// </summary>
        /// <param name="context">
        /// The context that the generation is happening within.
        /// </param>
        /// <param name="progress">
        /// A object to report any progress to.
        /// </param>
        private void GenerateReport(ITaskContext context, IProgress<TaskProgress> progress)
        {
            // Generation needs a branch, a level and platforms, which only this context type
            // supplies; any other context makes the task return without writing a file.
            DynamicLevelReportContext reportContext = context as DynamicLevelReportContext;
            if (reportContext == null)
            {
                return;
            }

            IBranch branch = reportContext.Branch;
            ILevel level = reportContext.Level;

            StructureDictionary definitions = new StructureDictionary();
            // Structure definitions come from the "definitions" folder under the branch metadata
            // path and must be loaded before GameVehicles is built from them.
            definitions.Load(branch, Path.Combine(branch.Metadata, "definitions"));
            GameVehicles vehicles = new GameVehicles(branch, level, definitions);

            PlatformEntries entries = new PlatformEntries();
            // Each platform gets one key; Dictionary.Add throws if the context lists the same
            // platform twice.
            foreach (LORVIVIO.Platform.Platform platform in reportContext.Platforms)
            {
                entries.Add(platform, GetEntries(platform, branch, level));
            }

            // The document is written to memory first, so an exception part-way through leaves any
            // existing report file untouched.
            using (MemoryStream memStream = new MemoryStream())
            using (StreamWriter writer = new StreamWriter(memStream))
            using (HtmlTextWriter html = new HtmlTextWriter(writer))
            {
                // The head is left empty; only the body carries content.
                html.RenderBeginTag(HtmlTextWriterTag.Html);
                html.RenderBeginTag(HtmlTextWriterTag.Head);
                html.RenderEndTag();
                html.RenderBeginTag(HtmlTextWriterTag.Body);

                html.RenderBeginTag(HtmlTextWriterTag.H1);
                html.Write(ReportName);
                html.RenderEndTag();

                // HtmlTextWriter applies added style attributes to the next RenderBeginTag only,
                // so this zero bottom margin affects just the following H2 and keeps the italic
                // note close under it.
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginBottom, "0");
                html.RenderBeginTag(HtmlTextWriterTag.H2);
                html.Write("Not Referenced Assets");
                html.RenderEndTag();

                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "small");
                html.RenderBeginTag(HtmlTextWriterTag.I);
                html.Write("These are the assets located inside the vehicle rpf files that " +
                    "have not been referenced inside the vehicle metadata.");
                html.RenderEndTag();

                // Filled per platform with its friendly name and count, so a platform named "X"
                // with 12 hits gives "X Not Referenced Assets: 12 found".
                string heading = "{0} Not Referenced Assets: {1} found";
                foreach (var entry in entries)
                {
                    VehicleRpfEntries vehicleRpfEntries = entry.Value;
                    // Recomputed for each platform because the extensions used to build names
                    // depend on the platform.
                    List<String> notReferenced = NotReferenced(entry.Key, vehicles, vehicleRpfEntries);
                    String platformFriendlyName = entry.Key.PlatformToFriendlyName();

                    html.RenderBeginTag(HtmlTextWriterTag.H3);
                    html.Write(heading, platformFriendlyName, notReferenced.Count);
                    html.RenderEndTag();

                    foreach (String asset in notReferenced)
                    {
                        // Names are written as given, followed by a literal break tag, giving one
                        // asset per line under the heading.
                        html.Write(asset);
                        html.Write("<br />");
                    }
                }

                html.AddStyleAttribute(HtmlTextWriterStyle.MarginBottom, "0");
                html.RenderBeginTag(HtmlTextWriterTag.H2);
                html.Write("Missing Assets");
                html.RenderEndTag();

                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "small");
                html.RenderBeginTag(HtmlTextWriterTag.I);
                html.Write("These are the definitions contained within the vehicle " +
                    "metadata files whose associated assets cannot be found in the build rpf files.");
                html.RenderEndTag();

                heading = "{0} Missing Assets: {1} found";
                foreach (var entry in entries)
                {
                    VehicleRpfEntries vehicleRpfEntries = entry.Value;
                    // Same per-platform pass as above, but in the other direction: metadata names
                    // checked for presence in the packs.
                    List<String> notFound = NotFound(
                        entry.Key, vehicles, vehicleRpfEntries);
                    String platformFriendlyName = entry.Key.PlatformToFriendlyName();

                    html.RenderBeginTag(HtmlTextWriterTag.H3);
                    html.Write(heading, platformFriendlyName, notFound.Count);
                    html.RenderEndTag();

                    foreach (String asset in notFound)
                    {
                        html.Write(asset);
                        html.Write("<br />");
                    }
                }

                html.AddStyleAttribute(HtmlTextWriterStyle.MarginBottom, "0");
                html.RenderBeginTag(HtmlTextWriterTag.H2);
                html.Write("Not Referenced Vehicle Variations");
                html.RenderEndTag();

                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "small");
                html.RenderBeginTag(HtmlTextWriterTag.I);
                html.Write("These are the CVehicleVariationData structures that have been " +
                    "defined within the carvariation metadata file but aren't referenced within " +
                    "the CVehicleInfo list inside the vehicles metadata file.");
                html.RenderEndTag();

                // Variations and kits do not depend on platform, so these last two sections are
                // computed once from the shared GameVehicles object.
                List<String> unreferencedVariations = UnreferencedVariations(vehicles);

                html.AddStyleAttribute(HtmlTextWriterStyle.MarginBottom, "0");
                html.RenderBeginTag(HtmlTextWriterTag.H3);
                // The count is written with the same zero-margin H3 style, but without a platform
                // prefix.
                html.Write("{0} found", unreferencedVariations.Count);
                html.RenderEndTag();

                foreach (String v in unreferencedVariations)
                {
                    html.Write("{0}", v);
                    html.Write("<br />");
                }

                html.AddStyleAttribute(HtmlTextWriterStyle.MarginBottom, "0");
                html.RenderBeginTag(HtmlTextWriterTag.H2);
                html.Write("Not Referenced Vehicle Modification Kits");
                html.RenderEndTag();

                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "small");
                html.RenderBeginTag(HtmlTextWriterTag.I);
                html.Write("These are the CVehicleKit structures that have been defined " +
                    "within the carcols metadata file but aren't referenced within any of the definied " +
                    "CVehicleVariationData items inside the carvariations metadata file.");
                html.RenderEndTag();

                List<String> unreferencedMods = UnreferencedModKits(vehicles);

                html.AddStyleAttribute(HtmlTextWriterStyle.MarginBottom, "0");
                html.RenderBeginTag(HtmlTextWriterTag.H3);
                html.Write("{0} found", unreferencedMods.Count);
                html.RenderEndTag();

                foreach (String mod in unreferencedMods)
                {
                    html.Write("{0}", mod);
                    html.Write("<br />");
                }

                // Closes the body element opened at the start of the document.
                html.RenderEndTag();

                // Pushes buffered text from the HtmlTextWriter and StreamWriter into the memory
                // stream; without it the copy below could miss the end of the document.
                html.Flush();
                // Rewinds so CopyTo starts at the first byte rather than at the end of the written
                // data.
                memStream.Position = 0;

                // Forces an .html extension whatever Filename ends with, for example "report.txt"
                // becomes "report.html" and "report" becomes "report.html"; Filename must be set
                // before the task runs.
                String filename = Path.ChangeExtension(this.Filename, "html");

                // FileMode.Create overwrites an existing report of the same name.
                using (Stream fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write))
                {
                    memStream.CopyTo(fileStream);
                }
            }
        }

        /// <summary>
        /// Reads both pack groups for one platform from that platform's target resource path.
        /// </summary>
        private VehicleRpfEntries GetEntries(
            LORVIVIO.Platform.Platform platform, IBranch branch, ILevel level)
        {
            ITarget target = branch.Targets[platform];

            String projectName = target.ResourcePath;
            // The level folder is <ResourcePath>/levels/<level name>, and modification packs sit
            // in its vehiclemods subfolder.
            String levelDirectory = Path.Combine(projectName, "levels", level.Name);
            String filename = "vehicles.rpf";
            String modDirectory =
                Path.Combine(projectName, "levels", level.Name, "vehiclemods");
            String searchPattern = "*_mods.rpf";

            // Add the vehicles.rpf entries
            VehicleRpfEntries entries = new VehicleRpfEntries();
            entries.VehicleEntries = new RpfEntries();
            // vehicles.rpf is stored under its full file name as the key; a missing file gives an
            // empty list rather than an error.
            AddEntries(levelDirectory, filename, entries.VehicleEntries);

            // Add the mod entries
            entries.ModEntries = new RpfEntries();
            // A missing vehiclemods folder simply leaves ModEntries empty.
            AddEntriesWithPattern(modDirectory, searchPattern, entries.ModEntries);

            return entries;
        }

        private void AddEntriesWithPattern(
            String directory, String pattern, RpfEntries container)
        {
            if (!Directory.Exists(directory))
            {
                return;
            }

            // Only packs directly in vehiclemods that match *_mods.rpf are read; subfolders are
            // not searched.
            SearchOption option = SearchOption.TopDirectoryOnly;
            String[] files = Directory.GetFiles(directory, pattern, option);

            foreach (String file in files)
            {
                AddEntries(file, container);
            }
        }

        private void AddEntries(String directory, String filename, RpfEntries container)
        {
            // Add throws if the same key is added twice to one container.
            container.Add(filename, GetEntries(directory, filename));
        }

        private void AddEntries(String path, Dictionary<String, List<String>> container)
        {
            // Modification packs are keyed by name without extension, so "car_mods.rpf" becomes
            // "car_mods".
            String filename = Path.GetFileNameWithoutExtension(path);
            container.Add(filename, GetEntries(path));
        }

        private List<String> GetEntries(String directory, String filename)
        {
            String path = Path.Combine(directory, filename);
            return GetEntries(path);
        }

        private List<String> GetEntries(String path)
        {
            // A missing pack yields an empty list, so the names it should hold show as missing in
            // NotFound and none as unreferenced.
            if (!File.Exists(path))
            {
                return new List<string>();
            }

            Packfile pack = new Packfile();
            pack.Load(path);

            List<String> entries = new List<string>();
            foreach (PackEntry entry in pack.Entries)
            {
                String tempEntry = entry.Name;
                if (!String.IsNullOrEmpty(entry.Path))
                {
                    // Entries in a pack subfolder are prefixed with that folder and a slash, so
                    // Path "dir" and Name "file" give "dir/file". Only entries at the pack root
                    // can equal the bare names built from metadata.
                    tempEntry = tempEntry.Insert(0, entry.Path + "/");
                }
                entries.Add(tempEntry);
            }
            return entries;
        }

        private List<String> UnreferencedVariations(GameVehicles vehicles)
        {
            List<String> variations = new List<string>();
            foreach (GameVehicleVariation v in vehicles.VehicleVariations)
            {
                // A zero count marks a variation that no vehicle entry uses; the variation is
                // listed by its model name.
                if (v.ReferenceCount == 0)
                {
                    variations.Add(v.ModelName);
                }
            }
            return variations;
        }

        private List<String> UnreferencedModKits(GameVehicles vehicles)
        {
            List<String> kitNames = new List<string>();
            foreach (GameVehicleKit k in vehicles.VehicleKits)
            {
                // A zero count marks a kit that no variation uses; the kit is listed by its name.
                if (k.ReferenceCount == 0)
                {
                    kitNames.Add(k.Name);
                }
            }
            return kitNames;
        }

        /// <summary>
        /// Builds a set of every file name the metadata can account for on this platform, then
        /// returns each pack entry, from either group, that is not in the set.
        /// </summary>
        private List<String> NotReferenced(
            LORVIVIO.Platform.Platform platform, GameVehicles vehicles, VehicleRpfEntries entries)
        {
            String textureDictionaryExtension =
                GetExtension(LORVIVIO.Platform.FileType.TextureDictionary, platform);
            // Wheel models are matched under both the drawable and the drawable dictionary
            // extension.
            String wheelExtension = GetExtension(LORVIVIO.Platform.FileType.Drawable, platform);
            String wheelDrawableExtension = GetExtension(LORVIVIO.Platform.FileType.DrawableDictionary, platform);
            String modExtension = GetExtension(LORVIVIO.Platform.FileType.Fragment, platform);
            String roofDictionaryExtension = GetExtension(LORVIVIO.Platform.FileType.ClipDictionary, platform);

            List<String> notReference = new List<string>();

            HashSet<String> referenced = new HashSet<String>();
            // Each wheel adds two names; with extensions ".a" and ".b", wheel "w" adds "w.a" and
            // "w.b".
            foreach (String wheel in vehicles.WheelModels)
            {
                referenced.Add(wheel + wheelExtension);
                referenced.Add(wheel + wheelDrawableExtension);
            }

            foreach (String d in vehicles.TextureDictionaries)
            {
                referenced.Add(d + textureDictionaryExtension);
                // The "+hi" form is also counted as referenced, so "d" with extension ".t" adds
                // "d.t" and "d+hi.t".
                referenced.Add(d + "+hi" + textureDictionaryExtension);
            }

            foreach (GameVehicle vehicle in vehicles.Vehicles)
            {
                if (!String.IsNullOrEmpty(vehicle.RoofClipDictionary))
                {
                    // The roof clip dictionary is only added when the vehicle names one.
                    referenced.Add(vehicle.RoofClipDictionary + roofDictionaryExtension);
                }

                referenced.Add(vehicle.ModelName + modExtension);
                // Each vehicle model is accepted in a plain and an "_hi" fragment form, so "car"
                // with ".f" adds "car.f" and "car_hi.f".
                referenced.Add(vehicle.ModelName + "_hi" + modExtension);

                if (!String.IsNullOrEmpty(vehicle.TextureDictionary))
                {
                    referenced.Add(vehicle.TextureDictionary + textureDictionaryExtension);
                    referenced.Add(vehicle.TextureDictionary + "+hi" + textureDictionaryExtension);
                }

                if (vehicle.Variation != null)
                {
                    // Kit models are counted only through vehicles that have a variation; null kit
                    // values are skipped.
                    foreach (KeyValuePair<String, GameVehicleKit> kv in vehicle.Variation.Kits)
                    {
                        if (kv.Value != null)
                        {
                            foreach (String model in kv.Value.ModelNames)
                            {
                                referenced.Add(model + modExtension);
                                referenced.Add(model + "_hi" + modExtension);
                            }
                        }
                    }
                }
            }

            // Both groups are checked against the same set, so a referenced name counts as used
            // whichever pack holds it.
            foreach (String file in entries.ModEntries.AllEntries())
            {
                if (!referenced.Contains(file))
                {
                    notReference.Add(file);
                }
            }
            foreach (String file in entries.VehicleEntries.AllEntries())
            {
                if (!referenced.Contains(file))
                {
                    notReference.Add(file);
                }
            }
            return notReference;
        }

        /// <summary>
        /// Reverse check: for each name the metadata needs, looks in the group where that kind of
        /// asset is expected and lists the name if it is absent.
        /// </summary>
        private List<String> NotFound(
            LORVIVIO.Platform.Platform platform, GameVehicles vehicles, VehicleRpfEntries entries)
        {
            String textureDictionaryExtension =
                GetExtension(LORVIVIO.Platform.FileType.TextureDictionary, platform);
            GetExtension(LORVIVIO.Platform.FileType.Drawable, platform);
            String wheelDrawable = GetExtension(LORVIVIO.Platform.FileType.DrawableDictionary, platform);
            String modExtension = GetExtension(LORVIVIO.Platform.FileType.Fragment, platform);
            String roofDictionaryExtension = GetExtension(LORVIVIO.Platform.FileType.ClipDictionary, platform);

            // Hash sets give constant-time lookups for the many Contains calls below.
            HashSet<String> modEntries = new HashSet<String>(entries.ModEntries.AllEntries());
            HashSet<String> vehicleEntries = new HashSet<String>(entries.VehicleEntries.AllEntries());

            List<String> notFound = new List<string>();
            foreach (GameVehicleKit mod in vehicles.VehicleKits)
            {
                // Only kits that some variation references are required to have their models
                // present in the modification packs.
                if (mod.ReferenceCount != 0)
                {
                    foreach (String model in mod.ModelNames)
                    {
                        if (!modEntries.Contains(model + modExtension))
                        {
                            notFound.Add(model + modExtension);
                        }
                    }
                }
            }

            foreach (String dict in vehicles.WheelModels)
            {
                // Wheels are looked for only among modification-pack entries, under the drawable
                // dictionary extension.
                if (!modEntries.Contains(dict + wheelDrawable))
                {
                    notFound.Add(dict + wheelDrawable);
                }
            }

            foreach (String dict in vehicles.TextureDictionaries)
            {
                // Only the plain texture dictionary name is required; the "+hi" form is not
                // checked here.
                if (!vehicleEntries.Contains(dict + textureDictionaryExtension))
                {
                    notFound.Add(dict + textureDictionaryExtension);
                }
            }

            foreach (GameVehicle vehicle in vehicles.Vehicles)
            {
                // Each vehicle's model fragment is required in vehicles.rpf; the "_hi" form is not
                // checked here.
                if (!vehicleEntries.Contains(vehicle.ModelName + modExtension))
                {
                    notFound.Add(vehicle.ModelName + modExtension);
                }

                // Vehicles with an empty texture dictionary name, or the literal text "null", are
                // not checked.
                if (!String.IsNullOrEmpty(vehicle.TextureDictionary) &&
                    vehicle.TextureDictionary != "null" &&
                    !vehicleEntries.Contains(vehicle.TextureDictionary + textureDictionaryExtension))
                {
                    notFound.Add(vehicle.TextureDictionary + textureDictionaryExtension);
                }

                // The roof clip dictionary is only checked when the vehicle names one.
                if (!String.IsNullOrEmpty(vehicle.RoofClipDictionary) &&
                    !vehicleEntries.Contains(vehicle.RoofClipDictionary + roofDictionaryExtension))
                {
                    notFound.Add(vehicle.RoofClipDictionary + roofDictionaryExtension);
                }
            }
            // A name is listed again each time another vehicle or kit needs it, so repeats are
            // possible.
            return notFound;
        }

        private String GetExtension(LORVIVIO.Platform.FileType type, LORVIVIO.Platform.Platform platform)
        {
            // Adds a leading dot to the platform's extension for the file type, so a returned
            // "abc" becomes ".abc", ready to be appended to a base name.
            return "." + FileTypeUtils.CreateExtensionForPlatform(type, platform);
        }
    }
} // LORVIVIO.Model.Report2.Reports.GameAssetUsage
