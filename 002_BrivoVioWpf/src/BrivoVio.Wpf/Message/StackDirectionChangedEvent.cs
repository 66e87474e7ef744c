/*
 * Prism pub-sub event carrying a WPF Orientation, horizontal or vertical.
 */
using Prism.Events;
using System.Windows.Controls;

namespace BrivoVio.Wpf.Message;

public class StackDirectionChangedEvent : PubSubEvent<Orientation> { }
