/*
 * Adapts delegates to ICommand for WPF bindings, and a missing predicate means the command can
 * always run. CanExecuteChanged is forwarded to CommandManager.RequerySuggested, so WPF decides
 * when to re-query.
 */
using System.Windows.Input;

namespace PrinoZo.Helpers;

public class RelayCommand : ICommand
{
    private readonly Action<object> _execute;
    private readonly Predicate<object> _canExecute;

    public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public bool CanExecute(object? parameter) => _canExecute == null || _canExecute(parameter);

    public void Execute(object? parameter) => _execute(parameter);

    public event EventHandler? CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }
}
