/*
 * Joins a list of figure names into comma-separated text for display and splits edited text back
 * into a list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace DanceWizard
{
  public class FiguresListConverter : IValueConverter
  {
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
      String figuresText = "";
      if (value is List<String>)
      {
        List<String> text = value as List<String>;
        foreach (String figure in text)
        {
          // The separator goes only between items, so ["A","B"] gives "A, B", and an empty or
          // non-list value gives "".
          if (figuresText != "")
          {
            figuresText += ", ";
          }
          figuresText += figure;
        }
      }
      return figuresText;
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
      List<String> figures = new List<String>();
      if (value is String)
      {
        String text = value as String;
        String[] words = text.Split(',');
        foreach (String word in words)
        {
          // Blank pieces are dropped, so "A,, B ," yields ["A","B"]; any non-string value throws
          // instead.
          if (word.Trim() != "")
          {
            figures.Add(word.Trim());
          }
        }
      }
      else
      {
        throw new NotImplementedException();
      }
      return figures;
    }
  }
}
