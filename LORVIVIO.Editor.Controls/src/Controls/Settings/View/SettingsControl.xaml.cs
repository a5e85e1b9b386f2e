/*
 * Hosts a settings editor made of a category tree, a search box that filters the tree, and a
 * content area that shows the selected category's control. When a SettingsViewModel becomes the
 * data context, the control waits until the dispatcher is idle. It then initialises the tree's
 * child nodes recursively and reselects the category the view model remembers. Picking a category
 * stores it on the view model, binds its page to the store the first time that page is shown, and
 * swaps the content area.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Editor.Controls.Helpers;
using LORVIVIO.Editor.Controls.Settings.ViewModel;

namespace LORVIVIO.Editor.Controls.Settings.View
{
    /// <summary>
    /// Interaction logic for SettingsControl.xaml
    /// </summary>
    public partial class SettingsControl : UserControl
    {
        /// <summary>
        /// Category handled by the last selection change, so a repeated notification for the same
        /// item does not reload its content.
        /// </summary>
        private SettingsCategoryViewModel _selected;

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsControl"/> class.
        /// </summary>
        public SettingsControl()
        {
            this.InitializeComponent();
            this.DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object s, DependencyPropertyChangedEventArgs e)
        {
            // A cleared data context is ignored; any other type that is not a SettingsViewModel
            // throws.
            if (e.NewValue == null)
            {
                return;
            }

            SettingsViewModel nvm = e.NewValue as SettingsViewModel;
            if (nvm == null)
            {
                throw new NotSupportedException("Needs to be a SettingsViewModel.");
            }

            // Deferred to ContextIdle so it runs after work queued at higher priority. Nodes are
            // initialised before selecting so that SelectItem can reach a nested category.
            this.Dispatcher.BeginInvoke(
                new Action(() => {
                    foreach (VirtualisedTreeNode node in this.TreeView.RootNodes)
                    {
                        this.LoadChildNodes(node);
                    }

                    if (nvm.SelectedCategory != null)
                    {
                        this.TreeView.SelectItem(
                            nvm.SelectedCategory, SelectionAction.SingleSelection, true);
                    }
                }),
                System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        private void SearchControlSearchStarted(object sender, RoutedEventArgs e)
        {
            string text = this.SearchControl.SearchText;
            // Cleared before the type check, so a search without a SettingsViewModel leaves the
            // tree unfiltered.
            this.TreeView.FilteredItemsSource = null;
            SettingsViewModel dataContext = this.DataContext as SettingsViewModel;
            if (dataContext != null)
            {
                FilteredItemsSource source = new FilteredItemsSource();
                this.TreeView.FilteredItemsSource = source;
                foreach (SettingsCategoryViewModel category in dataContext.AllCategories)
                {
                    // This is a case-sensitive ordinal substring test, so "Font" matches "Fonts"
                    // but not "font size". An empty search text matches every category.
                    if (category.Text.Contains(text))
                    {
                        source.Add(category);
                    }
                }
            }
        }

        private void SearchControlSearchStopped(object sender, RoutedEventArgs e)
        {
            this.TreeView.FilteredItemsSource = null;
        }

        private void LoadChildNodes(VirtualisedTreeNode node)
        {
            if (node?.Item == null)
            {
                return;
            }

            // A node that is still loading asynchronously is skipped along with its whole subtree.
            if (node.IsExpandingAsynchronously || node.IsRefreshingAsynchronously)
            {
                return;
            }

            node.InitialiseChildNodes();
            foreach (VirtualisedTreeNode childNode in node.ChildNodes)
            {
                this.LoadChildNodes(childNode);
            }
        }

        private void TreeViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SettingsCategoryViewModel vm = this.TreeView.RealSelectedItem as SettingsCategoryViewModel;
            // Reference comparison sidesteps any equality overloads on the view model type.
            if ((object)vm != (object)this._selected)
            {
                if (vm == null)
                {
                    this.SettingsContent.Content = null;
                }
                else
                {
                    SettingsViewModel viewModel = this.DataContext as SettingsViewModel;
                    if (viewModel != null)
                    {
                        viewModel.SelectedCategory = vm;
                        // ShownPages records which pages are already bound, so each page binds to
                        // the store only once.
                        if (!viewModel.ShownPages.Contains(vm.Page))
                        {
                            viewModel.ShownPages.Add(vm.Page);
                            vm.Page.BindSettings(viewModel.Store);
                        }
                    }

                    // The content is shown even when the data context is not a SettingsViewModel,
                    // but in that case the page stays unbound.
                    this.SettingsContent.Content = vm.Control;
                }
            }

            // Updated on every call, including to null when the selection is cleared.
            this._selected = vm;
        }
    } // LORVIVIO.Editor.Controls.Settings.View.SettingsControl {Class}
} // LORVIVIO.Editor.Controls.Settings.View {Namespace}
