using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;
using System.Windows.Media;
using NAudio.Wave;
using Serilog;

namespace DanceWizard
{
    // Helpers shared by the whole program.  The text, file and audio helpers do not touch WPF.
    public static class Utility
    {
        #region Checks

        //==  Assert  =========================================================
        /// <summary> Log an error when a condition the code relies on does not hold </summary>
        //=====================================================================
        public static void Assert(bool condition)
        {
            if (!condition)
            {
                // Only logs; execution continues after a failed assertion.
                Log.Error("Utility: Assertion failed {StackTrace}", Environment.StackTrace);
            }
        } //======================================================== Assert ===

        //==  VerifyUIThread  =================================================
        /// <summary> Check that the caller runs on the UI (dispatcher) thread </summary>
        //=====================================================================
        public static void VerifyUIThread()
        {
            // Without an Application object (before start-up or outside WPF) the check passes.
            Assert(Application.Current == null || Application.Current.Dispatcher.CheckAccess());
        } //================================================ VerifyUIThread ===

        //==  DanceWizardIsRunning  ===========================================
        /// <summary> Is another instance of DanceWizard running? </summary>
        //=====================================================================
        public static bool DanceWizardIsRunning()
        {
            using (Process current = Process.GetCurrentProcess())
            {
                Process[] processes = Process.GetProcessesByName(current.ProcessName);
                // The list includes this process, so only a different Id counts as another
                // instance.
                bool otherInstance = processes.Any(process => process.Id != current.Id);
                foreach (Process process in processes)
                {
                    // Every Process from GetProcessesByName is disposed; the current one is
                    // disposed by the using.
                    process.Dispose();
                }
                return otherInstance;
            }
        } //========================================== DanceWizardIsRunning ===

        //==  DanceMasterIsRunning  ===========================================
        /// <summary> Is DanceMaster, the older program sharing the database, running? (may throw) </summary>
        //=====================================================================
        public static bool DanceMasterIsRunning()
        {
            Process[] processes = Process.GetProcessesByName("DanceMaster");
            foreach (Process process in processes)
            {
                process.Dispose();
            }
            // The array's Length can still be read after its Process objects are disposed.
            return processes.Length > 0;
        } //========================================== DanceMasterIsRunning ===

        //==  TryDanceMasterIsRunning  ========================================
        /// <summary> Is DanceMaster running? False when the process list cannot be read </summary>
        //=====================================================================
        public static bool TryDanceMasterIsRunning()
        {
            try
            {
                return DanceMasterIsRunning();
            }
            catch (Exception exception)
            {
                Log.Warning("Utility: DanceMasterIsRunning Exception: {@Exception}", exception);
                // A failure to read the process list counts as not running.
                return false;
            }
        } //======================================= TryDanceMasterIsRunning ===

        #endregion // Checks

        #region Windows and Menus

        //==  RaiseWindowToTop  ===============================================
        /// <summary> Show the window (restoring it if minimized) and bring it in front of the others </summary>
        //=====================================================================
        public static void RaiseWindowToTop(Window window)
        {
            // A window that hid itself (XpsDocumentWindow showing its document in a RichTextDocumentWindow) stays hidden
            if (window.Visibility == Visibility.Hidden)
            {
                return;
            }
            if (!window.IsVisible)
            {
                window.Show();
            }
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            window.Activate();
            // Setting Topmost and clearing it again raises the window above the others without
            // leaving it always on top.
            window.Topmost = true;
            window.Topmost = false;
            window.Focus();
        } //============================================== RaiseWindowToTop ===

        //==  HideQuickAccessToolbar  =========================================
        /// <summary> Hide the quick access toolbar (the title row) of a Ribbon once it is loaded </summary>
        //=====================================================================
        public static void HideQuickAccessToolbar(object ribbon)
        {
            Ribbon theRibbon = ribbon as Ribbon;
            // Before the Ribbon's template is applied it has no visual children and nothing
            // changes. Otherwise the first row of its first child Grid gets zero height.
            if (theRibbon != null && VisualTreeHelper.GetChildrenCount(theRibbon) > 0)
            {
                Grid grid = VisualTreeHelper.GetChild(theRibbon, 0) as Grid;
                if (grid != null && grid.RowDefinitions.Count > 0)
                {
                    grid.RowDefinitions[0].Height = new GridLength(0);
                }
            }
        } //======================================== HideQuickAccessToolbar ===

