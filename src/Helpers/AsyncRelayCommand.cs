/*
 * Wraps an asynchronous delegate as a WPF command. While the delegate runs, a busy flag makes
 * CanExecute return false, so Execute ignores a second call until the first finishes. The flag is
 * cleared in a finally block, so it resets even when the delegate throws.
 */
using System.Windows.Input;

namespace PrinoZo.Helpers
{
    public class AsyncRelayCommand : ICommand
    {
        private readonly Func<object, Task> _executeAsync;
        private readonly Predicate<object> _canExecute;
        private bool _isExecuting;

        public AsyncRelayCommand(Func<object, Task> executeAsync, Predicate<object>? canExecute = null)
        {
            _executeAsync = executeAsync ?? throw new ArgumentNullException(nameof(executeAsync));
            _canExecute = canExecute;
        }

        public bool CanExecute(object? parameter) => !_isExecuting && (_canExecute?.Invoke(parameter) ?? true);

        public async void Execute(object? parameter)
        {
            if (!CanExecute(parameter)) return;

            try
            {
                _isExecuting = true;
                RaiseCanExecuteChanged();
                await _executeAsync(parameter);
            }
            finally
            {
                _isExecuting = false;
                RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Calls the delegate directly. This skips the busy flag and the optional predicate, so
        /// callers can await the work themselves.
        /// </summary>
        public Task ExecuteAsync(object? parameter = null)
        {
            return _executeAsync(parameter);
        }

        public event EventHandler? CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            // InvalidateRequerySuggested makes WPF re-query every command. The event then notifies
            // subscribers of this command only.
            CommandManager.InvalidateRequerySuggested();
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
