/*
 * Turns a WPF Color into a SolidColorBrush with the same ARGB channels for binding, and
 * ConvertBack reads the brush's color back. Any other value type fails the cast and throws.
 */
using DanceWizard;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace DanceWizard.Converters
{
    [ValueConversion(typeof(System.Windows.Media.Color), typeof(System.Windows.Media.SolidColorBrush))]
    class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = (Color)value;
            return new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var brush = (SolidColorBrush)value;
            return Color.FromArgb(brush.Color.A, brush.Color.R, brush.Color.G, brush.Color.B);
        }
    }
}
