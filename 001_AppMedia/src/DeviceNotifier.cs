/*
 * Subscribes once to native device-connection notifications and turns each Connected or
 * Disconnected callback into a .NET event carrying a new DeviceSession. Subscribe, Unsubscribe and
 * the native callback all lock the one shared SubscriptionState, so they run one at a time.
 * Handlers attach through lock-free accessors that swap the static delegate fields, and the raise
 * methods read those fields once per notification. No event fires until Subscribe has registered
 * the callback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace App.Media {
    public sealed class DeviceNotifier {
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        delegate void NotificationCallback( ref CallbackInfo callbackInfo, uint cookie );

        enum NotificationType : uint {
            Connected = 1,
            Disconnected = 2,
            Unknown = 3
        }

        /// <summary>
        /// Sequential layout with Pack = 1 puts EventType directly after DeviceHandle with no
        /// padding; the callback reads both fields from the memory passed to it by reference.
        /// </summary>
        [StructLayout( LayoutKind.Sequential, Pack = 1 )]
        struct CallbackInfo {
            internal IntPtr DeviceHandle;
            internal NotificationType EventType;
        }

        [StructLayout( LayoutKind.Sequential, Pack = 1 )]
        struct NativeSubscription {
            internal uint Reserved0;
            internal uint Reserved1;
            internal uint Reserved2;
            internal NotificationCallback callback;
            internal uint userData;
        }

        /// <summary>
        /// Each accessor locks the instance itself; Subscribe, Unsubscribe and the callback already
        /// hold that same lock, so these inner locks re-enter the monitor on the same thread
        /// instead of blocking.
        /// </summary>
        private sealed class SubscriptionState {
            private bool isSubscribed;
            private IntPtr notificationHandle = IntPtr.Zero;

            public IntPtr NotificationHandle {
                get {
                    lock ( this ) {
                        return notificationHandle;
                    }
                }
                set {
                    lock ( this ) {
                        notificationHandle = value;
                    }
                }
            }

            public bool IsSubscribed {
                get {
                    lock ( this ) {
                        return isSubscribed;
                    }
                }
                set {
                    lock ( this ) {
                        isSubscribed = value;
                    }
                }
            }
        }

        [DllImport( "iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl )]
        static extern int AMDSetLogLevel( int debug_level );

        [DllImport( "iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl )]
        static extern int AMDeviceNotificationSubscribe( NotificationCallback aCallback,
                                                         uint unused0, uint unused1,
                                                         uint recoveryModeHandlerPtr, out IntPtr cfHandle );

        [DllImport( "iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl )]
        static extern int AMDeviceNotificationUnsubscribe( IntPtr aHandle );

        private static SubscriptionState _subscriptionState = new SubscriptionState();

        /// <summary>
        /// Kept in a static readonly field so the delegate stays reachable for the life of the
        /// process; the native side holds only a function pointer, which would dangle if the
        /// delegate were collected.
        /// </summary>
        private static readonly NotificationCallback amDeviceNotificationCallback =
            new NotificationCallback( OnAMDeviceNotificationCallback );

        /// <summary>
        /// Invocation list behind the Connected event, null when no handler is attached; written
        /// only by the compare-exchange loops below.
        /// </summary>
        private static Action<DeviceSession> _connectedEventHandlers;

        private static Action<DeviceSession> _disconnectedEventHandlers;

        /// <summary>
        /// Runs ItunesLocator.TryInstallLocatedComponents once, before any static member is first
        /// used, so it precedes the first native call in Subscribe or Unsubscribe.
        /// </summary>
        static DeviceNotifier() {
            bool b = ItunesLocator.TryInstallLocatedComponents();
        }

        public static void Subscribe() {
            // The lock covers the check, the native call and the state update together, so two
            // concurrent callers cannot both register a callback.
            lock ( _subscriptionState ) {
                if ( _subscriptionState.IsSubscribed ) {
                    return;
                }

                IntPtr notificationHandle;
                // Any nonzero status throws before the state changes, so the object stays
                // unsubscribed and a later call can try again.
                if ( AMDeviceNotificationSubscribe( amDeviceNotificationCallback,
                                                    0, 0, 3145, out notificationHandle ) != 0 ) {
                    throw new InvalidOperationException( "Error with AMDeviceNotificationSubscribe" );
                }

                _subscriptionState.IsSubscribed = true;
                _subscriptionState.NotificationHandle = notificationHandle;
                bool canSync = SyncSession.CanSync();
            }
        }

        private static
             void OnAMDeviceNotificationCallback( ref CallbackInfo callbackInfo,
                                                  uint cookie ) {
            // Handlers run while this lock is held, so a notification arriving during Subscribe or
            // Unsubscribe waits until that call finishes.
            lock ( _subscriptionState ) {
                DiagnosticLogger.WriteDiagnosticMessage( String.Format( "AMDevice,Notification,{0},{1}",
                                                                        callbackInfo.EventType,
                                                                        callbackInfo.DeviceHandle ) );
                // Exceptions from DeviceHandle construction or from handlers are logged and
                // swallowed here instead of unwinding into the native caller.
                try {
                    switch ( callbackInfo.EventType ) {
                        case NotificationType.Connected:
                            RaiseConnectedEvent( new DeviceHandle( callbackInfo.DeviceHandle ), cookie );
                            break;
                        case NotificationType.Disconnected:
                            RaiseDisconnectedEvent( new DeviceHandle( callbackInfo.DeviceHandle ), cookie );
                            break;
                        // Unknown, like any value outside the three listed, raises nothing.
                        case NotificationType.Unknown:
                            break;
                    }
                } catch ( Exception ex ) {
                    DiagnosticLogger.WriteDiagnosticMessage( String.Format( "AMDevice,NotificationError,{0},{1},{2}",
                                                                            callbackInfo.EventType,
                                                                            callbackInfo.DeviceHandle,
                                                                            ex ) );
                }
            }
        }

        private static
             void RaiseConnectedEvent( DeviceHandle device, uint cookie ) {
            // Reading the field once into a local means a handler removed on another thread
            // between the null check and the call cannot cause a null dereference; every handler
            // in the list receives the same DeviceSession.
            var handler = _connectedEventHandlers;
            if ( handler != null ) {
                handler( new DeviceSession( device, cookie ) );
            }
        }

        private static
             void RaiseDisconnectedEvent( DeviceHandle device, uint cookie ) {
            var handler = _disconnectedEventHandlers;
            if ( handler != null ) {
                handler( new DeviceSession( device, cookie ) );
            }
        }

        public static void Unsubscribe() {
            lock ( _subscriptionState ) {
                if ( !_subscriptionState.IsSubscribed ) {
                    return;
                }

                // Only a zero status clears the state; on failure the flag stays set, so Subscribe
                // keeps returning early and a later Unsubscribe retries with the same handle.
                bool unsubscribeSucceeded =
                     AMDeviceNotificationUnsubscribe( _subscriptionState.NotificationHandle ) == 0;
                if ( unsubscribeSucceeded ) {
                    _subscriptionState.IsSubscribed = false;
                    _subscriptionState.NotificationHandle = IntPtr.Zero;
                }
            }
        }

        public static
             event Action<DeviceSession> Connected {
            // Combine onto a snapshot and publish only if the field still holds that snapshot;
            // otherwise CompareExchange returns the newer value and the loop retries. Example: two
            // threads adding A and B both read null, one publishes A, the other gets A back
            // instead of null and recombines to A+B.
            add {
                while ( true ) {
                    var oldValue = _connectedEventHandlers;
                    var combinedValue = ( Action<DeviceSession> )
                             Delegate.Combine( oldValue, value );
                    var compareExchangeReturnedValue =
                         System.Threading.Interlocked.CompareExchange(
                              ref _connectedEventHandlers, combinedValue, oldValue );
                    if ( compareExchangeReturnedValue == ( object ) oldValue ) {
                        break;
                    }
                }
            }

            // Removing a handler that is not in the list leaves it unchanged; removing the last
            // one stores null, which the raise methods treat as no subscribers.
            remove {
                while ( true ) {
                    var oldValue = _connectedEventHandlers;
                    var combinedValue = ( Action<DeviceSession> )
                             Delegate.Remove( oldValue, value );
                    var compareExchangeReturnedValue =
                         System.Threading.Interlocked.CompareExchange(
                              ref _connectedEventHandlers, combinedValue, oldValue );
                    if ( compareExchangeReturnedValue == ( object ) oldValue ) {
                        break;
                    }
                }
            }
        }

        public static
             event Action<DeviceSession> Disconnected {
            // Same compare-exchange retry as the Connected accessors, applied to the disconnect
            // list.
            add {
                while ( true ) {
                    var oldValue = _disconnectedEventHandlers;
                    var combinedValue = ( Action<DeviceSession> )
                             Delegate.Combine( oldValue, value );
                    var compareExchangeReturnedValue =
                         System.Threading.Interlocked.CompareExchange(
                              ref _disconnectedEventHandlers, combinedValue, oldValue );
                    if ( compareExchangeReturnedValue == ( object ) oldValue ) {
                        break;
                    }
                }
            }

            remove {
                while ( true ) {
                    var oldValue = _disconnectedEventHandlers;
                    var combinedValue = ( Action<DeviceSession> )
                             Delegate.Remove( oldValue, value );
                    var compareExchangeReturnedValue =
                         System.Threading.Interlocked.CompareExchange(
                              ref _disconnectedEventHandlers, combinedValue, oldValue );
                    if ( compareExchangeReturnedValue == ( object ) oldValue ) {
                        break;
                    }
                }
            }
        }
    }
}
