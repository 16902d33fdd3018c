/*
 * Converts a bound value to whether it equals the converter parameter. Going back, it writes the
 * parameter to the source only when the target becomes true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DanceWizard
{
  public class ComparisonConverter : IValueConverter
  {
    public bool Negate { get; set; }

    public ComparisonConverter()
    {
      Negate = false;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (this.Negate)
      {
        // Equality uses value.Equals, so the types must match: a boxed int 3 equals a parameter of
        // 3 but not the string "3". A null value yields null rather than false.
        return (value == null) ? (bool?)null : !value.Equals(parameter);
      }
      return (value == null) ? (bool?)null : value.Equals(parameter);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Any value other than true, including false and null, leaves the source unchanged through
      // Binding.DoNothing.
      return (value == null) || !value.Equals(true) ? System.Windows.Data.Binding.DoNothing : parameter;
    }
  }
}
