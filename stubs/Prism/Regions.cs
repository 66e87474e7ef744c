// Stand-in for Prism (Prism.Navigation.Regions: region manager and navigation callbacks) because Prism is not served here.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Navigation.Regions;

/// <summary>
/// In this stub, NavigationContext carries only the parameters, and a null set becomes an empty
/// one. Prism's also holds the navigation service and the target Uri.
/// </summary>
public class NavigationContext
{
    public NavigationContext(NavigationParameters parameters) => Parameters = parameters ?? new NavigationParameters();

    public NavigationParameters Parameters { get; }
}

/// <summary>Navigation callbacks for a region's view or view model.</summary>
public interface IRegionAware
{
    /// <summary>Whether the current instance should be reused for the navigation request instead of a new one.</summary>
    bool IsNavigationTarget(NavigationContext navigationContext);
    void OnNavigatedFrom(NavigationContext navigationContext);
    void OnNavigatedTo(NavigationContext navigationContext);
}

public interface INavigationAware : IRegionAware { }

/// <summary>
/// This stub's IRegionManager has only these two members. Prism's also exposes the Regions
/// collection, view registration and more RequestNavigate overloads, including ones with a
/// completion callback.
/// </summary>
public interface IRegionManager
{
    /// <summary>A new, empty region scope sharing this manager's container and navigation registrations.</summary>
    IRegionManager CreateRegionManager();
    void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters);
}

/// <summary>Regions are ContentControls with the attached RegionName; each belongs to the manager set with the attached
/// RegionManager on itself or its nearest ancestor (looked up again when the control loads). Navigation to a region whose
/// control has not appeared yet waits for it (the latest request wins).</summary>
public class RegionManager : IRegionManager
{
    public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
        "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

    public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
        "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null, OnRegionManagerChanged));

    private static readonly DependencyProperty HostRegistrationProperty = DependencyProperty.RegisterAttached(
        "HostRegistration", typeof(HostRegistration), typeof(RegionManager), new PropertyMetadata(null));

    private sealed record HostRegistration(RegionManager Manager, string RegionName);

    private readonly PrismContainer _container;
    private readonly Dictionary<string, ContentControl> _hosts = new(StringComparer.Ordinal);
    private readonly Dictionary<string, (Type View, NavigationParameters Parameters)> _pending = new(StringComparer.Ordinal);

    public RegionManager(PrismContainer container) => _container = container ?? throw new ArgumentNullException(nameof(container));

    public static string GetRegionName(DependencyObject obj) => (string)obj.GetValue(RegionNameProperty);
    public static void SetRegionName(DependencyObject obj, string value) => obj.SetValue(RegionNameProperty, value);
    public static IRegionManager GetRegionManager(DependencyObject obj) => (IRegionManager)obj.GetValue(RegionManagerProperty);
    public static void SetRegionManager(DependencyObject obj, IRegionManager value) => obj.SetValue(RegionManagerProperty, value);

    public IRegionManager CreateRegionManager() => new RegionManager(_container);

