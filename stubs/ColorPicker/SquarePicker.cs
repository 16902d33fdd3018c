// Stand-in for PixiEditor's ColorPicker package (not served), in its plainest working form:
// a picker of red, green and blue sliders over a swatch of the chosen colour, whose ColorChanged
// event carries the chosen Color in a ColorPicker.Models.ColorRoutedEventArgs.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ColorPicker.Models;

namespace ColorPicker
{
    public class SquarePicker : UserControl
    {
        public static readonly RoutedEvent ColorChangedEvent =
            EventManager.RegisterRoutedEvent("ColorChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SquarePicker));

        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(SquarePicker),
                new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedColor_Changed));

        private readonly Slider red = new Slider();
        private readonly Slider green = new Slider();
        private readonly Slider blue = new Slider();
        private readonly Rectangle swatch = new Rectangle { Height = 24, Stroke = Brushes.Gray };
        private bool updating;

        public SquarePicker()
        {
            StackPanel panel = new StackPanel { MinWidth = 160 };
            panel.Children.Add(swatch);
            foreach (Slider slider in new[] { red, green, blue })
            {
                slider.Minimum = 0;
                slider.Maximum = 255;
                slider.ValueChanged += Slider_ValueChanged;
                panel.Children.Add(slider);
            }
            Content = panel;
            ShowColor(SelectedColor);
        }

        public event RoutedEventHandler ColorChanged
        {
            add { AddHandler(ColorChangedEvent, value); }
            remove { RemoveHandler(ColorChangedEvent, value); }
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        private static void SelectedColor_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SquarePicker picker = (SquarePicker)o;
            picker.ShowColor((Color)e.NewValue);
            picker.RaiseEvent(new ColorRoutedEventArgs(ColorChangedEvent, (Color)e.NewValue));
        }

        private void ShowColor(Color color)
        {
            updating = true;
            red.Value = color.R;
            green.Value = color.G;
            blue.Value = color.B;
            swatch.Fill = new SolidColorBrush(color);
            updating = false;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!updating)
            {
                // Each slider move rebuilds the colour with Color.FromRgb, so its alpha becomes
                // 255 and any alpha given through SelectedColor is dropped; the package's picker
                // chooses hue, saturation and value on a square instead of using RGB sliders.
                SelectedColor = Color.FromRgb((byte)red.Value, (byte)green.Value, (byte)blue.Value);
            }
        }
    }
}
