/*
 * Prism pub-sub event carrying a single int payload.
 */
using Prism.Events;
namespace BrivoVio.Wpf.Message;

public class VlcRegionClosingEvent : PubSubEvent<int> { }
