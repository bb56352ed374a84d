// Stand-in for Xamarin.Android's Android.OS, Android.Database and Android.Net: the members RalreNor calls.
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidStandIn;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        GingerbreadMr1 = 10, Honeycomb = 11, IceCreamSandwich = 14, JellyBean = 16, JellyBeanMr1 = 17,
        Kitkat = 19, Lollipop = 21, M = 23, O = 26,
    }

    public static partial class Build
    {
        public static string Model => Device.Setting("model", "RalreNor stand-in");
        public static string Manufacturer => Device.Setting("manufacturer", "stand-in");

        public static partial class VERSION
        {
            /// <summary>The device's API level (device setting "sdk", default 23: Android 6).</summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)int.Parse(Device.Setting("sdk", "23"));
            public static string Release => Device.Setting("release", "6.0");
        }
    }

    public static partial class BatteryManager
    {
        public const string ExtraLevel = "level";
        public const string ExtraScale = "scale";
        public const string ExtraStatus = "status";
    }

    public enum BatteryStatus { Unknown = 1, Charging = 2, Discharging = 3, NotCharging = 4, Full = 5 }

    public partial class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> map = new Dictionary<string, object>();

        public Bundle() { }
        public Bundle(Bundle other) { PutAll(other); }

        public bool IsEmpty => map.Count == 0;
        public ICollection<string> KeySet() => map.Keys.ToList();

        public void Put(string key, object value) => map[key] = value;
        public void PutAll(Bundle other) { foreach (var kv in other.map) map[kv.Key] = kv.Value; }
        public void PutString(string key, string value) => map[key] = value;
        public void PutStringArrayList(string key, IList<string> value) => map[key] = value.ToList();

        public Java.Lang.Object Get(string key) => map.TryGetValue(key, out var v) ? Java.Lang.Object.Wrap(v) : null;
        public string GetString(string key) => map.TryGetValue(key, out var v) ? v?.ToString() : null;
        public int GetInt(string key, int defaultValue = 0) => map.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public bool GetBoolean(string key, bool defaultValue = false) => map.TryGetValue(key, out var v) && v is bool b ? b : defaultValue;
        public IList<string> GetStringArrayList(string key) => map.TryGetValue(key, out var v) ? v as IList<string> : null;
    }

    public interface IBinder { }

    public static partial class Environment
    {
        public const string MediaMounted = "mounted";
        /// <summary>
        /// Storage always reads as mounted in this stub; Android reports the card's actual state,
        /// such as removed or unmounted.
        /// </summary>
        public static string ExternalStorageState => MediaMounted;
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Device.Folder("sdcard"));
        public const string DirectoryDcim = "DCIM";
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Device.Folder("sdcard/" + type));
    }

    public partial class Handler : Java.Lang.Object
    {
        /// <summary>
        /// Always posts to the UI thread here, whatever looper the handler was made for, unlike
        /// Android.
        /// </summary>
        public bool Post(Action action) { UiThread.Post(action); return true; }
    }

    [Flags]
    public enum WakeLockFlags { Partial = 1, Full = 26, AcquireCausesWakeup = 0x10000000, OnAfterRelease = 0x20000000 }

    public partial class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags flags, string tag) => new WakeLock(tag);

        public partial class WakeLock : Java.Lang.Object
        {
            readonly string tag;
            int count;
            internal WakeLock(string tag) { this.tag = tag; }
            public bool IsHeld => count > 0;
            public void Acquire() { count++; Device.Log("power", "wake lock " + tag + " acquired"); }
            /// <summary>
            /// The timeout is ignored, so the lock stays held until Release; Android releases it
            /// when the timeout ends.
            /// </summary>
            public void Acquire(long timeout) => Acquire();
            /// <summary>
            /// Releasing a lock that is not held is only logged here; Android throws for an
            /// under-locked reference-counted wake lock.
            /// </summary>
            public void Release() { if (count > 0) count--; Device.Log("power", "wake lock " + tag + " released"); }
        }
    }

    public static partial class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        /// <summary>
        /// The pid is ignored here; Android kills only the process with that ID.
        /// </summary>
        public static void KillProcess(int pid)
        {
            Device.Log("process", "killed");
            Host.KillProcess?.Invoke();
        }
    }

    /// <summary>The vibrator: what a person would feel is written to the device log.</summary>
    public partial class Vibrator : Java.Lang.Object
    {
        public void Vibrate(long milliseconds) => Device.Log("vibrator", "vibrate " + milliseconds + " ms");
        public void Cancel() => Device.Log("vibrator", "cancel");
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        bool MoveToFirst();
        bool MoveToNext();
        bool MoveToPosition(int position);
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
        long GetLong(int columnIndex);
        int GetInt(int columnIndex);
        byte[] GetBlob(int columnIndex);
        void Close();
    }

    /// <summary>Hears about changes of the content under the URI it was registered for.</summary>
    public abstract partial class ContentObserver : Java.Lang.Object
    {
        protected ContentObserver(Android.OS.Handler handler) { }

        public virtual void OnChange(bool selfChange) { }

        public virtual void OnChange(bool selfChange, Android.Net.Uri uri) => OnChange(selfChange);
    }
}

namespace Android.Net
{
    /// <summary>An immutable URI, e.g. content://sms/inbox or content://com.android.contacts/contacts/5.</summary>
    public sealed partial class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri WithAppendedPath(Uri baseUri, string pathSegment) => new Uri(baseUri.text.TrimEnd('/') + "/" + System.Uri.EscapeDataString(pathSegment));

        public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;

        /// <summary>The part after "scheme://" up to the next "/".</summary>
        public string Authority
        {
            get
            {
                int s = text.IndexOf("://", StringComparison.Ordinal);
                if (s < 0) return null;
                string rest = text.Substring(s + 3);
                int e = rest.IndexOfAny(new[] { '/', '?' });
                return e < 0 ? rest : rest.Substring(0, e);
            }
        }

        public IList<string> PathSegments
        {
            get
            {
                int s = text.IndexOf("://", StringComparison.Ordinal);
                string rest = s < 0 ? text : text.Substring(s + 3);
                int q = rest.IndexOf('?');
                if (q >= 0) rest = rest.Substring(0, q);
                return rest.Split('/').Skip(s < 0 ? 0 : 1).Where(p => p.Length > 0).Select(System.Uri.UnescapeDataString).ToList();
            }
        }

        public string LastPathSegment => PathSegments.LastOrDefault();

        public string Path => "/" + string.Join("/", PathSegments);

        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }
}
