using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Serilog;

namespace DanceWizard
{
    // The store behind every remembered value of DanceWizard (App.Settings): values are found by a section
    // (a key path such as "HistoryWindow", or null for the top level) and a key.
    //
    // A normal installation keeps them in the registry, HKCU\Software\DanceWizard Software\DanceWizard\Settings,
    // through the Registry class. A portable installation keeps them in a settings database file beside the
    // program (DefaultDatabaseFileName, created by the PortableInstallationWizard); when that file exists at
    // start-up the store uses it. The file is XML, one element per value, the key being "section\key":
    //
    //     <DanceWizardSettings>
    //       <Value Key="HistoryWindow\ColumnLayout">Date:NaN,Venue:NaN</Value>
    //     </DanceWizardSettings>
    //
    // In the file every value is text; ConvertToString/ConvertFromString turn typed values into text and back.
    public class Settings
    {
        public const string DefaultDatabaseFileName = "DanceWizardSettings.xml";
        private const string RegistryDirKey = @"Software\DanceWizard Software";
        private const string RegistryAppKey = "DanceWizard";

        // The settings database file in use; null while the values are kept in the registry
        private string DatabaseFileName;
        private Dictionary<string, string> DatabaseValues;

        //==  Settings  ===========================================================
        /// <summary> Uses the settings database file beside the program when there is one, the registry otherwise </summary>
        //==========================================================================
        public Settings()
        {
            // Set even when a settings database file is used, so the registry is ready when
            // CloseDatabase goes back to it.
            Registry.SetDanceWizardRegistryInformation(RegistryDirKey, RegistryAppKey);
            DatabaseFileName = null;
            DatabaseValues = NewValueDictionary();

            // BaseDirectory is the program folder, not the working directory, so the portable file
            // is found wherever the program is started from.
            string programDatabaseFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultDatabaseFileName);
            if (File.Exists(programDatabaseFileName))
            {
                // A file that cannot be read makes OpenDatabase, and with it this constructor,
                // throw.
                OpenDatabase(programDatabaseFileName);
            }
        } //========================================================= Settings ===

        #region Values

        public T GetValue<T>(string key, T defaultValue)
        {
            return GetValue(null, key, defaultValue);
        }

        public void SetValue<T>(string key, T value)
        {
            SetValue(null, key, value);
        }

        //==  GetValue  ===========================================================
        /// <summary> The value of section\key, or defaultValue when it is not set or cannot be read as a T </summary>
        //==========================================================================
        public T GetValue<T>(string section, string key, T defaultValue)
        {
            if (DatabaseFileName != null)
            {
                string text;
                if (!DatabaseValues.TryGetValue(FullKey(section, key), out text))
                {
                    return defaultValue;
                }
                return ConvertFromString(text, defaultValue);
            }

            // The Registry class reads bool, int, double and string values with their registry types
            object value = defaultValue;
            if (value is bool)
            {
                return (T)(object)Registry.GetValue(section, key, (bool)value);
            }
            if (value is int)
            {
                return (T)(object)Registry.GetValue(section, key, (int)value);
            }
            if (value is double)
            {
                return (T)(object)Registry.GetValue(section, key, (double)value);
            }
            // Tested on T, not on the value: a null default string has no run-time type for the
            // checks above.
            if (typeof(T) == typeof(string))
            {
                return (T)(object)Registry.GetValue(section, key, (string)value);
            }

            // Other types (TimeSpan, DateTime, colours, enumerations ...) are kept as text
            string registryText = Registry.GetValue(section, key, (string)null);
            if (registryText == null)
            {
                return defaultValue;
            }
            return ConvertFromString(registryText, defaultValue);
        } //========================================================= GetValue ===

