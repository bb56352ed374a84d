// Stand-in for Xamarin.Android's Android.Runtime: the members RalreNor calls.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed partial class GeneratedEnumAttribute : Attribute { }

    public partial class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static partial class AndroidEnvironment
    {
        /// <summary>Raised by the host for an exception no code caught, before the process ends.</summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        public static bool RaiseUnhandled(Exception ex)
        {
            var args = new RaiseThrowableEventArgs(ex);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }

    public static partial class JNIEnv
    {
        public static int GetArrayLength(IntPtr array) => ((Array)Java.Lang.Object.GetObject(array).Value).Length;

        public static T GetArrayItem<T>(IntPtr array, int index) => (T)((Array)Java.Lang.Object.GetObject(array).Value).GetValue(index);
    }

    public static partial class ResourceIdManager
    {
        /// <summary>
        /// Does nothing in this stub, while Xamarin.Android's updates the app's generated resource
        /// ids.
        /// </summary>
        public static void UpdateIdValues() { }
    }
}
