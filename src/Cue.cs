/*
 * A Cue records one cue command's span within a CustomRichTextBox, along with its text, measure
 * count, time stamp and playback state, and it recolors that span when the state changes.
 * SetCueState stores the new state and, if highlighting is enabled, calls SetCueHighlighting. That
 * method picks a color from AppSettings for the state, or for future cues reapplies the saved
 * TextColorList runs. The time stamp starts at Int32.MaxValue milliseconds as an unset marker, and
 * every assignment raises PropertyChanged. The class also serves as a Serilog destructuring
 * policy, adding offsets and colors only when cue-card tracing is on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Windows;

using Serilog;
using Serilog.Events;
using Serilog.Core;

using DanceWizard.Controls;

namespace DanceWizard
{
  public class Cue : INotifyPropertyChanged, IDestructuringPolicy
  {
    public event PropertyChangedEventHandler PropertyChanged;

    protected void Notify(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #region AppContext
    private AppContext AppContext { get { return App.AppContext; } }
    private AppSettings AppSettings { get { return AppContext.AppSettings; } }
    #endregion AppContext

    #region pre-existing CustomRichTextBox properties
    CustomRichTextBox               RichTextBox;
    public      int                 StartOffset;                    // Corresponds to origin of the cue command within the RichTextBox
    public      int                 Length;                         // Number of characters in the cue command
    public      int                 CueListIndex;
    public      int                 MeasureCount;
    public      string              Text;
    #endregion pre-existing CustomRichTextBox properties

    #region TimeStamps
    TimeSpan                        __TimeStamp;

    public TimeSpan TimeStamp
    {
      get
      {
        return __TimeStamp;
      }
      // Raises PropertyChanged on every assignment, even when the value is unchanged, including
      // the assignment in the constructor.
      set
      {
        __TimeStamp = value;
        Notify("TimeStamp");
      }
    }

    // Note: TextColor index items below are 0-based
    CueState                        CueState;
    public List<TextColor>          TextColorList;

    #endregion TimeStamps

    /// <summary>
    /// Only the Int32.MaxValue-millisecond marker set by the constructor counts as invalid, so a
    /// zero time stamp is valid.
    /// </summary>
    public bool TimeStampIsValid()
    {
      return (TimeStamp.TotalMilliseconds != Int32.MaxValue);
    }

    public Cue()
    {
      RichTextBox            = null;
      StartOffset            = 0;
      Length                 = 0;
      CueListIndex           = 0;
      MeasureCount           = 0;
      Text                   = "";
      CueState               = CueState.Future;
      TextColorList          = new List<TextColor>();

      // Assigned through the property, so this is the marker that TimeStampIsValid tests for.
      TimeStamp              = new TimeSpan(0, 0, 0, 0, Int32.MaxValue);
    }

    /// <summary>
    /// The copy gets its own TextColorList, but the TextColor entries and the RichTextBox are
    /// shared references, so changing an entry's fields affects both cues.
    /// </summary>
    public Cue(Cue cue) : this()
    {
      RichTextBox            = cue.RichTextBox;
      StartOffset            = cue.StartOffset;
      Length                 = cue.Length;
      CueListIndex           = cue.CueListIndex;
      MeasureCount           = cue.MeasureCount;
      Text                   = cue.Text;
      TimeStamp              = cue.TimeStamp;
      CueState               = cue.CueState;
      TextColorList          = new List<TextColor>(cue.TextColorList);
    }

    /// <summary>
    /// Every other field keeps the default from the parameterless constructor, including the
    /// invalid time stamp and the Future state.
    /// </summary>
    public Cue(CustomRichTextBox richTextBox, int startOffset) : this()
    {
      RichTextBox = richTextBox;
      StartOffset = startOffset;
    }
 
  #region IDestructuringPolicy
    /// <summary>
    /// Builds the log structure from the value passed in, not from this instance, and returns false
    /// for anything that is not a Cue so Serilog can fall back to other handling.
    /// </summary>
    public bool TryDestructure
    (
      Object value,
      ILogEventPropertyValueFactory propertyValueFactory,
      out LogEventPropertyValue result
    )
    {
      if (!(value is Cue cue))
      {
        result = null;
        return false;
      }
      else
      {
        var properties = new List<LogEventProperty>(50);
        properties.Add(new LogEventProperty("CueListIndex",   propertyValueFactory.CreatePropertyValue(cue.CueListIndex)));
        if (AppSettings.TraceCueCardProcessing)
        {
          properties.Add(new LogEventProperty("StartOffset", propertyValueFactory.CreatePropertyValue(cue.StartOffset)));
          properties.Add(new LogEventProperty("Length",      propertyValueFactory.CreatePropertyValue(cue.Length)));
        }
        properties.Add(new LogEventProperty("MeasureCount",   propertyValueFactory.CreatePropertyValue(cue.MeasureCount)));
        properties.Add(new LogEventProperty("TimeStamp",      propertyValueFactory.CreatePropertyValue(cue.TimeStamp)));
        // Logs the whitespace-flattened form from ToString rather than the raw Text.
        properties.Add(new LogEventProperty("Text",           propertyValueFactory.CreatePropertyValue(cue.ToString())));
        if (AppSettings.TraceCueCardProcessing)
        {
          properties.Add(new LogEventProperty("TextColorList", propertyValueFactory.CreatePropertyValue(cue.TextColorList)));
        }
        result = new StructureValue(properties);
        return true;
      }
    }
  #endregion

    public void SetCueState(CueState state, bool highlightEnabled)
    {
      // Nothing happens when the state is unchanged, so highlighting is not reapplied. When
      // highlightEnabled is false, the state changes without any recoloring.
      if (CueState != state)
      {
        if (AppSettings.TraceCueCardProcessing)
        {
          // Logged before the assignment, so OldState still holds the previous state.
          Log.Verbose("Cue[{@Cue}]: {$OldState} ==> {$NewState}", this, CueState, state);
        }
        CueState = state;
        if (highlightEnabled)
        {
          SetCueHighlighting(highlightEnabled);
        }
      }
    }

    /// <summary>
    /// Does nothing for cues built without a text box. With highlighting disabled, the cue is
    /// painted as a future cue whatever its state.
    /// </summary>
    public void SetCueHighlighting(bool highlightEnabled)
    {
      if (RichTextBox != null)
      {
        if (highlightEnabled)
        {
          switch (CueState)
          {
            case CueState.Past:
              SetForegroundColor(AppSettings.CueCardPastCueColor);
              break;
            case CueState.Current:
              SetForegroundColor(AppSettings.CueCardCurrentCueColor);
              break;
            case CueState.Leadin:
              SetForegroundColor(AppSettings.CueCardLeadinCueColor);
              break;
            case CueState.Future:
            default:
              // A single future color is used when there are no saved runs or when
              // DisplayCueTextInBlack is set. Otherwise each saved run gets its own color back.
              if ((TextColorList.Count == 0) || AppSettings.DisplayCueTextInBlack)
              {
                SetForegroundColor(AppSettings.CueCardFutureCueColor);
              }
              else
              {
                SetForegroundColor(TextColorList);
              }
              break;
          }
        }
        else
        {
          if ((TextColorList.Count == 0) || AppSettings.DisplayCueTextInBlack)
          {
            SetForegroundColor(AppSettings.CueCardFutureCueColor);
          }
          else
          {
            SetForegroundColor(TextColorList);
          }
        }
      }
    }

    private void SetForegroundColor(Color color)
    {
      if (RichTextBox != null)
      {
        RichTextBox.SetTextColor(StartOffset, Length, color);
      }
    }

    /// <summary>
    /// Passes each run's Offset to SetTextColor unchanged, unlike the single-color overload, which
    /// uses StartOffset and Length.
    /// </summary>
    private void SetForegroundColor(List<TextColor> colorList)
    {
      if (RichTextBox != null)
      {
        foreach (TextColor textColor in colorList)
        {
          RichTextBox.SetTextColor(textColor.Offset, textColor.Length, textColor.Color);
        }
      }
    }

    /// <summary>
    /// Trims the ends, then turns interior newlines and tabs into spaces. For example, "  A\tB\n"
    /// becomes "A B". Interior carriage returns are kept.
    /// </summary>
    public override string ToString()
    {
      return Text.Trim().Trim(new char[] { ' ', '\t', '\n', '\r' }).Replace('\n', ' ').Replace('\t', ' ');
    }
  }
}
