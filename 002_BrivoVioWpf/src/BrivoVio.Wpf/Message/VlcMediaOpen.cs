/*
 * Prism event whose payload pairs a video index with a path and a starting TimeSpan; the
 * constructor replaces the initial empty path and zero position.
 */
using Prism.Events;
using System;

namespace BrivoVio.Wpf.Message;

public class VlcMediaOpenEvent : PubSubEvent<VlcMediaOpen> { }

public class VlcMediaOpen
{
    public int VideoIndex { get; set; }
    public string Path { get; set; } = string.Empty;
    public TimeSpan Position { get; set; } = TimeSpan.Zero;

    public VlcMediaOpen(int videoIndex, string path, TimeSpan position)
    {
        VideoIndex = videoIndex;
        Path = path;
        Position = position;
    }
}
