// The Android stand-in's own machinery (not an Android API): the device's data folder and settings,
// the UI thread, broadcasts, services, alarms, runtime permissions, system services and resource ids.
// The host program (stubs/Host) starts the app through ActivityThread and pumps the UI thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidStandIn
{
    /// <summary>The phone's state: a data folder (environment variable RALRENOR_DEVICE, default ./device)
    /// holding device.ini (settings: key=value), the device database, the SD card and the app's private files.</summary>
    public static partial class Device
    {
        static string dataDir;
        static Dictionary<string, string> settings;
        static readonly object logLock = new object();

        public static string DataDir
        {
            get => dataDir ??= Path.GetFullPath(Environment.GetEnvironmentVariable("RALRENOR_DEVICE") ?? "device");
            set { dataDir = Path.GetFullPath(value); settings = null; }
        }

        public static string PackageName { get; set; } = "com.ralrenor.launcher";

        public static ApplicationInfo ApplicationInfo => new ApplicationInfo { PackageName = PackageName, Name = "RalreNor", ClassName = "RalreNor.MyApplication" };

        /// <summary>A folder inside the device folder, created on first use.</summary>
        public static string Folder(string relative) => Directory.CreateDirectory(Path.Combine(DataDir, relative)).FullName;

        public static string Setting(string key, string defaultValue)
        {
            if (settings == null)
            {
                var s = new Dictionary<string, string>();
                string ini = Path.Combine(DataDir, "device.ini");
                if (File.Exists(ini))
                    foreach (var line in File.ReadAllLines(ini))
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0 && !line.TrimStart().StartsWith("#", StringComparison.Ordinal))
                            s[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                settings = s;
            }
            return settings.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static (int Width, int Height) ScreenSize
        {
            get
            {
                var p = Setting("screen", "480x800").Split('x');
                return (int.Parse(p[0]), int.Parse(p[1]));
            }
        }

        public static int StatusBarHeight => int.Parse(Setting("status_bar_height", "36"));

        public static Android.Views.IWindowManager WindowManager { get; } = new Android.Views.WindowManagerImpl();

        /// <summary>What the phone did that a person would see or hear (toasts, calls, sounds, vibration):
        /// printed and appended to device.log in the device folder.</summary>
        public static event Action<string, string> Logged;

        public static void Log(string tag, string message)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " [" + tag + "] " + message;
            lock (logLock)
            {
                Console.WriteLine(line);
                try { File.AppendAllText(Path.Combine(Folder(""), "device.log"), line + Environment.NewLine); } catch (IOException) { }
            }
            Logged?.Invoke(tag, message);
        }
    }

    /// <summary>Android's main (UI) thread. Without a host (tests), posted actions run at once.</summary>
    public static partial class UiThread
    {
        static Thread thread;
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public static void BindCurrentThread() => thread = Thread.CurrentThread;

        public static bool IsUiThread => thread == null || Thread.CurrentThread == thread;

        public static void Post(Action action)
        {
            if (IsUiThread) action();
            else queue.Add(action);
        }

        /// <summary>Posts even when called on the UI thread (a Handler post: runs after the current work).</summary>
        public static void PostLater(Action action)
        {
            if (thread == null) action();
            else queue.Add(action);
        }

        /// <summary>Runs the queued actions; waits up to timeoutMs for the first one.</summary>
        public static void Pump(int timeoutMs)
        {
            if (queue.TryTake(out var action, timeoutMs))
            {
                do action(); while (queue.TryTake(out action));
            }
        }
    }

    /// <summary>The context of code that runs before the application object exists (tests, boot receivers).</summary>
    public sealed partial class DeviceContext : ContextWrapper
    {
        public static readonly DeviceContext Instance = new DeviceContext();
    }

    /// <summary>What only the host program can do; it sets these when it starts.</summary>
    public static partial class Host
    {
        public static Action<Context, Intent> StartActivity;
        public static Action<Activity> MovedToBack;
        public static Action KillProcess;
    }

    /// <summary>Calls an activity's lifecycle methods, as Android's ActivityThread does.</summary>
    public static partial class ActivityThread
    {
        public static void Create(Activity a, Android.OS.Bundle state) => a.OnCreate(state);
        public static void Start(Activity a) => a.OnStart();
        public static void Resume(Activity a) { a.OnResume(); a.IsResumed = true; }
        public static void Pause(Activity a) { a.IsResumed = false; a.OnPause(); }
        public static void Stop(Activity a) => a.OnStop();
        public static void Destroy(Activity a) => a.OnDestroy();
        public static void NewIntent(Activity a, Intent intent) => a.OnNewIntent(intent);
        public static void ActivityResult(Activity a, int requestCode, Result resultCode, Intent data) => a.OnActivityResult(requestCode, resultCode, data);
    }

    public static partial class Activities
    {
        public static void Start(Context context, Intent intent)
        {
            Device.Log("activity", "start " + intent);
            if (intent.Action == Android.Provider.Telephony.Sms.Intents.ActionChangeDefault)
            {
                // Android's "change default SMS app" dialog: the person answers yes.
                Providers.PutSetting("secure", "sms_default_application", intent.GetStringExtra(Android.Provider.Telephony.Sms.Intents.ExtraPackageName));
                return;
            }
            Host.StartActivity?.Invoke(context, intent);
        }
    }

    /// <summary>Receivers registered in code, and those the manifest declares ([BroadcastReceiver] + [IntentFilter]).</summary>
    public static partial class Broadcasts
    {
        static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> registered = new List<(BroadcastReceiver, IntentFilter, Context)>();
        static readonly List<(Type Type, IntentFilter Filter)> manifest = new List<(Type, IntentFilter)>();

        public static Intent Register(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            if (receiver != null)
                lock (registered) registered.Add((receiver, filter, context));
            return filter.Actions.Contains(Intent.ActionBatteryChanged) ? BatteryIntent() : null;
        }

        public static void Unregister(BroadcastReceiver receiver)
        {
            lock (registered)
            {
                if (registered.RemoveAll(r => r.Receiver == receiver) == 0)
                    throw new ArgumentException("Receiver not registered: " + receiver);
            }
        }

        public static void RegisterManifestReceiver(Type receiverType, IntentFilter filter)
        {
            lock (manifest) manifest.Add((receiverType, filter));
        }

        public static int RegisteredCount(string action)
        {
            lock (registered) return registered.Count(r => r.Filter.Actions.Contains(action));
        }

        /// <summary>Delivers the intent to every matching receiver on the UI thread.</summary>
        public static void Send(Intent intent, int resultCode = (int)Result.Ok)
        {
            Device.Log("broadcast", intent.ToString());
            List<(BroadcastReceiver, Context)> targets;
            lock (registered) targets = registered.Where(r => r.Filter.Matches(intent)).Select(r => (r.Receiver, r.Context)).ToList();
            lock (manifest)
                targets.AddRange(manifest.Where(m => m.Filter.Matches(intent))
                    .Select(m => ((BroadcastReceiver)Activator.CreateInstance(m.Type), (Context)Application.Context)));
            foreach (var (receiver, context) in targets)
                UiThread.Post(() =>
                {
                    receiver.ResultCode = (Result)resultCode;
                    receiver.OnReceive(context, intent);
                });
        }

        static Intent BatteryIntent()
        {
            var i = new Intent(Intent.ActionBatteryChanged);
            i.PutExtra(Android.OS.BatteryManager.ExtraLevel, int.Parse(Device.Setting("battery_level", "80")));
            i.PutExtra(Android.OS.BatteryManager.ExtraScale, 100);
            i.PutExtra(Android.OS.BatteryManager.ExtraStatus, (int)(Device.Setting("battery_charging", "false") == "true"
                ? Android.OS.BatteryStatus.Charging : Android.OS.BatteryStatus.Discharging));
            return i;
        }
    }

    /// <summary>Starts the app's [Service] classes.</summary>
    public static partial class Services
    {
        static int startId;

        public static void Start(Context context, Intent intent)
        {
            if (intent.ComponentType == null || !typeof(Service).IsAssignableFrom(intent.ComponentType))
            {
                Device.Log("service", "no service for " + intent);
                return;
            }
            UiThread.Post(() =>
            {
                var service = (Service)Activator.CreateInstance(intent.ComponentType);
                service.OnCreate();
                service.OnStartCommand(intent, 0, Interlocked.Increment(ref startId));
            });
        }
    }

    /// <summary>AlarmManager's schedule: pending intents with their wall-clock time (ms since 1970, UTC).</summary>
    public static partial class Alarms
    {
        static readonly List<(long At, PendingIntent Intent)> pending = new List<(long, PendingIntent)>();

        public static void Schedule(long atMillis, PendingIntent intent)
        {
            lock (pending)
            {
                pending.RemoveAll(p => p.Intent.Equals(intent));
                pending.Add((atMillis, intent));
            }
            Device.Log("alarm", "set for " + DateTimeOffset.FromUnixTimeMilliseconds(atMillis).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
        }

        public static void Cancel(PendingIntent intent)
        {
            lock (pending) pending.RemoveAll(p => p.Intent.Equals(intent));
        }

        public static IReadOnlyList<(long At, PendingIntent Intent)> Pending
        {
            get { lock (pending) return pending.ToList(); }
        }

        /// <summary>Fires (and forgets) every alarm due at the given time.</summary>
        public static int FireDue(long nowMillis)
        {
            List<PendingIntent> due;
            lock (pending)
            {
                due = pending.Where(p => p.At <= nowMillis).Select(p => p.Intent).ToList();
                pending.RemoveAll(p => p.At <= nowMillis);
            }
            foreach (var pi in due) pi.Send();
            return due.Count;
        }
    }

    /// <summary>Runtime permissions. A request is answered as a person would in Android's dialog: granted,
    /// unless the device setting deny_permissions lists it (e.g. deny_permissions=android.permission.READ_CONTACTS).</summary>
    public static partial class Permissions
    {
        static readonly HashSet<string> granted = new HashSet<string>();
        static string loadedFrom;

        static string FilePath => Path.Combine(Device.Folder(""), "granted_permissions.txt");

        static void Load()
        {
            if (loadedFrom == Device.DataDir) return;
            loadedFrom = Device.DataDir;
            granted.Clear();
            if (File.Exists(FilePath)) granted.UnionWith(File.ReadAllLines(FilePath).Where(l => l.Length > 0));
        }

        public static Permission Check(string permission)
        {
            lock (granted)
            {
                Load();
                return granted.Contains(permission) ? Permission.Granted : Permission.Denied;
            }
        }

        public static void Request(Activity activity, string[] permissions, int requestCode)
        {
            var denied = Device.Setting("deny_permissions", "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var results = permissions.Select(p => denied.Contains(p) ? Permission.Denied : Permission.Granted).ToArray();
            lock (granted)
            {
                Load();
                for (int i = 0; i < permissions.Length; i++)
                    if (results[i] == Permission.Granted) granted.Add(permissions[i]);
                File.WriteAllLines(FilePath, granted);
            }
            Device.Log("permission", string.Join(", ", permissions.Select((p, i) => p + "=" + results[i])));
            // Android's permission dialog is an activity of its own: the app pauses while it shows.
            UiThread.PostLater(() =>
            {
                bool resumed = activity.IsResumed;
                if (resumed) ActivityThread.Pause(activity);
                activity.OnRequestPermissionsResult(requestCode, permissions, results);
                if (resumed) ActivityThread.Resume(activity);
            });
        }
    }

    /// <summary>Context.GetSystemService: one instance of each service for the whole device.</summary>
    public static partial class SystemServices
    {
        static readonly ConcurrentDictionary<string, Java.Lang.Object> services = new ConcurrentDictionary<string, Java.Lang.Object>();

        public static Java.Lang.Object Get(string name) => services.GetOrAdd(name, n => n switch
        {
            Context.AlarmService => new AlarmManager(),
            Context.AudioService => new Android.Media.AudioManager(),
            Context.LocationService => new Android.Locations.LocationManager(),
            Context.PowerService => new Android.OS.PowerManager(),
            Context.TelephonyService => new Android.Telephony.TelephonyManager(),
            Context.VibratorService => new Android.OS.Vibrator(),
            Context.SensorService => new Android.Hardware.SensorManager(),
            _ => null,
        });
    }

    /// <summary>Maps the app's resource ids (the nested classes of RalreNor.Resource) to names and files.</summary>
    public static partial class ResourceIds
    {
        static Type resourceClass;

        static Type ResourceClass => resourceClass ??= AppDomain.CurrentDomain.GetAssemblies()
            .Select(a => a.GetType("RalreNor.Resource", false)).FirstOrDefault(t => t != null);

        static IEnumerable<(string Kind, string Name, int Id)> All() =>
            ResourceClass == null ? Enumerable.Empty<(string, string, int)>()
            : ResourceClass.GetNestedTypes().SelectMany(k => k.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(int)).Select(f => (k.Name.ToLowerInvariant(), f.Name, (int)f.GetValue(null))));

        public static int Find(string kind, string name) => All().FirstOrDefault(r => r.Kind == kind && r.Name == name).Id;

        public static (string Kind, string Name) NameOf(int id)
        {
            var r = All().FirstOrDefault(x => x.Id == id);
            return (r.Kind, r.Name);
        }

        /// <summary>Resources/&lt;kind&gt;/&lt;name&gt;.* under the app's base directory, or null.</summary>
        public static string FilePath(int id)
        {
            var (kind, name) = NameOf(id);
            if (name == null) return null;
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", kind);
            return Directory.Exists(dir) ? Directory.GetFiles(dir, name + ".*").FirstOrDefault() : null;
        }
    }
}
