// Stand-in for Android's Android.Media namespace (Mono.Android), which can't run here: there is no
// sound device, so MediaPlayer reads the file it is given, "plays" it for the length its WAV header
// gives (or one second) and then raises Completion; AudioRecord delivers a quiet 440 Hz tone at the
// real rate of the format it was opened with.
using System;
using System.IO;
using System.Threading;
using Android.App;

namespace Android.Media
{
    public enum AudioSource
    {
        Default = 0,
        Mic = 1,
        VoiceCommunication = 7,
    }

    public enum ChannelIn
    {
        Default = 1,
        Mono = 16,
        Stereo = 12,
    }

    public enum Encoding
    {
        Invalid = 0,
        Default = 1,
        Pcm16bit = 2,
        Pcm8bit = 3,
        PcmFloat = 4,
    }

    public class MediaPlayer : Java.Lang.Object
    {
        private readonly object gate = new object();
        private string dataSource;
        private byte[] content;
        private State state = State.Idle;
        private Timer completionTimer;
        private DateTime startedAt;

        private enum State
        {
            Idle,
            Initialized,
            Prepared,
            Started,
            Stopped,
            Completed,
            End,
        }

        public event EventHandler Completion;

        public bool IsPlaying => state == State.Started;

        /// <summary>Length in milliseconds of the prepared file.</summary>
        public int Duration { get; private set; }

        public int CurrentPosition => state == State.Started ? Math.Min(Duration, (int)(DateTime.UtcNow - startedAt).TotalMilliseconds) : 0;

        public void SetDataSource(string path)
        {
            lock (gate)
            {
                if (state != State.Idle)
                {
                    throw new Java.Lang.IllegalStateException("setDataSource called in state " + state);
                }

                dataSource = path;
                state = State.Initialized;
            }
        }

        public void Prepare()
        {
            lock (gate)
            {
                if (state != State.Initialized && state != State.Stopped)
                {
                    throw new Java.Lang.IllegalStateException("prepare called in state " + state);
                }

                try
                {
                    content = File.ReadAllBytes(dataSource);
                }
                catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
                {
                    throw new Java.IO.IOException("Prepare failed.: status=0x1 (" + exception.Message + ")");
                }

                // Android decodes any supported format to find its length; here only a RIFF header
                // gives one, and any other file plays for a fixed second.
                Duration = WaveDurationMillis(content) ?? 1000;
                state = State.Prepared;
            }
        }

        public void Start()
        {
            lock (gate)
            {
                if (state != State.Prepared && state != State.Completed && state != State.Started)
                {
                    throw new Java.Lang.IllegalStateException("start called in state " + state);
                }

                // Android's start has no effect on a player already in the Started state, but here
                // it resets the position to zero and restarts the completion timer.
                state = State.Started;
                startedAt = DateTime.UtcNow;
                completionTimer?.Dispose();
                completionTimer = new Timer(_ => AndroidHost.Post(OnCompleted), null, Duration, Timeout.Infinite);
            }
        }

        public void Stop()
        {
            lock (gate)
            {
                // Stopping an idle player changes nothing (the device only logs it).
                if (state == State.Started || state == State.Prepared || state == State.Completed)
                {
                    state = State.Stopped;
                }

                completionTimer?.Dispose();
                completionTimer = null;
            }
        }

        public void Reset()
        {
            lock (gate)
            {
                completionTimer?.Dispose();
                completionTimer = null;
                dataSource = null;
                content = null;
                Duration = 0;
                state = State.Idle;
            }
        }

        public void Release()
        {
            Reset();
            state = State.End;
        }

        private void OnCompleted()
        {
            lock (gate)
            {
                if (state != State.Started)
                {
                    return;
                }

                state = State.Completed;
            }

            Completion?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The play time of a PCM WAV file from its header (data bytes / byte rate).</summary>
        private static int? WaveDurationMillis(byte[] bytes)
        {
            if (bytes.Length < 44 || bytes[0] != 'R' || bytes[1] != 'I' || bytes[2] != 'F' || bytes[3] != 'F')
            {
                return null;
            }

            var byteRate = BitConverter.ToInt32(bytes, 28);
            if (byteRate <= 0)
            {
                return null;
            }

            return (int)Math.Max(1, (bytes.Length - 44) * 1000L / byteRate);
        }
    }

    public class AudioRecord : Java.Lang.Object
    {
        public const int ErrorInvalidOperation = -3;

        private readonly int sampleRate;
        private readonly int channels;
        private readonly int bytesPerSample;
        private long framesDelivered;
        private DateTime startedAt;
        private bool recording;

        public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
        {
            sampleRate = sampleRateInHz;
            channels = channelConfig == ChannelIn.Stereo ? 2 : 1;
            // Android's PcmFloat uses four-byte samples, but this stub treats it, and every
            // encoding except Pcm8bit, as two-byte PCM. It also ignores the audio source and the
            // buffer size.
            bytesPerSample = audioFormat == Encoding.Pcm8bit ? 1 : 2;
        }

        /// <summary>40 ms of audio, as a device typically reports.</summary>
        public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat)
        {
            var channels = channelConfig == ChannelIn.Stereo ? 2 : 1;
            var bytes = audioFormat == Encoding.Pcm8bit ? 1 : 2;
            // Unlike Android, this never reports an unsupported configuration. For example, 44100
            // Hz stereo 16-bit gives 44100 * 2 * 2 / 25 = 7056 bytes.
            return sampleRateInHz * channels * bytes / 25;
        }

        public void StartRecording()
        {
            recording = true;
            framesDelivered = 0;
            startedAt = DateTime.UtcNow;
        }

        /// <summary>Blocks until the requested audio "has been recorded", then fills it with the tone.</summary>
        public int Read(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            if (!recording)
            {
                return ErrorInvalidOperation;
            }

            var frameSize = channels * bytesPerSample;
            var frames = sizeInBytes / frameSize;
            var due = startedAt.AddSeconds((double)(framesDelivered + frames) / sampleRate);
            var wait = due - DateTime.UtcNow;
            if (wait > TimeSpan.Zero)
            {
                Thread.Sleep(wait);
            }

            for (var frame = 0; frame < frames; frame++)
            {
                // Unlike Android, no microphone is read. Each frame is a 440 Hz sine at a tenth of
                // full scale, and framesDelivered carries the phase across calls.
                var sample = Math.Sin(2 * Math.PI * 440 * (framesDelivered + frame) / sampleRate) * 0.1;
                for (var channel = 0; channel < channels; channel++)
                {
                    var index = offsetInBytes + (frame * channels + channel) * bytesPerSample;
                    if (bytesPerSample == 1)
                    {
                        audioData[index] = (byte)(128 + sample * 127);
                    }
                    else
                    {
                        var value = (short)(sample * short.MaxValue);
                        audioData[index] = (byte)value;
                        audioData[index + 1] = (byte)(value >> 8);
                    }
                }
            }

            framesDelivered += frames;
            return frames * frameSize;
        }

        public void Stop() => recording = false;

        public void Release() => recording = false;
    }
}
