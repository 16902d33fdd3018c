/*
 * Reports whether a bound Category is something other than the application's EmptyCategory.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DanceWizard
{
  public class CategoryIsValidConverter : IValueConverter
  {
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
      if (value is Category)
      {
        // Without an AppContext there is nothing to compare against, so every Category counts as
        // valid.
        if (App.AppContext != null)
        {
          Category category = value as Category;
          return (category != App.AppContext.EmptyCategory);
        }
        else
        {
          return true;
        }
      }
      else
      {
        // Null and any non-Category value throw here, because the is-check fails for them.
        throw new NotImplementedException();
      }
    }

    public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
