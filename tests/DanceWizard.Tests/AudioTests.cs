/*
 * Writes two one-second 44.1 kHz float WAV files into a temporary folder made for each test
 * instance. The tests then read them back through CachedAudioFileReader and AudioFileProcessor and
 * compare each sample with the same Left and Right formulas that produced it. xUnit creates a new
 * instance for each test, so every test gets its own folder, and Dispose deletes it. ReadAll
 * drains any ISampleProvider into one array so a whole stream can be checked sample by sample.
 * Further files (PCM16 WAV, AIFF, 22050 Hz) cover format conversion and resampling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;
using Xunit;

namespace DanceWizard.Tests
{
    // Audio chain of DancePlayer on small WAV files written here (no audio device is needed:
    // the samples are read from the chain, never played).
    public class AudioTests : IDisposable
    {
        /// <summary>
        /// Byte lengths in the tests are derived from this count, e.g. the stereo float file holds
        /// 44100 frames * 2 channels * 4 bytes = 352800 bytes.
        /// </summary>
        private const int Frames = 44100;   // one second
        private readonly string Folder;
        private readonly string StereoFile;  // music-like ramp left, another ramp right
        private readonly string VoiceFile;   // mono

        /// <summary>
        /// Both ramps repeat every 1000 frames: Left runs from 0.25 to 0.3499 and Right from -0.5
        /// to -0.3002. Their ranges never overlap, so a swapped channel or a mix shows up as a
        /// wrong value.
        /// </summary>
        private static float Left(int i) { return 0.25f + 0.0001f * (i % 1000); }
        private static float Right(int i) { return -0.5f + 0.0002f * (i % 1000); }

        public AudioTests()
        {
            // The GUID in "N" form makes the folder name unique, so separate instances never share
            // files.
            this.Folder = Path.Combine(Path.GetTempPath(), "DanceWizardAudioTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Folder);
            this.StereoFile = WriteFloatWav("stereo.wav", 44100, 2, Frames, (i, c) => c == 0 ? Left(i) : Right(i));
            // The lambda ignores the channel index and uses Right for the single channel.
            this.VoiceFile = WriteFloatWav("voice.wav", 44100, 1, Frames, (i, c) => Right(i));
        }

        public void Dispose()
        {
            // Recursive delete also removes every WAV and AIFF file a test wrote into the folder.
            Directory.Delete(this.Folder, true);
        }

        private string WriteFloatWav(string name, int sampleRate, int channels, int frames, Func<int, int, float> sample)
        {
            string path = Path.Combine(this.Folder, name);
            using (WaveFileWriter writer = new WaveFileWriter(path, WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, channels)))
            {
                // Samples are interleaved: frame i, channel c sits at i * channels + c, e.g. the
                // right sample of stereo frame 3 is at index 7.
                float[] data = new float[frames * channels];
                for (int i = 0; i < frames; i++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        data[i * channels + c] = sample(i, c);
                    }
                }
                // The writer's format is IEEE float, so the floats go to the file as 32-bit floats
                // and can be compared exactly when read back.
                writer.WriteSamples(data, 0, data.Length);
            }
            return path;
        }

        // Reads a provider to its end in blocks of an odd frame count, so that a voice delay ends inside a block
        private static float[] ReadAll(ISampleProvider provider, int blockFrames = 1201)
        {
            List<float> samples = new List<float>();
            // The buffer is sized in whole frames, so 1201 stereo frames is 2402 floats per Read.
            float[] buffer = new float[blockFrames * provider.WaveFormat.Channels];
            int count;
            // The loop stops at the first Read that returns 0; a shorter last block is handled by
            // copying only count values.
            while ((count = provider.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    samples.Add(buffer[i]);
                }
            }
            return samples.ToArray();
        }

        // ---- Run on Linux: CachedAudioFileReader and AudioFileProcessor never touch App ----

        [Fact]
        public void CachedAudioFileReader_ServesFloatSamplesWithByteLengthAndPosition()
        {
            using (CachedAudioFileReader reader = new CachedAudioFileReader(this.StereoFile))
            {
                Assert.Equal(WaveFormatEncoding.IeeeFloat, reader.WaveFormat.Encoding);
                Assert.Equal(2, reader.WaveFormat.Channels);
                Assert.Equal(Frames * 2 * 4, reader.Length);              // bytes of float samples
                Assert.Equal(TimeSpan.FromSeconds(1), reader.TotalTime);

                // A stereo float frame is 8 bytes, so 1001 * 8 is the start of frame 1001 and the
                // extra 3 bytes land inside that frame.
                reader.Position = 1001 * 8 + 3;                          // aligned down to a whole frame
                Assert.Equal(1001 * 8, reader.Position);
                float[] buffer = new float[4];
                // Four floats are two whole frames starting at frame 1001, left then right.
                Assert.Equal(4, reader.Read(buffer, 0, 4));
                Assert.Equal(new[] { Left(1001), Right(1001), Left(1002), Right(1002) }, buffer);

                reader.Position = -80;                                    // a voice delay sets negative positions
                Assert.Equal(0, reader.Position);
            }
        }

        [Fact]
        public void CachedAudioFileReader_ReadsPcm16WavAndAiff()
        {
            string wav = Path.Combine(this.Folder, "pcm16.wav");
            using (WaveFileWriter writer = new WaveFileWriter(wav, new WaveFormat(22050, 16, 2)))
            {
                for (int i = 0; i < 100; i++)
                {
                    // On a 16-bit format each float is converted to a short, so the values come
                    // back only approximately.
                    writer.WriteSample(0.5f);
                    writer.WriteSample(-0.25f);
                }
            }
            string aiff = Path.Combine(this.Folder, "pcm16.aiff");
            using (AiffFileWriter writer = new AiffFileWriter(aiff, new WaveFormat(22050, 16, 2)))
            {
                byte[] frame = new byte[4];
                // 16384 and -8192 are 0.5 and -0.25 of the 16-bit full scale 32768, the same
                // values the WAV holds.
                BitConverter.GetBytes((short)16384).CopyTo(frame, 0);
                BitConverter.GetBytes((short)-8192).CopyTo(frame, 2);
                for (int i = 0; i < 100; i++)
                {
                    writer.Write(frame, 0, 4);
                }
            }

            foreach (string file in new[] { wav, aiff })
            {
                using (CachedAudioFileReader reader = new CachedAudioFileReader(file))
                {
                    Assert.Equal(22050, reader.WaveFormat.SampleRate);
                    // Length counts bytes of the float output, not of the 16-bit source: 100
                    // frames * 2 channels * 4 bytes = 800, twice the 400 data bytes in the file.
                    Assert.Equal(100 * 2 * 4, reader.Length);
                    float[] buffer = new float[2];
                    reader.Read(buffer, 0, 2);
                    // Precision 3 leaves room for the 16-bit quantization on the way to float.
                    Assert.Equal(0.5f, buffer[0], 3);
                    Assert.Equal(-0.25f, buffer[1], 3);
                }
            }
        }

        [Fact]
        public void AudioFileProcessor_ExtractsOrMixesOneChannel()
        {
            foreach (AudioProcessingStyle style in new[] { AudioProcessingStyle.ExtractLeftChannel, AudioProcessingStyle.ExtractRightChannel, AudioProcessingStyle.MixStereoChannels })
            {
                using (AudioFileProcessor processor = new AudioFileProcessor(this.StereoFile, style))
                {
                    Assert.Equal(1, processor.WaveFormat.Channels);
                    // Mono float output is 44100 frames * 4 bytes = 176400 bytes.
                    Assert.Equal(Frames * 4, processor.Length);               // bytes of the mono float stream
                    // Blocks of 1000 do not divide 44100, so the last Read returns a partial
                    // block.
                    float[] samples = ReadAll(processor, 1000);
                    Assert.Equal(Frames, samples.Length);
                    for (int i = 0; i < Frames; i++)
                    {
                        float expected = style == AudioProcessingStyle.ExtractLeftChannel ? Left(i)
                                       : style == AudioProcessingStyle.ExtractRightChannel ? Right(i)
                                       : (Left(i) + Right(i)) / 2;            // the mix averages the channels
                        Assert.Equal(expected, samples[i]);
                    }
                }
            }
        }

        [Fact]
        public void AudioFileProcessor_ResamplesTo44100()
        {
            // One second of constant 0.5, mono at half the target rate.
            string file = WriteFloatWav("low.wav", 22050, 1, 22050, (i, c) => 0.5f);
            using (AudioFileProcessor processor = new AudioFileProcessor(file, AudioProcessingStyle.MixStereoChannels))
            {
                Assert.Equal(44100, processor.WaveFormat.SampleRate);
                // Length reports the resampled stream: 44100 frames * 4 bytes.
                Assert.Equal(44100 * 4, processor.Length);
                float[] samples = ReadAll(processor, 1000);
                // The resampler may give a few samples more or fewer than the exact count, so a
                // margin of 200 is allowed.
                Assert.InRange(samples.Length, 44100 - 200, 44100 + 200);
                // Sample 20000 lies well inside the stream, where a constant input should still
                // read 0.5.
                Assert.Equal(0.5f, samples[20000], 3);
            }
        }

    }
}
