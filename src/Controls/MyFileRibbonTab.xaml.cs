/*
 * Builds the ribbon's switch-database submenu afresh each time it opens, from the application's
 * most-recently-used database list. Every entry, and the trailing browse item, runs
 * ChangeDatabaseCommand. Each entry passes its file name as the command parameter, and the browse
 * item passes null.
 */
using DanceWizard;                                  // Our class
using System;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Media.Animation;
using System.Xml.Serialization;

namespace DanceWizard.Controls
{
    // Code behid for file ribbon tab
    public partial class MyFileRibbonTab : RibbonTab
    {
        public AppContext AppContext { get { return App.AppContext; } }
        public MyFileRibbonTab()
        {
            InitializeComponent();
        }

        private void SwitchDatabase_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            RibbonMenuItem mi = sender as RibbonMenuItem;
            if (mi != null)
            {
                // Clearing first keeps items from earlier openings from piling up.
                mi.Items.Clear();

                foreach (string fileName in AppContext.DatabaseMRUList)
                    AddDatabaseSubmenuItem(mi, fileName);
                mi.Items.Add(new RibbonSeparator());
                RibbonMenuItem  nmi = new RibbonMenuItem();
                nmi.Header = "Browse for database";
                nmi.Command = AppContext.ChangeDatabaseCommand;
                nmi.CommandParameter = null;
                mi.Items.Add(nmi);
            }
        }

        private void AddDatabaseSubmenuItem(RibbonMenuItem menuItem,string fileName)
        {
            // Files no longer on disk are left out without notice. The open database is matched
            // case-insensitively and labeled with a suffix.
            if (File.Exists(fileName))
            {
                RibbonMenuItem  nmi = new RibbonMenuItem();
                if (String.Equals(fileName, AppContext.DatabaseFileName, StringComparison.OrdinalIgnoreCase))
                    nmi.Header = Utility.FileNameForDisplay(fileName) + " (Current database)";
                else
                    nmi.Header = Utility.FileNameForDisplay(fileName);
                nmi.Command = AppContext.ChangeDatabaseCommand;
                nmi.CommandParameter = fileName;
                menuItem.Items.Add(nmi);
            }
        }
    }
}
