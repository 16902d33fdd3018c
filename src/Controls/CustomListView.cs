/*
 * Builds the columns of its GridView from ColumnCollection and keeps three things in step with
 * them: the ribbon menu items that show or hide each column, the ColumnLayout string, and the
 * sort. Any change to the column collection runs UpdateColumns, which re-subscribes to the
 * columns, rebuilds the menu items, then applies the layout and the sort. SaveColumnLayout writes
 * the view's current columns back to ColumnLayout, and a guard flag stops that write from being
 * applied again. Sorting uses the clicked header or, when no header has been clicked,
 * DefaultColumnSort. The SelectionFilter is installed as the items filter and refreshed whenever
 * one of its properties changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Serilog;

namespace DanceWizard.Controls
{
    // A ListView showing a GridView built from a collection of CustomListViewColumn.
    // ColumnLayout ("Name:140,Hall:110,...": the visible columns in order with their widths) is
    // applied to the columns and written back by SaveColumnLayout; a click on a column header sorts
    // the list by that column; the RibbonColumnMenuItems show or hide the columns.
    public class CustomListView : ListView, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion // INotifyPropertyChanged implementation

        // Raised when the ribbon menu items for showing and hiding the columns change.
        public event EventHandler RibbonColumnMenuItemsChanged;

        /// <summary>
        /// The view actually shown; its Columns hold the GridViewColumns of the displayed
        /// CustomListViewColumns, in display order.
        /// </summary>
        private GridView ColumnView;
        /// <summary>
        /// The columns whose IsDisplayedChanged is subscribed. They are kept apart from
        /// ColumnCollection so that the handlers can still be removed after the collection has
        /// changed or been replaced.
        /// </summary>
        private List<CustomListViewColumn> WatchedColumns;
        /// <summary>
        /// Set while ApplyColumnLayout sets IsDisplayed on every column, so that
        /// Column_IsDisplayedChanged does not add or remove GridViewColumns in the middle of the
        /// rebuild.
        /// </summary>
        private bool ApplyingColumnLayout;
        /// <summary>
        /// Set while SaveColumnLayout writes ColumnLayout, so that the change callback does not
        /// clear and rebuild the columns from the string just written.
        /// </summary>
        private bool SavingColumnLayout;
        /// <summary>
        /// The column chosen by a header click; null means DefaultColumnSort applies.
        /// </summary>
        private CustomListViewColumn SortColumn;
        private ListSortDirection SortDirection;
        private SortAdorner SortAdorner;
        /// <summary>
        /// The column whose header was last clicked or right clicked; SizeColumnToFit acts on it.
        /// </summary>
        private CustomListViewColumn CurrentColumn;

        //==  CustomListView  ======================================================
        public CustomListView()
        {
            // The GridView is created once and kept; only its Columns change afterwards.
            this.ColumnView = new GridView();
            this.View = this.ColumnView;
            this.WatchedColumns = new List<CustomListViewColumn>();
            this.RibbonColumnMenuItems = new List<RibbonMenuItem>();
            // Assigning this collection runs DefaultColumnSortChanged, which subscribes to it and
            // applies the (empty) sort.
            this.DefaultColumnSort = new ObservableCollection<CustomListViewSortDescription>();
            // Header clicks bubble up from the GridViewColumnHeaders, so one handler on the list
            // serves every column.
            this.AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(this.ColumnHeader_Click));
        }

        #region Properties

        // The columns the list can show.
        public ObservableCollection<CustomListViewColumn> ColumnCollection
        {
            get { return (ObservableCollection<CustomListViewColumn>)GetValue(ColumnCollectionProperty); }
            set { SetValue(ColumnCollectionProperty, value); }
        }

        public static readonly DependencyProperty ColumnCollectionProperty =
            DependencyProperty.Register("ColumnCollection", typeof(ObservableCollection<CustomListViewColumn>), typeof(CustomListView), new PropertyMetadata(null, ColumnCollectionChanged));

        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one, so that
        /// only the current collection drives rebuilds, then rebuilds at once.
        /// </summary>
        private static void ColumnCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomListView list = (CustomListView)d;
            if (e.OldValue is ObservableCollection<CustomListViewColumn> oldColumns)
            {
                oldColumns.CollectionChanged -= list.ColumnCollection_CollectionChanged;
            }
            if (e.NewValue is ObservableCollection<CustomListViewColumn> newColumns)
            {
                newColumns.CollectionChanged += list.ColumnCollection_CollectionChanged;
            }
            list.UpdateColumns();
        }

        private void ColumnCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Each add or remove rebuilds everything. Adding N columns one at a time therefore
            // runs UpdateColumns N times.
            this.UpdateColumns();
        }

        // The visible columns in order with their widths: "Name:140,Hall:110,...".
        public string ColumnLayout
        {
            get { return (string)GetValue(ColumnLayoutProperty); }
            set { SetValue(ColumnLayoutProperty, value); }
        }

        public static readonly DependencyProperty ColumnLayoutProperty =
            DependencyProperty.Register("ColumnLayout", typeof(string), typeof(CustomListView),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ColumnLayoutChanged));

        private static void ColumnLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomListView list = (CustomListView)d;
            // Only an outside change, such as loading settings, is applied. The list's own save is
            // skipped.
            if (!list.SavingColumnLayout)
            {
                list.ApplyColumnLayout();
            }
        }

        // The sort used until the user clicks a column header.
        public ObservableCollection<CustomListViewSortDescription> DefaultColumnSort
        {
            get { return (ObservableCollection<CustomListViewSortDescription>)GetValue(DefaultColumnSortProperty); }
            set { SetValue(DefaultColumnSortProperty, value); }
        }

        public static readonly DependencyProperty DefaultColumnSortProperty =
            DependencyProperty.Register("DefaultColumnSort", typeof(ObservableCollection<CustomListViewSortDescription>), typeof(CustomListView), new PropertyMetadata(null, DefaultColumnSortChanged));

        private static void DefaultColumnSortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomListView list = (CustomListView)d;
            if (e.OldValue is ObservableCollection<CustomListViewSortDescription> oldSort)
            {
                oldSort.CollectionChanged -= list.DefaultColumnSort_CollectionChanged;
            }
            if (e.NewValue is ObservableCollection<CustomListViewSortDescription> newSort)
            {
                newSort.CollectionChanged += list.DefaultColumnSort_CollectionChanged;
            }
            // The handler is called directly, with null arguments, so that the new collection
            // takes effect at once.
            list.DefaultColumnSort_CollectionChanged(list, null);
        }

        // A new default sort replaces the sort the user chose by clicking a header.
        private void DefaultColumnSort_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RemoveSortAdorner();
            this.SortColumn = null;
            this.ApplySort();
        }

        // The filter deciding which items are shown; the list is refreshed when the filter changes.
        public DanceSelectionFilter SelectionFilter
        {
            get { return (DanceSelectionFilter)GetValue(SelectionFilterProperty); }
            set { SetValue(SelectionFilterProperty, value); }
        }

        public static readonly DependencyProperty SelectionFilterProperty =
            DependencyProperty.Register("SelectionFilter", typeof(DanceSelectionFilter), typeof(CustomListView), new PropertyMetadata(null, SelectionFilterChanged));

        private static void SelectionFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomListView list = (CustomListView)d;
            if (e.OldValue is DanceSelectionFilter oldFilter)
            {
                oldFilter.PropertyChanged -= list.SelectionFilter_PropertyChanged;
            }
            if (e.NewValue is DanceSelectionFilter newFilter)
            {
                newFilter.PropertyChanged += list.SelectionFilter_PropertyChanged;
            }
            list.ApplyFilter();
        }

        private void SelectionFilter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When no filter is installed (SelectionFilter null, or the items cannot filter),
            // there is nothing to re-evaluate.
            if (this.Items.Filter != null)
            {
                this.Items.Refresh();
            }
        }

        // True while the list is sorted.
        private bool __IsSorted;
        public bool IsSorted
        {
            get { return __IsSorted; }
            private set
            {
                // PropertyChanged is raised only on a real change, because ApplySort sets this on
                // every run.
                if (__IsSorted != value)
                {
                    __IsSorted = value;
                    Notify("IsSorted");
                }
            }
        }

        // The menu items showing or hiding the columns, for a RibbonMenuButton.
        public List<RibbonMenuItem> RibbonColumnMenuItems { get; private set; }

        #endregion

        #region Columns

        //==  AddListViewColumn  ===================================================
        /// <summary> Adds a column showing displayMemberName (through the converter if given) </summary>
        //==========================================================================
        public CustomListViewColumn AddListViewColumn(string columnName, string displayMemberName, bool alwaysVisible = false, IValueConverter converter = null)
        {
            CustomListViewColumn column = new CustomListViewColumn(alwaysVisible, columnName, displayMemberName, converter);
            // When no collection exists, assigning a new one runs a rebuild with no columns, and
            // the Add below then runs a second rebuild.
            if (this.ColumnCollection == null)
            {
                this.ColumnCollection = new ObservableCollection<CustomListViewColumn>();
            }
            this.ColumnCollection.Add(column);
            return column;
        }

        //==  UpdateColumns  =======================================================
        /// <summary> Rebuilds the ribbon menu items and the shown columns from ColumnCollection </summary>
        //==========================================================================
        private void UpdateColumns()
        {
            // Handlers are removed from the columns of the previous pass before the new ones are
            // added. A column kept across rebuilds therefore has exactly one handler, and removed
            // columns no longer call back.
            foreach (CustomListViewColumn column in this.WatchedColumns)
            {
                column.IsDisplayedChanged -= this.Column_IsDisplayedChanged;
            }
            this.WatchedColumns.Clear();
            this.RibbonColumnMenuItems.Clear();

            if (this.ColumnCollection != null)
            {
                foreach (CustomListViewColumn column in this.ColumnCollection)
                {
                    column.IsDisplayedChanged += this.Column_IsDisplayedChanged;
                    this.WatchedColumns.Add(column);
                    // Only columns listed in the column menu get a menu item. The others can still
                    // be displayed by the layout.
                    if (column.InColumnList)
                    {
                        this.RibbonColumnMenuItems.Add(column.RibbonMenuItem);
                    }
                }
            }

            this.ApplyColumnLayout();
            // The sort is reapplied because the columns named by SortColumn or DefaultColumnSort
            // may have just appeared or disappeared.
            this.ApplySort();

            if (this.RibbonColumnMenuItemsChanged != null)
            {
                this.RibbonColumnMenuItemsChanged(this, EventArgs.Empty);
            }
        }

        //==  ApplyColumnLayout  ===================================================
        /// <summary>
        /// Shows the columns named in ColumnLayout, in its order and with its widths, and the
        /// always visible columns; with no layout every column is shown.
        /// </summary>
        //==========================================================================
        private void ApplyColumnLayout()
        {
            // The view is emptied first so that each GridViewColumn is added back only once, in
            // the new order.
            this.ColumnView.Columns.Clear();
            if (this.ColumnCollection == null)
            {
                return;
            }

            List<CustomListViewColumn> shown = new List<CustomListViewColumn>();
            bool hasLayout = !String.IsNullOrWhiteSpace(this.ColumnLayout);
            if (hasLayout)
            {
                // For example, "Name:140,Hall,Tempo:x,Foo:90" shows Name at width 140, then Hall
                // and Tempo sized to their contents (no width, and a width that does not parse,
                // both give NaN). Foo is dropped when no column has that name. A name given twice
                // keeps its first place and width.
                foreach (string entry in this.ColumnLayout.Split(','))
                {
                    // LastIndexOf lets a column name itself contain a colon; only the text after
                    // the last colon is the width.
                    int colon = entry.LastIndexOf(':');
                    string name = (colon < 0) ? entry.Trim() : entry.Substring(0, colon).Trim();
                    CustomListViewColumn column = this.FindColumn(name);
                    if (column != null && !shown.Contains(column))
                    {
                        double width;
                        // Widths are always read in the invariant culture, which matches
                        // SaveColumnLayout. A stored "140.5" therefore means the same width in
                        // every locale.
                        if (colon < 0 || !Double.TryParse(entry.Substring(colon + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out width))
                        {
                            width = double.NaN;
                        }
                        column.GridViewColumn.Width = width;
                        shown.Add(column);
                    }
                }
            }
            // With no layout, every column is shown in collection order. With a layout, the
            // columns it does not name are added after the named ones, but only if they cannot be
            // hidden.
            foreach (CustomListViewColumn column in this.ColumnCollection)
            {
                // A column that cannot be hidden has its menu item disabled.
                if (!shown.Contains(column) && (!hasLayout || !column.RibbonMenuItem.IsEnabled))
                {
                    shown.Add(column);
                }
            }

            this.ApplyingColumnLayout = true;
            foreach (CustomListViewColumn column in this.ColumnCollection)
            {
                // Every column's IsDisplayed is set, with the flag guarding the handler, so that
                // the checked state of the menu items matches the view.
                column.IsDisplayed = shown.Contains(column);
            }
            this.ApplyingColumnLayout = false;

            foreach (CustomListViewColumn column in shown)
            {
                this.ColumnView.Columns.Add(column.GridViewColumn);
            }
        }

        // Shows or hides a column when its menu item is checked or unchecked.
        private void Column_IsDisplayedChanged(object sender, bool isDisplayed)
        {
            // During ApplyColumnLayout the view is built afterwards from the shown list, so
            // changes made one by one here would be undone or duplicated.
            if (this.ApplyingColumnLayout)
            {
                return;
            }

            CustomListViewColumn column = (CustomListViewColumn)sender;
            if (isDisplayed)
            {
                // A column checked by the user is appended at the right end, not at its old place.
                // The Contains check keeps it from being added twice.
                if (!this.ColumnView.Columns.Contains(column.GridViewColumn))
                {
                    this.ColumnView.Columns.Add(column.GridViewColumn);
                }
            }
            else
            {
                this.ColumnView.Columns.Remove(column.GridViewColumn);
            }
        }

        /// <summary>
        /// Matches the name exactly, case included, and returns the first column with that name; an
        /// unknown name gives null.
        /// </summary>
        private CustomListViewColumn FindColumn(string columnName)
        {
            if (this.ColumnCollection != null)
            {
                foreach (CustomListViewColumn column in this.ColumnCollection)
                {
                    if (column.ColumnName == columnName)
                    {
                        return column;
                    }
                }
            }
            return null;
        }

        private CustomListViewColumn FindColumn(GridViewColumn gridViewColumn)
        {
            if (this.ColumnCollection != null)
            {
                foreach (CustomListViewColumn column in this.ColumnCollection)
                {
                    if (column.GridViewColumn == gridViewColumn)
                    {
                        return column;
                    }
                }
            }
            return null;
        }

        //==  SizeColumnToFit  =====================================================
        /// <summary> Sizes the column whose header was last clicked to fit its contents </summary>
        //==========================================================================
        public void SizeColumnToFit(object parameter = null)
        {
            // Nothing happens when no header has been clicked or when that column has since been
            // hidden.
            if (this.CurrentColumn != null && this.ColumnView.Columns.Contains(this.CurrentColumn.GridViewColumn))
            {
                SizeToFit(this.CurrentColumn.GridViewColumn);
            }
        }

        //==  SizeAllColumnsToFit  =================================================
        /// <summary> Sizes every shown column to fit its contents </summary>
        //==========================================================================
        public void SizeAllColumnsToFit(object parameter = null)
        {
            foreach (GridViewColumn gridViewColumn in this.ColumnView.Columns)
            {
                SizeToFit(gridViewColumn);
            }
        }

        private static void SizeToFit(GridViewColumn gridViewColumn)
        {
            // Setting the width to NaN sizes the column to its contents; it must change to take effect.
            if (double.IsNaN(gridViewColumn.Width))
            {
                gridViewColumn.Width = gridViewColumn.ActualWidth;
            }
            gridViewColumn.Width = double.NaN;
        }

        //==  SaveColumnLayout  ====================================================
        /// <summary>
        /// Writes the shown columns, in order with their widths, to ColumnLayout, whose binding
        /// stores it.
        /// </summary>
        //==========================================================================
        public void SaveColumnLayout(object parameter = null)
        {
            List<string> entries = new List<string>();
            foreach (GridViewColumn gridViewColumn in this.ColumnView.Columns)
            {
                CustomListViewColumn column = this.FindColumn(gridViewColumn);
                if (column != null)
                {
                    // A column sized to its contents has a NaN Width, so its rendered width is
                    // stored instead. For example, an auto-sized Name column 139.6 pixels wide is
                    // saved as "Name:140" and comes back at a fixed 140.
                    double width = double.IsNaN(gridViewColumn.Width) ? gridViewColumn.ActualWidth : gridViewColumn.Width;
                    entries.Add(column.ColumnName + ":" + Math.Round(width).ToString(CultureInfo.InvariantCulture));
                }
            }

            // An empty view gives "", which ApplyColumnLayout reads as no layout, so every column
            // would be shown on reload.
            string layout = String.Join(",", entries);
            Log.Debug("CustomListView: {Name} SaveColumnLayout {Layout}", this.Name, layout);

            this.SavingColumnLayout = true;
            // With the default two-way binding, this assignment pushes the string to the bound
            // source, which stores it.
            this.ColumnLayout = layout;
            this.SavingColumnLayout = false;
        }

        // Remembers the column whose header is right clicked, for SizeColumnToFit.
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            DependencyObject element = e.OriginalSource as DependencyObject;
            // Walks up from the clicked element to its header. The walk stops at an element that
            // is not a Visual, such as a text Run, because VisualTreeHelper.GetParent only accepts
            // visual-tree elements.
            while (element != null && !(element is GridViewColumnHeader) && element is Visual)
            {
                element = VisualTreeHelper.GetParent(element);
            }
            if (element is GridViewColumnHeader header && header.Column != null)
            {
                // A right click on a header not backed by a column, or outside any header, leaves
                // the previous CurrentColumn in place.
                this.CurrentColumn = this.FindColumn(header.Column);
            }
            base.OnPreviewMouseRightButtonDown(e);
        }

        #endregion

        #region Sorting

        // Sorts by the clicked column, ascending first and then alternating.
        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;
            // The filler header to the right of the last column has no Column, so clicks on it are
            // ignored.
            if (header == null || header.Column == null)
            {
                return;
            }

            CustomListViewColumn column = this.FindColumn(header.Column);
            if (column == null)
            {
                return;
            }
            // A click on a column that cannot be sorted still makes it the target of
            // SizeColumnToFit.
            this.CurrentColumn = column;
            if (!column.IsSortable)
            {
                return;
            }

            ListSortDirection direction = ListSortDirection.Ascending;
            // Clicking the same column toggles its direction: Ascending, then Descending, then
            // Ascending again. Clicking another column always starts at Ascending.
            if (this.SortColumn == column && this.SortDirection == ListSortDirection.Ascending)
            {
                direction = ListSortDirection.Descending;
            }

            // The old header's arrow is removed before SortColumn changes, while the adorner still
            // points at that header.
            this.RemoveSortAdorner();
            this.SortColumn = column;
            this.SortDirection = direction;
            this.ApplySort();

            // A header without an adorner layer is still sorted; it just shows no arrow.
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(header);
            if (adornerLayer != null)
            {
                this.SortAdorner = new SortAdorner(header, direction);
                adornerLayer.Add(this.SortAdorner);
            }
        }

        //==  ClearSort  ===========================================================
        /// <summary> Shows the items in the order of the underlying collection </summary>
        //==========================================================================
        public void ClearSort()
        {
            this.RemoveSortAdorner();
            this.SortColumn = null;
            // The DefaultColumnSort is not reapplied here. The list stays unsorted until a header
            // click, a new default sort, a column change, or a new items source.
            if (this.Items.CanSort)
            {
                this.Items.SortDescriptions.Clear();
            }
            this.IsSorted = false;
        }

        // Sorts by the column the user clicked, otherwise by DefaultColumnSort.
        private void ApplySort()
        {
            // An items view that cannot sort is left as it is, and IsSorted keeps its previous
            // value.
            if (!this.Items.CanSort)
            {
                return;
            }

            this.Items.SortDescriptions.Clear();
            if (this.SortColumn != null)
            {
                // The sort uses the column's DisplayMemberName as the property path on the items,
                // not the column name.
                this.Items.SortDescriptions.Add(new SortDescription(this.SortColumn.DisplayMemberName, this.SortDirection));
            }
            else if (this.DefaultColumnSort != null)
            {
                // For example, default entries for "Dance" ascending and "Foo" descending, with no
                // column named Foo, sort by Dance's member only. Unknown names are skipped, not
                // reported.
                foreach (CustomListViewSortDescription sortDescription in this.DefaultColumnSort)
                {
                    CustomListViewColumn column = this.FindColumn(sortDescription.ColumnName);
                    if (column != null)
                    {
                        this.Items.SortDescriptions.Add(new SortDescription(column.DisplayMemberName, sortDescription.Direction));
                    }
                }
            }
            this.IsSorted = this.Items.SortDescriptions.Count > 0;
        }

        private void RemoveSortAdorner()
        {
            if (this.SortAdorner != null)
            {
                // The layer is looked up from the adorned header itself. It can be null once that
                // header has left the visual tree, and then only the reference is dropped.
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this.SortAdorner.AdornedElement);
                if (adornerLayer != null)
                {
                    adornerLayer.Remove(this.SortAdorner);
                }
                this.SortAdorner = null;
            }
        }

        #endregion

        #region Filtering

        private void ApplyFilter()
        {
            if (this.Items.CanFilter)
            {
                // A null filter removes the predicate, so every item is shown.
                this.Items.Filter = (this.SelectionFilter == null) ? null : new Predicate<object>(this.FilterItem);
            }
        }

        private bool FilterItem(object item)
        {
            // Only items for which the filter reports Match are shown; every other FilterResult
            // hides the item.
            return this.SelectionFilter == null || this.SelectionFilter.FilterObject(item) == FilterResult.Match;
        }

        #endregion

        // A new items source gets the current sort and filter.
        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            // The new items view starts without sort descriptions or a filter, so both are applied
            // again.
            this.ApplySort();
            this.ApplyFilter();
        }
    }
}
