/*
 * Turns one audio file into a mono float sample stream at 44100 Hz. Loading opens a
 * CachedAudioFileReader, puts a WdlResamplingSampleProvider in front of it when the file's rate
 * differs, and records the channel count and the chosen AudioProcessingStyle. Read pulls
 * interleaved frames from whichever of the two is the source and reduces each frame to one sample.
 * Position and Length translate the reader's counts through SamplerRatio and the channel count.
 * The parameterless constructor loads no file, so TotalTime and Position report zero until one is
 * loaded, and Length needs a loaded file.
 */
using System;
using System.Media;
using Serilog;

using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System.IO;

namespace DanceWizard
{
    public class AudioFileProcessor : ISampleProvider, IDisposable
    {
        /// <summary>
        /// Starts as 44100 Hz mono float and is replaced at load with the source provider's rate,
        /// still mono, because Read hands out one sample per frame.
        /// </summary>
        public WaveFormat WaveFormat { get; private set;}
        public int BlockAlign { get { return this.WaveFormat.BlockAlign; } }
        private AudioProcessingStyle AudioProcessing;
        private CachedAudioFileReader FileReader;
        private WdlResamplingSampleProvider AudioResampler;
        /// <summary>
        /// Either the reader itself or the resampler wrapping it; Read pulls from this, while
        /// Position and Length go to the reader directly.
        /// </summary>
        private ISampleProvider SourceSampleProvider;
        /// <summary>
        /// Zero until a file is loaded; it divides the reader's interleaved counts into frame
        /// counts.
        /// </summary>
        private int ChannelCount;
        private AppSettings AppSettings { get { return App.AppContext.AppSettings; } }

        private const int BytesPerSample = 4;

        public TimeSpan TotalTime
        {
            get
            {
                if (this.FileReader != null)
                {
                    // Truncates to whole seconds, so 3.9 s reports as 3 s.
                    return new TimeSpan(0, 0, (int)this.FileReader.TotalTime.TotalSeconds);
                }
                else
                {
                    return new TimeSpan(0);
                }
            }
        }

        public AudioFileProcessor()
            : base()
        {
            this.WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(44100, 1);
            this.Position = 0;
            this.FileReader = null;
            this.AudioResampler = null;
            this.SourceSampleProvider = null;
            this.AudioProcessing = AudioProcessingStyle.MixStereoChannels;
            this.ChannelCount = 0;
            // 1.0 means no rate conversion; LoadAudioFile changes it only when it adds a
            // resampler.
            SamplerRatio = 1.0;
        }

        public AudioFileProcessor(string fileName, AudioProcessingStyle audioProcessing)
            : this()
        {
            this.LoadAudioFile(fileName, audioProcessing);
        }

        public void Dispose()
        {
            // Only the reader is disposed; the resampler and source references, which wrap it, are
            // just cleared.
            if (this.FileReader != null)
            {
                this.FileReader.Dispose();
                this.FileReader = null;
            }

            if (this.AudioResampler != null)
            {
                this.AudioResampler = null;
            }

            if (this.SourceSampleProvider != null)
            {
                this.SourceSampleProvider = null;
            }
        }

        private void LoadAudioFile(string fileName, AudioProcessingStyle audioProcessing)
        {
            this.FileReader = new CachedAudioFileReader(fileName);
            this.SourceSampleProvider = this.FileReader;
            this.ChannelCount = this.FileReader.WaveFormat.Channels;
            this.AudioProcessing = audioProcessing;

            // The constructor's 44100 is the target rate here, so a 48000 Hz file gets a resampler
            // and SamplerRatio 44100 / 48000 = 0.91875.
            if (this.WaveFormat.SampleRate != this.FileReader.WaveFormat.SampleRate)
            {
                this.AudioResampler = new WdlResamplingSampleProvider(this.FileReader, 44100);
                this.SourceSampleProvider = this.AudioResampler;
                this.SamplerRatio = (double)this.WaveFormat.SampleRate / this.FileReader.WaveFormat.SampleRate;
                Log.Verbose("AudioFileProcessor: {File} Length: {Length} {@Processing} {@WaveFormat} SamplerRatio: {SamplerRatio}", fileName, this.FileReader.Length, this.AudioProcessing, this.FileReader.WaveFormat, this.SamplerRatio.ToString("F2"));
            }
            else
            {
                Log.Verbose("AudioFileProcessor: {File} Length: {Length} {@Processing} {@WaveFormat}", fileName, this.FileReader.Length, this.AudioProcessing, this.FileReader.WaveFormat);
            }

            // After resampling the source runs at 44100; the output stays one channel because Read
            // folds the channels together.
            this.WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(this.SourceSampleProvider.WaveFormat.SampleRate, 1);
        }

        private double SamplerRatio;

        /// <summary>
        /// Scales a reader count to the output rate: with ratio 0.91875, 96000 becomes 88200;
        /// SamplerToFilePosition divides to go back, and the casts truncate both ways.
        /// </summary>
        private long FileToSamplerPosition(long value)
        {
            return (long)(this.SamplerRatio * value);
        }

        private long SamplerToFilePosition(long value)
        {
            return (long)(value / this.SamplerRatio);
        }

        public long Length
        {
            get
            {
                // Dividing by the channel count turns interleaved counts into frames, e.g. 88200 /
                // 2 = 44100 for a stereo file.
                return this.FileToSamplerPosition(this.FileReader.Length) / this.ChannelCount;
            }
        }

        public long Position
        {
            get
            {
                if (this.FileReader != null)
                {
                    return this.FileToSamplerPosition(this.FileReader.Position) / this.ChannelCount;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                if (this.FileReader != null)
                {
                    // Inverse of the getter: scale back to the reader's rate, then multiply by the
                    // channel count.
                    this.FileReader.Position = this.SamplerToFilePosition(value) * this.ChannelCount;
                }
            }
        }

        public int Read(float[] buffer, int offset, int sampleCount)
        {
            // Clearing first leaves zeros in any part of the requested range the source could not
            // fill.
            Array.Clear(buffer, offset, sampleCount);
            int samplesRead;

            if (this.ChannelCount == 1)
            {
                samplesRead = this.SourceSampleProvider.Read(buffer, offset, sampleCount);
            }
            else
            {
                // A new buffer holding sampleCount whole frames is made on each call; the returned
                // count is divided back to frames.
                float[] sampleBuffer = new float[sampleCount * this.ChannelCount];
                samplesRead = this.SourceSampleProvider.Read(sampleBuffer, offset, sampleCount * this.ChannelCount) / this.ChannelCount;

                for (int i = 0; i < samplesRead; i++)
                {
                    int k = i * this.ChannelCount;
                    switch (this.AudioProcessing)
                    {
                        case AudioProcessingStyle.ExtractLeftChannel:
                            buffer[offset + i] = sampleBuffer[k];
                            break;

                        case AudioProcessingStyle.ExtractRightChannel:
                            // Only the first two channels are used; with more channels the frame
                            // stride k skips the rest.
                            buffer[offset + i] = sampleBuffer[k + 1];
                            break;

                        case AudioProcessingStyle.MixStereoChannels:
                        default:
                            // Average of left and right, e.g. 0.4 and 0.2 give 0.3; any other
                            // style value also lands here.
                            buffer[offset + i] = (sampleBuffer[k] + sampleBuffer[k + 1]) / 2;
                            break;
                    }
                }
            }

            return samplesRead;
        }
    }
}
