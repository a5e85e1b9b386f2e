/*
 * Loads a list of cutscenes for the selected project, shows each one as a row with its name, its
 * Modified value and an approval checkbox, and lets the user toggle approvals, save them and
 * submit them. The shared state is cutList. getCutsceneNames replaces it, cutInfo.readApprovalFile
 * applies saved approvals to it, and UpdateListView draws rows from it. The selection handler and
 * the save button then change it or write it out. The filter checkboxes and the text box all go
 * through SetFilters, which rebuilds every row, and picking another project in DLC_List repeats
 * the constructor's load sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LORVIVIO.Configuration;
using LORVIVIO.Editor.Controls;
using Label = System.Windows.Controls.Label;

namespace CAT
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RsMainWindow
    {
        /// <summary>
        /// Reads and writes the approval file, using whatever approval flags cutList currently
        /// holds.
        /// </summary>
        CutInfo cutInfo;
        /// <summary>
        /// Maps each cutscene name to its CutDef; it is the key source for row Tags and for lookups
        /// in the selection handler.
        /// </summary>
        Dictionary<string, CutDef> cutList;
        string currentVersion;
        /// <summary>
        /// Chooses where names come from: true lists the files in the !!Cutlists folder, false
        /// lists the folder names under the branch's cuts path. Only this initializer sets it in
        /// this class.
        /// </summary>
        private bool ReadConcats = true;
        public MainWindow()
        {
            InitializeComponent();
            // Must run before projectConfig.branch is read by the title line and the DLC
            // registration below.
            projectConfig.init();
            cutInfo = new CutInfo();
            currentVersion = string.Format("V:{0} {1}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version, "");
            this.Title = string.Format("CAT (Cutscene Approval Tool) Version:{0} Project: {1}",currentVersion, projectConfig.branch.Project.Name);
            // Registers the base project under the key "None" so it can be chosen like a DLC
            // project; Dictionary.Add throws if that key already exists.
            projectConfig.g_Config.DLCProjects.Add("None", projectConfig.branch.Project);

            DLC_List.ItemsSource = projectConfig.g_Config.DLCProjects;
            DLC_List.SelectedIndex = DLC_List.Items.Count-1;
            // The order matters: approvals can only be applied once cutList holds the names, and
            // the view draws from cutList.
            getCutsceneNames();
            cutInfo.readApprovalFile(cutList);
            UpdateListView(filter.showAll);
        }

        private void getCutsceneNames()
        {
            // A fresh dictionary on each call, so switching projects drops the previous project's
            // entries.
            cutList = new Dictionary<string, CutDef>();
            if (ReadConcats)
            {
                string ToolCutlistsPath = Path.Combine(projectConfig.branch.Project.Root, "assets_ng", "cuts", "!!Cutlists");
                var res = MessageBox.Show(String.Format("syning to the latest Concats path {0}\\...",ToolCutlistsPath), "Sync Concats", System.Windows.MessageBoxButton.OK);

                if (res == MessageBoxResult.OK)
                {
                    // The "\..." suffix is appended to the folder and passed as the path to sync.
                    string[] concatPath = new string[] { ToolCutlistsPath + "\\..."};
                    sourceControl.sync(concatPath);
                }
                if (Directory.Exists(ToolCutlistsPath))
                {
                    var files = Directory.GetFiles(ToolCutlistsPath);
                    foreach (var file in files)
                    {
                        // The key is the file name without its extension, so "intro.xml" gives
                        // "intro"; two files sharing a base name would give the same key, and Add
                        // would throw ArgumentException.
                        var key = Path.GetFileNameWithoutExtension(file);
                        // This branch hands CutDef the full file path, while the folder branch
                        // below hands it only the bare name.
                        var cutdef = new CutDef(file);
                        cutList.Add(key, cutdef);
                    }
                }
            }
            else
            {
                string path = Path.Combine(projectConfig.branch.Assets, "cuts");
                if (!Directory.Exists(path))
                {
                    var res = MessageBox.Show(String.Format("Looks like you need to sync to the latest cuts path {0}", path), "No cuts Found", MessageBoxButton.YesNo);
                    if (res == MessageBoxResult.Yes)
                    {
                        string[] cutPath = new string[] { path + "\\..."};
                        sourceControl.sync(cutPath);
                    }
                }

                var directories = Directory.GetDirectories(path);
                foreach (var directory in directories)
                {
                    // Strips anything after the last dot in a folder name, so "cut.v2" becomes
                    // "cut". Folders whose names start with "!!", such as the cutlists folder, are
                    // skipped.
                    var key = Path.GetFileNameWithoutExtension(directory);
                    if (!key.StartsWith("!!"))
                    {
                        var cutdef = new CutDef(key);
                        cutList.Add(key, cutdef);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds every row on each call. A row is a horizontal panel of name label, Modified
        /// label and checkbox, and the checkbox sits at index 2, which _ListBox_SelectionChanged
        /// depends on. Tag carries the cutList key.
        /// </summary>
        private void UpdateListView(filter shownFilter)
        {
            _ListBox.Items.Clear();
            foreach (KeyValuePair<string, CutDef> keyvalue in cutList)
            {
                ListBoxItem item = new ListBoxItem();
                StackPanel panel = new StackPanel();
                panel.Orientation = Orientation.Horizontal;
                Label labelName = new Label();
                labelName.Width = 130;
                labelName.Height = 24;
                labelName.Content = keyvalue.Key;
                labelName.Foreground = Brushes.White;
                Label labelDate = new Label();
                labelDate.Width = 100;
                labelDate.Content = keyvalue.Value.Modified;
                labelDate.Foreground = Brushes.Orange;
                CheckBox chkBox = new CheckBox();
                // Clicks cannot toggle the box directly, so approval changes only through row
                // selection.
                chkBox.IsHitTestVisible = false;
                chkBox.IsChecked = keyvalue.Value.isApproved;
                if (chkBox.IsChecked == true)
                {
                    chkBox.Background = Brushes.Green;
                }
                else
                {
                    chkBox.Background = Brushes.Red;
                }

                panel.Children.Add(labelName);
                panel.Children.Add(labelDate);
                panel.Children.Add(chkBox);
                item.Content = panel;
                item.Tag = keyvalue.Key;
                // A row is added only if it matches the approval filter and the text prefix; rows
                // built for excluded entries are thrown away.
                if ((shownFilter == filter.showApproved) && keyvalue.Value.isApproved)
                {
                    if (PassesTextFilter(keyvalue.Key))
                    {
                        _ListBox.Items.Add(item);
                    }
                }
                else if ((shownFilter == filter.showUnapproved) && !keyvalue.Value.isApproved)
                {
                    if (PassesTextFilter(keyvalue.Key))
                    {
                        _ListBox.Items.Add(item);
                    }

                }
                else if (shownFilter == filter.showAll)
                {
                    if (PassesTextFilter(keyvalue.Key))
                    {
                        _ListBox.Items.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Case-insensitive prefix match against textBox2. For example, "IN" matches "intro_01",
        /// and an empty box lets every name through.
        /// </summary>
        private bool PassesTextFilter(string cutName)
        {
            bool retval = false;
            if (cutName.ToLower().StartsWith(textBox2.Text.ToLower()))
            {
                retval = true;
            }
            else if (textBox2.Text == "")
            {
                retval = true;
            }
            return retval;
        }

        private void SetFilters()
        {
            // If both boxes were ticked, Approved would win. The checked handlers untick the other
            // box, so normally only one is set.
            filter curr = filter.showAll;
            if (chk_Approved.IsChecked.Value)
            {
                curr = filter.showApproved;
            }
            else if (Chk_Unapproved.IsChecked.Value)
            {
                curr = filter.showUnapproved;
            }
            UpdateListView(curr);
        }

        /// <summary>
        /// Selecting a row flips its approval. Selecting the already selected row raises no
        /// SelectionChanged, so another row must be chosen before the same one can be toggled
        /// again.
        /// </summary>
        private void _ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem lbi = _ListBox.SelectedItem as ListBoxItem;
            if (lbi != null)
            {
                if (lbi.Tag != null)
                {
                    StackPanel p = lbi.Content as StackPanel;
                    CheckBox cb = p.Children[2] as CheckBox;
                    cb.IsChecked = !cb.IsChecked;
                    // Writes the new state back into cutList so that saving persists it. The view
                    // is not refiltered, so a toggled row stays visible until the next SetFilters.
                    cutList[lbi.Tag.ToString()].isApproved = cb.IsChecked.Value;
                    if (cb.IsChecked == true)
                    {
                        cb.Background = Brushes.Green;
                    }
                    else
                    {
                        cb.Background = Brushes.Red;
                    }
                }
            }
        }
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Writes every entry's current approval, including entries hidden by the filters.
            cutInfo.saveApprovalFile(cutList);
            this.StatusContent = "File has been Updated at: " + DateTime.Now;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Clears the Approved filter box so the Unapproved one is the only filter in effect.
            chk_Approved.IsChecked = false;
            SetFilters();
        }

        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            // Clears the Unapproved filter box so the Approved one is the only filter in effect.
            Chk_Unapproved.IsChecked = false;
            SetFilters();
        }

        private void Chk_Unapproved_Unchecked(object sender, RoutedEventArgs e)
        {
            SetFilters();
        }

        private void textBox2_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetFilters();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(string.Format("Cutscene Approval Tool \n{0}\n(tools.support@example.com)", currentVersion), "About");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The status line is updated only when submit reports success; on failure only the
            // error box is shown.
            if (sourceControl.submit())
            {
                this.StatusContent = "File has been Submitted at: " + DateTime.Now;
                MessageBox.Show("FIle has been Submitteded");
            }
            else
            {
                MessageBox.Show(String.Format("{0} could not be submitted.", CutInfo.ApprovalFilename), "Submit failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void DLC_List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Assumes the selected value is an IProject. The branch is switched before reloading
            // because getCutsceneNames reads projectConfig.branch.
            projectConfig.targetProject = (LORVIVIO.Configuration.IProject)DLC_List.SelectedValue;   
            projectConfig.branch = projectConfig.targetProject.DefaultBranch;
            getCutsceneNames();
            cutInfo.readApprovalFile(cutList);
            // Resets to showAll even if a filter box is still ticked, though the text in textBox2
            // still narrows the rows.
            UpdateListView(filter.showAll);
        }
    }
}
