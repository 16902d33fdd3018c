/*
 * Lets the user edit the alarm sound settings and the remote control code sets, with the window
 * bound to itself as DataContext. Alarm sound choices come from a list holding one AlarmSound per
 * AlarmSoundSource value, and the getters map the stored setting back to the list item with the
 * same source. The selected code set is edited in place, and ComparatorRemoteProcessor keeps a
 * copy of it to tell whether it has changed. Saving replaces that copy from the saved code set,
 * and discarding restores the code set from the copy. Changing the selection or closing the window
 * first asks the user to save or discard any changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using DanceWizard.Controls;
using DanceWizard.RemoteControl;
using Microsoft.Win32;
using Serilog;

namespace DanceWizard
{
    // The Settings window edits the user's options (AppSettings, each saving itself when it is changed)
    // and the remote control code sets of the database.

    public partial class SettingsWindow : Window, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name; with no subscribers it does nothing.
        /// </summary>
        protected void Notify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion // INotifyPropertyChanged implementation

        // Window properties

        public WindowConfiguration WindowConfiguration { get; set; }

        /// <summary>
        /// Read through App.AppContext on every access rather than stored in a field.
        /// </summary>
        public AppContext AppContext { get { return App.AppContext; } }
        public AppSettings AppSettings { get { return AppContext.AppSettings; } }
        public DanceDatabase DanceDatabase { get { return AppContext.DanceDatabase; } }

        // Commands

        public OperationCommand ChangeAlarmSoundFileCommand { get; private set; }
        public OperationCommand SaveRemoteProcessorCommand { get; private set; }
        public OperationCommand DiscardRemoteProcessorChangesCommand { get; private set; }
        public OperationCommand CloseWindowCommand { get; private set; }

        #region Break timer alarm

        // One alarm sound for each source, to choose from
        public List<AlarmSound> AlarmSoundList { get; private set; }

        public AlarmSound SelectedAlarmSound
        {
            // The stored sound is mapped to the item from AlarmSoundList with the same source, so
            // the selected item is always one of the list's own objects, or null when nothing
            // matches.
            get { return FindAlarmSound(AppSettings.AlarmSound); }
            set
            {
                // A null value leaves the stored sound unchanged and raises no notification.
                if (value != null)
                {
                    AppSettings.AlarmSound = value;
                    Notify("SelectedAlarmSound");
                }
            }
        }

        public AlarmSound SelectedAlarmOverSound
        {
            get { return FindAlarmSound(AppSettings.AlarmOverSound); }
            set
            {
                if (value != null)
                {
                    AppSettings.AlarmOverSound = value;
                    Notify("SelectedAlarmOverSound");
                }
            }
        }

        public string AlarmSoundSourceFileName
        {
            // Only the name part of the path is shown, so C:\Sounds\bell.wav shows as bell.wav;
            // AppSettings_PropertyChanged refreshes it when the file setting changes.
            get { return Path.GetFileName(AppSettings.AlarmSoundSourceFile); }
        }

        private AlarmSound FindAlarmSound(AlarmSound alarmSound)
        {
            foreach (AlarmSound item in AlarmSoundList)
            {
                // Items match on AlarmSoundSource alone; a null alarmSound matches nothing, so the
                // method returns null.
                if (alarmSound != null && item.AlarmSoundSource == alarmSound.AlarmSoundSource)
                {
                    return item;
                }
            }
            return null;
        }

        #endregion // Break timer alarm

        #region Remote control code sets

        // The code set shown: one of AppContext.RemoteProcessorList, edited in place
        private RemoteCommandProcessor __SelectedRemoteProcessor;
        public RemoteCommandProcessor SelectedRemoteProcessor
        {
            get { return __SelectedRemoteProcessor; }
            set
            {
                // Selecting the code set already shown does nothing, so the user gets no prompt.
                if (value != __SelectedRemoteProcessor)
                {
                    // Changes to the code set shown are saved or discarded before another is shown
                    if (!PromptSaveRemoteProcessorChanges(false))
                    {
                        // With no Cancel button offered, a false result means the user closed the
                        // prompt; the changes are then discarded anyway, so the new selection
                        // always takes effect.
                        DiscardRemoteProcessorChanges();
                    }

                    __SelectedRemoteProcessor = value;
                    // The comparator is taken from the newly selected code set as it is now, so it
                    // starts out unmodified; a null selection gives a null comparator.
                    ComparatorRemoteProcessor = (value != null) ? value.Copy() : null;

                    Notify("SelectedRemoteProcessor");
                    Notify("IsRemoteProcessorUnchangeable");
                    Notify("IsRemoteProcessorModified");
                }
            }
        }

        // A copy of the code set as it is in the database, to tell whether it has been changed
        private RemoteCommandProcessor __ComparatorRemoteProcessor;
        public RemoteCommandProcessor ComparatorRemoteProcessor
        {
            get { return __ComparatorRemoteProcessor; }
            private set
            {
                __ComparatorRemoteProcessor = value;
                Notify("ComparatorRemoteProcessor");
            }
        }

        public bool IsRemoteProcessorModified
        {
            get
            {
                // False when either object is null; otherwise true whenever CompareTo finds any
                // difference between the edited code set and its copy.
                return SelectedRemoteProcessor != null && ComparatorRemoteProcessor != null &&
                       SelectedRemoteProcessor.CompareTo(ComparatorRemoteProcessor) != 0;
            }
        }

        // Only the DanceMaster code sets can be saved in the database
        public bool IsRemoteProcessorUnchangeable
        {
            // True when nothing is selected, which also disables editing when the list is empty.
            get { return SelectedRemoteProcessor == null || !SelectedRemoteProcessor.IsDanceMasterCodeSet; }
        }

        #endregion // Remote control code sets

        #region Initialization and Cleanup

        public SettingsWindow()
        {
            AlarmSoundList = new List<AlarmSound>();
            // One AlarmSound is added for each enum value, in the order Enum.GetValues returns
            // them.
            foreach (AlarmSoundSource alarmSoundSource in Enum.GetValues(typeof(AlarmSoundSource)))
            {
                AlarmSoundList.Add(new AlarmSound(alarmSoundSource));
            }

            InitializeComponent();

            this.Closing += new System.ComponentModel.CancelEventHandler(SettingsWindow_Closing);
            this.Closed += new System.EventHandler(SettingsWindow_Closed);
            Log.Information("SettingsWindow: Opened");

            this.WindowConfiguration = new WindowConfiguration("SettingsWindow", 700, 620, double.NaN, double.NaN, WindowState.Normal);

            CreateCommands();

            // Removed again in SettingsWindow_Closed, so AppSettings holds no handler of a closed
            // window.
            AppSettings.PropertyChanged += AppSettings_PropertyChanged;

            if (AppContext.RemoteProcessorList.Count > 0)
            {
                // Nothing is modified yet, so this first selection raises no save prompt.
                SelectedRemoteProcessor = AppContext.RemoteProcessorList[0];
            }

            // Last, once the properties that the XAML binds are set
            this.DataContext = this;
        }

        private void CreateCommands()
        {
            ChangeAlarmSoundFileCommand = new OperationCommand(ChangeAlarmSoundFile, o => true);
            // Save and Discard are enabled only while the code set shown differs from its
            // comparator.
            SaveRemoteProcessorCommand = new OperationCommand(SaveRemoteProcessor, o => IsRemoteProcessorModified);
            DiscardRemoteProcessorChangesCommand = new OperationCommand(DiscardRemoteProcessorChanges, o => IsRemoteProcessorModified);
            CloseWindowCommand = new OperationCommand(CloseWindow, o => true);
        }

        private void SettingsWindow_Closing(object sender, CancelEventArgs e)
        {
            // Here the prompt offers Cancel, and choosing it keeps the window open. Save and Don't
            // Save both let it close, but a failed save asks again.
            if (PromptSaveRemoteProcessorChanges(true))
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void SettingsWindow_Closed(object sender, EventArgs e)
        {
            AppSettings.PropertyChanged -= AppSettings_PropertyChanged;
            // Saved on Closed rather than Closing, so a cancelled close saves nothing.
            this.WindowConfiguration.Save();
            Log.Information("SettingsWindow: Closed");
        }

        private void AppSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Log.Debug("SettingsWindow: Changed {Setting}", e.PropertyName);

            // Only a change of the sound file affects a property this window derives, so only that
            // one is passed on.
            if (e.PropertyName == "AlarmSoundSourceFile")
            {
                Notify("AlarmSoundSourceFileName");
            }
        }

        #endregion // Initialization and Cleanup

        #region Events and Command Handling

        private void ChangeAlarmSoundFile(object source)
        {
            // Get the name of the audio file to use as the alarm sound
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Select Alarm Sound File";
            ofd.InitialDirectory = Utility.VerifiedInitialDirectory(AppContext.AlarmSoundsDirectoryPath);
            ofd.Filter = AppSettings.AudioFileFormatFilter;
            ofd.CheckFileExists = true;
            ofd.Multiselect = false;
            if (ofd.ShowDialog() == true)
            {
                // Storing the path raises the settings change that AppSettings_PropertyChanged
                // passes on as AlarmSoundSourceFileName.
                AppSettings.AlarmSoundSourceFile = ofd.FileName;
            }
        }

        // The user changed the house code, the unit codes or the transmitter of the code set shown
        private void RemoteConfiguration_SettingsChanged(object sender, EventArgs e)
        {
            // The editing controls change the code set in place without the window knowing, so
            // this is how the modified state and the Save and Discard buttons learn of it.
            Notify("IsRemoteProcessorModified");
            // Makes WPF ask the commands' CanExecute again, so the Save and Discard buttons follow
            // the new modified state.
            CommandManager.InvalidateRequerySuggested();
        }

        // Returns true if the code set shown is unchanged, or has been saved, or its changes discarded.
        //  Returns false if the user cancels (or closes the prompt).
        private bool PromptSaveRemoteProcessorChanges(bool allowCancel)
        {
            if (!IsRemoteProcessorModified)
            {
                return true;
            }

            // The window is brought to the top first so that the prompt appears over it.
            Utility.RaiseWindowToTop(this);

            // The loop repeats only when Save was chosen and the save failed, so the user is asked
            // again instead of losing the edits.
            while (true)
            {
                CustomDialogBox dlg = new CustomDialogBox("Discard Changes Confirmation",
                    allowCancel ? CustomDialogButton.SaveDontSaveCancel : CustomDialogButton.SaveDontSave,
                    "Remote settings " + SelectedRemoteProcessor.Name + "\nhave been modified.", "Do you want to save these changes?");
                dlg.ShowDialog();
                Log.Debug("SettingsWindow: Discard unsaved remote settings choice {Choice}", dlg.Choice);

                switch (dlg.Choice)
                {
                    case CustomDialogChoice.Save:
                        if (SaveRemoteProcessor())
                        {
                            return true;
                        }
                        break;

                    case CustomDialogChoice.DontSave:
                        DiscardRemoteProcessorChanges();
                        return true;

                    // Reached by Cancel or by closing the prompt; the code set keeps its changes.
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Wrapper for the command, which ignores the save result.
        /// </summary>
        private void SaveRemoteProcessor(object source)
        {
            SaveRemoteProcessor();
        }

        // Returns true if the save was successful
        private bool SaveRemoteProcessor()
        {
            Log.Information("SettingsWindow: SaveRemoteProcessor {@Processor}", SelectedRemoteProcessor);

            // The comparator is left unchanged on failure, so the code set still counts as
            // modified and can be saved again.
            bool result = DanceDatabase.SaveToDatabase(SelectedRemoteProcessor, false);

            if (result)
            {
                // A fresh copy of the saved code set becomes the comparator, so
                // IsRemoteProcessorModified turns false.
                ComparatorRemoteProcessor = SelectedRemoteProcessor.Copy();
                Notify("IsRemoteProcessorModified");
            }

            return result;
        }

        private void DiscardRemoteProcessorChanges(object source)
        {
            DiscardRemoteProcessorChanges();
        }

        private void DiscardRemoteProcessorChanges()
        {
            // With no code set shown or no copy there is nothing to restore, so the call does
            // nothing.
            if (SelectedRemoteProcessor != null && ComparatorRemoteProcessor != null)
            {
                Log.Debug("SettingsWindow: DiscardRemoteProcessorChanges {@Processor}", SelectedRemoteProcessor);

                // The comparator gets a copy of its own again: Update shares the command bindings
                SelectedRemoteProcessor.Update(ComparatorRemoteProcessor);
                ComparatorRemoteProcessor = SelectedRemoteProcessor.Copy();
                Notify("IsRemoteProcessorModified");
            }
        }

        private void CloseWindow(object source)
        {
            Close();
        }

        #endregion // Events and Command Handling
    }
}
