/*
 * Provides ICommand implementations that run asynchronous delegates and refuse a second run until
 * the first has finished. The non-generic class holds the delegate and a busy flag. Execute clears
 * that flag before awaiting and restores it in a finally. Its constructors that take a plain
 * Action run it on the main thread. The generic subclass wraps typed delegates so that a parameter
 * of the wrong type is silently ignored, both by Execute and by CanExecute.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;

namespace Thread.Xamarin.Helpers
{
    public sealed class CanExecuteCommand<T> : CanExecuteCommand
    {
        public CanExecuteCommand(Func<T, Task> execute)
            : base(async o =>
            {
                if (IsValidParameter(o))
                {
                    await execute((T)o);
                }
            })
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }
        }
        
        /// <summary>
        /// The typed action runs through MainThread.InvokeOnMainThreadAsync, so it executes on the
        /// UI thread even when Execute is called from elsewhere.
        /// </summary>
        public CanExecuteCommand(Action<T> execute)
            : base(async o => await MainThread.InvokeOnMainThreadAsync(() =>
            {
                if (IsValidParameter(o))
                {
                    execute((T)o);
                }
            }))
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }
        }

        
        /// <summary>
        /// CanExecute reports false for a parameter that is not a T before canExecute is called, so
        /// the cast inside never fails. This predicate replaces the busy-flag check, so CanExecute
        /// does not report an execution in progress, though Execute still refuses a second run.
        /// </summary>
        public CanExecuteCommand(Func<T, Task> execute, Func<T, bool> canExecute)
            : base(async o =>
                {
                if (IsValidParameter(o))
                {
                    await execute((T)o);
                }
            }, o => IsValidParameter(o) && canExecute((T)o))
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            if (canExecute == null)
            {
                throw new ArgumentNullException(nameof(canExecute));
            }
        }

        /// <summary>
        /// Decides whether a parameter can be cast to T. A non-null value must be a T, and null is
        /// accepted only when T is a Nullable&lt;&gt; or a reference type. For T = int, null gives
        /// false; for T = int? or string, null gives true.
        /// </summary>
        static bool IsValidParameter(object o)
        {
            if (o != null)
            {
                return o is T;
            }

            var t = typeof(T);

            if (Nullable.GetUnderlyingType(t) != null)
            {
                return true;
            }

            return !t.GetTypeInfo().IsValueType;
        }
    }

    public class CanExecuteCommand : ICommand
    {
        private readonly Func<object, bool> _canExecuteFunc;
        private readonly Func<object, Task> _executable;
        public CanExecuteCommand(Action action)
            : this(o => MainThread.InvokeOnMainThreadAsync(action))
        {

        }
        /// <summary>
        /// Busy flag, true while no execution is awaiting; the default predicate reports it through
        /// CanExecute.
        /// </summary>
        private bool _canExecute = true;
        public CanExecuteCommand(Func<object, Task> executable)
        {
            if (executable == null)
            {
                throw new ArgumentNullException(nameof(executable));
            }
            _executable = executable;
            _canExecuteFunc = e => _canExecute;
        }

        public CanExecuteCommand(Func<Task> execute)
            : this(o => execute())
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            _canExecuteFunc = e => _canExecute;
        }

        public CanExecuteCommand(Func<object, Task> executable, Func<object, bool> canExecute)
            : this(executable)
        {
            if (canExecute == null)
            {
                throw new ArgumentNullException(nameof(canExecute));
            }

            _canExecuteFunc = canExecute;
        }
        
        public CanExecuteCommand(Func<Task> execute, Func<bool> canExecute)
            : this(o => execute(), o => canExecute())
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            if (canExecute == null)
            {
                throw new ArgumentNullException(nameof(canExecute));
            }
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // With the default predicate this returns false while an execution is awaiting.
            return _canExecuteFunc == null || _canExecuteFunc(parameter);
        }

        public async void Execute(object parameter)
        {
            // A tap while an execution is still awaiting returns here, before the finally below
            // could let a further tap run alongside it.
            if (!_canExecute)
            {
                return;
            }

            try
            {
                _canExecute = false;
                await _executable(parameter);
            }
            finally
            {
                // Restored in finally so that a delegate which throws does not leave the command
                // blocked for good.
                _canExecute = true;
            }
        }
    }
}
