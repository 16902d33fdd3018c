/*
 * Combines two mono AudioFileProcessor sources into one 44100 Hz stereo float WaveStream, the left
 * source on the left channel and the right source on the right. Position counts bytes of stereo
 * output; RecalculatePositionsAndDelays halves it, sets each source's position with the right one
 * shifted by RightChannelSampleCountOffset, and turns any stretch before a source's start into a
 * pending silence count. Read drains those silence counts first, then reads each source and
 * interleaves the samples, advancing Position by what was produced. Setting RightChannelDelay,
 * SetInitialDelay and pausing a side change the offset or position and then reposition the
 * sources, while SourceLock keeps Read and Position changes from interleaving.
 */
using System;
using System.Media;
using Serilog;

using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace DanceWizard
{
    public class AudioStreamProcessor : WaveStream, IDisposable
    {
        /// <summary>
        /// The numeric values 0 and 1 are each channel's interleave slot in the output buffer.
        /// </summary>
        private enum Channel
        {
            Left,
            Right
        }

        /// <summary>
        /// Guards the sources' positions and the delay counters, which both Read and the Position
        /// setter change.
        /// </summary>
        private readonly object SourceLock;

        private AppContext AppContext { get { return App.AppContext; } }
        private AppSettings AppSettings { get { return this.AppContext.AppSettings; } }

        private WaveFormat __WaveFormat;
        public override WaveFormat WaveFormat { get { return __WaveFormat; } }

        private AudioFileProcessor LeftChannel;
        private AudioFileProcessor RightChannel;

        /// <summary>
        /// Right source's shift relative to the left, in per-channel samples; positive means the
        /// right source starts later, negative means earlier.
        /// </summary>
        private long RightChannelSampleCountOffset;
        /// <summary>
        /// Silence frames still to emit before a source's own audio begins, counted down by Read.
        /// </summary>
        private long LeftChannelDelaySampleCount;
        private long RightChannelDelaySampleCount;

        /// <summary>
        /// Bounds for Position in stereo output bytes; Minimum drops below zero only when the right
        /// source starts first.
        /// </summary>
        public Range<long> PositionRange;
        /// <summary>
        /// A paused side outputs silence while the other keeps playing, and each paused block
        /// shifts the right offset.
        /// </summary>
        public (bool isMusicPaused, bool isVoicePaused) IsPaused;

        public AudioStreamProcessor()
            : base()
        {
            this.SourceLock = new object();
            this.__WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(44100, 2);
            this.LeftChannel = null;
            this.RightChannel = null;
            this.IsPaused = (false, false);
        }

        /// <summary>
        /// Drops the source references without disposing them, so the caller still owns both
        /// AudioFileProcessor objects. Because the class re-lists IDisposable, a call through an
        /// IDisposable reference reaches this method too.
        /// </summary>
        public new void Dispose()
        {
            this.LeftChannel = null;
            this.RightChannel = null;
            base.Dispose();
        }

        public AudioStreamProcessor(AudioFileProcessor leftChannel, AudioFileProcessor rightChannel, TimeSpan rightChannelDelay = new TimeSpan())
            : this()
        {
            this.LoadAudio(leftChannel, rightChannel, rightChannelDelay);
        }

        /// <summary>
        /// The left source must be set before RightChannelDelay, whose setter computes
        /// PositionRange from LeftChannel.Length; the right source may be null. Position restarts
        /// at zero.
        /// </summary>
        public void LoadAudio(AudioFileProcessor leftChannel, AudioFileProcessor rightChannel, TimeSpan rightChannelDelay)
        {
            this.LeftChannel = leftChannel;
            this.RightChannel = rightChannel;

            this.PositionRange = new Range<long>(0, 0);
            this.__Position = 0;

            this.LeftChannelDelaySampleCount = 0;
            this.RightChannelDelaySampleCount = 0;

            // Cleared so the setter starts from no delay before applying the requested one.
            this.__RightChannelDelay = new TimeSpan();
            this.RightChannelDelay = rightChannelDelay;

            this.RecalculatePositionsAndDelays();
        }

        public void SetInitialDelay(TimeSpan delay)
        {
            if (this.AppSettings.EnableDetailedAudioTraces)
            {
                Log.Verbose("AudioStreamProcessor: SetInitialDelay: {Time} OldPosition: {Pos1} NewPosition: {Pos2}",
                        delay, this.__Position, this.__Position - this.TimeSpanToSampleCount(delay) * 4);
            }

            // Moves the stream back by the delay: 0.5 s gives 44100 samples × 4 = 176400 bytes,
            // half a second of stereo float output; a start before Minimum is kept and plays as
            // leading silence.
            this.Position -= this.TimeSpanToSampleCount(delay) * 4;
            // Runs even when the setter saw no change, so the sources are repositioned either way.
            this.RecalculatePositionsAndDelays();
        }

        public long TimeSpanToSampleCount(TimeSpan timeSpan)
        {
            // Counts samples across both channels: 352800 bytes/s × 8 / 32 bits = 88200 per
            // second, so callers halve it for one channel.
            double bytesPerSec = this.WaveFormat.AverageBytesPerSecond * 8d / this.WaveFormat.BitsPerSample;

            return (long)(bytesPerSec * timeSpan.TotalSeconds);
        }

        public TimeSpan SampleCountToTimeSpan(long sampleCount, int millisecondGranularity)
        {
            double bytesPerSec = this.WaveFormat.AverageBytesPerSecond * 8d / this.WaveFormat.BitsPerSample;
            // Truncates to whole steps of millisecondGranularity, which must be nonzero: with 50,
            // 88200 samples give 20 steps, 1000 ms, while 88199 gives 19 steps, 950 ms.
            int granularity = 1000 / millisecondGranularity;

            return new TimeSpan(0, 0, 0, 0, millisecondGranularity * (int)((double)sampleCount * granularity / bytesPerSec));
        }

        private TimeSpan __RightChannelDelay;
        public TimeSpan RightChannelDelay
        {
            get { return this.__RightChannelDelay; }
            set
            {
                // The incoming delay is first adjusted with Utility.AdjustTimeSpanGranularity at
                // 50, then converted and halved to per-channel samples, 1 s giving 44100.
                TimeSpan newValue = Utility.AdjustTimeSpanGranularity(value, 50);
                if (this.AppSettings.EnableDetailedAudioTraces)
                {
                    Log.Verbose("AudioStreamProcessor: RightChannelRelativeDelay: {Delay}",
                           newValue);
                }

                this.UpdateRightChannelDelaySampleCount(this.TimeSpanToSampleCount(newValue) / 2);
                // Assigned after the update, so the stored delay is the adjusted value rather than
                // the one the update recomputes from the sample count.
                this.__RightChannelDelay = newValue;
                this.RecalculatePositionsAndDelays();
            }
        }

        private void UpdateRightChannelDelaySampleCount(long sampleCount)
        {
            // Doubles the per-channel count back to both-channel samples before converting, so an
            // offset of 44100 yields 1000 ms.
            this.__RightChannelDelay = this.SampleCountToTimeSpan(sampleCount * 2, 50);
            this.RightChannelSampleCountOffset = sampleCount;
            if (this.AppSettings.EnableDetailedAudioTraces)
            {
                Log.Verbose("AudioStreamProcessor: RightChannelSampleCount: {Count} {Delay}",
                           this.RightChannelSampleCountOffset,
                           this.TimeSpanToSampleCount(this.__RightChannelDelay) / 2);
            }

            // Offsets are scaled ×4 to per-channel bytes and ×2 to stereo bytes: an offset of
            // -1000 gives Minimum -8000, and any positive offset gives 0.
            this.PositionRange.Minimum = Math.Min(this.RightChannelSampleCountOffset * 4, 0) * 2;
            // The end is whichever source finishes last, counting the right one's shift; this
            // requires a left source.
            this.PositionRange.Maximum = Math.Max(this.LeftChannel.Length, this.RightChannel != null ? this.RightChannel.Length + this.RightChannelSampleCountOffset * 4 : 0) * 2;
            if (this.AppSettings.EnableDetailedAudioTraces)
            {
                Log.Verbose("AudioStreamProcessor: PositionRange: {Range} {Time1} : {Time2}", this.PositionRange,
                            TimeSpan.FromSeconds((double)this.PositionRange.Minimum / this.WaveFormat.AverageBytesPerSecond),
                            TimeSpan.FromSeconds((double)this.PositionRange.Maximum / this.WaveFormat.AverageBytesPerSecond));
            }
        }

        private long __Position;
        public override long Position
        {
            get
            {
                return this.__Position;
            }
            set
            {
                lock (this.SourceLock)
                {
                    // Aligns to an 8-byte stereo frame; the C# remainder keeps the sign, so -805
                    // becomes -800 and 805 becomes 800, both toward zero.
                    value -= value % 8;
                    if (value < this.PositionRange.Minimum)
                    {
                        // Positions before the range start are kept; they are played as leading silence.
                    }
                    else if (value > this.PositionRange.Maximum)
                    {
                        value = this.PositionRange.Maximum;
                    }

                    // Recomputing only on change keeps the sources' read positions and silence
                    // counts intact when the same position is set again.
                    if (this.__Position != value)
                    {
                        this.__Position = value;
                        this.RecalculatePositionsAndDelays();
                    }
                }
            }
        }

        private void RecalculatePositionsAndDelays()
        {
            // Half the stereo byte position is the per-channel position handed to each source.
            long effectivePos = this.__Position / 2;
            if (this.AppSettings.EnableDetailedAudioTraces)
            {
                Log.Verbose("AudioStreamProcessor: SetPosition: {Position} {Time} RightChannelSampleCountOffset: {Offset}",
                            this.__Position, TimeSpan.FromSeconds((double)this.__Position / this.WaveFormat.AverageBytesPerSecond),
                            this.RightChannelSampleCountOffset);
            }

            if (this.LeftChannel != null)
            {
                // A negative position starts the left source at zero and the gap becomes silence,
                // e.g. effectivePos -400 gives 400 / 4 = 100 silence samples.
                this.LeftChannel.Position = Math.Max(0, effectivePos);
                this.LeftChannelDelaySampleCount = (this.LeftChannel.Position - effectivePos) / 4;
                Log.Verbose("AudioStreamProcessor: LeftChannel.Position: {Position} {Time} DelaySampleCount: {Count}",
                            this.LeftChannel.Position, TimeSpan.FromSeconds((double)this.LeftChannel.Position / this.LeftChannel.WaveFormat.AverageBytesPerSecond),
                            this.LeftChannelDelaySampleCount);
            }

            if (this.RightChannel != null)
            {
                // Shifted back by the offset in bytes: offset 1000 and effectivePos 0 give -4000,
                // with 1000 - 0 = 1000 silence samples pending; a negative offset leaves no
                // silence.
                this.RightChannel.Position = effectivePos - (this.RightChannelSampleCountOffset * 4);
                this.RightChannelDelaySampleCount = Math.Max(0, this.RightChannelSampleCountOffset - (effectivePos / 4));
                Log.Verbose("AudioStreamProcessor: RightChannel.Position: {Position} {Time} DelaySampleCount: {Count}",
                            this.RightChannel.Position, TimeSpan.FromSeconds((double)this.RightChannel.Position / this.RightChannel.WaveFormat.AverageBytesPerSecond),
                            this.RightChannelDelaySampleCount);
            }
        }

        public override long Length
        {
            get { return this.PositionRange.Maximum; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // WaveBuffer views the same bytes as floats, hence the factor of four on count, offset
            // and the returned byte total.
            WaveBuffer waveBuffer = new WaveBuffer(buffer);
            int sampleCount = count / 4;
            int samplesRead = this.Read(waveBuffer.FloatBuffer, offset / 4, sampleCount);
            return samplesRead * 4;
        }

        public int Read(float[] buffer, int offset, int sampleCount)
        {
            int countLeft = 0;
            int countRight = 0;
            int countToRead;
            // Scratch space for one channel's half of the request, used by the left source and
            // then by the right.
            float[] sourceBuffer = new float[sampleCount / 2];

            lock (this.SourceLock)
            {
                if (this.LeftChannel != null)
                {
                    int remaining = sampleCount / 2;
                    if (!this.IsPaused.isMusicPaused)
                    {
                        if (this.LeftChannelDelaySampleCount > 0)
                        {
                            // Silence is taken from the pending count first, at most the whole
                            // block.
                            countToRead = (int)Math.Min(remaining, this.LeftChannelDelaySampleCount);

                            this.LeftChannelDelaySampleCount -= countToRead;

                            this.CopySilenceToOutputBuffer(buffer, offset + countLeft, Channel.Left, countToRead);
                            countLeft += countToRead;
                            remaining -= countToRead;
                        }

                        if (remaining > 0)
                        {
                            // Near its end the source may return fewer samples than asked; only
                            // that many are copied.
                            countToRead = this.LeftChannel.Read(sourceBuffer, 0, remaining);

                            this.CopyAudioToOutputBuffer(buffer, offset + countLeft * 2, Channel.Left, sourceBuffer, countToRead);
                            countLeft += countToRead;
                        }
                    }
                    else
                    {
                        // The left reader is not advanced; the right offset drops by this block's
                        // frames and PositionRange is recomputed, so the voice's placement
                        // relative to the music shifts by the paused time.
                        this.UpdateRightChannelDelaySampleCount(this.RightChannelSampleCountOffset - remaining);
                        this.CopySilenceToOutputBuffer(buffer, offset, Channel.Left, remaining);
                        countLeft += remaining;
                    }
                }

                if (this.RightChannel != null)
                {
                    int remaining = sampleCount / 2;
                    if (!this.IsPaused.isVoicePaused)
                    {
                        int countRead;

                        if (this.RightChannelDelaySampleCount > 0)
                        {
                            countRead = (int)Math.Min(remaining, this.RightChannelDelaySampleCount);

                            this.RightChannelDelaySampleCount -= countRead;

                            this.CopySilenceToOutputBuffer(buffer, offset + countRight, Channel.Right, countRead);
                            countRight += countRead;
                            remaining -= countRead;
                        }

                        if (remaining > 0)
                        {
                            countToRead = this.RightChannel.Read(sourceBuffer, 0, remaining);

                            this.CopyAudioToOutputBuffer(buffer, offset + countRight * 2, Channel.Right, sourceBuffer, countToRead);
                            countRight += countToRead;
                        }
                    }
                    else
                    {
                        // Mirror of the music pause: the right reader stays put and its offset
                        // grows by the block, so the voice resumes later relative to the music.
                        this.UpdateRightChannelDelaySampleCount(this.RightChannelSampleCountOffset + remaining);
                        this.CopySilenceToOutputBuffer(buffer, offset, Channel.Right, remaining);
                        countRight += remaining;
                    }
                }

                // The longer side decides the count returned; e.g. 512 left and 300 right frames
                // give 1024 floats and advance Position by 4096 bytes.
                sampleCount = 2 * Math.Max(countLeft, countRight);
                this.__Position += sampleCount * 4;
            }

            return sampleCount;
        }

        private void CopyAudioToOutputBuffer(float[] destBuffer, int offset, Channel channel, float[] sourceBuffer, int samplesRead)
        {
            for (int i = 0; i < samplesRead; i++)
            {
                // Frame i goes to slot 2i plus the channel index, so left fills even positions and
                // right fills odd ones.
                destBuffer[offset + (i * 2) + (int)channel] = sourceBuffer[i];
            }
        }

        private void CopySilenceToOutputBuffer(float[] destBuffer, int offset, Channel channel, int samplesCount)
        {
            for (int i = 0; i < samplesCount; i++)
            {
                destBuffer[offset + (i * 2) + (int)channel] = 0.0f;
            }
        }
    }
}
