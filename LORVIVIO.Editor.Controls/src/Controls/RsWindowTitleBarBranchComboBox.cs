/*
 * Lists the current project's branch names in a combo box in a window title bar, and sets the
 * selected branch on the application's config provider. The list is filled when the control loads,
 * but only if the application is an initialised RsApplication whose project has a config. Only in
 * that case is the selection handler attached, so otherwise selections do nothing. HitTest marks
 * the control as client area so it takes mouse input inside the title bar.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Configuration;
using LORVIVIO.Interop.Microsoft.Windows;

namespace LORVIVIO.Editor.Controls
{
    public class RsWindowTitleBarBranchComboBox : ComboBox, INonClientArea
    {
        static RsWindowTitleBarBranchComboBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RsWindowTitleBarBranchComboBox),
                new FrameworkPropertyMetadata(typeof(RsWindowTitleBarBranchComboBox)));
        }

        #region Constuctors
        public RsWindowTitleBarBranchComboBox()
        {
            this.Loaded += new RoutedEventHandler(OnLoaded);
        }
        #endregion

        #region INonClientArea Implementation
        /// <summary>
        /// Indicates that the combobox is interactable within a window title bar.
        /// </summary>
        /// <param name="point">The point to test.</param>
        /// <returns>A value that indicates what section of a window’s nonclient area is at the specified screen coordinate.</returns>
        public NcHitTestResult HitTest(Point point)
        {
            // Returning HTCLIENT for every point makes the whole control count as client area, so
            // clicks reach the combo box instead of starting a window drag.
            return NcHitTestResult.HTCLIENT;
        }
        #endregion // INonClientArea Implementation

        #region Control Event Handlers
        private void OnLoaded(Object sender, RoutedEventArgs e)
        {
            try
            {
                RsApplication app = (Application.Current as RsApplication);
                if (app == null || !app.ApplicationInitialised)
                {
                    return;
                }

                IProject project = app.CommandOptions.Project;
                if (project == null || project.Config == null)
                {
                    return;
                }

                // The items are the branch dictionary's keys copied into a list, so
                // OnSelectionChanged can look the selected name up again in the same dictionary.
                IList<String> branchnames = new List<String>(project.Branches.Keys);
                SetValue(ItemsControl.ItemsSourceProperty, branchnames);
                this.SelectionChanged += new SelectionChangedEventHandler(OnSelectionChanged);
            }
            finally { }
        }

        private void OnSelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            RsApplication app = (Application.Current as RsApplication);
            if (app == null || !app.ApplicationInitialised)
            {
                return;
            }

            IProject project = app.CommandOptions.Project;
            if (project == null || project.Config == null)
            {
                return;
            }

            LORVIVIO.Configuration.IConfigProvider provider = app.GetService<LORVIVIO.Configuration.IConfigProvider>();
            if (provider == null)
            {
                return;
            }

            // SelectedItem is null when nothing is selected, so a cleared selection leaves the
            // provider unchanged.
            String branchName = this.SelectedItem as String;
            if (branchName == null)
            {
                return;
            }

            IBranch newBranch;
            // The result is ignored: a name that is not found leaves newBranch null, and that null
            // is then assigned to the provider.
            project.Branches.TryGetValue(branchName, out newBranch);
            provider.Branch = newBranch;
        }
        #endregion // Control Event Handlers
    } // LORVIVIO.Editor.Controls.RsWindowTitleBarBranchComboBox {Class}
} // LORVIVIO.Editor.Controls {Namespace}
