/*
 * Edits X10 remote settings for one processor, alongside a comparator processor, both supplied
 * through dependency properties that raise PropertyChanged when they change. The constructor
 * builds two always-enabled commands. One toggles whether play-from-bookmark sits on button B6 and
 * swaps the A4/B6 bindings to match. The other opens a printable layout window for the displayed
 * processor. Any combo box selection change is reported through SettingsChanged.
 */
using DanceWizard.RemoteControl;
using DanceWizard.RemoteControl.X10;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DanceWizard.Controls
{
	/// <summary>
	/// Interaction logic for X10RemoteConfiguration.xaml
	/// </summary>
	public partial class X10RemoteConfiguration : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Both properties read the application's static context on every access rather than
		/// caching it.
		/// </summary>
		public AppContext AppContext => App.AppContext;
		public AppSettings AppSettings => AppContext.AppSettings;

		public event PropertyChangedEventHandler PropertyChanged;
		protected void Notify(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

		#region Dependency Properties

		public static readonly DependencyProperty X10CommandProcessorProperty = DependencyProperty.Register("X10CommandProcessor", typeof(X10CommandProcessor), typeof(X10RemoteConfiguration), new UIPropertyMetadata(null, X10CommandProcessorChanged));
		[Description("Remote transmitter to display."), Category("X10RemoteControlConfiguration"), DefaultValue(null)]
		public X10CommandProcessor X10CommandProcessor
		{
			get { return (X10CommandProcessor)GetValue(X10CommandProcessorProperty); }
			set { SetValue(X10CommandProcessorProperty, value); }
		}

		private static void X10CommandProcessorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var thisControl = (X10RemoteConfiguration)d;
			if (thisControl is not null)
			{
				thisControl.Notify("X10CommandProcessor");
			}
		}

		public static readonly DependencyProperty X10ComparatorProcessorProperty = DependencyProperty.Register("X10ComparatorProcessor", typeof(X10CommandProcessor), typeof(X10RemoteConfiguration), new UIPropertyMetadata(null, X10ComparatorProcessorChanged));
		[Description("Remote transmitter to display."), Category("X10RemoteControlConfiguration"), DefaultValue(null)]
		public X10CommandProcessor X10ComparatorProcessor
		{
			get { return (X10CommandProcessor)GetValue(X10ComparatorProcessorProperty); }
			set { SetValue(X10ComparatorProcessorProperty, value); }
		}

		private static void X10ComparatorProcessorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var thisControl = (X10RemoteConfiguration)d;
			if (thisControl is not null)
			{
				thisControl.Notify("X10ComparatorProcessor");
			}
		}

		public static readonly DependencyProperty IsUnchangeableProperty = DependencyProperty.Register("IsUnchangeable", typeof(bool), typeof(X10RemoteConfiguration), new UIPropertyMetadata(false, null));
		[Description("Can settings be modified."), Category("RemoteControlConfiguration"), DefaultValue(false)]
		public bool IsUnchangeable
		{
			get { return (bool)GetValue(IsUnchangeableProperty); }
			set { SetValue(IsUnchangeableProperty, value); }
		}
		#endregion
		// Event for user control comboboxes, checkboxes etc changing
		// This event is used to indicate when the user has modified the label or transmit destination or has discarded changes.
		public event EventHandler SettingsChanged;

		public OperationCommand MovePlayFromBookmarkCommand { get; private set; }

		public OperationCommand PrintLayoutInsertCommand { get; private set; }

		public X10RemoteConfiguration()
		{
			InitializeComponent();

			// The "o => true" predicate means neither command is ever disabled.
			MovePlayFromBookmarkCommand = new OperationCommand(MovePlayFromBookmark, o => true);
			PrintLayoutInsertCommand = new OperationCommand(PrintLayoutInsert, o => true);
		}

		private void CustomComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A fresh EventArgs is sent rather than the selection details, so listeners learn only
			// that something changed.
			SettingsChanged?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// Expects the displayed processor to have its dance master code set, and both
		/// X10CommandProcessor and X10ComparatorProcessor to be non-null, since both are
		/// dereferenced below.
		/// </summary>
		private void MovePlayFromBookmark(object source)
		{
			Utility.Assert(X10CommandProcessor.IsDanceMasterCodeSet);

			// Flip the Play from bookmark flag
			AppSettings.RemotePlayFromBookmarkOnB6 = !AppSettings.RemotePlayFromBookmarkOnB6;

			// Update all the cached settings in all the processors
			foreach (var remoteProcessor in AppContext.RemoteProcessorList)
			{
				// The displayed processor is skipped here because it is swapped explicitly after
				// the loop, giving it exactly one swap per toggle; processors without the code set
				// are left alone.
				if (remoteProcessor.IsDanceMasterCodeSet && (remoteProcessor != X10CommandProcessor))
				{
					remoteProcessor.SwapBinding(RemoteButton.A4, RemoteButton.B6);
				}
			}
			// The comparator and the displayed processor are updated last so the view reflects the
			// flipped setting.
			X10ComparatorProcessor.SwapBinding(RemoteButton.A4, RemoteButton.B6);
			X10CommandProcessor.SwapBinding(RemoteButton.A4, RemoteButton.B6);
		}

		private void PrintLayoutInsert(object source)
		{
			// The window is shown modelessly with the current processor, so this method returns
			// immediately.
			var printWindow = new PrintHR12ALayoutInsertWindow(X10CommandProcessor);
			printWindow.Show();
		}
	}
}
