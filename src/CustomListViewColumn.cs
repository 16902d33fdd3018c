/*
 * Describes one switchable column of a WPF list view. It builds a header, a GridViewColumn, a
 * context menu item and a ribbon menu item, and all of them show the column name. Both menu items
 * bind their checked state two-way to IsDisplayed, so ticking either one sets IsDisplayed. That
 * raises PropertyChanged and then IsDisplayedChanged with the new value. The public constructors
 * decide how cells get their text: either from a given binding or from the display member passed
 * through a converter. When a column is marked always visible, both of its menu items are
 * disabled.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Data;

namespace DanceWizard
{
        public class CustomListViewColumn : INotifyPropertyChanged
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

            #region IsDisplayed changed event

            private bool __IsDisplayed;

            public event EventHandler<bool> IsDisplayedChanged;
            protected virtual void OnIsDisplayedChanged(bool e)
            {
                if (IsDisplayedChanged != null)
                {
                    IsDisplayedChanged(this, e);
                }
            }

            #endregion

            #region Properties

            public string ColumnName { get; }

            public string DisplayMemberName { get; }

            public RibbonMenuItem RibbonMenuItem;

            public bool InColumnList { get; set; }

            public bool IsDisplayed 
            {
                get { return __IsDisplayed; }
                set
                {
                    // Assigning the current value does nothing, so the events fire only on a real
                    // change. A write-back of the same value from either bound menu item raises
                    // nothing.
                    if (value != __IsDisplayed)
                    {
                        __IsDisplayed = value;
                        Notify("IsDisplayed");
                        // PropertyChanged goes out first, so the bound menu items already show the
                        // new state when IsDisplayedChanged handlers run.
                        OnIsDisplayedChanged(__IsDisplayed);
                    }
                }
            }

            public bool IsSortable { get; set; }

            public GridViewColumn GridViewColumn { get; set; }

            public GridViewColumnHeader GridViewColumnHeader { get; }

            public MenuItem ContextMenuItem { get; set; }
            #endregion

            /// <summary>
            /// Builds the parts that both public constructors share. IsSortable starts true and
            /// IsDisplayed starts false until something sets it.
            /// </summary>
            private CustomListViewColumn(bool alwaysVisible, string columnName, string displayMemberName, bool inColumnList = true)
            {
                ColumnName = columnName;
                DisplayMemberName = displayMemberName;
                InColumnList = inColumnList;

                IsSortable = true;

                GridViewColumnHeader = new GridViewColumnHeader();
                GridViewColumnHeader.Content = columnName;
                // With the header as its own DataContext, bindings set on the header resolve
                // against the header itself.
                GridViewColumnHeader.DataContext = GridViewColumnHeader;

                GridViewColumn = new GridViewColumn();
                GridViewColumn.Header = GridViewColumnHeader;
                // Both menu items reuse this one Binding object. Each SetBinding call makes its
                // own binding expression, so both items track and write IsDisplayed.
                Binding isCheckedBinding = new Binding
                {
                    Source = this,
                    Path = new PropertyPath("IsDisplayed"),
                    Mode = BindingMode.TwoWay
                };

                // Create MenuItem for context menu
                ContextMenuItem = new MenuItem();
                ContextMenuItem.Header = columnName;
                ContextMenuItem.IsEnabled = !alwaysVisible;
                ContextMenuItem.IsCheckable = true;
                ContextMenuItem.SetBinding(MenuItem.IsCheckedProperty, isCheckedBinding);

                // Create RibbonMenuItem
                RibbonMenuItem = new RibbonMenuItem();
                RibbonMenuItem.Header = columnName;
                RibbonMenuItem.IsEnabled = !alwaysVisible;
                RibbonMenuItem.IsCheckable = true;
                // RibbonMenuItem derives from MenuItem, so MenuItem's IsChecked property applies
                // here.
                RibbonMenuItem.SetBinding(MenuItem.IsCheckedProperty, isCheckedBinding);
            }

            public CustomListViewColumn(bool alwaysVisible, string columnName, string displayMemberName, BindingBase displayBinding, bool inColumnList = true)
                : this(alwaysVisible, columnName, displayMemberName, inColumnList)
            {
                GridViewColumn.DisplayMemberBinding = displayBinding;
            }

            public CustomListViewColumn(bool alwaysVisible, string columnName, string displayMemberName, IValueConverter converter, bool inColumnList = true)
                : this(alwaysVisible, columnName, displayMemberName, inColumnList)
            {
                // The path is the display member name. For example, "Title" makes each cell show
                // the converter's output for the row's Title value.
                Binding displayBinding = new Binding(displayMemberName);
                displayBinding.Converter = converter;

                GridViewColumn.DisplayMemberBinding = displayBinding;
            }
        }
}
