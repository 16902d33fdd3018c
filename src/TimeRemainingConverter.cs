/*
 * Renders a TimeSpan as readable text of hours, minutes and, when under five minutes remain past
 * the hour, seconds, joined with commas. Each unit is removed from a working copy after it is
 * written, so the next unit counts only what is left. Input that is not a TimeSpan gives null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DanceWizard
{
  public class TimeRemainingConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is TimeSpan)
      {
        TimeSpan timeRemaining = (TimeSpan)value;
        TimeSpan timeRemainingRemaining = timeRemaining;
        String output = "";
        // Whole hours are truncated, not rounded, so 2:59:00 gives "2 hours".
        if (timeRemainingRemaining.TotalHours >= 2.0)
        {
          output = String.Format("{0} hours", (int)timeRemaining.TotalHours);
        }
        else if (timeRemainingRemaining.TotalHours >= 1.0)
        {
          output = "1 hour";
        }
        // Removes the whole hours so that minutes count only the remainder; for example, 1:04:30
        // leaves 0:04:30, which adds ", 4 minutes".
        timeRemainingRemaining -= new TimeSpan((int)timeRemainingRemaining.TotalHours, 0, 0);
        if (timeRemainingRemaining.TotalMinutes >= 2.0)
        {
          if (output != "")
          {
            output += String.Format(", {0} minutes", (int)timeRemainingRemaining.TotalMinutes);
          }
          else
          {
            output += String.Format("{0} minutes", (int)timeRemainingRemaining.TotalMinutes);
          }
        }
        else if (timeRemainingRemaining.TotalMinutes >= 1.0)
        {
          if (output != "")
          {
            output += ", 1 minute";
          }
          else
          {
            output += "1 minute";
          }
        }
        // Seconds are added only when under five minutes remain past the hour, so 1:04:30 ends as
        // "1 hour, 4 minutes, 30 seconds" while 0:30:15 stops at "30 minutes".
        if (timeRemainingRemaining.TotalMinutes < 5)
        {
          timeRemainingRemaining -= new TimeSpan(0, (int)timeRemainingRemaining.TotalMinutes, 0);
          // The original span is checked for zero or less here, so TimeSpan.Zero gives "0 seconds"
          // and minus 30 seconds gives "-30 seconds".
          if (timeRemainingRemaining.TotalSeconds >= 2.0 || (timeRemaining.TotalSeconds <= 0))
          {
            if (output != "")
            {
              output += String.Format(", {0} seconds", (int)timeRemainingRemaining.TotalSeconds);
            }
            else
            {
              output += String.Format("{0} seconds", (int)timeRemainingRemaining.TotalSeconds);
            }
          }
          else if (timeRemainingRemaining.TotalSeconds >= 1.0 || ((timeRemaining.TotalSeconds < 1) && (timeRemaining.TotalSeconds > 0)))
          {
            if (output != "")
            {
              output += ", 1 second";
            }
            else
            {
              output += "1 second";
            }
          }
        }
        return output;
      }
      return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
