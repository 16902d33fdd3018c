/*
 * Compares the first two bound values, which must be of the same IComparable type, using the
 * operator named by the parameter: eq, ne, lt, le, gt or ge. Letter case and spaces in the
 * parameter are ignored. Mismatched types, an unknown operator or any exception yield false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DanceWizard
{
  public class ValueComparisonConverter : IMultiValueConverter
  {
		public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				string par = ((string)parameter).Replace(" ", "");
				// Values beyond the first two are ignored. Fewer than two values, or a null first
				// or second value, throws and is caught.
				if (value[0].GetType() == value[1].GetType())
				{
          if (typeof(IComparable).IsAssignableFrom(value[0].GetType()))
          {
            IComparable val1 = value[0] as IComparable;
						IComparable val2 = value[1] as IComparable;
						
            // The sign of CompareTo decides every case: with 5 and 8 the result is negative, so
            // "lt", "le" and "ne" give true.
            int result = val1.CompareTo(val2);
            switch (par.ToLower())
            {
              case "eq":
                return result == 0;
              case "ne":
                return result != 0;
              case "lt":
                return result < 0;
              case "le":
                return result <= 0;
              case "gt":
                return result > 0;
              case "ge":
                return result >= 0;
              default:
                return false;
            }
          }
				}
			}
			catch {}
			return false;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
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
