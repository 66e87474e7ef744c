/*
 * Prism pub-sub event whose payload is a WPF Rect.
 */
using Prism.Events;
using System.Windows;

namespace BrivoVio.Wpf.Message;

public class FitMapScaleRequestEvent : PubSubEvent<Rect> { }
