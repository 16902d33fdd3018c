using System.IO;

namespace DanceWizard
{
    // The cue card of a dance: the dance and its cue card (RTF) file.
    public class CueCard
    {
        //==  CueCard  ==============================================================
        /// <summary> The cue card of the dance; FilePath is null when the dance has no cue card file </summary>
        //===========================================================================
        public CueCard(Dance dance)
        {
            Dance = dance;
            if (dance.CueCardFileName != "")
            {
                FilePath = Path.Combine(dance.CueCardDirectoryPath, dance.CueCardFileName);
            }
            else
            {
                FilePath = null;
            }
        } //==================================================== CueCard ===

        public Dance Dance { get; private set; }

        public string FilePath { get; private set; }
    }
}
