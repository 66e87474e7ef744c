// Stand-in for Prism (Prism.Ioc: container abstractions, ContainerLocator and a container) because Prism is not served here.
using System.Reflection;
using Prism.Dialogs;
using Prism.Events;
using Prism.Navigation.Regions;

namespace Prism.Ioc;

public interface IContainerProvider
{
    /// <summary>
    /// In Prism, Resolve&lt;T&gt; is an extension method over Resolve(Type). This interface also
    /// lacks the overloads that take a registration name or parameter overrides, so resolution here
    /// works by type only.
    /// </summary>
    T Resolve<T>();
    object Resolve(Type type);
}

public interface IContainerRegistry
{
    /// <summary>
    /// Prism's IContainerRegistry also has transient Register, named registrations and
    /// IsRegistered. This stub offers only singleton and instance registration, plus
    /// RegisterDialog, RegisterDialogWindow and RegisterForNavigation, which Prism provides as
    /// extension methods rather than interface members.
    /// </summary>
    IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
    IContainerRegistry RegisterSingleton<T>();
    IContainerRegistry RegisterInstance<T>(T instance);

    /// <summary>Registers a dialog shown by IDialogService.ShowDialog(name, ...); name defaults to typeof(TView).Name.</summary>
    IContainerRegistry RegisterDialog<TView, TViewModel>(string name = null) where TViewModel : IDialogAware;

    /// <summary>Window type that hosts dialogs.</summary>
    IContainerRegistry RegisterDialogWindow<TWindow>() where TWindow : IDialogWindow;

    /// <summary>Registers a region navigation target; name defaults to typeof(TView).Name.</summary>
    IContainerRegistry RegisterForNavigation<TView>(string name = null);
}

/// <summary>The application-wide container, set by PrismApplication at startup.</summary>
public static class ContainerLocator
{
    public static IContainerProvider Container { get; private set; }

    public static void SetContainer(IContainerProvider container) => Container = container;
}

/// <summary>Reflection container: public constructor with most parameters, cached singletons, unregistered concrete classes built transiently.</summary>
public sealed class PrismContainer : IContainerProvider, IContainerRegistry
{
    private sealed class Registration { public Type Implementation; public bool HasInstance; public object Instance; }

    private readonly Dictionary<Type, Registration> _registrations = new();
    private readonly Dictionary<string, (Type View, Type ViewModel)> _dialogs = new(StringComparer.Ordinal);
    private readonly Dictionary<string, Type> _navigationTargets = new(StringComparer.Ordinal);
    private Type _dialogWindowType;

    public PrismContainer()
    {
        RegisterInstance<IContainerProvider>(this);
        RegisterInstance<IContainerRegistry>(this);
        RegisterInstance(this);
        RegisterSingleton<IEventAggregator, EventAggregator>();
        RegisterSingleton<IDialogService, DialogService>();
        RegisterSingleton<IRegionManager, RegionManager>();
    }

    public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom => Add(typeof(TFrom), typeof(TTo));
    public IContainerRegistry RegisterSingleton<T>() => Add(typeof(T), typeof(T));

    public IContainerRegistry RegisterInstance<T>(T instance)
    {
        lock (_registrations)
            _registrations[typeof(T)] = new Registration { Implementation = instance?.GetType() ?? typeof(T), Instance = instance, HasInstance = true };
        return this;
    }

    public IContainerRegistry RegisterDialog<TView, TViewModel>(string name = null) where TViewModel : IDialogAware
    {
        lock (_registrations) _dialogs[name ?? typeof(TView).Name] = (typeof(TView), typeof(TViewModel));
        return this;
    }

    public IContainerRegistry RegisterDialogWindow<TWindow>() where TWindow : IDialogWindow
    {
        RequireConcrete(typeof(TWindow));
        lock (_registrations) _dialogWindowType = typeof(TWindow);
        return this;
    }

    public IContainerRegistry RegisterForNavigation<TView>(string name = null)
    {
        RequireConcrete(typeof(TView));
        lock (_registrations) _navigationTargets[name ?? typeof(TView).Name] = typeof(TView);
        return this;
    }

    public T Resolve<T>() => (T)Resolve(typeof(T));

    public object Resolve(Type type)
    {
        ArgumentNullException.ThrowIfNull(type);
        Registration registration;
        lock (_registrations) _registrations.TryGetValue(type, out registration);
        if (registration is null) return Build(type);

        lock (registration)
        {
            if (!registration.HasInstance)
            {
                registration.Instance = Build(registration.Implementation);
                registration.HasInstance = true;
            }
            return registration.Instance;
        }
    }

    internal bool TryGetDialog(string name, out Type view, out Type viewModel)
    {
        lock (_registrations)
        {
            var found = _dialogs.TryGetValue(name, out var entry);
            (view, viewModel) = entry;
            return found;
        }
    }

    /// <summary>The window type registered with RegisterDialogWindow.</summary>
    internal Type DialogWindowType { get { lock (_registrations) return _dialogWindowType; } }

    internal bool TryGetNavigationTarget(string name, out Type view)
    {
        lock (_registrations) return _navigationTargets.TryGetValue(name, out view);
    }

    private PrismContainer Add(Type from, Type to)
    {
        RequireConcrete(to);
        lock (_registrations) _registrations[from] = new Registration { Implementation = to };
        return this;
    }

    private static void RequireConcrete(Type type)
    {
        if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
            throw new ArgumentException($"{type} is not a concrete type and cannot be built by the container.");
    }

    private object Build(Type type)
    {
        if (type.IsAbstract || type.IsInterface)
            throw new InvalidOperationException($"No registration for {type}; interfaces and abstract types must be registered.");

        var constructor = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
            .OrderByDescending(c => c.GetParameters().Length)
            .FirstOrDefault();
        if (constructor is null)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            throw new InvalidOperationException($"{type} has no public constructor.");
        }

        var arguments = constructor.GetParameters().Select(p => ResolveParameter(type, p)).ToArray();
        return constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, arguments, null);
    }

    private object ResolveParameter(Type owner, ParameterInfo parameter)
    {
        var type = parameter.ParameterType;
        bool registered;
        lock (_registrations) registered = _registrations.ContainsKey(type);
        var buildable = type.IsClass && !type.IsAbstract && type != typeof(string) && !type.IsArray && !typeof(Delegate).IsAssignableFrom(type);
        if (registered) return Resolve(type);
        if (parameter.HasDefaultValue) return parameter.DefaultValue;
        if (buildable) return Resolve(type);
        throw new InvalidOperationException($"Cannot resolve parameter '{parameter.Name}' of type {type} for {owner}; register it first.");
    }
}
