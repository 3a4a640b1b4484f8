using System;
using System.Windows.Input;

namespace IxneVia.Client.Core.Commands
{
    /// <summary>
    /// A command that relays Execute and CanExecute to delegates. With no CanExecute delegate the
    /// command can always execute; CanExecuteChanged follows WPF's requery.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> m_Execute;
        private readonly Predicate<object> m_CanExecute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// A command whose delegates take no parameter.
        /// </summary>
        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
            : this(execute == null ? null : new Action<object>(parameter => execute()), canExecute == null ? null : new Predicate<object>(parameter => canExecute()))
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            m_Execute = execute;
            m_CanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return m_CanExecute == null || m_CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            m_Execute(parameter);
        }
    }
}
