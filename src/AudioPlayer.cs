using System;
using Serilog;

using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace DanceWizard
{
    //==  AudioPlayer  ================================================================
    /// <summary> Plays one or two audio files as a stereo stream: the left channel
    /// carries the music, the right channel the voice cues. The sample chain is
    /// AudioFileProcessor (left, right) -> AudioStreamProcessor (voice delay, pause)
    /// -> channel volume, mute and fade out -> tempo (resampling); its end,
    /// SampleProvider, is handed to a WaveOutEvent when Play is called. </summary>
    //==================================================================================
    public class AudioPlayer : IDisposable
    {
        private AudioFileProcessor LeftChannel;
        private AudioFileProcessor RightChannel;
        private AudioStreamProcessor StreamProcessor;
        private ChannelVolumeSampleProvider ChannelVolume;
        private TempoSampleProvider TempoProvider;
        private WaveOutEvent OutputDevice;

        private (float music, float voice) __Volume;
        private (bool isMusicPaused, bool isVoicePaused) __IsPaused;
        private (bool isMusicMuted, bool isVoiceMuted) __IsMuted;
        private TimeSpan __RightChannelDelay;
        private float __Tempo;

        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public AudioPlayer()
        {
            this.__Volume = (1f, 1f);
            this.__IsPaused = (false, false);
            this.__IsMuted = (false, false);
            this.__RightChannelDelay = new TimeSpan();
            this.__Tempo = 1f;
        }

        public bool IsLoaded
        {
            get { return this.StreamProcessor != null; }
        }

        /// <summary> The end of the sample chain: 44.1 kHz IEEE float stereo, music left, voice right </summary>
        public ISampleProvider SampleProvider
        {
            get { return this.TempoProvider; }
        }

        public (float music, float voice) Volume
        {
            get { return this.__Volume; }
            set
            {
                this.__Volume = value;
                if (this.ChannelVolume != null)
                {
                    this.ChannelVolume.Volume = value;
                }
            }
        }

        public (bool isMusicMuted, bool isVoiceMuted) IsMuted
        {
            get { return this.__IsMuted; }
            set
            {
                this.__IsMuted = value;
                if (this.ChannelVolume != null)
                {
                    this.ChannelVolume.IsMuted = value;
                }
            }
        }

        public (bool isMusicPaused, bool isVoicePaused) IsPaused
        {
            get { return this.__IsPaused; }
            set
            {
                this.__IsPaused = value;
                if (this.StreamProcessor != null)
                {
                    this.StreamProcessor.IsPaused = value;
                }
            }
        }

        /// <summary> Delay of the voice (right channel) behind the music; while only one
        /// channel is paused the stream processor moves it, so it is read back from there </summary>
        public TimeSpan RightChannelDelay
        {
            get { return this.StreamProcessor != null ? this.StreamProcessor.RightChannelDelay : this.__RightChannelDelay; }
            set
            {
                this.__RightChannelDelay = value;
                if (this.StreamProcessor != null)
                {
                    this.StreamProcessor.RightChannelDelay = value;
                }
            }
        }

        /// <summary> Play speed: 1 is normal, above 1 faster (and higher), below 1 slower </summary>
        public float Tempo
        {
            get { return this.__Tempo; }
            set
            {
                this.__Tempo = value;
                if (this.TempoProvider != null)
                {
                    this.TempoProvider.Tempo = value;
                }
            }
        }

        /// <summary> Position in the stream (music time), settable to move playback </summary>
        public TimeSpan CurrentTime
        {
            get { return this.StreamProcessor != null ? this.StreamProcessor.CurrentTime : TimeSpan.Zero; }
            set
            {
                if (this.StreamProcessor != null)
                {
                    this.StreamProcessor.CurrentTime = value;
                }
            }
        }

        public TimeSpan TotalTime
        {
            get { return this.StreamProcessor != null ? this.StreamProcessor.TotalTime : TimeSpan.Zero; }
        }

        //==  LoadAudio  ==================================================================
        /// <summary> Builds the sample chain for the music file (left channel) and the
        /// optional voice cues file (right channel); the volume, mute, pause, voice delay
        /// and tempo set so far are applied to it </summary>
        //==================================================================================
        public void LoadAudio(string leftFileName, AudioProcessingStyle leftProcessing, string rightFileName = null, AudioProcessingStyle rightProcessing = AudioProcessingStyle.NoProcessing)
        {
            this.UnloadAudio();

            Log.Information("AudioPlayer: LoadAudio Left: {File1} {Processing1} Right: {File2} {Processing2}", leftFileName, leftProcessing, rightFileName, rightProcessing);

            this.LeftChannel = new AudioFileProcessor(leftFileName, leftProcessing);
            if (rightFileName != null)
            {
                this.RightChannel = new AudioFileProcessor(rightFileName, rightProcessing);
            }

            AudioStreamProcessor streamProcessor = new AudioStreamProcessor(this.LeftChannel, this.RightChannel);
            streamProcessor.RightChannelDelay = this.__RightChannelDelay;
            streamProcessor.IsPaused = this.__IsPaused;

            this.ChannelVolume = new ChannelVolumeSampleProvider(streamProcessor);
            this.ChannelVolume.Volume = this.__Volume;
            this.ChannelVolume.IsMuted = this.__IsMuted;
            this.TempoProvider = new TempoSampleProvider(this.ChannelVolume, this.__Tempo);
            this.StreamProcessor = streamProcessor;
        } //========================================================================= LoadAudio ===

        //==  Play  =======================================================================
        /// <summary> Starts (or continues) playing on the default output device </summary>
        //==================================================================================
        public void Play()
        {
            if (!this.IsLoaded)
            {
                Log.Warning("AudioPlayer: Play without audio loaded");
                return;
            }

            if (this.OutputDevice != null && this.OutputDevice.PlaybackState == PlaybackState.Playing)
            {
                return;
            }

            if (this.ChannelVolume.IsFadedOut)
            {
                // A fade out has ended the stream: finish that stop first
                this.Stop();
            }

            if (this.OutputDevice == null)
            {
                WaveOutEvent outputDevice = new WaveOutEvent();
                outputDevice.Init(this.TempoProvider);
                outputDevice.PlaybackStopped += this.OutputDevice_PlaybackStopped;
                this.OutputDevice = outputDevice;
            }

            this.OutputDevice.Play();
        } //============================================================================== Play ===

        //==  Stop  =======================================================================
        /// <summary> Stops at once, releases the output device and goes back to the start </summary>
        //==================================================================================
        public void Stop()
        {
            if (this.ChannelVolume != null)
            {
                this.ChannelVolume.CancelFadeOut();
            }

            if (this.OutputDevice != null)
            {
                this.OutputDevice.Dispose();
                this.OutputDevice = null;
            }

            if (this.StreamProcessor != null)
            {
                this.StreamProcessor.Position = 0;
            }
        } //============================================================================== Stop ===

        //==  Stop  =======================================================================
        /// <summary> Fades the sound out over fadeOut, after which the stream ends and the
        /// device stops (PlaybackStopped); stops at once when not playing or fadeOut is zero </summary>
        //==================================================================================
        public void Stop(TimeSpan fadeOut)
        {
            if (fadeOut > TimeSpan.Zero && this.OutputDevice != null && this.OutputDevice.PlaybackState == PlaybackState.Playing)
            {
                Log.Information("AudioPlayer: Fade out {Time}", fadeOut);
                this.ChannelVolume.BeginFadeOut(fadeOut);
            }
            else
            {
                this.Stop();
            }
        } //============================================================================== Stop ===

        private void OutputDevice_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (e.Exception != null)
            {
                Log.Error("AudioPlayer: Playback stopped: {Message}", e.Exception.Message);
            }

            this.PlaybackStopped?.Invoke(this, e);
        }

        private void UnloadAudio()
        {
            if (this.OutputDevice != null)
            {
                this.OutputDevice.PlaybackStopped -= this.OutputDevice_PlaybackStopped;
                this.OutputDevice.Dispose();
                this.OutputDevice = null;
            }

            this.TempoProvider = null;
            this.ChannelVolume = null;

            if (this.StreamProcessor != null)
            {
                this.StreamProcessor.Dispose();
                this.StreamProcessor = null;
            }

            if (this.LeftChannel != null)
            {
                this.LeftChannel.Dispose();
                this.LeftChannel = null;
            }

            if (this.RightChannel != null)
            {
                this.RightChannel.Dispose();
                this.RightChannel = null;
            }
        }

        public void Dispose()
        {
            this.UnloadAudio();
        }

        //==  ChannelVolumeSampleProvider  ================================================
        /// <summary> Reads the stereo stream into a cleared buffer (the stream leaves the
        /// slots of a channel that has ended untouched) and applies the music (left) and
        /// voice (right) volume, mute and a linear fade out; the stream ends when the
        /// fade out is over </summary>
        //==================================================================================
        private class ChannelVolumeSampleProvider : ISampleProvider
        {
            private readonly AudioStreamProcessor Source;
            private readonly object FadeLock = new object();
            private long FadeOutSampleCount;
            private long FadeOutSamplesRemaining;

            public (float music, float voice) Volume;
            public (bool isMusicMuted, bool isVoiceMuted) IsMuted;

            public ChannelVolumeSampleProvider(AudioStreamProcessor source)
            {
                this.Source = source;
            }

            public WaveFormat WaveFormat
            {
                get { return this.Source.WaveFormat; }
            }

            public bool IsFadedOut
            {
                get
                {
                    lock (this.FadeLock)
                    {
                        return this.FadeOutSampleCount > 0 && this.FadeOutSamplesRemaining == 0;
                    }
                }
            }

            public void BeginFadeOut(TimeSpan fadeOut)
            {
                lock (this.FadeLock)
                {
                    this.FadeOutSampleCount = Math.Max(1, (long)(fadeOut.TotalSeconds * this.WaveFormat.SampleRate));
                    this.FadeOutSamplesRemaining = this.FadeOutSampleCount;
                }
            }

            public void CancelFadeOut()
            {
                lock (this.FadeLock)
                {
                    this.FadeOutSampleCount = 0;
                    this.FadeOutSamplesRemaining = 0;
                }
            }

            public int Read(float[] buffer, int offset, int count)
            {
                lock (this.FadeLock)
                {
                    Array.Clear(buffer, offset, count);
                    if (this.FadeOutSampleCount > 0 && this.FadeOutSamplesRemaining == 0)
                    {
                        return 0;
                    }

                    int samplesRead = this.Source.Read(buffer, offset, count);
                    float musicVolume = this.IsMuted.isMusicMuted ? 0f : this.Volume.music;
                    float voiceVolume = this.IsMuted.isVoiceMuted ? 0f : this.Volume.voice;

                    for (int i = offset; i + 1 < offset + samplesRead; i += 2)
                    {
                        float fade = 1f;
                        if (this.FadeOutSampleCount > 0)
                        {
                            fade = (float)this.FadeOutSamplesRemaining / this.FadeOutSampleCount;
                            if (this.FadeOutSamplesRemaining > 0)
                            {
                                this.FadeOutSamplesRemaining--;
                            }
                        }

                        buffer[i] *= musicVolume * fade;
                        buffer[i + 1] *= voiceVolume * fade;
                    }

                    return samplesRead;
                }
            }
        } //======================================================= ChannelVolumeSampleProvider ===

        //==  TempoSampleProvider  ========================================================
        /// <summary> Changes the play speed by resampling the stream to SampleRate / Tempo
        /// and handing the samples on at the original SampleRate (speed and pitch change
        /// together, as with a turntable) </summary>
        //==================================================================================
        private class TempoSampleProvider : ISampleProvider
        {
            private readonly ISampleProvider Source;
            private ISampleProvider TempoSource;
            private float __Tempo;

            public TempoSampleProvider(ISampleProvider source, float tempo)
            {
                this.Source = source;
                this.TempoSource = source;
                this.__Tempo = 1f;
                this.Tempo = tempo;
            }

            public WaveFormat WaveFormat
            {
                get { return this.Source.WaveFormat; }
            }

            public float Tempo
            {
                get { return this.__Tempo; }
                set
                {
                    // A dance without a play speed plays at normal speed
                    float tempo = value > 0 ? value : 1f;
                    if (tempo != this.__Tempo)
                    {
                        this.__Tempo = tempo;
                        int sampleRate = (int)Math.Round(this.Source.WaveFormat.SampleRate / tempo);
                        if (sampleRate == this.Source.WaveFormat.SampleRate)
                        {
                            this.TempoSource = this.Source;
                        }
                        else
                        {
                            this.TempoSource = new WdlResamplingSampleProvider(this.Source, sampleRate);
                        }
                    }
                }
            }

            public int Read(float[] buffer, int offset, int count)
            {
                return this.TempoSource.Read(buffer, offset, count);
            }
        } //=============================================================== TempoSampleProvider ===
    }
}