        //==  AddMenuItem  ====================================================
        /// <summary> Add an item running the command to a context menu </summary>
        //=====================================================================
        public static void AddMenuItem(ContextMenu menu, string header, ICommand command, object commandParameter = null, bool isEnabled = true)
        {
            MenuItem menuItem = new MenuItem();
            menuItem.Header = header;
            menuItem.Command = command;
            menuItem.CommandParameter = commandParameter;
            menuItem.IsEnabled = isEnabled;
            menu.Items.Add(menuItem);
        } //=================================================== AddMenuItem ===

        //==  AddLicensedMenuItem  ============================================
        /// <summary> Add an item for a licensed feature: annotated with the feature state, disabled without a licence </summary>
        //=====================================================================
        public static void AddLicensedMenuItem(LicensedFeatureState state, ContextMenu menu, string header, ICommand command)
        {
            // Only Disabled turns the item off; trial and pre-release states keep it enabled, with
            // their annotation.
            AddMenuItem(menu, LicensedFeatureAnnotatedText(state, header), command, null, state != LicensedFeatureState.Disabled);
        } //=========================================== AddLicensedMenuItem ===

        //==  AddMenuSeparator  ===============================================
        /// <summary> Add a separator line to a context menu </summary>
        //=====================================================================
        public static void AddMenuSeparator(ContextMenu menu)
        {
            menu.Items.Add(new Separator());
        } //============================================== AddMenuSeparator ===

        //==  AddVenueListMenuItem  ===========================================
        /// <summary> Add a submenu with one item per venue, the venue being the command parameter </summary>
        //=====================================================================
        public static void AddVenueListMenuItem(ContextMenu menu, string header, IEnumerable<Venue> venues, ICommand command)
        {
            MenuItem venueMenu = new MenuItem();
            venueMenu.Header = header;
            foreach (Venue venue in venues)
            {
                MenuItem menuItem = new MenuItem();
                // In a WPF header "_" marks the access key; doubling it shows the underscore as
                // written.
                menuItem.Header = venue.Name.Replace("_", "__");   // no access keys in venue names
                menuItem.Command = command;
                menuItem.CommandParameter = venue;
                venueMenu.Items.Add(menuItem);
            }
            menu.Items.Add(venueMenu);
        } //========================================== AddVenueListMenuItem ===

        //==  GetScrollViewer  ================================================
        /// <summary> Find the ScrollViewer inside an element (e.g. a ListView); null if there is none </summary>
        //=====================================================================
        public static DependencyObject GetScrollViewer(DependencyObject element)
        {
            // Depth-first: the element itself, then each child's subtree in order; the first
            // ScrollViewer found is returned.
            if (element is ScrollViewer)
            {
                return element;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject scrollViewer = GetScrollViewer(VisualTreeHelper.GetChild(element, i));
                if (scrollViewer != null)
                {
                    return scrollViewer;
                }
            }
            return null;
        } //=============================================== GetScrollViewer ===

        //==  GetApplicationIcon  =============================================
        /// <summary> The icon of the DanceWizard program </summary>
        //=====================================================================
        public static System.Drawing.Icon GetApplicationIcon()
        {
            return System.Drawing.Icon.ExtractAssociatedIcon(Environment.ProcessPath);
        } //============================================ GetApplicationIcon ===

        //==  SetWindowIcon  ==================================================
        /// <summary> Give the top-level window with this title (e.g. the help window) the icon </summary>
        //=====================================================================
        public static void SetWindowIcon(string windowTitle, System.Drawing.Icon icon)
        {
            // With a null class name FindWindow matches by title alone. When no window has exactly
            // this title, nothing is changed.
            IntPtr windowHandle = FindWindow(null, windowTitle);
            if (windowHandle != IntPtr.Zero && icon != null)
            {
                // Both sizes are set: the small icon appears in the title bar, the big one in
                // Alt+Tab.
                SendMessage(windowHandle, WM_SETICON, (IntPtr)ICON_SMALL, icon.Handle);
                SendMessage(windowHandle, WM_SETICON, (IntPtr)ICON_BIG, icon.Handle);
            }
        } //================================================= SetWindowIcon ===

        private const uint WM_SETICON = 0x0080;
        private const int ICON_SMALL = 0;
        private const int ICON_BIG = 1;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr windowHandle, uint message, IntPtr wordParam, IntPtr longParam);

        //==  ShowFileDialog  =================================================
        /// <summary> Show an open/save file dialog; true when the user chose a file </summary>
        //=====================================================================
        public static bool ShowFileDialog(Microsoft.Win32.FileDialog dialog)
        {
            // ShowDialog returns bool?; null and false both count as no file chosen.
            return dialog.ShowDialog() == true;
        } //================================================ ShowFileDialog ===

