// Stands in for FFME's Unosquare.FFME.Common types (package not served here): playback states and media event arguments.
namespace Unosquare.FFME.Common;

/// <summary>Handler of the media element's events (declared here without nullable annotations on the sender).</summary>
public delegate void MediaEventHandler<in TEventArgs>(object sender, TEventArgs e) where TEventArgs : EventArgs;

public enum MediaPlaybackState { Manual, Play, Close, Pause, Stop }

public enum MediaLogMessageType { Error }

/// <summary>Options a MediaOpening handler may change before the media is opened.</summary>
public class MediaOptions
{
    /// <summary>Subtitles are not shown. (The WPF player used here never renders embedded subtitles.)</summary>
    public bool IsSubtitleDisabled { get; set; }
}

/// <summary>What is known about an opened media.</summary>
public class MediaInfo(TimeSpan duration)
{
    public TimeSpan Duration { get; } = duration;
}

public class MediaStateChangedEventArgs(MediaPlaybackState oldMediaState, MediaPlaybackState mediaState) : EventArgs
{
    public MediaPlaybackState OldMediaState { get; } = oldMediaState;

    public MediaPlaybackState MediaState { get; } = mediaState;
}

public class PositionChangedEventArgs(TimeSpan oldPosition, TimeSpan position) : EventArgs
{
    public TimeSpan OldPosition { get; } = oldPosition;

    public TimeSpan Position { get; } = position;
}

public class MediaLogMessageEventArgs(MediaLogMessageType messageType, string message, string aspectName) : EventArgs
{
    public MediaLogMessageType MessageType { get; } = messageType;

    public string Message { get; } = message;

    public string AspectName { get; } = aspectName;
}

public class MediaOpeningEventArgs(MediaOptions options) : EventArgs
{
    public MediaOptions Options { get; } = options;
}

public class MediaOpenedEventArgs(MediaInfo info) : EventArgs
{
    public MediaInfo Info { get; } = info;
}
