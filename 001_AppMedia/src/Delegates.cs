namespace App.Media {
    // Delegate types handed to DeviceInfo.Invoke and the dispatcher; the result type comes first.
    public delegate void ActionDelegate();
    public delegate TResult ResultCallback<TResult>();
    public delegate TResult DelegateThunk<TResult, TArg>(TArg arg);
    public delegate TResult TryReadCallback<TResult, TArg1, TArg2>(TArg1 arg1, TArg2 arg2);
    public delegate TResult ReadCallback<TResult, TArg1, TArg2, TArg3>(TArg1 arg1, TArg2 arg2, TArg3 arg3);
    public delegate TResult InvokeFunc5<TResult, TArg1, TArg2, TArg3, TArg4>(TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4);
    public delegate TResult InvokeFunc6<TResult, TArg1, TArg2, TArg3, TArg4, TArg5>(TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4, TArg5 arg5);
    public delegate TResult CallSite<TResult, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6>(TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4, TArg5 arg5, TArg6 arg6);
    public delegate void AppEventHandler<TSender, TArgs>(TSender sender, TArgs args);
    public delegate void PropertyChangedHandler<TSender, TNew, TOld>(TSender sender, TNew newValue, TOld oldValue);
}
