/*
 * Models one remote-control command as an id, a trimmed name and the text inserted into cues, and
 * lets commands be sorted and logged. Commands sort by Id, then by Name, and Serilog destructuring
 * reduces them to those two values.
 */
namespace DanceWizard.RemoteControl
{
  #region Imports
  using System;
  using System.Linq;
  using Serilog;
  #endregion Imports

  public class RemoteCommand : Serilog.Core.IDestructuringPolicy, IComparable
  {
    #region Properties and Fields
    public RemoteCommandId Id { get; private set; }

    public string Name { get; set; }

    // The PrintableInsertText field is used to generate a MusicXtra cue.  The normal values for this
    // field are the same value as the Name field with exceptions for unprintable command ids
    // like Up/Down and Unassigned.
    public string PrintableInsertText { get; set; }
    #endregion Properties and Fields

    #region Constructors    
    /// <summary>
    /// A default command is unassigned with empty strings, so neither text property starts out
    /// null.
    /// </summary>
    public RemoteCommand()
    {
      Id = RemoteCommandId.NotAssigned;
      Name = "";
      PrintableInsertText = "";
    }

    /// <summary>
    /// The name must be non-null because it is trimmed; when printableInsertText is omitted the
    /// trimmed Name is reused, e.g. name " Up " gives both values "Up".
    /// </summary>
    public RemoteCommand(RemoteCommandId id, string name, string printableInsertText = null)
      : this()
    {
      Id = id;
      Name = name.Trim();

      if (null != printableInsertText)
      {
        PrintableInsertText = printableInsertText.Trim();
      }
      else
      {
        PrintableInsertText = Name;
      }

      // Only valid of zero or one whitespace characters.
      Utility.Assert(PrintableInsertText.Where(c => char.IsWhiteSpace(c)).Count() <= 1);
    }
    #endregion Constructors

    #region IComparable Support
    /// <summary>
    /// Any object that is not a RemoteCommand, including null, yields 1 so this command sorts after
    /// it; equal Id and Name give 0.
    /// </summary>
    public int CompareTo(object obj)
    {
      if (obj is RemoteCommand other)
      {
        if (Id != other.Id)
          return Id.CompareTo(other.Id);
        else if (Name != other.Name)
          return Name.CompareTo(other.Name);

        return 0;
      }

      return 1;
    }
    #endregion IComparable Support

    #region Destructuring
    /// <summary>
    /// Returns false for anything that is not a RemoteCommand so other destructuring applies;
    /// PrintableInsertText is left out of the logged structure.
    /// </summary>
    public bool TryDestructure(object value, Serilog.Core.ILogEventPropertyValueFactory propertyValueFactory, out Serilog.Events.LogEventPropertyValue result)
    {
      RemoteCommand command = value as RemoteCommand;
      if (null == command)
      {
        result = null;
        return false;
      }

      var properties = new System.Collections.Generic.List<Serilog.Events.LogEventProperty>(50);

      properties.Add(new Serilog.Events.LogEventProperty("Id", propertyValueFactory.CreatePropertyValue(command.Id)));
      properties.Add(new Serilog.Events.LogEventProperty("Name", propertyValueFactory.CreatePropertyValue(command.Name)));

      result = new Serilog.Events.StructureValue(properties);
      return true;
    }
    #endregion Destructuring
  }
}
