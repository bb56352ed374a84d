// The Android stand-in's binder threads (not an Android API): where Android calls a ContentObserver made without a Handler.
using System;
using System.Threading;

namespace AndroidStandIn
{
    public static partial class UiThread
    {
        /// <summary>Runs the action on another thread while the caller goes on; without a host (tests), at once.</summary>
        public static void OnBinderThread(Action action)
        {
            if (thread == null) action();
            else ThreadPool.QueueUserWorkItem(_ => action());
        }
    }
}
