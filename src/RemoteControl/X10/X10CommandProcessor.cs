/*
 * Implements the X10 variant of a remote code set, listening to one house code and one block of
 * eight unit codes. ProcessReceivedCommand drops commands for other house codes and quick repeats
 * of the same command. It maps ON and OFF on the block's units to the A and B buttons, and BRIGHT
 * and DIM to Up and Down, then hands each button to the base CommandNotification. The unit-code
 * ranges and transmitter choices are static lists shared by every instance. Copy, CompareTo and
 * Update carry the X10 settings alongside the base bindings.
 */
namespace DanceWizard.RemoteControl.X10
{
  #region Imports
  using System;
  using System.Collections.Generic;
  using System.Windows;
  using Serilog;
  #endregion Imports

  public class X10CommandProcessor : RemoteCommandProcessor
  {
    #region Property Notification
    #endregion Property Notification

    #region Properties and Fields
    /// <summary>
    /// The sixteen X10 house letters A to P, built fresh for each instance and offered as the
    /// choices for HouseCode.
    /// </summary>
    public List<string> HouseCodes { get; private set; }

    public List<Range<int>> UnitCodeRanges { get; protected set; }

    // Every code set offers the same items, so the settings' combo boxes keep each set's selection when the set shown changes
    private static readonly List<Range<int>> SharedUnitCodeRanges = new List<Range<int>> { new Range<int>(1, 8), new Range<int>(9, 16) };
    /// <summary>
    /// Shared in the same way as the ranges; SelectedTransmitter starts as the first entry, the
    /// HR12ATransmitter instance.
    /// </summary>
    private static readonly List<X10Transmitter> SharedTransmitterList = new List<X10Transmitter> { new HR12ATransmitter(), new KR22ATransmitter() };

    private List<X10Transmitter> __TransmitterList;
    public List<X10Transmitter> TransmitterList
    {
      get
      {
        return __TransmitterList;
      }

      protected set
      {
        __TransmitterList = value;
        Notify(nameof(TransmitterList));
      }
    }

    private X10Transmitter __SelectedTransmitter;
    public X10Transmitter SelectedTransmitter
    {
      get
      {
        return __SelectedTransmitter;
      }
      
      set
      {
        __SelectedTransmitter = value;
        Notify(nameof(SelectedTransmitter));
      }
    }
    
    private string __HouseCode;
    public string HouseCode
    {
      get
      {
        return __HouseCode;
      }

      set
      {
        if (value != null)
        {
          // Stored in upper case, so a code set to "b" is kept and compared as "B" in
          // ProcessReceivedCommand.
          __HouseCode = value.ToUpper();
        }
        else
        {
          __HouseCode = null;
        }

        Notify(nameof(HouseCode));
      }
    }
   
    private Range<int> __UnitCodeRange;
    public Range<int> UnitCodeRange 
    {
      get
      {
        return __UnitCodeRange;
      }

      set
      {
        __UnitCodeRange = value;
        Notify(nameof(UnitCodeRange));
      }
    }
    #endregion Properties and Fields

