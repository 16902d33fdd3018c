/*
 * Renders a HistoryVector64 as a 52-character text strip for one-way WPF bindings.
 */
using DanceWizard;
using System;
using System.Windows.Data;

namespace DanceWizard.Converters
{
    public class DanceHistoryDisplayConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string output = "";

            if (value is HistoryVector64)
            {
                HistoryVector64 vec = (HistoryVector64)value;
                // Reads positions 0 through 51 only, writing '^' when set and '_' otherwise; e.g.
                // only 0 and 2 set gives "^_^" plus 49 underscores.
                for (int i = 0; i < 52; i++)
                    if (vec.IsSet(i))
                        output += "^";
                    else
                        output += "_";
            }

            // Any other value, including null, yields an empty string.
            return output;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
