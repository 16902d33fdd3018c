using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using Serilog;

namespace DanceWizard
{
    // One dance of a dance module (.dm3). DanceModule zips one stage file per dance into the module;
    // StageContents writes the stage file of this dance, ExtractContents reads one back.
    //
    // Stage file (DanceModuleFormat.DanceWizardExportFormat): a zip archive holding
    //     DanceRecord.json         the dance's record: Dance.ToRecordData(), the Dances table's columns as text,
    //                              as a JSON object of column name to value
    //     <folder>/<file name>     each file of the dance, in the folder of its kind: Music, Cue Cards, Cue Sheets,
    //                              Standardized Cue Sheets, Voice Cues, Voice Intros, Videos, Cue Timing
    //                              (the folder tells which My Dances folder the file goes to on import)
    // Anything else is in no format ExtractContents knows.
    public class DanceModuleDance : Dance
    {
        public const string RecordEntryName = "DanceRecord.json";

        public const string MusicFolder = "Music";
        public const string CueCardFolder = "Cue Cards";
        public const string CueSheetFolder = "Cue Sheets";
        public const string StandardizedCueSheetFolder = "Standardized Cue Sheets";
        public const string VoiceCuesFolder = "Voice Cues";
        public const string VoiceIntrosFolder = "Voice Intros";
        public const string VideoFolder = "Videos";
        public const string CueTimingFolder = "Cue Timing";

        private bool __ProcessingEnabled;
        private DanceImportExportStatus __Status;
        private Dance __ExistingDance;
        private DifferenceList __DifferenceList;

        #region Constructors

        // A dance to be extracted from a module
        public DanceModuleDance(string moduleFileName, string moduleProcessingPath) : base()
        {
            ModuleFileName = moduleFileName;
            ModuleProcessingPath = moduleProcessingPath;
            ContentFileList = new List<DanceModuleDanceFile>();
            __ProcessingEnabled = false;
            __Status = new DanceImportExportStatus(ImportExportStatus.Unknown);
            __ExistingDance = null;
            __DifferenceList = null;
        }

        // A dance of the database to be exported into a module
        public DanceModuleDance(Dance dance, string moduleFileName, string moduleProcessingPath) : this(moduleFileName, moduleProcessingPath)
        {
            Update(dance);
        }

        #endregion // Constructors

        #region Properties

        public string ModuleFileName { get; private set; }

        // Folder in which the module is staged or extracted
        public string ModuleProcessingPath { get; set; }

        // The files the module brought, extracted into ModuleProcessingPath; each one's Directory is the folder of its kind
        public List<DanceModuleDanceFile> ContentFileList { get; private set; }

        public string DefaultModuleFileName
        {
            get
            {
                string name = Name ?? "";
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    name = name.Replace(c, '_');
                }
                return name + ".dm3";
            }
        }

        public bool ProcessingEnabled
        {
            get { return __ProcessingEnabled; }
            set
            {
                if (__ProcessingEnabled != value)
                {
                    __ProcessingEnabled = value;
                    Notify("ProcessingEnabled");
                }
            }
        }

        public DanceImportExportStatus Status
        {
            get { return __Status; }
            set
            {
                __Status = value;
                Notify("Status");
            }
        }

        // The database dance this imported dance matches (null: none). Setting it computes the differences
        // and the status: new dance, exact match, or changes to the existing dance.
        public Dance ExistingDance
        {
            get { return __ExistingDance; }
            set
            {
                __ExistingDance = value;
                if (value == null)
                {
                    DifferenceList = null;
                    Status = new DanceImportExportStatus(ImportExportStatus.NoMatchingDanceInDatabase);
                }
                else
                {
                    DifferenceList = GetDifferences(value);
                    Status = new DanceImportExportStatus(DifferenceList.Count > 0 ? ImportExportStatus.MatchExistingDanceWithDifferences : ImportExportStatus.ExactMatchExistingDance);
                }
                Notify("ExistingDance");
            }
        }

        // Differences between this dance (Value1) and the existing dance (Value2)
        public DifferenceList DifferenceList
        {
            get { return __DifferenceList; }
            private set
            {
                __DifferenceList = value;
                Notify("DifferenceList");
            }
        }

