/*
 * Plays an audio file through one reused Android MediaPlayer and reports progress through events.
 * StartPlaying hands off to PlayAudio, which first runs StopPlaying to reset the player, then
 * loads, prepares and starts the file and hooks the one-second timer and the completion handler.
 * StopPlaying removes those hooks again, so each play cycle holds at most one of each. A Stopwatch
 * measures elapsed time, and the timer reports it every 1000 ms. Failures in either path raise
 * OnPlayerError instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Android.Media;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using AlvoRia.Services.DeviceSoundFiles;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using Timer = System.Timers.Timer;

namespace AlvoRia.Droid.Services;

[DependencyRegistration(typeof(IAudioPlayer), DependencyRegistrationMethod.Singleton)]
public class AudioPlayer : Java.Lang.Object, IAudioPlayer
{
    MediaPlayer mediaPlayer;
    Stopwatch   stopwatch;
    Timer       timer;

    public event EventHandler<long> OnPlayerElapsedTimeChanged;
    public event EventHandler       OnPlayerStarted;
    public event EventHandler       OnPlayerStopped;
    public event EventHandler       OnPlayerError;

    public AudioPlayer()
    {
        stopwatch   = new Stopwatch();
        timer       = new Timer(1000);
        mediaPlayer = new MediaPlayer();
    }

    void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        // Raised on the timer's thread pool thread, not the UI thread; the value restarts from
        // zero each play because StopPlaying resets the stopwatch.
        OnPlayerElapsedTimeChanged?.Invoke(this, stopwatch.ElapsedMilliseconds);
    }

    /// <summary>
    /// Returns before playback begins, since PlayAudio is async void and waits 500 ms first;
    /// callers learn the outcome only from OnPlayerStarted or OnPlayerError.
    /// </summary>
    public void StartPlaying(string filePath)
    {
        PlayAudio(filePath);
    }

    public void StopPlaying()
    {
        try
        {
            // Unhooked here so that PlayAudio, which hooks it again, leaves exactly one completion
            // handler attached.
            mediaPlayer.Completion -= MediaPlayer_Completion;
            try
            {
                mediaPlayer?.Stop();
            }
            catch (Java.Lang.IllegalStateException)
            {
                // Stop is not valid before the player is prepared; Reset below still returns it to idle.
            }
            // Reset returns the player to the idle state, which SetDataSource in PlayAudio
            // requires.
            mediaPlayer?.Reset();
            timer?.Stop();
            stopwatch?.Reset();
            timer.Elapsed -= Timer_Elapsed;
            OnPlayerStopped?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception)
        {
            OnPlayerError?.Invoke(this, EventArgs.Empty);
        }
    }

    async void PlayAudio(string filePath)
    {
        try
        {
            // Also raises OnPlayerStopped even when nothing was playing.
            StopPlaying();
            await Task.Delay(500);
            mediaPlayer.SetDataSource(filePath);
            mediaPlayer.Prepare();
            mediaPlayer.Start();
            timer.Elapsed += Timer_Elapsed;
            stopwatch?.Start();
            timer?.Start();
            mediaPlayer.Completion += MediaPlayer_Completion;
            OnPlayerStarted?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception)
        {
            OnPlayerError?.Invoke(this, EventArgs.Empty);
        }
    }

    void MediaPlayer_Completion(object sender, EventArgs e)
    {
        StopPlaying();
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing)
        {
            timer.Elapsed -= Timer_Elapsed;
            timer.Dispose();
            mediaPlayer?.Release();
        }
    }
}
