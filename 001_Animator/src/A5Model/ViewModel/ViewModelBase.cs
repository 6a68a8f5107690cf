using A5Model.Model;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;

namespace A5Model.ViewModel
{
    /// <summary>
    /// Base of the view models: property change notification and the commands of the view model,
    /// created once per command property.
    /// </summary>
    public class ViewModelBase : BindableBase
    {
        private readonly CommandStore commands = new CommandStore();

        protected CommandStore Commands
        {
            get { return this.commands; }
        }

        public class CommandStore
        {
            private readonly Dictionary<string, ICommand> commands = new Dictionary<string, ICommand>();

            /// <summary>
            /// Returns the command of the property that the expression names; the first call
            /// creates it from the execute and canExecute delegates.
            /// </summary>
            public T GetOrCreateCommand<T>(Expression<Func<T>> commandProperty, Action execute, Func<bool> canExecute) where T : class, ICommand
            {
                var member = commandProperty.Body as MemberExpression;
                string name = member != null ? member.Member.Name : commandProperty.Body.ToString();
                ICommand command;
                if (!this.commands.TryGetValue(name, out command))
                {
                    command = new DelegateCommand(execute, canExecute);
                    this.commands[name] = command;
                }
                return (T)command;
            }
        }

        private class DelegateCommand : ICommand
        {
            private readonly Action execute;
            private readonly Func<bool> canExecute;

            public DelegateCommand(Action execute, Func<bool> canExecute)
            {
                this.execute = execute;
                this.canExecute = canExecute;
            }

            /// <summary> WPF asks again whenever input may have changed the state. </summary>
            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter)
            {
                return this.canExecute == null || this.canExecute();
            }

            public void Execute(object parameter)
            {
                if (this.CanExecute(parameter))
                    this.execute();
            }
        }
    }
}
