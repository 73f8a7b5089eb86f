/*
 * A command that hands its parameter to a view model's method, and asks an optional predicate
 * whether it may run; WPF asks again whenever its CommandManager suggests it.
 */
using System;
using System.Windows.Input;

namespace Livewire318.Utilities
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> ExecuteAction;
        private readonly Predicate<object> CanExecutePredicate;

        public RelayCommand(Action<object> Execute) : this(Execute, null)
        {
        }

        public RelayCommand(Action<object> Execute, Predicate<object> CanExecute)
        {
            ExecuteAction = Execute;
            CanExecutePredicate = CanExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return CanExecutePredicate == null || CanExecutePredicate(parameter);
        }

        public void Execute(object parameter)
        {
            ExecuteAction(parameter);
        }
    }
}