        //==  SetValue  ===========================================================
        /// <summary> Store value as section\key </summary>
        //==========================================================================
        public void SetValue<T>(string section, string key, T value)
        {
            if (DatabaseFileName != null)
            {
                // Every change rewrites the whole file. A failed write is only logged, and the
                // changed value stays in memory for the rest of the session.
                DatabaseValues[FullKey(section, key)] = ConvertToString(value);
                SaveDatabase();
                return;
            }

            // As in GetValue, the registry type follows the run-time type of the value; a null
            // value takes the text branch and is stored as "".
            object boxedValue = value;
            if (boxedValue is bool)
            {
                Registry.SetValue(section, key, (bool)boxedValue);
            }
            else if (boxedValue is int)
            {
                Registry.SetValue(section, key, (int)boxedValue);
            }
            else if (boxedValue is double)
            {
                Registry.SetValue(section, key, (double)boxedValue);
            }
            else
            {
                Registry.SetValue(section, key, ConvertToString(value));
            }
        } //========================================================= SetValue ===

        //==  SetValues  ==========================================================
        /// <summary>
        /// Store a set of text values under section; a key may itself hold a key path ("Sub\Name"),
        /// as Registry.ExportRegistryValues returns them
        /// </summary>
        //==========================================================================
        public void SetValues(string section, Dictionary<string, string> values)
        {
            if (DatabaseFileName != null)
            {
                foreach (KeyValuePair<string, string> pair in values)
                {
                    // A null value is stored as "", as ConvertToString does for null.
                    DatabaseValues[FullKey(section, pair.Key)] = pair.Value ?? "";
                }
                SaveDatabase();
                return;
            }

            foreach (KeyValuePair<string, string> pair in values)
            {
                string fullKey = FullKey(section, pair.Key);
                // The registry needs a key path and a value name, so the full key is split at its
                // last backslash. Section "HistoryWindow" with key "Columns\Width" gives path
                // "HistoryWindow\Columns" and name "Width". With no section and key "Width" the
                // separator is -1, so the path is null and the name is the whole key.
                int separator = fullKey.LastIndexOf('\\');
                string keyPath = (separator < 0) ? null : fullKey.Substring(0, separator);
                Registry.SetValue(keyPath, fullKey.Substring(separator + 1), pair.Value ?? "");
            }
        } //======================================================== SetValues ===

        public bool ValueExists(string section, string key)
        {
            if (DatabaseFileName != null)
            {
                return DatabaseValues.ContainsKey(FullKey(section, key));
            }
            return Registry.ValueExists(section, key);
        }

        public void RemoveValue(string section, string key)
        {
            if (DatabaseFileName != null)
            {
                // The file is written only when a value was actually removed.
                if (DatabaseValues.Remove(FullKey(section, key)))
                {
                    SaveDatabase();
                }
                return;
            }
            Registry.RemoveValue(section, key);
        }

        #endregion Values

        #region Settings database file

        //==  CreateDatabase  =====================================================
        /// <summary> Create an empty settings database file </summary>
        //==========================================================================
        public void CreateDatabase(string fileName)
        {
            Log.Information("Settings: CreateDatabase {File}", fileName);
            WriteDatabaseFile(fileName, NewValueDictionary());
        } //=================================================== CreateDatabase ===

        //==  OpenDatabase  =======================================================
        /// <summary> From now on keep the values in this settings database file </summary>
        //==========================================================================
        public void OpenDatabase(string fileName)
        {
            Log.Information("Settings: OpenDatabase {File}", fileName);
            // The file is read before DatabaseFileName is set, so a file that XDocument.Load
            // cannot read throws here and leaves the store where it was, on the registry or on the
            // previous file.
            DatabaseValues = ReadDatabaseFile(fileName);
            DatabaseFileName = fileName;
        } //===================================================== OpenDatabase ===

        //==  CloseDatabase  ======================================================
        /// <summary> Write the settings database file and go back to the registry </summary>
        //==========================================================================
        public void CloseDatabase()
        {
            if (DatabaseFileName != null)
            {
                Log.Information("Settings: CloseDatabase {File}", DatabaseFileName);
                // Written before DatabaseFileName is cleared, because SaveDatabase writes to that
                // name. The dictionary is then emptied so no file values remain while the registry
                // is in use.
                SaveDatabase();
                DatabaseFileName = null;
                DatabaseValues = NewValueDictionary();
            }
        } //==================================================== CloseDatabase ===

