using System;
using System.IO;
using System.Threading;
using System.Windows.Threading;

namespace App.Media {
    /// <summary>
    /// The dispatcher that cached device streams run their operations on: one worker thread for
    /// the process, started on first use, with the same Invoke members as DeviceInfo.
    /// </summary>
    internal sealed class DispatcherHost {
        private static readonly object sync = new object();
        private static DispatcherHost instance;
        private Dispatcher dispatcher;

        private DispatcherHost() {
            ManualResetEvent started = new ManualResetEvent(false);
            Thread thread = new Thread(delegate() {
                this.dispatcher = Dispatcher.CurrentDispatcher;
                started.Set();
                Dispatcher.Run();
            });
            // A background thread does not keep the process alive at exit.
            thread.IsBackground = true;
            thread.Name = "DispatcherHost";
            thread.Start();
            started.WaitOne();
        }

        public static DispatcherHost Instance {
            get {
                lock (sync) {
                    if (instance == null)
                        instance = new DispatcherHost();
                    return instance;
                }
            }
        }

        /// <summary>
        /// Runs the delegate on the worker thread, or at once when called there, and returns its
        /// result; an exception it throws is thrown again here.
        /// </summary>
        private object Invoke(Delegate method, params object[] args) {
            if (args.Length == 0)
                return this.dispatcher.Invoke(DispatcherPriority.Normal, method);
            object[] rest = new object[args.Length - 1];
            Array.Copy(args, 1, rest, 0, rest.Length);
            return this.dispatcher.Invoke(DispatcherPriority.Normal, method, args[0], rest);
        }

        public void InvokeVoid(Action method) {
            this.Invoke(method);
        }

        public TResult InvokeFunc<TResult>(Func<TResult> method) {
            return (TResult)this.Invoke(method);
        }

        public TResult InvokeFunc<TResult, TArg>(Func<TArg, TResult> method, TArg arg) {
            return (TResult)this.Invoke(method, arg);
        }

        public TResult InvokeFunc<TResult, TArg1, TArg2>(Func<TArg1, TArg2, TResult> method, TArg1 arg1, TArg2 arg2) {
            return (TResult)this.Invoke(method, arg1, arg2);
        }

        public TResult InvokeFunc<TResult, TArg1, TArg2, TArg3>(Func<TArg1, TArg2, TArg3, TResult> method, TArg1 arg1, TArg2 arg2, TArg3 arg3) {
            return (TResult)this.Invoke(method, arg1, arg2, arg3);
        }

        /// <summary>
        /// The folder for the cache files of the streams, made if missing; null when it cannot be.
        /// </summary>
        public DirectoryInfo GetTempDirectory() {
            try {
                return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "AppMedia", "cache"));
            } catch {
                return null;
            }
        }
    }
}
