/*
 * Wraps a MediaElement named Media as a bindable player: the Time, Duration, IsLoading and
 * IsPlaying dependency properties report its state, and the play, pause, step and seek methods
 * drive it. LoadMedia stores a start offset and a paused flag. Media_MediaOpened then applies
 * them, fills Duration and starts a 33 ms timer that copies the playback position into Time.
 * Writes to Time from outside seek the media. Writes made through SetTimeWithoutSeek are
 * recognised and skipped, so the timer does not feed back into seeking. The playback state is read
 * from MediaElement internals by reflection.
 */
#nullable disable
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using BrivoVio.Wpf.Properties;
using Prism.Navigation;

namespace BrivoVio.Wpf.Views;

public partial class DefaultMediaWrapperControl : UserControl, IDestructible, IDisposable
{
    bool isPauseQueued;
    TimeSpan pauseToSeek = TimeSpan.Zero;
    bool disposedValue;
    public static readonly DependencyProperty TimeProperty =
        DependencyProperty.Register("Time", typeof(long), typeof(DefaultMediaWrapperControl),
            new PropertyMetadata(0L, OnTimePropertyChanged));

    public long Time
    {
        get => (long)GetValue(TimeProperty);
        set { if (value != Time) SetValue(TimeProperty, value); }
    }

