/*
 * Wraps the FFME media element Media in a WPF user control and exposes its playback state as
 * bindable dependency properties. Media events feed those properties. PositionChanged copies the
 * position into Time on the dispatcher, MediaOpened sets Duration, and MediaStateChanged updates
 * IsPlaying and carries out a pause queued by LoadMedia. Public methods drive Media directly,
 * update Time through SetTimeWithoutSeek, and run the bound PlayCommand or StopCommand around play
 * and pause. Destroy and Dispose dispose Media; SafeDestroyAsync closes it first.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Unosquare.FFME.Common;

namespace BrivoVio.Wpf.Views;

public partial class VlcWrapperControl : UserControl, Prism.Navigation.IDestructible, IDisposable
{
    /// <summary>
    /// Playback position in whole milliseconds, written by the media event handlers and the
    /// playback methods.
    /// </summary>
    public static readonly DependencyProperty TimeProperty = DependencyProperty.Register(
        nameof(Time),
        typeof(long),
        typeof(VlcWrapperControl),
        new PropertyMetadata(0L, OnTimePropertyChanged)
    );

    /// <summary>
    /// Media length in whole milliseconds, set once the media has opened.
    /// </summary>
    public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(
        nameof(Duration),
        typeof(long),
        typeof(VlcWrapperControl),
        new PropertyMetadata(0L)
    );

    /// <summary>
    /// Run with a null parameter just before PlayPause starts playback.
    /// </summary>
    public static readonly DependencyProperty PlayCommandProperty = DependencyProperty.Register(
        nameof(PlayCommand),
        typeof(ICommand),
        typeof(VlcWrapperControl),
        new PropertyMetadata(null)
    );

    /// <summary>
    /// Run with a null parameter after PlayPause pauses and after each frame step.
    /// </summary>
    public static readonly DependencyProperty StopCommandProperty = DependencyProperty.Register(
        nameof(StopCommand),
        typeof(ICommand),
        typeof(VlcWrapperControl),
        new PropertyMetadata(null)
    );

    /// <summary>
    /// Set by LoadMedia and cleared in Media_MediaStateChanged when a queued pause is carried out.
    /// </summary>
    public static readonly DependencyProperty IsLoadingProperty = DependencyProperty.Register(
        nameof(IsLoading),
        typeof(bool),
        typeof(VlcWrapperControl),
        new PropertyMetadata(false)
    );

    /// <summary>
    /// Follows the last reported media state: true only for Play.
    /// </summary>
    public static readonly DependencyProperty IsPlayingProperty = DependencyProperty.Register(
        nameof(IsPlaying),
        typeof(bool),
        typeof(VlcWrapperControl),
        new PropertyMetadata(false)
    );

    /// <summary>
    /// Set from LoadMedia's paused argument and used up by the next Play state change.
    /// </summary>
    private bool isPauseQueued;

    /// <summary>
    /// Position to restore once the queued pause has been carried out; reset to zero afterwards.
    /// </summary>
    private TimeSpan pauseToSeek;

    private bool disposedValue;

    public long Time
    {
        get { return (long)GetValue(TimeProperty); }
        set
        {
            // Skips SetValue when the value is unchanged.
            if (value != Time)
            {
                SetValue(TimeProperty, value);
            }
        }
    }

    private static void OnTimePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {

    }

    /// <summary>
    /// Writes Time through SetValue without the equality check; every internal position update goes
    /// through this method.
    /// </summary>
    private void SetTimeWithoutSeek(long value)
    {
        SetValue(TimeProperty, value);
    }

    public long Duration
    {
        get { return (long)GetValue(DurationProperty); }
        set { SetValue(DurationProperty, value); }
    }

    public ICommand PlayCommand
    {
        get { return (ICommand)GetValue(PlayCommandProperty); }
        set { SetValue(PlayCommandProperty, value); }
    }

    public ICommand StopCommand
    {
        get { return (ICommand)GetValue(StopCommandProperty); }
        set { SetValue(StopCommandProperty, value); }
    }

    public bool IsLoading
    {
        get { return (bool)GetValue(IsLoadingProperty); }
        set { SetValue(IsLoadingProperty, value); }
    }

    public bool IsPlaying
    {
        get { return (bool)GetValue(IsPlayingProperty); }
        set { SetValue(IsPlayingProperty, value); }
    }

    public VlcWrapperControl()
    {
        InitializeComponent();

        Media.PositionChanged += Media_PositionChanged;
        Media.MediaStateChanged += Media_MediaStateChanged;

        if (System.Diagnostics.Debugger.IsAttached)
        {
            Media.MessageLogged += (_, args) =>
            {
                _ = $"ffme : {args.MessageType} {args.Message} @ {args.AspectName}";
            };
        }

        // Subtitles are turned off for every media that is opened.
        Media.MediaOpening += (_, args) =>
        {
            args.Options.IsSubtitleDisabled = true;
        };
        Media.MediaOpened += (_, args) =>
        {
            // Floored to whole milliseconds; for example, a duration of 12.3456 s becomes 12345.
            Duration = (long)Math.Floor(args.Info.Duration.TotalMilliseconds);
        };
    }

    /// <summary>
    /// When a load asked for paused, its first Play state becomes a pause at the requested
    /// position. A Pause state copies the exact position into Time.
    /// </summary>
    private async void Media_MediaStateChanged(object sender, MediaStateChangedEventArgs e)
    {
        if (isPauseQueued && e.MediaState == MediaPlaybackState.Play)
        {
            IsLoading = false;
            // The flag is cleared before the await, so a state change raised during the pause does
            // not run this branch again.
            isPauseQueued = false;
            await Media.Pause();
            Media.Position = pauseToSeek;
            pauseToSeek = TimeSpan.Zero;
        }
        else if (e.MediaState == MediaPlaybackState.Pause)
        {
            SetTimeWithoutSeek((long)Media.Position.TotalMilliseconds);
        }

        IsPlaying = e.MediaState == MediaPlaybackState.Play;
    }

    private void Media_PositionChanged(object sender, PositionChangedEventArgs e)
    {
        // Dependency properties must be set on the UI thread; Invoke moves the update there and
        // waits for it.
        Dispatcher.Invoke(() =>
        {
            SetTimeWithoutSeek((long)Media.Position.TotalMilliseconds);
        });
    }

    public async Task PlayPause()
    {
        if (Media != null)
        {
            // Pause waits before StopCommand runs, while PlayCommand runs before playback starts.
            if (Media.MediaState == MediaPlaybackState.Play)
            {
                await Media.Pause();
                StopCommand?.Execute(null);
            }
            else
            {
                PlayCommand?.Execute(null);
                await Media.Play();
            }
        }
    }

    public void Forward()
    {
        if (Media != null)
        {
            // Jumps 5 s, for example from 12000 ms to 17000 ms. Time is updated at once instead of
            // waiting for PositionChanged.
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

    public async Task NextFrame()
    {
        if (Media != null)
        {
            // Pausing first makes the step land on a single frame; PositionStep is the media's own
            // frame length.
            await Media.Pause();
            Media.Position += Media.PositionStep;
            SetTimeWithoutSeek((long)Media.Position.TotalMilliseconds);
            StopCommand?.Execute(null);
        }
    }

    public async Task PrevFrame()
    {
        if (Media != null)
        {
            await Media.Pause();
            Media.Position -= Media.PositionStep;
            SetTimeWithoutSeek((long)Media.Position.TotalMilliseconds);
            StopCommand?.Execute(null);
        }
    }

    public void Seek(TimeSpan time)
    {
        if (Media == null)
        {
            return;
        }

        // Ignored in any other state, such as while the media is closed or still opening.
        if (Media.MediaState == MediaPlaybackState.Play || Media.MediaState == MediaPlaybackState.Pause)
        {
            Media.Position = time;
        }
    }

    public async Task LoadMedia(string path, TimeSpan seek, bool paused)
    {
        // A null or whitespace path does nothing and leaves the current media loaded.
        if (!string.IsNullOrWhiteSpace(path))
        {
            IsLoading = true;
            // Any open media is closed before the new one is opened.
            if (Media.MediaState != MediaPlaybackState.Close)
            {
                await Media.Close();
            }
            isPauseQueued = paused;
            pauseToSeek = seek;
            // UriKind.Absolute means a relative path makes the Uri constructor throw
            // UriFormatException.
            await Media.Open(new Uri(path, UriKind.Absolute));
            // The position is applied once Open returns; with paused set, it is applied again
            // after the queued pause.
            Media.Position = pauseToSeek;
        }
    }

    /// <summary>
    /// Closes the media, waits 100 ms on the calling context, then disposes it through Destroy.
    /// </summary>
    public async Task SafeDestroyAsync()
    {
        await Media.Close();
        await Task.Delay(100).ConfigureAwait(true);
        Destroy();
    }

    public void Destroy()
    {
        Media?.Dispose();
    }

    #region IDisposable Support

    /// <summary>
    /// Through this path, Destroy runs at most once; a direct call to Destroy is not tracked by
    /// disposedValue.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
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
        Dispose(true);
    }

    #endregion
}
