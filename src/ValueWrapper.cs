/*
 * Wraps one object in a dependency property so XAML bindings can read and update a single changing
 * value, such as status-bar text. It defaults to null.
 */
using System.Windows;

namespace DanceWizard
{
        // ValueWrapper allows updating a message in a status bar
        public class ValueWrapper : DependencyObject
        {
            public object Value
            {
                get { return GetValue(ValueProperty); }
                set { SetValue(ValueProperty, value); }
            }

            public static readonly DependencyProperty ValueProperty =
                DependencyProperty.Register("Value", typeof(object), typeof(ValueWrapper),
                    new FrameworkPropertyMetadata(null));
        }
}
