/*
 * Shows the user's licence and the state of each licensed feature, and installs a licence file the
 * user picks. The constructor builds the feature list from the values of the LicensedFeature enum,
 * creates both commands and binds the window to itself. Installing goes from a file dialog to
 * AppContext.InstallUserLicense. When the licence is accepted, the window raises a change for
 * UserLicense and refreshes the feature list, so both show the new licence. Closing saves the
 * window's WindowConfiguration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Microsoft.Win32;
using Serilog;
using DanceWizard.Controls;

namespace DanceWizard
{
    // The user's licence (class, name, e-mail address, expiration) and the state of each licensed feature,
    // with a button to install a licence file (which the licence verifier must accept).
    public partial class LicensedFeaturesWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged so that bindings on the named property read it again.
        /// </summary>
        protected void Notify(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

        public WindowConfiguration WindowConfiguration { get; set; }

        public AppContext AppContext { get { return App.AppContext; } }
        /// <summary>
        /// Read through App.AppContext on each get, so after an install it returns the new licence
        /// once Notify("UserLicense") makes the bindings ask again.
        /// </summary>
        public UserLicense UserLicense { get { return AppContext.UserLicense; } }

        // Every licensed feature; the list shows each one's state through GetFeatureStateConverter / IsFeatureEnabledConverter
        public List<LicensedFeature> FeatureList { get; private set; }

        /// <summary>
        /// Both commands can always execute; their CanExecute predicates return true.
        /// </summary>
        public OperationCommand InstallLicenseCommand { get; private set; }
        public OperationCommand CloseCommand { get; private set; }

        public LicensedFeaturesWindow()
        {
            InitializeComponent();
            this.WindowConfiguration = new WindowConfiguration("LicensedFeaturesWindow", 550, 420, double.NaN, double.NaN, WindowState.Normal);
            this.Closed += LicensedFeaturesWindow_Closed;
            // Enum.GetValues gives each LicensedFeature value in the enum's value order. The list
            // itself never changes; only the state shown for each item does.
            FeatureList = new List<LicensedFeature>((LicensedFeature[])Enum.GetValues(typeof(LicensedFeature)));
            InstallLicenseCommand = new OperationCommand(InstallLicense, o => true);
            CloseCommand = new OperationCommand(CloseWindow, o => true);
            // The XAML binds to this window's own properties (UserLicense, FeatureList and the
            // commands).
            this.DataContext = this;
            Log.Information("LicensedFeaturesWindow: Opened; License: {@License}", UserLicense);
        }

        private void LicensedFeaturesWindow_Closed(object sender, EventArgs e)
        {
            this.WindowConfiguration.Save();
            Log.Information("LicensedFeaturesWindow: Closed");
        }

        private void InstallLicense(object source)
        {
            OpenFileDialog myDialog = new OpenFileDialog();
            myDialog.Title = "Select License File";
            myDialog.Filter = "License files (*.xml)|*.xml|All files (*.*)|*.*";
            myDialog.CheckFileExists = true;
            // A cancelled dialog returns here and leaves the licence untouched.
            if (!Utility.ShowFileDialog(myDialog))
            {
                return;
            }

            Log.Information("LicensedFeaturesWindow: Install license {File}", myDialog.FileName);
            if (AppContext.InstallUserLicense(myDialog.FileName))
            {
                Log.Information("LicensedFeaturesWindow: License {File} installed; License: {@License}", myDialog.FileName, UserLicense);
                // The feature items do not depend on UserLicense through a binding, so
                // Items.Refresh regenerates them and their state is read again against the new
                // licence.
                Notify("UserLicense");
                FeaturesList.Items.Refresh();
                CustomDialogBox.ShowDialog("License Installed", CustomDialogButton.OK,
                    "The license file " + myDialog.FileName + " has been installed.");
            }
            else
            {
                // On refusal nothing in this window changes; the refusal is logged as a warning
                // and shown to the user.
                Log.Warning("LicensedFeaturesWindow: License {File} refused", myDialog.FileName);
                CustomDialogBox.ShowDialog("License Not Installed", CustomDialogButton.OK,
                    "The license file " + myDialog.FileName + " could not be verified.", "Your license is unchanged.");
            }
        }

        private void CloseWindow(object source)
        {
            Close();
        }
    }
}