    /// <summary>
    /// Runs on every change of Time. A value equal to the last one the control wrote itself is
    /// treated as a position report, not a seek request, so only outside writes reach Seek.
    /// </summary>
    private static void OnTimePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is DefaultMediaWrapperControl mediaWrapper)
        {
            if(e.Property.Name != "Time") return;
            if((long)e.NewValue == mediaWrapper.lastInternalTimeValue) return;
            mediaWrapper.Seek(TimeSpan.FromMilliseconds((long)e.NewValue));
        }
    }

    /// <summary>
    /// Last position the control pushed into Time. It starts at -1, so before the first tick no
    /// non-negative outside value is mistaken for an internal update.
    /// </summary>
    private long lastInternalTimeValue = -1;

    /// <summary>
    /// The value must be recorded before SetValue, because SetValue runs OnTimePropertyChanged
    /// synchronously and the check there reads this field.
    /// </summary>
    private void SetTimeWithoutSeek(long value)
    {
        lastInternalTimeValue = value;
        SetValue(TimeProperty, value);
    }

    public static readonly DependencyProperty DurationProperty =
        DependencyProperty.Register("Duration", typeof(long), typeof(DefaultMediaWrapperControl),
            new PropertyMetadata((long)0));

    public long Duration
    {
        get => (long)GetValue(DurationProperty);
        set => SetValue(DurationProperty, value);
    }

    public static readonly DependencyProperty PlayCommandProperty =
        DependencyProperty.Register("PlayCommand", typeof(ICommand), typeof(DefaultMediaWrapperControl));

    public ICommand PlayCommand
    {
        get => (ICommand)GetValue(PlayCommandProperty);
        set => SetValue(PlayCommandProperty, value);
    }

    public static readonly DependencyProperty StopCommandProperty =
        DependencyProperty.Register("StopCommand", typeof(ICommand), typeof(DefaultMediaWrapperControl));

    public ICommand StopCommand
    {
        get => (ICommand)GetValue(StopCommandProperty);
        set => SetValue(StopCommandProperty, value);
    }

    public static readonly DependencyProperty IsLoadingProperty =
        DependencyProperty.Register("IsLoading", typeof(bool), typeof(DefaultMediaWrapperControl),
            new PropertyMetadata(false));

    public bool IsLoading
    {
        get => (bool)GetValue(IsLoadingProperty);
        set => SetValue(IsLoadingProperty, value);
    }
    public static readonly DependencyProperty IsPlayingProperty =
        DependencyProperty.Register("IsPlaying", typeof(bool), typeof(DefaultMediaWrapperControl),
            new PropertyMetadata(false));

    public bool IsPlaying
    {
        get => (bool)GetValue(IsPlayingProperty);
        set => SetValue(IsPlayingProperty, value);
    }
    /// <summary>
    /// Started in Media_MediaOpened and stopped when media is closed. Each tick writes the current
    /// position into Time without seeking.
    /// </summary>
    readonly DispatcherTimer timer = new();
    public DefaultMediaWrapperControl()
    {
        InitializeComponent();
        Media.MediaOpened += Media_MediaOpened;
        timer.Interval = TimeSpan.FromMilliseconds(33);
        timer.Tick += (_, _) => SetTimeWithoutSeek((long)Media.Position.TotalMilliseconds);
        // A failed open shows the error and clears IsLoading; IsPlaying and the timer are left as
        // they were.
        Media.MediaFailed += (_, args) =>
        {
            MessageBox.Show($"{Properties.Resources.Failed_to_play_video_}\n{args.ErrorException}", "", MessageBoxButton.OK, MessageBoxImage.Error);
            IsLoading = false;
        };
    }

    /// <summary>
    /// Fires after LoadMedia sets Source. A nonzero start offset is applied by briefly playing,
    /// setting Position and pausing. The offset is then cleared so a later open does not reuse it.
    /// Playback starts unless LoadMedia was asked to stay paused.
    /// </summary>
    private void Media_MediaOpened(object sender, RoutedEventArgs e)
    {
        if (pauseToSeek != TimeSpan.Zero)
        {
            Media.Play();
            Media.Position = pauseToSeek;
            Media.Pause();
            pauseToSeek = TimeSpan.Zero;
        }
        if (!isPauseQueued)
        {
            Media.Play();
            IsPlaying = true;
        }
        IsLoading = false;
        // NaturalDuration is in fractional milliseconds; rounding turns, for example, 12345.6 into
        // 12346.
        Duration = (long)Math.Round(Media.NaturalDuration.TimeSpan.TotalMilliseconds);
        timer.Start();
    }

    /// <summary>
    /// Reads the playback state from the private _helper._currentState fields of MediaElement. If
    /// that field is missing or holds no MediaState, Manual is returned, which PlayPause treats as
    /// not playing and Seek ignores.
    /// </summary>
    private MediaState GetMediaState()
    {
        var helper = typeof(MediaElement).GetField("_helper", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Media);
        var stateField = helper.GetType().GetField("_currentState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        if (stateField != null)
        {
            var state = stateField.GetValue(helper);
            if(state != null && state is MediaState)
            {
                return (MediaState)state;
            }
        }
        return MediaState.Manual;
    }

    /// <summary>
    /// Toggles based on the reflected state. Pausing runs StopCommand afterwards, and playing runs
    /// PlayCommand first. The returned task is already complete.
    /// </summary>
    public Task PlayPause()
    {
        if (Media != null)
        {
            if (GetMediaState() == MediaState.Play)
            {
                Media.Pause();
                IsPlaying = false;
                (StopCommand)?.Execute(null);
            }
            else
            {
                (PlayCommand)?.Execute(null);
                Media.Play();
                IsPlaying = true;
            }
        }
        return Task.CompletedTask;
    }

    public void Forward()
    {
        if (Media != null)
        {
            // Five-second jump. Time is updated directly, so the bound value moves at once instead
            // of waiting for the next tick, and no second seek is issued.
            Media.Position += TimeSpan.FromMilliseconds(5000);
            SetTimeWithoutSeek((long)Media.Position.TotalMilliseconds);
        }
    }

    public void Reverse()
    {
        if (Media != null)
        {
            Media.Position -= TimeSpan.FromMilliseconds(5000);
            SetTimeWithoutSeek((long)Media.Position.TotalMilliseconds);
        }
    }

    public Task NextFrame()
    {
        if (Media != null)
        {
            Media.Pause();
            // One frame at 29.97 fps is 1000 / 29.97 ≈ 33.37 ms, whatever the file's actual rate.
            // The pause beforehand keeps playback stopped on the new frame.
            Media.Position += TimeSpan.FromMilliseconds(1000.0 / 29.97);
            SetTimeWithoutSeek((long)Media.Position.TotalMilliseconds);
            (StopCommand)?.Execute(null);
        }
        return Task.CompletedTask;
    }

    public Task PrevFrame()
    {
        if (Media != null)
        {
            Media.Pause();
            Media.Position -= TimeSpan.FromMilliseconds(1000.0 / 29.97);
            SetTimeWithoutSeek((long)Media.Position.TotalMilliseconds);
            (StopCommand)?.Execute(null);
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Ignored unless the media is playing or paused, so changes to Time while media is closed or
    /// loading leave the position alone.
    /// </summary>
    public void Seek(TimeSpan time)
    {
        if (Media == null) return;
        var mediaState = GetMediaState();
        if (mediaState == MediaState.Play || mediaState == MediaState.Pause)
            Media.Position = time;
    }

    /// <summary>
    /// A blank or whitespace path does nothing. Otherwise any open media is closed and the timer
    /// stopped, and the paused flag and start offset are kept for Media_MediaOpened. The path must
    /// be absolute, or the Uri constructor throws.
    /// </summary>
    public Task LoadMedia(string path, TimeSpan seek, bool paused)
    {
        if (!string.IsNullOrWhiteSpace(path))
        {
            IsLoading = true;
            if(GetMediaState() != MediaState.Close)
            {
                timer.Stop();
                Media.Close();
            }
            isPauseQueued = paused;
            pauseToSeek = seek;
            Media.Source = new Uri(path, UriKind.Absolute);
            Media.Pause();
            Media.Position = pauseToSeek;
        }
        return Task.CompletedTask;
    }
    /// <summary>
    /// Queues the close on the media's dispatcher without blocking the caller. The task completes
    /// once that queued work has run.
    /// </summary>
    public async Task SafeDestroyAsync()
    {
        await Media.Dispatcher.BeginInvoke(() =>
        {
            Media.Close();
            timer.Stop();
        });
    }
    /// <summary>
    /// Same teardown as SafeDestroyAsync, but it blocks until the dispatcher has run it.
    /// </summary>
    public void Destroy()
    {
        if (Media != null)
        {
            Media.Dispatcher.Invoke(() =>
            {
                Media.Close();
                timer.Stop();
            });
        }
    }
    protected virtual void Dispose(bool disposing)
    {
        // disposedValue makes repeated Dispose calls close the media only once.
        if (!disposedValue)
        {
            if (disposing)
            {
                Destroy();
            }
            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
    }
}
