/*
 * Saving is allowed only while the short description has text other than white space. It first
 * checks the database configuration for the bug reports table, then writes a new BugReport with
 * the trimmed text and offers to e-mail it. It then reloads an open BugReportsWindow and closes. A
 * missing table or a failed save returns early and leaves the window open with the text kept.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Serilog;
using DanceWizard.Controls;

namespace DanceWizard
{
    // Write a bug report into the BugReports table of the dance database, and e-mail it now if the user wants
    // (otherwise later, from the BugReportsWindow).
    public partial class ReportBugWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

        public WindowConfiguration WindowConfiguration { get; set; }

        public AppContext AppContext { get { return App.AppContext; } }
        public DanceDatabase DanceDatabase { get { return AppContext.DanceDatabase; } }

        public OperationCommand SaveBugReportCommand { get; private set; }
        public OperationCommand CancelCommand { get; private set; }

        /// <summary>
        /// Read from the configuration of the current database on each get, so it follows whichever
        /// database AppContext holds.
        /// </summary>
        public int MaxDescriptionLength { get { return DanceDatabase.Configuration.MaxLength_BugReports_ShortDescription; } }

        private string __ShortDescription;
        public string ShortDescription
        {
            get { return __ShortDescription; }
            set { __ShortDescription = value; Notify("ShortDescription"); }
        }

        public ReportBugWindow()
        {
            InitializeComponent();
            this.WindowConfiguration = new WindowConfiguration("ReportBugWindow", 500, 300, double.NaN, double.NaN, WindowState.Normal);
            this.Closed += ReportBugWindow_Closed;
            // Enabled only while the description has text other than white space, so SaveBugReport
            // never sees a blank description.
            SaveBugReportCommand = new OperationCommand(SaveBugReport, o => !String.IsNullOrWhiteSpace(ShortDescription));
            CancelCommand = new OperationCommand(CloseWindow, o => true);
            // Starts as an empty string rather than null, before the DataContext is set, so the
            // bound text starts empty.
            ShortDescription = "";
            this.DataContext = this;
            Log.Information("ReportBugWindow: Opened");
        }

        private void ReportBugWindow_Closed(object sender, EventArgs e)
        {
            this.WindowConfiguration.Save();
            Log.Information("ReportBugWindow: Closed");
        }

        private void SaveBugReport(object source)
        {
            // Without the table nothing is written and the window stays open.
            if (!DanceDatabase.Configuration.HasTable_BugReports)
            {
                Log.Warning("ReportBugWindow: Database {Database} has no BugReports table", AppContext.DatabaseFileName);
                CustomDialogBox.ShowDialog("Bug Report Not Saved", CustomDialogButton.OK,
                    "Your dance database has no table for bug reports.", "Update the database to keep bug reports.");
                return;
            }

            BugReport bugReport = new BugReport();
            bugReport.ShortDescription = ShortDescription.Trim();
            // When the save does not succeed, the window stays open and the description is kept
            // for another try.
            if (!DanceDatabase.SaveToDatabase(bugReport))
            {
                return;
            }
            Log.Information("ReportBugWindow: Saved bug report {@Bug}", bugReport);

            CustomDialogChoice choice = CustomDialogBox.ShowDialog("Bug Report Saved", CustomDialogButton.EmailNowOK,
                "Your bug report has been saved.",
                "E-mail it now: your mail program opens with the report for you to address and send.",
                "You can also e-mail it later from the Bug Reports window.");
            if (choice == CustomDialogChoice.EmailNow)
            {
                BugReportsWindow.EmailBugReport(bugReport);
            }
            // An open bug reports list is reloaded so the new report appears there without
            // reopening it.
            if (App.BugReportsWindow != null)
            {
                App.BugReportsWindow.LoadBugReports();
            }
            Close();
        }

        private void CloseWindow(object source)
        {
            Close();
        }
    }
}
