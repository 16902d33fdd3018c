/*
 * Hosts a playlist in the custom list `PlaylistList` and lets the user edit it: load and save
 * files, clear, print, copy to the clipboard, insert separators and section headers, set teach,
 * review and demo flags, edit or export dances, and reorder or add entries by drag and drop.
 * `SourcePlaylist` holds the entries. Its change events are turned into notifications for the
 * computed `DisplayCaption` and `SourcePlaylistInfo` properties. `PlaylistViewSource.View` is what
 * saving, printing, copying and the unsaved-changes check walk over. Each load, save or clear
 * resets the `LastSavedPlaylist` snapshot, and `DiscardUnsavedChanges` compares the view against
 * that snapshot before a load or clear replaces the contents. The context menu is rebuilt each
 * time it opens, from the selection count and the entry type.
 */
using GongSolutions.Wpf.DragDrop;
using Serilog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;



namespace DanceWizard.Controls
{
    /// <summary>
    /// Interaction logic for PlaylistView.xaml
    /// </summary>
    public partial class PlaylistView : UserControl, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Raised from `PlaylistList_SelectionChanged` with this control as sender, so a host can
        /// follow selection without reaching into the inner list.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// `DisplayCaption`, `SourcePlaylistInfo`, `IsSorted`, `LastSavedPlaylist` and the
        /// selection properties are not dependency properties, so this is their only way to tell
        /// bindings they changed.
        /// </summary>
        protected void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Dependency-Properties

        [Description("Playlist id for log messages.")]
        [Category("PlaylistView")]
        [DefaultValue("")]
        public string Id
        {
            get { return (string)GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        /// <summary>
        /// Its value appears as the `Playlist:[{Id}]` prefix of this control's debug log lines,
        /// which tells the messages of two playlist views apart.
        /// </summary>
        public static readonly DependencyProperty IdProperty =
            DependencyProperty.Register("Id", typeof(string), typeof(PlaylistView), new PropertyMetadata(""));

        [Description ("Caption to place at top of playlist.")]
		[Category ("PlaylistView")]
		[DefaultValue (null)]
		public string Caption
		{
			get { return (string)this.GetValue (CaptionProperty); }
			set 
			{
				this.SetValue (CaptionProperty, value);
				// Bindings and styles call `SetValue` directly and skip this setter. The
				// `CaptionProperty` registration callback raises the same notification for those
				// paths.
				Notify("DisplayCaption");
			}
		}

        /// <summary>
        /// The playlist's file name takes priority over `Caption`. For example, a `FileName` of
        /// `Lists\Friday.dpl` shows `Friday.dpl` whatever the caption is. A blank or null file name
        /// falls back to a non-blank caption. The result is null when neither is set.
        /// </summary>
        public string DisplayCaption
        {
            get
            {
                // The null-conditional operator lets this run before any playlist is assigned.
                if (!String.IsNullOrWhiteSpace(SourcePlaylist?.FileName))
                {
                    return Path.GetFileName(SourcePlaylist.FileName);
                }
                else if (!String.IsNullOrWhiteSpace(Caption))
                {
                    return Caption;
                }
                else
                {
                    return null;
                }
            }
        }

		/// <summary>
		/// The callback makes caption changes made through bindings update `DisplayCaption`, just
		/// as the CLR setter does.
		/// </summary>
		public static readonly DependencyProperty CaptionProperty =
			DependencyProperty.Register ("Caption", typeof (string), typeof (PlaylistView), new UIPropertyMetadata (null, (d, e) => ((PlaylistView)d).Notify("DisplayCaption")));


		[Description ("Playlist")]
		[Category ("PlaylistView")]
		[DefaultValue (null)]
        public Playlist SourcePlaylist
        {
            get { return (Playlist)this.GetValue(SourcePlaylistProperty); }
            set
            {
                // Subscribing to the playlist happens in `SourcePlaylistChanged`, not here, so a
                // playlist assigned by binding is hooked up as well.
                this.SetValue(SourcePlaylistProperty, value);
            }
        }

        /// <summary>
        /// Mirrors `PlaylistList.IsSorted`. `PlaylistList_PropertyChanged` copies it whenever the
        /// list reports a change.
        /// </summary>
        bool __IsSorted = false;
        public bool IsSorted
        {
            get { return __IsSorted; }
            set
            {
                __IsSorted = value;
                Notify("IsSorted");
            }
        }

        /// <summary>
        /// Snapshot of the entries as of the last successful load or save, emptied by a clear.
        /// `DiscardUnsavedChanges` compares the current view against it.
        /// </summary>
        Playlist __LastSavedPlaylist;

		/// <summary>
		/// The registration callback does the wiring that the CLR setter leaves out.
		/// </summary>
		public static readonly DependencyProperty SourcePlaylistProperty =
			DependencyProperty.Register ("SourcePlaylist", typeof (Playlist), typeof (PlaylistView), new UIPropertyMetadata (null, SourcePlaylistChanged));

		/// <summary>
		/// For a non-null new playlist, this subscribes to its `PropertyChanged` and refreshes the
		/// three properties derived from it. A null new value raises no notifications.
		/// </summary>
		private static void SourcePlaylistChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			PlaylistView play = (PlaylistView) d;
			if (play != null)
			{
				if (play.SourcePlaylist != null)
				{
					play.AddPlaylistPropertyChangedEvent(play.SourcePlaylist);
					play.Notify ("SourcePlaylist");
					play.Notify("SourcePlaylistInfo");
					play.Notify("DisplayCaption");
				}
			}
		}

		private void AddPlaylistPropertyChangedEvent(Playlist playlist)
		{
			// After this, `FileName`, `Count` and `Duration` changes inside the playlist reach
			// this control's bindings.
			playlist.PropertyChanged += SourcePlaylist_PropertyChanged;
		}

		/// <summary>
		/// Translates playlist property names into the computed properties that depend on them. A
		/// new file name changes the caption, and a count or duration change changes the summary
		/// string. Any other property name is ignored.
		/// </summary>
		private void SourcePlaylist_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
            switch (e.PropertyName) 
            {
                case "FileName":
                    Notify("DisplayCaption");
				    break;

                case "Count":
			    case "Duration":
				    Notify("SourcePlaylistInfo");
                    break;
			}
            
		}

        /// <summary>
        /// The collection view that sits between the playlist and the list. Its `View`, in its
        /// current order, is what save, print, clipboard copy, the snapshot and the change check go
        /// through.
        /// </summary>
        [Description("Playlist")]
        [Category("PlaylistView")]
        [DefaultValue(null)]
        public CollectionViewSource PlaylistViewSource
        {
            get { return (CollectionViewSource)this.GetValue(PlaylistViewSourceProperty); }
            set
            {
                this.SetValue(PlaylistViewSourceProperty, value);
            }
        }

		/// <summary>
		/// No default is registered. `DiscardUnsavedChanges` checks for null, but save, print, copy
		/// and the snapshot read `PlaylistViewSource.View` directly, so it must be set before those
		/// commands run.
		/// </summary>
		public static readonly DependencyProperty PlaylistViewSourceProperty =
			DependencyProperty.Register ("PlaylistViewSource", typeof (CollectionViewSource), typeof (PlaylistView), new UIPropertyMetadata (null));


