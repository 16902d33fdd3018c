using System;
using System.Windows.Input;

namespace DanceWizard
{
    // The command that windows expose as properties and bind from XAML:
    // execute runs the operation, canExecute tells whether it is available.
    public class OperationCommand : ICommand
    {
        private readonly Action<object> __Execute;
        private readonly Predicate<object> __CanExecute;

        public OperationCommand(Action<object> execute, Predicate<object> canExecute)
        {
            __Execute = execute;
            __CanExecute = canExecute;
        }

        // As with the WPF commands, the availability is asked again whenever the CommandManager suggests it
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return __CanExecute == null || __CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            __Execute(parameter);
        }
    }
}
