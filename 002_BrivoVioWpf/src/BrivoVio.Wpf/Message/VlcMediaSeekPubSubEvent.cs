/*
 * Prism pub-sub event carrying a single TimeSpan payload.
 */
using Prism.Events;
using System;
namespace BrivoVio.Wpf.Message;

public class VlcMediaSeekControlEvent : PubSubEvent<TimeSpan> { }