		/// <summary>
		/// Registered with a default of true. Nothing in this class reads it.
		/// </summary>
		[Description ("Indicates whether size column to fit option is enabed in context menus.")]
		[Category ("PlaylistView")]
		[DefaultValue (true)]
		public bool SizeColumnToFitIsEnabled
		{
			get { return (bool)this.GetValue (SizeColumnToFitIsEnabledProperty); }
			set { this.SetValue (SizeColumnToFitIsEnabledProperty, value); }
		}

		public static readonly DependencyProperty SizeColumnToFitIsEnabledProperty =
			DependencyProperty.Register ("SizeColumnToFitIsEnabled", typeof (bool), typeof (PlaylistView), new UIPropertyMetadata (true));


		[Description ("Indicates whether size all columns to fit option is enabed in context menus.")]
		[Category ("PlaylistView")]
		[DefaultValue (true)]
		public bool SizeAllColumnsToFitIsEnabled
		{
			get { return (bool)this.GetValue (SizeAllColumnsToFitIsEnabledProperty); }
			set { this.SetValue (SizeAllColumnsToFitIsEnabledProperty, value); }
		}

		public static readonly DependencyProperty SizeAllColumnsToFitIsEnabledProperty =
			DependencyProperty.Register ("SizeAllColumnsToFitIsEnabled", typeof (bool), typeof (PlaylistView), new UIPropertyMetadata (true));


		[Description ("Indicates whether save column layout option is enabed in context menus.")]
		[Category ("PlaylistView")]
		[DefaultValue (true)]
		public bool SaveColumnLayoutIsEnabled
		{
			get { return (bool)this.GetValue (SaveColumnLayoutIsEnabledProperty); }
			set { this.SetValue (SaveColumnLayoutIsEnabledProperty, value); }
		}

		public static readonly DependencyProperty SaveColumnLayoutIsEnabledProperty =
			DependencyProperty.Register ("SaveColumnLayoutIsEnabled", typeof (bool), typeof (PlaylistView), new UIPropertyMetadata (true));


		/// <summary>
		/// Registered with a default of true. Nothing in this class reads it.
		/// </summary>
		[Description ("Indicates whether column click will sort list")]
		[Category ("PlaylistView")]
		[DefaultValue (true)]
		public bool ColumnSortIsEnabled
		{
			get { return (bool)this.GetValue (ColumnSortIsEnabledProperty); }
			set { this.SetValue (ColumnSortIsEnabledProperty, value); }
		}

		public static readonly DependencyProperty ColumnSortIsEnabledProperty =
			DependencyProperty.Register ("ColumnSortIsEnabled", typeof (bool), typeof (PlaylistView), new UIPropertyMetadata (true));


		/// <summary>
		/// The default names the Dance, Rhythm and Phase columns that
		/// `SetupPlaylistListInformation` adds, each followed by a number after a colon.
		/// </summary>
		public static readonly DependencyProperty ColumnLayoutProperty =
			DependencyProperty.Register("ColumnLayout", typeof(string), typeof(PlaylistView), new UIPropertyMetadata("Dance:200,Rhythm:80,Phase:50", ColumnLayoutPropertyChanged));