    #region Constructors
    /// <summary>
    /// The base default constructor runs first and binds the default buttons; this constructor then
    /// selects house A, units 1 to 8 and the first transmitter.
    /// </summary>
    public X10CommandProcessor()
    {
      HouseCodes = new List<string> { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P" };
      UnitCodeRanges = SharedUnitCodeRanges;
      TransmitterList = SharedTransmitterList;
      SelectedTransmitter = TransmitterList[0];
      HouseCode = "A";
      UnitCodeRange = UnitCodeRanges[0];
    }

    public X10CommandProcessor(bool isDanceMasterCodeSet, int id, string name)
      : base(isDanceMasterCodeSet, id, name)
    {
      HouseCodes = new List<string> { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P" };
      UnitCodeRanges = SharedUnitCodeRanges;
      TransmitterList = SharedTransmitterList;
      SelectedTransmitter = TransmitterList[0];
      HouseCode = "A";
      UnitCodeRange = UnitCodeRanges[0];
    }

    /// <summary>
    /// Private, so copies are made only through Copy. The lists, range and transmitter are shared
    /// by reference with the source, while the base constructor gives the copy its own binding
    /// array.
    /// </summary>
    private X10CommandProcessor(X10CommandProcessor other)
      : base(other)
    {
      HouseCodes = other.HouseCodes;
      UnitCodeRanges = other.UnitCodeRanges;
      TransmitterList = other.TransmitterList;
      SelectedTransmitter = other.SelectedTransmitter;
      HouseCode = other.HouseCode;
      UnitCodeRange = other.UnitCodeRange;
    }

    public override RemoteCommandProcessor Copy()
    {
      return new X10CommandProcessor(this);
    }
    #endregion Constructors

    #region IComparable Support
    /// <summary>
    /// Orders by house code, then unit range, then the base ordering. base.CompareTo calls the base
    /// implementation directly, so it does not go back through the override below and loop.
    /// </summary>
    public int CompareTo(X10CommandProcessor other)
    {
      if (HouseCode != other.HouseCode)
        return HouseCode.CompareTo(other.HouseCode);
      else if (UnitCodeRange != other.UnitCodeRange)
        return UnitCodeRange.CompareTo(other.UnitCodeRange);

      return base.CompareTo(other);
    }

    public override int CompareTo(object other)
    {
      if (GetType() == other.GetType())
      {
        return CompareTo(other as X10CommandProcessor);
      }

      return 1;
    }

    /// <summary>
    /// A different runtime type returns 1; the same type goes to the X10 overload, so X10 settings
    /// are compared before the base fields.
    /// </summary>
    public override int CompareTo(RemoteCommandProcessor other)
    {
      if (GetType() == other.GetType())
      {
        return CompareTo(other as X10CommandProcessor);
      }

      return 1;
    }

    private void Update(X10CommandProcessor other)
    {
      base.Update(other);
      HouseCodes = other.HouseCodes;
      UnitCodeRanges = other.UnitCodeRanges;
      TransmitterList = other.TransmitterList;
      SelectedTransmitter = other.SelectedTransmitter;
      HouseCode = other.HouseCode;
      UnitCodeRange = other.UnitCodeRange;
    }

    /// <summary>
    /// Routes through the X10 overload so the base fields and the X10 settings are copied together;
    /// all of them are assigned by reference, not cloned.
    /// </summary>
    public override void Update(RemoteCommandProcessor other)
    {
      Update(other as X10CommandProcessor);
    }
    #endregion IComparable Support

    #region Destructuring
    public override bool TryDestructure(object value, Serilog.Core.ILogEventPropertyValueFactory propertyValueFactory, out Serilog.Events.LogEventPropertyValue result)
    {
      X10CommandProcessor processor = value as X10CommandProcessor;
      if (null == processor)
      {
        result = null;
        return false;
      }

      result = processor.Destructure(propertyValueFactory);
      return null != result;
    }

    /// <summary>
    /// Adds HouseCode and UnitCodeRange to the fields logged by the base version; Id, Name and the
    /// button map are built again here instead of reusing the base structure.
    /// </summary>
    protected override Serilog.Events.LogEventPropertyValue Destructure(Serilog.Core.ILogEventPropertyValueFactory propertyValueFactory)
    {
      var properties = new List<Serilog.Events.LogEventProperty>(50);

      properties.Add(new Serilog.Events.LogEventProperty("Id", propertyValueFactory.CreatePropertyValue(Id)));
      properties.Add(new Serilog.Events.LogEventProperty("Name", propertyValueFactory.CreatePropertyValue(Name)));
      properties.Add(new Serilog.Events.LogEventProperty("HouseCode", propertyValueFactory.CreatePropertyValue(HouseCode)));
      properties.Add(new Serilog.Events.LogEventProperty("UnitCodeRange", propertyValueFactory.CreatePropertyValue(UnitCodeRange)));
      properties.Add(new Serilog.Events.LogEventProperty("CommandIdByButton", propertyValueFactory.CreatePropertyValue(CommandIdByButton)));

      return new Serilog.Events.StructureValue(properties);
    }
    #endregion Destructuring

    #region Processing Received Commands
    /// <summary>
    /// Returns true only when the command became a button notification. The checks run in order:
    /// house code, then duplicate lockout, then command type.
    /// </summary>
    public bool ProcessReceivedCommand(string houseCode, string command, int unitCode)
    {
      if (HouseCode != houseCode)
      {
        return false;
      }

      DateTime now = DateTime.Now;
      var delta = now - LastReceiveTime;
      string lastCommand = LastReceivedCommand;
      // The time and text are updated before the duplicate test, including for presses that are
      // then dropped or that target units outside the range. A repeating signal therefore stays
      // suppressed as long as each gap remains under RemoteDuplicateButtonLockoutTime.
      LastReceiveTime = now;
      LastReceivedCommand = string.Format("{0} {1}", command, unitCode);

      // For example, "ON 3" received twice within the lockout is dropped the second time, while
      // "ON 3" followed by "OFF 3" passes because the text differs.
      if ((lastCommand == LastReceivedCommand) && (delta < AppContext.AppSettings.RemoteDuplicateButtonLockoutTime))
      {
        Log.Verbose("X10CommandProcessor: Duplicate button press {House}{UnitCode} {Command} ignored {Delta}", houseCode, unitCode, command, delta);
        return false;
      }

      // Offset into a row of eight buttons. With range 9 to 16 and unit 11 the index is 2, so ON
      // raises the button two values past A1 and OFF the one two past B1. The index is used only
      // after ContainsValue confirms the unit is in range.
      int index = unitCode - UnitCodeRange.Minimum;

      switch (command)
      {
        case "ON":
          if (UnitCodeRange.ContainsValue(unitCode))
          {
            CommandNotification(RemoteButton.A1 + index);
            return true;
          }

          break;

        case "OFF":
          if (UnitCodeRange.ContainsValue(unitCode))
          {
            CommandNotification(RemoteButton.B1 + index);
            return true;
          }

          break;

        // BRIGHT and DIM have no unit check, so any unit under this house code drives Up and Down.
        case "BRIGHT":
          CommandNotification(RemoteButton.Up);
          return true;

        case "DIM":
          CommandNotification(RemoteButton.Down);
          return true;
      }

      // Unknown commands, and ON or OFF for units outside the range, fall through to false.
      return false;
    }
    #endregion Processing Received Commands
  }
}
