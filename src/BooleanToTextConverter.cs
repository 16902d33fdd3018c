/*
 * Maps a bound bool to one of two configurable strings, and Negate swaps which string goes with
 * true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DanceWizard
{
  public class BooleanToTextConverter : IValueConverter
  {
    /// <summary>
    /// When set, true shows FalseText and false shows TrueText.
    /// </summary>
    public bool Negate { get; set; }
    public string TrueText { get; set; }
    public string FalseText { get; set; }

    public BooleanToTextConverter()
    {
      this.Negate = false;
      this.TrueText = "True";
      this.FalseText = "False";
    }

    #region IValueConverter methods

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (this.Negate)
      {
        // The cast needs a boxed bool; null or any other type throws, because there is no fallback
        // text.
        return (((bool)value) ? this.FalseText : this.TrueText);
      }
      return (((bool)value) ? this.TrueText : this.FalseText);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Only one-way bindings are supported.
      throw new NotSupportedException();
    }

    #endregion IValueConverter methods
  }
}
