// Stand-in for Prism (Prism.Commands): DelegateCommand and DelegateCommand<T>.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        void ICommand.Execute(object parameter) => Execute(parameter);

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);

        protected abstract void Execute(object parameter);

        protected abstract bool CanExecute(object parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// Prism's DelegateCommand throws ArgumentNullException for a null delegate; this stub
        /// accepts one.
        /// </summary>
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod = null)
        {
            _execute = executeMethod;
            _canExecute = canExecuteMethod;
        }

        protected override void Execute(object parameter) => _execute();

        protected override bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod = null)
        {
            _execute = executeMethod;
            _canExecute = canExecuteMethod;
        }

        public void Execute(T parameter) => _execute(parameter);

        /// <summary>
        /// A parameter of another type becomes default(T) here; Prism casts it and throws.
        /// </summary>
        protected override void Execute(object parameter) => Execute(parameter is T t ? t : default);

        protected override bool CanExecute(object parameter) => _canExecute?.Invoke(parameter is T t ? t : default) ?? true;
    }
}
