/*
 * Acts as the WPF application object: it sets up process-wide behaviour, decides whether this
 * instance may keep running, holds application-wide state, and opens every secondary window.
 * StartupDanceWizard builds the timers and AppContext, runs the duplicate-instance and DanceMaster
 * checks, and then either shuts down or opens the splash window. Each secondary window lives in a
 * static field. Its Activate method fills that field on first use and reuses it on later calls,
 * and the window's Closed handler sets it back to null so the next call builds a fresh window.
 * Window creation happens under one shared lock, and the exit and unhandled-exception paths both
 * log the version and call AppContext.StopLogging.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Xml;
using System.Threading;
using System.Diagnostics;
using System.Windows.Data;
using Microsoft.Win32;
using Serilog;
using UIElement = System.Windows.UIElement;
using System.Text;

namespace DanceWizard
{
    public partial class App : Application
    {
        /// <summary>
        /// Each window field holds the open instance of that window, or null when none is open. An
        /// Activate method creates the window when the field is null, and the window's Closed
        /// handler clears it, so each field tracks at most one window at a time.
        /// </summary>
        public static SplashWindow               SplashWindow;
        public static SelectionWindow            SelectionWindow;
        public static PlayWindow                 PlayWindow;
        public static EditDanceWindow            EditDanceWindow;
        public static ExportDancesWindow         ExportDancesWindow;
        public static ImportDancesWindow         ImportDancesWindow;
        public static ImportDanceDifferencesWindow ImportDanceDifferencesWindow;
        public static SettingsWindow             SettingsWindow;
        public static HistoryWindow              HistoryWindow;
        public static BreakTimerWindow           BreakTimerWindow;
        public static RhythmsWindow              RhythmsWindow;
        public static EditRhythmWindow           EditRhythmWindow;
        public static VenuesWindow               VenuesWindow;
        public static EditVenueWindow            EditVenueWindow;
        public static CategoriesWindow           CategoriesWindow;
        public static EditCategoryWindow         EditCategoryWindow;
        /// <summary>
        /// LicenseAgreementWindow and ReleaseNotesWindow share the XpsDocumentWindow type but have
        /// separate fields and handlers, so both documents can be open at once and each is reused
        /// on its own later activation.
        /// </summary>
        public static XpsDocumentWindow          LicenseAgreementWindow;
        public static XpsDocumentWindow          ReleaseNotesWindow;
        public static EditPlaylistWindow         EditPlaylistWindow;
        public static LicensedFeaturesWindow     LicensedFeaturesWindow;
        public static ReportBugWindow            ReportBugWindow;
        public static BugReportsWindow           BugReportsWindow;
        public static CreateNewDatabaseWindow    CreateNewDatabaseWindow;
        public static BackupDatabaseWindow       BackupDatabaseWindow;
        public static RestoreDatabaseWindow      RestoreDatabaseWindow;
        public static BackupDatabaseReminderWindow BackupDatabaseReminderWindow;
        public static EditBookmarksWindow        EditBookmarksWindow;
        public static PortableInstallationWizard PortableInstallationWizard;
        public static PrintPlaylistWindow        PrintPlaylistWindow;

        /// <summary>
        /// Created and initialized in StartupDanceWizard and null before then. That is why the
        /// exception handler, the exit handler and the one-second tick each test it before using
        /// it. Only code in App can replace it.
        /// </summary>
        public static AppContext                 AppContext { get; private set; }
        /// <summary>
        /// Built in the constructor, so it already exists when the startup handler and the first
        /// windows run.
        /// </summary>
        public static Settings                   Settings;
        /// <summary>
        /// Started in StartupDanceWizard with a 250 ms interval. No Tick handler is attached to it
        /// in this class, so it does nothing here beyond ticking; code that uses it must add its
        /// own handler through this public field.
        /// </summary>
        public static DispatcherTimer            OneQuarterSecondClock;
        /// <summary>
        /// Ticks once a second on the thread that created it, the UI thread, and drives
        /// Timer_OneSecondTick, which refreshes AppContext.CurrentTime.
        /// </summary>
        public static DispatcherTimer            OneSecondClock;
        /// <summary>
        /// Guards the check-and-create and close-and-clear steps in the window methods. It is
        /// assigned in the constructor, so those methods must not run before an App exists, because
        /// locking on a null reference throws ArgumentNullException.
        /// </summary>
        private static object                    LockObject;

        //! [App Constructor]
        /// <summary> Application constructor </summary>
        //====================
        private App()
        {
            // Assigned first so the lock object exists before anything can reach the window
            // methods.
            LockObject = new object();
            // Replaces the Help command's default F1 gesture with Ctrl+F1. Because
            // ApplicationCommands.Help is shared by the whole application, clearing the list first
            // means plain F1 no longer triggers Help in any window.
            ApplicationCommands.Help.InputGestures.Clear();
            ApplicationCommands.Help.InputGestures.Add(new KeyGesture(Key.F1, ModifierKeys.Control));

            // Resets every window slot so a newly constructed App starts with no tracked windows.
            // The Activate methods rely on null meaning no window is open.
            SplashWindow = null;
            SelectionWindow = null;
            PlayWindow = null;
            EditDanceWindow = null;
            ExportDancesWindow = null;
            ImportDancesWindow = null;
            ImportDanceDifferencesWindow = null;
            SettingsWindow = null;
            HistoryWindow = null;
            BreakTimerWindow = null;
            RhythmsWindow = null;
            EditRhythmWindow = null;
            VenuesWindow = null;
            EditVenueWindow = null;
            CategoriesWindow = null;
            EditCategoryWindow = null;
            LicenseAgreementWindow = null;
            ReleaseNotesWindow = null;
            EditPlaylistWindow = null;
            LicensedFeaturesWindow = null;
            ReportBugWindow = null;
            BugReportsWindow = null;
            CreateNewDatabaseWindow = null;
            BackupDatabaseWindow = null;
            RestoreDatabaseWindow = null;
            BackupDatabaseReminderWindow = null;
            EditBookmarksWindow = null;
            PortableInstallationWizard = null;
            PrintPlaylistWindow = null;

            // Settings is built here in the constructor, not in StartupDanceWizard, so it exists
            // before any startup code runs.
            Settings = new Settings();
        }
        //! [App Constructor]

        //==  Application_DispatcherUnhandledException  ==================================
        /// <summary> Called when a unhandled exception occurs </summary>
        //=================================================================================
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Exception exception = e.Exception;

            //SPECIAL CASE: Ignore FileFormatException about StoryFragments
            if ((exception is System.IO.FileFormatException) && exception.Message.Contains("StoryFragments"))
            {
                // Marking the exception handled lets the application keep running. This case is
                // neither logged nor shown to the user. The match depends on the message text
                // containing that word, so a FileFormatException with other wording takes the
                // fatal path below.
                e.Handled = true;
                return;
            }

            // AppContext is still null if the failure happens before StartupDanceWizard creates
            // it. In that case nothing is logged, but the dialog and the shutdown still happen.
            if (AppContext != null)
            {
                // The {@Exception} destructuring operator makes Serilog record the exception's
                // properties as structured data instead of a flat string.
                Log.Error("UnhandledException: {@Exception}", exception);
                Log.Error("==========  DanceWizard {Version} Exiting  ==========", AppContext.DanceWizardVersion);
                // StopLogging runs before the modal dialog, so closing the log does not wait for
                // the user to respond.
                AppContext.StopLogging();
            }

            // ShowDialog blocks this dispatcher thread until the user dismisses it. Only after
            // that does shutdown begin, so the message is seen before the application exits.
            Controls.CustomDialogBox.ShowDialog("Unexpected Application Failure", CustomDialogButton.OK,
                                                "Unexpected application failure encountered", exception.Message,
                                                "DanceWizard will now exit.\nPlease file a bug report for this issue.", null, false);

            // Shutdown ends the application and raises the application's Exit event. Windows are
            // not closed one by one here.
            Current.Shutdown();
        } //============================================ Application_DispatcherUnhandledException ===
        
        //==  SaveDefaultTemplate  ===================================================
        /// <summary> Save the default Button template to defaultTemplate.xml </summary>
        //============================================================================
        public static void SaveDefaultTemplate()
        {
            // FindResource with a Type key returns the resource registered under the Button type,
            // which for a control is its implicit style. It throws
            // ResourceReferenceKeyNotFoundException if no resource with that key is found.
            object template = Current.FindResource(typeof(Button));

            // The relative file name resolves against the process's current working directory, and
            // an existing file with that name is overwritten. The using block disposes the writer,
            // which flushes and closes the file.
            using (XmlTextWriter writer = new XmlTextWriter("defaultTemplate.xml", Encoding.UTF8))
            {
                writer.Formatting = System.Xml.Formatting.Indented;
                // The Indented setting above makes the XAML that XamlWriter.Save produces
                // readable, one element per line.
                XamlWriter.Save(template, writer);
            }

        } //======================================================== SaveDefaultTemplate ===

        //==  StartupDanceWizard  =================================================================
        /// <summary> Called when the application is about to start executing. </sumary>
        /// <param name="sender"> Not used </sumary>
        /// <param name="e"> Not used </param>
        //==========================================================================================
        private void StartupDanceWizard(object sender, StartupEventArgs e)
        {
            // Sets the tooltip delay for every FrameworkElement to 1000 ms. OverrideMetadata
            // throws if it is called twice for the same type, so this must run only once per
            // process.
            ToolTipService.InitialShowDelayProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(1000));

            // Both clocks are created before AppContext. DispatcherTimer ticks are delivered on
            // the creating thread, here the UI thread, so Tick handlers can touch windows
            // directly.
            OneQuarterSecondClock               = new DispatcherTimer();
            // TimeSpan(days, hours, minutes, seconds, milliseconds) with 0,0,0,0,250 gives 250 ms,
            // which is four ticks per second.
            OneQuarterSecondClock.Interval      = new TimeSpan(0, 0, 0, 0, 250);
            OneQuarterSecondClock.Start();

            OneSecondClock                      = new DispatcherTimer();
            OneSecondClock.Interval             = new TimeSpan(0, 0, 1);
            OneSecondClock.Start();
            // Attaching the handler after Start loses no tick. The first tick cannot be delivered
            // until this handler returns control to the dispatcher, and it is due one second later
            // anyway.
            OneSecondClock.Tick                 += Timer_OneSecondTick;

            // AppContext must exist and be initialized before the checks below, because every
            // early-exit path logs the version through it and then calls StopLogging.
            AppContext = new AppContext();
            AppContext.Initialize();

            // A debug option that defaults to false. When it is true, each conflict below asks the
            // user whether to continue. When it is false, the conflict is reported and startup
            // stops.
            bool allowMultipleInstances = Registry.GetValue("Debug", "AllowMultipleInstances", false);

            // Case table: with another instance running and the option off, a message is shown and
            // the application shuts down. With the option on, a Yes/No prompt appears; any answer
            // other than Yes shuts down, and Yes continues with a warning logged. With no other
            // instance, control goes straight to the next check.
            if (Utility.DanceWizardIsRunning() == true)
            {
                if (allowMultipleInstances == false)
                {
                    Log.Error("DanceWizard: Another instance of DanceWizard is already running");
                    Log.Error("==========  DanceWizard {Version} Exiting  ==========", AppContext.DanceWizardVersion);
                    AppContext.StopLogging();

                    // On this path logging is already stopped when the message box appears, and
                    // the box is the last user-visible step before shutdown.
                    Controls.CustomDialogBox.ShowDialog("DanceWizard Already Running", CustomDialogButton.OK,
                                                        "DanceWizard is already running.", "Another copy cannot be started.");
                    // Shutdown does not end this method, so the return is needed. Without it,
                    // execution would go on to the next check and open the splash window.
                    Current.Shutdown();
                    return;
                }

                CustomDialogChoice response;

                // Any result other than Yes, not only No, takes the exit path below.
                response = Controls.CustomDialogBox.ShowDialog("DanceWizard Already Running", CustomDialogButton.YesNo, 
                                                               "DanceWizard is already running.", "Do you want to start another instance?");
                if (response != CustomDialogChoice.Yes)
                {
                    Log.Error("DanceWizard: Another instance of DanceWizard is already running");
                    Log.Error("==========  DanceWizard {Version} Exiting  ==========", AppContext.DanceWizardVersion);
                    AppContext.StopLogging();
                    Current.Shutdown();
                    return;
                }

                // Startup continues from here. The warning records that the user chose to run
                // alongside another instance.
                Log.Warning("DanceWizard: Another instance of DanceWizard is already running - but continuing anyway");
            }

            // Applies the same case table to the other application, detected through
            // Utility.TryDanceMasterIsRunning. The background poll below uses
            // Utility.DanceMasterIsRunning instead, inside its own try/catch.
            if (Utility.TryDanceMasterIsRunning() == true)
            {
                if (allowMultipleInstances == false)
                {
                    Log.Error("DanceWizard: DanceMaster is currently running");
                    Log.Error("==========  DanceWizard {Version} Exiting  ==========", AppContext.DanceWizardVersion);
                    AppContext.StopLogging();

                    Controls.CustomDialogBox.ShowDialog("DanceMaster Is Running", CustomDialogButton.OK,
                                                        "DanceMaster is currently running.", "DanceWizard cannot run while DanceMaster is running\nas it may cause database inconsistencies.");
                    // The return is needed here for the same reason as in the instance check:
                    // Shutdown alone would let the method go on to open the splash window.
                    Current.Shutdown();
                    return;
                }

                CustomDialogChoice response;

                response = Controls.CustomDialogBox.ShowDialog("DanceMaster Is Running", CustomDialogButton.YesNo,
                                                                 "DanceMaster is currently running.", "Do you want to start an instance of DanceWizard?");
                // As in the instance prompt, any answer other than Yes exits.
                if (response != CustomDialogChoice.Yes)
                {
                    Log.Error("DanceWizard: DanceMaster is currently running");
                    Log.Error("==========  DanceWizard {Version} Exiting  ==========", AppContext.DanceWizardVersion);
                    AppContext.StopLogging();
                    Current.Shutdown();
                    return;
                }

                // When the user chooses to continue with it already running, no background watch
                // is started, because the else branch that creates the worker is skipped.
                Log.Warning("DanceWizard: DanceMaster is currently running - but continuing anyway");
            }
            else
            {
                // A BackgroundWorker polls for the other program only when it was not running at
                // startup, so the user is warned if it starts later. The worker runs on a
                // thread-pool thread and is not owned by any window.
                BackgroundWorker checkDanceMasterIsRunning = new BackgroundWorker();
                checkDanceMasterIsRunning.DoWork += CheckDanceMasterRunning;
                checkDanceMasterIsRunning.RunWorkerAsync();
            }

            // Reached only when every check allowed startup to continue. The splash window is the
            // first window opened, and ActivateSplashWindow asserts that none exists yet.
            ActivateSplashWindow();

        } //=========================================================== StartupDanceWizard ===

        //==  ExitDanceWizard  ================================================
        /// <summary> Called when the application is about to shutdown </sumary>
        /// <param name="sender"> Not used </sumary>
        /// <param name="e"> Not used </param>
        //=====================================================================
        private void ExitDanceWizard(object sender, ExitEventArgs e)
        {
            // The guard handles the case where AppContext was never created, so there is no
            // version to log and no logger to stop.
            if (AppContext != null)
            {
                // This line is logged at Information level, while the failure paths log their exit
                // lines at Error level, so a normal exit can be told apart in the log.
                Log.Information("==========  DanceWizard {Version} Exiting  ==========", AppContext.DanceWizardVersion);
                AppContext.StopLogging();
            }
        } //================================================== ExitDanceWizard ===
        
        //==  Timer_OneSecondTick  ==================================================
        /// <summary> Called every second </sumary>
        //============================================================================
        private void Timer_OneSecondTick(object sender, EventArgs e)
        {
            if (AppContext != null)
            {
                // Refreshed on each tick, so CurrentTime holds local time that is at most about
                // one second old, plus any delay in the dispatcher delivering the tick.
                AppContext.CurrentTime = DateTime.Now;
            }
        } //====================================================== Timer_OneSecondTick ===

        //============================== Methods that activate other windows =============================

        //==  ActivateSplashWindow  ================================================
        /// <summary> Activate the splash window </sumary>
        //===========================================================================
        public static void ActivateSplashWindow()
        {
            // Unlike the other Activate methods, this one does not reuse an existing window.
            // Utility.Assert requires the field to be null, and the method neither calls
            // RaiseWindowToTop nor loads any data.
            lock (LockObject)
            {
                Utility.Assert(SplashWindow == null);

                SplashWindow = new SplashWindow();
                // Clearing the field in the Closed handler lets the assertion pass if the splash
                // window is activated again after it has closed.
                SplashWindow.Closed += SplashWindow_Closed;
            }

        } //========================================================= ActivateSplashWindow ===
        //==  SplashWindow_Closed  ==================================================
        /// <summary> Called when the SplashWindow is closed </sumary>
        //============================================================================
        private static void SplashWindow_Closed(object sender, EventArgs e)
        {
            SplashWindow = null;
        } //======================================================== SplashWindow_Closed ===


        //==  RunInstallationWizard  ===================================================
        /// <summary> 
        /// Run the installation wizard 
        /// </summary>
        /// <returns> true if successful </returns>
        //==============================================================================
        public static bool RunInstallationWizard()
        {
            // Each call builds a new wizard that is not stored in a field. The constructor
            // argument false is used here, and RunUpgradeWizard passes true; that flag is the only
            // difference between the two methods.
            InstallationWizard wizard = new InstallationWizard(false);

            // ShowDialog is modal and blocks until the wizard closes, so IsSuccessful is read only
            // after the user has finished with it.
            wizard.ShowDialog();

            // Returns whatever value the wizard set. Deciding what to do when it is false is left
            // to the caller.
            return wizard.IsSuccessful;
        } //==================================================== RunInstallationWizard ===

        //==  RunUpgradeWizard  ========================================================
        /// <summary> 
        /// Run the upgrade wizard 
        /// </summary>
        /// <returns> true if successful </returns>
        //==============================================================================
        public static bool RunUpgradeWizard()
        {
            // Same steps as RunInstallationWizard, but with true passed to the constructor.
            InstallationWizard wizard = new InstallationWizard(true);

            wizard.ShowDialog();

            return wizard.IsSuccessful;
        } //========================================================== RunUpgradeWizard ===


        //==  ActivatePortableInstallationWindow  ===================================
        /// <summary> 
        /// Activate the PortableInstallation window 
        /// </summary>
        //============================================================================
        public static void ActivatePortableInstallationWindow()
        {
            // The lock makes the null check and the creation one step, so two callers cannot each
            // see null and each create a wizard.
            lock (LockObject)
            {
                if (PortableInstallationWizard == null)
                {
                    PortableInstallationWizard = new PortableInstallationWizard();
                    PortableInstallationWizard.Closed += PortableInstallationWindow_Closed;
                }
            }

            // RaiseWindowToTop runs outside the lock and on both paths, so a second activation
            // brings the existing wizard to the front instead of opening another.
            Utility.RaiseWindowToTop(PortableInstallationWizard);
        } //====================================== ActivatePortableInstallationWindow ===

        //==  PortableInstallationWindow_Closed  ====================================
        /// <summary> Called when the PortableInstallationWindow is closed </sumary>
        //============================================================================
        private static void PortableInstallationWindow_Closed(object sender, EventArgs e)
        {
            // Clearing the field lets the next activation build a new wizard, because a closed WPF
            // Window cannot be shown again.
            PortableInstallationWizard = null;
        } //=================================== PortableInstallationWindow_Closed ===


        //==  ActivateSelectionWindow  =============================================
        /// <summary> Activate the Selection window </sumary>
        //===========================================================================
        public static void ActivateSelectionWindow()
        {
            lock (LockObject)
            {
                // Same create-once pattern: the window is built and its Closed handler attached
                // only while the field is null.
                if (SelectionWindow == null)
                {
                    SelectionWindow = new SelectionWindow();
                    SelectionWindow.Closed += SelectionWindow_Closed;
                }
            }

            Utility.RaiseWindowToTop(SelectionWindow);
        } //============================================= ActivateSelectionWindow ===

        //==  RaiseSelectionWindowToTop  ============================================
        /// <summary> Raise the Selection window to the top </sumary>
        //============================================================================
        public static void RaiseSelectionWindowToTop()
        {
            // Does nothing when no selection window is open. ActivateSelectionWindow would create
            // one in that case.
            if (SelectionWindow != null)
            {
                Utility.RaiseWindowToTop(SelectionWindow);
            }
        } //====================================== RaiseSelectionWindowToTop ===

        //==  SelectionWindow_Closed  ==============================================
        /// <summary> Called when the SelectionWindow is closed </sumary>
        //===========================================================================
        private static void SelectionWindow_Closed(object sender, EventArgs e)
        {
            SelectionWindow = null;
        } //============================================== SelectionWindow_Closed ===

        //==  ActivatePlayWindow  ==================================================
        /// <summary> 
        /// Activate the Play window for playing the specified dance
        /// </summary>
        /// <param name="dance"> Dance to be played </param>
        //===========================================================================
        public static void ActivatePlayWindow(Dance dance)
        {
            lock (LockObject)
            {
                // The play window is created on first use and reused afterwards, so LoadDance
                // below runs against the open window when there is one.
                if (PlayWindow == null)
                {
                    PlayWindow = new PlayWindow();
                    PlayWindow.Closed += PlayWindow_Closed;
                }
            }

            // The Dance overload passes null as LoadDance's second argument. The PlaylistEntry
            // overload below calls a one-argument LoadDance overload instead.
            PlayWindow.LoadDance(dance, null);
            Utility.RaiseWindowToTop(PlayWindow);
        } //================================================ ActivatePlayWindow ===

        //==  ActivatePlayWindow  ==================================================
        /// <summary> 
        /// Activate the Play window for playing the specified dance in a playlist
        /// </summary>
        /// <param name="dance"> Dance to be played </param>
        //===========================================================================
        public static void ActivatePlayWindow(PlaylistEntry dance)
        {
            lock (LockObject)
            {
                if (PlayWindow == null)
                {
                    PlayWindow = new PlayWindow();
                    PlayWindow.Closed += PlayWindow_Closed;
                }
            }

            // Uses the same window and Closed handler as the Dance overload; only the LoadDance
            // call differs, taking the playlist entry.
            PlayWindow.LoadDance(dance);
            Utility.RaiseWindowToTop(PlayWindow);
        } //================================================ ActivatePlayWindow ===

        //==  PlayWindow_Closed  ===================================================
        /// <summary> Called when the PlayWindow is closed </sumary>
        //============================================================================
        private static void PlayWindow_Closed(object sender, EventArgs e)
        {
            // Both ActivatePlayWindow overloads share this handler because they share the
            // PlayWindow field.
            PlayWindow = null;
        } //=========================================================== PlayWindow_Closed ===

        //==  ActivateEditDanceWindow  =============================================
        /// <summary> 
        /// Activate the edit dance window 
        /// </summary>
        /// <param name="dance"> Dance to be edited </param>
        //===========================================================================
        public static void ActivateEditDanceWindow(Dance dance, ListCollectionView view = null)
        {
            lock (LockObject)
            {
                if (EditDanceWindow == null)
                {
                    EditDanceWindow = new EditDanceWindow();
                    EditDanceWindow.Closed += EditDanceWindow_Closed;
                }
            }

            // The view parameter is optional and reaches LoadDance as null when omitted. LoadDance
            // runs whether the window was just created or reused.
            EditDanceWindow.LoadDance(dance, view);
            Utility.RaiseWindowToTop(EditDanceWindow);
        } //================================================ ActivateEditDanceWindow ===

        //==  EditDanceWindow_Closed  ==============================================
        /// <summary> Called when the EditDanceWindow is closed </sumary>
        //============================================================================
        private static void EditDanceWindow_Closed(object sender, EventArgs e)
        {
            EditDanceWindow = null;
        } //============================================= EditDanceWindow_Closed ===

        //==  ActivateExportDancesWindow  ==========================================
        /// <summary> 
        /// Activate the export dances window 
        /// </summary>
        //===========================================================================
        public static void ActivateExportDancesWindow(ListCollectionView view)
        {
            lock (LockObject)
            {
                if (ExportDancesWindow == null)
                {
                    ExportDancesWindow = new ExportDancesWindow();
                    ExportDancesWindow.Closed += ExportDancesWindow_Closed;
                }
            }

            // AddDances is called on every activation, including when the window was already open,
            // so each call passes its view to the same open export window.
            ExportDancesWindow.AddDances(view);
            Utility.RaiseWindowToTop(ExportDancesWindow);
        } //============================================== ActivateExportDancesWindow ===

        //==  ExportDancesWindow_Closed  ============================================
        /// <summary> Called when the ExportDancesWindow is closed </sumary>
        //============================================================================
        private static void ExportDancesWindow_Closed(object sender, EventArgs e)
        {
            ExportDancesWindow = null;
        } //============================================ ExportDancesWindow_Closed ===

        //==  ActivateImportDancesWindow  ==========================================
        /// <summary> 
        /// Activate the import dances window 
        /// </summary>
        //===========================================================================
        public static void ActivateImportDancesWindow()
        {
            lock (LockObject)
            {
                if (ImportDancesWindow == null) 
                {
                    ImportDancesWindow = new ImportDancesWindow();
                    ImportDancesWindow.Closed += ImportDancesWindow_Closed;
                }
            }

            // Runs on every activation, even on a reused window. The count check below reads what
            // it produced.
            ImportDancesWindow.SelectAndExtractDanceModules();

            // An empty DanceModuleList means nothing was extracted. In that case the window is
            // closed rather than shown, so an empty import window never comes to the front.
            if (ImportDancesWindow.DanceModuleList.Count != 0)
            {
                Utility.RaiseWindowToTop(ImportDancesWindow);
            }
            else
            {
                // Closes the window and clears the field. The window's Closed handler also closes
                // any open differences window.
                CloseImportDancesWindow();
            }
        } //============================================== ActivateImportDancesWindow ===

        //==  CloseImportDancesWindow  =============================================
        /// <summary> 
        /// Close the import dances window (if the window is active)
        /// </summary>
        //===========================================================================
        public static void CloseImportDancesWindow()
        {
            // The Closed handler calls CloseImportDanceDifferencesWindow, which takes this lock
            // again. C# lock is re-entrant on the same thread, so that nested lock does not block
            // while this one is held.
            lock (LockObject)
            {
                if (ImportDancesWindow != null)
                {
                    ImportDancesWindow.Close();
                }

                // Set to null on this path too, whether or not the Closed handler already did so,
                // which leaves the field null in every case once this method returns.
                ImportDancesWindow = null;
            }

        } //=============================================== CloseImportDancesWindow ===


        //==  ImportDancesWindow_Closed  ============================================
        /// <summary> Called when the ImportDancesWindow is closed </sumary>
        //============================================================================
        private static void ImportDancesWindow_Closed(object sender, EventArgs e)
        {
            // Closing the differences window first keeps it from staying open after the import
            // window has gone.
            CloseImportDanceDifferencesWindow();
            ImportDancesWindow = null;
        } //============================================ ImportDancesWindow_Closed ===


        //==  ActivateImportDanceDifferencesWindow  ==================================
        /// <summary> 
        /// Activate the ImportDanceDifferences window 
        /// </summary>
        //==============================================================================
        public static void ActivateImportDanceDifferencesWindow(DanceModuleDance dance, ListCollectionView view)
        {
            lock (LockObject)
            {
                if (ImportDanceDifferencesWindow == null)
                {
                    ImportDanceDifferencesWindow = new ImportDanceDifferencesWindow();
                    ImportDanceDifferencesWindow.Closed += ImportDanceDifferencesWindow_Closed;
                }
            }

            // Loads the given dance and view into the window every time, whether it was just
            // created or was already open.
            ImportDanceDifferencesWindow.LoadDance(dance, view);
            Utility.RaiseWindowToTop(ImportDanceDifferencesWindow);
        } //========================================== ActivateImportDanceDifferencesWindow ===

        //==  CloseImportDanceDifferencesWindow  ================================================
        /// <summary> 
        /// Close the ImportDanceDifferences window (if the window is active)
        /// </summary>
        //=======================================================================================
        public static void CloseImportDanceDifferencesWindow()
        {
            lock (LockObject)
            {
                if (ImportDanceDifferencesWindow != null)
                {
                    // The Close call raises Closed, whose handler sets the field to null; the
                    // assignment below clears it on the path where no window was open as well.
                    ImportDanceDifferencesWindow.Close();
                }

                ImportDanceDifferencesWindow = null;
            }

        } //=============================================== CloseImportDanceDifferencesWindow ===

        //==  ImportDanceDifferencesWindow_Closed  ==================================
        /// <summary> Called when the ImportDanceDifferencesWindow is closed </sumary>
        //============================================================================
        private static void ImportDanceDifferencesWindow_Closed(object sender, EventArgs e)
        {
            ImportDanceDifferencesWindow = null;
        } //============================================ ImportDanceDifferencesWindow_Closed ===

        //==  ActivateSettingsWindow  ==============================================
        /// <summary> 
        /// Activate the settings window 
        /// </summary>
        //===========================================================================
        public static void ActivateSettingsWindow()
        {
            lock (LockObject)
            {
                if (SettingsWindow == null) 
                {
                    // Created once and reused, so a second request brings the existing settings
                    // window forward with its current state.
                    SettingsWindow = new SettingsWindow();
                    SettingsWindow.Closed += SettingsWindow_Closed;
                }
            }

            Utility.RaiseWindowToTop(SettingsWindow);
        } //================================================ ActivateSettingsWindow ===

        //==  SettingsWindow_Closed  ===============================================
        /// <summary> Called when the SettingsWindow is closed </sumary>
        //============================================================================
        private static void SettingsWindow_Closed(object sender, EventArgs e)
        {
            SettingsWindow = null;
        } //============================================= SettingsWindow_Closed ===

        //==  ActivateHistoryWindow  ===============================================
        /// <summary> 
        /// Activate the history window 
        /// </summary>
        //===========================================================================
        public static void ActivateHistoryWindow()
        {
            lock (LockObject)
            {
                if (HistoryWindow == null)
                {
                    // Same create-once pattern; no data is passed in, so a reused history window
                    // keeps whatever it was showing.
                    HistoryWindow = new HistoryWindow();
                    HistoryWindow.Closed += HistoryWindow_Closed;
                }
            }

            Utility.RaiseWindowToTop(HistoryWindow);
        } //================================================ ActivateHistoryWindow ===

        //==  HistoryWindow_Closed  ================================================
        /// <summary> Called when the HistoryWindow is closed </sumary>
        //============================================================================
        private static void HistoryWindow_Closed(object sender, EventArgs e)
        {
            HistoryWindow = null;
        } //============================================== HistoryWindow_Closed ===

        //==  ActivateBreakTimerWindow  ============================================
        /// <summary> 
        /// Activate the BreakTimer window
        /// </summary>
        /// <param name="startBreakTimer"> true to automatically start the break timer </param>
        //===========================================================================
        public static void ActivateBreakTimerWindow(bool startBreakTimer)
        {
            lock (LockObject)
            {
                if (BreakTimerWindow == null)
                {
                    BreakTimerWindow = new BreakTimerWindow();
                    BreakTimerWindow.Closed += BreakTimerWindow_Closed;
                }
            }

            // StartBreakTimer runs before the window is raised and works on a new or reused window
            // alike. With false, nothing is called on the timer and the window is only brought
            // forward.
            if (startBreakTimer == true)
            {
                BreakTimerWindow.StartBreakTimer();
            }

            Utility.RaiseWindowToTop(BreakTimerWindow);
        } //=========================================== ActivateBreakTimerWindow ===

        //==  CloseBreakTimerWindow  ================================================
        /// <summary> 
        /// Close the break timer window (if the window is active)
        /// </summary>
        //===========================================================================
        public static void CloseBreakTimerWindow()
        {
            lock (LockObject)
            {
                // Closing raises BreakTimerWindow_Closed, which clears the field. The assignment
                // below covers the case where no window was open.
                if (BreakTimerWindow != null)
                {
                    BreakTimerWindow.Close();
                }

                BreakTimerWindow = null;
            }

        } //================================================ CloseBreakTimerWindow ===

        //==  BreakTimerWindow_Closed  =============================================
        /// <summary> Called when the BreakTimerWindow is closed </sumary>
        //============================================================================
        private static void BreakTimerWindow_Closed(object sender, EventArgs e)
        {
            BreakTimerWindow = null;
        } //============================================ BreakTimerWindow_Closed ===

        //==  ActivateRhythmsWindow  ===============================================
        /// <summary> 
        /// Activate the Rhythms window 
        /// </summary>
        //===========================================================================
        public static void ActivateRhythmsWindow()
        {
            lock (LockObject)
            {
                if (RhythmsWindow == null) 
                {
                    // Same create-once pattern as the other list windows; RhythmsWindow_Closed
                    // clears the field.
                    RhythmsWindow = new RhythmsWindow();
                    RhythmsWindow.Closed += RhythmsWindow_Closed;
                }
            }

            Utility.RaiseWindowToTop(RhythmsWindow);
        } //================================================ ActivateRhythmsWindow ===

        //==  RhythmsWindow_Closed  ================================================
        /// <summary> Called when the RhythmsWindow is closed </sumary>
        //============================================================================
        private static void RhythmsWindow_Closed(object sender, EventArgs e)
        {
            RhythmsWindow = null;
        } //============================================= RhythmsWindow_Closed ===

        //==  ActivateEditRhythmWindow  =============================================
        /// <summary> 
        /// Activate the edit rhythm window 
        /// </summary>
        /// <param name="rhythm"> Rhythm to be edited </param>
        //===========================================================================
        public static void ActivateEditRhythmWindow(Rhythm rhythm, ListCollectionView view = null)
        {
            lock (LockObject)
            {
                if (EditRhythmWindow == null)
                {
                    EditRhythmWindow = new EditRhythmWindow();
                    EditRhythmWindow.Closed += EditRhythmWindow_Closed;
                }
            }

            // The view is optional. LoadRhythm receives the rhythm and view on every call, for a
            // new or reused window.
            EditRhythmWindow.LoadRhythm(rhythm, view);
            Utility.RaiseWindowToTop(EditRhythmWindow);
        } //================================================ ActivateEditRhythmWindow ===

        //==  EditRhythmWindow_Closed  ==============================================
        /// <summary> Called when the EditRhythmWindow is closed </sumary>
        //============================================================================
        private static void EditRhythmWindow_Closed(object sender, EventArgs e)
        {
            EditRhythmWindow = null;
        } //============================================= EditRhythmWindow_Closed ===

        //==  ActivateVenuesWindow  ================================================
        /// <summary> 
        /// Activate the Venues window 
        /// </summary>
        //===========================================================================
        public static void ActivateVenuesWindow()
        {
            lock (LockObject)
            {
                if (VenuesWindow == null) 
                {
                    VenuesWindow = new VenuesWindow();
                    VenuesWindow.Closed += VenuesWindow_Closed;
                }
            }

            Utility.RaiseWindowToTop(VenuesWindow);
        } //================================================ ActivateVenuesWindow ===

        //==  VenuesWindow_Closed  =================================================
        /// <summary> Called when the VenuesWindow is closed </sumary>
        //============================================================================
        private static void VenuesWindow_Closed(object sender, EventArgs e)
        {
            VenuesWindow = null;
        } //============================================== VenuesWindow_Closed ===

        //==  ActivateEditVenueWindow  ==============================================
        /// <summary> 
        /// Activate the edit venue window 
        /// </summary>
        /// <param name="venue"> Venue to be edited </param>
        //===========================================================================
        public static void ActivateEditVenueWindow(Venue venue, ListCollectionView view = null)
        {
            lock (LockObject)
            {
                if (EditVenueWindow == null)
                {
                    EditVenueWindow = new EditVenueWindow();
                    EditVenueWindow.Closed += EditVenueWindow_Closed;
                }
            }

            // LoadVenue gets the venue and optional view every time, so an open edit window is
            // loaded with the venue passed in.
            EditVenueWindow.LoadVenue(venue, view);
            Utility.RaiseWindowToTop(EditVenueWindow);
        } //================================================ ActivateEditVenueWindow ===

        //==  EditVenueWindow_Closed  ===============================================
        /// <summary> Called when the EditVenueWindow is closed </sumary>
        //============================================================================
        private static void EditVenueWindow_Closed(object sender, EventArgs e)
        {
            EditVenueWindow = null;
        } //============================================= EditVenueWindow_Closed ===

        //==  ActivateCategoriesWindow  ============================================
        /// <summary> 
        /// Activate the Categories window 
        /// </summary>
        //===========================================================================
        public static void ActivateCategoriesWindow()
        {
            lock (LockObject)
            {
                if (CategoriesWindow == null)
                {
                    // Created once and reused; the Closed handler below resets the field so the
                    // next call builds a new categories window.
                    CategoriesWindow = new CategoriesWindow();
                    CategoriesWindow.Closed += CategoriesWindow_Closed;
                }
            }

            Utility.RaiseWindowToTop(CategoriesWindow);
        } //=============================================== ActivateCategoriesWindow ===

        //==  CategoriesWindow_Closed  ==============================================
        /// <summary> Called when the CategoriesWindow is closed </sumary>
        //============================================================================
        private static void CategoriesWindow_Closed(object sender, EventArgs e)
        {
            CategoriesWindow = null;
        } //=========================================== CategoriesWindow_Closed ===

        //==  ActivateEditCategoryWindow  ==========================================
        /// <summary> 
        /// Activate the edit category window 
        /// </summary>
        /// <param name="category"> Category to be edited </param>
        //===========================================================================
        public static void ActivateEditCategoryWindow(Category category, ListCollectionView view = null)
        {
            lock (LockObject)
            {
                if (EditCategoryWindow == null)
                {
                    EditCategoryWindow = new EditCategoryWindow();
                    EditCategoryWindow.Closed += EditCategoryWindow_Closed;
                }
            }

            // Like the other edit windows, LoadCategory runs on every activation with the category
            // and optional view.
            EditCategoryWindow.LoadCategory(category, view);
            Utility.RaiseWindowToTop(EditCategoryWindow);
        } //==================================== ActivateEditCategoryWindow ===

        //==  EditCategoryWindow_Closed  ============================================
        /// <summary> Called when the EditCategoryWindow is closed </sumary>
        //============================================================================
        private static void EditCategoryWindow_Closed(object sender, EventArgs e)
        {
            EditCategoryWindow = null;
        } //=========================================== EditCategoryWindow_Closed ===

        //==  ActivateLicenseAgreementWindow  =======================================
        /// <summary> 
        /// Activate the license agreement window 
        /// </summary>
        //===========================================================================
        public static void ActivateLicenseAgreementWindow()
        {
            lock (LockObject)
            {
                if (LicenseAgreementWindow == null)
                {
                    // Reads AppContext.LicenseAgreementFileName, so this needs AppContext to have
                    // been created at startup. The title and file are fixed when the window is
                    // built, and a reused window keeps them.
                    LicenseAgreementWindow = new XpsDocumentWindow("License Agreement", AppContext.LicenseAgreementFileName);
                    LicenseAgreementWindow.Closed += LicenseAgreementWindow_Closed;
                }
            }

            Utility.RaiseWindowToTop(LicenseAgreementWindow);
        } //========================================= ActivateLicenseAgreementWindow ===

        //==  LicenseAgreementWindow_Closed  ========================================
        /// <summary> Called when the LicenseAgreementWindow is closed </sumary>
        //============================================================================
        private static void LicenseAgreementWindow_Closed(object sender, EventArgs e)
        {
            LicenseAgreementWindow = null;
        } //========================================= LicenseAgreementWindow_Closed ===

        //==  ActivateReleaseNotesWindow  ==========================================
        /// <summary> 
        /// Activate the release notes window 
        /// </summary>
        //===========================================================================
        public static void ActivateReleaseNotesWindow()
        {
            lock (LockObject)
            {
                if (ReleaseNotesWindow == null) 
                {
                    // Takes its file name from AppContext.ReleaseNotesFileName and has the same
                    // dependency on AppContext as the license window.
                    ReleaseNotesWindow = new XpsDocumentWindow("Release Notes", AppContext.ReleaseNotesFileName);
                    ReleaseNotesWindow.Closed += ReleaseNotesWindow_Closed;
                }
            }

            Utility.RaiseWindowToTop(ReleaseNotesWindow);
        } //================================================ ActivateReleaseNotesWindow ===

        //==  ReleaseNotesWindow_Closed  ============================================
        /// <summary> Called when the ReleaseNotesWindow is closed </sumary>
        //============================================================================
        private static void ReleaseNotesWindow_Closed(object sender, EventArgs e)
        {
            ReleaseNotesWindow = null;
        } //========================================= ReleaseNotesWindow_Closed ===

        //==  ActivateEditPlaylistWindow  ==========================================
        /// <summary> 
        /// Activate the edit playlist window
        /// </summary>
        //===========================================================================
        public static void ActivateEditPlaylistWindow()
        {
            lock (LockObject)
            {
                if (EditPlaylistWindow == null)
                {
                    // No data is passed to the playlist editor, so a reused window keeps its
                    // current state.
                    EditPlaylistWindow = new EditPlaylistWindow();
                    EditPlaylistWindow.Closed += EditPlaylistWindow_Closed;
                }
            }

            Utility.RaiseWindowToTop(EditPlaylistWindow);
        } //========================================= ActivateEditPlaylistWindow ===

        //==  EditPlaylistWindow_Closed  ============================================
        /// <summary> Called when the EditPlaylistWindow is closed </sumary>
        //============================================================================
        private static void EditPlaylistWindow_Closed(object sender, EventArgs e)
        {
            EditPlaylistWindow = null;
        } //============================================= EditPlaylistWindow_Closed ===

        //==  ActivateLicensedFeaturesWindow  =======================================
        /// <summary> 
        /// Activate the licensed features window 
        /// </summary>
        //===========================================================================
        public static void ActivateLicensedFeaturesWindow()
        {
            lock (LockObject)
            {
                if (LicensedFeaturesWindow == null) 
                {
                    // Same create-once pattern; LicensedFeaturesWindow_Closed clears the field
                    // when the window closes.
                    LicensedFeaturesWindow = new LicensedFeaturesWindow();
                    LicensedFeaturesWindow.Closed += LicensedFeaturesWindow_Closed;
                }
            }

            Utility.RaiseWindowToTop(LicensedFeaturesWindow);
        } //========================================= ActivateLicensedFeaturesWindow ===

        //==  LicensedFeaturesWindow_Closed  ========================================
        /// <summary> Called when the LicensedFeaturesWindow is closed </sumary>
        //============================================================================
        private static void LicensedFeaturesWindow_Closed(object sender, EventArgs e)
        {
            LicensedFeaturesWindow = null;
        } //=========================================== LicensedFeaturesWindow_Closed ===

        //==  ActivateReportBugWindow  =============================================
        /// <summary> 
        /// Activate the report bug window 
        /// </summary>
        //===========================================================================
        public static void ActivateReportBugWindow()
        {
            lock (LockObject)
            {
                if (ReportBugWindow == null) 
                {
                    // Only one bug report window is tracked; a second request raises the existing
                    // one.
                    ReportBugWindow = new ReportBugWindow();
                    ReportBugWindow.Closed += ReportBugWindow_Closed;
                }
            }

            Utility.RaiseWindowToTop(ReportBugWindow);
        } //================================================ ActivateReportBugWindow ===

        //==  ReportBugWindow_Closed  ==============================================
        /// <summary> Called when the ReportBugWindow is closed </sumary>
        //============================================================================
        private static void ReportBugWindow_Closed(object sender, EventArgs e)
        {
            ReportBugWindow = null;
        } //============================================== ReportBugWindow_Closed ===

        //==  ActivateBugReportsWindow  =============================================
        /// <summary> 
        /// Activate the bug reports window 
        /// </summary>
        //===========================================================================
        public static void ActivateBugReportsWindow()
        {
            lock (LockObject)
            {
                if (BugReportsWindow == null) 
                {
                    // Follows the same pattern as the report window, with its own field and Closed
                    // handler.
                    BugReportsWindow = new BugReportsWindow();
                    BugReportsWindow.Closed += BugReportsWindow_Closed;
                }
            }

            Utility.RaiseWindowToTop(BugReportsWindow);
        } //================================================ ActivateBugReportsWindow ===

        //==  BugReportsWindow_Closed  ==============================================
        /// <summary> Called when the BugReportsWindow is closed </sumary>
        //============================================================================
        private static void BugReportsWindow_Closed(object sender, EventArgs e)
        {
            BugReportsWindow = null;
        } //============================================== BugReportsWindow_Closed ===

        //==  ActivateCreateNewDatabaseWindow  =====================================
        /// <summary> 
        /// Activate the create new database window 
        /// </summary>
        //===========================================================================
        public static void ActivateCreateNewDatabaseWindow()
        {
            lock (LockObject)
            {
                if (CreateNewDatabaseWindow == null) 
                {
                    // Created once and reused; CreateNewDatabaseWindow_Closed resets the field.
                    CreateNewDatabaseWindow = new CreateNewDatabaseWindow();
                    CreateNewDatabaseWindow.Closed += CreateNewDatabaseWindow_Closed;
                }
            }

            Utility.RaiseWindowToTop(CreateNewDatabaseWindow);
        } //============================================ ActivateCreateNewDatabaseWindow ===

        //==  CreateNewDatabaseWindow_Closed  =======================================
        /// <summary> Called when the CreateNewDatabaseWindow is closed </sumary>
        //============================================================================
        private static void CreateNewDatabaseWindow_Closed(object sender, EventArgs e)
        {
            CreateNewDatabaseWindow = null;
        } //=========================================== CreateNewDatabaseWindow_Closed ===

        //==  ActivateBackupDatabaseWindow  ========================================
        /// <summary> 
        /// Activate the backup database window 
        /// </summary>
        //===========================================================================
        public static void ActivateBackupDatabaseWindow()
        {
            lock (LockObject)
            {
                if (BackupDatabaseWindow == null) 
                {
                    // The backup and restore windows have separate fields, so each can be open
                    // independently.
                    BackupDatabaseWindow = new BackupDatabaseWindow();
                    BackupDatabaseWindow.Closed += BackupDatabaseWindow_Closed;
                }
            }

            Utility.RaiseWindowToTop(BackupDatabaseWindow);
        } //=============================================== ActivateBackupDatabaseWindow ===

        //==  BackupDatabaseWindow_Closed  =======================================
        /// <summary> Called when the BackupDatabaseWindow is closed </sumary>
        //============================================================================
        private static void BackupDatabaseWindow_Closed(object sender, EventArgs e)
        {
            BackupDatabaseWindow = null;
        } //========================================== BackupDatabaseWindow_Closed ===

        //==  ActivateRestoreDatabaseWindow  ========================================
        /// <summary> 
        /// Activate the restore database window 
        /// </summary>
        //===========================================================================
        public static void ActivateRestoreDatabaseWindow()
        {
            lock (LockObject)
            {
                if (RestoreDatabaseWindow == null) 
                {
                    // Same create-once pattern; RestoreDatabaseWindow_Closed clears the field.
                    RestoreDatabaseWindow = new RestoreDatabaseWindow();
                    RestoreDatabaseWindow.Closed += RestoreDatabaseWindow_Closed;
                }
            }

            Utility.RaiseWindowToTop(RestoreDatabaseWindow);
        } //=============================================== ActivateRestoreDatabaseWindow ===

        //==  RestoreDatabaseWindow_Closed  ========================================
        /// <summary> Called when the RestoreDatabaseWindow is closed </sumary>
        //============================================================================
        private static void RestoreDatabaseWindow_Closed(object sender, EventArgs e)
        {
            RestoreDatabaseWindow = null;
        } //========================================== RestoreDatabaseWindow_Closed ===

        //==  ActivateBackupDatabaseReminderWindow  ================================
        /// <summary> 
        /// Activate the BackupDatabaseReminder window 
        /// </summary>
        //===========================================================================
        public static void ActivateBackupDatabaseReminderWindow()
        {
            lock (LockObject)
            {
                if (BackupDatabaseReminderWindow == null) 
                {
                    // The reminder uses the same pattern; its Closed handler is
                    // BackupDatabaseReminderWindow_Closed, defined further down.
                    BackupDatabaseReminderWindow = new BackupDatabaseReminderWindow();
                    BackupDatabaseReminderWindow.Closed += BackupDatabaseReminderWindow_Closed;
                }
            }

            Utility.RaiseWindowToTop(BackupDatabaseReminderWindow);
        } //=================================== ActivateBackupDatabaseReminderWindow ===

        //==  ActivateEditBookmarksWindow  ==========================================
        /// <summary> 
        /// Activate the edit dance bookmarks window 
        /// </summary>
        //===========================================================================
        public static void ActivateEditBookmarksWindow(Dance dance, CueCard cueCard)
        {
            lock (LockObject)
            {
                if (EditBookmarksWindow == null)
                {
                    EditBookmarksWindow = new EditBookmarksWindow();
                    EditBookmarksWindow.Closed += EditBookmarksWindow_Closed;
                }
            }

            // LoadBookmarks receives both the dance and the cue card on every call, so an open
            // bookmarks window is loaded with the new pair.
            EditBookmarksWindow.LoadBookmarks(dance, cueCard);
            Utility.RaiseWindowToTop(EditBookmarksWindow);
        } //================================================ ActivateEditBookmarksWindow ===

        //==  EditBookmarksWindow_Closed  ============================================
        /// <summary> Called when the EditBookmarksWindow is closed </sumary>
        //============================================================================
        private static void EditBookmarksWindow_Closed(object sender, EventArgs e)
        {
            EditBookmarksWindow = null;
        } //============================================= EditBookmarksWindow_Closed ===
        //==  ActivatePrintPlaylistWindow  ========================================
        /// <summary> 
        /// Activate the print playlist window 
        /// </summary>
        //===========================================================================
        public static void ActivatePrintPlaylistWindow(ICollectionView danceList)
        {
            lock (LockObject)
            {
                if (PrintPlaylistWindow == null)
                {
                    PrintPlaylistWindow = new PrintPlaylistWindow();
                    PrintPlaylistWindow.Closed += PrintPlaylistWindow_Closed;
                }
            }

            // Takes an ICollectionView rather than the ListCollectionView the edit windows use.
            // LoadView runs on every activation, new window or reused.
            PrintPlaylistWindow.LoadView(danceList);
            Utility.RaiseWindowToTop(PrintPlaylistWindow);
        } //================================================ ActivatePrintPlaylistWindow ===

        //==  PrintPlaylistWindow_Closed  ============================================
        /// <summary> Called when the PrintPlaylistWindow is closed </sumary>
        //============================================================================
        private static void PrintPlaylistWindow_Closed(object sender, EventArgs e)
        {
            PrintPlaylistWindow = null;
        } //============================================= PrintPlaylistWindow_Closed ===

        //==  BackupDatabaseReminderWindow_Closed  ==================================
        /// <summary> Called when the BackupDatabaseReminderWindow is closed </sumary>
        //============================================================================
        private static void BackupDatabaseReminderWindow_Closed(object sender, EventArgs e)
        {
            // Clearing the field lets the next ActivateBackupDatabaseReminderWindow call create a
            // new reminder window.
            BackupDatabaseReminderWindow = null;
        } //========================================= BackupDatabaseReminderWindow_Closed ===

        //==  CheckDanceMasterRunning  =============================================
        /// <summary> 
        /// Background thread used to check if DanceMaster has started
        /// </summary>
        //===========================================================================
        public void CheckDanceMasterRunning(object sender, DoWorkEventArgs e)
        {
            // Loops until the other program is detected or a check throws. Each pass sleeps first,
            // so the earliest detection comes about five seconds after startup, and later ones at
            // roughly five-second intervals.
            while (true)
            {
                // Thread.Sleep blocks only this background thread; the UI keeps responding.
                Thread.Sleep(5000);

                try
                {
                    if (Utility.DanceMasterIsRunning() == true)
                    {
                        // Show the warning on the dispatcher thread
                        Current.Dispatcher.Invoke(() =>
                        {
                            // Runs inside Dispatcher.Invoke, so logging and the dialog happen on
                            // the UI thread, where WPF windows must be created. Invoke waits for
                            // the delegate, so the worker stays blocked until the user dismisses
                            // the dialog.
                            Log.Warning("DanceWizard: DanceMaster has started running");

                            Controls.CustomDialogBox.ShowDialog("DanceMaster Is Running", CustomDialogButton.OK,
                                                                "DanceMaster has started running.",
                                                                "Running DanceWizard and DanceMaster at the same time\nmay cause database inconsistencies.\nYou should exit one of these applications before continuing.");
                        });
                        // After one warning the worker ends. The user is told at most once per
                        // session, and the other program is not watched after that.
                        return;
                    }
                }
                catch (Exception exception)
                {
                    // Any exception from the check is logged as a warning and ends the watch
                    // without telling the user. It is caught here, so it does not reach the UI
                    // thread.
                    Log.Warning("DanceMasterIsRunningCheck: Exception: {@Exception}", exception);
                    return;
                }
            } // while (true)
        } //======================================================== CheckDanceMasterRunning ===

        //==  Run  =================================================================
        /// <summary> Start the application by calling Run </sumary>
        //===========================================================================
        public new void Run()
        {
            // The new modifier hides Application.Run, so a call through an Application-typed
            // reference skips this method. It only forwards, and base.Run blocks until the
            // application shuts down.
            base.Run();

        } //==================================================================== Run ===
    }
}
