using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using OIUtility = LORVIVIO.Base.Network.OfficeInteraction;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using PresentationControls;

namespace LORVIVIO.Base.Forms.Controls
{

	public class UniversalLogControl : UserControl
	{
		private System.ComponentModel.IContainer components = null;
		private CheckBoxComboBox filterControl;
		private ComboBox adressHistory;
		private Button emailButton;
		private TabControl m_tabContext;
		private String m_filepath;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			CheckBoxProperties checkBoxProperties1 = new CheckBoxProperties();
			this.filterControl = new CheckBoxComboBox();
			this.adressHistory = new ComboBox();
			this.m_tabContext = new TabControl();
			this.targetDataMap = new Dictionary<string, DataTable>();
			this.emailButton = new Button();
			this.m_tabContext.SuspendLayout();
			this.SuspendLayout();
			// 
			// filterControl
			// 
			this.filterControl.CheckBoxProperties = checkBoxProperties1;
			this.filterControl.Location = new Point(0, 0);
			this.filterControl.Name = "filterControl";
			this.filterControl.Size = new Size(150, 21);
			this.filterControl.TabIndex = 1;
			this.filterControl.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			this.filterControl.CheckBoxCheckedChanged += new EventHandler(ChangedFilterHandler);
			foreach (String label in m_comboLabels)
				this.filterControl.Items.Add(label);
			this.filterControl.CheckBoxItems["Errors"].Checked = true;
			this.filterControl.CheckBoxItems["Warnings"].Checked = true;
			// 
			// adressHistory
			// 
			this.adressHistory.Location = new Point(155, 0);
			this.adressHistory.Name = "adressHistory";
			this.adressHistory.Size = new Size(250, 50);
			this.adressHistory.TabIndex = 2;
			this.adressHistory.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			this.adressHistory.SelectedIndexChanged += new EventHandler(ChangedHistoryHandler);
			this.adressHistory.KeyDown += new KeyEventHandler(ChangedHistoryKeyHandler);
			// 
			// m_tabContext
			// 
			this.m_tabContext.Location = new Point(0, 27);
			this.m_tabContext.Name = "m_tabContext";
			this.m_tabContext.SelectedIndex = 0;
			this.m_tabContext.Size = new Size(500, 250);
			this.m_tabContext.TabIndex = 3;
			this.m_tabContext.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.m_tabContext.Selected += new TabControlEventHandler(SelectTabHandler);
			// 
			// emailButton
			// 
			this.emailButton.Location = new Point(0, 280);
			this.emailButton.Name = "emailButton";
			this.emailButton.Text = "Send email";
			this.emailButton.Size = new Size(500, 20);
			this.emailButton.TabIndex = 4;
			this.emailButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.emailButton.Click += new EventHandler(SendMailHandler);
			// 
			// UniversalLogControl
			// 
			this.Controls.Add(this.m_tabContext);
			this.Controls.Add(this.filterControl);
			this.Controls.Add(this.adressHistory);
			this.Controls.Add(this.emailButton);
			this.Name = "XmlListDialog";
			this.Size = new Size(500, 300);
			this.m_tabContext.ResumeLayout(false);
			this.ResumeLayout(false);
			this.Resize += new EventHandler(ResizeHandler);
			MessageSelected += new EventHandler<ContextArgs>(MessageSelectedHandler);
		}

		// ------ PUBLIC INTERFACE ------
		 
		public String[] comboLabels { 
			get { return m_comboLabels; } 
			set { m_comboLabels = value; } 
		}
		public bool HasErrors
		{
			get 
			{
				return m_bHasErrors;
			} 
			protected internal set { m_bHasErrors = value; }
		}
		public bool HasWarnings
		{
			get
			{
				return m_bHasWarnings;
			}
			protected internal set { m_bHasWarnings = value; }
		}

		// ------ implementation details ------

		protected bool m_bHasErrors;
		protected bool m_bHasWarnings;
		private List<String> history;
		private String lastHistoryEntry = "";

