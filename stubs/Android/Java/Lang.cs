// Stand-in for Xamarin.Android's Java.Lang binding (Mono.Android.dll): the members RalreNor calls.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Java.Lang
{
    /// <summary>A Java object. Each instance gets a handle, so that code that passes handles to JNIEnv
    /// (incoming-SMS PDUs) finds the object again. Plain .NET values convert implicitly, as in Xamarin.</summary>
    public partial class Object : IDisposable
    {
        static readonly Dictionary<IntPtr, WeakReference<Object>> handles = new Dictionary<IntPtr, WeakReference<Object>>();
        static long nextHandle = 1;

        public Object()
        {
            lock (handles)
            {
                Handle = new IntPtr(nextHandle++);
                handles[Handle] = new WeakReference<Object>(this);
            }
        }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : this() { }

        internal Object(object value) : this() { Value = value; }

        /// <summary>The .NET value a wrapper object holds (string, number, array, ...), or null.</summary>
        public object Value { get; }

        public IntPtr Handle { get; }

        public static Object GetObject(IntPtr handle)
        {
            lock (handles)
                return handles.TryGetValue(handle, out var w) && w.TryGetTarget(out var o) ? o : null;
        }

        public static Object Wrap(object value) => value == null ? null : value as Object ?? new Object(value);

        public override string ToString() => Value != null ? Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture) : base.ToString();

        public void Dispose()
        {
            Dispose(true);
            lock (handles) handles.Remove(Handle);
        }

        protected virtual void Dispose(bool disposing) { }

        public static implicit operator Object(string value) => Wrap(value);
        public static implicit operator Object(int value) => new Object(value);
        public static implicit operator Object(long value) => new Object(value);
        public static implicit operator Object(bool value) => new Object(value);
        public static implicit operator Object(double value) => new Object(value);
        public static implicit operator Object(float value) => new Object(value);
        public static implicit operator Object(byte[] value) => Wrap(value);
    }

    public partial class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public partial class Class : Object
    {
        Class(string name) { Name = name; }
        public string Name { get; }
        public static Class FromType(Type type) => new Class(type.FullName);
    }

    public static partial class Math
    {
        public static int Max(int a, int b) => System.Math.Max(a, b);
        public static float Max(float a, float b) => System.Math.Max(a, b);
        public static int Min(int a, int b) => System.Math.Min(a, b);
        public static float Min(float a, float b) => System.Math.Min(a, b);
    }

    /// <summary>A Java thread: wraps the calling .NET thread. Uncaught-exception handlers are kept
    /// and called by <see cref="DispatchUncaughtException"/>, which the host calls for a crash.</summary>
    public partial class Thread : Object
    {
        public interface IUncaughtExceptionHandler
        {
            void UncaughtException(Thread thread, Throwable ex);
        }

        [ThreadStatic] static Thread current;

        public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler { get; set; }
        public IUncaughtExceptionHandler UncaughtExceptionHandler { get; set; }

        public static Thread CurrentThread() => current ??= new Thread();

        public static void Sleep(long millis) => System.Threading.Thread.Sleep((int)millis);

        public void DispatchUncaughtException(Throwable ex) =>
            (UncaughtExceptionHandler ?? DefaultUncaughtExceptionHandler)?.UncaughtException(this, ex);
    }
}
