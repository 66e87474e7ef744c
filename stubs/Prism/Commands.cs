// Stand-in for Prism (Prism.Commands: DelegateCommand) because Prism is not served here.
using System.Windows.Input;

namespace Prism.Commands;

/// <summary>ICommand over delegates; call RaiseCanExecuteChanged when the result of canExecute may have changed.</summary>
public class DelegateCommand : ICommand
{
    private readonly Action _execute;
    private readonly Func<bool> _canExecute;

    public DelegateCommand(Action execute, Func<bool> canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    public event EventHandler CanExecuteChanged;
    public bool CanExecute() => _canExecute?.Invoke() ?? true;
    public void Execute() => _execute();
    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    bool ICommand.CanExecute(object parameter) => CanExecute();

    void ICommand.Execute(object parameter) { if (CanExecute()) Execute(); }
}
