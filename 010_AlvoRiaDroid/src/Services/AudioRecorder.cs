/*
 * Records 16 kHz mono 16-bit PCM from the microphone into a WAV file. StartRecording checks the
 * record-audio permission, and RecordAudio then starts the elapsed-time timer and an AudioRecord
 * and moves capture to a thread pool task. That task loops in WriteAudioDataToStorage while
 * isRecording is true, writing raw buffers to the file. StopRecording clears isRecording, which
 * ends the loop, and the task then closes the file and writes the 44-byte WAV header over its
 * start; capture also stops by itself once the size limit is passed. IsWaveFile separately checks
 * whether an existing file matches the accepted format.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Android;
using Android.Content.PM;
using Android.Media;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Microsoft.Extensions.Logging;
using Plugin.CurrentActivity;
using ValviMex.Logging.AppCenter;
using AlvoRia.Services.DeviceSoundFiles;
using LoggerExtensions = Microsoft.Extensions.Logging.LoggerExtensions;
using Timer = System.Timers.Timer;
using Encoding = System.Text.Encoding;

namespace AlvoRia.Droid.Services;

[DependencyRegistration(typeof(IAudioRecorder), DependencyRegistrationMethod.Singleton)]
public class AudioRecorder : Java.Lang.Object, IAudioRecorder
{
    /// <summary>
    /// Has no initializer, so permission requests carry the default request code 0.
    /// </summary>
    public static readonly int REQUEST_RECORD_AUDIO;
    string[]         permissions = { Manifest.Permission.RecordAudio };

    AudioRecord audioRecord;
    Stopwatch   stopwatch;
    Timer       timer;
    bool        isRecording;

    public event EventHandler<long> OnElapsedTimeChanged;
    public event EventHandler OnRecordingStarted;
    public event EventHandler OnRecordingStopped;
    public event EventHandler OnError;

    public AudioRecorder()
    {
    }

    void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        OnElapsedTimeChanged?.Invoke(this, stopwatch.ElapsedMilliseconds);
    }

    public void StartRecording(string filePath)
    {
        // Without the permission it only asks for it and returns: no recording starts, no event is
        // raised, and nothing here starts recording after the user answers.
        if (ContextCompat.CheckSelfPermission(CrossCurrentActivity.Current.Activity, permissions[0]) != Permission.Granted)
        {
            ActivityCompat.RequestPermissions(CrossCurrentActivity.Current.Activity, permissions, REQUEST_RECORD_AUDIO);
        }
        else
        {
            isRecording = true;
            // The .wav extension is appended here, so callers pass the path without it.
            RecordAudio(filePath + ".wav");
            OnRecordingStarted?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Returns true only when a recording was active, so a second call returns false. It can run on
    /// the capture thread when WriteAudioDataToStorage hits the size limit, so OnRecordingStopped
    /// may arrive off the UI thread.
    /// </summary>
    public bool StopRecording()
    {
        if (isRecording)
        {
            try
            {
                // Clearing the flag first ends the capture loop after its current Read, and the
                // loop then finalizes the file.
                isRecording = false;
                timer?.Stop();
                stopwatch?.Reset();
                timer.Elapsed -= Timer_Elapsed;
                OnRecordingStopped?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch (Exception)
            {
                OnError?.Invoke(this, EventArgs.Empty);
            }
        }

        return false;
    }

    /// <summary>
    /// Creates a fresh Stopwatch and Timer for each recording, so the reported elapsed time starts
    /// from zero.
    /// </summary>
    public void RecordAudio(string filePath)
    {
        stopwatch   = new Stopwatch();
        timer       = new Timer(1000);
        timer.Elapsed += Timer_Elapsed;

        stopwatch.Start();
        timer.Start();
        // The device minimum buffer for these settings; the same size is used for every Read and
        // every write.
        var bufferSize  = AudioRecord.GetMinBufferSize(16000, ChannelIn.Mono, Android.Media.Encoding.Pcm16bit);
        audioRecord     = new AudioRecord(AudioSource.Mic, 16000, ChannelIn.Mono, Android.Media.Encoding.Pcm16bit, bufferSize);
        isRecording     = true;

        // Read blocks, so capture runs on a thread pool task and this method returns at once.
        Task.Run(() =>
        {
            audioRecord.StartRecording();
            WriteAudioDataToStorage(bufferSize, filePath);
        });
    }

    void WriteAudioDataToStorage(int bufferSize, string filePath)
    {
        var data        = new byte[bufferSize];
        Stream outputStream = System.IO.File.Open(filePath, FileMode.Create);
        var channels    = 1;
        var sampleRate  = 16000;
        // 16 bits per sample times 16000 samples per second times 1 channel, divided by 8, gives
        // 32000 bytes per second for the header.
        var byteRate    = 16 * sampleRate * channels / 8;

        double fullAudioLength  = 0;

        BinaryWriter binaryWriter = new BinaryWriter(outputStream);

        while (isRecording)
        {
            var read = audioRecord.Read(data, 0, bufferSize);

            // -3 is the AudioRecord invalid-operation error code, and such reads are skipped; any
            // other result writes all bufferSize bytes.
            if (-3 != read)
            {
                // Checked before each write, so the file holds at most one buffer past 261000
                // bytes; at 32000 bytes per second that limit is about 8.2 seconds.
                if (fullAudioLength > 261000)
                {
                    StopRecording();
                    break;
                }

                binaryWriter.Write(data);
                fullAudioLength = fullAudioLength + data.Length;
            }
        }

        // The file has to be closed before WriteHeader reopens it.
        outputStream.Close();
        binaryWriter.Close();

        audioRecord.Stop();
        audioRecord.Release();

        // Runs only after capture ends, because the header needs the final file length.
        WriteHeader(filePath, channels, sampleRate, byteRate);
    }

    void WriteHeader(string filePath, int channels, int sampleRate, int byteRate)
    {
        // Opened without truncation, so the 44-byte header is written in place over the first 44
        // bytes of captured audio, and the rest of the file stays as data.
        var    dataStream        = System.IO.File.Open(filePath, FileMode.Open);
        // Example: a 64044-byte file gives 64000 bytes of audio and a RIFF chunk size of 64036,
        // where the 36 covers the header bytes after the first 8.
        long   totalAudioLength  = dataStream.Length - 44;
        long   totalDataLength   = totalAudioLength + 36;

        var    header            = GetWavFileHeaderByteArray(totalAudioLength, totalDataLength, sampleRate, channels, byteRate, 16);
        var headerBW             = new BinaryWriter(dataStream);

        headerBW.Write(header);
        dataStream.Close();
        headerBW.Close();
    }

    /// <summary>
    /// Builds the 44-byte PCM WAV header. Multi-byte fields are stored little-endian, lowest byte
    /// first, as the shifts and masks show, and only the low 32 bits of each long are kept.
    /// </summary>
    byte[] GetWavFileHeaderByteArray(long totalAudioLength, long totalDataLength, long sampleRate, int channels, long byteRate, int bitPerSample)
    {
        var hdr = new byte[44];
        hdr[0]  = (byte)'R';
        hdr[1]  = (byte)'I';
        hdr[2]  = (byte)'F';
        hdr[3]  = (byte)'F';

        hdr[4]  = (byte)(totalDataLength & 0xff);
        hdr[5]  = (byte)((totalDataLength >> 8) & 0xff);
        hdr[6]  = (byte)((totalDataLength >> 16) & 0xff);
        hdr[7]  = (byte)((totalDataLength >> 24) & 0xff);
        hdr[8]  = (byte)'W';
        hdr[9]  = (byte)'A';
        hdr[10] = (byte)'V';
        hdr[11] = (byte)'E';
        hdr[12] = (byte)'f'; // 'fmt ' chunk 
        hdr[13] = (byte)'m';
        hdr[14] = (byte)'t';
        hdr[15] = (byte)' ';
        hdr[16] = (byte)16; // Length of format data 
        hdr[17] = 0;
        hdr[18] = 0;
        hdr[19] = 0;
        hdr[20] = 1; // Type of format (1 is PCM) - 2 byte integer 
        hdr[21] = 0;
        hdr[22] = (byte)channels;
        hdr[23] = 0;
        hdr[24] = (byte)(sampleRate & 0xff);
        hdr[25] = (byte)((sampleRate >> 8) & 0xff);
        hdr[26] = (byte)((sampleRate >> 16) & 0xff);
        hdr[27] = (byte)((sampleRate >> 24) & 0xff);
        hdr[28] = (byte)(byteRate & 0xff);
        hdr[29] = (byte)((byteRate >> 8) & 0xff);
        hdr[30] = (byte)((byteRate >> 16) & 0xff);
        hdr[31] = (byte)((byteRate >> 24) & 0xff);
        // Fixed at 2 bytes per frame, the value for one channel of 16-bit samples.
        hdr[32] = 2; // Block align
        hdr[33] = 0;
        hdr[34] = (byte)bitPerSample;
        hdr[35] = 0;
        hdr[36] = (byte)'d';
        hdr[37] = (byte)'a';
        hdr[38] = (byte)'t';
        hdr[39] = (byte)'a';
        hdr[40] = (byte)(totalAudioLength & 0xff);
        hdr[41] = (byte)((totalAudioLength >> 8) & 0xff);
        hdr[42] = (byte)((totalAudioLength >> 16) & 0xff);
        hdr[43] = (byte)((totalAudioLength >> 24) & 0xff);

        return hdr;
    }

    /// <summary>
    /// Reads header fields at the offsets GetWavFileHeaderByteArray writes and accepts the file
    /// only if every nested check passes; any failure to open or read returns false.
    /// </summary>
    public bool IsWaveFile(System.IO.FileInfo file)
    {
        try
        {
            FileStream      fs  = new FileStream(file.FullName, FileMode.Open, FileAccess.Read);
            BinaryReader    br  = new BinaryReader(fs);

            string header       = Encoding.ASCII.GetString(br.ReadBytes(4)).ToLower();
            br.ReadInt32();
            string format       = Encoding.ASCII.GetString(br.ReadBytes(4)).ToLower();
            string format2      = Encoding.ASCII.GetString(br.ReadBytes(4)).ToLower();
            br.ReadInt32();
            int formatCode      = br.ReadInt16();
            // Read from offset 22, where the channel count is written, so the check below admits
            // only mono files.
            int formatCode2     = br.ReadInt16();
            int sampleRate      = br.ReadInt32();
            br.ReadInt32();
            // Read from offset 32, the block align field; bitsPerSample comes from offset 34.
            int formatChannels  = br.ReadInt16();
            int bitsPerSample   = br.ReadInt16();
            long audioLength    = file.Length - 44;

            br.Close();
            fs.Close();

            if (header.Equals("riff") && format.Equals("wave") && format2.Equals("fmt ") &&
                formatCode == 1 && formatCode2 == 1) // Check Sample
            {
                if (sampleRate == 8000 || sampleRate == 16000) // Check SampleRate
                {
                    // Audio length is the file size minus the 44 header bytes and may be at most
                    // 262100 bytes.
                    if (audioLength <= 262100) // Check File Length
                    {
                        if (formatChannels == 2 || formatChannels == 1) // Check Format Channels
                        {
                            if (bitsPerSample == 16 || bitsPerSample == 8) // Check bitsPerSample
                            {
                                return true; // Return Success.
                            }
                        }
                    }
                }
            }

            return false;
        }
        catch (System.Exception)
        {

        }

        return false;
    }

    /// <summary>
    /// Only unhooks the timer handler; the AudioRecord and the file are released by the capture
    /// task when its loop ends.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (disposing && timer != null)
        {
            timer.Elapsed -= Timer_Elapsed;
        }
    }
}
