// Stands in for the Microsoft.Xaml.Behaviors.Wpf package (not served here): triggers, trigger actions and EventTrigger.
using Expression = System.Linq.Expressions.Expression;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace Microsoft.Xaml.Behaviors;

/// <summary>Something that runs when a trigger fires.</summary>
public abstract class TriggerAction : AttachableObject
{
    private protected TriggerAction(Type associatedType) : base(associatedType) { }

    internal void CallInvoke(object parameter)
    {
        if (AssociatedObject != null)
        {
            Invoke(parameter);
        }
    }

    /// <summary>Runs the action; <paramref name="parameter"/> is what the trigger passed (event args, a message...).</summary>
    protected abstract void Invoke(object parameter);
}

public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
{
    protected TriggerAction() : base(typeof(T)) { }

    protected new T AssociatedObject => (T)base.AssociatedObject;
}

public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
{
    internal TriggerActionCollection() { }

    protected override Freezable CreateInstanceCore() => new TriggerActionCollection();
}

/// <summary>Holds actions and invokes them when its condition occurs; the actions share its associated object.</summary>
[ContentProperty(nameof(Actions))]
public abstract class TriggerBase : AttachableObject
{
    private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
        nameof(Actions), typeof(TriggerActionCollection), typeof(TriggerBase), new PropertyMetadata(null));

    public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

    private protected TriggerBase(Type associatedType) : base(associatedType)
    {
        // A dependency property value, so the actions inherit this trigger's inheritance context (bindings work).
        SetValue(ActionsPropertyKey, new TriggerActionCollection());
    }

    public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

    /// <summary>Invokes every action, in order, with <paramref name="parameter"/>.</summary>
    protected void InvokeActions(object parameter)
    {
        foreach (var action in Actions.ToList())
        {
            action.CallInvoke(parameter);
        }
    }

    private protected override void AttachChildren(DependencyObject dependencyObject) => Actions.Attach(dependencyObject);

    private protected override void DetachChildren() => Actions.Detach();
}

public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
{
    protected TriggerBase() : base(typeof(T)) { }

    protected new T AssociatedObject => (T)base.AssociatedObject;
}

public sealed class TriggerCollection : AttachableCollection<TriggerBase>
{
    internal TriggerCollection() { }

    protected override Freezable CreateInstanceCore() => new TriggerCollection();
}

/// <summary>Fires when the associated object raises the CLR or routed event named <see cref="EventName"/> (default "Loaded").</summary>
public class EventTrigger : TriggerBase<DependencyObject>
{
    public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register(
        nameof(EventName), typeof(string), typeof(EventTrigger),
        new PropertyMetadata("Loaded", (d, _) => ((EventTrigger)d).Resubscribe()));

    private static readonly MethodInfo OnEventMethod = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);

    private EventInfo subscribedEvent;
    private object subscribedSource;
    private Delegate handler;

    public string EventName
    {
        get => (string)GetValue(EventNameProperty);
        set => SetValue(EventNameProperty, value);
    }

    protected override void OnAttached() => Subscribe();

    protected override void OnDetaching() => Unsubscribe();

    private void Resubscribe()
    {
        Unsubscribe();
        Subscribe();
    }

    private void Subscribe()
    {
        var source = AssociatedObject;
        if (source == null || string.IsNullOrEmpty(EventName))
        {
            return;
        }
        var eventInfo = source.GetType().GetEvent(EventName)
            ?? throw new ArgumentException($"{source.GetType().Name} has no event named '{EventName}'.");
        // Build a handler of the event's own delegate type that forwards its last argument to OnEvent.
        var parameters = eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters()
            .Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
        Expression argument = parameters.Length == 0 ? Expression.Constant(null) : Expression.Convert(parameters[^1], typeof(object));
        handler = Expression.Lambda(eventInfo.EventHandlerType, Expression.Call(Expression.Constant(this), OnEventMethod, argument), parameters).Compile();
        eventInfo.AddEventHandler(source, handler);
        subscribedEvent = eventInfo;
        subscribedSource = source;
    }

    private void Unsubscribe()
    {
        subscribedEvent?.RemoveEventHandler(subscribedSource, handler);
        subscribedEvent = null;
        subscribedSource = null;
        handler = null;
    }

    private void OnEvent(object eventArgs) => InvokeActions(eventArgs);
}
