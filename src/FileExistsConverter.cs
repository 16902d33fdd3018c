/*
 * Builds a path from the bound values and reports whether a file exists there. The answer is
 * shaped to the binding's target type: a bool, the path itself or a Visibility.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;

namespace DanceWizard
{
  public class FileExistsConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      string retVal = "";
      foreach (var value in values)
      {
        // Non-string and blank values are skipped, and the rest are joined in order with
        // Path.Combine, so "C:\Music" and "song.mp3" give "C:\Music\song.mp3". A rooted later
        // segment replaces whatever came before it.
        if (value is string)
        {
          string seg = value as string;
          if (!String.IsNullOrWhiteSpace(seg))
          {
            retVal = Path.Combine(retVal, seg);
          }
        }
      }

      if (targetType == typeof(bool))
      {
        return File.Exists(retVal);
      }
      else if (targetType == typeof(string))
      {
        // Gives null instead of the path when no file is there, so a missing file produces no
        // text.
        return File.Exists(retVal) ? retVal : null;
      }
      else if (targetType == typeof(Visibility))
      {
        return File.Exists(retVal) ? Visibility.Visible : Visibility.Collapsed;
      }

      // Any other target type gets the plain bool.
      return File.Exists(retVal);
    }

    public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
