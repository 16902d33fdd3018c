using System.IO;

namespace DanceWizard
{
    // A file of a dance: its name and the folder it is kept in.
    public class LocalFile
    {
        //==  LocalFile  ============================================================
        /// <summary>
        /// A file in the given folder. A file name that is a full path (a video file chosen
        /// in another folder) keeps its own folder.
        /// </summary>
        //===========================================================================
        public LocalFile(string directoryPath, string fileName)
        {
            FilePath = Path.Combine(directoryPath, fileName);
            FileName = Path.GetFileName(fileName);
            OptimizedPath = Path.Combine(directoryPath, Path.ChangeExtension(FileName, ".wmv"));
        } //================================================== LocalFile ===

        // The file name without its folder
        public string FileName { get; private set; }

        // The full path of the file
        public string FilePath { get; private set; }

        // The path of the optimized (.wmv) equivalent of the file in the dance's folder
        public string OptimizedPath { get; private set; }

        public static explicit operator string(LocalFile file)
        {
            return file.FilePath;
        }
    }
}