    public void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters)
    {
        ArgumentException.ThrowIfNullOrEmpty(regionName);
        ArgumentException.ThrowIfNullOrEmpty(target);
        if (!_container.TryGetNavigationTarget(target, out var viewType))
            throw new InvalidOperationException($"No view is registered for navigation under the name '{target}'.");
        ContentControl host;
        lock (_hosts)
        {
            if (!_hosts.TryGetValue(regionName, out host))
            {
                _pending[regionName] = (viewType, navigationParameters);
                return;
            }
        }
        if (host.CheckAccess()) Navigate(host, viewType, navigationParameters);
        else host.Dispatcher.Invoke(() => Navigate(host, viewType, navigationParameters));
    }

    private void AddHost(string regionName, ContentControl host)
    {
        (Type View, NavigationParameters Parameters) request;
        bool hasPending;
        lock (_hosts)
        {
            _hosts[regionName] = host;
            hasPending = _pending.Remove(regionName, out request);
        }
        host.SetValue(HostRegistrationProperty, new HostRegistration(this, regionName));
        if (hasPending) Navigate(host, request.View, request.Parameters);
    }

    private void RemoveHost(string regionName, ContentControl host)
    {
        lock (_hosts) if (_hosts.TryGetValue(regionName, out var current) && current == host) _hosts.Remove(regionName);
    }

    private void Navigate(ContentControl host, Type viewType, NavigationParameters parameters)
    {
        var context = new NavigationContext(parameters);
        var oldView = host.Content;
        var oldViewModel = LocalDataContext(oldView);
        var oldAware = Distinct(oldViewModel, oldView).OfType<IRegionAware>().ToList();

        if (oldView is not null && oldView.GetType() == viewType && (oldAware.Count == 0 || oldAware.Any(a => a.IsNavigationTarget(context))))
        {
            oldAware.ForEach(a => a.OnNavigatedTo(context));
            return;
        }

        // Here, every navigation to a different view replaces the content and destroys the old
        // view and view model at once. Prism keeps old views in a ContentControl region unless
        // they opt out through IRegionMemberLifetime, and it first asks IConfirmNavigationRequest
        // implementers.
        oldAware.ForEach(a => a.OnNavigatedFrom(context));
        var view = _container.Resolve(viewType);
        if (view is FrameworkElement element && element.DataContext is null && ViewModelLocator.GetViewModelType(viewType) is Type viewModelType)
            element.DataContext = _container.Resolve(viewModelType);
        host.Content = view;
        foreach (var destructible in Distinct(oldViewModel, oldView).OfType<IDestructible>()) destructible.Destroy();
        foreach (var aware in Distinct(LocalDataContext(view), view).OfType<IRegionAware>()) aware.OnNavigatedTo(context);
    }

    /// <summary>The view's own view model; an inherited DataContext belongs to the surrounding view.</summary>
    private static object LocalDataContext(object view)
        => view is FrameworkElement element
           && DependencyPropertyHelper.GetValueSource(element, FrameworkElement.DataContextProperty).BaseValueSource == BaseValueSource.Local
            ? element.DataContext
            : null;

    private static IEnumerable<object> Distinct(object viewModel, object view)
    {
        if (viewModel is not null) yield return viewModel;
        if (view is not null && !ReferenceEquals(view, viewModel)) yield return view;
    }

    private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (DesignerProperties.GetIsInDesignMode(d)) return;
        // This stub accepts only ContentControl hosts. Prism also adapts ItemsControl and Selector
        // regions.
        if (d is not ContentControl host)
            throw new InvalidOperationException("RegionManager.RegionName is supported on ContentControl only.");
        Rehost(host);
    }

    private static void OnRegionManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ContentControl host && !string.IsNullOrEmpty(GetRegionName(host)) && !DesignerProperties.GetIsInDesignMode(d))
            Rehost(host);
    }

    private static void OnHostLoaded(object sender, RoutedEventArgs e)
    {
        var host = (ContentControl)sender;
        host.Loaded -= OnHostLoaded;
        if (host.GetValue(HostRegistrationProperty) is null) Rehost(host);
    }

    /// <summary>Registers the host with the manager in effect for it, or waits for Loaded when none is found yet.</summary>
    private static void Rehost(ContentControl host)
    {
        if (host.GetValue(HostRegistrationProperty) is HostRegistration previous)
        {
            previous.Manager.RemoveHost(previous.RegionName, host);
            host.ClearValue(HostRegistrationProperty);
        }

        var regionName = GetRegionName(host);
        if (string.IsNullOrEmpty(regionName)) return;
        var manager = FindManager(host);
        if (manager is null)
        {
            host.Loaded -= OnHostLoaded;
            host.Loaded += OnHostLoaded;
            return;
        }
        manager.AddHost(regionName, host);
    }

    private static RegionManager FindManager(DependencyObject start)
    {
        for (var node = start; node is not null; node = Parent(node))
        {
            switch (node.GetValue(RegionManagerProperty))
            {
                case RegionManager manager:
                    return manager;
                case IRegionManager other:
                    throw new NotSupportedException($"Region hosts need a {typeof(RegionManager)}, found {other.GetType()}.");
            }
        }
        return null;
    }

    private static DependencyObject Parent(DependencyObject node)
        => LogicalTreeHelper.GetParent(node) ?? (node is Visual or Visual3D ? VisualTreeHelper.GetParent(node) : null);
}
