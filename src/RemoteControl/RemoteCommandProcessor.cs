/*
 * Models one remote-control code set as 18 button slots, each holding a RemoteCommand looked up
 * from AppContext.RemoteCommandsById. Instances come from CreateProcessor. A hardware-specific
 * subclass decodes raw input into a RemoteButton and calls CommandNotification, which resolves the
 * bound command and raises CommandReceived. Bindings start from a default layout in the
 * parameterless constructor and can be changed with BindCommand or SwapBinding. The class also
 * orders code sets, copies settings through Update, validates its name and supplies its own
 * Serilog log structure.
 */
namespace DanceWizard.RemoteControl
{
  #region Imports
  using System;
  using System.Linq;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.ComponentModel;
  using Serilog;
  #endregion Imports

  /// <summary>
  /// Acts as its own Serilog destructuring policy, so a processor logged with the @ operator is
  /// written as the structure built in Destructure.
  /// </summary>
  public class RemoteCommandProcessor : Serilog.Core.IDestructuringPolicy, INotifyPropertyChanged, IComparable
  {
    #region Property Notification
    public event PropertyChangedEventHandler PropertyChanged;

    protected void Notify(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion Property Notification

    #region Properties and Fields
    /// <summary>
    /// Every instance reads the same application-wide context, which holds both the command lookup
    /// table and the list of saved code sets.
    /// </summary>
    public DanceWizard.AppContext AppContext { get { return App.AppContext; } }

    /// <summary>
    /// Raised by CommandNotification once per accepted button press, carrying the resolved command
    /// and the button.
    /// </summary>
    public event EventHandler<RemoteCommandReceivedEventArgs> CommandReceived;

    /// <summary>
    /// The time and text of the previous received command, used by subclasses to drop repeated
    /// presses; seeded with the construction time and an empty string.
    /// </summary>
    protected DateTime LastReceiveTime;

    protected string LastReceivedCommand;

    public static int NewId { get { return -1; } }

    public static int DefaultRemoteCodeSetId { get { return 0; } }

    public bool IsDanceMasterCodeSet { get; private set; }

    public int Id { get; private set; }

    private string __Name;
    public string Name
    {
      get
      {
        return __Name;
      }

      set
      {
        __Name = value;
        Notify(nameof(Name));
        // IsValid depends on Name, so anything bound to IsValid must be refreshed whenever the
        // name changes.
        Notify(nameof(IsValid));
      }
    }

    /// <summary>
    /// Indexed by the button's integer value; each slot holds the RemoteCommand object itself, not
    /// just its id.
    /// </summary>
    private RemoteCommand[] __CommandBindings;
    public RemoteCommand[] CommandBindings
    {
      get
      {
        return __CommandBindings;
      }

      private set
      {
        __CommandBindings = value;
        Notify(nameof(CommandBindings));
      }
    }

    /// <summary>
    /// Builds a fresh dictionary on every read by asking GetCommandBinding for each of the 18
    /// buttons, so changing the returned dictionary does not change any binding.
    /// </summary>
    public Dictionary<RemoteButton, RemoteCommandId> CommandIdByButton
    {
      get
      {
        Dictionary<RemoteButton, RemoteCommandId> CommandIdByButton = new Dictionary<RemoteButton, RemoteCommandId>();

        CommandIdByButton[RemoteButton.A1] = GetCommandBinding(RemoteButton.A1);
        CommandIdByButton[RemoteButton.A2] = GetCommandBinding(RemoteButton.A2);
        CommandIdByButton[RemoteButton.A3] = GetCommandBinding(RemoteButton.A3);
        CommandIdByButton[RemoteButton.A4] = GetCommandBinding(RemoteButton.A4);
        CommandIdByButton[RemoteButton.A5] = GetCommandBinding(RemoteButton.A5);
        CommandIdByButton[RemoteButton.A6] = GetCommandBinding(RemoteButton.A6);
        CommandIdByButton[RemoteButton.A7] = GetCommandBinding(RemoteButton.A7);
        CommandIdByButton[RemoteButton.A8] = GetCommandBinding(RemoteButton.A8);

        CommandIdByButton[RemoteButton.B1] = GetCommandBinding(RemoteButton.B1);
        CommandIdByButton[RemoteButton.B2] = GetCommandBinding(RemoteButton.B2);
        CommandIdByButton[RemoteButton.B3] = GetCommandBinding(RemoteButton.B3);
        CommandIdByButton[RemoteButton.B4] = GetCommandBinding(RemoteButton.B4);
        CommandIdByButton[RemoteButton.B5] = GetCommandBinding(RemoteButton.B5);
        CommandIdByButton[RemoteButton.B6] = GetCommandBinding(RemoteButton.B6);
        CommandIdByButton[RemoteButton.B7] = GetCommandBinding(RemoteButton.B7);
        CommandIdByButton[RemoteButton.B8] = GetCommandBinding(RemoteButton.B8);

        CommandIdByButton[RemoteButton.Up] = GetCommandBinding(RemoteButton.Up);
        CommandIdByButton[RemoteButton.Down] = GetCommandBinding(RemoteButton.Down);

        return CommandIdByButton;
      }
    }
    #endregion Properties and Fields

    #region Constructors
    /// <summary>
    /// Only X10 is handled; any other type is logged, fails the assert and returns null, so callers
    /// must handle a null result.
    /// </summary>
    public static RemoteCommandProcessor CreateProcessor(RemoteCommandProcessorType processorType)
    {
      switch (processorType)
      {
        case RemoteCommandProcessorType.X10:
          return new X10.X10CommandProcessor();

        default:
          Log.Error("RemoteCommandProcessor: CreateProcessor Type: {@Type}", processorType);
          Utility.Assert(processorType == RemoteCommandProcessorType.X10);
          break;
      }

      return null;
    }

    /// <summary>
    /// The binding array must be allocated before the BindCommand calls, and every id used here
    /// must be present in AppContext.RemoteCommandsById. A8 and B5 to B7 start as NotAssigned.
    /// </summary>
    public RemoteCommandProcessor()
    {
      IsDanceMasterCodeSet = false;
      Id = NewId;
      Name = "";
      // One slot for each of the 18 buttons: eight A buttons, eight B buttons, Up and Down.
      CommandBindings = new RemoteCommand[18];

      BindCommand(RemoteButton.A1, RemoteCommandId.Music);
      BindCommand(RemoteButton.A2, RemoteCommandId.Cues);
      BindCommand(RemoteButton.A3, RemoteCommandId.VoiceIntros);
      BindCommand(RemoteButton.A4, RemoteCommandId.PlayFromBookmark);
      BindCommand(RemoteButton.A5, RemoteCommandId.Skip);
      BindCommand(RemoteButton.A6, RemoteCommandId.Playlist);
      BindCommand(RemoteButton.A7, RemoteCommandId.Speed);
      BindCommand(RemoteButton.A8, RemoteCommandId.NotAssigned);

      BindCommand(RemoteButton.B1, RemoteCommandId.On);
      BindCommand(RemoteButton.B2, RemoteCommandId.Off);
      BindCommand(RemoteButton.B3, RemoteCommandId.Play);
      BindCommand(RemoteButton.B4, RemoteCommandId.Stop);
      BindCommand(RemoteButton.B5, RemoteCommandId.NotAssigned);
      BindCommand(RemoteButton.B6, RemoteCommandId.NotAssigned);
      BindCommand(RemoteButton.B7, RemoteCommandId.NotAssigned);
      BindCommand(RemoteButton.B8, RemoteCommandId.Cancel);

      BindCommand(RemoteButton.Up, RemoteCommandId.Up);
      BindCommand(RemoteButton.Down, RemoteCommandId.Down);

      LastReceiveTime = DateTime.Now;
      LastReceivedCommand = "";
    }

    /// <summary>
    /// Runs the default constructor first, so the new code set has the default bindings under the
    /// given identity.
    /// </summary>
    public RemoteCommandProcessor(bool isDanceMasterCodeSet, int id, string name)
      : this()
    {
      IsDanceMasterCodeSet = isDanceMasterCodeSet;
      Id = id;
      Name = name;
    }

    /// <summary>
    /// Bindings are copied element by element into this instance's own array, so rebinding one
    /// processor later leaves the other unchanged; the RemoteCommand objects themselves are shared.
    /// </summary>
    public RemoteCommandProcessor(RemoteCommandProcessor other)
      : this()
    {
      IsDanceMasterCodeSet = other.IsDanceMasterCodeSet;
      Id = other.Id;
      Name = other.Name;
      LastReceiveTime = other.LastReceiveTime;
      LastReceivedCommand = other.LastReceivedCommand;

      for (int i = 0; i < CommandBindings.Length; ++i)
      {
        CommandBindings[i] = other.CommandBindings[i];
      }
    }

    /// <summary>
    /// Subclasses override this to produce a copy; reaching this base version logs an error, fails
    /// the assert and returns null.
    /// </summary>
    public virtual RemoteCommandProcessor Copy()
    {
      Log.Error("RemoteCommandProcessor: Copy() called {@Processor}", this);
      Utility.Assert(false);
      return null;
    }
    #endregion Constructors

    #region IComparable Support
    /// <summary>
    /// Orders by the code-set flag (false before true), then Id, then Name, then the first binding
    /// slot that differs. Slots holding the same command object are skipped without calling
    /// CompareTo.
    /// </summary>
    public virtual int CompareTo(RemoteCommandProcessor other)
    {
      if (IsDanceMasterCodeSet != other.IsDanceMasterCodeSet)
        return IsDanceMasterCodeSet.CompareTo(other.IsDanceMasterCodeSet);
      else if (Id != other.Id)
        return Id.CompareTo(other.Id);
      else if (Name != other.Name)
        return Name.CompareTo(other.Name);
      else
      {
        for (int i = 0; i < CommandBindings.Length; i++)
        {
          if (CommandBindings[i] != other.CommandBindings[i])
            return CommandBindings[i].CompareTo(other.CommandBindings[i]);
        }
      }

      return 0;
    }

    public virtual int CompareTo(object other)
    {
      // For objects of a different runtime type this returns 1, so this instance reports itself as
      // greater.
      if (GetType() == other.GetType())
      {
        return CompareTo(other as RemoteCommandProcessor);
      }

      return 1;
    }

    public virtual void Update(RemoteCommandProcessor other)
    {
      IsDanceMasterCodeSet = other.IsDanceMasterCodeSet;
      Id = other.Id;
      Name = other.Name;
      // Assigns the other processor's array reference, so afterwards both instances share one
      // binding array and rebinding either changes both.
      CommandBindings = other.CommandBindings;
    }
    #endregion IComparable Support

    #region Destructuring
    /// <summary>
    /// Returns false for any value that is not a processor so Serilog falls back to its other
    /// handling. Destructure is virtual, so a subclass instance gets the subclass's structure.
    /// </summary>
    public virtual bool TryDestructure(object value, Serilog.Core.ILogEventPropertyValueFactory propertyValueFactory, out Serilog.Events.LogEventPropertyValue result)
    {
      RemoteCommandProcessor processor = value as RemoteCommandProcessor;
      if (null == processor)
      {
        result = null;
        return false;
      }

      result = processor.Destructure(propertyValueFactory);
      return null != result;
    }

    protected virtual Serilog.Events.LogEventPropertyValue Destructure(Serilog.Core.ILogEventPropertyValueFactory propertyValueFactory)
    {
      var properties = new List<Serilog.Events.LogEventProperty>(50);

      properties.Add(new Serilog.Events.LogEventProperty("Id", propertyValueFactory.CreatePropertyValue(Id)));
      properties.Add(new Serilog.Events.LogEventProperty("Name", propertyValueFactory.CreatePropertyValue(Name)));
      properties.Add(new Serilog.Events.LogEventProperty("CommandIdByButton", propertyValueFactory.CreatePropertyValue(CommandIdByButton)));

      return new Serilog.Events.StructureValue(properties);
    }
    #endregion Destructuring

    #region Command Bindings
    public void BindCommand(RemoteButton button, RemoteCommandId commandId)
    {
      // The assert flags a bad button while debugging; the check below handles it at run time by
      // logging instead of indexing out of range.
      Utility.Assert((int)button < CommandBindings.Length);

      if ((int)button < CommandBindings.Length)
      {
        // The notification is raised by name because only an element changed, which the property
        // setter would not report.
        CommandBindings[(int)button] = AppContext.RemoteCommandsById[commandId];
        Notify(nameof(CommandBindings));
      }
      else
      {
        Log.Error("RemoteCommandProcessor: BindCommand Unexpected Button: {Button}", button);
      }
    }

    public void SwapBinding(RemoteButton button1, RemoteButton button2)
    {
      // Both ids are read before either slot is written; binding first would overwrite button1 and
      // leave both buttons bound to commandId2.
      RemoteCommandId commandId1 = GetCommandBinding(button1);
      RemoteCommandId commandId2 = GetCommandBinding(button2);
      BindCommand(button1, commandId2);
      BindCommand(button2, commandId1);
    }

    /// <summary>
    /// An out-of-range button is logged and reported as NotAssigned rather than throwing.
    /// </summary>
    public RemoteCommandId GetCommandBinding(RemoteButton button)
    {
      Utility.Assert((int)button < CommandBindings.Length);

      if ((int)button < CommandBindings.Length)
      {
        return CommandBindings[(int)button].Id;
      }
      else
      {
        Log.Error("RemoteCommandProcessor: GetCommandBinding Unexpected Button: {Button}", button);
        return RemoteCommandId.NotAssigned;
      }
    }

    /// <summary>
    /// The button goes through its current binding, so an unassigned button still raises
    /// CommandReceived, carrying the NotAssigned command.
    /// </summary>
    public void CommandNotification(RemoteButton button)
    {
      Log.Debug("RemoteCommandProcessor: {Name} Button: {@Button}", Name, button);
      RemoteCommand command = AppContext.RemoteCommandsById[GetCommandBinding(button)];

      CommandReceived?.Invoke(this, new RemoteCommandReceivedEventArgs(command, button));
    }

    #endregion //Command Bindings

    #region Validation
    /// <summary>
    /// Valid when the name is not blank and, for an unsaved set (Id equal to NewId), no entry in
    /// AppContext.RemoteProcessorList has the same name ignoring case. For example, a new set named
    /// "living room" is invalid while "Living Room" exists. Sets with any other Id skip the
    /// duplicate check.
    /// </summary>
    public virtual bool IsValid
    {
      get
      {
        if (string.IsNullOrWhiteSpace(Name))
        {
          return false;
        }
        else
        {
          if (Id == NewId)
          {
            foreach (var processor in AppContext.RemoteProcessorList)
            {
              if (Name.ToLower() == processor.Name.ToLower())
              {
                return false;
              }
            }
          }
        }

        return true;
      }
    }

    #endregion
  }
}
