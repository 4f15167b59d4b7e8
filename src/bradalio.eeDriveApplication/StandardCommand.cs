using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// A command that runs an action, when its condition allows it
    /// </summary>
    public class StandardCommand : ICommand
    {
        private readonly Func<object, bool> canExecute;

        private readonly Action<object> execute;

        public event EventHandler CanExecuteChanged;

        /// <param name="canExecute">condition of the command, null when it can always run</param>
        /// <param name="execute">what the command does</param>
        public StandardCommand(Func<object, bool> canExecute, Action<object> execute)
        {
            this.canExecute = canExecute;
            this.execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            // A null condition means the command can always run.
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }

        /// <summary>
        /// Tells the views to ask CanExecute again; from another thread, on the views' thread
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // Without an Application, as outside WPF, the event is raised on the calling thread.
            Dispatcher dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                // The call is queued to the UI thread and returns at once, so handlers run later
                // there rather than during this call.
                dispatcher.BeginInvoke(new Action(RaiseCanExecuteChanged));
                return;
            }
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
