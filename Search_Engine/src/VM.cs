/*
 * Holds the search state behind the window and does the searching. Search clears earlier results,
 * walks SearchFolder recursively and keeps the files whose extension equals FileExt in
 * AllPathFilesFound, and FindMatchingLines then scans those files line by line. Matches become
 * SearchResultClass entries in FilesFound, a summary in GlobalStats and a plain-text report in
 * TxtBoxResults, which SaveResults writes to a file the user picks. Folder and search-text
 * histories are kept as combo box items, capped at 20 by Search, and stored in History.xml next to
 * the executable by SaveHistory and LoadHistory.
 */
namespace Search_Engine
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Collections.ObjectModel;
	using LORVIVIO.Editor;
	using System.Xml.Linq;
	using Microsoft.Win32;

	public class GlobalDetailsClass
	{
		public int TotalFiles { get; set; }
		public int TotalMatch { get; set; }

		public GlobalDetailsClass(int totalFiles, int totalMatch)
		{
			TotalFiles = totalFiles;
			TotalMatch = totalMatch;
		}

	}

	public class MatchingLineClass
	{
		public string LineText { get; set; }
		/// <summary>
		/// Zero-based, so the first line of a file is number 0.
		/// </summary>
		public int LineNumber { get; set; }

		public MatchingLineClass(int lineNumber, string lineText)
		{
			LineNumber = lineNumber;
			LineText = lineText;
		}

	}

	/// <summary>
	/// Holds the results for one file. FindMatchingLines uses the parameterless constructor, which
	/// creates the list, and sets Count to the number of matching lines.
	/// </summary>
	public class SearchResultClass
	{
		private string pathToFile;
		public string FilePath { get; set; }
		public int Count { get; set; }
		public List<MatchingLineClass> MatchingLineList { get; set; }

		public SearchResultClass()
		{
			MatchingLineList = new List<MatchingLineClass>();
		}
		public SearchResultClass(string pathToFile)
		{
			this.pathToFile = pathToFile;
		}
	}

	class MainVM : NotifyPropertyChangedBase
	{
		#region Constructors

		public MainVM ()
		{
			FilesFound = new ObservableCollection<SearchResultClass>();
			FilesFoundDetails = new ObservableCollection<MatchingLineClass>();
			FolderHistory = new ObservableCollection<System.Windows.Controls.ComboBoxItem>();
			SearchHistory = new ObservableCollection<System.Windows.Controls.ComboBoxItem>();

		}

		#endregion // Constructors
		#region Private Members

		private List<string> AllPathFilesFound = new List<string>();

		#endregion // Private Members 

		#region Member Properties
		public ObservableCollection<SearchResultClass> FilesFound { get; set; }

		public ObservableCollection<MatchingLineClass> FilesFoundDetails { get; set; }

		public ObservableCollection<System.Windows.Controls.ComboBoxItem> FolderHistory { get; set; } // Folder History Backing

		public ObservableCollection<System.Windows.Controls.ComboBoxItem> SearchHistory { get; set; } // Search History Backing

		private string _GlobalStats;
		public string GlobalStats
		{
			get { return _GlobalStats; }
			set { SetProperty(ref _GlobalStats, value); }
		}

		private string _TxtBoxResults;
		public string TxtBoxResults
		{
			get { return _TxtBoxResults; }
			set { SetProperty(ref _TxtBoxResults, value); }
		}

		private int _FilesFound_idx;
		/// <summary>
		/// Index of the selected result, and the window's handlers treat any negative value as no
		/// selection.
		/// </summary>
		public int FilesFound_idx
		{
			get { return _FilesFound_idx; }
			set { SetProperty(ref _FilesFound_idx, value); }
		}

		private string _SearchText;
		public string SearchText
		{
			get { return _SearchText; }
			set { SetProperty(ref _SearchText, value); }
		}

		private string _SearchFolder;
		public string SearchFolder
		{
			get { return _SearchFolder; }
			set { SetProperty(ref _SearchFolder, value); }
		}

		private string _FileExt;
		public string FileExt
		{
			get { return _FileExt; }
			set { SetProperty(ref _FileExt, value); }
		}

		

		private int _GlobalDetails;
		public int GlobalDetails
		{
			get { return _GlobalDetails; }
			set { SetProperty(ref _GlobalDetails, value); }
		}

		#endregion  // Member Properties

		#region Controller

		internal void Search()
		{
			FilesFound.Clear();
			FilesFoundDetails.Clear();
			TxtBoxResults = "";
			// Both the text and the folder must be set. A folder that does not exist gives no
			// results but is still added to the history below.
			if (SearchText !=null && SearchFolder !=null)
			{
				
				if (Directory.Exists(SearchFolder))
				{
					AllPathFilesFound.Clear();
					List<String> folderFiles = GetFilesSkippingDenied(SearchFolder);
					// Path.GetExtension keeps the leading dot and == is case-sensitive, so FileExt
					// must be written like ".cs". With ".CS", a file named a.cs is skipped.
					foreach (String filePath in folderFiles.Where(x => Path.GetExtension(x) ==  FileExt))
					{
						AllPathFilesFound.Add(filePath);
					}
					FindMatchingLines();
				}

				// A folder is added only when no item already has the same text, and the 21st
				// distinct entry pushes out the oldest one at index 0.
				if (FolderHistory.SingleOrDefault(x => x.Content.ToString() == SearchFolder) == null)
				{
					System.Windows.Controls.ComboBoxItem newPath = new System.Windows.Controls.ComboBoxItem();
					newPath.Content = SearchFolder;
					FolderHistory.Add(newPath);
					if (FolderHistory.Count > 20)
					{
						FolderHistory.RemoveAt(0);
					}
				}

				if (SearchHistory.SingleOrDefault(x => x.Content.ToString() == SearchText) == null)
				{
					System.Windows.Controls.ComboBoxItem newPath = new System.Windows.Controls.ComboBoxItem();
					newPath.Content = SearchText;
					SearchHistory.Add(newPath);
					if (SearchHistory.Count > 20)
					{
						SearchHistory.RemoveAt(0);
					}
				}
			}
		}

		

		/// <summary>
		/// Collects files depth first. A folder that denies access contributes whatever was
		/// gathered before the exception, and the walk goes on with its sibling folders. Other
		/// exceptions are not caught here.
		/// </summary>
		private static List<String> GetFilesSkippingDenied(String folder)
		{
			List<String> result = new List<String>();
			try
			{
				result.AddRange(Directory.GetFiles(folder, "*.*"));
				foreach (String sub in Directory.GetDirectories(folder))
				{
					result.AddRange(GetFilesSkippingDenied(sub));
				}
			}
			catch (UnauthorizedAccessException)
			{
			}
			return result;
		}

		internal void SaveHistory()
		{
			// The element and attribute names must match the ones LoadHistory reads, and search
			// texts are stored under the same path attribute as folders. The whole file is
			// rewritten on each save.
			String HistoryPath = AppDomain.CurrentDomain.BaseDirectory + "History.xml";
			XDocument xDoc = new XDocument();
			xDoc.Add(new XElement("Root_SearchEngine"));
			XElement xFolder = new XElement("FolderHistory");
			XElement xSearch = new XElement("SearchHistory");
			xDoc.Root.Add(xFolder);
			xDoc.Root.Add(xSearch);

			foreach (System.Windows.Controls.ComboBoxItem item in FolderHistory)
			{
				xFolder.Add(new XElement("Item", new XAttribute("path", item.Content.ToString())));
			}

			foreach (System.Windows.Controls.ComboBoxItem item in SearchHistory)
			{
				xSearch.Add(new XElement("Item", new XAttribute("path", item.Content.ToString())));
			}
			xDoc.Save(HistoryPath);
		}

		internal void LoadHistory()
		{
			String HistoryPath = AppDomain.CurrentDomain.BaseDirectory + "History.xml";
			if (File.Exists(HistoryPath))
			{
				// Items are appended in file order to whatever the collections already hold.
				XDocument xDoc = XDocument.Load(HistoryPath);
				foreach (XElement xElement in xDoc.Root.Element("FolderHistory").Elements("Item"))
				{
					System.Windows.Controls.ComboBoxItem historyItem = new System.Windows.Controls.ComboBoxItem();
					historyItem.Content = xElement.Attribute("path").Value;
					FolderHistory.Add(historyItem);
				}
				foreach (XElement xElement in xDoc.Root.Element("SearchHistory").Elements("Item"))
				{
					System.Windows.Controls.ComboBoxItem historyItem = new System.Windows.Controls.ComboBoxItem();
					historyItem.Content = xElement.Attribute("path").Value;
					SearchHistory.Add(historyItem);
				}
			}
		}

		internal void FindMatchingLines()
		{
			int totalMatchCount = 0;
			int lineNumber;
			
			foreach (string filePath in AllPathFilesFound)
			{
				lineNumber = 0;
				var fileResult = new SearchResultClass();
				fileResult.FilePath = filePath;
				String[] lines;
				try
				{
					// A file that cannot be read is skipped without being reported.
					lines = System.IO.File.ReadAllLines(filePath);
				}
				catch (IOException)
				{
					continue;
				}
				catch (UnauthorizedAccessException)
				{
					continue;
				}
				foreach (string line in lines)
				{
					// Both sides are uppercased, so the match ignores case and "foo" matches
					// "FooBar". Each matching line counts once, however often the text occurs in
					// it.
					if (line.ToUpper().Contains(SearchText.ToUpper()))
					{
						totalMatchCount += 1;
						// The line is stored trimmed, so "  x = foo;" on the third line becomes
						// (2, "x = foo;").
						fileResult.MatchingLineList.Add(new MatchingLineClass(lineNumber, line.Trim()));
					}
					lineNumber = lineNumber + 1;
				}
				fileResult.Count = fileResult.MatchingLineList.Count;
				// Files without matches are dropped, so the file count in GlobalStats includes
				// only files with hits.
				if (fileResult.MatchingLineList.Count > 0)
				{
					FilesFound.Add(fileResult);
				}
			}
			GlobalStats = FilesFound.Count + " Files found  including  " + totalMatchCount + " Key Word in total.";

			foreach (var fileResult in FilesFound)
			{
				// Lines use "\n"; SaveResults turns them into Environment.NewLine when writing.
				TxtBoxResults = TxtBoxResults + fileResult.FilePath + "\n";
				foreach (var matchingLine in fileResult.MatchingLineList)
				{
					// Each match becomes a tab, its line number, " | " and the trimmed text,
					// listed under its file's path, with a blank line after each file.
					TxtBoxResults += "\t" + matchingLine.LineNumber + " | " + matchingLine.LineText + "\n";
				}
				TxtBoxResults += "\n";
			}
		}

		internal void SaveResults()
		{
			SaveFileDialog save = new SaveFileDialog();

			// Nothing is written if the dialog is cancelled, and a null report is written as an
			// empty file.
			if (save.ShowDialog() == true)
				File.WriteAllText(save.FileName, (TxtBoxResults ?? "").Replace("\n", Environment.NewLine));

		}

		#endregion // Controller
	}
}