        #endregion // Properties

        #region Staging

        //==  StageContents  ========================================================
        /// <summary> Write the stage file of this dance (its record and files) into ModuleProcessingPath </summary>
        public bool StageContents(StringBuilderWrapper progressReporter, string stageFileName, bool exportVideoFiles)
        {
            Status = new DanceImportExportStatus(ImportExportStatus.PackagingInProgress);

            List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();
            AddContentFiles(progressReporter, files, MusicFolder, MusicFileList);
            AddContentFiles(progressReporter, files, CueCardFolder, CueCardFileList);
            AddContentFiles(progressReporter, files, CueSheetFolder, CueSheetFileList);
            AddContentFiles(progressReporter, files, StandardizedCueSheetFolder, StandardizedCueSheetFileList);
            AddContentFiles(progressReporter, files, VoiceCuesFolder, VoiceCuesFileList);
            AddContentFiles(progressReporter, files, VoiceIntrosFolder, VoiceIntrosFileList);
            if (exportVideoFiles)
            {
                AddContentFiles(progressReporter, files, VideoFolder, VideoFileList);
            }
            if (!String.IsNullOrEmpty(CueTimingFileName))
            {
                string cueTimingFilePath = Path.Combine(CueTimingDirectoryPath, CueTimingFileName);
                if (File.Exists(cueTimingFilePath))
                {
                    progressReporter.AppendLine(CueTimingFolder + ": " + CueTimingFileName);
                    files.Add(new KeyValuePair<string, string>(CueTimingFolder + "/" + CueTimingFileName, cueTimingFilePath));
                }
            }

            string stageFilePath = Path.Combine(ModuleProcessingPath, stageFileName);
            try
            {
                WriteStageFile(stageFilePath, ToRecordData(), files);
            }
            catch (Exception ex)
            {
                Log.Error("DanceModuleDance: Staging '{Dance}' into {File} Exception: {@Exception}", DisplayName, stageFilePath, ex);
                progressReporter.AppendLine("Staging " + DisplayName + " failed: " + ex.Message);
                return false;
            }

            Log.Information("DanceModuleDance: Staged '{Dance}' into {File} Files: {Count}", DisplayName, stageFilePath, files.Count);
            return true;
        } //============================================== StageContents ===

        private void AddContentFiles(StringBuilderWrapper progressReporter, List<KeyValuePair<string, string>> files, string folder, IEnumerable<LocalFile> fileList)
        {
            foreach (LocalFile file in fileList)
            {
                if (File.Exists(file.FilePath))
                {
                    progressReporter.AppendLine(folder + ": " + file.FileName);
                    files.Add(new KeyValuePair<string, string>(folder + "/" + file.FileName, file.FilePath));
                }
                else
                {
                    Log.Warning("DanceModuleDance: '{Dance}' file {File} not found", DisplayName, file.FilePath);
                    progressReporter.AppendLine(folder + ": " + file.FileName + " not found, left out");
                }
            }
        }

        //==  WriteStageFile  =======================================================
        /// <summary>
        /// Write a stage file: the record and the files, given as entry name ("folder/file name") and path.
        /// An entry name that comes twice is written once.
        /// </summary>
        public static void WriteStageFile(string stageFilePath, Dictionary<string, string> recordData, List<KeyValuePair<string, string>> files)
        {
            using (ZipArchive archive = ZipFile.Open(stageFilePath, ZipArchiveMode.Create))
            {
                ZipArchiveEntry recordEntry = archive.CreateEntry(RecordEntryName);
                using (Stream stream = recordEntry.Open())
                {
                    JsonSerializer.Serialize(stream, recordData, new JsonSerializerOptions { WriteIndented = true });
                }

                HashSet<string> entryNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { RecordEntryName };
                foreach (KeyValuePair<string, string> file in files)
                {
                    if (entryNames.Add(file.Key))
                    {
                        archive.CreateEntryFromFile(file.Value, file.Key);
                    }
                }
            }
        } //============================================== WriteStageFile ===

        #endregion // Staging

        #region Extraction

