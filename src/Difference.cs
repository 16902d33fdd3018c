/*
 * Holds a named field with two differing values and gathers these in DifferenceList. The
 * differences window binds Key, Value1 and Value2 to its list columns. Difference also acts as a
 * Serilog destructuring policy, so logged differences appear as structured properties.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Serilog.Core;
using Serilog.Events;

namespace DanceWizard
{
  public class Difference : IDestructuringPolicy
  {
    public string Key { get; private set; }
    public Object Value1 { get; private set; }
    public Object Value2 { get; private set; }

    public Difference()
    {
      this.Key = null;
      this.Value1 = null;
      this.Value2 = null;
    }

    public Difference(string key, Object value1, Object value2)
    {
      this.Key = key;
      this.Value1 = value1;
      this.Value2 = value2;
    }

    /// <summary>
    /// Returns false for any other type so Serilog moves on to other policies; passing false for
    /// destructureObjects makes non-scalar values be captured through their ToString rather than
    /// expanded.
    /// </summary>
    public bool TryDestructure(Object value, ILogEventPropertyValueFactory propertyValueFactory, out LogEventPropertyValue result)
    {
      if (!(value is Difference diffValue))
      {
        result = null;
        return false;
      }

      var properties = new List<LogEventProperty>(50);

      properties.Add(new LogEventProperty("Key", propertyValueFactory.CreatePropertyValue(diffValue.Key, false)));
      properties.Add(new LogEventProperty("Value1", propertyValueFactory.CreatePropertyValue(diffValue.Value1, false)));
      properties.Add(new LogEventProperty("Value2", propertyValueFactory.CreatePropertyValue(diffValue.Value2, false)));

      result = new StructureValue(properties);
      return true;
    }

    #region To String
    /// <summary>
    /// Example: Key "Tempo", values 120 and 128 give "Field:      Tempo", then "    Value1: 120"
    /// and "    Value2: 128", each on its own line, with no trailing newline; a null value prints
    /// as empty.
    /// </summary>
    public override string ToString()
    {
      var result = new System.Text.StringBuilder("", 200);

      result.Append("Field:      " + this.Key + "\n");
      result.Append("    Value1: " + this.Value1?.ToString() + "\n");
      result.Append("    Value2: " + this.Value2?.ToString());

      return result.ToString();
    }
    #endregion
  }

  public class DifferenceList : List<Difference>
  {
    public DifferenceList()
    {
    }

    #region To String
    public override string ToString()
    {
      var result = new System.Text.StringBuilder("", 200);

      foreach (var diff in this)
      {
        // The newline is added only between entries, so an empty list yields an empty string and
        // no line ends with a stray break.
        if (result.Length > 0)
          result.Append("\n");
        result.Append(diff);
      }

      return result.ToString();
    }
    #endregion
  }
}
