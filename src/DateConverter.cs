/*
 * Formats a bound DateTime as text. The parameter is used as a format string when one is given,
 * and the short date pattern is used otherwise.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DanceWizard
{
  [ValueConversion(typeof(DateTime), typeof(String))]
  public class DateConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if ((value != null) && (value is DateTime))
      {
        DateTime date = (DateTime)value;
        // Zero ticks is DateTime.MinValue, the default of an unset date, and it is shown as an
        // empty string instead of a date.
        if (date.Ticks > 0)
        {
          if ((parameter != null) && (parameter is String))
          {
            String dateFormat = (String)parameter;
            // Formatting uses the current thread culture, not the culture argument passed to
            // Convert.
            return date.ToString(dateFormat);
          }
          else
          {
            return date.ToShortDateString();
          }
        }
      }
      return "";
    }

    public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
