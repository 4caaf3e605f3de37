/*
 * Adapts a parameterless action and an optional enable check to WPF's ICommand; the command
 * parameter is ignored.
 */
using System;
using System.Windows.Input;

namespace PipefyAddCompanies.UI;

public class RelayCommand : ICommand
{
    private readonly Action _execute;
    private readonly Func<bool> _canExecute;

    public RelayCommand(Action execute, Func<bool> canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    public event EventHandler CanExecuteChanged
    {
        // WPF raises RequerySuggested on input changes, prompting CanExecute rechecks.
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    /// <summary>
    /// Without a predicate the command is always enabled.
    /// </summary>
    public bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;

    public void Execute(object parameter) => _execute();
}
