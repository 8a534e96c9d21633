/*
 * A window that lists workflows in a data grid and remembers which column it was sorted by, and in
 * which direction. Closing the window only hides it, so the same instance can be shown again.
 * Header clicks record the chosen column and direction in two fields and in two memory-cache
 * entries that expire after two hours. A newly built window reads those entries back and sorts the
 * grid's default collection view once it has loaded.
 */
using CyneTro.Loading;
using CyneTro.MemoryCacheProviders;
using CyneTro.Utilities;
using Quartz;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace CyneTro.Views
{
    public partial class WorkflowListView : Window
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(WorkflowListView));

        /// <summary>
        /// Shared state between the constructor, which restores it from the cache, and the
        /// header-click handler, which updates it.
        /// </summary>
        private DataGridColumnHeader _lastHeaderClicked;
        private ListSortDirection _lastDirection;

        /// <summary>
        /// Cancelling the close keeps this instance alive, and hiding it first removes it from the
        /// screen.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            Hide();
            // don't close, hide instead
            e.Cancel = true;
            base.OnClosing(e);
        }

        /// <summary>
        /// Clicks on headers whose text is listed here leave the remembered sort unchanged.
        /// </summary>
        private readonly string[] unsortedColumns = new string[] { "", "Edit" };

        public WorkflowListView()
        {
            InitializeComponent();
            Title = $"Postbox™ for Windows by Elnolix ({new ProgramVersionInfo().GetVersionString()})";

            var direction = ListSortDirection.Ascending;
            var headerName = "Name";
            // Sorting falls back to ascending by "Name" unless both cache entries exist, so a
            // direction is never paired with a missing header.
            if (MemoryCacheProvider.Contains("lastHeaderClicked") && MemoryCacheProvider.Contains("lastDirection"))
            {
                _lastHeaderClicked = MemoryCacheProvider.Get<DataGridColumnHeader>("lastHeaderClicked");
                _lastDirection = MemoryCacheProvider.Get<ListSortDirection>("lastDirection");
                direction = _lastDirection;
                headerName = (string)_lastHeaderClicked.Column.Header;
            }

            // The column lookup and sort run on Loaded, against the grid as loaded.
            Loaded += (s, e) =>
            {
                DataGridColumn defaultSortCol = WorkflowListDg.Columns.FirstOrDefault(x => (string)x.Header == headerName);
                // Setting SortDirection marks the header, while Sort reorders the items
                // themselves.
                defaultSortCol.SortDirection = direction;
                Sort(defaultSortCol.SortMemberPath, defaultSortCol.SortDirection.Value);
            };
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The dynamic call is resolved at runtime, so the DataContext must expose a settable
            // EditId, and the hyperlink's Tag must hold an int.
            if (DataContext != null)
            {
                ((dynamic)DataContext).EditId = (int)((Hyperlink)sender).Tag;
            }
        }

        private void WorkflowListDg_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var x = WorkflowListDg.DataContext;
        }

        private void NewPostbox_Click(object sender, RoutedEventArgs e)
        {
            // Setting.Matrix is used as a URL prefix, with the path appended directly.
            var url = $"{Setting.Matrix}dashboard/send";
            Process.Start(new ProcessStartInfo(url));
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Only clicks on a header that belongs to a column are handled.
            if (e.OriginalSource is DataGridColumnHeader headerClicked && headerClicked.Column != null)
            {
                if (unsortedColumns.Contains(headerClicked.Column.Header.ToString()))
                {
                    return;
                }

                ListSortDirection direction;
                // The same header flips the stored direction, so Ascending becomes Descending. For
                // a different header, a header already marked Ascending gives Descending, and
                // anything else gives Ascending.
                if (headerClicked == _lastHeaderClicked)
                {
                    direction = _lastDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                }
                else
                {
                    direction = headerClicked.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                }

                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;

                MemoryCacheProvider.Set("lastHeaderClicked", headerClicked, TimeSpan.FromHours(2));
                MemoryCacheProvider.Set("lastDirection", direction, TimeSpan.FromHours(2));
            }

        }

        /// <summary>
        /// Replaces any existing sort with a single description and refreshes the view. Without an
        /// ItemsSource it does nothing, and errors are logged rather than rethrown.
        /// </summary>
        private void Sort(string sortBy, ListSortDirection direction)
        {
            try
            {
                if (WorkflowListDg.ItemsSource != null)
                {
                    ICollectionView dataView =
                      CollectionViewSource.GetDefaultView(WorkflowListDg.ItemsSource);

                    dataView.SortDescriptions.Clear();
                    SortDescription sd = new SortDescription(sortBy, direction);
                    dataView.SortDescriptions.Add(sd);
                    dataView.Refresh();
                }
            }
            catch (Exception exc)
            {
                logger.Error("Failed to execyter Sort operation", exc);
            }
        }
    }
}
