/*
 * Holds one colored run of text, given as a color, a start offset and a length, and formats it for
 * Serilog logging and for display.
 */
using System.Collections.Generic;
using System.Drawing;

using Serilog.Core;
using Serilog.Events;

namespace DanceWizard
{
  public class TextColor : IDestructuringPolicy
  {
    public System.Drawing.Color Color;
    public int Offset;
    public int Length;

    public TextColor(System.Drawing.Color color, int offset, int length) : this()
    {
      Color  = color;
      Offset = offset;
      Length = length;
    }

    public TextColor()
    {
    }

    #region IDestructuringPolicy
    /// <summary>
    /// Returns false for values that are not a TextColor. Each field is logged as a plain scalar
    /// because destructuring is turned off.
    /// </summary>
    public bool TryDestructure(object value, ILogEventPropertyValueFactory propertyValueFactory, out LogEventPropertyValue result)
    {
      if (!(value is TextColor textColor))
      {
        result = null;
        return false;
      }
      else
      {
        var properties = new List<LogEventProperty>(5);
        properties.Add(new LogEventProperty("Color", propertyValueFactory.CreatePropertyValue(textColor.Color, false)));
        properties.Add(new LogEventProperty("Offset", propertyValueFactory.CreatePropertyValue(textColor.Offset, false)));
        properties.Add(new LogEventProperty("Length", propertyValueFactory.CreatePropertyValue(textColor.Length, false)));
        result = new StructureValue(properties);
        return true;
      }
    }
    #endregion

    /// <summary>
    /// The bracket shows an inclusive end index, Offset + Length - 1. For example, offset 10 with
    /// length 5 prints [10..14], and a zero length prints [10..9].
    /// </summary>
    public override string ToString()
    {
      return Color.ToString() + "[" + Offset.ToString() + ".." + (Offset + Length - 1).ToString() + "]";
    }
  }
}
