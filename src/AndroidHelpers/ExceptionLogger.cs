/*
 * Records an exception in three independent steps: a text file under the "logs" folder, a short
 * report to the GA tracking service, and a persisted count that numbers the files. Each step
 * swallows its own failures so one cannot stop the others. SetJavaUnhandledException installs a
 * handler on a thread that logs before passing the error on.
 */
using System;

using Java.Lang;

using Android;
using Android.OS;
using Android.Widget;
using Android.Net;

using RalreNor.Helpers;
using RalreNor.AndroidHelpers.Services;


namespace RalreNor.AndroidHelpers
{
    public static class ExceptionLogger
    {
        private static Random rnd = new Random();

        public static void SetJavaUnhandledException(Thread thread)
        {
            var handler = new JavaUncaughtExceptionHandler();
            handler.DefaultJavaHandler = Thread.DefaultUncaughtExceptionHandler;
            thread.UncaughtExceptionHandler = handler;
        }


        public static void LogException(System.Exception e, bool isJava = false, bool softException = true)
        {
            // Exceptions with this exact message are neither written, sent nor counted.
            if (e.Message == "config_changed_OK")
                return;

            int k = 1;
            var userStore = IsolatedStorageSettings.ApplicationSettings;
            string key = "errors_count";
            if (userStore.Contains(key))
            {
                k = Convert.ToInt32(userStore[key]);
            }
            else
            {
                userStore.Add(key, k);
            }

            string dStr = "";
            string excInfo = "";
            try
            {
                dStr = AndroidPhoneUtils.GenerateDeviceInfo();
                excInfo = AndroidPhoneUtils.GenerateExceptionInfo(e, k, softException);
            }
            catch { }

            // Builds the file name tail. With k = 3, a Java crash (isJava, not soft) gives
            // log_3_java.txt and a soft managed exception gives log_3_soft.txt.
            string suffixInfo = "";
            if (isJava)
                suffixInfo = "_java";
            if (softException)
                suffixInfo += "_soft";

            try
            {
                GC.Collect();
                FileOperations.SaveToStorage(dStr + excInfo, "logs", "log_" + k + suffixInfo +".txt");
            }
            catch { }

            try
            {                
                var shortExcInfo = AndroidPhoneUtils.GenerateShortExceptionInfo(e);
                GAService.GetGASInstance().Track_App_Exception(shortExcInfo, !softException);
                // The count advances only after tracking returns, so if this block throws, the
                // next exception reuses the same number and overwrites the same file.
                k++;
                userStore[key] = k;
            }
            catch { }      
        }

    }
}
