/*
 * Scans every .sc and .sch file under the core branch's script directory for calls that request
 * assets. It renders an HTML page listing, per category, the distinct lower-cased names those
 * calls reference. The constructor fills m_scriptMethods with four categories, each a list of call
 * regexes plus an optional regex that pulls names out of the captured arguments. GenerateReport
 * applies those to each file and also handles weapons and vehicles itself: it maps weapon enum
 * names through a table built from weapon_enums.sch and resolves both weapons and vehicles through
 * game metadata loaded from the branch. The rendered page is left in a MemoryStream assigned to
 * Stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Report;
using LORVIVIO.Model.Weapon.Game;
using System.IO;

namespace LORVIVIO.Model.Report2.Reports.GameAssetUsage
{

    /// <summary>
    /// Report listing the assets requested by the game scripts.
    /// </summary>
    public class ScriptUsageReport : HTMLReport, IDynamicLevelReport
    {
        #region Constants

        /// <summary>
        /// The name of this report
        /// </summary>
        private const string ReportName = "Script Asset Usage";

        /// <summary>
        /// The description of this report
        /// </summary>
        private const string ReportDescription = "Provides lists detailing the character asset usage in the game.";
        #endregion

        #region Member Data
        private ITask _generationTask;
        /// <summary>
        /// Maps each category heading to its call regexes and an optional name regex; when the name
        /// regex is null, the whole captured "arguments" text is recorded as one item.
        /// </summary>
        private Dictionary<String, Tuple<List<Regex>, Regex>> m_scriptMethods;
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public ScriptUsageReport()
        {
            Name = ReportName;
            Description = ReportDescription;

            m_scriptMethods = new Dictionary<string, Tuple<List<Regex>, Regex>>();

            // Animation Dictionaries
            Regex requestAnimDictionaryRegex = new Regex(
                @"REQUEST_ANIM_DICT\(""(?<arguments>[^""]{1,})""\)",
                RegexOptions.Compiled);
            // The capture takes the text of a single string literal argument, e.g.
            // REQUEST_ANIM_DICT("abc") records abc, while a call passing a variable does not match
            // at all.
            Tuple<List<Regex>, Regex> requestAnimDictionaryTuple = new Tuple<List<Regex>, Regex>(
                new List<Regex>() { requestAnimDictionaryRegex }, null);
            m_scriptMethods.Add("Animation Dictionaries", requestAnimDictionaryTuple);
            
            // Animation Sets
            Regex requestAnimSetRegex = new Regex(
                @"REQUEST_ANIM_SET\(""(?<arguments>[^""]{1,})""\)",
                RegexOptions.Compiled);
            Tuple<List<Regex>, Regex> requestAnimSetTuple = new Tuple<List<Regex>, Regex>(
                new List<Regex>() { requestAnimSetRegex }, null);
            m_scriptMethods.Add("Animation Sets", requestAnimSetTuple);

            // Texture Dictionaries
            Regex requestTextureDictionaryRegex = new Regex(
                @"REQUEST_STREAMED_TEXTURE_DICT\(""(?<arguments>[^""]{1,})""\)",
                RegexOptions.Compiled);
            Tuple<List<Regex>, Regex> requestTextureDictionaryTuple = new Tuple<List<Regex>, Regex>(
                new List<Regex>() { requestTextureDictionaryRegex }, null);
            m_scriptMethods.Add("Texture Dictionaries", requestTextureDictionaryTuple);

            // Character Models
            Regex createPedRegex = new Regex(
                @"(CREATE_PED|CREATE_GANG_PED|CREATE_PED_INSIDE_VEHICLE|CREATE_GANG_PED_INSIDE_VEHICLE)\((?<arguments>.*)\)",
                RegexOptions.Compiled);
            // The ped call regex captures everything up to the last closing parenthesis on the
            // line. This regex then picks out tokens shaped like X_Y_Z_NAME, where each of the
            // first three parts is any single character; e.g. arguments "X_Y_Z_NAME, pos" yield
            // x_y_z_name once lower-cased.
            Regex modelNameRegex = new Regex(
                @"(._._._[\w_]{1,}){1,}",
                RegexOptions.Compiled);
            Tuple<List<Regex>, Regex> createPedTuple = new Tuple<List<Regex>, Regex>(
                new List<Regex>() {createPedRegex}, modelNameRegex);
            m_scriptMethods.Add("Characters", createPedTuple);
        }
        #endregion

        #region ReportBase
        /// <summary>
        /// A task to send to the engine so he can generate the report.
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                if (_generationTask == null)
                {
                    // A single action task with no separate data-loading step, which matches the
                    // empty RequiredStats.
                    _generationTask =
                        new ActionTask("Generating report", GenerateReport);
                }
                return _generationTask;
            }
        }

        /// <summary>
        /// The streams that are required to generate the report.
        /// </summary>
        public IEnumerable<StreamableStat> RequiredStats
        {
            get { return Enumerable.Empty<StreamableStat>(); }
        }
        #endregion // ReportBase

        #region ScriptUsageReport Specific Methods
        /// <summary>
        /// Builds the report in one pass over the script files; it returns without setting Stream
        /// when the context is not a DynamicLevelReportContext or the script directory does not
        /// exist.
        /// </summary>
        private void GenerateReport(ITaskContext context, IProgress<TaskProgress> progress)
        {
            DynamicLevelReportContext realContext = context as DynamicLevelReportContext;
            if (realContext == null)
            {
                return;
            }

            #region Aggregate used items

            string scriptDirectory = realContext.CoreBranch.Script;
            bool exists = System.IO.Directory.Exists(scriptDirectory);
            if (!exists)
            {
                return;
            }

			// Aggregate the weapon names.
			Dictionary<string, string> weaponLookup = CreateWeaponLookupTable(scriptDirectory);
			// Captures the whole argument text of weapon calls up to the last closing parenthesis
			// on the line; weapon names are then picked out token by token.
			Regex weaponEquipRegex = new Regex(
				@"(REQUEST_WEAPON_ASSET|GIVE_WEAPON_TO_PED|GIVE_DELAYED_WEAPON_TO_PED|SET_CURRENT_PED_WEAPON)\((?<arguments>.*)\)",
				RegexOptions.Compiled);
			// Matches each run of word characters, so arguments "ped, WEAPONTYPE_X, 100" give ped,
			// WEAPONTYPE_X and 100; tokens not found in the lookup table are ignored. The same
			// regex tokenises vehicle arguments.
			Regex weaponQuotedItemRegex = new Regex(
				@"(?<argument>([\w]){1,}){1,}",
				RegexOptions.Compiled);

			// Aggregate the vehicle names.
			Regex createVehicleRegex = new Regex(
			@"(CREATE_VEHICLE)\((?<arguments>.*)\)",
			RegexOptions.Compiled);

			// Structure definitions from the branch's metadata definitions folder are loaded
			// first, because both the weapon and the vehicle collections are built from them.
			StructureDictionary structures = new StructureDictionary();
			structures.Load(
				realContext.Branch, System.IO.Path.Combine(realContext.Branch.Metadata, "definitions"));
			GameWeapons weapons = new GameWeapons(realContext.Branch, structures);
			LORVIVIO.Model.Vehicle.Game.GameVehicles vehicles =
				new LORVIVIO.Model.Vehicle.Game.GameVehicles(realContext.Branch, realContext.Level, structures);

			// Loop through each script file.
			string[] files = System.IO.Directory.GetFiles(scriptDirectory, "*.sc", System.IO.SearchOption.AllDirectories);
			// Header files are scanned as well, recursively; ToArray fixes the combined list once
			// before the loop.
			string[] scFiles = System.IO.Directory.GetFiles(scriptDirectory, "*.sch", System.IO.SearchOption.AllDirectories);
			IEnumerable<string> filesToParse = files.Concat(scFiles).ToArray();
			// Each category's SortedSet removes duplicates across all files and keeps items in
			// alphabetical order. Every category key is created while processing the first file,
			// so a category with no hits still appears with a count of 0; if no script file is
			// found, no category appears at all.
			Dictionary<String, ISet<String>> itemsWorkingWith = new Dictionary<String, ISet<String>>();
			foreach (String file in filesToParse)
			{
				// Each file is read whole, but patterns using . stop at line breaks, so a call's
				// arguments are only captured from its own line.
				String text = System.IO.File.ReadAllText(file);
				foreach (KeyValuePair<String, Tuple<List<Regex>, Regex>> kvp in m_scriptMethods)
				{
					ISet<String> items = null;
					if (!itemsWorkingWith.TryGetValue(kvp.Key, out items))
					{
						items = new SortedSet<string>();
						itemsWorkingWith.Add(kvp.Key, items);
					}

					foreach (Regex regex in kvp.Value.Item1)
					{
						foreach (Match match in regex.Matches(text))
						{
							Group argumentGroup = match.Groups["arguments"];
							if (argumentGroup != null && !String.IsNullOrWhiteSpace(argumentGroup.Value))
							{
								if (kvp.Value.Item2 != null)
								{
									// With a name regex, several names may be recorded from one
									// call.
									MatchCollection modelMatches = kvp.Value.Item2.Matches(argumentGroup.Value);
									foreach (Match modelMatch in modelMatches)
									{
										items.Add(modelMatch.Value.ToLower());
									}
								}
								else
								{
									items.Add(argumentGroup.Value.ToLower());
								}
							}
						}
					}
				}

				// Weapon usage.
				ISet<String> weaponItems = null;
				if (!itemsWorkingWith.TryGetValue("Weapons", out weaponItems))
				{
					weaponItems = new SortedSet<string>();
					itemsWorkingWith.Add("Weapons", weaponItems);
				}
				foreach (Match match in weaponEquipRegex.Matches(text))
				{
					Group argumentGroup = match.Groups["arguments"];
					if (argumentGroup != null && !String.IsNullOrWhiteSpace(argumentGroup.Value))
					{
						// Loop through each match 
						foreach (Match innerMatch in weaponQuotedItemRegex.Matches(argumentGroup.Value))
						{
							if (!String.IsNullOrWhiteSpace(innerMatch.Value))
							{
								string weaponValue = null;
								// A token counts only if it is an enum name from weapon_enums.sch.
								// Its hashed string is then resolved to a GameWeapon whose model
								// name is recorded, falling back to the hashed string itself when
								// no weapon or model is found.
								if (weaponLookup.TryGetValue(innerMatch.Value, out weaponValue))
								{
									GameWeapon weapon = weapons[weaponValue];
									if (weapon != null && weapon.Model != null)
									{
										weaponItems.Add(weapon.Model.ToLower());
									}
									else
									{
										weaponItems.Add(weaponValue.ToLower());
									}
								}
							}
						} // foreach item in the weapon define list.
					} 
				} // foreach weapon request regex.

				// Vehicle usage.
				ISet<String> vehItems = null;
				if (!itemsWorkingWith.TryGetValue("Vehicles", out vehItems))
				{
					vehItems = new SortedSet<string>();
					itemsWorkingWith.Add("Vehicles", vehItems);
				}
				foreach (Match match in createVehicleRegex.Matches(text))
				{
					Group argumentGroup = match.Groups["arguments"];
					if (argumentGroup != null && !String.IsNullOrWhiteSpace(argumentGroup.Value))
					{
						// Loop through each match 
						foreach (Match innerMatch in weaponQuotedItemRegex.Matches(argumentGroup.Value))
						{
							if (!String.IsNullOrWhiteSpace(innerMatch.Value))
							{
								// Each token is treated as a vehicle game name, and every matching
								// vehicle is recorded, by model name when it has one and otherwise
								// by its Name.
								foreach (LORVIVIO.Model.Vehicle.Game.GameVehicle vehicle in
									vehicles.GetVehiclesWithGameName(innerMatch.Value))
								{
									if (vehicle.ModelName == null)
									{
										vehItems.Add(vehicle.Name.ToLower());
									}
									else
									{
										vehItems.Add(vehicle.ModelName.ToLower());
									}
								}
							}
						} // foreach item in the vehicle define list.
					}
				} // foreach vehicle request regex.
			}
			#endregion // Aggregate used items

			// The stream is not disposed here because it becomes the report's Stream.
			MemoryStream stream = new MemoryStream();
			StreamWriter streamWriter = new StreamWriter(stream);
			HtmlTextWriter htmlWriter = new HtmlTextWriter(streamWriter);

			#region HTML Writer Writes

			htmlWriter.RenderBeginTag(HtmlTextWriterTag.Html);

			htmlWriter.RenderBeginTag(HtmlTextWriterTag.Head);
			htmlWriter.RenderEndTag();

			htmlWriter.RenderBeginTag(HtmlTextWriterTag.Body);

			htmlWriter.RenderBeginTag("h1");
			htmlWriter.Write("Summary");
			htmlWriter.RenderEndTag();
			foreach (KeyValuePair<string, ISet<string>> kvp in itemsWorkingWith)
			{
				// The N0 format groups thousands without decimals, e.g. 1234 items give "1,234
				// referenced Characters" under a culture that uses comma separators.
				htmlWriter.Write(String.Format("{0:N0} referenced {1}", kvp.Value.Count, kvp.Key));
				// Line breaks and item names go through Write, which emits them as given without
				// HTML encoding.
				htmlWriter.Write("<br />");
			}

			// Items are written in each set's sorted order, under one heading per category.
			foreach (KeyValuePair<string, ISet<string>> kvp in itemsWorkingWith)
			{
				htmlWriter.RenderBeginTag("h1");
				htmlWriter.Write("Requested " + kvp.Key);
				htmlWriter.RenderEndTag();
				foreach (String item in kvp.Value)
				{
					htmlWriter.Write(item);
					htmlWriter.Write("<br />");
				}
			}

			htmlWriter.RenderEndTag();

			// Flush must come before the position reset, or buffered text would be missing from
			// the stream; the reset lets readers start at the beginning.
			htmlWriter.Flush();
			stream.Position = 0;

			Stream = stream; 
			#endregion // HTML Writer Writes

        }

		/// <summary>
		/// Maps each WEAPON_TYPE enum member name to the string passed to HASH in its definition;
		/// when weapon_enums.sch is absent, the table is empty and no weapon usage is recorded.
		/// </summary>
		private Dictionary<string, string> CreateWeaponLookupTable(String root)
		{
			Dictionary<string, string> output = new Dictionary<string, string>();

			string weaponEnumsPath = System.IO.Path.Combine(root, "core", "game", "data","weapon_enums.sch");
			if (!File.Exists(weaponEnumsPath))
			{
				return output;
			}

			// (?s) lets the lazy group span lines, so data is the text between "ENUM WEAPON_TYPE"
			// and the nearest following ENDENUM; the lookarounds keep both markers out of the
			// capture.
			Regex weaponTypeRegex = new Regex(@"(?s)(?<=ENUM WEAPON_TYPE)(?<data>.*?)(?=ENDENUM)", RegexOptions.Compiled);
			// On a line such as WEAPONTYPE_X = HASH("WEAPON_X"), definition is the text before " =
			// HASH" and argument is the quoted string, giving the pair WEAPONTYPE_X and WEAPON_X
			// once the name is trimmed.
			Regex definitionFinder = new Regex(@"((?<definition>.*) = HASH\(""(?<argument>.*)""\)){1,}",
				RegexOptions.Compiled);

			String schFileText = File.ReadAllText(weaponEnumsPath);
			foreach (Match match in weaponTypeRegex.Matches(schFileText))
			{
				Group data = match.Groups["data"];
				if (!String.IsNullOrWhiteSpace(data.Value))
				{
					// Now find all the definitions.
					foreach (Match definition in definitionFinder.Matches(schFileText))
					{
						Group definitionGroup = definition.Groups["definition"];
						Group argumentGroup = definition.Groups["argument"];

						if (!String.IsNullOrWhiteSpace(definitionGroup.Value)
							&& !String.IsNullOrWhiteSpace(argumentGroup.Value))
						{
							// The first definition of a trimmed name wins and later duplicates are
							// ignored; the argument is stored untrimmed.
							if (!output.ContainsKey(definitionGroup.Value.Trim()))
							{
								output.Add(definitionGroup.Value.Trim(), argumentGroup.Value);
							}
						}
					}
				}
			}

			return output;
		}
        #endregion
    } // ScriptUsageReport
}