        //==  ExtractContents  ======================================================
        /// <summary> Read one entry of a module into this dance and its files; the format found </summary>
        public DanceModuleFormat ExtractContents(StringBuilderWrapper progressReporter, ZipArchiveEntry entry)
        {
            Status = new DanceImportExportStatus(ImportExportStatus.ExtractionInProgress);
            ContentFileList.Clear();

            DanceModuleFormat format = DanceModuleFormat.Unknown;
            Dictionary<string, string> recordData = null;
            if (entry.Name != "")
            {
                string extractPath = Path.Combine(ModuleProcessingPath, Guid.NewGuid().ToString("D"));
                Directory.CreateDirectory(extractPath);
                string stageFilePath = Path.Combine(extractPath, entry.Name);
                entry.ExtractToFile(stageFilePath);
                format = ReadStageFile(stageFilePath, Path.Combine(extractPath, "Contents"), out recordData, ContentFileList);
                File.Delete(stageFilePath);
            }

            if (format == DanceModuleFormat.Unknown)
            {
                Log.Warning("DanceModuleDance: {Module} entry '{Entry}' has an unrecognized format", ModuleFileName, entry.FullName);
                progressReporter.AppendLine("Unrecognized format: " + entry.FullName);
                Status = new DanceImportExportStatus(ImportExportStatus.UnrecognizedFormat);
                ContentFileList.Clear();
                return format;
            }

            // The record comes from another database: the dance is not in this one (yet)
            // (on the UI thread: a category new to the database is added to AppContext.CategoryList, which windows show)
            App.Current.Dispatcher.Invoke(() => Update(new Dance(recordData)));
            Id = ImportDanceId;

            progressReporter.AppendLine("Dance: " + DisplayName);
            foreach (DanceModuleDanceFile file in ContentFileList)
            {
                progressReporter.AppendLine(file.Directory + ": " + file.FileName);
            }
            Log.Information("DanceModuleDance: Extracted '{Dance}' from {Module} entry '{Entry}' Files: {Count}", DisplayName, ModuleFileName, entry.FullName, ContentFileList.Count);
            return format;
        } //============================================== ExtractContents ===

        //==  ReadStageFile  ========================================================
        /// <summary>
        /// Read a stage file: its record, and its files extracted under extractPath (added to files).
        /// DanceModuleFormat.Unknown when the file is not a stage file of the DanceWizard export format.
        /// </summary>
        public static DanceModuleFormat ReadStageFile(string stageFilePath, string extractPath, out Dictionary<string, string> recordData, List<DanceModuleDanceFile> files)
        {
            recordData = null;

            ZipArchive archive;
            try
            {
                archive = ZipFile.OpenRead(stageFilePath);
            }
            catch (InvalidDataException)
            {
                return DanceModuleFormat.Unknown;
            }

            using (archive)
            {
                ZipArchiveEntry recordEntry = archive.GetEntry(RecordEntryName);
                if (recordEntry == null)
                {
                    return DanceModuleFormat.Unknown;
                }

                try
                {
                    using (Stream stream = recordEntry.Open())
                    {
                        recordData = JsonSerializer.Deserialize<Dictionary<string, string>>(stream);
                    }
                }
                catch (JsonException)
                {
                    recordData = null;
                }
                if (recordData == null)
                {
                    return DanceModuleFormat.Unknown;
                }

                string fullExtractPath = Path.GetFullPath(extractPath);
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (entry.FullName == RecordEntryName || entry.Name == "")
                    {
                        continue;
                    }

                    string contentFilePath = Path.GetFullPath(Path.Combine(fullExtractPath, entry.FullName));
                    if (!contentFilePath.StartsWith(fullExtractPath + Path.DirectorySeparatorChar))
                    {
                        // not a file of a folder of the stage file
                        recordData = null;
                        return DanceModuleFormat.Unknown;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(contentFilePath));
                    entry.ExtractToFile(contentFilePath, true);
                    files.Add(new DanceModuleDanceFile(contentFilePath, entry.FullName));
                }
            }

            return DanceModuleFormat.DanceWizardExportFormat;
        } //============================================== ReadStageFile ===

        #endregion // Extraction
    }
}
