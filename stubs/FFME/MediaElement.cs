// Stands in for FFME's Unosquare.FFME.MediaElement (package not served here): a media player control built on WPF's own MediaElement.
using System.Windows.Controls;
using System.Windows.Threading;
using Unosquare.FFME.Common;
using WpfMediaElement = System.Windows.Controls.MediaElement;
using WpfMediaState = System.Windows.Controls.MediaState;

namespace Unosquare.FFME;

/// <summary>
/// Plays a media file through a hosted <see cref="System.Windows.Controls.MediaElement"/> (so, the codecs Windows has).
/// Opening raises MediaOpened, returns, then starts playback (state Close → Play) from the dispatcher queue;
/// reaching the end pauses there. Events are raised on the UI thread; state changes after the call that made them returns.
/// </summary>
public class MediaElement : UserControl, IDisposable
{
    private static readonly TimeSpan OpenTimeout = TimeSpan.FromSeconds(30);

    private readonly WpfMediaElement player;
    private readonly DispatcherTimer positionTimer;
    private TimeSpan lastPosition;
    private bool isOpen;
    private bool disposed;

    public MediaElement()
    {
        player = new WpfMediaElement
        {
            LoadedBehavior = WpfMediaState.Manual,
            UnloadedBehavior = WpfMediaState.Manual,
            ScrubbingEnabled = true,
        };
        player.MediaEnded += (_, _) =>
        {
            player.Pause();
            positionTimer.Stop();
            ReportPosition();
            SetState(MediaPlaybackState.Pause);
        };
        Content = player;
        positionTimer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher) { Interval = TimeSpan.FromMilliseconds(100) };
        positionTimer.Tick += (_, _) => ReportPosition();
    }

    /// <summary>Raised while playing (about every 100 ms) and whenever the position is set or playback pauses.</summary>
    public event MediaEventHandler<PositionChangedEventArgs> PositionChanged;

    public event MediaEventHandler<MediaStateChangedEventArgs> MediaStateChanged;

    public event MediaEventHandler<MediaLogMessageEventArgs> MessageLogged;

    /// <summary>Raised before opening; handlers may change the options.</summary>
    public event MediaEventHandler<MediaOpeningEventArgs> MediaOpening;

    public event MediaEventHandler<MediaOpenedEventArgs> MediaOpened;

    public MediaPlaybackState MediaState { get; private set; } = MediaPlaybackState.Close;

    /// <summary>Step used for frame-by-frame moves (WPF does not report the frame rate; 1/30 s by default).</summary>
    public TimeSpan PositionStep { get; set; } = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 30);

    /// <summary>The playback position; setting it seeks (clamped to the media) when a media is open.</summary>
    public TimeSpan Position
    {
        get => player.Position;
        set
        {
            if (!isOpen)
            {
                return;
            }
            if (value < TimeSpan.Zero)
            {
                value = TimeSpan.Zero;
            }
            if (player.NaturalDuration.HasTimeSpan && value > player.NaturalDuration.TimeSpan)
            {
                value = player.NaturalDuration.TimeSpan;
            }
            player.Position = value;
            ReportPosition();
        }
    }

    /// <summary>Opens <paramref name="uri"/>; playing starts right after. Returns false (and logs an error) if it cannot be opened.</summary>
    public async Task<bool> Open(Uri uri)
    {
        ArgumentNullException.ThrowIfNull(uri);
        if (disposed)
        {
            Log(MediaLogMessageType.Error, $"{uri}: The player is disposed.");
            return false;
        }
        if (MediaState != MediaPlaybackState.Close)
        {
            await Close();
        }
        // Options changed by MediaOpening handlers are never read in this stub, unlike FFME, which
        // applies them when it opens the media.
        MediaOpening?.Invoke(this, new MediaOpeningEventArgs(new MediaOptions()));

        var result = new TaskCompletionSource<string>();
        void OnOpened(object sender, System.Windows.RoutedEventArgs e) => result.TrySetResult(null);
        void OnFailed(object sender, System.Windows.ExceptionRoutedEventArgs e) => result.TrySetResult(e.ErrorException?.Message ?? "The media could not be opened.");
        player.MediaOpened += OnOpened;
        player.MediaFailed += OnFailed;
        string error;
        try
        {
            player.Source = uri;
            player.Pause(); // in manual mode this makes the player open the media
            var finished = await Task.WhenAny(result.Task, Task.Delay(OpenTimeout));
            error = finished == result.Task ? result.Task.Result : "Opening the media timed out.";
        }
        finally
        {
            player.MediaOpened -= OnOpened;
            player.MediaFailed -= OnFailed;
        }
        if (disposed)
        {
            error ??= "The player was disposed while opening.";
        }
        if (error != null)
        {
            player.Close();
            player.Source = null;
            Log(MediaLogMessageType.Error, $"{uri}: {error}");
            return false;
        }

        isOpen = true;
        lastPosition = TimeSpan.Zero;
        var duration = player.NaturalDuration.HasTimeSpan ? player.NaturalDuration.TimeSpan : TimeSpan.Zero;
        MediaOpened?.Invoke(this, new MediaOpenedEventArgs(new MediaInfo(duration)));
        // Playback starts after the caller's continuation, queued at Normal priority, has run (it may seek first),
        // unless it played, paused or closed.
        _ = Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
        {
            if (isOpen && MediaState == MediaPlaybackState.Close)
            {
                Play();
            }
        });
        return true;
    }

    public Task<bool> Play()
    {
        if (!isOpen)
        {
            return Task.FromResult(false);
        }
        player.Play();
        positionTimer.Start();
        SetState(MediaPlaybackState.Play);
        return Task.FromResult(true);
    }

    public Task<bool> Pause()
    {
        if (!isOpen)
        {
            return Task.FromResult(false);
        }
        player.Pause();
        positionTimer.Stop();
        ReportPosition();
        SetState(MediaPlaybackState.Pause);
        return Task.FromResult(true);
    }

    /// <summary>Stops playback and releases the media.</summary>
    public Task<bool> Close()
    {
        positionTimer.Stop();
        if (isOpen)
        {
            isOpen = false;
            player.Stop();
            player.Close();
            player.Source = null;
        }
        SetState(MediaPlaybackState.Close);
        return Task.FromResult(true);
    }

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }
        Close();
        disposed = true;
        GC.SuppressFinalize(this);
    }

    private void SetState(MediaPlaybackState state)
    {
        var old = MediaState;
        if (old == state)
        {
            return;
        }
        MediaState = state;
        _ = Dispatcher.BeginInvoke(() => MediaStateChanged?.Invoke(this, new MediaStateChangedEventArgs(old, state)));
    }

    private void ReportPosition()
    {
        var position = player.Position;
        if (position == lastPosition)
        {
            return;
        }
        var old = lastPosition;
        lastPosition = position;
        PositionChanged?.Invoke(this, new PositionChangedEventArgs(old, position));
    }

    private void Log(MediaLogMessageType type, string message)
        => MessageLogged?.Invoke(this, new MediaLogMessageEventArgs(type, message, nameof(MediaElement)));
}
