/*
 * Logs an uncaught Java exception as a hard (non-soft) Java error, then hands it to
 * DefaultJavaHandler, the previous default, so normal crash handling still follows.
 * DefaultJavaHandler must be set before an exception arrives.
 */
using System;

using Android.Content;
using Android.Provider;
using Android.Runtime;
using Android.Views;

using Java;
using Java.Lang;
using System.IO.IsolatedStorage;
using RalreNor.Helpers;

namespace RalreNor.AndroidHelpers
{
    public class JavaUncaughtExceptionHandler : Java.Lang.Object, Thread.IUncaughtExceptionHandler
    {
        public Thread.IUncaughtExceptionHandler DefaultJavaHandler;


        public void UncaughtException(Thread thread, Java.Lang.Throwable e)
        {
            ExceptionLogger.LogException(e, true, false);

            this.DefaultJavaHandler.UncaughtException(thread, e);
        }
    }
}
