using System;
using System.Windows.Input;

namespace ALTALIX.Diver.GateSConfigurator.Utilities
{
    /// <summary>
    /// Delegate command that can be used in WPF applications with the MVVM model.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        /// <summary>
        /// Null means the command can always execute.
        /// </summary>
        private readonly Predicate<object> canExecute;
        private readonly Action<object> execute;

        /// <summary>
        /// Initializes a new instance of the DelegateCommand class.
        /// </summary>
        /// <param name="execute">Method in which this command needs to be executed</param>
        public DelegateCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the DelegateCommand class.
        /// You can specify a condition method that should return a boolean to indicate
        /// if this command can be executed or not.
        /// </summary>
        /// <param name="execute">Method in which this command needs to be executed</param>
        /// <param name="canExecute">Method that returns true if the command can be executed; false if it cannot.</param>
        public DelegateCommand(Action<object> execute,
                               Predicate<object> canExecute)
        {
            // execute is not checked for null; Execute throws NullReferenceException if it was
            // passed as null.
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Notifies the command manager that the return value of the <see cref="CanExecute(object)"/> method has changed.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Method that determines if the command can be executed or not.
        /// </summary>
        /// <param name="parameter">Command execution evaluation parameter</param>
        /// <returns>Returns true if the command can be executed, false if it cannot.</returns>
        public virtual bool CanExecute(object parameter)
        {
            if (this.canExecute == null)
                return true;
            else
                return this.canExecute(parameter);
        }

        /// <summary>
        /// Method that executes the command.
        /// </summary>
        /// <param name="parameter">Command execution parameter</param>
        public virtual void Execute(object parameter)
        {
            this.execute(parameter);
        }

        /// <summary>
        /// Notifies the command manager that the return value of the <see cref="CanExecute(object)"/> method has changed.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // Must be called by the owner whenever the canExecute result may have changed; nothing
            // raises it automatically.
            if (this.CanExecuteChanged != null)
            {
                this.CanExecuteChanged(this, EventArgs.Empty);
            }
        }
    }
}
