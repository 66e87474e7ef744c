// Stands in for the Microsoft.Xaml.Behaviors.Wpf package (not served here): attachable objects, behaviors and the Interaction attached collections.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/xaml/behaviors", "i")]

namespace Microsoft.Xaml.Behaviors;

/// <summary>An object that is attached to one element at a time.</summary>
public interface IAttachedObject
{
    DependencyObject AssociatedObject { get; }

    void Attach(DependencyObject dependencyObject);

    void Detach();
}

internal static class AttachedObjectExtensions
{
    /// <summary>False when <paramref name="dependencyObject"/> is already the associated object; throws when another one is.</summary>
    public static bool IsNewAttachment(this IAttachedObject attached, DependencyObject dependencyObject)
    {
        if (ReferenceEquals(dependencyObject, attached.AssociatedObject))
        {
            return false;
        }
        if (attached.AssociatedObject != null)
        {
            throw new InvalidOperationException($"{attached.GetType().Name} is already attached to another object.");
        }
        return true;
    }
}

/// <summary>
/// Common base of behaviors, triggers and actions. It is an Animatable (a Freezable) so that it picks up the
/// element's inheritance context: bindings on it see the element's DataContext and ElementName scope.
/// </summary>
public abstract class AttachableObject : Animatable, IAttachedObject
{
    private DependencyObject associatedObject;

    private protected AttachableObject(Type associatedType) => AssociatedType = associatedType;

    /// <summary>The type the associated object must be an instance of.</summary>
    protected Type AssociatedType { get; }

    protected DependencyObject AssociatedObject => associatedObject;

    DependencyObject IAttachedObject.AssociatedObject => associatedObject;

    public void Attach(DependencyObject dependencyObject)
    {
        if (!this.IsNewAttachment(dependencyObject))
        {
            return;
        }
        if (dependencyObject != null && !AssociatedType.IsInstanceOfType(dependencyObject))
        {
            throw new InvalidOperationException($"{GetType().Name} cannot be attached to {dependencyObject.GetType().Name}; it needs a {AssociatedType.Name}.");
        }
        associatedObject = dependencyObject;
        if (dependencyObject != null)
        {
            AttachChildren(dependencyObject);
            OnAttached();
        }
    }

    public void Detach()
    {
        if (associatedObject == null)
        {
            return;
        }
        OnDetaching();
        DetachChildren();
        associatedObject = null;
    }

    /// <summary>Called after the object has been attached to <see cref="AssociatedObject"/>.</summary>
    protected virtual void OnAttached() { }

    /// <summary>Called when the object is being detached, while <see cref="AssociatedObject"/> is still set.</summary>
    protected virtual void OnDetaching() { }

    private protected virtual void AttachChildren(DependencyObject dependencyObject) { }

    private protected virtual void DetachChildren() { }

    // Attached objects keep per-element state, so they must never be frozen (e.g. when shared through a style).
    protected override bool FreezeCore(bool isChecking) => false;

    protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
}

/// <summary>Non-generic base of behaviors.</summary>
public abstract class Behavior : AttachableObject
{
    private protected Behavior(Type associatedType) : base(associatedType) { }
}

/// <summary>A behavior that can only be attached to a <typeparamref name="T"/>.</summary>
public abstract class Behavior<T> : Behavior where T : DependencyObject
{
    protected Behavior() : base(typeof(T)) { }

    protected new T AssociatedObject => (T)base.AssociatedObject;
}

/// <summary>
/// A collection whose items are attached to the collection's own associated object: items present when it is
/// attached, and items added later, are attached; removed items are detached.
/// </summary>
public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject
    where T : DependencyObject, IAttachedObject
{
    private readonly List<T> attachedItems = new();
    private DependencyObject associatedObject;

    private protected AttachableCollection()
    {
        ((INotifyCollectionChanged)this).CollectionChanged += (_, _) => Synchronize();
    }

    DependencyObject IAttachedObject.AssociatedObject => associatedObject;

    public void Attach(DependencyObject dependencyObject)
    {
        if (!this.IsNewAttachment(dependencyObject))
        {
            return;
        }
        associatedObject = dependencyObject;
        foreach (var item in attachedItems)
        {
            item.Attach(dependencyObject);
        }
    }

    public void Detach()
    {
        foreach (var item in attachedItems)
        {
            item.Detach();
        }
        associatedObject = null;
    }

    private void Synchronize()
    {
        foreach (var removed in attachedItems.Where(item => !Contains(item)).ToList())
        {
            attachedItems.Remove(removed);
            removed.Detach();
        }
        foreach (var added in this.Where(item => !attachedItems.Contains(item)).ToList())
        {
            attachedItems.Add(added);
            if (associatedObject != null)
            {
                added.Attach(associatedObject);
            }
        }
    }

    protected override bool FreezeCore(bool isChecking) => false;
}

public sealed class BehaviorCollection : AttachableCollection<Behavior>
{
    internal BehaviorCollection() { }

    protected override Freezable CreateInstanceCore() => new BehaviorCollection();
}

/// <summary>The attached <c>Interaction.Behaviors</c> and <c>Interaction.Triggers</c> collections.</summary>
public static class Interaction
{
    // Registered under other names so that XAML goes through GetBehaviors/GetTriggers, which create the collection.
    private static readonly DependencyProperty ShadowBehaviorsProperty = DependencyProperty.RegisterAttached(
        "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null, OnCollectionChanged));

    private static readonly DependencyProperty ShadowTriggersProperty = DependencyProperty.RegisterAttached(
        "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null, OnCollectionChanged));

    public static BehaviorCollection GetBehaviors(DependencyObject obj) => GetOrCreate(obj, ShadowBehaviorsProperty, () => new BehaviorCollection());

    public static TriggerCollection GetTriggers(DependencyObject obj) => GetOrCreate(obj, ShadowTriggersProperty, () => new TriggerCollection());

    private static T GetOrCreate<T>(DependencyObject obj, DependencyProperty property, Func<T> create) where T : class
    {
        ArgumentNullException.ThrowIfNull(obj);
        if (obj.GetValue(property) is not T collection)
        {
            collection = create();
            obj.SetValue(property, collection);
        }
        return collection;
    }

    private static void OnCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (e.OldValue as IAttachedObject)?.Detach();
        (e.NewValue as IAttachedObject)?.Attach(d);
    }
}
