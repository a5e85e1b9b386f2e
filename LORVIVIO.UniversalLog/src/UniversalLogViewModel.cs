/*
 * Keeps an in-memory copy of the .ulog files in one directory and exposes each one as a collection
 * view keyed by its file path. A FileSystemWatcher reports file name and write changes; Start
 * attaches the handlers and turns events on, and Stop reverses both. Each event re-reads the whole
 * file on the UI thread and swaps in a fresh message collection and view for that path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Data;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Editor.Command;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.UniversalLog
{
	public class UniversalLogViewModel : ViewModelBase
	{
		#region Properties / Fields
		/// <summary>
		/// Path to the watched log directory
		/// </summary>
		public string Path
		{
			get { return m_sPath; }
			protected set
			{
				SetPropertyValue(value, () => Path,
					new PropertySetDelegate(delegate(Object newValue) { m_sPath = ((String)newValue); }));
			}
		}
		private String m_sPath;

		/// <summary>
		/// List of Log Files
		/// </summary>
		public ObservableCollection<String> LogFiles
		{
			get { return m_LogFiles; }
			protected set
			{
				SetPropertyValue(value, () => LogFiles,
					new PropertySetDelegate(delegate(Object newValue) { m_LogFiles = ((ObservableCollection<String>)newValue); }));
			}
		}
		protected ObservableCollection<String> m_LogFiles;
		/// <summary>
		/// Log Messages Mapping to the Log Files in GUI Friendly View
		/// </summary>
		public ObservableDictionary<String, ICollectionView> LogMessages
		{
			get { return m_LogMessages; }
			set
			{
				SetPropertyValue(value, () => LogMessages,
					new PropertySetDelegate(delegate(Object newValue) { m_LogMessages = ((ObservableDictionary<String, ICollectionView>)newValue); }));
			}
		}
		protected ObservableDictionary<string, ICollectionView> m_LogMessages;

		private FileSystemWatcher m_watcher;
		/// <summary>
		/// Keyed by full file path; RefreshVM mirrors each entry into LogMessages under the same
		/// key.
		/// </summary>
		private Dictionary<String, ObservableCollection<UniversalLogMessage>> m_logs;
		#endregion // Properties / Fields

		#region Constants
		private readonly String ULOG_FILTER = "*.ulog";
		#endregion // Constants

		#region Constructor(s)
		public UniversalLogViewModel(String path)
		{
			Path = (path.Clone() as String);
			LogMessages = new ObservableDictionary<String, ICollectionView>();
			m_logs = new Dictionary<String, ObservableCollection<UniversalLogMessage>>();
			// Nothing is raised until Start enables events, and Renamed is never subscribed.
			m_watcher = new FileSystemWatcher(Path, ULOG_FILTER);
			m_watcher.NotifyFilter = (NotifyFilters.FileName | NotifyFilters.LastWrite);
		} // UniversalLogViewModel
		#endregion // Constructor(s)

		#region Controller Methods
		public void Start()
		{
			m_watcher.Changed += this.FileChanged;
			m_watcher.Created += this.FileChanged;
			m_watcher.Deleted += this.FileChanged;
			m_watcher.EnableRaisingEvents = true;
		} // Start
		
		public void Stop()
		{
			// Disabling first stops new events before the handlers are detached.
			m_watcher.EnableRaisingEvents = false;
			m_watcher.Changed -= this.FileChanged;
			m_watcher.Created -= this.FileChanged;
			m_watcher.Deleted -= this.FileChanged;
		} // Stop
		#endregion // Controller Methods

		#region Private Methods
		/// <summary>
		/// Dictionary Add throws on a path already present, so this expects m_logs to hold none of
		/// the directory's files.
		/// </summary>
		private void Initialise()
		{
			String[] files = Directory.GetFiles(this.Path, ULOG_FILTER);
			foreach (String fn in files)
			{
				UniversalLogFile log = new UniversalLogFile(fn);
				ObservableCollection<UniversalLogMessage> messages = new ObservableCollection<UniversalLogMessage>();
				messages.AddRange(log.GetMessages(0, -1));
				this.m_logs.Add(fn, messages);
				RefreshVM(fn);
			}
		} // Initialise

		/// <summary>
		/// FileChanged builds a new collection each time, so every refresh publishes a new view
		/// object rather than updating the old one.
		/// </summary>
		private void RefreshVM(String filename)
		{
			m_LogMessages[filename] = CollectionViewSource.GetDefaultView(m_logs[filename]);
		} // RefreshVM
		
		/// <summary>
		/// Raised on a thread-pool thread and passed on to the UI thread. Deleted events arrive here too.
		/// </summary>
		private void FileChanged(object sender, FileSystemEventArgs e)
		{
			// Off the UI thread, the call re-enters itself through the dispatcher and returns;
			// with no current application it runs on the calling thread.
			System.Windows.Application app = System.Windows.Application.Current;
			if (app != null && !app.Dispatcher.CheckAccess())
			{
				app.Dispatcher.BeginInvoke(new Action(() => FileChanged(sender, e)));
				return;
			}
			Log.Log__Debug("ULog Change: {0}.", e.FullPath);

			// Both branches re-read the full file; a known path is overwritten through the
			// indexer, while a new one is added.
			if (this.m_logs.ContainsKey(e.FullPath))
			{
				UniversalLogFile log = new UniversalLogFile(e.FullPath);
				ObservableCollection<UniversalLogMessage> messages = new ObservableCollection<UniversalLogMessage>();
				messages.AddRange(log.GetMessages(0, -1));
				this.m_logs[e.FullPath] = messages;
				RefreshVM(e.FullPath);
			}
			else
			{
				UniversalLogFile log = new UniversalLogFile(e.FullPath);
				ObservableCollection<UniversalLogMessage> messages = new ObservableCollection<UniversalLogMessage>();
				messages.AddRange(log.GetMessages(0, -1));
				this.m_logs.Add(e.FullPath, messages);
				RefreshVM(e.FullPath);
			}
		} // FileChanged
		#endregion // Private Methods
	} // UniversalLogViewModel
} // LORVIVIO.UniversalLog namespace