        private void SaveDatabase()
        {
            try
            {
                WriteDatabaseFile(DatabaseFileName, DatabaseValues);
            }
            catch (Exception e)
            {
                Log.Error("Settings: Saving {File} failed; Exception: {@Exception}", DatabaseFileName, e);
            }
        }

        // Keys are compared as the registry compares them, without regard to case
        private static Dictionary<string, string> NewValueDictionary()
        {
            // E.g. "historywindow\columnlayout" finds the value stored as
            // "HistoryWindow\ColumnLayout".
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public static string FullKey(string section, string key)
        {
            // A null or empty section means the top level. (null, "Width") gives "Width";
            // ("HistoryWindow", "Width") gives "HistoryWindow\Width".
            return String.IsNullOrEmpty(section) ? key : section + "\\" + key;
        }

        //==  ReadDatabaseFile  ===================================================
        /// <summary> The values of a settings database file, by "section\key" </summary>
        //==========================================================================
        public static Dictionary<string, string> ReadDatabaseFile(string fileName)
        {
            Dictionary<string, string> values = NewValueDictionary();
            XDocument document = XDocument.Load(fileName);

            // Elements without a Key attribute or with an empty one are skipped. A key that
            // appears twice keeps its last value, and keys differing only in case count as one
            // key.
            foreach (XElement element in document.Root.Elements("Value"))
            {
                string key = (string)element.Attribute("Key");
                if (!String.IsNullOrEmpty(key))
                {
                    values[key] = element.Value;
                }
            }
            return values;
        } //================================================= ReadDatabaseFile ===

        //==  WriteDatabaseFile  ==================================================
        /// <summary> Write the values to a settings database file, sorted by key </summary>
        //==========================================================================
        public static void WriteDatabaseFile(string fileName, Dictionary<string, string> values)
        {
            XDocument document = new XDocument(
                new XElement("DanceWizardSettings",
                    values.OrderBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase)
                          .Select(pair => new XElement("Value", new XAttribute("Key", pair.Key), pair.Value))));
            document.Save(fileName);
        } //================================================ WriteDatabaseFile ===

        #endregion Settings database file

        #region Value conversion

        //==  ConvertToString  ====================================================
        /// <summary> The text that stands for a value, in the invariant culture </summary>
        //==========================================================================
        public static string ConvertToString<T>(T value)
        {
            object item = value;

            // Read back as a string this "" stays "", while read back as another type it gives the
            // default.
            if (item == null)
            {
                return "";
            }
            if (item is string)
            {
                return (string)item;
            }
            if (item is bool)
            {
                return ((bool)item) ? "True" : "False";
            }
            if (item is double)
            {
                // "R" gives text that reads back as the same double; the invariant culture keeps
                // "0.5" from becoming "0,5".
                return ((double)item).ToString("R", CultureInfo.InvariantCulture);
            }
            if (item is float)
            {
                return ((float)item).ToString("R", CultureInfo.InvariantCulture);
            }
            if (item is DateTime)
            {
                // "o" keeps the DateTimeKind, which ConvertFromString restores with RoundtripKind.
                return ((DateTime)item).ToString("o", CultureInfo.InvariantCulture);
            }
            if (item is TimeSpan)
            {
                // "c" is culture-independent: 1 h 2 min 3.5 s gives "01:02:03.5000000", which
                // TimeSpan.TryParse reads back.
                return ((TimeSpan)item).ToString("c", CultureInfo.InvariantCulture);
            }
            if (item is System.Drawing.Color)
            {
                // Eight hex digits of ARGB, e.g. opaque red is "#FFFF0000". Read back through
                // Int32 hex parsing this gives the same ARGB, but not the colour's name.
                return "#" + ((System.Drawing.Color)item).ToArgb().ToString("X8", CultureInfo.InvariantCulture);
            }
            // Enumerations are tested before IFormattable, which they also implement, so they are
            // stored by name (a flags value as e.g. "A, B"), the form Enum.Parse reads back.
            if (item is Enum)
            {
                return item.ToString();
            }
            if (item is IFormattable)
            {
                return ((IFormattable)item).ToString(null, CultureInfo.InvariantCulture);
            }
            return item.ToString();
        } //================================================== ConvertToString ===

