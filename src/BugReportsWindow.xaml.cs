/*
 * Lists the dance database's bug reports in a sortable list, newest first. A report can be handed
 * to the user's mail program and then stamped as e-mailed, and one or more reports can be removed
 * after a confirmation dialog. The window keeps BugReports as the list's source for its whole
 * lifetime, and LoadBugReports refills it from DanceDatabase. The column layouts of both the main
 * list and the confirmation list are read from and written back to Settings under the
 * "BugReportsWindow" section, and the window configuration is saved on close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using Serilog;
using DanceWizard.Controls;

namespace DanceWizard
{
    // The bug reports kept in the BugReports table of the dance database: e-mail a report through the
    // user's mail program, or remove reports.
    public partial class BugReportsWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

        public WindowConfiguration WindowConfiguration { get; set; }

        public Settings Settings { get { return App.Settings; } }
        public AppContext AppContext { get { return App.AppContext; } }
        public DanceDatabase DanceDatabase { get { return AppContext.DanceDatabase; } }

        public OperationCommand EmailBugReportCommand { get; private set; }
        public OperationCommand RemoveBugReportCommand { get; private set; }
        public OperationCommand CloseCommand { get; private set; }

        public ObservableCollection<BugReport> BugReports { get; private set; }

        /// <summary>
        /// The default names the three columns built by CreateBugReportColumnCollection, each
        /// followed by a width.
        /// </summary>
        public string BugReportList_ColumnLayout
        {
            get { return Settings.GetValue("BugReportsWindow", "ColumnLayout", "Created:100,E-mailed:100,Description:450"); }
            set { Settings.SetValue("BugReportsWindow", "ColumnLayout", value); }
        }

        /// <summary>
        /// This layout is separate from the main list's layout because the confirmation dialog's
        /// list is sized differently; its default shows only Created and Description.
        /// </summary>
        public string RemoveBugReportColumnLayout
        {
            get { return Settings.GetValue("BugReportsWindow", "RemoveColumnLayout", "Created:100,Description:350"); }
            set { Settings.SetValue("BugReportsWindow", "RemoveColumnLayout", value); }
        }

        public BugReportsWindow()
        {
            InitializeComponent();
            this.WindowConfiguration = new WindowConfiguration("BugReportsWindow", 700, 400, double.NaN, double.NaN, WindowState.Normal);
            this.BugReports = new ObservableCollection<BugReport>();
            this.Closed += BugReportsWindow_Closed;
            Log.Information("BugReportsWindow: Opened");

            // E-mail needs exactly one selection because it acts on SelectedItem, for example two
            // selected reports disable it. Remove works on any non-empty selection.
            EmailBugReportCommand = new OperationCommand(EmailBugReport, o => BugReportList.SelectedItems.Count == 1);
            RemoveBugReportCommand = new OperationCommand(RemoveBugReport, o => BugReportList.SelectedItems.Count > 0);
            CloseCommand = new OperationCommand(CloseWindow, o => true);

            BugReportList.ColumnCollection = CreateBugReportColumnCollection();
            BugReportList.DefaultColumnSort.Add(new CustomListViewSortDescription("Created", ListSortDirection.Descending));
            // The collection is filled before DataContext is set, so the first binding already
            // sees the reports.
            LoadBugReports();
            this.DataContext = this;
        }

        private void BugReportsWindow_Closed(object sender, EventArgs e)
        {
            this.WindowConfiguration.Save();
            Log.Information("BugReportsWindow: Closed");
        }

        //==  LoadBugReports  =======================================================
        /// <summary> (Re)read the bug reports of the dance database </summary>
        //===========================================================================
        public void LoadBugReports()
        {
            // The same collection is cleared and refilled rather than replaced, because the
            // BugReports setter raises no PropertyChanged and a new instance would not reach the
            // bound list.
            BugReports.Clear();
            foreach (BugReport bugReport in DanceDatabase.ReadBugReports())
            {
                BugReports.Add(bugReport);
            }
        } //============================================= LoadBugReports ===

        /// <summary>
        /// Returns a new collection on each call, so the main list and each confirmation dialog get
        /// their own column objects.
        /// </summary>
        private static ObservableCollection<CustomListViewColumn> CreateBugReportColumnCollection()
        {
            ObservableCollection<CustomListViewColumn> columns = new ObservableCollection<CustomListViewColumn>();
            columns.Add(new CustomListViewColumn(true, "Created", "CreationDate", new DateConverter()));
            columns.Add(new CustomListViewColumn(false, "E-mailed", "EmailedDate", new DateConverter()));
            columns.Add(new CustomListViewColumn(true, "Description", "ShortDescription", (IValueConverter)null));
            return columns;
        }

        //==  EmailBugReport  =======================================================
        /// <summary>
        /// Open the user's mail program with the report (a mailto: link without an address: the user
        /// addresses it), then record the date it was e-mailed in the database
        /// </summary>
        //===========================================================================
        public static bool EmailBugReport(BugReport bugReport)
        {
            AppContext appContext = App.AppContext;
            // The Guid goes into both the subject and the body so a received mail can be matched
            // to its record.
            string subject = "DanceWizard bug report " + bugReport.Guid.ToString();
            string body = "DanceWizard bug report\r\n\r\n"
                + "Report: " + bugReport.Guid.ToString() + "\r\n"
                + "Created: " + bugReport.CreationDate.ToString() + "\r\n"
                + "DanceWizard version: " + appContext.DanceWizardVersion + "\r\n\r\n"
                + bugReport.ShortDescription + "\r\n";
            // EscapeDataString percent-encodes the text, for example a space becomes %20 and each
            // CRLF becomes %0D%0A, so the line breaks survive inside the URI.
            string mailto = "mailto:?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(body);

            try
            {
                // UseShellExecute must be true so the mailto: URI is opened by its registered
                // handler instead of being run as an executable.
                Process.Start(new ProcessStartInfo(mailto) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // On failure the report is left untouched, EmailedDate stays unchanged, and the
                // method returns false.
                Log.Error("BugReportsWindow: E-mail bug report {@Bug} Exception: {@Exception}", bugReport, ex);
                CustomDialogBox.ShowDialog("E-mail Bug Report Failed", CustomDialogButton.OK,
                    "Your mail program could not be started for bug report " + bugReport.Guid.ToString() + ".", ex.Message);
                return false;
            }

            Log.Information("BugReportsWindow: E-mailed bug report {@Bug}", bugReport);
            // The stamp only means the mail program was started, not that a message was sent.
            // Setting EmailedDate notifies the list, and the method's result is that of saving the
            // report.
            bugReport.EmailedDate = DateTime.Now;
            return appContext.DanceDatabase.SaveToDatabase(bugReport);
        } //============================================= EmailBugReport ===

        private void EmailBugReport(object source)
        {
            if (BugReportList.SelectedItem is BugReport bugReport)
            {
                // The bool result is ignored here, since a failure has already been shown and
                // logged.
                EmailBugReport(bugReport);
            }
        }

        private void RemoveBugReport(object source)
        {
            if (BugReportList.SelectedItems.Count > 0)
            {
                // The selection is copied first because removing items from BugReports during the
                // loop would change SelectedItems while it is being enumerated.
                List<BugReport> bugReports = new List<BugReport>(BugReportList.SelectedItems.Count);
                foreach (BugReport bugReport in BugReportList.SelectedItems)
                {
                    bugReports.Add(bugReport);
                }

                CustomDialogBox dlg = new CustomDialogBox("Remove Bug Report Confirmation", CustomDialogButton.YesNo,
                    "Remove the following bug report" + (bugReports.Count > 1 ? "s?" : "?"));
                dlg.SetDisplayListInfo(RemoveBugReportColumnLayout, CreateBugReportColumnCollection(), bugReports, true);
                dlg.ShowDialog();
                // The dialog's column layout is stored whatever the choice.
                RemoveBugReportColumnLayout = dlg.ListColumnLayout;
                Log.Information("BugReportsWindow: Remove {Count} bug reports Choice: {Choice}", bugReports.Count, dlg.Choice);

                if (dlg.Choice == CustomDialogChoice.Yes)
                {
                    foreach (BugReport bugReport in bugReports)
                    {
                        // A report leaves the list only when removal from the database succeeds,
                        // so a report that failed to be removed stays visible.
                        if (DanceDatabase.RemoveBugReportFromDatabase(bugReport, false))
                        {
                            BugReports.Remove(bugReport);
                        }
                    }
                }
            }
        }

        private void CloseWindow(object source)
        {
            Close();
        }
    }
}
