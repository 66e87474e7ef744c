/*
 * Prism pub-sub event with no payload; publishing only signals subscribers.
 */
using Prism.Events;

namespace BrivoVio.Wpf.Message;

public class MediaPlayerDisposedEvent : PubSubEvent { }
