/*
 * Converts between Category objects and their names for WPF bindings. Convert shows a category's
 * name or passes text through. ConvertBack matches edited text against the category list in
 * App.AppContext and falls back to a new Category for unknown text.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DanceWizard
{
  public class CategoryConverter : IValueConverter
  {
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
      if (value is Category)
      {
        Category category = value as Category;
        return category.Name as Object;
      }
      else if (value is String)
      {
        return value as Object;
      }
      return null;
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
      // Without an AppContext, every input converts back to null.
      if (App.AppContext != null)
      {
        if (value is String)
        {
          String text = value as String;
          if (String.IsNullOrWhiteSpace(text))
          {
            return App.AppContext.EmptyCategory;
          }
          foreach (Category category in App.AppContext.CategoryList)
          {
            // The match ignores case and any spaces around the typed text, so " waltz " finds
            // "Waltz"; the stored name is not trimmed.
            if (category.Name.ToLower() == text.Trim().ToLower())
            {
              return category as Object;
            }
          }
          // Unmatched text becomes a new Category with Category.NewCategoryId and the untrimmed
          // text.
          return new Category(Category.NewCategoryId, text) as Object;
        }
        else if (value is Category)
        {
          Category category = value as Category;
          return category as Object;
        }
        else if (value == null)
        {
          return App.AppContext.EmptyCategory;
        }
      }
      return null;
    }
  }
}
