/*
 * Extension methods that run delegates on a WPF Dispatcher's thread, plus a helper that drains
 * pending dispatcher work. Each overload without a priority forwards to its priority overload:
 * InvokeEx uses Send and BeginInvokeEx uses Normal. The priority overloads do the work. InvokeEx
 * runs the action inline when the caller is already on the dispatcher's thread, and otherwise
 * blocks in Invoke until it finishes. BeginInvokeEx always queues the action and returns. DoEvents
 * works on the calling thread's dispatcher, not on a passed-in one.
 */
using System;
using System.Security.Permissions;
using System.Windows.Threading;

namespace Calbelia.Windows.Threading
{
    public static class DispatcherExtensions
    {
        /// <summary>
        /// Send is the highest dispatcher priority, so a marshalled call goes ahead of other queued
        /// work.
        /// </summary>
        public static void InvokeEx(this Dispatcher dispatcher, Action action)
        {
            InvokeEx(dispatcher, DispatcherPriority.Send, action);
        }
        public static void InvokeEx<T>(this Dispatcher dispatcher, Action<T> action, T arg)
        {
            InvokeEx(dispatcher, DispatcherPriority.Send, action, arg);
        }
        public static void InvokeEx<T1, T2>(this Dispatcher dispatcher, Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            InvokeEx(dispatcher, DispatcherPriority.Send, action, arg1, arg2);
        }
        public static void InvokeEx<T1, T2, T3>(this Dispatcher dispatcher, Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
        {
            InvokeEx(dispatcher, DispatcherPriority.Send, action, arg1, arg2, arg3);
        }
        public static void InvokeEx<T1, T2, T3, T4>(this Dispatcher dispatcher, Action<T1, T2, T3, T4> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            InvokeEx(dispatcher, DispatcherPriority.Send, action, arg1, arg2, arg3, arg4);
        }
        /// <summary>
        /// When CheckAccess is true the action runs directly on the caller's stack, and priority
        /// has no effect in that case.
        /// </summary>
        public static void InvokeEx(this Dispatcher dispatcher, DispatcherPriority priority, Action action)
        {
            // A null action returns quietly rather than throwing. The dispatcher is not checked,
            // so a null dispatcher fails at CheckAccess.
            if (null == action) return;

            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(priority, action);
        }
        /// <summary>
        /// Arguments are evaluated by the caller before marshalling and passed through Invoke's
        /// argument list, so no closure is built.
        /// </summary>
        public static void InvokeEx<T>(this Dispatcher dispatcher, DispatcherPriority priority, Action<T> action, T arg)
        {
            if (null == action) return;

            if (dispatcher.CheckAccess())
                action(arg);
            else
                dispatcher.Invoke(priority, action, arg);
        }
        public static void InvokeEx<T1, T2>(this Dispatcher dispatcher, DispatcherPriority priority, Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            if (null == action) return;

            if (dispatcher.CheckAccess())
                action(arg1, arg2);
            else
                dispatcher.Invoke(priority, action, arg1, arg2);
        }
        public static void InvokeEx<T1, T2, T3>(this Dispatcher dispatcher, DispatcherPriority priority, Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
        {
            if (null == action) return;

            if (dispatcher.CheckAccess())
                action(arg1, arg2, arg3);
            else
                dispatcher.Invoke(priority, action, arg1, arg2, arg3);
        }
        public static void InvokeEx<T1, T2, T3, T4>(this Dispatcher dispatcher, DispatcherPriority priority, Action<T1, T2, T3, T4> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            if (null == action) return;

            if (dispatcher.CheckAccess())
                action(arg1, arg2, arg3, arg4);
            else
                dispatcher.Invoke(priority, action, arg1, arg2, arg3, arg4);
        }
        /// <summary>
        /// Normal priority queues the action behind input and other higher-priority work.
        /// </summary>
        public static void BeginInvokeEx(this Dispatcher dispatcher, Action action)
        {
            BeginInvokeEx(dispatcher, DispatcherPriority.Normal, action);
        }
        public static void BeginInvokeEx<T>(this Dispatcher dispatcher, Action<T> action, T arg)
        {
            BeginInvokeEx(dispatcher, DispatcherPriority.Normal, action, arg);
        }
        public static void BeginInvokeEx<T1, T2>(this Dispatcher dispatcher, Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            BeginInvokeEx(dispatcher, DispatcherPriority.Normal, action, arg1, arg2);
        }
        public static void BeginInvokeEx<T1, T2, T3>(this Dispatcher dispatcher, Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
        {
            BeginInvokeEx(dispatcher, DispatcherPriority.Normal, action, arg1, arg2, arg3);
        }
        public static void BeginInvokeEx<T1, T2, T3, T4>(this Dispatcher dispatcher, Action<T1, T2, T3, T4> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            BeginInvokeEx(dispatcher, DispatcherPriority.Normal, action, arg1, arg2, arg3, arg4);
        }
        /// <summary>
        /// There is no CheckAccess shortcut here. Even on the dispatcher's own thread the action is
        /// queued and runs later. The returned DispatcherOperation is discarded, so the caller
        /// cannot wait for the action or read its result.
        /// </summary>
        public static void BeginInvokeEx(this Dispatcher dispatcher, DispatcherPriority priority, Action action)
        {
            if (null == action) return;

            dispatcher.BeginInvoke(priority, action);
        }
        public static void BeginInvokeEx<T>(this Dispatcher dispatcher, DispatcherPriority priority, Action<T> action, T arg)
        {
            if (null == action) return;

            dispatcher.BeginInvoke(priority, action, arg);
        }
        public static void BeginInvokeEx<T1, T2>(this Dispatcher dispatcher, DispatcherPriority priority, Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            if (null == action) return;

            dispatcher.BeginInvoke(priority, action, arg1, arg2);
        }
        public static void BeginInvokeEx<T1, T2, T3>(this Dispatcher dispatcher, DispatcherPriority priority, Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
        {
            if (null == action) return;

            dispatcher.BeginInvoke(priority, action, arg1, arg2, arg3);
        }
        public static void BeginInvokeEx<T1, T2, T3, T4>(this Dispatcher dispatcher, DispatcherPriority priority, Action<T1, T2, T3, T4> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            if (null == action) return;

            dispatcher.BeginInvoke(priority, action, arg1, arg2, arg3, arg4);
        }
        /// <summary>
        /// The demand requires unmanaged-code permission under .NET Framework code access security
        /// before the frame is pushed.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static void DoEvents()
        {
            // This nested frame keeps pumping messages until its Continue flag is cleared.
            var frame = new DispatcherFrame();
            // ExitFrame is queued at Background priority. Every pending operation of higher
            // priority, such as input, render and Normal work, runs before it.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            // PushFrame blocks inside a nested message loop and returns only after ExitFrame stops
            // the frame. Dispatcher.CurrentDispatcher creates a dispatcher for the thread if it
            // has none.
            Dispatcher.PushFrame(frame);
        }
        /// <summary>
        /// The object parameter and return type are required by the DispatcherOperationCallback
        /// signature.
        /// </summary>
        private static object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;
            // The returned value is unused, because DoEvents discards the operation that
            // BeginInvoke returns.
            return null;
        }
    }
}
