/*
 * Builds a portable copy of the application, its "My Dances" data and a fresh settings database on
 * a drive the user picks, through a sequence of tab panels in one window. Each panel has an enter
 * action that shows it and a leave action that decides and enters the next one; Next runs the
 * current leave action and Back re-enters the previous entry of the panel history. The prepare
 * step walks the source and target trees on worker tasks and fills the lists of files to copy. The
 * copy step later consumes those lists on worker tasks. Workers report through Dispatcher.Invoke,
 * so counters, lists and cancel flags only change on the UI thread, and a callback returning false
 * stops the walk or copy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using IWshRuntimeLibrary;
using Serilog;

namespace DanceWizard
{
    /// <summary>Interaction logic for PortableInstallationWizard.xaml</summary>
	public partial class PortableInstallationWizard : Window, INotifyPropertyChanged
	{
        /// <summary>
        /// Signature of the enter and leave actions stored in each PanelInfo; they take no
        /// arguments and work entirely through the window's state.
        /// </summary>
        public delegate void PanelAction();
        public delegate void PanelDisplayAction<in T>(T obj);
        public delegate InstallationWizardPanelId PanelNextAction<in T>(T obj);

        #region Properties

        // Events

        public event PropertyChangedEventHandler PropertyChanged;

        // Property change notification

        protected void Notify (string propertyName)
        {
          // The null-conditional call makes notification a no-op while nothing is bound to the
          // window.
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        //
        // Properties
		//

        public AppContext AppContext { get { return App.AppContext; } }

        /// <summary>
        /// These shortcuts read through App.AppContext on every access rather than caching it.
        /// </summary>
        public AppSettings AppSettings { get { return AppContext.AppSettings; } }

        public DanceDatabase DanceDatabase { get { return AppContext.DanceDatabase; } }

        // Commands

        public OperationCommand PreviousPanelCommand { get; private set; }
        public OperationCommand NextPanelCommand { get; private set; }
        public OperationCommand CancelCommand { get; private set; }

        // Navigation

        private bool __BackButtonEnabled;
        public bool BackButtonEnabled
        {
          get { return __BackButtonEnabled; }
          // Besides notifying bindings, this forces WPF to re-run CanExecute, whose result for
          // PreviousPanelCommand is this flag, so the button state follows at once instead of
          // waiting for the next input event.
          set { __BackButtonEnabled = value; Notify("BackButtonEnabled"); System.Windows.Input.CommandManager.InvalidateRequerySuggested(); }
        }

        private bool __NextButtonEnabled;
        public bool NextButtonEnabled
        {
          get { return __NextButtonEnabled; }
          // Same pattern as BackButtonEnabled: NextPanelCommand's CanExecute returns this flag, so
          // the requery keeps the Next button in step.
          set { __NextButtonEnabled = value; Notify("NextButtonEnabled"); System.Windows.Input.CommandManager.InvalidateRequerySuggested(); }
        }

        /// <summary>
        /// Refilled from DriveInfo.GetDrives each time the pick-drive panel is entered.
        /// </summary>
        private ObservableCollection<DriveChoice> __DriveList;
        public ObservableCollection<DriveChoice> DriveList
        {
          set { __DriveList = value; Notify("DriveList"); }
          get { return __DriveList; }
        }

        private DriveChoice __SelectedDrive;
        public DriveChoice SelectedDrive
        {
          // Any choice with a non-null Path turns Next on, but a null or pathless choice never
          // turns it off; callers that need Next off must clear it after assigning.
          set { __SelectedDrive = value; 
            if (value != null && value.Path != null) { NextButtonEnabled = true;  }
            Notify("SelectedDrive"); }
          get { return __SelectedDrive; }
        }

        /// <summary>
        /// Immutable snapshot of one drive taken when the drive list is built. DisplayName adds the
        /// label when there is one: label "USB" and path "E:\" give "USB (E:\)", while a blank
        /// label gives just "E:\". AvailableFreeSpace is the value read at that moment and is what
        /// the prepare step later compares against.
        /// </summary>
        public class DriveChoice
        {
          public string Path { get; }
          public string Label {get; }
          public string DisplayName { get;}
          public long AvailableFreeSpace { get; }

          public DriveChoice (string path, string label, long availableFreeSpace)
          {
            Path = path;
            Label = label;
            if (!string.IsNullOrWhiteSpace(Label)) { DisplayName = Label + " (" + Path + ")"; }
            else { DisplayName = Path; }
            AvailableFreeSpace = availableFreeSpace;
          }
        }

        /// <summary>
        /// Set by LeavePickDrivePanel to the drive root plus "DanceWizard"; tallying, removal,
        /// copying and finalizing all work beneath it, so it must be set before any of those panels
        /// are entered.
        /// </summary>
        private string PortablePath;

        /// <summary>
        /// Starts as Update in the constructor; only Replace makes the prepare step tally the
        /// existing portable folder for removal.
        /// </summary>
        private OverwriteChoice __OverwriteChoice;
        public OverwriteChoice OverwriteChoice
        {
          set { __OverwriteChoice = value; Notify("OverwriteChoice"); }
          get { return __OverwriteChoice; }
        }

			//
			// Portable installation information
			//

			private int __PortableFilesToRemove;
			/// <summary>
			/// The *ToRemove and *ToCopy totals are filled during tallying; the matching *Remaining
			/// values start from them on the copy panel and count down as progress arrives.
			/// </summary>
			public int PortableFilesToRemove { set { __PortableFilesToRemove = value; Notify("PortableFilesToRemove"); } get { return __PortableFilesToRemove; } }

			private long __PortableBytesToRemove;
			public long PortableBytesToRemove { set { __PortableBytesToRemove = value; Notify("PortableBytesToRemove"); } get { return __PortableBytesToRemove; } }

			private int __PortableFilesRemaining;
			public int PortableFilesRemaining { set { __PortableFilesRemaining = value; Notify("PortableFilesRemaining"); } get { return __PortableFilesRemaining; } }

			private long __PortableBytesRemaining;
			public long PortableBytesRemaining { set { __PortableBytesRemaining = value; Notify("PortableBytesRemaining"); } get { return __PortableBytesRemaining; } }

			private int __RemovalPercentDone;
			public int RemovalPercentDone
			{
				// Notifies only on an actual change, because progress callbacks arrive far more
				// often than the whole-number percentage moves.
				set
        {
					if (__RemovalPercentDone != value)
					{
						__RemovalPercentDone = value;
						Notify("RemovalPercentDone");
					}
				}
				get { return __RemovalPercentDone; }
			}

			/// <summary>
			/// Starts at 1 MiB in ActivatePrepareCopyPanel and grows by every byte tallied for
			/// copying, so it is the copy size plus that margin; it must stay below the drive's
			/// free space for Next to be enabled.
			/// </summary>
			public long __TotalBytesNeeded;
			public long TotalBytesNeeded { set { __TotalBytesNeeded = value; Notify("TotalBytesNeeded"); } get { return __TotalBytesNeeded; } }

			public long __TotalBytesToCopy;
			public long TotalBytesToCopy { set { __TotalBytesToCopy = value; Notify("TotalBytesToCopy"); } get { return __TotalBytesToCopy; } }

			/// <summary>
			/// Shared by both copy streams, so the time estimate reflects their combined progress.
			/// </summary>
			public long __TotalBytesRemaining;
			public long TotalBytesRemaining { set { __TotalBytesRemaining = value; Notify("TotalBytesRemaining"); } get { return __TotalBytesRemaining; } }

			private int __DanceWizardFilesToCopy;
			public int DanceWizardFilesToCopy { set { __DanceWizardFilesToCopy = value; Notify("DanceWizardFilesToCopy"); } get { return __DanceWizardFilesToCopy; } }

			private long __DanceWizardBytesToCopy;
			public long DanceWizardBytesToCopy { set { __DanceWizardBytesToCopy = value; Notify("DanceWizardBytesToCopy"); } get { return __DanceWizardBytesToCopy; } }

			private int __DanceWizardFilesRemaining;
			public int DanceWizardFilesRemaining { set { __DanceWizardFilesRemaining = value; Notify("DanceWizardFilesRemaining"); } get { return __DanceWizardFilesRemaining; } }

			private long __DanceWizardBytesRemaining;
			public long DanceWizardBytesRemaining { set { __DanceWizardBytesRemaining = value; Notify("DanceWizardBytesRemaining"); } get { return __DanceWizardBytesRemaining; } }

			private int __DanceWizardPercentDone;
			public int DanceWizardPercentDone
			{
				set
        {
					if (__DanceWizardPercentDone != value)
					{
						__DanceWizardPercentDone = value;
						Notify("DanceWizardPercentDone");
					}
				}
				get { return __DanceWizardPercentDone; }
			}

			private int __MyDancesFilesToCopy;
			public int MyDancesFilesToCopy { set { __MyDancesFilesToCopy = value; Notify("MyDancesFilesToCopy"); } get { return __MyDancesFilesToCopy; } }

			private long __MyDancesBytesToCopy;
			public long MyDancesBytesToCopy { set { __MyDancesBytesToCopy = value; Notify("MyDancesBytesToCopy"); } get { return __MyDancesBytesToCopy; } }

			private int __MyDancesFilesRemaining;
			public int MyDancesFilesRemaining { set { __MyDancesFilesRemaining = value; Notify("MyDancesFilesRemaining"); } get { return __MyDancesFilesRemaining; } }

			private long __MyDancesBytesRemaining;
			public long MyDancesBytesRemaining { set { __MyDancesBytesRemaining = value; Notify("MyDancesBytesRemaining"); } get { return __MyDancesBytesRemaining; } }

			private int __MyDancesPercentDone;
			public int MyDancesPercentDone
			{
				set
        {
					if (__MyDancesPercentDone != value)
					{
						__MyDancesPercentDone = value;
						Notify("MyDancesPercentDone");
					}
				}
				get { return __MyDancesPercentDone; }
			}

			/// <summary>
			/// Set just before the copy tasks start and used as the base for the remaining-time
			/// estimate.
			/// </summary>
			private DateTime CopyStartTime;

			private TimeSpan __CopyTimeRemaining;
			public TimeSpan CopyTimeRemaining { set { __CopyTimeRemaining = value; Notify("CopyTimeRemaining"); } get { return __CopyTimeRemaining; } }

			private Visibility __CopyTimeRemainingVisibility;
			/// <summary>
			/// Hidden at copy start and made visible only once an estimate has been computed.
			/// </summary>
			public Visibility CopyTimeRemainingVisibility { set { __CopyTimeRemainingVisibility = value; Notify("CopyTimeRemainingVisibility"); } get { return __CopyTimeRemainingVisibility; } }

			private bool __CancelRequested;
			/// <summary>
			/// Set by the Cancel command; progress callbacks turn it into IsCancelled on the UI
			/// thread, which then stops the worker by returning false.
			/// </summary>
			public bool CancelRequested { set { __CancelRequested = value; Notify("CancelRequested"); } get { return __CancelRequested; } }

			private bool __IsCancelled;
			public bool IsCancelled
      {
				set
        {
					// Setting true marks every progress bar complete so Cancel on the copy panel
					// will close on its next use, clears the request and disables Next. Setting
					// false only stores and notifies, leaving the percentages as they were.
					__IsCancelled = value;
					if (IsCancelled)
          {
						RemovalPercentDone = 100;
						DanceWizardPercentDone = 100;
						MyDancesPercentDone = 100;
						CancelRequested = false;
            NextButtonEnabled = false;
					}
					Notify("IsCancelled");
				}

				get { return __IsCancelled; }
			}

      /// <summary>
      /// Item names relative to AppContext.BaseDirectoryPath, rebuilt by SetupMyDancesItemsToCopy
      /// at the start of each prepare step.
      /// </summary>
      private List<string> MyDancesItemsToCopyList;
      /// <summary>
      /// Source and target path pairs. They are appended only inside Dispatcher.Invoke during
      /// tallying and read by CopyFiles on a worker only after the tally tasks have finished.
      /// </summary>
      private List<Tuple<string, string>> DanceWizardFilesToCopyList;
      private List<Tuple<string, string>> MyDancesFilesToCopyList;

      #endregion Properties

      #region Panels

      //
      // Panel Info
      //

      public class PanelInfo
      {
				/// <summary>
				/// Per-panel record tying a wizard id to its tab and to the actions run when the
				/// panel is entered and when Next is pressed on it.
				/// </summary>
				public PortableWizardPanelId Id;
				public string HelpTopic;
				public TabItem TabItem;
				public PanelAction EnterAction;
				public PanelAction LeaveAction;

				public PanelInfo (PortableWizardPanelId id, string helpTopic, TabItem tabItem, PanelAction enterAction, PanelAction leaveAction)
        {
					Id = id;
					if (string.IsNullOrWhiteSpace(helpTopic)) { HelpTopic = "CreatePortableWizard.htm"; }
					else { HelpTopic = helpTopic; }
					HelpTopic = "CreatePortableWizard.htm";
					TabItem = tabItem;
					EnterAction = enterAction;
					LeaveAction = leaveAction;
          // FindPanelTabItem returns null when no tab carries the id, which this assertion then
          // catches.
          Utility.Assert(TabItem != null);
          Utility.Assert(EnterAction != null);
          Utility.Assert(LeaveAction != null);
        }
      }

      /// <summary>
      /// Filled once in the constructor; the CurrentPanelId setter indexes it directly, so an id
      /// never registered with SetupPanelInfo throws KeyNotFoundException.
      /// </summary>
      private Dictionary<PortableWizardPanelId, PanelInfo> PanelInformation;

      //
      // Panel Navigation
      //

      public Stack<PanelInfo> PanelHistory { get; private set; }

      private PortableWizardPanelId __CurrentPanelId;
      public PortableWizardPanelId CurrentPanelId
      {
        get { return __CurrentPanelId ; }
        set
        {
          // Setting a panel selects its tab, makes its info current and pushes it on the history
          // every time, including when Back re-enters a panel. For example, Overview, PickDrive
          // and PrepareCopy leave the stack as [Overview, PickDrive, PrepareCopy]; Back pops two
          // and re-enters PickDrive, leaving [Overview, PickDrive].
          var info = PanelInformation[value];
          WizardPanels.SelectedItem = PanelInformation[value].TabItem;
          __CurrentPanelId = value;
          CurrentPanelInfo = info;
          PanelHistory.Push(CurrentPanelInfo);
					Log.Debug("PortableInstallationWizard: OpenPanel: {$Panel}", CurrentPanelInfo.Id);

					Notify("CurrentPanelId");
          Notify("PanelHistory");
        }
      }

      /// <summary>
      /// Linear search over the tab control's items. Every tab must carry a Tag of this enum type,
      /// since the cast throws on any other value.
      /// </summary>
      private TabItem FindPanelTabItem (PortableWizardPanelId id)
      {
        foreach (TabItem tabItem in WizardPanels.Items)
        {
          Utility.Assert(tabItem.Tag != null);
          if (id == (PortableWizardPanelId) tabItem.Tag) { return tabItem; }
        }
        Utility.Assert(false);
        return null;
      }

			/// <summary>
			/// Requires the tab control to exist, so it can only run after InitializeComponent.
			/// </summary>
			private void SetupPanelInfo (PortableWizardPanelId id, string helpTopic, PanelAction enterAction, PanelAction leaveAction)
			{
				PanelInformation[id] = new PanelInfo( id, helpTopic, FindPanelTabItem(id), enterAction, leaveAction);
			}

      private PanelInfo CurrentPanelInfo;

      #endregion Panels

      #region Construction

      /// <summary>
      /// Order matters here: InitializeComponent must come before SetupPanelInfo reads the tabs,
      /// and the history and panel dictionary must exist before ActivateOverviewPanel assigns
      /// CurrentPanelId. DataContext is the window itself, so the XAML binds straight to these
      /// properties.
      /// </summary>
      public PortableInstallationWizard ()
      {
        InitializeComponent();
        this.DataContext = this;
        Closed += PortableInstallationWizard_Closed;
				Log.Information("PortableInstallationWindow: Opened");

				//
				// Initialize panel navigation
				//

				PanelHistory = new Stack<PanelInfo>();
        PanelInformation = new Dictionary<PortableWizardPanelId, PanelInfo>();

				SetupPanelInfo(PortableWizardPanelId.Overview, "PortableInstallationOverview.htm", ActivateOverviewPanel, LeaveOverviewPanel);
				SetupPanelInfo(PortableWizardPanelId.PickDrive, "PortableInstallationPickDrive.htm", ActivatePickDrivePanel, LeavePickDrivePanel);
				SetupPanelInfo(PortableWizardPanelId.ConfirmOverwrite, "PortableInstallationConfirmOverwrite.htm", ActivateConfirmOverwritePanel, LeaveConfirmOverwritePanel);
				SetupPanelInfo(PortableWizardPanelId.PrepareCopy, "PortableInstallationPrepareCopy.htm", ActivatePrepareCopyPanel, LeavePrepareCopyPanel);
				SetupPanelInfo(PortableWizardPanelId.PerformCopy, "PortableInstallationPerformCopy.htm", ActivatePerformCopyPanel, LeavePerformCopyPanel);

				// Back and Next are enabled by the two flags, and Cancel is always available.
				PreviousPanelCommand = new OperationCommand(PreviousPanel, o => BackButtonEnabled);
        NextPanelCommand = new OperationCommand(NextPanel, o => NextButtonEnabled);
        CancelCommand = new OperationCommand(Cancel, o => true);

        //
				// Initialize data lists
        //

				DriveList = new ObservableCollection<DriveChoice>();
				// Defaults for a fresh run: update existing files rather than replace them, with
				// no cancellation pending.
				OverwriteChoice = OverwriteChoice.Update;
				CancelRequested = false;
				IsCancelled = false;

				MyDancesItemsToCopyList = new List<string>();
				DanceWizardFilesToCopyList = new List<Tuple<string, string>>();
				MyDancesFilesToCopyList = new List<Tuple<string, string>>();

        //
				// Start wizard at initial panel
        //

				BackButtonEnabled = true;
				ActivateOverviewPanel();
      }

      private void PortableInstallationWizard_Closed (object sender, EventArgs e)
      {
				Log.Information("PortableInstallationWindow: Closed");
      }

      #endregion Construction

      #region Panel handling

      //
      // Overview Panel
      //

      private void ActivateOverviewPanel ()
      {
        NextButtonEnabled = true;
        CurrentPanelId = PortableWizardPanelId.Overview;
      }

      private void LeaveOverviewPanel ()
      {
        // The overview has nothing to validate, so Next always moves to the drive picker.
        ActivatePickDrivePanel();
      }

      //
      // Pick Drive Panel
      //

      private void ActivatePickDrivePanel ()
      {
        // Reading VolumeLabel or AvailableFreeSpace throws for drives that are not ready, so each
        // drive is wrapped separately and failing drives are left out of the list.
        DriveInfo[] drives = DriveInfo.GetDrives();
        DriveList.Clear();
        foreach (var drive in drives)
        {
          try
          {
            var driveChoice = new DriveChoice(drive.Name, drive.VolumeLabel, drive.AvailableFreeSpace);
            DriveList.Add(driveChoice);
          }
          catch
          {
            // Drive label not available so skip it
          }
        }
        Notify("DriveList");

        // The placeholder prompt is stored as the Path, which is non-null, so the SelectedDrive
        // setter turns Next on. Next is therefore disabled after this assignment, not before it.
        SelectedDrive = new DriveChoice("Click to select drive...", null, 0);

        NextButtonEnabled = false;
        CurrentPanelId = PortableWizardPanelId.PickDrive;
      }

      private void LeavePickDrivePanel ()
      {
        // Next is only enabled once a drive has been picked.
        if (SelectedDrive == null || string.IsNullOrWhiteSpace(SelectedDrive.Path))
        {
          ActivatePickDrivePanel();
        }
        Log.Information("PortableInstallationWindow: Selected drive {Drive} for installation", SelectedDrive.DisplayName);
        // For example, a drive root "E:\" gives "E:\DanceWizard"; an existing folder there leads
        // to the overwrite question, otherwise straight to tallying.
        PortablePath = Path.Combine(SelectedDrive.Path, "DanceWizard");
        if (Directory.Exists(PortablePath))
        {
          ActivateConfirmOverwritePanel();
        }
        else
        {
          ActivatePrepareCopyPanel();
        }
      }

      //
      // ConfirmOverwrite Panel
      //

      private void ActivateConfirmOverwritePanel ()
      {
        Log.Information("PortableInstallationWindow: Prompting for update/overwrite of existing portable installation");
        // Next starts disabled on this panel; the log records whichever OverwriteChoice is in
        // effect when the user leaves it.
        NextButtonEnabled = false;
        CurrentPanelId = PortableWizardPanelId.ConfirmOverwrite;
      }

      private void LeaveConfirmOverwritePanel ()
      {
				Log.Information("PortableInstallationWindow: Overwrite choice: {Choice}", OverwriteChoice);
				ActivatePrepareCopyPanel();
      }

      //
      // PrepareCopy Panel
      //

      private async void ActivatePrepareCopyPanel ()
      {
        // Counters and lists are reset on every entry because Back can bring the user here again
        // after a previous tally. Up to three tally tasks then run in parallel: the existing
        // portable folder (Replace only), the program folder and the "My Dances" items. Each
        // reports through a synchronous Dispatcher.Invoke, so all updates happen on the UI thread
        // while the worker waits.
        SetupMyDancesItemsToCopy();

				PortableFilesToRemove = 0;
				PortableBytesToRemove = 0;

				// Fixed 1 MiB margin: tallying 300 MiB of files makes the requirement 301 MiB.
				TotalBytesNeeded = 1024 * 1024;
				TotalBytesToCopy = 0;

				DanceWizardFilesToCopy = 0;
				DanceWizardBytesToCopy = 0;
				DanceWizardFilesToCopyList.Clear();

				MyDancesFilesToCopy = 0;
				MyDancesBytesToCopy = 0;
				MyDancesFilesToCopyList.Clear();

				var taskList = new List<System.Threading.Tasks.Task>();

				Log.Information("PortableInstallationWindow: Tallying files to copy for portable installation");
        NextButtonEnabled = false;
        // The panel is shown before tallying starts so its counters visibly grow while the tasks
        // run.
        CurrentPanelId = PortableWizardPanelId.PrepareCopy;

        try
        {
          //
          // Tally number of files and bytes for portable installtion
          //

          if (OverwriteChoice == OverwriteChoice.Replace)
          {
						taskList.Add(System.Threading.Tasks.Task.Run(() =>
						{
							// The removal tally counts every existing file under the portable
							// folder regardless of age; the result only drives the removal
							// progress bar.
							TallyFiles(PortablePath, "", (int filesToCopy, long bytesToCopy) =>
								Dispatcher.Invoke(() =>
								{
                  //
                  // Update total number of file and bytes 
                  //

                  if (!IsCancelled)
                  {
                    PortableFilesToRemove += filesToCopy;
                    PortableBytesToRemove += bytesToCopy;
                  }

                  //
                  // Check for cancel request
                  //
                  if (CancelRequested) { IsCancelled = true; }

                  return !IsCancelled;
								})
							);
						})
            );
          }

					//
					// Tally number of files and bytes to overwrite/copy for DanceWizard
					//

					taskList.Add(System.Threading.Tasks.Task.Run(() =>
					{
						// The whole program folder maps onto the root of the portable folder. A
						// null source name means an up-to-date file that Update mode skips; it
						// adds nothing but still gives the cancel check a turn.
						TallyFilesToCopy(AppContext.DanceWizardLocation, PortablePath, OverwriteChoice,
							(string sourceName, string targetName, long size) =>
								Dispatcher.Invoke(() =>
								{
									if (!IsCancelled)
									{
										if (!string.IsNullOrWhiteSpace(sourceName))
                    {
                      Log.Verbose("PortableInstallationWindow: Found file " + sourceName);
											DanceWizardFilesToCopyList.Add(new Tuple<string, string>(sourceName, targetName));
											DanceWizardFilesToCopy += 1;
											DanceWizardBytesToCopy += size;
											TotalBytesToCopy += size;
											TotalBytesNeeded += size;
										}
									}

									//
									// Check for cancel request
									//

									if (CancelRequested) { IsCancelled = true; }

									return !IsCancelled;
								})
						);
					}));

					//
					// Tally number of files and bytes to overwrite/copy for MyDances
					//

					taskList.Add(System.Threading.Tasks.Task.Run(() =>
					{
						// Items are walked one after another inside this task, each from
						// BaseDirectoryPath\item to PortablePath\My Dances\item; an item missing
						// from the source adds nothing.
						foreach (var item in MyDancesItemsToCopyList)
						{
							TallyFilesToCopy(Path.Combine(AppContext.BaseDirectoryPath, item), Path.Combine(PortablePath, "My Dances", item), OverwriteChoice,
								(string sourceName, string targetName, long size) =>
									Dispatcher.Invoke(() =>
									{
										if (!IsCancelled)
										{
											if (!string.IsNullOrWhiteSpace(sourceName))
											{
                        Log.Verbose("PortableInstallationWindow: Found file " + sourceName);
												MyDancesFilesToCopyList.Add(new Tuple<string, string>(sourceName, targetName));
												MyDancesFilesToCopy += 1;
												MyDancesBytesToCopy += size;
												TotalBytesToCopy += size;
												TotalBytesNeeded += size;
											}
										}

										//
										// Check for cancel request
										//

										if (CancelRequested) { IsCancelled = true; }

										return !IsCancelled;
									})
							);
						}
					}));

					// Awaiting WhenAll rethrows a task's exception here, so any failed walk ends
					// in the error dialog and closes the window.
					await System.Threading.Tasks.Task.WhenAll(taskList);

					foreach (var task in taskList) { task.Dispose(); }
				}

        catch (Exception e)
        {
					Log.Error("PortableInstallationWindow: Tallying files to copy Exception: {@Exception}", e);
					var okay = DanceWizard.Controls.CustomDialogBox.ShowDialog("Tallying Files to Copy Failed", CustomDialogButton.OK,
						"Tally files to copy for portable DanceWizard installation failed.", e.Message);
					Close();
					return;
				}

				//
				// If cancelled, just return; PerformCopyPanel will handle cancellation.
				// Otherwise, if drive space is sufficient, enable Continue button so user can go to PerformCopyPanel
				//

        if (IsCancelled)
        {
					Log.Warning("PortableInstallationWindow: Tallying files to copy cancelled");
					return;
				}

        // The comparison is strict and uses the free space read when the drive list was built; if
        // it fails, Next stays disabled and the user can only go back or cancel.
        if (TotalBytesNeeded < SelectedDrive.AvailableFreeSpace)
        {
          NextButtonEnabled = true;
        }
      }

      private void LeavePrepareCopyPanel ()
      {
				ActivatePerformCopyPanel();
			}

      //
      // PerformCopy Panel
      //

      private async void ActivatePerformCopyPanel ()
      {
				// The remaining counters start from the tallied totals and are counted down by the
				// progress callbacks.
				PortableFilesRemaining = PortableFilesToRemove;
				PortableBytesRemaining = PortableBytesToRemove;

				DanceWizardFilesRemaining = DanceWizardFilesToCopy;
				DanceWizardBytesRemaining = DanceWizardBytesToCopy;

				MyDancesFilesRemaining = MyDancesFilesToCopy;
				MyDancesBytesRemaining = MyDancesBytesToCopy;

				var taskList = new List<System.Threading.Tasks.Task>();

        //
        // Disable BackButton and NextButton so user can't leave the panel during the copy
        //

				BackButtonEnabled = false;
				NextButtonEnabled = false;
				CurrentPanelId = PortableWizardPanelId.PerformCopy;

				//
				// Remove files from portable installation
				//

				if (PortableFilesRemaining > 0)
        {
					Log.Information("PortableInstallationWindow: Removing previous portable installation");

					try
					{
						//
						// Remove previous portable installation
						//

						taskList.Add(System.Threading.Tasks.Task.Run(() =>
						{
							// Removal runs by itself and finishes before any copying starts, so
							// the copy never writes into a folder that is still being emptied.
							RemoveFiles(PortablePath, "", (int filesCopied, long bytesCopied) =>
								Dispatcher.Invoke(() =>
									UpdateRemovalProgress(filesCopied, bytesCopied))
							);
						}));

						await System.Threading.Tasks.Task.WhenAll(taskList);

						foreach (var task in taskList) { task.Dispose(); }
						taskList.Clear();
					}

					catch (Exception e)
					{
						Log.Error("PortableInstallationWindow: Removing previous files Exception: {@Exception}", e);
						var okay = DanceWizard.Controls.CustomDialogBox.ShowDialog("Removing Previous Portable Files Failed", CustomDialogButton.OK,
							"Removal of previous files from drive " + SelectedDrive.DisplayName + " failed.", e.Message);
						Close();
						return;
					}
				}
				else
        {
					RemovalPercentDone = 100;
				}

				//
				// If cancelled, just return 
				//

				if (IsCancelled)
				{
					Log.Warning("PortableInstallationWindow: Removing previous portable installation cancelled");
					return;
				}

				//
				// Copy and create files and directories in portable installation
				//

				Log.Information("PortableInstallationWindow: Copying files to portable installation");

				// Remaining bytes combine both copy streams, so one estimate covers them together.
				CopyStartTime = DateTime.Now;
				TotalBytesRemaining = TotalBytesToCopy;
				CopyTimeRemainingVisibility = Visibility.Hidden;

				try
				{
					//
					// Copy or update DanceWizard files into portable installation
					//

					if (DanceWizardFilesRemaining > 0)
					{
						taskList.Add(System.Threading.Tasks.Task.Run(() =>
						{
							CopyFiles(DanceWizardFilesToCopyList, (int filesCopied, long bytesCopied) =>
								Dispatcher.Invoke(() =>
									UpdateDanceWizardCopyProgress(filesCopied, bytesCopied))
							);
						}));
					}
					else
					{
						DanceWizardPercentDone = 100;
					}

					//
					// Copy or update "My Dances" directories and files into portable installation
					//

					if (MyDancesFilesRemaining > 0)
					{
						taskList.Add(System.Threading.Tasks.Task.Run(() =>
						{
							CopyFiles(MyDancesFilesToCopyList, (int filesCopied, long bytesCopied) =>
								Dispatcher.Invoke(() =>
									UpdateMyDancesCopyProgress(filesCopied, bytesCopied))
							);
						}));
					}
					else
					{
						MyDancesPercentDone = 100;
					}

					//
          // Wait until all tasks complete
          //

          await System.Threading.Tasks.Task.WhenAll(taskList);

					foreach (var task in taskList) { task.Dispose(); }
					taskList.Clear();
				}

				catch (Exception e)
				{
					Log.Error("PortableInstallationWindow: Copying files Exception: {@Exception}", e);
					var okay = DanceWizard.Controls.CustomDialogBox.ShowDialog("Copy Portable Files Failed", CustomDialogButton.OK,
						"Copying of files to drive " + SelectedDrive.DisplayName + " failed.", e.Message);
					Close();
					return;
				}

				// After a cancelled copy, Back is re-enabled so the user can return and retry,
				// while Next stays disabled.
				if (IsCancelled)
				{
					Log.Warning("PortableInstallationWindow: Copy files to portable installation cancelled");
					BackButtonEnabled = true;
					return;
				}

				//
				// Finalize portable installation
				//

				Log.Information("PortableInstallationWindow: Finalizing portable installation");

				// Runs after the await, back on the UI thread, and only after every copy has
				// finished.
				FinalizePortableDanceWizard();

				BackButtonEnabled = true;
				// Next now leads to LeavePerformCopyPanel, which closes the window.
				NextButtonEnabled = true;
			}

			/// <summary>
			/// Each report subtracts what was removed, clamped with Math.Min so counters never go
			/// below zero. The percentage is 100 × (1 − remaining / total), with Math.Max(1, total)
			/// guarding against a zero total: 200 bytes to remove with 50 left gives 75.
			/// </summary>
			private bool UpdateRemovalProgress (int filesCopied, long bytesCopied)
			{
				if (!IsCancelled)
				{
					PortableFilesRemaining -= Math.Min(PortableFilesRemaining, filesCopied);
					PortableBytesRemaining -= Math.Min(PortableBytesRemaining, bytesCopied);
					RemovalPercentDone = (int)(100 * (1 - (double)PortableBytesRemaining / Math.Max(1, PortableBytesToRemove)));
				}

				if (CancelRequested) { IsCancelled = true; }

				return !IsCancelled;
			}

			/// <summary>
			/// Counts down this stream and the shared total the same way as removal. Once at least
			/// 5 seconds have passed and some bytes are done, the estimate is elapsed × total ÷
			/// done minus elapsed: 10 s elapsed with 25 of 100 MB copied gives 40 s overall, so 30
			/// s remain. The done-bytes condition also prevents dividing by zero.
			/// </summary>
			private bool UpdateDanceWizardCopyProgress (int filesCopied, long bytesCopied)
			{
				if (!IsCancelled)
				{
					DanceWizardFilesRemaining -= Math.Min(DanceWizardFilesRemaining, filesCopied);
					DanceWizardBytesRemaining -= Math.Min(DanceWizardBytesRemaining, bytesCopied);

					TotalBytesRemaining -= Math.Min(TotalBytesRemaining, bytesCopied);

					DanceWizardPercentDone = (int)(100 * (1 - (double)DanceWizardBytesRemaining / Math.Max(1, DanceWizardBytesToCopy)));

					TimeSpan elapsed = DateTime.Now - CopyStartTime;
					if ((elapsed.TotalSeconds >= 5) && (TotalBytesRemaining < TotalBytesToCopy))
					{
						CopyTimeRemaining = new TimeSpan(0, 0, (int)(elapsed.TotalSeconds * TotalBytesToCopy / (TotalBytesToCopy - TotalBytesRemaining))) - elapsed;
						CopyTimeRemainingVisibility = Visibility.Visible;
					}
				}

				if (CancelRequested) { IsCancelled = true; }

				return !IsCancelled;
			}

			/// <summary>
			/// Same calculation as the program copy stream, sharing TotalBytesRemaining, so both
			/// streams move the one time estimate.
			/// </summary>
			private bool UpdateMyDancesCopyProgress (int filesCopied, long bytesCopied)
			{
				if (!IsCancelled)
				{
					MyDancesFilesRemaining -= Math.Min(MyDancesFilesRemaining, filesCopied);
					MyDancesBytesRemaining -= Math.Min(MyDancesBytesRemaining, bytesCopied);

					TotalBytesRemaining -= Math.Min(TotalBytesRemaining, bytesCopied);

					MyDancesPercentDone = (int)(100 * (1 - (double)MyDancesBytesRemaining / Math.Max(1, MyDancesBytesToCopy)));

					TimeSpan elapsed = DateTime.Now - CopyStartTime;
					if ((elapsed.TotalSeconds >= 5) && (TotalBytesRemaining < TotalBytesToCopy))
					{
						CopyTimeRemaining = new TimeSpan(0, 0, (int)(elapsed.TotalSeconds * TotalBytesToCopy / (TotalBytesToCopy - TotalBytesRemaining))) - elapsed;
						CopyTimeRemainingVisibility = Visibility.Visible;
					}
				}

				if (CancelRequested) { IsCancelled = true; }

				return !IsCancelled;
			}

			private void LeavePerformCopyPanel ()
      {
        // Reached only through Next, which is enabled on this panel only after finalizing
        // succeeds.
        Close();
      }

      //
      // Utility routines
      //

      private void SetupMyDancesItemsToCopy ()
      {
				// The list is rebuilt on each prepare step, so a changed video setting takes
				// effect when the user goes back and prepares again. The database is added by file
				// name only, because every entry is later combined with BaseDirectoryPath.
				MyDancesItemsToCopyList.Clear();

				MyDancesItemsToCopyList.Add(Path.GetFileName(AppContext.DatabaseFileName));
				MyDancesItemsToCopyList.Add(AppContext.CueCardDirectoryName);
				MyDancesItemsToCopyList.Add(AppContext.CueSheetDirectoryName);
				MyDancesItemsToCopyList.Add(AppContext.MusicDirectoryName);
				MyDancesItemsToCopyList.Add(AppContext.VoiceCuesDirectoryName);
				MyDancesItemsToCopyList.Add(AppContext.VoiceIntrosDirectoryName);

				if (AppSettings.PortableWizardIncludesVideoFiles)
				{
					MyDancesItemsToCopyList.Add(AppContext.VideoDirectoryName);
				}

				MyDancesItemsToCopyList.Add(AppContext.DanceProgramDirectoryName);
        MyDancesItemsToCopyList.Add(AppContext.DatabaseBackupDirectoryName);
        MyDancesItemsToCopyList.Add(AppContext.AlarmSoundsDirectoryName);
      }

      /// <summary>
      /// Depth-first walk reporting one file and its length per call: the files of a directory
      /// first, then each subdirectory recursively. The first false from the callback unwinds the
      /// whole recursion. A path that exists as neither a directory nor a file reports nothing and
      /// returns true.
      /// </summary>
      private bool TallyFiles (string sourcePath, string item, ReportCopyProgress<int, long> reportProgress)
      {
				string sourceName = Path.Combine(sourcePath, item);
				if (Directory.Exists(sourceName))
				{
					var sourceInfo = new DirectoryInfo(sourceName);

					//
					// Process each file in directory and then each subdirectory in directory
					//

					foreach (var file in sourceInfo.EnumerateFiles())
					{
						if (!reportProgress(1, file.Length)) { return false; }
					}

					foreach (var directory in sourceInfo.EnumerateDirectories())
					{
						if (!TallyFiles(directory.FullName, "", reportProgress)) { return false; }
					}
				}

				else if (File.Exists(sourceName))
				{
					var sourceInfo = new FileInfo(sourceName);
					if (!reportProgress(1, sourceInfo.Length)) { return false; }
				}

				return true;
			}

      /// <summary>
      /// Walks the source tree while building the matching target path by appending each file or
      /// directory name. A single source file maps to targetName itself rather than to a name
      /// inside it.
      /// </summary>
      private bool TallyFilesToCopy (string sourceName, string targetName, OverwriteChoice overwriteChoice, ReportTallyProgress<string, string, long> reportProgress)
      {
				//
				// Determinte if source name is directory or file and handle accordingly
				//

				if (Directory.Exists(sourceName))
				{
					var sourceInfo = new DirectoryInfo(sourceName);

          //
          // Process each file and subdirectory in directory 
          //

          foreach (var file in sourceInfo.EnumerateFiles())
          {
            ReportFileToCopy(file, Path.Combine(targetName, file.Name), overwriteChoice, reportProgress);
          }

          foreach (var directory in sourceInfo.EnumerateDirectories())
          {
            if (!TallyFilesToCopy(directory.FullName, Path.Combine(targetName, directory.Name), overwriteChoice, reportProgress)) { return false; }
          }
        }

				else if (File.Exists(sourceName))
				{
					ReportFileToCopy(new FileInfo(sourceName), targetName, overwriteChoice, reportProgress);
				}

        return true;
      }

			private bool ReportFileToCopy (FileInfo sourceInfo, string targetFile, OverwriteChoice overwriteChoice, ReportTallyProgress<string, string, long> reportProgress)
			{
					// Update reports an existing target only when its length differs or the source
					// was written more recently; an unchanged file reports (null, null, 0) so the
					// caller can still check for cancel. A missing target, like every file under
					// Replace, falls through to the full report.
					switch (overwriteChoice)
					{
						case OverwriteChoice.Update:

							//
							// If target file already exists, report only if size is different or modification date of source file is newer
							//

							if (File.Exists(targetFile))
							{
								var targetInfo = new FileInfo(targetFile);
								if ((sourceInfo.Length != targetInfo.Length) || (sourceInfo.LastWriteTime > targetInfo.LastWriteTime))
								{
									goto case OverwriteChoice.Replace;  // Report size and overwrite file
								}
								else if (!reportProgress(null, null, 0))
								{
									return false;
								}
							}

              //
              // Report size and overwrite file
              //

							else
							{
								goto case OverwriteChoice.Replace;  // Report size and overwrite file
              }
              break;

            case OverwriteChoice.Replace:

              //
              // Report file that needs to be overwritten
              //

              if (!reportProgress(sourceInfo.FullName, targetFile, sourceInfo.Length))
              {
                return false;
              }
              break;
					}

				return true;
			}

			/// <summary>
			/// The drive-root shortcut is deleted first. Files in each directory are deleted and
			/// reported one by one, subdirectories are handled recursively, and the directory
			/// itself is deleted last, because Directory.Delete without the recursive flag requires
			/// it to be empty. A false from the callback stops before that directory is deleted.
			/// </summary>
			private bool RemoveFiles (string sourcePath, string item, ReportCopyProgress<int, long> reportProgress)
			{
				string sourceName = Path.Combine(sourcePath, item);
        File.Delete(Path.Combine(SelectedDrive.Path, "Run Portable DanceWizard.lnk"));
        if (Directory.Exists(sourceName))
				{
					var sourceInfo = new DirectoryInfo(sourceName);

					//
					// Process each file and subdirectory in directory and then delete directory
					//

					foreach (var file in sourceInfo.EnumerateFiles())
					{
						File.Delete(file.FullName);
						if (!reportProgress(1, file.Length)) { return false; }
					}

					foreach (var directory in sourceInfo.EnumerateDirectories())
					{
						if (!RemoveFiles(directory.FullName, "", reportProgress)) { return false; }
					}

					Directory.Delete(sourceName);
				}

				else if (File.Exists(sourceName))
				{
					var sourceInfo = new FileInfo(sourceName);
					File.Delete(sourceInfo.FullName);
					if (!reportProgress(1, sourceInfo.Length)) { return false; }
				}

				return true;
			}

      /// <summary>
      /// Copies pairs in list order on the calling worker. Closing and reopening the database are
      /// sent to the UI thread, and the reopen sits in a finally so it also runs when the copy
      /// throws or is stopped. Utility.CopyFile receives the same callback, and the extra (1, 0)
      /// report afterwards counts the finished file without adding bytes.
      /// </summary>
      private bool CopyFiles(List<Tuple<string, string>> fileList, ReportCopyProgress<int, long> reportProgress)
      {
        foreach (var fileToCopy in fileList)
        {
          // The database in use is disconnected while it is copied, as BackupDatabaseWindow does
          bool isDatabase = String.Equals(fileToCopy.Item1, AppContext.DatabaseFileName, StringComparison.OrdinalIgnoreCase);
          if (isDatabase) { Dispatcher.Invoke(() => AppContext.CloseDatabaseForBackup()); }
          try
          {
            if (!Utility.CopyFile(fileToCopy.Item1, fileToCopy.Item2, CopyFileOptions.None, reportProgress)) { return false; }
          }
          finally
          {
            if (isDatabase) { Dispatcher.Invoke(() => AppContext.ReopenDatabaseAfterBackup()); }
          }
          if (!reportProgress(1, 0)) { return false; }
        }
        return true;
			}

      private void FinalizePortableDanceWizard()
      {
				//
				// Create database with portable settings
				//

				Settings settings = new Settings();

        // Any license file left from an earlier portable copy is removed, and the current one is
        // copied in only when it is valid and has a file name.
        if (File.Exists(Path.Combine(PortablePath, "My Documents", "License.xml")))
        {
					File.Delete(Path.Combine(PortablePath, "My Documents", "License.xml"));
				}

				if (AppContext.UserLicense.IsValid && !string.IsNullOrWhiteSpace(AppContext.UserLicenseFileName))
        {
					Utility.CopyFile(AppContext.UserLicenseFileName, Path.Combine(PortablePath, "My Documents", System.IO.Path.GetFileName(AppContext.UserLicenseFileName)));
				}

				// The settings database is deleted and created anew, so nothing from an earlier
				// portable copy survives in it.
				File.Delete(Path.Combine(PortablePath, AppContext.SettingsDatabaseFileName));
				settings.CreateDatabase(Path.Combine(PortablePath, AppContext.SettingsDatabaseFileName));
				settings.OpenDatabase(Path.Combine(PortablePath, AppContext.SettingsDatabaseFileName));

				//
				// Save machine-specific, session-specific, license-database-specific settings in settings database
				// (ignore loaded values since we want new values)
				//

				settings.SetValues(null, Registry.ExportRegistryValues(null));
				AppContext.SaveInstallationData(settings, true);

				//
				// Convert any absolute paths to relative paths to accomodate different installations
				//

				ConvertToPortablePath(settings, null, "BaseDirectoryPath");
				ConvertToPortablePath(settings, null, "DanceProgramPathLast");
				ConvertToPortablePath(settings, null, "DatabaseFileName");

				ConvertToPortablePath(settings, AppContext.DatabaseSpecificSettingsKey, "LastDanceProgramPath");
				ConvertToPortablePath(settings, AppContext.DatabaseSpecificSettingsKey, "LastDanceModulePath");
				ConvertToPortablePath(settings, AppContext.DatabaseSpecificSettingsKey, "LastPrintPlaylistSaveAsPath");
				ConvertToPortablePath(settings, AppContext.DatabaseSpecificSettingsKey, "LastManualBackupPath");
				ConvertToPortablePath(settings, AppContext.DatabaseSpecificSettingsKey, "LastManualBackupDate");

				//
				// Set some database settings to defaults for portable installation
				//

				ConvertToPortablePath(settings, AppContext.DatabaseSpecificSettingsKey, "AutomaticBackupEnabled");
				ConvertToPortablePath(settings, AppContext.DatabaseSpecificSettingsKey, "AutomaticBackupCumulativeRuns");
				ConvertToPortablePath(settings, AppContext.DatabaseSpecificSettingsKey, "AutomaticBackupMaximumBackups");
				ConvertToPortablePath(settings, AppContext.DatabaseSpecificSettingsKey, "ManualBackupRemindersEnabled");
				ConvertToPortablePath(settings, AppContext.DatabaseSpecificSettingsKey, "AddDateToManualBackupFileName");
				ConvertToPortablePath(settings, AppContext.DatabaseSpecificSettingsKey, "ManualBackupCumulativeRuns");
				ConvertToPortablePath(settings, AppContext.DatabaseSpecificSettingsKey, "ManualBackupReminderAfterDays");
				ConvertToPortablePath(settings, AppContext.DatabaseSpecificSettingsKey, "CurrentVenueId");

				settings.CloseDatabase();

				//
				// Create a Windows Script Shell desktop shortcut to the portable installation 
				// (https://docs.microsoft.com/en-us/windows/win32/shell/links)
				//

				try
				{
					// The shortcut goes in the drive root and starts the copied executable inside
					// the portable folder, with that folder as its working directory. A failure
					// here is only logged, so the copy still counts as complete.
					var wshShell = new WshShell();
					var ShortCut = (IWshShortcut)wshShell.CreateShortcut(Path.Combine(SelectedDrive.Path, "Run Portable DanceWizard.lnk"));

					ShortCut.Description = "Starts the Portable DanceWizard application";
					ShortCut.Arguments = "";
					ShortCut.WindowStyle = 1;

					ShortCut.TargetPath = Path.Combine(PortablePath, "DanceWizard.exe");
					ShortCut.WorkingDirectory = PortablePath;
					ShortCut.IconLocation = Path.Combine(PortablePath, "DanceWizard.exe");
					ShortCut.Save();
				}
				catch (Exception e)
				{
					Log.Warning("PortableInstallationWindow: Failed to create shortcut Exception: {@Exception}", e);
				}
			}

			private void ConvertToPortablePath(Settings settings, string section, string key)
			{
				// With BaseDirectoryPath "D:\Data", a value "D:\Data\Programs\a.dpg" becomes "My
				// Dances\Programs\a.dpg". When the section name itself starts with that path, the
				// key is removed from the old section and rewritten under the renamed one, even if
				// the value is unchanged.
				if (settings.ValueExists(section, key))
				{
					string value = settings.GetValue(section, key, "");
					bool changed = false;
					if ((section != null) && section.StartsWith(AppContext.BaseDirectoryPath))
					{
						settings.RemoveValue(section, key);
						section = section.Replace(AppContext.BaseDirectoryPath, "My Dances");
						changed = true;
					}
					if (value.StartsWith(AppContext.BaseDirectoryPath))
					{
						value = value.Replace(AppContext.BaseDirectoryPath, "My Dances");
						changed = true;
					}
					if (changed) { settings.SetValue(section, key, value); }
				}
			}

			#endregion Panels

      #region Commands

      //
			// General commands
			//

			/// <summary>Requests to display the previous panel in the sequence.</summary>
			private void PreviousPanel (object source)
			{
        // Clearing both flags lets a cancelled run be retried after going back. Both pops are
        // needed because entering a panel pushes it again: the current entry is discarded and the
        // previous one is popped, then re-pushed by its own enter action.
        CancelRequested = false;
        IsCancelled = false;
        if (PanelHistory.Count > 1)
        {
          PanelHistory.Pop();
          CurrentPanelInfo = PanelHistory.Pop();
          CurrentPanelInfo.EnterAction();
        }
			}


			/// <summary>Requests to display the next panel in the sequence.</summary>
			private void NextPanel (object source)
			{
				// The leave action of the current panel chooses and enters the next one, so the
				// panel order lives in those actions, not here.
				CurrentPanelInfo.LeaveAction();
			}

      /// <summary>Cancels the wizard.</summary>
      private void Cancel (object source)
      {
        // Early panels close at once, and the prepare panel sets the request before closing. On
        // the copy panel the first Cancel only requests a stop; once every stage reports 100
        // percent, either finished or forced there by IsCancelled, the next Cancel closes the
        // window.
        switch (CurrentPanelId)
        {
          case PortableWizardPanelId.Overview:
          case PortableWizardPanelId.PickDrive:
          case PortableWizardPanelId.ConfirmOverwrite:
            Close();
            break;
          case PortableWizardPanelId.PrepareCopy:
            CancelRequested = true;
            Close();
            break;
          case PortableWizardPanelId.PerformCopy:
						if ((RemovalPercentDone >= 100) && (DanceWizardPercentDone >= 100) && (MyDancesPercentDone >= 100))
						{
							Close();
						}
						else { CancelRequested = true; }
						break;
        }
			}

      #endregion Commands
    }
}
