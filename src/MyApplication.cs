/*
 * Records the Android application instance in a static property when the runtime constructs it,
 * then, once created, hooks unhandled exceptions so each is passed to a shared logger.
 */
using System;

using Android.App;
using Android.Runtime;

namespace RalreNor
{
    [Application]
    public class MyApplication : Application
    {
        public static MyApplication Current { get; private set; }

        public MyApplication(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
            // Set in the constructor, so Current is available before OnCreate runs.
            Current = this;
        }

        public override void OnCreate()
        {
            base.OnCreate();

            AndroidEnvironment.UnhandledExceptionRaiser += (sender, args) =>
            {
                // The handler only logs and leaves the exception's handled state as it is.
                LogException(args.Exception);
            };
        }

        public static void LogException(Exception e)
        {
            RalreNor.AndroidHelpers.ExceptionLogger.LogException(e, false, false);
        }
    }
}
