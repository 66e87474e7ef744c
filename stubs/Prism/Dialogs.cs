// Stand-in for Prism (Prism.Dialogs: dialog service, parameters, results, dialog window) because Prism is not served here.
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using Prism.Common;
using Prism.Ioc;
using Prism.Navigation;

namespace Prism.Dialogs;

public enum ButtonResult { None = 0, OK = 1, Cancel = 2, Abort = 3, Retry = 4, Ignore = 5, Yes = 6, No = 7 }

public interface IDialogParameters
{
    void Add(string key, object value);
    bool ContainsKey(string key);
    T GetValue<T>(string key);
}

public class DialogParameters : ParametersBase, IDialogParameters { }

public interface IDialogResult
{
    ButtonResult Result { get; }
    IDialogParameters Parameters { get; }
}

public class DialogResult : IDialogResult
{
    public DialogResult() { }

    public DialogResult(ButtonResult result) => Result = result;

    public ButtonResult Result { get; init; }

    public IDialogParameters Parameters { get; init; } = new DialogParameters();
}

/// <summary>Handed to the dialog's view model by the dialog service; invoking it sets the window's result and closes it. A listener that was never attached does nothing.</summary>
public readonly struct DialogCloseListener
{
    private readonly Action<IDialogResult> _close;

    internal DialogCloseListener(Action<IDialogResult> close) => _close = close;

    public void Invoke(IDialogResult result) => _close?.Invoke(result ?? new DialogResult());
}

public interface IDialogAware
{
    DialogCloseListener RequestClose { get; }
    bool CanCloseDialog();
    void OnDialogClosed();
    void OnDialogOpened(IDialogParameters parameters);
}

public interface IDialogWindow
{
    object Content { get; set; }
    object DataContext { get; set; }
    Window Owner { get; set; }
    IDialogResult Result { get; set; }
    Style Style { get; set; }
    event RoutedEventHandler Loaded;
    event CancelEventHandler Closing;
    event EventHandler Closed;
    void Show();
    bool? ShowDialog();
    void Close();
}

public interface IDialogService
{
    /// <summary>Shows the dialog registered under <paramref name="name"/> modally; <paramref name="callback"/> receives its result.</summary>
    void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
}

public class DialogService : IDialogService
{
    private readonly PrismContainer _container;

    public DialogService(PrismContainer container) => _container = container ?? throw new ArgumentNullException(nameof(container));

    public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
    {
        if (!_container.TryGetDialog(name, out var viewType, out var viewModelType))
            throw new InvalidOperationException($"No dialog is registered under the name '{name}'.");

        var view = _container.Resolve(viewType) as FrameworkElement
            ?? throw new InvalidOperationException($"Dialog view {viewType} must be a FrameworkElement.");
        var viewModel = viewModelType.IsInstanceOfType(view.DataContext)
            ? (IDialogAware)view.DataContext
            : (IDialogAware)_container.Resolve(viewModelType);
        // Unlike Prism, which copies the view's Dialog.WindowStyle and WindowStartupLocation
        // attached values onto the dialog window, this stub sets only Result, Content, DataContext
        // and Owner, so the window keeps the style its own type defines.
        var window = (IDialogWindow)_container.Resolve(_container.DialogWindowType);
        window.Result = null;
        window.Content = view;
        view.DataContext = viewModel;
        window.DataContext = viewModel;
        if (FindOwner(window) is Window owner) window.Owner = owner;
        parameters ??= new DialogParameters();
        var closed = false;

        void CloseWith(IDialogResult result)
        {
            if (closed) return;
            var previous = window.Result;
            window.Result = result;
            window.Close();
            if (!closed) window.Result = previous; // CanCloseDialog refused
        }

        AttachCloseListener(viewModel, new DialogCloseListener(result =>
        {
            if (window is System.Windows.Threading.DispatcherObject d && !d.CheckAccess()) d.Dispatcher.Invoke(() => CloseWith(result));
            else CloseWith(result);
        }));

        RoutedEventHandler onLoaded = null;
        EventHandler onClosed = null;
        CancelEventHandler onClosing = (_, e) => { if (!viewModel.CanCloseDialog()) e.Cancel = true; };
        onLoaded = (_, _) => { window.Loaded -= onLoaded; viewModel.OnDialogOpened(parameters); };
        onClosed = (_, _) =>
        {
            closed = true;
            window.Loaded -= onLoaded;
            window.Closing -= onClosing;
            window.Closed -= onClosed;
            viewModel.OnDialogClosed();
            callback?.Invoke(window.Result ?? new DialogResult());
            if (viewModel is IDestructible destructible) destructible.Destroy();
            window.DataContext = null;
            window.Content = null;
        };
        window.Loaded += onLoaded;
        window.Closing += onClosing;
        window.Closed += onClosed;
        window.ShowDialog();
    }

    private static Window FindOwner(IDialogWindow dialog)
    {
        var app = Application.Current;
        if (app is null) return null;
        var owner = app.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? app.MainWindow;
        return owner is null || ReferenceEquals(owner, dialog) || !owner.IsVisible ? null : owner;
    }

    /// <summary>View models declare RequestClose as a get-only auto-property, so the listener goes into its backing field (or through a setter, if the property has one).</summary>
    private static void AttachCloseListener(IDialogAware viewModel, DialogCloseListener listener)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var type = viewModel.GetType(); type is not null; type = type.BaseType)
        {
            var property = type.GetProperty(nameof(IDialogAware.RequestClose), flags);
            if (property?.PropertyType == typeof(DialogCloseListener) && property.SetMethod is not null)
            {
                property.SetValue(viewModel, listener);
                return;
            }
            var field = type.GetFields(flags).FirstOrDefault(f =>
                f.FieldType == typeof(DialogCloseListener) && f.Name.EndsWith("RequestClose>k__BackingField", StringComparison.Ordinal));
            if (field is not null)
            {
                field.SetValue(viewModel, listener);
                return;
            }
        }
        throw new InvalidOperationException(
            $"{viewModel.GetType()} must implement RequestClose as an auto-property (or give it a setter) so the dialog service can attach its close listener.");
    }
}
