/*
 * Runs a factory once on the thread pool and lets callers await the result directly. Lazy starts
 * it on the first await, and every later await shares that one Task, including its result or
 * fault.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Thread.Mobile.Core.Database
{
    public class AsyncLazy<T>
    {
        private readonly Lazy<Task<T>> instance;

        public AsyncLazy(Func<T> factory)
        {
            instance = new Lazy<Task<T>>(() => Task.Run(factory));
        }

        public AsyncLazy(Func<Task<T>> factory)
        {
            instance = new Lazy<Task<T>>(() => Task.Run(factory));
        }

        public TaskAwaiter<T> GetAwaiter()
        {
            return instance.Value.GetAwaiter();
        }
    }
}
