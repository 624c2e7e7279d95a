// Stand-in for WPF's System.Windows.Threading.Dispatcher and DispatcherPriority, which .NET does not
// have outside Windows: one worker thread running a queue of calls. Only what DeviceInfo and
// DispatcherHost use.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace System.Windows.Threading {
    internal enum DispatcherPriority {
        Normal = 9
    }

    internal sealed class Dispatcher {
        [ThreadStatic]
        private static Dispatcher current;

        private readonly Thread thread;
        private readonly Queue<Operation> queue = new Queue<Operation>();
        private bool shutdownStarted;
        private bool shutdownFinished;
        private bool running;

        private sealed class Operation {
            internal Delegate Method;
            internal object[] Args;
            internal object Result;
            internal Exception Error;
            internal Dispatcher Caller;
            internal readonly ManualResetEvent Done = new ManualResetEvent(false);
        }

        private Dispatcher() {
            thread = Thread.CurrentThread;
        }

        /// <summary>
        /// The dispatcher of the calling thread, made on first use.
        /// </summary>
        public static Dispatcher CurrentDispatcher {
            get {
                if (current == null)
                    current = new Dispatcher();
                return current;
            }
        }

        public bool HasShutdownStarted { get { lock (queue) return shutdownStarted; } }

        public bool HasShutdownFinished { get { lock (queue) return shutdownFinished; } }

        public bool CheckAccess() {
            return Thread.CurrentThread == thread;
        }

        /// <summary>
        /// Runs queued calls on the current thread's dispatcher until it is shut down.
        /// </summary>
        public static void Run() {
            Dispatcher dispatcher = CurrentDispatcher;
            dispatcher.running = true;
            dispatcher.Pump(null);
        }

        /// <summary>
        /// Runs queued calls until the awaited call is done, or with none until shutdown.
        /// </summary>
        private void Pump(Operation awaited) {
            while (true) {
                Operation operation;
                lock (queue) {
                    while (queue.Count == 0 && (awaited != null ? !awaited.Done.WaitOne(0) : !shutdownStarted))
                        Monitor.Wait(queue);
                    if (awaited != null && awaited.Done.WaitOne(0))
                        return;
                    if (queue.Count == 0) {
                        shutdownFinished = true;
                        return;
                    }
                    operation = queue.Dequeue();
                }
                try {
                    operation.Result = operation.Method.DynamicInvoke(operation.Args);
                } catch (TargetInvocationException e) {
                    operation.Error = e.InnerException;
                } catch (Exception e) {
                    operation.Error = e;
                }
                operation.Done.Set();
                if (operation.Caller != null) {
                    lock (operation.Caller.queue)
                        Monitor.PulseAll(operation.Caller.queue);
                }
            }
        }

        /// <summary>
        /// Stops Run once the calls already queued have run; later calls are not run.
        /// </summary>
        public void InvokeShutdown() {
            lock (queue) {
                shutdownStarted = true;
                Monitor.PulseAll(queue);
            }
        }

        public object Invoke(DispatcherPriority priority, Delegate method) {
            return InvokeCore(method, new object[0]);
        }

        public object Invoke(DispatcherPriority priority, Delegate method, object arg) {
            return InvokeCore(method, new object[] { arg });
        }

        public object Invoke(DispatcherPriority priority, Delegate method, object arg, params object[] args) {
            object[] all = new object[args.Length + 1];
            all[0] = arg;
            Array.Copy(args, 0, all, 1, args.Length);
            return InvokeCore(method, all);
        }

        /// <summary>
        /// Runs the call on the dispatcher thread and waits for it; an exception it throws is
        /// thrown again here. After shutdown nothing runs and the result is null. A caller that runs
        /// a dispatcher of its own keeps running the calls queued to it while it waits, so two
        /// dispatchers that call each other do not deadlock.
        /// </summary>
        private object InvokeCore(Delegate method, object[] args) {
            if (CheckAccess())
                return method.DynamicInvoke(args);
            Operation operation = new Operation { Method = method, Args = args };
            if (current != null && current.running)
                operation.Caller = current;
            lock (queue) {
                if (shutdownStarted)
                    return null;
                queue.Enqueue(operation);
                Monitor.Pulse(queue);
            }
            if (operation.Caller != null)
                operation.Caller.Pump(operation);
            else
                operation.Done.WaitOne();
            if (operation.Error != null)
                ExceptionDispatchInfo.Capture(operation.Error).Throw();
            return operation.Result;
        }
    }
}
