using System;
using System.Threading;

namespace App.Media {
    /// <summary>
    /// One cancellable piece of background work: the worker checks IsCancelled and calls Complete
    /// when it ends; others may RequestStop and WaitForCompletion. A child gate is cancelled with
    /// its parent.
    /// </summary>
    public sealed class SyncGate : IDisposable {
        private readonly SyncGate parent;
        private readonly object sync = new object();
        private bool cancelled;
        private bool completed;

        public SyncGate() {
        }

        private SyncGate(SyncGate parent) {
            this.parent = parent;
        }

        public bool IsCancelled {
            get {
                lock (sync) {
                    if (cancelled)
                        return true;
                }
                return parent != null && parent.IsCancelled;
            }
        }

        public void RequestStop() {
            lock (sync) {
                cancelled = true;
            }
        }

        /// <summary>
        /// Marks the work done and wakes every waiter. Calling it again changes nothing.
        /// </summary>
        public void Complete() {
            lock (sync) {
                completed = true;
                Monitor.PulseAll(sync);
            }
        }

        public void WaitForCompletion() {
            lock (sync) {
                while (!completed)
                    Monitor.Wait(sync);
            }
        }

        public SyncGate CreateChild() {
            return new SyncGate(this);
        }

        /// <summary>
        /// A disposed gate counts as complete, so nobody waits on it for ever.
        /// </summary>
        public void Dispose() {
            Complete();
        }
    }
}
