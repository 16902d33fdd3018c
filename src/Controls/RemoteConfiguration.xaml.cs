/*
 * Hosts remote-control settings for a generic RemoteCommandProcessor and a second "comparator"
 * processor, both supplied through dependency properties. When either dependency property changes,
 * the callback raises PropertyChanged and republishes the value as an X10CommandProcessor through
 * a plain CLR property. XAML bindings can therefore hand X10-specific views a typed processor. A
 * settings change reported to X10RemoteConfiguration_SettingsChanged is re-raised from this
 * control as SettingsChanged.
 */
using DanceWizard.RemoteControl;
using DanceWizard.RemoteControl.X10;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DanceWizard.Controls
{
	/// <summary>
	/// Interaction logic for RemoteConfiguration.xaml
	/// </summary>
	public partial class RemoteConfiguration : UserControl, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged for the given name; nothing happens when no handler is attached.
		/// </summary>
		protected void Notify(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

		#region Dependency Properties

		/// <summary>
		/// Defaults to null; RemoteCommandProcessorChanged runs only when the stored value actually
		/// changes.
		/// </summary>
		public static readonly DependencyProperty RemoteCommandProcessorProperty = DependencyProperty.Register("RemoteCommandProcessor", typeof(RemoteCommandProcessor), typeof(RemoteConfiguration), new UIPropertyMetadata(null, RemoteCommandProcessorChanged));
		[Description("Remote transmitter to display."), Category("RemoteControlConfiguration"), DefaultValue(null)]
		public RemoteCommandProcessor RemoteCommandProcessor
		{
			get { return (RemoteCommandProcessor)GetValue(RemoteCommandProcessorProperty); }
			set { SetValue(RemoteCommandProcessorProperty, value); }
		}

		/// <summary>
		/// Static callback shared by all instances, so the instance is recovered from d before
		/// updating its typed mirror.
		/// </summary>
		private static void RemoteCommandProcessorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var thisControl = (RemoteConfiguration)d;
			if (thisControl is not null)
			{
				thisControl.Notify("RemoteCommandProcessor");
				// The "as" cast yields null for a processor that is not an X10CommandProcessor, so
				// X10CommandProcessor becomes null instead of an exception being thrown.
				thisControl.X10CommandProcessor = thisControl.RemoteCommandProcessor as X10CommandProcessor;
			}
		}

		/// <summary>
		/// Same pattern as RemoteCommandProcessorProperty, but for the processor used for
		/// comparison.
		/// </summary>
		public static readonly DependencyProperty RemoteComparatorProcessorProperty = DependencyProperty.Register("RemoteComparatorProcessor", typeof(RemoteCommandProcessor), typeof(RemoteConfiguration), new UIPropertyMetadata(null, RemoteComparatorProcessorChanged));
		[Description("Remote transmitter to display."), Category("RemoteControlConfiguration"), DefaultValue(null)]
		public RemoteCommandProcessor RemoteComparatorProcessor
		{
			get { return (RemoteCommandProcessor)GetValue(RemoteComparatorProcessorProperty); }
			set { SetValue(RemoteComparatorProcessorProperty, value); }
		}

		private static void RemoteComparatorProcessorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var thisControl = (RemoteConfiguration)d;
			if (thisControl is not null)
			{
				thisControl.Notify("RemoteComparatorProcessor");
				// As above, a non-X10 comparator leaves X10ComparatorProcessor null.
				thisControl.X10ComparatorProcessor = thisControl.RemoteComparatorProcessor as X10CommandProcessor;
			}
		}

		/// <summary>
		/// Plain property kept in step by the change callbacks; its setter notifies on every
		/// assignment, even when the value is unchanged.
		/// </summary>
		public X10CommandProcessor X10CommandProcessor { get => __X10CommandProcessor; set { __X10CommandProcessor = value; Notify("X10CommandProcessor"); } }
		private X10CommandProcessor __X10CommandProcessor;

		public X10CommandProcessor X10ComparatorProcessor { get => __X10ComparatorProcessor; set { __X10ComparatorProcessor = value; Notify("X10ComparatorProcessor"); } }
		private X10CommandProcessor __X10ComparatorProcessor;

		/// <summary>
		/// No change callback, so only bindings observe this flag.
		/// </summary>
		public static readonly DependencyProperty IsUnchangeableProperty = DependencyProperty.Register("IsUnchangeable", typeof(bool), typeof(RemoteConfiguration), new UIPropertyMetadata(false, null));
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

		public RemoteConfiguration()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Re-raises with this control as sender, passing the original event arguments through
		/// unchanged.
		/// </summary>
		private void X10RemoteConfiguration_SettingsChanged(object sender, EventArgs e)
		{
			SettingsChanged?.Invoke(this, e);
		}
	}
}