		private String[] m_comboLabels = new String[] { "Debug", "Messages", "Warnings", "Errors"};
		private String[] m_dataTags = new String[] { "debug", "message", "warning", "error"};
		private Color[] m_typeColors = new Color[] { Color.White, Color.Green, Color.Yellow, Color.Red};
		private bool[] m_scopeSelected = new bool[] { true, true, true, true };

		public UniversalLogControl()
		{
			InitializeComponent();
		}

		public UniversalLogControl(String xmlDoc)
		{
			if (xmlDoc == null)
				xmlDoc = "X:/streamGTA5/maps/maps_unilog.xml";
			InitializeComponent();
			Init(xmlDoc);
		}

		public void Init(String xmlDoc)
		{
			m_filepath = xmlDoc;

			// Populate history dropdown list
			history = new List<String>();
			AddToHistory(xmlDoc);

			// Clear all tabs
			m_tabContext.TabPages.Clear();

			// Reset all flags
			HasErrors = HasWarnings = false;

			ReadXmlDoc();

			UpdateSelectedTabFilter();
		}

		private void AddToHistory(String path)
		{
			FileStream history_stream = File.Open("UniversalLogClient_History.txt", FileMode.OpenOrCreate);

			StreamReader reader = new StreamReader(history_stream, true);
			String history_contents = reader.ReadToEnd();
			String[] histories = history_contents.Split('\r');
			foreach( String s in histories )
			{
				String duplicateChk = s;
				if (("\n" == s) || ("" == s) || ("\r" == s))
					continue;
				duplicateChk = duplicateChk.Trim();
				duplicateChk = duplicateChk.Replace("\r", "");
				duplicateChk = duplicateChk.Replace("\n", "");
				if (duplicateChk != path)
					history.Add(duplicateChk);
			}
			history.Add(path);

			StreamWriter writer = new StreamWriter(history_stream);
			history_stream.Seek(0, SeekOrigin.Begin);

			foreach (String s in history)
				writer.WriteLine(s);
			writer.Close();

			if (history.Count > 0)
			{
				history.Reverse();
				adressHistory.Items.Clear();
				adressHistory.Items.AddRange(history.ToArray());
				adressHistory.Text = history[0];
			}


		}

		private void AppendToTargetTab(XPathNavigator node)
		{
			String tabName = node.GetAttribute("name", "");
			XPathNodeIterator msgNodes = node.Select(xPath_allChildren);
			bool isNew = true;
			while (msgNodes.MoveNext())
			{
				XPathNavigator msg = msgNodes.Current;
				String type = msg.Name;
				bool hasAttrs = msg.HasAttributes;
				String msgStr = msg.Value;
				sLogMessage s = new sLogMessage(msg.Name, msg.GetAttribute("timestamp", ""), msg.Value, msg.GetAttribute("context", ""), isNew);
				AppendToTargetTab(tabName, s);
				isNew = false;
			}


		}

		public struct sLogMessage
		{
			public sLogMessage( String type, String time, String message, String context, bool createNew )
			{
				mType = type;
				mTime = time;
				mMessage = message;
				mContext = context;
				mCreateNew = createNew;
			}
			public String mType;
			public String mTime;
			public String mMessage;
			public String mContext;
			public bool mCreateNew;
		}

