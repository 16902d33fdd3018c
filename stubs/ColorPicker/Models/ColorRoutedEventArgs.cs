// Stand-in for PixiEditor's ColorPicker package (not served): the event arguments of
// SquarePicker.ColorChanged, carrying the chosen colour.
using System.Windows;
using System.Windows.Media;

namespace ColorPicker.Models
{
    public class ColorRoutedEventArgs : RoutedEventArgs
    {
        public ColorRoutedEventArgs(RoutedEvent routedEvent, Color color) : base(routedEvent)
        {
            Color = color;
        }

        public Color Color { get; }
    }
}
