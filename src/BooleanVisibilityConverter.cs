/*
 * Maps a bound bool to one of two configurable Visibility values. The defaults are Visible for
 * true and Collapsed for false, and Negate swaps the pair.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DanceWizard
{
  public class BooleanVisibilityConverter : IValueConverter
  {
    public bool Negate { get; set; }
    /// <summary>
    /// Settable from markup; for example, setting FalseVisibility to Hidden keeps the element's
    /// layout space when it is not shown.
    /// </summary>
    public Visibility TrueVisibility { get; set; }
    public Visibility FalseVisibility { get; set; }

    public BooleanVisibilityConverter()
    {
      this.Negate = false;
      this.TrueVisibility = Visibility.Visible;
      this.FalseVisibility = Visibility.Collapsed;
    }

    #region IValueConverter methods

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (this.Negate)
      {
        // The cast needs a boxed bool; null or another type throws instead of choosing a
        // visibility.
        return (((bool)value) ? this.FalseVisibility : this.TrueVisibility);
      }
      return (((bool)value) ? this.TrueVisibility : this.FalseVisibility);
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    #endregion IValueConverter methods
  }
}
