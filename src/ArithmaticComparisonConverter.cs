/*
 * Turns a bound int into a bool by comparing it with a number written in the converter parameter,
 * such as ">= 10" or "!=3". The parameter is stripped of spaces, its leading operator is read into
 * Operator and the rest is parsed as the right-hand operand. Any failure along the way yields
 * false instead of an error.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DanceWizard
{
  public class ArithmaticComparisonConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        string par = ((string)parameter).Replace(" ", "");

        Operator theOperator = Operator.Invalid;
        int idx = 0;
        // The second character is checked after each leading symbol, so ">=5" becomes
        // GreaterThanOrEqual with idx 2 rather than GreaterThan with operand "=5". A parameter
        // with no recognised operator, such as "5", stays Invalid with idx 0.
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

        // Only a boxed int unboxes here; a long, a double or null throws, and the catch turns that
        // into false.
        int val1 = (int)value;

        int val2;
        // Parsing from idx skips the operator, so "<=12" parses "12". Text that does not parse,
        // such as "=5", falls through to false.
        if (Int32.TryParse(par.Substring(idx), out val2))
        {
          switch (theOperator)
          {
            case Operator.Invalid:
              return false;
            case Operator.Equal:
              return val1 == val2;
            case Operator.NotEqual:
              return val1 != val2;
            case Operator.GreaterThan:
              return val1 > val2;
            case Operator.GreaterThanOrEqual:
              return val1 >= val2;
            case Operator.LessThan:
              return val1 < val2;
            case Operator.LessThanOrEqual:
              return val1 <= val2;
          }
        }
      }
      catch { }
      // Also reached after any exception, including a one-character parameter like ">" where
      // reading par[1] is out of range.
      return false;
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
