/*
 * Uses the same parsing and comparison as the bool version, but maps the outcome to Visibility so
 * that an element shows only when a bound int meets the parameter's condition, for example "<3".
 * The result is collected in rc and turned into Visible or Collapsed at the end, and errors give
 * Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DanceWizard
{
  public class ArithmaticComparisonVisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        string par = ((string)parameter).Replace(" ", "");

        Operator theOperator = Operator.Invalid;
        int idx = 0;
        // rc starts false, so an operand that fails to parse or an Invalid operator ends up
        // Collapsed instead of returning early.
        bool rc = false;
        if ((par[0] == '=') && (par[1] == '='))
        { theOperator = Operator.Equal; idx = 2; }
        else if ((par[0] == '!') && (par[1] == '='))
        { theOperator = Operator.NotEqual; idx = 2; }
        else if (par[0] == '>')
        {
          if (par[1] == '=')
          { theOperator = Operator.GreaterThanOrEqual; idx = 2; }
          else
          { theOperator = Operator.GreaterThan; idx = 1; }
        }
        else if (par[0] == '<')
        {
          if (par[1] == '=')
          { theOperator = Operator.LessThanOrEqual; idx = 2; }
          else
          { theOperator = Operator.LessThan; idx = 1; }
        }

        // value must be a boxed int; any other type throws and is caught below.
        int val1 = (int)value;

        int val2;
        if (Int32.TryParse(par.Substring(idx), out val2))
        {
          switch (theOperator)
          {
            case Operator.Invalid:
              rc = false;
              break;
            case Operator.Equal:
              rc = val1 == val2;
              break;
            case Operator.NotEqual:
              rc = val1 != val2;
              break;
            case Operator.GreaterThan:
              rc = val1 > val2;
              break;
            case Operator.GreaterThanOrEqual:
              rc = val1 >= val2;
              break;
            case Operator.LessThan:
              rc = val1 < val2;
              break;
            case Operator.LessThanOrEqual:
              rc = val1 <= val2;
              break;
          }
        }

        // Collapsed rather than Hidden is used for false, so the element also gives up its layout
        // space.
        return rc ? Visibility.Visible : Visibility.Collapsed;
      }
      catch { }
      // Catches errors such as a null parameter, or a one-character parameter like ">" where
      // reading par[1] throws.
      return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    #region Class Helper Types

    private enum Operator
    {
      Invalid,
      Equal,
      NotEqual,
      GreaterThan,
      GreaterThanOrEqual,
      LessThan,
      LessThanOrEqual,
    }

    #endregion Class Helper Types
  }
}
