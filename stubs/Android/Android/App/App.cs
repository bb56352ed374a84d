// Stand-in for Xamarin.Android's Android.App: activities, application, services, alarms, pending intents
// and the manifest attributes RalreNor uses. The host program (stubs/Host) drives the lifecycle.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidStandIn;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public partial class Activity : ContextWrapper
    {
        Intent intent;

        public Application Application => App.Application.Instance;

        /// <summary>The intent that started the activity (set by the host, as Android does).</summary>
        public Intent Intent { get => intent ??= new Intent(Intent.ActionMain); set => intent = value; }

        public Window Window { get; } = new Window();

        public IWindowManager WindowManager => Device.WindowManager;

        public Android.Media.Stream VolumeControlStream { get; set; }

        public View ContentView { get; private set; }

        public bool IsTaskInBack { get; private set; }

        /// <summary>Between OnResume and OnPause (kept by ActivityThread).</summary>
        public bool IsResumed { get; internal set; }

        public void SetContentView(View view) => ContentView = view;

        public bool MoveTaskToBack(bool nonRoot)
        {
            IsTaskInBack = true;
            Device.Log("activity", GetType().Name + " moved to back");
            Host.MovedToBack?.Invoke(this);
            return true;
        }

        public void RunOnUiThread(Action action) => UiThread.Post(() => Microsoft.Xna.Framework.MonoGameAndroidGameView.RunWhileGameHolds(action));

        public Permission CheckSelfPermission(string permission) => Permissions.Check(permission);

        public void RequestPermissions(string[] permissions, int requestCode) => Permissions.Request(this, permissions, requestCode);

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnResume() { IsTaskInBack = false; }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnDestroy() { }
        protected internal virtual void OnNewIntent(Intent intent) { }
        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnWindowFocusChanged(bool hasFocus) { }
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }

    public partial class Application : ContextWrapper
    {
        internal static Application Instance;

        public Application() { Instance = this; }

        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : this() { }

        /// <summary>The application context (Android's Application.Context).</summary>
        public static Context Context => (Context)Instance ?? DeviceContext.Instance;

        public virtual void OnCreate() { }
    }

    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }
    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

    public abstract partial class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public virtual void OnStart(Intent intent, int startId) { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            OnStart(intent, startId);
            return StartCommandResult.Sticky;
        }
        public virtual void OnDestroy() { }
        public abstract IBinder OnBind(Intent intent);
    }

    public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    /// <summary>Keeps the pending intents to fire at a wall-clock time (ms since 1970); the host fires them.</summary>
    public partial class AlarmManager : Java.Lang.Object
    {
        /// <summary>
        /// Both Set and SetExact fire at exactly triggerAtMillis, and the type is ignored, so
        /// ElapsedRealtime types are read as wall-clock time. Android may defer an inexact Set and
        /// counts ElapsedRealtime types from boot.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => Alarms.Schedule(triggerAtMillis, operation);
        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation) => Alarms.Schedule(triggerAtMillis, operation);
        public void Cancel(PendingIntent operation) => Alarms.Cancel(operation);
    }

    public enum PendingIntentFlags { UpdateCurrent = 0x08000000 }

    /// <summary>An intent to deliver later: a broadcast, or the start of a [Service].
    /// Two pending intents are the same when kind, request code and the intent's action/component match.</summary>
    public sealed partial class PendingIntent : Java.Lang.Object
    {
        public enum Kind { Broadcast, Service }

        PendingIntent(Context context, Kind kind, int requestCode, Intent intent)
        {
            Context = context; PendingKind = kind; RequestCode = requestCode; Intent = intent;
        }

        public Context Context { get; }
        public Kind PendingKind { get; }
        public int RequestCode { get; }
        public Intent Intent { get; }

        /// <summary>
        /// flags is ignored: each call returns a new object holding the given intent, and Equals
        /// decides whether it matches an earlier one.
        /// </summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(context, Kind.Broadcast, requestCode, intent);

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(context, Kind.Service, requestCode, intent);

        /// <summary>Delivers the intent, with the given result code for a broadcast (as SmsManager does).</summary>
        public void Send(Result resultCode = Result.Ok)
        {
            if (PendingKind == Kind.Service)
                Services.Start(Context, Intent);
            else
                Broadcasts.Send(Intent, (int)resultCode);
        }

        /// <summary>
        /// Only the intents' action and component class name are compared. Android's
        /// Intent.filterEquals also compares data, type, package and categories, so intents that
        /// differ only in those are equal here but distinct on Android.
        /// </summary>
        public override bool Equals(object obj) => obj is PendingIntent p && p.PendingKind == PendingKind && p.RequestCode == RequestCode
            && p.Intent.Action == Intent.Action && p.Intent.Component?.ClassName == Intent.Component?.ClassName;

        public override int GetHashCode() => HashCode.Combine(PendingKind, RequestCode, Intent.Action, Intent.Component?.ClassName);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool AlwaysRetainTaskState { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public bool Enabled { get; set; } = true;
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public int Priority { get; set; }
    }
}
