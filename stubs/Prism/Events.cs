// Stand-in for Prism (Prism.Events: event aggregator and pub/sub events) because Prism is not served here.
using System.Windows;

namespace Prism.Events;

/// <summary>Where a subscriber runs: the publishing thread, the WPF dispatcher thread, or a thread-pool thread.</summary>
public enum ThreadOption { PublisherThread, UIThread, BackgroundThread }

/// <summary>Identifies one subscription; pass it to Unsubscribe.</summary>
public sealed class SubscriptionToken { internal SubscriptionToken() { } }

public interface IEventAggregator
{
    TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
}

/// <summary>Hands out one event instance per event type.</summary>
public class EventAggregator : IEventAggregator
{
    private readonly Dictionary<Type, EventBase> _events = new();

    public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
    {
        lock (_events)
        {
            if (!_events.TryGetValue(typeof(TEvent), out var existing)) _events[typeof(TEvent)] = existing = new TEvent();
            return (TEvent)existing;
        }
    }
}

/// <summary>Subscription list and dispatching shared by PubSubEvent and PubSubEvent&lt;T&gt;. Subscribers are held strongly.</summary>
public abstract class EventBase
{
    private sealed record Subscription(SubscriptionToken Token, Action<object> Handler, ThreadOption ThreadOption);
    private readonly List<Subscription> _subscriptions = new();

    public void Unsubscribe(SubscriptionToken token)
    {
        lock (_subscriptions) _subscriptions.RemoveAll(s => s.Token == token);
    }

    protected SubscriptionToken InternalSubscribe(Action<object> handler, ThreadOption threadOption)
    {
        ArgumentNullException.ThrowIfNull(handler);
        var token = new SubscriptionToken();
        lock (_subscriptions) _subscriptions.Add(new Subscription(token, handler, threadOption));
        return token;
    }

    protected void InternalPublish(object payload)
    {
        Subscription[] snapshot;
        lock (_subscriptions) snapshot = _subscriptions.ToArray();

        foreach (var (_, handler, threadOption) in snapshot)
        {
            if (threadOption == ThreadOption.UIThread) InvokeOnUIThread(handler, payload);
            else if (threadOption == ThreadOption.BackgroundThread) Task.Run(() => handler(payload));
            else handler(payload);
        }
    }

    /// <summary>Runs on the application's dispatcher: directly when already there (or without an application), else queued.</summary>
    private static void InvokeOnUIThread(Action<object> handler, object payload)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is null || dispatcher.CheckAccess()) handler(payload);
        else dispatcher.BeginInvoke(new Action(() => handler(payload)));
    }
}

/// <summary>Event without payload.</summary>
public class PubSubEvent : EventBase
{
    public SubscriptionToken Subscribe(Action action) => Subscribe(action, ThreadOption.PublisherThread);

    public SubscriptionToken Subscribe(Action action, ThreadOption threadOption)
    {
        ArgumentNullException.ThrowIfNull(action);
        return InternalSubscribe(_ => action(), threadOption);
    }

    public void Publish() => InternalPublish(null);
}

/// <summary>Event carrying a payload of type <typeparamref name="TPayload"/>.</summary>
public class PubSubEvent<TPayload> : EventBase
{
    public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread);

    public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption)
    {
        ArgumentNullException.ThrowIfNull(action);
        return InternalSubscribe(payload => action((TPayload)payload), threadOption);
    }

    public void Publish(TPayload payload) => InternalPublish(payload);
}
