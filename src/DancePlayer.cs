/*
 * Plays a Dance's music and, when available, its voice cues through the AudioPlayer base. It keeps
 * the player's tempo, volumes and right-channel delay in step with later edits to the dance.
 * LoadDance stores the dance and playlist entry and subscribes to the dance's property changes. It
 * resolves the music and voice cue file paths, warning the user and clearing a path when its file
 * is absent. It then applies tempo, volume and delay before loading audio in a channel layout
 * chosen by VoiceCuesLocation, and Dance_PropertyChanged reapplies the matching setting when a
 * watched property changes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Serilog;
using DanceWizard.Controls;

namespace DanceWizard
{
    public class DancePlayer : AudioPlayer
    {
        private AppContext AppContext { get { return App.AppContext; } }
        private AppSettings AppSettings { get { return this.AppContext.AppSettings; } }
        public Dance Dance { get; private set; }
        public PlaylistEntry PlaylistEntry { get; private set; }
        /// <summary>
        /// Reset to false by each LoadDance; no other code here reads or sets it.
        /// </summary>
        public bool DanceHistoryLogged;
        public bool IsTeach;
        public bool IsReview;
        /// <summary>
        /// Full path of the music file, or null once LoadDance finds no file there; when it is
        /// null, no audio is loaded.
        /// </summary>
        public string MusicFileName;
        /// <summary>
        /// Full path of the separate voice cues file; it is null unless VoiceCuesLocation is
        /// InSeparateFile and the file exists.
        /// </summary>
        public string VoiceCuesFileName;
        /// <summary>
        /// With no playlist entry, IsTeach and IsReview are both false.
        /// </summary>
        public DancePlayer(Dance dance, PlaylistEntry playlistDance = null) : this()
        {
            this.LoadDance(dance, playlistDance);
            this.IsTeach = playlistDance != null ? playlistDance.IsTeach : false;
            this.IsReview = playlistDance != null ? playlistDance.IsReview : false;
        }
        public DancePlayer() : base()
        {
        }
        public void LoadDance(Dance dance, PlaylistEntry playlistEntry)
        {
            this.Dance = dance;
            // Subscribes so that later edits to the dance update tempo, volume and delay on this
            // player.
            this.Dance.PropertyChanged += this.Dance_PropertyChanged;
            this.PlaylistEntry = playlistEntry;
            this.DanceHistoryLogged = false;
            this.IsTeach = playlistEntry != null ? playlistEntry.IsTeach : false;
            this.IsReview = playlistEntry != null ? playlistEntry.IsReview : false;

            this.MusicFileName = Path.Combine(this.Dance.MusicDirectoryPath, this.Dance.MusicFileName);
            // An empty MusicFileName makes Path.Combine return the directory itself, which
            // File.Exists reports as absent. That case therefore lands in the no-music-file
            // branch.
            if (!File.Exists(this.MusicFileName))
            {
                if (string.IsNullOrEmpty(this.Dance.MusicFileName))
                {
                    Log.Warning("DancePlayer: No music file");

                    CustomDialogBox.ShowDialog("No Music File", CustomDialogButton.OK, "Dance has no music file.");
                }
                else
                {
                    Log.Warning("DancePlayer: Music file {File} not found", this.MusicFileName);

                    CustomDialogBox.ShowDialog("Music File Missing", CustomDialogButton.OK, "Music file '" + this.MusicFileName + "' not found.");
                }

                // Cleared so the later steps treat the music as absent.
                this.MusicFileName = null;
            }

            if (this.Dance.VoiceCuesLocation == VoiceCuesLocation.InSeparateFile)
            {
                this.VoiceCuesFileName = Path.Combine(this.Dance.VoiceCuesDirectoryPath, this.Dance.VoiceCuesFileName);
                if (!File.Exists(this.VoiceCuesFileName))
                {
                    if (string.IsNullOrEmpty(this.Dance.VoiceCuesFileName))
                    {
                        Log.Warning("DancePlayer: No voice cues file");

                        CustomDialogBox.ShowDialog("No Voice Cues File", CustomDialogButton.OK, "Dance has no voice cues file.");
                    }
                    else
                    {
                        Log.Warning("DancePlayer: Voice cues file {File} not found", this.VoiceCuesFileName);

                        CustomDialogBox.ShowDialog("Voice Cues File Missing", CustomDialogButton.OK, "Voice cues file '" + this.VoiceCuesFileName + "' not found.");
                    }

                    this.VoiceCuesFileName = null;
                }
            }
            else
            {
                this.VoiceCuesFileName = null;
            }

            // These run only after both paths are resolved, because SetRightChannelDelay checks
            // VoiceCuesFileName.
            this.SetTempo();
            this.SetVolume();
            this.SetRightChannelDelay();

            // Without music, nothing is loaded, even if a voice cues file was found.
            if (this.MusicFileName != null)
            {
                switch (this.Dance.VoiceCuesLocation)
                {
                    case VoiceCuesLocation.NotRecorded:
                        this.LoadAudio(this.MusicFileName, AudioProcessingStyle.MixStereoChannels);
                        break;

                    case VoiceCuesLocation.InLeftChannel:
                        // The second file and style carry the voice cues, as the InSeparateFile
                        // case shows. Cues in the left channel therefore mean music is taken from
                        // the right channel and cues from the left, and the reverse for the right
                        // channel.
                        this.LoadAudio(this.MusicFileName, AudioProcessingStyle.ExtractRightChannel, this.MusicFileName, AudioProcessingStyle.ExtractLeftChannel);
                        break;

                    case VoiceCuesLocation.InRightChannel:
                        this.LoadAudio(this.MusicFileName, AudioProcessingStyle.ExtractLeftChannel, this.MusicFileName, AudioProcessingStyle.ExtractRightChannel);
                        break;

                    case VoiceCuesLocation.InSeparateFile:
                        if (this.VoiceCuesFileName != null)
                        {
                            this.LoadAudio(this.MusicFileName, AudioProcessingStyle.MixStereoChannels, this.VoiceCuesFileName, AudioProcessingStyle.MixStereoChannels);
                        }
                        else
                        {
                            // Falls back to music alone when the separate voice cues file is
                            // missing.
                            this.LoadAudio(this.MusicFileName, AudioProcessingStyle.MixStereoChannels);
                        }
                        break;
                }
            }
        }

        private void Dance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "MusicVolume":
                    this.SetVolume();
                    break;

                case "PlaySpeed":
                    this.SetTempo();
                    break;

                // A change of VoiceCuesLocation is matched but does nothing here. The audio keeps
                // the channel layout it was loaded with until LoadDance runs again.
                case "VoiceCuesLocation":
                    break;

                case "VoiceCuesVolume":
                    this.SetVolume();
                    break;

                // MusicStartTime also triggers a delay update, although SetRightChannelDelay reads
                // only VoiceCuesLocation, VoiceCuesDelay and VoiceCuesFileName.
                case "MusicStartTime":
                case "VoiceCuesDelay":
                    this.SetRightChannelDelay();
                    break;
            }
        }

        private void SetTempo()
        {
            // Example: a PlaySpeed of 450 gives a Tempo of 1.0, and 405 gives 0.9.
            this.Tempo = this.Dance.PlaySpeed / 450f;
        }

        private void SetVolume()
        {
            // The pair is music volume first and then voice cues volume. Each value is cast to
            // float before dividing, so 75 becomes 0.75 rather than an integer 0.
            this.Volume = ((float)this.Dance.MusicVolume / 100, (float)this.Dance.VoiceCuesVolume / 100);
        }

        private void SetRightChannelDelay()
        {
            // Only a separate voice cues file that was found gets a delay, taken from
            // VoiceCuesDelay. Each in-file layout, and a missing cue file, uses zero.
            switch (this.Dance.VoiceCuesLocation)
            {
                case VoiceCuesLocation.NotRecorded:
                    this.RightChannelDelay = new TimeSpan();
                    break;

                case VoiceCuesLocation.InLeftChannel:
                    this.RightChannelDelay = new TimeSpan();
                    break;

                case VoiceCuesLocation.InRightChannel:
                    this.RightChannelDelay = new TimeSpan();
                    break;

                case VoiceCuesLocation.InSeparateFile:
                    if (this.VoiceCuesFileName != null)
                    {
                        this.RightChannelDelay = this.Dance.VoiceCuesDelay;
                    }
                    else
                    {
                        this.RightChannelDelay = new TimeSpan();
                    }
                    break;
            }
        }
    }
}