		/// <summary>
		/// Copies the new layout into `PlaylistList`, so a layout set by binding reaches the inner
		/// list as well.
		/// </summary>
		private static void ColumnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
            if (d is PlaylistView playlist)
            {
                playlist.PlaylistList.ColumnLayout = playlist.ColumnLayout;
            }
		}

		[Description("Column layout")]
		[Category("PlaylistView")]
		[DefaultValue("Dance:200,Rhythm:80,Phase:50")]
		public string ColumnLayout
		{
			get { return (string)this.GetValue(ColumnLayoutProperty); }
			set 
			{ 
				this.SetValue(ColumnLayoutProperty, value);
                // Code that uses this setter passes the layout on twice: once through the
                // registration callback and once here.
                PlaylistList.ColumnLayout = this.ColumnLayout;
            }
		}


        [Description("Indicates whether buttons should be displayed.")]
        [Category("PlaylistView")]
        [DefaultValue(true)]
        public bool DisplayButtons
        {
            // The `DebuggerStepThrough` attributes make the debugger step over these accessors.
            [System.Diagnostics.DebuggerStepThrough]
            get { return (bool)this.GetValue(DisplayButtonsProperty); }
            [System.Diagnostics.DebuggerStepThrough]
            set { this.SetValue(DisplayButtonsProperty, value); }
        }

        public static readonly DependencyProperty DisplayButtonsProperty =
            DependencyProperty.Register("DisplayButtons", typeof(bool), typeof(PlaylistView), new UIPropertyMetadata(true));

        public DataTemplateSelector PlaylistTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(PlaylistTemplateSelectorProperty); }
            set { SetValue(PlaylistTemplateSelectorProperty, value); }
        }

        /// <summary>
        /// A change is applied to the dance-name column at once through
        /// `UpdatePlaylistTemplateSelector`.
        /// </summary>
        public static readonly DependencyProperty PlaylistTemplateSelectorProperty =
            DependencyProperty.Register("PlaylistTemplateSelector", typeof(DataTemplateSelector), typeof(PlaylistView), new PropertyMetadata(null, PlaylistTemplateSelectorChanged));

        private static void PlaylistTemplateSelectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlaylistView playlist = (PlaylistView)d;
            if (playlist != null)
            {
                playlist.UpdatePlaylistTemplateSelector();
            }
        }


        #endregion

        #region Properties

        /// <summary>
        /// The shared selector used by every instance whose `PlaylistTemplateSelector` is null.
        /// </summary>
        public static PlaylistDanceTemplateSelector DefaultPlaylistTemplateSelector
        {
            get { return __DefaultPlaylistTemplateSelector; }
        }

        /// <summary>
        /// Created with the class's static fields. Its constructor looks up five templates through
        /// `Application.Current.FindResource`, which throws if a key is missing, so the application
        /// resources must already hold them by then.
        /// </summary>
        public static PlaylistDanceTemplateSelector __DefaultPlaylistTemplateSelector = new PlaylistDanceTemplateSelector();

        /// <summary>
        /// Picks the cell template for the dance-name column from the entry's `PlaylistEntryType`,
        /// so dances, separators, text strings and section titles can be drawn differently in one
        /// list.
        /// </summary>
        public class PlaylistDanceTemplateSelector : DataTemplateSelector
        {
            public DataTemplate DanceTemplate { get; set; }
            public DataTemplate SeperatorTemplate { get; set; }
            public DataTemplate DoubleSeperatorTemplate { get; set; }
            public DataTemplate TextStringTemplate { get; set; }
            public DataTemplate SectionTitleTemplate { get; set; }

            public PlaylistDanceTemplateSelector()
            {
                DanceTemplate = (DataTemplate)System.Windows.Application.Current.FindResource("PlaylistDanceTemplate");
                SeperatorTemplate = (DataTemplate)System.Windows.Application.Current.FindResource("PlaylistSeperatorTemplate");
                DoubleSeperatorTemplate = (DataTemplate)System.Windows.Application.Current.FindResource("PlaylistDoubleSeperatorTemplate"); ;
                TextStringTemplate = (DataTemplate)System.Windows.Application.Current.FindResource("PlaylistTextStringTemplate"); ;
                SectionTitleTemplate = (DataTemplate)System.Windows.Application.Current.FindResource("PlaylistSectionTitleTemplate"); ;
            }

            /// <summary>
            /// Items that are not `PlaylistEntry` objects, or have an unlisted type, fall through
            /// to the base implementation, which returns null and leaves the cell without a
            /// template.
            /// </summary>
            public override DataTemplate SelectTemplate(object item, DependencyObject container)
            {
                if (item is PlaylistEntry dance)
                {
                    switch (dance.Type)
                    {
                        case PlaylistEntryType.Dance:
                            return DanceTemplate;

                        case PlaylistEntryType.Separator:
                            return SeperatorTemplate;

                        case PlaylistEntryType.DoubleSeparator:
                            return DoubleSeperatorTemplate;

                        case PlaylistEntryType.TextString:
                            return TextStringTemplate;

                        case PlaylistEntryType.SectionTitle:
                            return SectionTitleTemplate;

                    }
                }
                return base.SelectTemplate(item, container);
            }
        }

        /// <summary>
        /// Summary text such as `3 dances, 1:05:09`. Only entries of type `Dance` are counted, so
        /// separators and titles are left out. The duration part appears only when there is at
        /// least one dance and the duration is non-zero. Otherwise the result is, for example, `0
        /// dances` or `1 dance`.
        /// </summary>
        public string SourcePlaylistInfo
        {
            get
            {
                int danceCount = 0;
                if (SourcePlaylist != null)
                {
                    foreach (PlaylistEntry danceUnder in SourcePlaylist)
                    {
                        if (danceUnder.Type == PlaylistEntryType.Dance)
                        {
                            danceCount++;
                        }
                    }
                }

                // With no playlist the count stays 0, and the short-circuit keeps
                // `SourcePlaylist.Duration` from being read.
                if (danceCount > 0 && SourcePlaylist.Duration != TimeSpan.Zero)
                {
                    System.Text.StringBuilder builder = new System.Text.StringBuilder();
                    TimeSpan timeSpan = SourcePlaylist.Duration;

                    // A day prefix is added only at 24 hours or more. For example, 26 h 3 min
                    // gives `1d ` followed by `2:03:00`, because `Hours` holds only the hours left
                    // over after whole days.
                    if (timeSpan.Days >= 1)
                    {
                        builder.Append(timeSpan.ToString(@"%d") + "d ");
                    }

                    // Without an hours part the shorter minutes format is used. For example, 4 min
                    // 7 s gives `4:07`, and 1 day 5 min gives `1d 5:00`.
                    if (timeSpan.Hours >= 1)
                    {
                        builder.Append(@timeSpan.ToString(@"h\:mm\:ss"));
                    }
                    else
                    {
                        builder.Append(@timeSpan.ToString(@"m\:ss"));
                    }

                    // The count is 1 only for a single dance, so every other count, including 0,
                    // gets the plural `dances`.
                    return danceCount.ToString() + " dance" + (danceCount != 1 ? "s, " : ", ") + builder.ToString();
                }
                else
                    return danceCount.ToString() + " dance" + (danceCount != 1 ? "s" : "");
            }
        }

        /// <summary>
        /// Both properties read through to the application-wide context on each access and hold no
        /// state of their own.
        /// </summary>
        public AppContext AppContext { get => App.AppContext; }
        public AppSettings AppSettings { get => AppContext.AppSettings; }


        /// <summary>
        /// Built once in `CreateCommands`. Every command's can-execute check returns true, so which
        /// commands are offered is decided by the menu built in `PlaylistList_ContextMenuOpening`.
        /// </summary>
        public OperationCommand SizeColumnToFitCommand { get; private set; }
		public OperationCommand SizeAllColumnsToFitCommand { get; private set; }
		public OperationCommand SaveColumnLayoutCommand { get; private set; }

        public OperationCommand LoadPlaylistCommand { get; private set; }
        public OperationCommand SavePlaylistCommand { get; private set; }
        public OperationCommand ClearPlaylistCommand { get; private set; }
        public OperationCommand PrintPlaylistCommand { get; private set; }
        public OperationCommand UnsortPlaylistCommand { get; private set; }
        public OperationCommand InsertSeparatorCommand { get; private set; }
        public OperationCommand InsertDoubleSeparatorCommand { get; private set; }
        public OperationCommand InsertSectionHeaderCommand { get; private set; }

        public OperationCommand PlayDanceCommand { get; private set; }
        public OperationCommand RemoveDanceFromPlaylistCommand { get; private set; }
        public OperationCommand SetTeachFlagCommand { get; private set; }
        public OperationCommand ClearTeachFlagCommand { get; private set; }
        public OperationCommand SetReviewFlagCommand { get; private set; }
        public OperationCommand ClearReviewFlagCommand { get; private set; }
        public OperationCommand SetDemoFlagCommand { get; private set; }
        public OperationCommand ClearDemoFlagCommand { get; private set; }
        public OperationCommand EditDanceCommand { get; private set; }
        public OperationCommand ExportDanceCommand { get; private set; }
        public OperationCommand CopyPlaylistToClipboardCommand { get; private set; }

        /// <summary>
        /// The setter swaps the whole snapshot object. Load, save and clear instead refill the
        /// existing object in place.
        /// </summary>
        public Playlist LastSavedPlaylist
        {
            get { return __LastSavedPlaylist; }
            set
            {
                __LastSavedPlaylist = value;
                Notify("LastSavedPlaylist");
            }
        }

        /// <summary>
        /// Reads and writes pass through to `PlaylistList`. A notification is raised only when this
        /// setter is used, not when the user changes the selection.
        /// </summary>
        public int SelectedIndex
        {
            get { return PlaylistList.SelectedIndex; }
            set
            {
                PlaylistList.SelectedIndex = value;
                Notify("SelectedIndex");
            }
        }

        /// <summary>
        /// The getter casts the list's selected item to `PlaylistEntry`, so every item in the list
        /// is expected to be an entry.
        /// </summary>
        public PlaylistEntry SelectedItem
        {
            get { return (PlaylistEntry)PlaylistList.SelectedItem; }
            set
            {
                PlaylistList.SelectedItem = value;
                Notify("SelectedItem");
            }
        }


        #endregion

        /// <summary>
        /// Kept so the template selector can be reapplied later. It stays null until
        /// `SetupPlaylistListInformation` adds the column.
        /// </summary>
        private CustomListViewColumn DanceNameColumn;

		#region Constructor

		public PlaylistView ()
		{
			// Creates `PlaylistList`, which every later step uses.
			InitializeComponent ();

			CreateCommands ();

			// Adds the columns, which needs `AppContext.DanceDatabase` to be available.
			SetupPlaylistListInformation ();

			// Starts with an empty snapshot, so a list that is still empty compares as unchanged
			// and triggers no save prompt.
			LastSavedPlaylist = new Playlist (PlaylistType.Other, false);

            PlaylistList.SelectedIndex = -1;
            IsSorted = false;

			// These subscriptions keep `IsSorted` in step, re-raise selection changes, and handle
			// right clicks on blank space.
			PlaylistList.PropertyChanged += PlaylistList_PropertyChanged;
            PlaylistList.SelectionChanged += PlaylistList_SelectionChanged;
			PlaylistList.PreviewMouseRightButtonDown += PlaylistList_PreviewMouseRightButtonDown;
        }

        private void PlaylistList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Only the list's `IsSorted` change is mirrored. Other property names are ignored.
        /// </summary>
        private void PlaylistList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSorted")
            {
                IsSorted = PlaylistList.IsSorted;
            }
        }

		/// <summary>
		/// Walks up the visual tree from the clicked element. Reaching a `ListViewItem` first
		/// leaves the selection alone. Reaching the list's `ScrollViewer` first means empty space
		/// was clicked, so the selection is cleared and the context menu then offers only the
		/// insert items for an empty selection.
		/// </summary>
		private void PlaylistList_PreviewMouseRightButtonDown (object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			ListView listView = sender as ListView;

			// Make list item selected on right click and deslect if the list itself is selected away from items
			UIElement element = listView.InputHitTest (e.GetPosition (listView)) as UIElement;
			// The loop ends at the first match of either kind, or when the parent chain runs out
			// with the selection unchanged.
			while (element != null) 
			{
				if (element is ListViewItem)
				{
					break;
				}
				else if (element is ScrollViewer)
				{
					listView.SelectedItem = null;
					break;
				}
				element = System.Windows.Media.VisualTreeHelper.GetParent (element) as UIElement;
			}
		}

		#endregion

        public void UnselectAll()
        {
            PlaylistList.UnselectAll();
        }

        /// <summary>
        /// Wraps each private handler in an `OperationCommand` so that menu items and markup can
        /// bind to it.
        /// </summary>
        private void CreateCommands ()
		{
			SizeColumnToFitCommand = new OperationCommand (SizeColumnToFit, o => true);
			SizeAllColumnsToFitCommand = new OperationCommand (SizeAllColumnsToFit, o => true);
			SaveColumnLayoutCommand = new OperationCommand (SaveColumnLayout, o => true);

            LoadPlaylistCommand = new OperationCommand(LoadPlaylist, o => true);
            SavePlaylistCommand = new OperationCommand(SavePlaylist, o => true);
            ClearPlaylistCommand = new OperationCommand(ClearPlaylist, o => true);
            PrintPlaylistCommand = new OperationCommand(PrintPlaylist, o => true);
            UnsortPlaylistCommand = new OperationCommand(UnsortPlaylist, o => true);
            InsertSeparatorCommand = new OperationCommand(InsertSeparator, o => true);
            InsertDoubleSeparatorCommand = new OperationCommand(InsertDoubleSeparator, o => true);
            InsertSectionHeaderCommand = new OperationCommand(InsertSectionHeader, o => true);

            PlayDanceCommand = new OperationCommand(PlayDance, o => true);
            RemoveDanceFromPlaylistCommand = new OperationCommand(RemoveDanceFromPlaylist, o => true);
            SetTeachFlagCommand = new OperationCommand(SetTeachFlag, o => true);
            ClearTeachFlagCommand = new OperationCommand(ClearTeachFlag, o => true);
            SetReviewFlagCommand = new OperationCommand(SetReviewFlag, o => true);
            ClearReviewFlagCommand = new OperationCommand(ClearReviewFlag, o => true);
            SetDemoFlagCommand = new OperationCommand(SetDemoFlag, o => true);
            ClearDemoFlagCommand = new OperationCommand(ClearDemoFlag, o => true);
            EditDanceCommand = new OperationCommand(EditDance, o => true);
            ExportDanceCommand = new OperationCommand(ExportDance, o => true);

            CopyPlaylistToClipboardCommand = new OperationCommand(CopyPlaylistToClipboard, o => true);
		}


		/// <summary>
		/// The column order here is the display order. `DanceNameColumn` is kept so that
		/// `UpdatePlaylistTemplateSelector` can give it per-entry templates.
		/// </summary>
		private void SetupPlaylistListInformation ()
		{
			// Setup columns
			DanceNameColumn = PlaylistList.AddListViewColumn ("Dance", "AnnotatedName", true, null);
			PlaylistList.AddListViewColumn ("Rhythm", "Dance.Rhythm");
			PlaylistList.AddListViewColumn ("Phase", "Dance.Phase");
            
            // The Elapsed column is added only when the dance database configuration has the
            // music-duration field, and sorting by that column is turned off.
            if (AppContext.DanceDatabase.Configuration.DanceHasField_MusicDuration)
            {
                CustomListViewColumn elapsedTimeColumn = PlaylistList.AddListViewColumn("Elapsed", "AccumulatedElapsedTime", true, AppContext.MusicDurationConverter);
                elapsedTimeColumn.IsSortable = false;
            }
            
            PlaylistList.AddListViewColumn("Play Time", "Dance.EffectiveMusicDuration", false, AppContext.MusicDurationConverter);

			// A selector assigned during `InitializeComponent` arrives while `DanceNameColumn` is
			// still null and is skipped, so it is applied again here once the column exists.
			UpdatePlaylistTemplateSelector();
        }

		private void UpdatePlaylistTemplateSelector ()
		{
			if (DanceNameColumn != null)
			{
				// In WPF a `GridViewColumn`'s `DisplayMemberBinding` takes priority over its cell
				// template selector, so the binding is cleared first or the selector would have no
				// effect.
				DanceNameColumn.GridViewColumn.DisplayMemberBinding = null;
                if (PlaylistTemplateSelector != null)
                {
                    DanceNameColumn.GridViewColumn.CellTemplateSelector = PlaylistTemplateSelector;
                }
                else
                {
                    DanceNameColumn.GridViewColumn.CellTemplateSelector = DefaultPlaylistTemplateSelector;
                }
			}
		}

		/// <summary>
		/// Asks about unsaved changes first and stops if the user cancels. It then shows an open
		/// dialog that starts in the current file's folder, or the last program path, and loads the
		/// chosen file into the existing `SourcePlaylist` object. Cancelling the dialog or a failed
		/// load leaves the playlist and the snapshot as they were.
		/// </summary>
		private void LoadPlaylist (object source)
		{
            // If the playlist has changed do you want to save
            if (!DiscardUnsavedChanges())
            {
                return;
            }

            Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Load Playlist From"
            };
            if (SourcePlaylist != null)
            {
                fileDialog.InitialDirectory = Utility.VerifiedInitialDirectoryFromFileName(SourcePlaylist.FileName);
            }
            // Falls back when there is no playlist or its file name gives no usable folder.
            if (String.IsNullOrWhiteSpace(fileDialog.InitialDirectory))
            {
                fileDialog.InitialDirectory = Utility.VerifiedInitialDirectory(AppContext.LastDanceProgramPath);
            }
            fileDialog.Filter = AppSettings.ProgramFormatFilter;
            fileDialog.CheckFileExists = true;
            fileDialog.Multiselect = false;

            if (!Utility.ShowFileDialog(fileDialog))
            {
                return;
            }


            Log.Debug("Playlist:[{Id}]: Loading playlist {File}", Id, fileDialog.FileName);

            // This path reads `SourcePlaylist` without a null check, so a playlist must be
            // assigned before this command runs.
            if (SourcePlaylist.Load(fileDialog.FileName))
            {
                // Remember last load/save to support discard changes
				RememberStablePlaylist();

				PlaylistList.DefaultColumnSort.Clear();
                // Selects the first entry of the newly loaded list.
                PlaylistList.SelectedIndex = 0;
                // `DisplayCaption` is raised here as well, in addition to any `FileName`
                // notification from the playlist.
                Notify("DisplayCaption");
            }
        }

        /// <summary>
        /// The command version prompts about unsaved changes and also clears the column sort. The
        /// public overload does neither.
        /// </summary>
        private void ClearPlaylist (object source)
		{
			if (DiscardUnsavedChanges ())
			{
				ClearPlaylist ();
				PlaylistList.ClearSort ();
			}
		}

        /// <summary>
        /// Clears without asking. Both the playlist and the snapshot are emptied, so the empty list
        /// compares equal and the next load or clear does not prompt.
        /// </summary>
        public void ClearPlaylist()
        {
            Log.Debug("Playlist:[{Id}]: Clear playlist", Id);

            SourcePlaylist.Clear();

            // New playlist so don't prompt to save it on close
            LastSavedPlaylist.Clear();

			PlaylistList.DefaultColumnSort.Clear();
			PlaylistList.SelectedIndex = 0;
            Notify("DisplayCaption");
        }

		/// <summary>
		/// The command wrapper ignores whether the save succeeded.
		/// </summary>
		private void SavePlaylist (object source)
		{
			SavePlaylist ();
		}

		/// <summary>
		/// Returns true only when the user confirms the dialog and `Playlist.Save` reports success.
		/// `DiscardUnsavedChanges` uses this to tell a real save from a cancelled or failed one.
		/// </summary>
		private bool SavePlaylist ()
		{
            Microsoft.Win32.SaveFileDialog fileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = "Save Playlist As",
                Filter = AppSettings.ProgramFormatFilter
            };
            if (SourcePlaylist != null)
            {
                fileDialog.InitialDirectory = Utility.VerifiedInitialDirectoryFromFileName(SourcePlaylist.FileName);
				// Pre-fills the dialog with the current file name, without the folder, when there
				// is one.
				if (SourcePlaylist.FileName != null)
				{
					fileDialog.FileName = Path.GetFileName(SourcePlaylist.FileName);
				}
            }
            if (String.IsNullOrWhiteSpace(fileDialog.InitialDirectory))
            {
                fileDialog.InitialDirectory = Utility.VerifiedInitialDirectory(AppContext.LastDanceProgramPath);
            }

            if (!Utility.ShowFileDialog(fileDialog))
            {
                return false;
            }

            Log.Debug("Playlist:[{Id}]: Saving playlist {File}", Id, fileDialog.FileName);

            // The save is given `PlaylistViewSource.View`, not just the playlist, and the snapshot
            // below is taken from the same view.
            if (SourcePlaylist.Save(fileDialog.FileName, PlaylistViewSource.View))
            {
                // Remember last load/save to support discard changes
                RememberStablePlaylist();
                return true;
            }

            return false;
		}

        /// <summary>
        /// Refills the snapshot in place with new `PlaylistEntry` objects built from each entry of
        /// the view, in view order.
        /// </summary>
        private void RememberStablePlaylist()
        {
            LastSavedPlaylist.Clear();
			foreach (PlaylistEntry danceUnder in PlaylistViewSource.View)
			{
				LastSavedPlaylist.Add(new PlaylistEntry(danceUnder));
			}
        }

		/// <summary>
		/// Returns true when the caller may replace the contents. Entries are compared by position
		/// between the view and the snapshot, and any `CompareTo` result other than 0 counts as a
		/// change. A missing view counts as unchanged. When there is a change, the user chooses
		/// Save, Don't Save or Cancel.
		/// </summary>
		public bool DiscardUnsavedChanges()
		{
            // Check to see if playlist has changed
            bool hasChanged = false;

			int lastSavedPlaylistIndex = 0;
			if (PlaylistViewSource != null && PlaylistViewSource.View != null)
			{
				foreach (PlaylistEntry danceUnder in PlaylistViewSource.View)
				{
					// Check to see if the playlist currently being edited has anything not contained in the last saved playlist.
					if (lastSavedPlaylistIndex < LastSavedPlaylist.Count)
					{
						if (danceUnder.CompareTo(LastSavedPlaylist[lastSavedPlaylistIndex]) != 0)
						{
							hasChanged = true;
							break;
						}
					}
					// The index ends equal to the number of entries walked, unless an earlier
					// break has already set `hasChanged`.
					lastSavedPlaylistIndex++;
				}

				// Check to see if the last saved playlist had more dances than the one being edited.
				if (lastSavedPlaylistIndex != LastSavedPlaylist.Count) 
				{
					// Catches length differences either way. For a snapshot [A,B,C], a view [A,B]
					// ends at 2, which is not 3, and a view [A,B,C,D] ends at 4, which is not 3.
					// Both count as changes, while [A,B,C] ends at 3 and does not.
					hasChanged = true;
				}
			}
            if (hasChanged)
            {
                // The loop repeats only after Save when `SavePlaylist` returns false, so a
                // cancelled or failed save puts the question to the user again.
                while (true)
                {
                    string message;
                    // Names the file when there is one, so the user knows which list the question
                    // is about.
                    if (!String.IsNullOrWhiteSpace(SourcePlaylist?.FileName))
                    {
                        message = Utility.FileNameForDisplay(SourcePlaylist.FileName) + "\nhas been modified";
                    }
                    else
                    {
                        message = "Playlist has been modified.";
                    }

					CustomDialogBox saveCancelChoice = new CustomDialogBox ("Discard Playlist Changes Confirmation", CustomDialogButton.SaveDontSaveCancel, message, "Do you want to save these changes?");
					saveCancelChoice.MaxWidth = 600 ;
					saveCancelChoice.ShowDialog ();

                    Log.Debug("Playlist:[{Id}]: Discard unsaved changes choice {Choice}", Id, saveCancelChoice.Choice);

					switch (saveCancelChoice.Choice)
					{
						case CustomDialogChoice.Save:
							if (SavePlaylist())
							{
								return true;
							}
							break;   // Ask again because the save was cancelled or failed.

						case CustomDialogChoice.DontSave:
							return true;

						// Cancel, or any other choice such as closing the dialog, returns false,
						// and the caller keeps the current contents.
						default:
							return false;
					}
                }
            }
            return true;
        }

		private void PrintPlaylist (object source)
		{
			// Prints the view, so the printout follows what the list shows.
			App.ActivatePrintPlaylistWindow (PlaylistViewSource.View);
		}

		// Switch a sorted list back to the playlist order.
		private void UnsortPlaylist (object source)
		{
			PlaylistList.ClearSort ();
		}

        /// <summary>
        /// A double-click on a dance entry opens the play window. For any entry type, when this
        /// view shows the application's main playlist, the application's current index is set to
        /// the clicked row.
        /// </summary>
        private void PlaylistList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ListView listView = sender as ListView;
            if (listView != null &&
                listView.SelectedItem != null &&
                listView.SelectedItem is PlaylistEntry)
            {
                PlaylistEntry playlistDance = listView.SelectedItem as PlaylistEntry;

                Log.Debug("Playlist:[{Id}]: DoubleClick: Entry: {@Entry}", Id, playlistDance);


                if (playlistDance.Type == PlaylistEntryType.Dance)
                {
                    App.ActivatePlayWindow(playlistDance);
                }

                if (SourcePlaylist == AppContext.Playlist)
                {
                    // `SelectedIndex` is a position in the list view, so when the list is sorted
                    // it follows the displayed order.
                    AppContext.PlayListCurrentIndex = listView.SelectedIndex;
                }

            }
        }

        /// <summary>
        /// Copy applies when the drag comes from a different list, such as the dance list, or when
        /// Ctrl is held. Otherwise the drag is a move within the same list. Missing drag
        /// information also gives a move.
        /// </summary>
        private bool ShouldCopyData(IDropInfo dropInfo)
        {
            if (dropInfo != null && dropInfo.DragInfo != null)
            {
                ListView sourceListView = dropInfo.DragInfo.VisualSource as ListView;
                ListView targetListView = dropInfo.VisualTarget as ListView;

                if (sourceListView != targetListView || (dropInfo.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey)
                {
                    return true;
                }
            }
            return false;
        }

        void IDropTarget.DragEnter(IDropInfo dropInfo)
        {
        }

        void IDropTarget.DragLeave(IDropInfo dropInfo)
        {

        }

        /// <summary>
        /// Called repeatedly during a drag to update the cursor effect. The Highlight adorner is
        /// used only when the target item is a `TreeViewItem`, so list rows get the Insert line.
        /// </summary>
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            dropInfo.Effects = ShouldCopyData(dropInfo) ? DragDropEffects.Copy : DragDropEffects.Move;

            bool highlight = dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter) && dropInfo.VisualTargetItem is TreeViewItem;
            dropInfo.DropTargetAdorner = highlight ? DropTargetAdorners.Highlight : DropTargetAdorners.Insert;
        }

        /// <summary>
        /// Turns each dragged object into a `PlaylistEntry` and inserts it at the drop position. A
        /// move within one list removes each entry from its old position first. Drops without drag
        /// information or without list-backed collections do nothing.
        /// </summary>
        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            if (dropInfo == null || dropInfo.DragInfo == null)
            {
                return;
            }

            // Get the drop target collection
            IList targetCollection = GongSolutions.Wpf.DragDrop.Utilities.TypeUtilities.TryGetList(dropInfo.TargetCollection);
            // `UnfilteredInsertIndex` is the position in the underlying collection, not in the
            // sorted or filtered view, which matches the `Insert` into the target list below.
            int targetIndex = dropInfo.UnfilteredInsertIndex;


            // Get the drag source collection
            IList sourceCollection = GongSolutions.Wpf.DragDrop.Utilities.TypeUtilities.TryGetList(dropInfo.DragInfo.SourceCollection);

            if (targetCollection == null || sourceCollection == null)
            {
                return;
            }


            // If data is a list then drag more than one
            List<object> dragDropList = dropInfo.Data as List<object>;

            if (dragDropList == null)
            {
                dragDropList = new List<object>
                {
                    dropInfo.Data
                };
            }


            if (dragDropList == null)
            {
                return;
            }

            for (int i = 0; i < dragDropList.Count; i++)
            {

                // A `PlaylistEntry` is used as it is. A `Dance` is wrapped in a new entry, and a
                // `History` item contributes its `Dance`. Anything else stays null and is skipped.
                PlaylistEntry playlistEntry = dragDropList[i] as PlaylistEntry;

                if (playlistEntry == null)
                {
                    // If a playlist entry not being dragged, probably a dance from the dance list.
                    // Create a playlist entry based on the dance.

                    Dance dance = dragDropList[i] as Dance;
                    if (dance == null)
                    {
                        var history = dragDropList[i] as History;
                        if (history != null)
                        {
                            dance = history.Dance;
                        }
                    }

                    if (dance != null)
                    {
                        playlistEntry = new PlaylistEntry(dance);
                    }
                }
                else
                {
                    // Clone when copying
                    if (dropInfo.Effects.HasFlag(DragDropEffects.Copy))
                    {
                        // When copying, a new entry is built so the source list keeps its own
                        // object.
                        playlistEntry = new PlaylistEntry(playlistEntry);
                    }
                }

                if (playlistEntry != null)
                {
                    // Entries are removed only for a move within one list. A drag from another
                    // list is always a copy, so that list is left unchanged.
                    if (Equals(sourceCollection, targetCollection))
                    {
                        if (dropInfo.Effects.HasFlag(DragDropEffects.Move))
                        {
                            int sourceIndex = sourceCollection.IndexOf(playlistEntry);
                            if (sourceIndex != -1)
                            {
                                sourceCollection.Remove(playlistEntry);
                                // Removing an item above the insert point shifts later positions
                                // down by one. For [A,B,C,D], dragging A to insert index 3 removes
                                // A, giving [B,C,D], lowers the index to 2, and produces
                                // [B,C,A,D]. Dragging D to index 1 needs no adjustment and gives
                                // [A,D,B,C].
                                if (sourceIndex < targetIndex)
                                {
                                    // Adjust target index because of removal
                                    targetIndex--;
                                }
                            }
                        }
                    }

                    // Insert item
                    targetCollection.Insert(targetIndex++, playlistEntry);
                }
            }
        }

        /// <summary>
        /// Waits 25 ms on a thread-pool continuation, then returns to the UI thread through
        /// `Dispatcher.Invoke` before touching the `ScrollViewer`. The index is passed as the
        /// vertical offset, which counts rows when the list scrolls by item.
        /// </summary>
        public void ScrollIntoView(int index)
        {
            // Not sure why this is necessary??
            Task.Delay(25).ContinueWith(t =>
            {
                Dispatcher.Invoke(() =>
                {
                    ScrollViewer scrollViewer = Utility.GetScrollViewer(PlaylistList) as ScrollViewer;
                    scrollViewer.ScrollToVerticalOffset(index);
                });

            });
        }

        /// <summary>
        /// Inserts a single separator before the selected entry, pushing that entry down. For
        /// example, with index 2 selected the separator goes to 2 and the old entry moves to 3.
        /// With nothing selected it is appended. The new separator then becomes the selection.
        /// </summary>
        private void InsertSeparator(object source)
        {
            PlaylistEntry playlistSeparator = new PlaylistEntry(PlaylistEntryType.Separator);

            if (PlaylistList.SelectedIndex != -1)
            {
                SourcePlaylist.Insert(PlaylistList.SelectedIndex, playlistSeparator);
            }
            else
            {
                SourcePlaylist.Add(playlistSeparator);
            }

            PlaylistList.SelectedItem = playlistSeparator;
        }

        /// <summary>
        /// Same placement and selection rules as `InsertSeparator`, but with a double-separator
        /// entry.
        /// </summary>
        private void InsertDoubleSeparator(object source)
        {
            PlaylistEntry playlistSeparator = new PlaylistEntry(PlaylistEntryType.DoubleSeparator);

            if (PlaylistList.SelectedIndex != -1)
            {
                SourcePlaylist.Insert(PlaylistList.SelectedIndex, playlistSeparator);
            }
            else
            {
                SourcePlaylist.Add(playlistSeparator);
            }

            PlaylistList.SelectedItem = playlistSeparator;

        }

        /// <summary>
        /// Same placement and selection rules as `InsertSeparator`. The section title starts with
        /// an empty string as its text.
        /// </summary>
        private void InsertSectionHeader(object source)
        {
            PlaylistEntry playlistSeparator = new PlaylistEntry(PlaylistEntryType.SectionTitle, "");

            if (PlaylistList.SelectedIndex != -1)
            {
                SourcePlaylist.Insert(PlaylistList.SelectedIndex, playlistSeparator);
            }
            else
            {
                SourcePlaylist.Add(playlistSeparator);
            }

            PlaylistList.SelectedItem = playlistSeparator;



        }

        private void PlayDance(object source)
        {
            // Throws unless called on the UI thread, because `App.ActivatePlayWindow` opens a
            // window.
            Utility.VerifyUIThread();

            if (PlaylistList.SelectedItem != null)
            {
                PlaylistEntry playlistItem = PlaylistList.SelectedItem as PlaylistEntry;

                Log.Debug("Playlist: PlayDance: Entry: {@Entry}", playlistItem);

                // Separators, section titles and text strings are ignored, so only dance entries
                // open the play window.
                if (playlistItem != null && playlistItem.Type == PlaylistEntryType.Dance)
                {
                    App.ActivatePlayWindow(playlistItem);
                }
            }
        }

        /// <summary>
        /// Collects the `Dance` of every selected dance entry in `SelectedItems` order and wraps
        /// the list in a collection view positioned on the first one. This lets the edit window
        /// step through the whole selection. A selection without dance entries opens nothing.
        /// </summary>
        private void EditDance(object source)
        {
            Utility.VerifyUIThread();

            if (PlaylistList.SelectedItems.Count > 0)
            {
                // Pass a list of dances as a view so provide some navigation in edit
                List<Dance> dancesToEdit = PlaylistList.SelectedItems.Cast<PlaylistEntry>().Where(x => x.Type == PlaylistEntryType.Dance).Select(x => x.Dance).ToList();
                if (dancesToEdit.Count > 0)
                {
                    CollectionViewSource editDanceViewSource = new CollectionViewSource
                    {
                        Source = dancesToEdit
                    };
                    ListCollectionView editDanceView = editDanceViewSource.View as ListCollectionView;

                    // Moves the view's current item to the same dance passed as the first
                    // argument, so the window's starting record and the view's position agree.
                    editDanceView.MoveCurrentTo(dancesToEdit[0]);

                    App.ActivateEditDanceWindow(dancesToEdit[0], editDanceView);
                }
            }
        }

        /// <summary>
        /// Builds the same dance-only view as `EditDance`, but hands only the view to the export
        /// window.
        /// </summary>
        private void ExportDance(object source)
        {
            Utility.VerifyUIThread();

            if (PlaylistList.SelectedItems.Count > 0)
            {
                // Pass a list of dances as a view
                List<Dance> dancesToEdit = PlaylistList.SelectedItems.Cast<PlaylistEntry>().Where(x => x.Type == PlaylistEntryType.Dance).Select(x => x.Dance).ToList();
                if (dancesToEdit.Count > 0)
                {
                    CollectionViewSource editDanceViewSource = new CollectionViewSource
                    {
                        Source = dancesToEdit
                    };
                    ListCollectionView editDanceView = editDanceViewSource.View as ListCollectionView;
                    editDanceView.MoveCurrentTo(dancesToEdit[0]);

                    App.ActivateExportDancesWindow(editDanceView);
                }
            }
        }


        private void CopyPlaylistToClipboard(object source)
        {

            // Writes the view's entries as text, so the clipboard follows the displayed order.
            System.Windows.Clipboard.SetText(Playlist.ToString(PlaylistViewSource.View, 0, false, false));
        }

        /// <summary>
        /// Removes every selected entry from the playlist, then reselects the entry that moved into
        /// the first removed position, or the new last entry. Keyboard focus goes to that row.
        /// </summary>
        private void RemoveDanceFromPlaylist(object source)
        {
            if (PlaylistList.SelectedItems.Count > 0)
            {
                // The index is captured before removal because the selection changes as entries
                // leave the list.
                int index = PlaylistList.SelectedIndex;
				List<PlaylistEntry> playlistEntriesToRemove = new List<PlaylistEntry>();
				// The selected items are copied first, because removing entries changes
				// `SelectedItems` and modifying a collection while enumerating it throws.
				foreach (PlaylistEntry playlistEntry in PlaylistList.SelectedItems)
                {
					 playlistEntriesToRemove.Add (playlistEntry);
                }

				foreach (PlaylistEntry playlistEntryToRemove in playlistEntriesToRemove)
				{
					SourcePlaylist.Remove (playlistEntryToRemove);
				}

				// If removing last item then adjust
				if (index > 0 && index == SourcePlaylist.Count)
				{
					// For example, with 5 entries and the last one (index 4) removed, the count
					// becomes 4, so the index drops to 3 and the new last entry is selected. The
					// `index > 0` guard keeps 0 from becoming -1.
					index--;
				}

                // If list has items, attempt to restore selected index
                if (index < SourcePlaylist.Count)
                {
                    // For example, with entries at 1 and 2 removed from 5, the count becomes 3,
                    // index 1 is still valid, and the entry formerly at 3 is selected. An emptied
                    // list goes to the else branch and selects -1, which means no selection.
                    PlaylistList.SelectedIndex = index;
                }
                else
                {
                    // Select last playlist item
                    PlaylistList.SelectedIndex = SourcePlaylist.Count-1;
                }

                // Focuses the row so keyboard navigation continues from it. `ContainerFromItem`
                // returns null when the row has no generated container, such as when nothing is
                // selected, and that case is skipped.
                var item = PlaylistList.ItemContainerGenerator.ContainerFromItem(PlaylistList.SelectedItem) as UIElement;
                if (item != null)
                {
                    item.Focus();
                }

            }
        }

		#region Flag setters

		/// <summary>
		/// The teach, review and demo flags exclude each other. Setting one clears the other two on
		/// every selected entry, while the clear commands reset only their own flag.
		/// </summary>
		public void SetTeachFlag (object source)
		{
			foreach (PlaylistEntry danceToChange in PlaylistList.SelectedItems)
			{
				danceToChange.IsTeach = true;
                danceToChange.IsReview = false;
                danceToChange.IsDemo = false;
            }
		}

        public void ClearTeachFlag(object source)
        {
            foreach (PlaylistEntry danceToChange in PlaylistList.SelectedItems)
            {
                danceToChange.IsTeach = false;
            }
        }

        public void SetReviewFlag(object source)
        {
            foreach (PlaylistEntry danceToChange in PlaylistList.SelectedItems)
            {
                danceToChange.IsReview = true;
                danceToChange.IsTeach = false;
                danceToChange.IsDemo = false;
            }
        }

        public void ClearReviewFlag(object source)
        {
            foreach (PlaylistEntry danceToChange in PlaylistList.SelectedItems)
            {
                danceToChange.IsReview = false;
            }
        }

        public void SetDemoFlag(object source)
        {
            foreach (PlaylistEntry danceToChange in PlaylistList.SelectedItems)
            {
                danceToChange.IsDemo = true;
                danceToChange.IsTeach = false;
                danceToChange.IsReview = false;
            }
        }

        public void ClearDemoFlag(object source)
        {
            foreach (PlaylistEntry danceToChange in PlaylistList.SelectedItems)
            {
                danceToChange.IsDemo = false;
            }
        }
        #endregion

        /// <summary>
        /// Returns null in every case.
        /// </summary>
        public Dance SelectNextDance ()
        {
            return null;
        }

		#region Column Layout

		/// <summary>
		/// Each of the three column commands forwards straight to `PlaylistList`.
		/// </summary>
		private void SizeColumnToFit (object source)
		{
			PlaylistList.SizeColumnToFit (null);
		}

		private void SizeAllColumnsToFit (object source)
		{
			PlaylistList.SizeAllColumnsToFit ();
		}

		private void SaveColumnLayout (object source)
		{
			PlaylistList.SaveColumnLayout ();
		}
		#endregion

		/// <summary>
		/// Rebuilds the menu from scratch each time it opens. With nothing selected, only the
		/// insert items appear, and these append to the end. A single selection gets items that
		/// depend on its entry type. A multiple selection gets flag toggles plus edit, export and
		/// remove. Every menu ends with a separator and the clipboard copy.
		/// </summary>
		private void PlaylistList_ContextMenuOpening (object sender, ContextMenuEventArgs e)
		{
			FrameworkElement rightClickedControl = e.Source as FrameworkElement;
			// Uses the `ContextMenu` of the element that raised the event, so that element is
			// expected to have one.
			ContextMenu contextMenu = rightClickedControl.ContextMenu;
			int selectedItemsCount = PlaylistList.SelectedItems.Count;

			contextMenu.Items.Clear ();

            if (selectedItemsCount == 0)
            {

                Utility.AddMenuItem (contextMenu, "Insert Separator", InsertSeparatorCommand);
				Utility.AddMenuItem (contextMenu, "Insert Double Separator", InsertDoubleSeparatorCommand);
				Utility.AddMenuItem (contextMenu, "Insert Section Header", InsertSectionHeaderCommand);
            }
			else if (selectedItemsCount == 1)
			{
				// Separators and section titles get only insert and remove items, and their remove
				// item runs the same command as removing a dance.
				PlaylistEntry playlistDance = PlaylistList.SelectedItem as PlaylistEntry;
				if (playlistDance != null)
				{
					switch (playlistDance.Type)
					{
						case PlaylistEntryType.Dance:
							Utility.AddMenuItem (contextMenu, "Play Dance", PlayDanceCommand);
							// Each flag shows one item: Clear when the flag is set, Mark when it
							// is not.
							if (playlistDance.IsTeach)
							{
								Utility.AddMenuItem (contextMenu, "Clear Dance Teach Flag", ClearTeachFlagCommand);
							}
							else
							{
								Utility.AddMenuItem (contextMenu, "Mark as Dance Teach", SetTeachFlagCommand);
							}

                            if (playlistDance.IsReview)
                            {
                                Utility.AddMenuItem (contextMenu, "Clear Dance Review Flag", ClearReviewFlagCommand);
                            }
                            else
                            {
                                Utility.AddMenuItem (contextMenu, "Mark as Dance Review", SetReviewFlagCommand);
                            }

                            if (playlistDance.IsDemo)
                            {
                                Utility.AddMenuItem (contextMenu, "Clear Dance Demo Flag", ClearDemoFlagCommand);
                            }
                            else
                            {
                                Utility.AddMenuItem (contextMenu, "Mark as Dance Demo", SetDemoFlagCommand);
                            }
                            Utility.AddMenuItem(contextMenu, "Edit Dance Information", EditDanceCommand);
                            Utility.AddMenuItem(contextMenu, "Export Dance Module", ExportDanceCommand);

                            Utility.AddMenuItem(contextMenu, "Insert Separator", InsertSeparatorCommand);
							Utility.AddMenuItem (contextMenu, "Insert Double Separator", InsertDoubleSeparatorCommand);
							Utility.AddMenuItem (contextMenu, "Insert Section Header", InsertSectionHeaderCommand);
							Utility.AddMenuItem(contextMenu, "Remove Dance from Playlist", RemoveDanceFromPlaylistCommand);
							break;

						case PlaylistEntryType.Separator:
						case PlaylistEntryType.DoubleSeparator:
							Utility.AddMenuItem (contextMenu, "Insert Separator", InsertSeparatorCommand);
							Utility.AddMenuItem (contextMenu, "Insert Double Separator", InsertDoubleSeparatorCommand);
							Utility.AddMenuItem (contextMenu, "Insert Section Header", InsertSectionHeaderCommand);
							Utility.AddMenuItem (contextMenu, "Remove Separator", RemoveDanceFromPlaylistCommand);
				        break;

						case PlaylistEntryType.SectionTitle:
							Utility.AddMenuItem (contextMenu, "Insert Separator", InsertSeparatorCommand);
							Utility.AddMenuItem (contextMenu, "Insert Double Separator", InsertDoubleSeparatorCommand);
							Utility.AddMenuItem (contextMenu, "Insert Section Header", InsertSectionHeaderCommand);
							Utility.AddMenuItem (contextMenu, "Remove Section Title", RemoveDanceFromPlaylistCommand);
							break;

						default:
							break;
					}
				}
			}
            else if (selectedItemsCount > 1)
            {
                // A mixed selection offers Clear as soon as any selected entry has the flag, and
                // Clear then resets it on all of them.
                if (PlaylistList.SelectedItems.Cast<PlaylistEntry>().Any(e1 => e1.IsTeach))
                {
                    Utility.AddMenuItem (contextMenu, "Clear Dance Teach Flags", ClearTeachFlagCommand);
                }
                else
                {
                    Utility.AddMenuItem (contextMenu, "Mark as Dance Teaches", SetTeachFlagCommand);
                }
                
                
                if (PlaylistList.SelectedItems.Cast<PlaylistEntry>().Any(e1 => e1.IsReview))
                {
                    Utility.AddMenuItem (contextMenu, "Clear Dance Review Flags", ClearReviewFlagCommand);
                }
                else
                {
                    Utility.AddMenuItem (contextMenu, "Mark as Dance Reviews", SetReviewFlagCommand);
                }
                
                
                if (PlaylistList.SelectedItems.Cast<PlaylistEntry>().Any(e1 => e1.IsDemo))
                {
                    Utility.AddMenuItem (contextMenu, "Clear Dance Demo Flags", ClearDemoFlagCommand);
                }
                else
                {
                    Utility.AddMenuItem (contextMenu, "Mark as Dance Demos", SetDemoFlagCommand);
                }
                
                Utility.AddMenuItem (contextMenu, "Edit Multiple Dance's Information", EditDanceCommand);
                // Only the multi-selection export item depends on the licensed feature state. The
                // single-dance export item is added without that check.
                Utility.AddLicensedMenuItem (AppContext.GetFeatureState (LicensedFeature.AdvancedModuleImportAndExportFeature), contextMenu, "Export Multiple Dance Modules", ExportDanceCommand);
                Utility.AddMenuItem (contextMenu, "Remove Dances from Playlist", RemoveDanceFromPlaylistCommand);
			}

            Utility.AddMenuSeparator (contextMenu);
            // Always added, whatever is selected. It copies the whole view, not just the
            // selection.
            Utility.AddMenuItem (contextMenu, "Copy Dance Information to Clipboard", CopyPlaylistToClipboardCommand);
        }

    }
}
