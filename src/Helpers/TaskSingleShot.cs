using System;
using System.Threading.Tasks;

namespace OnboardMemoryManager.Helpers
{
    /// <summary>
    /// Runs its factory once, on the first Get(); every later or concurrent caller receives the same
    /// task, including a faulted one.
    /// </summary>
    public class TaskSingleShot<T>
    {
        private readonly object _lock = new object();
        private readonly Func<Task<T>> _factory;
        private Task<T> _task;

        /// <summary>
        /// initialValue is the value known at construction. The factory still runs on the first
        /// Get(): the factories decide themselves whether a known value stands (getDeviceName keeps
        /// a name already set).
        /// </summary>
        public TaskSingleShot(Func<Task<T>> factory, T initialValue)
        {
            _factory = factory;
        }

        public Task<T> Get()
        {
            lock (_lock)
            {
                if (_task == null)
                {
                    _task = _factory();
                }
                return _task;
            }
        }
    }
}
