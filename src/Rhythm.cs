/*
 * Represents one dance rhythm: its name, abbreviation, beats per measure and tempo range. Setters
 * raise PropertyChanged so that bound views refresh. Static switch tables map an abbreviation to a
 * standard name, beats per measure and tempo range, and the Default and HasDefault properties read
 * those tables through the current Abbreviation. IsValid and DanceCount scan the shared rhythm and
 * dance lists held by App.AppContext. CompareTo orders rhythms by Id first, Copy and Update
 * duplicate every field, and TryDestructure controls how Serilog writes a rhythm to the log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Serilog;
using Serilog.Events;

namespace DanceWizard
  {
  /// <summary>
  /// Implements change notification for data binding, IComparable for sorting, and a Serilog
  /// destructuring policy that limits which properties appear in log events.
  /// </summary>
  public class Rhythm : INotifyPropertyChanged, IComparable, Serilog.Core.IDestructuringPolicy
    {
    #region Constructor

    /// <summary>
    /// Starts a rhythm that is not yet in the list: Id is NewRhythmId (-1), name and abbreviation
    /// are empty, and beats per measure is 0. Each setter runs Notify, but nothing can be
    /// subscribed yet during construction.
    /// </summary>
    public Rhythm ()
      {
      Name = "";
      Id = Rhythm.NewRhythmId;
      Abbreviation = "";
      BeatsPerMeasure = 0;
      BeatsPerMinute = new BeatsPerMinuteRange ();
      }

    /// <summary>
    /// Chains to the default constructor first, then overwrites every field. The name is lowercased
    /// and then title-cased with the en-US TextInfo, so "WEST coast SWING" becomes "West Coast
    /// Swing". The abbreviation is trimmed. Name and abbreviation must not be null, because ToLower
    /// and Trim are called on them.
    /// </summary>
    public Rhythm (int id, string name, string abbreviation, int beatsPerMeasure, BeatsPerMinuteRange bpmRange) : this ()
      {
      Id = id;
      Name = this.AppContext.EnglishUS_TextInfo.ToTitleCase (name.ToLower ());
      Abbreviation = abbreviation.Trim ();
      BeatsPerMeasure = beatsPerMeasure;
      BeatsPerMinute = bpmRange;
      }

    /// <summary>
    /// Builds a new list of 32 two-letter codes on every call. The alternate codes that the lookup
    /// methods also accept ("AL", "BO", "MA", "STS", "VWZ", "WCS") are not in this list.
    /// </summary>
    public static List<string> ListOfStandardRhythmAbbreviations ()
      {
      List<string> abbreviationList = new List<string> ();

      abbreviationList.Add ("AT");
      abbreviationList.Add ("BL");
      abbreviationList.Add ("CH");
      abbreviationList.Add ("CR");
      abbreviationList.Add ("CO");
      abbreviationList.Add ("5S");
      abbreviationList.Add ("FT");
      abbreviationList.Add ("HC");
      abbreviationList.Add ("HU");
      abbreviationList.Add ("JV");
      abbreviationList.Add ("LH");
      abbreviationList.Add ("MB");
      abbreviationList.Add ("ME");
      abbreviationList.Add ("MR");
      abbreviationList.Add ("MX");
      abbreviationList.Add ("1S");
      abbreviationList.Add ("PD");
      abbreviationList.Add ("PO");
      abbreviationList.Add ("QS");
      abbreviationList.Add ("RB");
      abbreviationList.Add ("RH");
      abbreviationList.Add ("SA");
      abbreviationList.Add ("SB");
      abbreviationList.Add ("SS");
      abbreviationList.Add ("ST");
      abbreviationList.Add ("SW");
      abbreviationList.Add ("TG");
      abbreviationList.Add ("TS");
      abbreviationList.Add ("UK");
      abbreviationList.Add ("VW");
      abbreviationList.Add ("WZ");
      abbreviationList.Add ("WC");
      return abbreviationList;
      }

    /// <summary>
    /// Matching is exact and case-sensitive. Any code not in the switch, including a lowercase "wz"
    /// or null, falls through and returns "". Some aliases share a name: "BL" and "BO" both give
    /// "Bolero", and "WC" and "WCS" both give "West Coast Swing".
    /// </summary>
    public static string StandardRhythmName (string abbreviation)
      {
      string name = "";
      switch (abbreviation)
        {
        case "AL":
          name = "All";
          break;
        case "AT":
          name = "Argentine Tango";
          break;
        case "BL":
          name = "Bolero";
          break;
        case "BO":
          name = "Bolero";
          break;
        case "CH":
          name = "Cha Cha";
          break;
        case "CR":
          name = "Charleston";
          break;
        case "CO":
          name = "Conga";
          break;
        case "5S":
          name = "Five Step";
          break;
        case "FT":
          name = "Foxtrot";
          break;
        case "HC":
          name = "Hesitation Canter";
          break;
        case "HU":
          name = "Hustle";
          break;
        case "JV":
          name = "Jive";
          break;
        case "LH":
          name = "Lindy Hop";
          break;
        case "MA":
          name = "Mambo";
          break;
        case "MB":
          name = "Mambo";
          break;
        case "ME":
          name = "Merengue";
          break;
        case "MR":
          name = "Mixer";
          break;
        case "MX":
          name = "Mixed";
          break;
        case "1S":
          name = "One Step";
          break;
        case "PD":
          name = "Paso Doble";
          break;
        case "PO":
          name = "Polka";
          break;
        case "QS":
          name = "Quickstep";
          break;
        case "RB":
          name = "Rumba";
          break;
        case "RH":
          name = "Rhythm";
          break;
        case "SA":
          name = "Salsa";
          break;
        case "SB":
          name = "Samba";
          break;
        case "SS":
          name = "Single Swing";
          break;
        case "ST":
          name = "Slow Two Step";
          break;
        case "STS":
          name = "Slow Two Step";
          break;
        case "SW":
          name = "Swing";
          break;
        case "TG":
          name = "Tango";
          break;
        case "TS":
          name = "Two Step";
          break;
        case "UK":
          name = "Unknown";
          break;
        case "VW":
          name = "Viennese Waltz";
          break;
        case "VWZ":
          name = "Viennese Waltz";
          break;
        case "WZ":
          name = "Waltz";
          break;
        case "WC":
          name = "West Coast Swing";
          break;
        case "WCS":
          name = "West Coast Swing";
          break;
        }
      return name;
      }

    /// <summary>
    /// Returns 0 for any code without a case. That includes several codes that StandardRhythmName
    /// does know, such as "HC", "HU", "LH", "MX", "RH" and "SA". "AL", "MR", "1S" and "UK" also map
    /// to 0 explicitly. HasDefaultBeatsPerMeasure treats only values above 0 as a real default.
    /// </summary>
    public static int StandardBeatsPerMeasure (string abbreviation)
      {
      int beatsPerMeasure = 0;
      switch (abbreviation)
        {
        case "AL":
          beatsPerMeasure = 0;
          break;
        case "AT":
          beatsPerMeasure = 4;
          break;
        case "BL":
          beatsPerMeasure = 4;
          break;
        case "BO":
          beatsPerMeasure = 4;
          break;
        case "CH":
          beatsPerMeasure = 4;
          break;
        case "CR":
          beatsPerMeasure = 4;
          break;
        case "CO":
          beatsPerMeasure = 4;
          break;
        case "5S":
          beatsPerMeasure = 4;
          break;
        case "FT":
          beatsPerMeasure = 4;
          break;
        case "JV":
          beatsPerMeasure = 4;
          break;
        case "MA":
          beatsPerMeasure = 4;
          break;
        case "MB":
          beatsPerMeasure = 4;
          break;
        case "ME":
          beatsPerMeasure = 4;
          break;
        case "MR":
          beatsPerMeasure = 0;
          break;
        case "1S":
          beatsPerMeasure = 0;
          break;
        case "PD":
          beatsPerMeasure = 4;
          break;
        case "PO":
          beatsPerMeasure = 4;
          break;
        case "QS":
          beatsPerMeasure = 4;
          break;
        case "RB":
          beatsPerMeasure = 4;
          break;
        case "SB":
          beatsPerMeasure = 2;
          break;
        case "SS":
          beatsPerMeasure = 4;
          break;
        case "ST":
          beatsPerMeasure = 4;
          break;
        case "STS":
          beatsPerMeasure = 4;
          break;
        case "SW":
          beatsPerMeasure = 4;
          break;
        case "TG":
          beatsPerMeasure = 4;
          break;
        case "TS":
          beatsPerMeasure = 4;
          break;
        case "UK":
          beatsPerMeasure = 0;
          break;
        case "VW":
          beatsPerMeasure = 3;
          break;
        case "VWZ":
          beatsPerMeasure = 3;
          break;
        case "WZ":
          beatsPerMeasure = 3;
          break;
        case "WC":
          beatsPerMeasure = 4;
          break;
        case "WCS":
          beatsPerMeasure = 4;
          break;
        }
      return beatsPerMeasure;
      }

    /// <summary>
    /// Unknown codes return the parameterless BeatsPerMinuteRange. Several known codes return (0,
    /// 0). Callers use the range's IsSet to decide whether a usable standard tempo exists. Example:
    /// "WZ" gives 84 to 98, and "SW" gives 0 to 0.
    /// </summary>
    public static BeatsPerMinuteRange StandardBeatsPerMinute (string abbreviation)
      {
      BeatsPerMinuteRange beatsPerMinute = new BeatsPerMinuteRange ();
      switch (abbreviation)
        {
        case "AL":
          beatsPerMinute = new BeatsPerMinuteRange (0, 0);
          break;
        case "AT":
          beatsPerMinute = new BeatsPerMinuteRange (90, 130);
          break;
        case "BL":
          beatsPerMinute = new BeatsPerMinuteRange (80, 110);
          break;
        case "BO":
          beatsPerMinute = new BeatsPerMinuteRange (80, 110);
          break;
        case "CH":
          beatsPerMinute = new BeatsPerMinuteRange (96, 128);
          break;
        case "CR":
          beatsPerMinute = new BeatsPerMinuteRange (0, 0);
          break;
        case "CO":
          beatsPerMinute = new BeatsPerMinuteRange (0, 0);
          break;
        case "5S":
          beatsPerMinute = new BeatsPerMinuteRange (0, 0);
          break;
        case "FT":
          beatsPerMinute = new BeatsPerMinuteRange (112, 136);
          break;
        case "JV":
          beatsPerMinute = new BeatsPerMinuteRange (152, 176);
          break;
        case "MA":
          beatsPerMinute = new BeatsPerMinuteRange (188, 204);
          break;
        case "MB":
          beatsPerMinute = new BeatsPerMinuteRange (188, 204);
          break;
        case "ME":
          beatsPerMinute = new BeatsPerMinuteRange (120, 160);
          break;
        case "MR":
          beatsPerMinute = new BeatsPerMinuteRange (0, 0);
          break;
        case "1S":
          beatsPerMinute = new BeatsPerMinuteRange (0, 0);
          break;
        case "PD":
          beatsPerMinute = new BeatsPerMinuteRange (112, 124);
          break;
        case "PO":
          beatsPerMinute = new BeatsPerMinuteRange (104, 124);
          break;
        case "QS":
          beatsPerMinute = new BeatsPerMinuteRange (192, 208);
          break;
        case "RB":
          beatsPerMinute = new BeatsPerMinuteRange (96, 144);
          break;
        case "SB":
          beatsPerMinute = new BeatsPerMinuteRange (96, 104);
          break;
        case "SS":
          beatsPerMinute = new BeatsPerMinuteRange (124, 144);
          break;
        case "ST":
          beatsPerMinute = new BeatsPerMinuteRange (76, 136);
          break;
        case "STS":
          beatsPerMinute = new BeatsPerMinuteRange (76, 136);
          break;
        case "SW":
          beatsPerMinute = new BeatsPerMinuteRange (0, 0);
          break;
        case "TG":
          beatsPerMinute = new BeatsPerMinuteRange (120, 132);
          break;
        case "TS":
          beatsPerMinute = new BeatsPerMinuteRange (120, 230);
          break;
        case "UK":
          beatsPerMinute = new BeatsPerMinuteRange (0, 0);
          break;
        case "VW":
          beatsPerMinute = new BeatsPerMinuteRange (150, 180);
          break;
        case "VWZ":
          beatsPerMinute = new BeatsPerMinuteRange (150, 180);
          break;
        case "WZ":
          beatsPerMinute = new BeatsPerMinuteRange (84, 98);
          break;
        case "WC":
          beatsPerMinute = new BeatsPerMinuteRange (102, 128);
          break;
        case "WCS":
          beatsPerMinute = new BeatsPerMinuteRange (102, 128);
          break;
        }
      return beatsPerMinute;
      }
    #endregion Constructor

    #region Properties

    /// <summary>
    /// Raised through Notify. Views bound to a rhythm subscribe here.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    // This app's context
    //
    AppContext AppContext
      {
      // Reads the application-wide context on every access. IsValid and DanceCount therefore
      // always see the current rhythm and dance lists.
      get
        {
        return App.AppContext;
        }
      }

    /// <summary>
    /// Does nothing when there are no subscribers. This keeps setters usable on rhythms that are
    /// not bound to any view, such as copies.
    /// </summary>
    protected void Notify (string propertyName)
      {
      if (PropertyChanged != null)
        {
        PropertyChanged (this, new PropertyChangedEventArgs (propertyName));
        }
      }

    // The next unique identifier for a DanceRhythm to be added to the list,
    // so it can be persisted
    //
    public static int NextRhythmId = 1;

    // Special identifiers
    //
    public static int NonExtantRhythmId // The requested rhythm Id doesn't exist
      {
      get
        {
        // The reserved identifiers are -3, -2, -1 and 0. Persisted ids therefore start at
        // NextRhythmId, which begins at 1.
        return -3;
        }
      }

    public static int ImportRhythmId // This rhythm was imported from a spread sheet
      {
      get
        {
        return -2;
        }
      }

    public static int NewRhythmId // The rhythm was not yet added to the list
      {
      get
        {
        return -1;
        }
      }

    public static int EmptyRhythmId // The dance has no rhythm assigned to it
      {
      get
        {
        return 0;
        }
      }

    // This is the name of the Rhythm, eg Waltz
    //
    // Backing Field
    public string __Name;

    /// <summary>
    /// The setter has no equality check, so every assignment notifies. It also raises DisplayName,
    /// because that property is built from Name.
    /// </summary>
    public string Name
      {
      get
        { return __Name; }
      set
        {
        __Name = value;
        Notify ("Name");
        Notify ("DisplayName");
        }
      }

    // This Rhythm's unique identifier for persistence, will equal NewRhythmId if not set
    //
    // Backing Field
    public int __Id;

    /// <summary>
    /// Unlike BeatsPerMeasure, the setter notifies even when the value is unchanged.
    /// </summary>
    public int Id
      {
      get
        { return __Id; }
      set
        {
        __Id = value;
        Notify ("Id");
        }
      }

    // The rhythm Abbreviation
    //
    // Backing Field
    //
    public string __Abbreviation;

    /// <summary>
    /// Also raises DisplayName, which combines Name and Abbreviation. The Default and HasDefault
    /// properties derive from Abbreviation too but get no notification here.
    /// </summary>
    public string Abbreviation
      {
      get
        { return __Abbreviation; }
      set
        {
        __Abbreviation = value;
        Notify ("Abbreviation");
        Notify ("DisplayName");
        }
      }

    /// <summary>
    /// Combines name and abbreviation as follows. "Waltz" with "WZ" gives "Waltz (WZ)". An empty
    /// name with "WZ" gives "WZ". An empty abbreviation gives just the name, which may itself be
    /// "".
    /// </summary>
    public string DisplayName
      {
      get
        {
        string displayName = Name;
        if (Abbreviation != "")
          {
          if (displayName != "")
            {
            displayName += " (" + Abbreviation + ")";
            }
          else
            displayName = Abbreviation;
          }
        return displayName;
        }
      }

    /// <summary>
    /// Returns "" when the abbreviation has no entry in the name table.
    /// </summary>
    public string DefaultRhythmName
      {
      get
        {
        return Rhythm.StandardRhythmName (Abbreviation);
        }
      }

    // This is the number of beats per measure of the dance
    //
    // Backing Field
    int __BeatsPerMeasure;

    /// <summary>
    /// Notifies only when the value actually changes, so assigning the current value is silent.
    /// </summary>
    public int BeatsPerMeasure
      {
      get
        { return __BeatsPerMeasure; }
      set
        {
        if (value != __BeatsPerMeasure)
          {
          __BeatsPerMeasure = value;
          Notify ("BeatsPerMeasure");
          }
        }
      }

    // A guess at what a rhyhtm might use based on the abbreviation
    //
    public int DefaultBeatsPerMeasure
      {
      get
        {
        return Rhythm.StandardBeatsPerMeasure (Abbreviation);
        }
      }

    // This is the range of speeds of the rhythm, actually it can vary for a rhythm.
    //
    // Backing Field
    BeatsPerMinuteRange __BeatsPerMinute;

    /// <summary>
    /// Notifies only when the != operator reports that the new range differs from the stored one.
    /// </summary>
    public BeatsPerMinuteRange BeatsPerMinute
      {
      get
        { return __BeatsPerMinute; }
      set
        {
        if (value != __BeatsPerMinute)
          {
          __BeatsPerMinute = value;
          Notify ("BeatsPerMinute");
          }
        }
      }

    // A guess at what a rhyhtm might use based on the abbreviation
    //
    public BeatsPerMinuteRange DefaultBeatsPerMinute
      {
      get
        {
        // Falls back to the rhythm's own BeatsPerMinute when the standard table has no set range.
        // DefaultBeatsPerMeasure has no such fallback and returns 0 instead.
        BeatsPerMinuteRange bpm = Rhythm.StandardBeatsPerMinute (Abbreviation);
        if (bpm.IsSet)
          return bpm;
        return BeatsPerMinute;
        }
      }

    /// <summary>
    /// Example: "VW" gives 3, so this is true. "HC" has no case and gives 0, so this is false.
    /// </summary>
    public bool HasDefaultBeatsPerMeasure
      {
      get
        {
        return Rhythm.StandardBeatsPerMeasure (Abbreviation) > 0;
        }
      }

    /// <summary>
    /// True only when the standard range for the current abbreviation reports IsSet.
    /// </summary>
    public bool HasDefaultBeatsPerMinute
      {
      get
        {
        return Rhythm.StandardBeatsPerMinute (Abbreviation).IsSet;
        }
      }

    // Check for valid rhythm name, abbreviation, etc
    //
    public bool IsValid
      {
      // Requires a non-blank name and abbreviation. It then scans AppContext.RhythmList, skipping
      // entries with the same Id so a rhythm is not compared with itself or its copy. A
      // case-insensitive clash of either name or abbreviation with any other entry fails the
      // check. Example: while editing "Waltz" with Id 5, a listed "waltz" with Id 5 is ignored,
      // but a listed "WALTZ" with Id 7 makes this false.
      get
        {
        // Name and Abbreviation are needed
        //
        if (String.IsNullOrWhiteSpace (Name) || String.IsNullOrWhiteSpace (Abbreviation))
          return false;

        // Make sure the rhythm name and abbreviation aren't used on any other rhythms
        //
        foreach (Rhythm rhythm in AppContext.RhythmList)
          {
          if (Id != rhythm.Id && (Name.ToLower () == rhythm.Name.ToLower () || Abbreviation.ToLower () == rhythm.Abbreviation.ToLower ()))
            {
            return false;
            }
          }

        // The rhythm is valid
        //
        return true;
        }
      }

    // See how many dances are using this rhythm
    //
    public int DanceCount
      {
      // Scans every dance in AppContext.DanceList and adds one for each dance whose ContainsRhythm
      // accepts this instance. Each dance is counted at most once.
      get
        {
        int count = 0;
        foreach (Dance dance in AppContext.DanceList)
          {
          if (dance.ContainsRhythm (this))
            count += 1;
          }
        return count;
        }
      }

    #endregion Properties

    #region Methods

    // Standard IComparable interface compare method that supports sorting rhythms.
    //
    public int CompareTo (object o)
      {
      // A null or non-Rhythm argument returns 1, so this rhythm sorts after it. Otherwise
      // comparison proceeds field by field: Id, then Name, then Abbreviation, then beats per
      // measure, then tempo range. Example: Id 2 sorts before Id 5 whatever their names, and names
      // only decide ties between equal Ids. Name and Abbreviation use string.CompareTo, which is
      // culture-sensitive.
      Rhythm rhythm = o as Rhythm;

      if (rhythm != null)
        if (this.Id != rhythm.Id) return this.Id.CompareTo (rhythm.Id);
        else if (this.Name != rhythm.Name) return this.Name.CompareTo (rhythm.Name);
        else if (this.Abbreviation != rhythm.Abbreviation) return this.Abbreviation.CompareTo (rhythm.Abbreviation);
        else if (this.BeatsPerMeasure != rhythm.BeatsPerMeasure) return this.BeatsPerMeasure.CompareTo (rhythm.BeatsPerMeasure);
        else if (this.BeatsPerMinute != rhythm.BeatsPerMinute) return this.BeatsPerMinute.CompareTo (rhythm.BeatsPerMinute);
        else return 0;
      else
        return 1;
      }

    // Make a Dance Rhythm copy
    //
    public Rhythm Copy ()
      {
      // Creates a default rhythm and copies every field into it, including Id. The copy therefore
      // shares the original's identity, and IsValid on the copy skips the original.
      Rhythm newRhythm = new Rhythm ();
      newRhythm.Update (this);
      return newRhythm;
      }

    // Copy the fields from a rhythm object into the current rhythm
    //
    public void Update (Rhythm other)
      {
      // Copies each field through its setter, so change notifications fire on this instance. Name,
      // Id and Abbreviation notify on every call, even when the values already match.
      Id = other.Id;
      Name = other.Name;
      Abbreviation = other.Abbreviation;
      BeatsPerMeasure = other.BeatsPerMeasure;
      BeatsPerMinute = other.BeatsPerMinute;
      }

    // This system determines how the object is logged, by default it logs
    // all fields, here only the chosen properties of the rhythm are logged.
    //
    public bool TryDestructure (object value, Serilog.Core.ILogEventPropertyValueFactory propertyValueFactory, out LogEventPropertyValue result)
      {
      // Declining non-Rhythm values lets Serilog apply its other policies to them.
      if (!(value is Rhythm typedValue))
        {
        result = null;
        return false;
        }

      // Logs only Id, Abbreviation, Name, BeatsPerMeasure and BeatsPerMinute. Each value is
      // created without destructuring its contents, and the tempo range is passed through
      // ToString, so it appears as a single string.
      var properties = new List<LogEventProperty>
                        {
                        new LogEventProperty (nameof (typedValue.Id), propertyValueFactory.CreatePropertyValue (typedValue.Id, false)),
                        new LogEventProperty (nameof (typedValue.Abbreviation), propertyValueFactory.CreatePropertyValue (typedValue.Abbreviation, false)),
                        new LogEventProperty (nameof (typedValue.Name), propertyValueFactory.CreatePropertyValue (typedValue.Name, false)),
                        new LogEventProperty (nameof (typedValue.BeatsPerMeasure), propertyValueFactory.CreatePropertyValue (typedValue.BeatsPerMeasure, false)),
                        new LogEventProperty (nameof (typedValue.BeatsPerMinute), propertyValueFactory.CreatePropertyValue (typedValue.BeatsPerMinute.ToString (), false))
                        };

      // Wraps the chosen properties as a structured value that Serilog renders in place of the
      // whole object.
      result = new StructureValue (properties);
      return true;
      }

    #endregion Methods
    }
  }
