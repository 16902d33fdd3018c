using System;
using System.IO;
using Serilog;

using NAudio.Wave;

namespace DanceWizard
{
    //==  CachedAudioFileReader  ======================================================
    /// <summary> Reads a whole audio file (wav, mp3, aiff) into memory once, as IEEE float
    /// samples in the file's own sample rate and channel count, and serves it as an
    /// ISampleProvider. Length and Position count bytes of these float samples
    /// (4 bytes per sample, all channels interleaved), like NAudio's AudioFileReader. </summary>
    //==================================================================================
    public class CachedAudioFileReader : ISampleProvider, IDisposable
    {
        private const int BytesPerSample = 4;

        private float[] AudioData;
        private long __Position;

        public WaveFormat WaveFormat { get; private set; }

        public CachedAudioFileReader(string fileName)
        {
            using (WaveStream reader = OpenAudioFile(fileName))
            {
                ISampleProvider sampleProvider = reader.ToSampleProvider();
                this.WaveFormat = sampleProvider.WaveFormat;

                // Size the cache from the decoded length, then copy the decoded samples in one second blocks
                long expectedSampleCount = reader.Length / Math.Max(1, reader.WaveFormat.BitsPerSample / 8);
                this.AudioData = new float[expectedSampleCount];
                float[] block = new float[this.WaveFormat.SampleRate * this.WaveFormat.Channels];
                int sampleCount = 0;
                int samplesRead;
                while ((samplesRead = sampleProvider.Read(block, 0, block.Length)) > 0)
                {
                    if (sampleCount + samplesRead > this.AudioData.Length)
                    {
                        Array.Resize(ref this.AudioData, Math.Max(sampleCount + samplesRead, 2 * this.AudioData.Length));
                    }
                    Array.Copy(block, 0, this.AudioData, sampleCount, samplesRead);
                    sampleCount += samplesRead;
                }

                sampleCount -= sampleCount % this.WaveFormat.Channels;
                if (sampleCount != this.AudioData.Length)
                {
                    Array.Resize(ref this.AudioData, sampleCount);
                }
            }

            this.__Position = 0;
            Log.Verbose("CachedAudioFileReader: {File} {@WaveFormat} Samples: {Count} Time: {Time}", fileName, this.WaveFormat, this.AudioData.Length, this.TotalTime);
        }

        //==  OpenAudioFile  ==============================================================
        /// <summary> Opens a decoding reader for the file, chosen by its extension:
        /// mp3 through NAudio's frame reader with the Windows ACM MP3 decoder,
        /// aif/aiff through AiffFileReader, everything else as a wav file. </summary>
        //==================================================================================
        private static WaveStream OpenAudioFile(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".mp3":
                    return new Mp3FileReaderBase(fileName, mp3Format => new AcmMp3FrameDecompressor(mp3Format));

                case ".aif":
                case ".aiff":
                    return new AiffFileReader(fileName);

                default:
                    return new WaveFileReader(fileName);
            }
        } //====================================================================== OpenAudioFile ===

        public long Length
        {
            get { return this.AudioData != null ? this.AudioData.LongLength * BytesPerSample : 0; }
        }

        public long Position
        {
            get { return this.__Position; }
            set
            {
                long position = Math.Max(0, Math.Min(value, this.Length));
                this.__Position = position - (position % this.WaveFormat.BlockAlign);
            }
        }

        public TimeSpan TotalTime
        {
            get { return TimeSpan.FromSeconds((double)this.Length / this.WaveFormat.AverageBytesPerSecond); }
        }

        //==  Read  =======================================================================
        /// <summary> Copies the next samples from the cache and advances Position </summary>
        //==================================================================================
        public int Read(float[] buffer, int offset, int count)
        {
            if (this.AudioData == null)
            {
                return 0;
            }

            long sampleIndex = this.__Position / BytesPerSample;
            int samplesRead = (int)Math.Max(0, Math.Min(count, this.AudioData.LongLength - sampleIndex));
            if (samplesRead > 0)
            {
                Array.Copy(this.AudioData, sampleIndex, buffer, offset, samplesRead);
                this.__Position += samplesRead * BytesPerSample;
            }

            return samplesRead;
        } //=============================================================================== Read ===

        public void Dispose()
        {
            this.AudioData = null;
            this.__Position = 0;
        }
    }
}