        #endregion // Windows and Menus

        #region Text

        //==  LicensedFeatureAnnotatedText  ===================================
        /// <summary> The text followed by the state of the licensed feature, e.g. "Export [License Required]" </summary>
        //=====================================================================
        public static string LicensedFeatureAnnotatedText(LicensedFeatureState state, string text)
        {
            switch (state)
            {
                case LicensedFeatureState.Disabled:
                    // TrimEnd leaves one space before the annotation: "Export " gives "Export
                    // [License Required]". The default case returns the text unchanged, trailing
                    // spaces included.
                    return text.TrimEnd() + " [License Required]";

                case LicensedFeatureState.EnabledDuringTrialPeriod:
                    return text.TrimEnd() + " [Trial]";

                case LicensedFeatureState.EnabledDuringPreReleaseTesting:
                    return text.TrimEnd() + " [Pre-Release]";

                default:
                    return text;
            }
        } //================================== LicensedFeatureAnnotatedText ===

        //==  AdjustTimeSpanGranularity  ======================================
        /// <summary> Round the time to the nearest multiple of the given milliseconds </summary>
        //=====================================================================
        public static TimeSpan AdjustTimeSpanGranularity(TimeSpan value, int milliseconds)
        {
            // Zero or a negative granularity leaves the time unchanged, which also keeps the
            // division below from dividing by zero.
            if (milliseconds <= 0)
            {
                return value;
            }
            // Rounded in units of the granularity. 1234 ms at 100 gives 12.34, so 1200 ms; 1250 ms
            // gives 12.5, rounded away from zero to 13, so 1300 ms; -1250 ms gives -1300 ms.
            return TimeSpan.FromMilliseconds(Math.Round(value.TotalMilliseconds / milliseconds, MidpointRounding.AwayFromZero) * milliseconds);
        } //===================================== AdjustTimeSpanGranularity ===

        //==  TimeSpanAsText  =================================================
        /// <summary> The time as text in a format such as "m:ss" or "mm:ss" (default "m:ss.fff");
        /// negative times get a leading "-", and times of an hour or more the hours in front of the minutes </summary>
        //=====================================================================
        public static string TimeSpanAsText(TimeSpan value, string format)
        {
            string result = "";

            if (string.IsNullOrWhiteSpace(format))
            {
                format = "m:ss.fff";
            }
            if (value < TimeSpan.Zero)
            {
                result = "-";
                // A custom TimeSpan format shows no sign, so the sign is written here and the
                // value made positive.
                value = value.Negate();
            }
            // "m" shows only the minutes within the hour, so whole hours (days included) go in
            // front. 1:05:07.25 with "m:ss" gives "1:05:07", and 26 hours gives "26:00:00". A
            // format not starting with 'm' gets no hours.
            if (value.TotalHours >= 1 && format.StartsWith('m'))
            {
                result += ((int)value.TotalHours).ToString() + ":";
                if (!format.StartsWith("mm"))
                {
                    // "m" becomes "mm" so the minutes after the hours always have two digits.
                    format = "m" + format;
                }
            }

            // Every character that is not a TimeSpan format specifier is a literal (':', '.', ...)
            StringBuilder timeSpanFormat = new StringBuilder();
            foreach (char c in format)
            {
                // Literals must be escaped for TimeSpan.ToString: "m:ss.fff" becomes "m\:ss\.fff".
                // Any other letter is escaped too and so shown as written.
                if ("dhmsfF".IndexOf(c) < 0)
                {
                    timeSpanFormat.Append('\\');
                }
                timeSpanFormat.Append(c);
            }

            return result + value.ToString(timeSpanFormat.ToString());
        } //================================================ TimeSpanAsText ===

        //==  UppercaseFirst  =================================================
        /// <summary> The text with its first letter in upper case </summary>
        //=====================================================================
        public static string UppercaseFirst(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // char.ToUpper uses the current culture.
            return char.ToUpper(text[0]) + text.Substring(1);
        } //================================================ UppercaseFirst ===

        //==  ContainsAsSubstring  ============================================
        /// <summary> Does the text contain the substring, ignoring case? </summary>
        //=====================================================================
        public static bool ContainsAsSubstring(string text, string substring)
        {
            // An empty or null substring is contained in anything, null text included.
            if (string.IsNullOrEmpty(substring))
            {
                return true;
            }
            if (text == null)
            {
                return false;
            }
            return text.IndexOf(substring, StringComparison.CurrentCultureIgnoreCase) >= 0;
        } //=========================================== ContainsAsSubstring ===

