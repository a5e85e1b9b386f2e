/*
 * Base work item holding a priority plus optional pre-build commands, post-build commands and
 * labels, each null unless given. A static helper maps item type strings to ItemType values.
 */
using System;
using System.Collections.Generic;

namespace LORVIVIO.Pipeline.Automation.Common.JobManagement
{
	public class Item : IItem
	{
		public Item(Priority priority, IEnumerable<string> prebuildCommands=null, IEnumerable<string> postbuildCommands=null, IEnumerable<string> labels = null)
		{
			Priority = priority;
			PrebuildCommands = prebuildCommands;
			PostbuildCommands = postbuildCommands;
			Labels = labels;
		}


		/// <summary>
		/// Matching ignores case, so "Script_Project" gives ScriptProject. Any unrecognised text
		/// gives ItemType.Default, and a null string throws.
		/// </summary>
		public static ItemType ConvertItemStringToItemType(string item)
		{
			if (item.Equals("path", StringComparison.CurrentCultureIgnoreCase)) return ItemType.Path;
			if (item.Equals("solution", StringComparison.CurrentCultureIgnoreCase)) return ItemType.Solution;
			if (item.Equals("script_project", StringComparison.CurrentCultureIgnoreCase)) return ItemType.ScriptProject;
			if (item.Equals("regex", StringComparison.CurrentCultureIgnoreCase)) return ItemType.RegEx;
			return ItemType.Default;
		}

		public Priority Priority { get; set; }

		public IEnumerable<string> PrebuildCommands { get; set; }

		public IEnumerable<string> PostbuildCommands { get; set; }

		public IEnumerable<string> Labels { get; set; }
	} // Item
} // LORVIVIO.Pipeline.Automation.Common.JobManagement
