/*
 * Wraps a color picker in a user control that exposes the chosen color as a bindable
 * System.Drawing.Color and shows it through a WPF DisplayColor. Picker events write the Color
 * property, and its change callback converts the value to DisplayColor; outside bindings that set
 * Color go through the same callback. The ARGB channels are copied byte for byte in both
 * directions.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using System.Drawing;
using ColorPicker.Models;

namespace DanceWizard.Controls
{
    public partial class PopupColorPicker : UserControl, INotifyPropertyChanged
    {
        // Public method for Notify users of changes
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public System.Drawing.Color Color {
            get { return (System.Drawing.Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// By default the property binds two-way and pushes each change to the source, so a plain
        /// binding in markup receives picks without extra settings; the default value is black.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
        DependencyProperty.Register("Color", typeof(System.Drawing.Color), typeof(PopupColorPicker),
            new FrameworkPropertyMetadata(System.Drawing.Color.Black, new PropertyChangedCallback(Color_PropertyChanged)) { BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged});

        [Description("Color."), Category("PopupColorPicker"), DefaultValue(null)]
        private static void Color_PropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PopupColorPicker dp = (PopupColorPicker)o;
            dp.SetDisplayColor((System.Drawing.Color)e.NewValue);
        }

        public System.Windows.Media.Color DisplayColor {
            get { return __DisplayColor; }
            set { __DisplayColor = value; Notify("DisplayColor"); }
        }

        private System.Windows.Media.Color __DisplayColor;

        /// <summary>
        /// Writes the field directly and raises the notice itself, so the conversion bypasses the
        /// DisplayColor setter.
        /// </summary>
        private void SetDisplayColor(System.Drawing.Color color)
        {
            __DisplayColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
            Notify("DisplayColor");
        }

        public PopupColorPicker()
        {
            InitializeComponent();
        }
        private void SquarePicker_ColorChanged(object sender, RoutedEventArgs e)
        {
            ColorRoutedEventArgs args = e as ColorRoutedEventArgs;

            if (args != null)
            {
                DisplayColor = args.Color;
                // Setting Color here runs Color_PropertyChanged, which recomputes the same
                // DisplayColor and raises its change notice a second time.
                SetValue(ColorProperty, System.Drawing.Color.FromArgb(__DisplayColor.A, __DisplayColor.R, __DisplayColor.G, __DisplayColor.B));
            }
        }
    }
}