		private Dictionary<string, DataTable> targetDataMap;
		private void AppendToTargetTab(String tabName, sLogMessage msg)
		{
			DataTable targetDataTable = null;
			if (!targetDataMap.ContainsKey(tabName))
			{
				targetDataTable = new DataTable();
				targetDataTable.Columns.Add("Type", typeof(string));
				targetDataTable.Columns.Add("Time", typeof(string));
				targetDataTable.Columns.Add("Message", typeof(string));
				targetDataTable.Columns.Add("Context", typeof(string));
				targetDataMap.Add(tabName, targetDataTable);
			}
			else
				targetDataTable = targetDataMap[tabName];

			if (msg.mCreateNew)
				targetDataTable.Clear();


			TabPage configuration = m_tabContext.TabPages[tabName];
			if (configuration == null)
			{
				m_tabContext.TabPages.Add(tabName, tabName);
				configuration = m_tabContext.TabPages[tabName];
				m_tabContext.SelectedTab = configuration;

				DataGridView filesTable = new DataGridView();
				filesTable.DataBindingComplete += new DataGridViewBindingCompleteEventHandler(ChangedSourcerHandler);
				((System.ComponentModel.ISupportInitialize)(filesTable)).BeginInit();
				// Display columns evenly
				filesTable.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
				// Set size to tab page size
				filesTable.Size = configuration.Size;
				filesTable.Dock = DockStyle.Fill;
				filesTable.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
				filesTable.RowHeadersVisible = false;
				filesTable.AllowUserToAddRows = false;
				filesTable.AllowUserToDeleteRows = false;
				filesTable.AllowUserToOrderColumns = true;
				filesTable.ReadOnly = true;
				filesTable.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
				filesTable.MultiSelect = true;
				filesTable.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
				filesTable.AllowUserToResizeColumns = true;
				filesTable.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
				filesTable.AllowUserToResizeRows = false;
				filesTable.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
				filesTable.ClearSelection();
				filesTable.DataSource = targetDataTable;
				filesTable.RowsAdded += new DataGridViewRowsAddedEventHandler(RowsAddedHandler);
				filesTable.SelectionChanged += new EventHandler(RowSelectedHandler);
				((System.ComponentModel.ISupportInitialize)(filesTable)).EndInit();

				if (configuration != null)
					configuration.Controls.Add(filesTable);
			}

			DataRowCollection rows = targetDataTable.Rows;
			rows.Add(new object[] { msg.mType, msg.mTime, msg.mMessage, msg.mContext });
		}

		private Color GetColorFromMsgType( String type )
		{
			for (int i = 0; i < m_dataTags.Length; ++i)
			{
				if (m_dataTags[i] == type.ToLower())
				{
					if (i == 3) HasErrors = true;
					if (i == 2) HasWarnings = true;
					return m_typeColors[i];
				}
			}
			return Color.White;
		}

		private static String xPath_rootContext = "//context";
		private static String xPath_allChildren = "*";
		private static readonly string xPath_Error = "//context/error";
		private static readonly string xPath_Warning = "//context/warning";

		public void ReadXmlDoc()
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Ignore;
			XPathDocument doc;
			using (XmlReader xmlReader = XmlReader.Create(m_filepath, settings))
				doc = new XPathDocument(xmlReader);
			XPathNavigator docNav = doc.CreateNavigator();

			// Select context from which we'll start reading messages from
			XPathNodeIterator it = docNav.Select(xPath_rootContext);
			while (it.MoveNext())
				AppendToTargetTab(it.Current);

