/*
 * An ICommand that passes its parameter, cast to string, to a stored action; whether it can run is
 * fixed once, when it is constructed.
 */
using System;
using System.Windows.Input;

namespace Thread.Xamarin.ViewModels
{
    public class InvokeCommandHandler : ICommand
    {
        Action<string> _action;
        bool _canExecute;
        public InvokeCommandHandler(Action<string> action, bool canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // A parameter that is not a string reaches the action as null.
            _action(parameter as string);
        }
    }
}
