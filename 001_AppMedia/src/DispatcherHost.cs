using System;
using System.IO;

namespace App.Media {
    /// <summary>
    /// The dispatcher that cached device streams run their operations on.
    /// </summary>
    internal sealed class DispatcherHost {
        public static DispatcherHost Instance {
            get { throw new NotImplementedException(); }
        }

        public void InvokeVoid(ActionDelegate method) {
            throw new NotImplementedException();
        }

        public TResult InvokeFunc<TResult>(ResultCallback<TResult> method) {
            throw new NotImplementedException();
        }

        public TResult InvokeFunc<TResult, TArg>(DelegateThunk<TResult, TArg> method, TArg arg) {
            throw new NotImplementedException();
        }

        public TResult InvokeFunc<TResult, TArg1, TArg2>(TryReadCallback<TResult, TArg1, TArg2> method, TArg1 arg1, TArg2 arg2) {
            throw new NotImplementedException();
        }

        public TResult InvokeFunc<TResult, TArg1, TArg2, TArg3>(ReadCallback<TResult, TArg1, TArg2, TArg3> method, TArg1 arg1, TArg2 arg2, TArg3 arg3) {
            throw new NotImplementedException();
        }

        public DirectoryInfo GetTempDirectory() {
            throw new NotImplementedException();
        }
    }
}