        //==  FileNameForDisplay  =============================================
        /// <summary> A file or folder path short enough for a menu or a message:
        /// long paths keep their root and last parts, with "..." for the folders in between </summary>
        //=====================================================================
        public static string FileNameForDisplay(string fileName)
        {
            const int maximumLength = 60;

            if (string.IsNullOrEmpty(fileName) || fileName.Length <= maximumLength)
            {
                return fileName;
            }

            string root = Path.GetPathRoot(fileName);
            // Both separators split: "C:\Music/Dance\x.mp3" gives the parts "Music", "Dance" and
            // "x.mp3".
            string[] parts = fileName.Substring(root.Length).Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // Always keep the file name itself, then as many of the folders above it as fit
            string tail = parts[parts.Length - 1];
            // Folders are added from the file upwards while they fit. i stops at 1, so the first
            // folder after the root is always replaced by "...". The file name is kept even when
            // it alone is longer than the limit.
            for (int i = parts.Length - 2; i > 0; i--)
            {
                string longerTail = parts[i] + Path.DirectorySeparatorChar + tail;
                // The 4 is "..." plus its separator. With root "C:\" the kept tail may hold at
                // most 60 - 7 = 53 characters.
                if (root.Length + 4 + longerTail.Length > maximumLength)
                {
                    break;
                }
                tail = longerTail;
            }

            // Equal only when there is a single part after the root. Such a path is returned
            // whole, even when longer than 60 characters.
            if (tail.Length == fileName.Length - root.Length)
            {
                return fileName;
            }
            return root + "..." + Path.DirectorySeparatorChar + tail;
        } //============================================ FileNameForDisplay ===

        #endregion // Text

        #region Files

        //==  FilesContentsAreIdentical  ======================================
        /// <summary> Do the two files hold the same bytes? </summary>
        //=====================================================================
        public static bool FilesContentsAreIdentical(string file1, string file2)
        {
            FileInfo info1 = new FileInfo(file1);
            FileInfo info2 = new FileInfo(file2);

            // Different lengths decide the answer without reading either file.
            if (info1.Length != info2.Length)
            {
                return false;
            }

            using (FileStream stream1 = info1.OpenRead())
            using (FileStream stream2 = info2.OpenRead())
            {
                byte[] buffer1 = new byte[65536];
                byte[] buffer2 = new byte[65536];
                while (true)
                {
                    // Called this way, ReadAtLeast keeps reading until the buffer is full or the
                    // file ends, so both streams deliver chunks of the same size and stay aligned.
                    // A plain Read may return fewer bytes from one file than from the other.
                    int count1 = stream1.ReadAtLeast(buffer1, buffer1.Length, false);
                    int count2 = stream2.ReadAtLeast(buffer2, buffer2.Length, false);
                    if (count1 != count2 || !buffer1.AsSpan(0, count1).SequenceEqual(buffer2.AsSpan(0, count2)))
                    {
                        return false;
                    }
                    // Both streams are at their end and every chunk before matched.
                    if (count1 == 0)
                    {
                        return true;
                    }
                }
            }
        } //===================================== FilesContentsAreIdentical ===

