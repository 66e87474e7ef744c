// Stand-in for Prism (Prism.Mvvm: BindableBase, ViewModelLocator) because Prism is not served here.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Prism.Ioc;

namespace Prism.Mvvm;

/// <summary>INotifyPropertyChanged base for models and view models.</summary>
public abstract class BindableBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>Stores <paramref name="value"/> and raises PropertyChanged when it differs from the current one.</summary>
    protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
        storage = value;
        RaisePropertyChanged(propertyName);
        return true;
    }

    protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

    protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        => PropertyChanged?.Invoke(this, args);
}

/// <summary>AutoWireViewModel=true on a view sets its DataContext to the conventional view model (Foo.Views.Bar ->
/// Foo.ViewModels.BarViewModel), built by ContainerLocator.Container.</summary>
public static class ViewModelLocator
{
    public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
        "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, OnAutoWireViewModelChanged));

    public static bool GetAutoWireViewModel(DependencyObject obj) => (bool)obj.GetValue(AutoWireViewModelProperty);
    public static void SetAutoWireViewModel(DependencyObject obj, bool value) => obj.SetValue(AutoWireViewModelProperty, value);

    /// <summary>The conventional view model type of <paramref name="viewType"/>, or null if the assembly has none.</summary>
    public static Type GetViewModelType(Type viewType)
    {
        ArgumentNullException.ThrowIfNull(viewType);
        var fullName = viewType.FullName;
        return fullName is null || !fullName.Contains(".Views.", StringComparison.Ordinal) ? null : viewType.Assembly.GetType(fullName.Replace(".Views.", ".ViewModels.", StringComparison.Ordinal) + "ViewModel");
    }

    private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is not true || DesignerProperties.GetIsInDesignMode(d)) return;
        if (d is not FrameworkElement view)
            throw new InvalidOperationException("ViewModelLocator.AutoWireViewModel can only be set on a FrameworkElement.");

        var viewModelType = GetViewModelType(view.GetType())
            ?? throw new InvalidOperationException($"No view model type found by convention for view {view.GetType().FullName}.");
        var container = ContainerLocator.Container
            ?? throw new InvalidOperationException("ContainerLocator.Container is not set; cannot build " + viewModelType.FullName + ".");
        view.DataContext = container.Resolve(viewModelType);
    }
}