        //==  ConvertFromString  ==================================================
        /// <summary>
        /// The value a text stands for, or defaultValue when the text cannot be read as a T.
        /// Booleans are read from True/False as well as from 1/0 (registry DWORD values exported as text).
        /// </summary>
        //==========================================================================
        public static T ConvertFromString<T>(string text, T defaultValue)
        {
            if (text == null)
            {
                return defaultValue;
            }

            Type type = typeof(T);
            string trimmed = text.Trim();
            CultureInfo invariant = CultureInfo.InvariantCulture;

            if (type == typeof(string))
            {
                // Strings come back untrimmed; every other type is parsed from the trimmed text.
                return (T)(object)text;
            }
            if (type == typeof(bool))
            {
                bool boolean;
                long number;
                // Any integer reads as a bool, not only 1 and 0: "2" and "-1" both give true.
                if (Boolean.TryParse(trimmed, out boolean))
                {
                    return (T)(object)boolean;
                }
                if (Int64.TryParse(trimmed, NumberStyles.Integer, invariant, out number))
                {
                    return (T)(object)(number != 0);
                }
                return defaultValue;
            }
            if (type == typeof(int))
            {
                int number;
                return Int32.TryParse(trimmed, NumberStyles.Integer, invariant, out number) ? (T)(object)number : defaultValue;
            }
            if (type == typeof(long))
            {
                long number;
                return Int64.TryParse(trimmed, NumberStyles.Integer, invariant, out number) ? (T)(object)number : defaultValue;
            }
            if (type == typeof(double))
            {
                double number;
                return Double.TryParse(trimmed, NumberStyles.Float, invariant, out number) ? (T)(object)number : defaultValue;
            }
            if (type == typeof(float))
            {
                float number;
                return Single.TryParse(trimmed, NumberStyles.Float, invariant, out number) ? (T)(object)number : defaultValue;
            }
            if (type == typeof(decimal))
            {
                decimal number;
                return Decimal.TryParse(trimmed, NumberStyles.Number, invariant, out number) ? (T)(object)number : defaultValue;
            }
            if (type == typeof(DateTime))
            {
                DateTime date;
                return DateTime.TryParse(trimmed, invariant, DateTimeStyles.RoundtripKind, out date) ? (T)(object)date : defaultValue;
            }
            if (type == typeof(TimeSpan))
            {
                TimeSpan time;
                return TimeSpan.TryParse(trimmed, invariant, out time) ? (T)(object)time : defaultValue;
            }
            if (type == typeof(System.Drawing.Color))
            {
                int argb;
                if (trimmed.StartsWith("#") &&
                    Int32.TryParse(trimmed.Substring(1), NumberStyles.HexNumber, invariant, out argb))
                {
                    return (T)(object)System.Drawing.Color.FromArgb(argb);
                }
                return defaultValue;
            }
            if (type.IsEnum)
            {
                try
                {
                    object value = Enum.Parse(type, trimmed, true);
                    // Enum.Parse also accepts a number such as "7", which may name no member. Such
                    // values are kept only for [Flags] enumerations, whose combinations are not
                    // members either. An unknown name throws ArgumentException and gives the
                    // default.
                    if (Enum.IsDefined(type, value) || type.IsDefined(typeof(FlagsAttribute), false))
                    {
                        return (T)value;
                    }
                }
                catch (ArgumentException)
                {
                }
                return defaultValue;
            }
            // Any other type gives the default, even when the text is present.
            return defaultValue;
        } //================================================ ConvertFromString ===

        #endregion Value conversion
    }
}