        //==  CopyFile  =======================================================
        /// <summary> Copy a file, creating the destination folder, keeping the modification time.
        /// reportProgress (if given) receives (0, bytes copied since the last call) and stops the copy by returning false;
        /// returns false when the copy was stopped (the partial destination file is removed). Copy failures throw. </summary>
        //=====================================================================
        public static bool CopyFile(string source, string destination, CopyFileOptions options = CopyFileOptions.None, ReportCopyProgress<int, long> reportProgress = null)
        {
            string destinationDirectory = Path.GetDirectoryName(destination);
            if (!string.IsNullOrEmpty(destinationDirectory))
            {
                Directory.CreateDirectory(destinationDirectory);
            }

            // With CreateNew, opening the destination throws IOException when the file exists;
            // Create overwrites it.
            FileMode destinationMode = options.HasFlag(CopyFileOptions.FailIfDestinationExists) ? FileMode.CreateNew : FileMode.Create;
            bool completed = true;

            // FileShare.ReadWrite: a file another program (or DanceWizard) holds open for writing can still be copied
            using (FileStream sourceStream = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (FileStream destinationStream = new FileStream(destination, destinationMode, FileAccess.Write, FileShare.None))
            {
                byte[] buffer = new byte[1024 * 1024];
                int count;
                while ((count = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    destinationStream.Write(buffer, 0, count);
                    // Called after each chunk of up to 1 MiB is written, with the size of that
                    // chunk; the first argument is always 0.
                    if (reportProgress != null && !reportProgress(0, count))
                    {
                        completed = false;
                        break;
                    }
                }
            }

            // The streams are closed by now, which the partial destination file needs before it
            // can be deleted.
            if (!completed)
            {
                Log.Warning("Utility: CopyFile {Source} to {Destination} stopped", source, destination);
                File.Delete(destination);
                return false;
            }

            // Set after the destination stream is closed, since writing to the file sets its
            // modification time again. A stopped copy never gets here.
            File.SetLastWriteTimeUtc(destination, File.GetLastWriteTimeUtc(source));
            return true;
        } //====================================================== CopyFile ===

        //==  RemoveFile  =====================================================
        /// <summary> Delete the file if it exists; a failure is only logged </summary>
        //=====================================================================
        public static void RemoveFile(string fileName)
        {
            try
            {
                // A null, empty or missing file name does nothing.
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (Exception exception)
            {
                Log.Warning("Utility: RemoveFile {File} Exception: {@Exception}", fileName, exception);
            }
        } //==================================================== RemoveFile ===

        //==  VerifiedInitialDirectory  =======================================
        /// <summary> The folder for a file dialog to start in: the folder if it exists, otherwise "" </summary>
        //=====================================================================
        public static string VerifiedInitialDirectory(string directory)
        {
            if (!string.IsNullOrWhiteSpace(directory) && Directory.Exists(directory))
            {
                return directory;
            }
            return "";
        } //====================================== VerifiedInitialDirectory ===

        //==  VerifiedInitialDirectoryFromFileName  ===========================
        /// <summary> The folder of the file for a file dialog to start in, if it exists, otherwise "" </summary>
        //=====================================================================
        public static string VerifiedInitialDirectoryFromFileName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return "";
            }
            // Path.GetDirectoryName gives null for a root path and "" for a bare file name;
            // VerifiedInitialDirectory turns both into "".
            return VerifiedInitialDirectory(Path.GetDirectoryName(fileName));
        } //========================== VerifiedInitialDirectoryFromFileName ===

        #endregion // Files

        #region Audio

        //==  GetAudioInfo  ===================================================
        /// <summary> The duration of a wav, aiff or mp3 file; not valid for other files or unreadable ones </summary>
        //=====================================================================
        public static AudioFileInfo GetAudioInfo(string fileName)
        {
            try
            {
                // The extension chooses the reader, in any letter case. Other extensions fall
                // through to the invalid result below.
                switch (Path.GetExtension(fileName).ToLower())
                {
                    case ".wav":
                        using (WaveFileReader reader = new WaveFileReader(fileName))
                        {
                            // Returning inside the using still disposes the reader, which closes
                            // the file.
                            return new AudioFileInfo(reader.TotalTime);
                        }

                    case ".aif":
                    case ".aiff":
                        using (AiffFileReader reader = new AiffFileReader(fileName))
                        {
                            return new AudioFileInfo(reader.TotalTime);
                        }

                    case ".mp3":
                        return GetMp3Info(fileName);
                }
            }
            catch (Exception exception)
            {
                // Any failure, an unreadable file included, is only logged and gives the invalid
                // result.
                Log.Warning("Utility: GetAudioInfo {File} Exception: {@Exception}", fileName, exception);
            }

            return new AudioFileInfo();
        } //================================================== GetAudioInfo ===

        //==  GetMp3Info  =====================================================
        /// <summary> The duration of an mp3 file: the samples of all its frames (no decoding needed) </summary>
        //=====================================================================
        private static AudioFileInfo GetMp3Info(string fileName)
        {
            long sampleCount = 0;
            int sampleRate = 0;

            using (FileStream stream = File.OpenRead(fileName))
            {
                Id3v2Tag.ReadTag(stream);   // skips the ID3v2 tag, if any

                Mp3Frame frame;
                // With readData false the frame bodies are skipped, not loaded; LoadFromStream
                // returns null at the end of the stream.
                while ((frame = Mp3Frame.LoadFromStream(stream, false)) != null)
                {
                    sampleCount += frame.SampleCount;
                    // The duration uses the sample rate of the last frame. E.g. 38281 frames of
                    // 1152 samples at 44100 Hz give 44,099,712 / 44100 ≈ 1000 s.
                    sampleRate = frame.SampleRate;
                }
            }

            // With no frame found the result is invalid, and the division below is never reached.
            if (sampleRate == 0)
            {
                return new AudioFileInfo();
            }
            return new AudioFileInfo(TimeSpan.FromSeconds((double)sampleCount / sampleRate));
        } //==================================================== GetMp3Info ===

        #endregion // Audio
    }
}
