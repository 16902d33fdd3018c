/*
 * Reads, writes, copies, deletes and exports settings under HKEY_CURRENT_USER through a static
 * helper class. Most calls build a key path from a base key, an optional application, an optional
 * section and an optional sub-path, then open that key, read or write one named value, and close
 * it. Reads never throw: on a missing key, missing value, wrong value type or any exception, they
 * return the caller's default. The DanceMaster and DanceWizard shortcut overloads depend on the
 * two Set...RegistryInformation methods having been called first. Once SetDisabled is called,
 * every method that writes, deletes or copies keys or values returns without doing anything, while
 * reads and exports still work.
 */
namespace DanceWizard
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// Static helper that wraps Microsoft.Win32.Registry. The shortcut overloads at the end fill in
    /// the base key and application key from the static fields, so they depend on these fields
    /// being set beforehand.
    /// </summary>
    class Registry
    {
        /// <summary>
        /// The base key for the DanceMaster helpers. It is null until
        /// SetDanceMasterRegistryInformation runs, and the GetDanceMasterValue overloads pass it as
        /// the first path part.
        /// </summary>
        public static string DanceMasterDirKey;
        public static string DanceMasterAppKey;
        public static string DanceMasterRegistryKey;              // = DanceMasterDirKey + "\\" + DanceMasterAppKey;
        /// <summary>
        /// The base key for the DanceWizard shortcut overloads. It is null until
        /// SetDanceWizardRegistryInformation runs.
        /// </summary>
        public static string DanceWizardDirKey;
        public static string DanceWizardAppKey;
        public static string DanceWizardRegistryKey;              // = DanceWizardDirKey + "\\" + DanceWizardAppKey;
        /// <summary>
        /// Once set, it cannot be cleared, because only SetDisabled assigns it. It gates every
        /// method that writes, deletes or copies, but not any reader or exporter.
        /// </summary>
        private static bool IsDisabled;

        public static void SetDanceMasterRegistryInformation(string dirKey, string appKey)
        {
            DanceMasterDirKey = dirKey;
            DanceMasterAppKey = appKey;
            // Precomputes the combined path. A later change to DanceMasterDirKey or
            // DanceMasterAppKey does not update this field unless this method is called again.
            DanceMasterRegistryKey = DanceMasterDirKey + "\\" + DanceMasterAppKey;
        }

        public static void SetDanceWizardRegistryInformation(string dirKey, string appKey)
        {
            DanceWizardDirKey = dirKey;
            DanceWizardAppKey = appKey;
            DanceWizardRegistryKey = DanceWizardDirKey + "\\" + DanceWizardAppKey;
        }

        public static void SetDisabled()
        {
            IsDisabled = true;
        }

        /// <summary>
        /// Returns false both when the key is missing and when opening it throws, for example on a
        /// permission error, so callers cannot tell the two cases apart.
        /// </summary>
        public static bool CheckKeyExists(RegistryKey hive, string keyName)
        {
            try
            {
                // OpenSubKey opens the key read-only and returns null for a missing key. The using
                // block closes the handle even on the early return.
                using (RegistryKey key = hive.OpenSubKey(keyName))
                {
                    return (key != null);
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// A value that exists but holds no data of a readable kind still counts as missing here,
        /// because GetValue returns null for it. Exceptions are swallowed and reported as false.
        /// </summary>
        public static bool CheckValueExists(RegistryKey hive, string keyName, string valueName)
        {
            try
            {
                using (RegistryKey key = hive.OpenSubKey(keyName))
                {
                    if (key != null)
                        return (key.GetValue(valueName) != null);
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Same check as the hive overload, with the key path taken as relative to
        /// HKEY_CURRENT_USER.
        /// </summary>
        public static bool CheckKeyExists(string keyName)
        {
            return CheckKeyExists(Microsoft.Win32.Registry.CurrentUser, keyName);
        }

        public static bool CheckValueExists(string keyName, string valueName)
        {
            return CheckValueExists(Microsoft.Win32.Registry.CurrentUser, keyName, valueName);
        }

        /// <summary>
        /// Renames by copying the whole tree to the new name and then deleting the old tree. The
        /// copy must come first, or the data would be lost before it was written. When disabled,
        /// neither step runs.
        /// </summary>
        public static void RenameKey(RegistryKey parentKey, string subKeyName, string newSubKeyName)
        {
            if (IsDisabled)
                return;
            CopyKey(parentKey, subKeyName, newSubKeyName);
            parentKey.DeleteSubKeyTree(subKeyName);
        }

        /// <summary>
        /// CreateSubKey makes the destination, or opens it if it already exists, so values already
        /// there stay unless the source overwrites the same names.
        /// </summary>
        public static void CopyKey(RegistryKey parentKey, string keyNameToCopy, string newKeyName)
        {
            if (IsDisabled)
                return;

            //Create new key
            using (RegistryKey destinationKey = parentKey.CreateSubKey(newKeyName))
            //Open the sourceKey we are copying from
            using (RegistryKey sourceKey = parentKey.OpenSubKey(keyNameToCopy))
            {
                // Hands both open keys to the private recursive overload, which does the actual
                // value and sub-key copying.
                CopyKey(sourceKey, destinationKey);
            }
        }

        /// <summary>
        /// Copies depth-first: first every value of this key, then each sub-key in turn by
        /// recursion. The handles for each pair of sub-keys are closed before the next sibling is
        /// processed.
        /// </summary>
        private static void CopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
        {
            if (IsDisabled)
                return;

            //Copy all the values
            foreach (string valueName in sourceKey.GetValueNames())
            {
                object objValue = sourceKey.GetValue(valueName);
                // Carries over the stored kind, such as DWORD, string or binary, so the copy does
                // not fall back to whatever kind SetValue would infer from the .NET type.
                RegistryValueKind valKind = sourceKey.GetValueKind(valueName);
                destinationKey.SetValue(valueName, objValue, valKind);
            }

            //For Each subKey 
            //Create a new subKey in destinationKey 
            //Call myself 
            foreach (string sourceSubKeyName in sourceKey.GetSubKeyNames())
            {
                // Each destination sub-key is created under the destination with the same name, so
                // the copied tree has the same shape as the source.
                using (RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName))
                using (RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName))
                {
                    CopyKey(sourceSubKey, destSubKey);
                }
            }
        }

        /// <summary>
        /// Reads a flag stored as a DWORD: any nonzero number gives true, for example 5 gives true
        /// and 0 gives false. A string value such as "true" is not recognised here and leaves the
        /// default.
        /// </summary>
        public static bool GetValue(RegistryKey hive, string keyPath, string name, bool defaultValue)
        {
            bool value = defaultValue;

            try
            {
                using (RegistryKey key = hive.OpenSubKey(keyPath))
                {
                    if (key != null)
                    {
                        object regValue = key.GetValue(name);

                        if (regValue != null)
                        {
                            if (regValue is int)
                                value = ((int)regValue) != 0;
                        }
                    }
                }
            }
            catch { }

            return value;
        }

        /// <summary>
        /// Returns the stored number only when the value is a DWORD, which GetValue boxes as int.
        /// Strings, QWORDs and other kinds fall back to the default.
        /// </summary>
        public static int GetValue(RegistryKey hive, string keyPath, string name, int defaultValue)
        {
            int value = defaultValue;

            try
            {
                using (RegistryKey key = hive.OpenSubKey(keyPath))
                {
                    if (key != null)
                    {
                        object regValue = key.GetValue(name);

                        if (regValue != null)
                        {
                            if (regValue is int)
                                value = (int)regValue;
                        }
                    }
                }
            }
            catch { }

            return value;
        }

        /// <summary>
        /// Only string-typed data replaces the default. A DWORD is not converted to text.
        /// </summary>
        public static string GetValue(RegistryKey hive, string keyPath, string name, string defaultValue)
        {
            string value = defaultValue;

            try
            {
                using (RegistryKey key = hive.OpenSubKey(keyPath))
                {
                    if (key != null)
                    {
                        object regValue = key.GetValue(name);

                        if (regValue != null)
                        {
                            if (regValue is string)
                                value = (string)regValue;
                        }
                    }
                }
            }
            catch { }

            return value;
        }

        /// <summary>
        /// Builds the path by appending each non-null part after a backslash. For example, base
        /// "Software\A" with application "B", section "Settings" and a null keyPath gives
        /// "Software\A\B\Settings". The read itself is then delegated to the hive overload on
        /// HKEY_CURRENT_USER.
        /// </summary>
        public static string GetValue(string basePath, string application, string section, string keyPath, string name, string defaultValue)
        {
            string value = defaultValue;
            try
            {
                string path = basePath;
                if (application != null)
                    path += "\\" + application;
                if (section != null)
                    path += "\\" + section;
                if (keyPath != null)
                    path += "\\" + keyPath;
                return GetValue(Microsoft.Win32.Registry.CurrentUser, path, name, defaultValue);
            }
            catch { }
            return value;
        }

        /// <summary>
        /// Unlike the hive-based int reader, this one also accepts a string holding an integer.
        /// "42" becomes 42, while "4.2" or "abc" fail TryParse and the default is kept.
        /// </summary>
        public static int GetValue(string basePath, string application, string section, string keyPath, string name, int defaultValue)
        {
            int value = defaultValue;
            try
            {
                string path = basePath;
                if (application != null)
                    path += "\\" + application;
                if (section != null)
                    path += "\\" + section;
                if (keyPath != null)
                    path += "\\" + keyPath;

                using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path))
                {
                    if (key != null)
                    {
                        object regValue = key.GetValue(name);

                        if (regValue != null)
                        {
                            if (regValue is int)
                                value = ((int)regValue);
                            else if (regValue is string)
                            {
                                if (int.TryParse((string)regValue, out int tmp))
                                    value = tmp;
                            }
                        }
                    }
                }

            }
            catch { }
            return value;

        }

        /// <summary>
        /// Accepts three stored forms. A DWORD is true when nonzero. A numeric string is true when
        /// it parses to a nonzero number, so "0" gives false. Otherwise the string is compared in
        /// lower case with "true" and "false", so "True" gives true and "yes" keeps the default.
        /// </summary>
        public static bool GetValue(string basePath, string application, string section, string keyPath, string name, bool defaultValue)
        {
            bool value = defaultValue;
            try
            {
                string path = basePath;
                if (application != null)
                    path += "\\" + application;
                if (section != null)
                    path += "\\" + section;
                if (keyPath != null)
                    path += "\\" + keyPath;

                using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path))
                {
                    if (key != null)
                    {
                        object regValue = key.GetValue(name);

                        if (regValue != null)
                        {
                            if (regValue is int)
                                value = ((int)regValue != 0);
                            else if (regValue is string)
                            {
                                if (int.TryParse((string)regValue, out int tmp))
                                    value = (tmp != 0);
                                else
                                {
                                    // Reached only when the string is not an integer. Any text
                                    // other than the two words leaves the value at the default.
                                    string strValue = (regValue as string).ToLower();
                                    if (strValue == "true")
                                        value = true;
                                    else if (strValue == "false")
                                        value = false;
                                }
                            }
                        }
                    }
                }

            }
            catch { }
            return value;

        }

        /// <summary>
        /// Reads a number stored either as a DWORD, so 3 becomes 3.0, or as text. Text is parsed
        /// with the invariant culture, so "2.5" reads the same on any locale, matching how the
        /// double SetValue overload writes it.
        /// </summary>
        public static double GetValue(string basePath, string application, string section, string keyPath, string name, double defaultValue)
        {
            double value = defaultValue;
            try
            {
                string path = basePath;
                if (application != null)
                    path += "\\" + application;
                if (section != null)
                    path += "\\" + section;
                if (keyPath != null)
                    path += "\\" + keyPath;

                using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path))
                {
                    if (key != null)
                    {
                        object regValue = key.GetValue(name);

                        if (regValue != null)
                        {
                            if (regValue is int)
                                value = (int)regValue;
                            else if (regValue is string)
                            {
                                // NumberStyles.Float allows a sign, a decimal point and an
                                // exponent but no thousands separators, so "1,000.5" is rejected
                                // and the default kept.
                                if (Double.TryParse((string)regValue, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out double dvalue))
                                    value = dvalue;
                            }
                        }
                    }
                }

            }
            catch { }
            return value;

        }

        /// <summary>
        /// CreateSubKey creates any missing keys along the path and opens the key for writing. Any
        /// failure is swallowed, so the caller gets no sign that the write was lost.
        /// </summary>
        public static void SetValue(string basePath, string application, string section, string keyPath, string name, string value)
        {
            if (IsDisabled)
                return;

            try
            {
                string path = basePath;
                if (application != null)
                    path += "\\" + application;
                if (section != null)
                    path += "\\" + section;
                if (keyPath != null)
                    path += "\\" + keyPath;
                using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(path))
                {
                    if (key != null)
                        key.SetValue(name, value);
                }
            }
            catch { }
        }

        /// <summary>
        /// An int is stored as a DWORD, which the int and bool readers accept directly.
        /// </summary>
        public static void SetValue(string basePath, string application, string section, string keyPath, string name, int value)
        {
            if (IsDisabled)
                return;

            try
            {
                string path = basePath;
                if (application != null)
                    path += "\\" + application;
                if (section != null)
                    path += "\\" + section;
                if (keyPath != null)
                    path += "\\" + keyPath;
                using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(path))
                {
                    if (key != null)
                        key.SetValue(name, value);
                }
            }
            catch { }
        }

        /// <summary>
        /// Stores the flag as DWORD 1 or 0 rather than as text. Both bool readers map this back
        /// with a nonzero test.
        /// </summary>
        public static void SetValue(string basePath, string application, string section, string keyPath, string name, bool value)
        {
            if (IsDisabled)
                return;

            try
            {
                string path = basePath;
                if (application != null)
                    path += "\\" + application;
                if (section != null)
                    path += "\\" + section;
                if (keyPath != null)
                    path += "\\" + keyPath;
                using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(path))
                {
                    if (key != null)
                        key.SetValue(name, value ? 1 : 0);
                }
            }
            catch { }
        }

        /// <summary>
        /// Stores the number as invariant-culture text with one decimal place. For example 3 is
        /// written as "3.0" and 2.46 as "2.5", so reading back through the double reader returns
        /// the rounded value, not the original.
        /// </summary>
        public static void SetValue(string basePath, string application, string section, string keyPath, string name, double value)
        {
            if (IsDisabled)
                return;

            try
            {
                string path = basePath;
                if (application != null)
                    path += "\\" + application;
                if (section != null)
                    path += "\\" + section;
                if (keyPath != null)
                    path += "\\" + keyPath;
                using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(path))
                {
                    if (key != null)
                        key.SetValue(name, value.ToString("F1", CultureInfo.InvariantCulture.NumberFormat));
                }
            }
            catch { }
        }

        /// <summary>
        /// The key is opened with write access, because deleting a value needs it. A missing key is
        /// skipped, and DeleteValue with false does not throw when the value is absent.
        /// </summary>
        public static void RemoveValue(string basePath, string application, string section, string keyPath, string name)
        {
            if (IsDisabled)
                return;

            try
            {
                string path = basePath;
                if (application != null)
                    path += "\\" + application;
                if (section != null)
                    path += "\\" + section;
                if (keyPath != null)
                    path += "\\" + keyPath;

                using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path, true))
                {
                    if (key != null)
                        key.DeleteValue(name, false);
                }
            }
            catch { }
        }

        /// <summary>
        /// Here name is a sub-key under the built path, not a value. The whole tree below it is
        /// deleted, and passing false means a missing sub-key does not throw.
        /// </summary>
        public static void RemoveKeyRecursive(string basePath, string application, string section, string keyPath, string name)
        {
            if (IsDisabled)
                return;

            try
            {
                string path = basePath;
                if (application != null)
                    path += "\\" + application;
                if (section != null)
                    path += "\\" + section;
                if (keyPath != null)
                    path += "\\" + keyPath;

                using (RegistryKey pKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path, true))
                {
                    if (pKey != null)
                        pKey.DeleteSubKeyTree(name, false);
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds the same path as the readers but, unlike them, without a try block. The lookup
        /// itself goes through CheckValueExists, which already swallows failures.
        /// </summary>
        public static bool ValueExists(string basePath, string application, string section, string keyPath, string valueName)
        {
            string path = basePath;
            if (application != null)
                path += "\\" + application;
            if (section != null)
                path += "\\" + section;
            if (keyPath != null)
                path += "\\" + keyPath;
            return CheckValueExists(path, valueName);
        }

        /// <summary>
        /// Writes one line per value in the form "full key path\value name",Kind,"value text". It
        /// first recurses into every sub-key, so a key's descendants appear in the output before
        /// the key's own values. The path argument is the name relative to keyName. Each recursive
        /// call passes the grown keyName with the child's name, so every line carries the full path
        /// below HKEY_CURRENT_USER.
        /// </summary>
        public static void ExportRegistryKeys(StreamWriter stream, string keyName, string path)
        {
            if (path != "")
                keyName = keyName + "\\" + path;
            using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyName))
            {
                if (key != null)
                {
                    //
                    // write all sub-keys
                    //
                    string[] subKeyNames = key.GetSubKeyNames();
                    foreach (var subKeyName in subKeyNames)
                        ExportRegistryKeys(stream, keyName, subKeyName);

                    //
                    // write all value names & their value
                    //
                    string[] valueNames = key.GetValueNames();
                    foreach (var valueName in valueNames)
                    {
                        Microsoft.Win32.RegistryValueKind vkKind = key.GetValueKind(valueName);

                        object value = key.GetValue(valueName);

                        // Value text is written with ToString and without escaping. A value
                        // containing a quote or comma therefore ends up inside the quoted field as
                        // is.
                        stream.WriteLine("\"" + keyName + "\\" + valueName + "\"," + vkKind.ToString() + ",\"" + value.ToString() + "\"");
                    }
                }
            }
        }

        /// <summary>
        /// Collects every value under a Settings key, and optionally one section below it, into a
        /// dictionary keyed by relative path. Which Settings key is read depends on whether one
        /// fixed key exists under HKEY_CURRENT_USER. If the key cannot be opened, the result is an
        /// empty dictionary.
        /// </summary>
        public static Dictionary<string, string> ExportRegistryValues(string section)
        {
            Dictionary<string, string> results = new Dictionary<string, string>();

            string keyName = DanceWizardDirKey + "\\" + DanceWizardAppKey + "\\Settings";
            if (CheckKeyExists(Microsoft.Win32.Registry.CurrentUser, @"Software\DanceWizard Software"))
                keyName = @"Software\DanceWizard Software\DanceWizard\Settings";
            else
                keyName = @"Software\Northwind Labs\DanceWizard\Settings";
            // A null, empty or whitespace-only section means the whole Settings key is exported.
            if (!String.IsNullOrWhiteSpace(section))
                keyName += "\\" + section;

            using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyName))
            {
                if (key != null)
                {
                    // The section is passed as the starting prefix, so every key in the result
                    // begins with the section name. For example, section "Colors" with a value
                    // "Back" gives the key "Colors\Back".
                    ExportRegistryValues(results, section, key);
                }
            }
            return results;
        }

        /// <summary>
        /// Walks the tree with values first and then sub-keys by recursion, adding each value's
        /// text under its path relative to the starting key. Continuing the example, a sub-key
        /// "Dark" holding "Fore" gives "Colors\Dark\Fore". With an empty prefix, the top-level
        /// values are keyed by their bare names.
        /// </summary>
        public static void ExportRegistryValues(Dictionary<string, string> results, string prefix, RegistryKey key)
        {
            //
            // write all value names & their value
            //
            string[] valueNames = key.GetValueNames();
            foreach (var valueName in valueNames)
            {
                string valueKey = String.IsNullOrWhiteSpace(prefix) ?valueName : prefix + @"\" + valueName;
                object value = key.GetValue(valueName);
                // The indexer overwrites an existing entry rather than throwing on a repeated key,
                // and values are stored as text whatever their kind.
                results[valueKey] = value.ToString();
            }

            //
            // write all sub-keys
            //
            string[] subKeyNames = key.GetSubKeyNames();
            foreach (var subKeyName in subKeyNames)
            {
                using (RegistryKey subKey = key.OpenSubKey(subKeyName))
                {
                    string subPrefix = String.IsNullOrWhiteSpace(prefix) ? subKeyName : prefix + @"\" + subKeyName;
                    // A sub-key that cannot be opened is skipped, but its siblings are still
                    // walked.
                    if (subKey != null)
                        ExportRegistryValues(results, subPrefix, subKey);
                }
            }
        }

        /// <summary>
        /// The DanceMaster overloads without a section read from the application's Settings key.
        /// The overloads that take a section read from that section directly under the application
        /// key instead.
        /// </summary>
        public static string GetDanceMasterValue(string name, string defaultValue)
        {
            return GetValue(DanceMasterDirKey, DanceMasterAppKey, "Settings", null, name, defaultValue);
        }
        public static int GetDanceMasterValue(string section, string name, int defaultValue)
        {
            return GetValue(DanceMasterDirKey, DanceMasterAppKey, section, null, name, defaultValue);
        }
        public static int GetDanceMasterValue(string name, int defaultValue)
        {
            return GetValue(DanceMasterDirKey, DanceMasterAppKey, "Settings", null, name, defaultValue);
        }
        public static bool GetDanceMasterValue(string section, string name, bool defaultValue)
        {
            return GetValue(DanceMasterDirKey, DanceMasterAppKey, section, null, name, defaultValue);
        }
        /// <summary>
        /// The DanceWizard shortcuts all read below the application's Settings key, with keyPath as
        /// an optional further sub-path.
        /// </summary>
        public static bool GetValue(string keyPath, string name, bool defaultValue)
        {
            return GetValue(DanceWizardDirKey, DanceWizardAppKey, "Settings", keyPath, name, defaultValue);
        }
        public static int GetValue(string keyPath, string name, int defaultValue)
        {
            return GetValue(DanceWizardDirKey, DanceWizardAppKey, "Settings", keyPath, name, defaultValue);
        }
        public static double GetValue(string keyPath, string name, double defaultValue)
        {
            return GetValue(DanceWizardDirKey, DanceWizardAppKey, "Settings", keyPath, name, defaultValue);
        }
        public static string GetValue(string keyPath, string name, string defaultValue)
        {
            return GetValue(DanceWizardDirKey, DanceWizardAppKey, "Settings", keyPath, name, defaultValue);
        }
        /// <summary>
        /// The same as the keyPath overloads, with a null keyPath, so the value is read directly
        /// from the Settings key.
        /// </summary>
        public static bool GetValue(string name, bool defaultValue)
        {
            return GetValue(DanceWizardDirKey, DanceWizardAppKey, "Settings", null, name, defaultValue);
        }
        public static string GetValue(string name, string defaultValue)
        {
            return GetValue(DanceWizardDirKey, DanceWizardAppKey, "Settings", null, name, defaultValue);
        }
        /// <summary>
        /// Writes go through the long overloads, so each one is skipped when disabled and creates
        /// the Settings path if it is missing.
        /// </summary>
        public static void SetValue(string keyPath, string name, bool value)
        {
            SetValue(DanceWizardDirKey, DanceWizardAppKey, "Settings", keyPath, name, value);
        }
        public static void SetValue(string keyPath, string name, int value)
        {
            SetValue(DanceWizardDirKey, DanceWizardAppKey, "Settings", keyPath, name, value);
        }
        public static void SetValue(string keyPath, string name, double value)
        {
            SetValue(DanceWizardDirKey, DanceWizardAppKey, "Settings", keyPath, name, value);
        }
        public static void SetValue(string keyPath, string name, string value)
        {
            SetValue(DanceWizardDirKey, DanceWizardAppKey, "Settings", keyPath, name, value);
        }
        /// <summary>
        /// The base key is fixed to DanceWizardDirKey, but the caller chooses the application and
        /// section.
        /// </summary>
        public static void RemoveValue(string application, string section, string keyPath, string name)
        {
            RemoveValue(DanceWizardDirKey, application, section, keyPath, name);
        }
        public static void RemoveValue(string keyPath, string name)
        {
            // This goes through the four-argument overload, so the path becomes DanceWizardDirKey,
            // DanceWizardAppKey, "Settings" and then keyPath, the same key the shortcut setters
            // write to.
            RemoveValue(DanceWizardAppKey, "Settings", keyPath, name);
        }
        /// <summary>
        /// Checks the same Settings path that the shortcut getters and setters use.
        /// </summary>
        public static bool ValueExists(string keyPath, string name)
        {
            return ValueExists(DanceWizardDirKey, DanceWizardAppKey, "Settings", keyPath, name);
        }
    }
}
