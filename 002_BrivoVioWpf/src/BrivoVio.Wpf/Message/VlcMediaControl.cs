/*
 * Defines a Prism event whose payload pairs a target Index with a playback Operation and an
 * integer Value argument.
 */
using Prism.Events;
using System;

namespace BrivoVio.Wpf.Message;

public class VlcMediaControlEvent : PubSubEvent<VlcMediaControl> { }

public class VlcMediaControl
{
    public enum Control
    {
        Nop,
        FastReverse,
        ReverseFrame,
        PlayPause,
        ForwardFrame,
        FastForward,
        Seek
    }

    public VlcMediaControl() { }

    public VlcMediaControl(int index, Control operation)
    {
        Index = index;
        Operation = operation;
        // Without an argument, Value is -1; the parameterless constructor leaves it 0.
        Value = -1;
    }

    public VlcMediaControl(int index, Control operation, int value)
    {
        Index = index;
        Operation = operation;
        Value = value;
    }

    public int Index { get; set; }
    public Control Operation { get; set; }
    public int Value { get; set; }
}