			// Select errors or warnings if at least one exists
			it = docNav.Select(xPath_Error);
			if (it.MoveNext()) HasErrors = true;
			it = docNav.Select(xPath_Warning);
			if (it.MoveNext()) HasWarnings = true;
		}

		private void ResizeHandler(object sender, EventArgs e)
		{
			m_tabContext.Width = this.Width;
			adressHistory.Width = this.Width - filterControl.Width - 5;
			emailButton.Width = this.Width;
		}

		void UpdateSelectedTabFilter()
		{
			if (m_tabContext.SelectedTab == null)
				return;

			DataTable target = targetDataMap[m_tabContext.SelectedTab.Name];

			// Create filter with the CheckBoxes
			String filter = "";
			int iter = 0;
			foreach (CheckBoxComboBoxItem cb in filterControl.CheckBoxItems)
			{
				if (cb.CheckState == CheckState.Checked)
				{
					if ("" != filter) filter += " OR ";
					filter += "Type LIKE '" + m_dataTags[iter] + "'";
				}
				++iter;
			}

			target.DefaultView.RowFilter = filter;
		}

		private void SelectTabHandler(object sender, TabControlEventArgs e)
		{
			this.UpdateSelectedTabFilter();
		}

		private void ChangedFilterHandler(Object sender, EventArgs e)
		{
			if( (m_tabContext.TabCount > 0) && (m_tabContext.SelectedTab != null) )
				this.UpdateSelectedTabFilter();
		}

		/// <summary>
		/// Changed ComboBox for selected file history
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ChangedHistoryHandler( Object sender, EventArgs e )
		{
			if ((null != adressHistory.Text) && (lastHistoryEntry != adressHistory.Text))
			{
				lastHistoryEntry = adressHistory.Text;
				Init(adressHistory.Text);
			}
		}

		/// <summary>
		/// Changed keyboard input for ComboBox for selected file history
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void ChangedHistoryKeyHandler( Object sender, KeyEventArgs e )
		{
			if (e.KeyCode == Keys.Return)
				if ((null != adressHistory.Text) && (lastHistoryEntry != adressHistory.Text))
				{
					lastHistoryEntry = adressHistory.Text;
					try
					{
						Init(adressHistory.Text);
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message);
					}
				}
		}

		private void ChangedSourcerHandler(object sender, DataGridViewBindingCompleteEventArgs e)
		{
			DataGridView target = sender as DataGridView;
			if (target.ColumnCount > 1)
			{
				target.Columns[0].FillWeight = 10.0f;
				target.Columns[1].FillWeight = 10.0f;
				target.Columns[2].FillWeight = 70.0f;
				target.Columns[3].FillWeight = 10.0f;
				target.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			}
		}

		private void RowsAddedHandler(object sender, DataGridViewRowsAddedEventArgs e)
		{
			DataGridView target = sender as DataGridView;

			foreach (DataGridViewRow r in target.Rows)
			{
				String msgStr = r.Cells[2].Value.ToString();
				DataGridViewCell firstCell = r.Cells[0];
				
				// Visually indicate message type
				Color color = GetColorFromMsgType( firstCell.Value.ToString() );
				firstCell.Style.BackColor = color;

			}
		}

		public class ContextArgs : EventArgs
		{
			public ContextArgs( String[] m )
			{
				message = m;
			}

			public String[] Message()
			{
				return message;
			}
			private String[] message;
		}

		private void RowSelectedHandler(object sender, EventArgs e)
		{
			DataGridView target = sender as DataGridView;

			if (target.SelectedRows.Count < 1)
				return;

			List<String> filepaths = new List<String>();

			foreach (DataGridViewRow selectedRow in target.SelectedRows)
			{
				filepaths.Add(selectedRow.Cells[selectedRow.Cells.Count - 1].Value.ToString());
			}

			ContextArgs args = new ContextArgs(filepaths.ToArray());
			if (null != MessageSelected)
				MessageSelected(sender, args);
		}

		public static event EventHandler<ContextArgs> MessageSelected;

		public void MessageSelectedHandler(object sender, ContextArgs e)
		{
			String[] msg = e.Message();
			foreach (String s in msg)
				System.Console.WriteLine(s);
		}

		public void OnLogFileChanged(object sender, FileSystemEventArgs e)
		{
			this.Refresh();
		}

		public void SendMailHandler(object sender, EventArgs e)
		{
			String[] rcvAddress = new String[] { "Log Report Team" };
			List<String> attachedFiles = new List<String>();
			attachedFiles.Add(m_filepath);
			String body = "See attachment\n\n\n";
			String subject = "Universal Log Report from " + Environment.UserName;

			// Also attach possible error logs or similar
			foreach (KeyValuePair<String, DataTable> pair in targetDataMap)
			{
				int msg_idx = pair.Value.Columns.IndexOf("Message");
				foreach (DataRow row in pair.Value.Rows)
				{
					String msg = row.ItemArray[msg_idx].ToString();
					if (msg.Length < 260 )
					{
						// Hacky attempt to recognize message as path (lengths smaller than MAX_Path)
						try
						{
							msg = Path.GetFullPath(msg);
							cPredClass.compareString = msg;

							if (File.Exists(msg) && (attachedFiles.Find(cPredClass.PredFunc)==null))
								attachedFiles.Add(msg);

						}
						catch (Exception)
						{
							// ignored ( illegal path )
						}
					}
				}
			}

			OIUtility.CreateEmail(rcvAddress, subject, body, attachedFiles.ToArray() );
		}

		internal class cPredClass
		{
			public static bool PredFunc(String s)
			{
				return s == compareString;
			}

			public static String compareString = "";
		}
	}
}
