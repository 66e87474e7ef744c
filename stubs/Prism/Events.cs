// Stand-in for Prism (Prism.Events: event aggregator and pub/sub events) because Prism is not served here.
using System.Reflection;
using System.Windows;

namespace Prism.Events;

/// <summary>Where a subscriber runs: the publishing thread or the WPF dispatcher thread.</summary>
public enum ThreadOption { PublisherThread, UIThread }

/// <summary>Identifies one subscription.</summary>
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

/// <summary>
/// Subscription list and dispatching shared by PubSubEvent and PubSubEvent&lt;T&gt;. As in Prism, a subscriber is held
/// weakly: once the object whose method the action runs is collected, its subscription is dropped and no longer called.
/// </summary>
public abstract class EventBase
{
    private sealed record Subscription(WeakReference Target, MethodInfo Method, Type DelegateType, ThreadOption ThreadOption)
    {
        public Delegate GetAction() => Method.IsStatic
            ? Method.CreateDelegate(DelegateType)
            : Target.Target is { } target ? Method.CreateDelegate(DelegateType, target) : null;
    }

    private readonly List<Subscription> _subscriptions = new();

    protected SubscriptionToken InternalSubscribe(Delegate action, ThreadOption threadOption)
    {
        ArgumentNullException.ThrowIfNull(action);
        lock (_subscriptions) _subscriptions.Add(new Subscription(new WeakReference(action.Target), action.Method, action.GetType(), threadOption));
        return new SubscriptionToken();
    }

    protected void InternalPublish(Action<Delegate> invoke)
    {
        var live = new List<(Delegate Action, ThreadOption ThreadOption)>();
        lock (_subscriptions)
        {
            foreach (var subscription in _subscriptions.ToArray())
            {
                if (subscription.GetAction() is { } action) live.Add((action, subscription.ThreadOption));
                else _subscriptions.Remove(subscription);
            }
        }

        foreach (var (action, threadOption) in live)
        {
            if (threadOption == ThreadOption.UIThread) InvokeOnUIThread(() => invoke(action));
            else invoke(action);
        }
    }

    /// <summary>Runs on the application's dispatcher: directly when already there (or without an application), else queued.</summary>
    private static void InvokeOnUIThread(Action handler)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is null || dispatcher.CheckAccess()) handler();
        else dispatcher.BeginInvoke(handler);
    }
}

/// <summary>Event without payload.</summary>
public class PubSubEvent : EventBase
{
    public SubscriptionToken Subscribe(Action action) => Subscribe(action, ThreadOption.PublisherThread);

    public SubscriptionToken Subscribe(Action action, ThreadOption threadOption) => InternalSubscribe(action, threadOption);

    public void Publish() => InternalPublish(action => ((Action)action)());
}

/// <summary>Event carrying a payload of type <typeparamref name="TPayload"/>.</summary>
public class PubSubEvent<TPayload> : EventBase
{
    public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread);

    public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption) => InternalSubscribe(action, threadOption);

    public void Publish(TPayload payload) => InternalPublish(action => ((Action<TPayload>)action)(payload));
}
