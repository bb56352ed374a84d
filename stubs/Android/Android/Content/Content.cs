// Stand-in for Xamarin.Android's Android.Content: contexts, intents, broadcast receivers and the
// content-resolver surface RalreNor calls. The providers behind ContentResolver live in StandIn/Providers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using AndroidStandIn;

namespace Android.Content
{
    public abstract partial class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string AudioService = "audio";
        public const string LocationService = "location";
        public const string PowerService = "power";
        public const string TelephonyService = "phone";
        public const string VibratorService = "vibrator";
        public const string SensorService = "sensor";
        public const string ConnectivityService = "connectivity";
        public const string WindowService = "window";

        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual ApplicationInfo ApplicationInfo => Device.ApplicationInfo;
        public virtual AssetManager Assets => AssetManager.Instance;
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;
        public virtual Resources Resources => Resources.Instance;
        public virtual PackageManager PackageManager => PackageManager.Instance;
        public virtual string PackageName => Device.PackageName;
        public virtual Java.IO.File ExternalCacheDir => new Java.IO.File(Device.Folder("sdcard/Android/data/" + Device.PackageName + "/cache"));
        public virtual Java.IO.File FilesDir => new Java.IO.File(Device.Folder("data/" + Device.PackageName + "/files"));

        public virtual Java.IO.File GetExternalFilesDir(string type) =>
            new Java.IO.File(Device.Folder("sdcard/Android/data/" + Device.PackageName + "/files" + (type == null ? "" : "/" + type)));

        public virtual Java.Lang.Object GetSystemService(string name) => SystemServices.Get(name);

        /// <summary>Registers a receiver; returns the current sticky broadcast that matches the filter, if any.</summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => Broadcasts.Register(this, receiver, filter);

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Broadcasts.Unregister(receiver);

        public virtual void SendBroadcast(Intent intent) => Broadcasts.Send(intent);

        public virtual void StartActivity(Intent intent) => Activities.Start(this, intent);
    }

    public partial class ContextWrapper : Context { }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ReorderToFront = 0x00020000,
        ClearTop = 0x04000000,
    }

    public sealed partial class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className) { PackageName = packageName; ClassName = className; }
        public ComponentName(Context context, Type type) : this(context.PackageName, type.FullName) { }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    public partial class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
        public const string ActionScreenOff = "android.intent.action.SCREEN_OFF";
        public const string ActionScreenOn = "android.intent.action.SCREEN_ON";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraShortcutIconResource = "android.intent.extra.shortcut.ICON_RESOURCE";
        public const string ExtraShortcutIntent = "android.intent.extra.shortcut.INTENT";
        public const string ExtraShortcutName = "android.intent.extra.shortcut.NAME";

        Bundle extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        /// <summary>
        /// The context argument is ignored here. The package always comes from Device.PackageName
        /// and the class name is the .NET full type name, whereas Android takes the package from
        /// the context.
        /// </summary>
        public Intent(Context context, Type type) { Component = new ComponentName(Device.PackageName, type.FullName); ComponentType = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ComponentName Component { get; private set; }
        /// <summary>The app class the intent names, when built with (Context, Type).</summary>
        public Type ComponentType { get; }
        public ActivityFlags Flags { get; private set; }
        public List<string> Categories { get; } = new List<string>();
        public string Package { get; set; }

        /// <summary>
        /// This gives null both when nothing was ever put and when only an empty bundle was merged
        /// in. Android returns an empty Bundle in the second case.
        /// </summary>
        public Bundle Extras => extras == null || extras.IsEmpty ? null : new Bundle(extras);

        Bundle Ext => extras ??= new Bundle();

        public Intent SetComponent(ComponentName component) { Component = component; return this; }
        public Intent SetPackage(string package) { Package = package; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }

        public Intent PutExtra(string name, string value) { Ext.Put(name, value); return this; }
        public Intent PutExtra(string name, int value) { Ext.Put(name, value); return this; }
        public Intent PutExtra(string name, bool value) { Ext.Put(name, value); return this; }
        public Intent PutExtra(string name, Java.Lang.Object value) { Ext.Put(name, value); return this; }
        public Intent PutExtras(Intent src) { if (src?.extras != null) Ext.PutAll(src.extras); return this; }
        public Intent PutExtras(Bundle src) { if (src != null) Ext.PutAll(src); return this; }

        public string GetStringExtra(string name) => extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);

        public partial class ShortcutIconResource : Java.Lang.Object
        {
            public string PackageName { get; private set; }
            public int ResourceId { get; private set; }
            public static ShortcutIconResource FromContext(Context context, int resourceId) =>
                new ShortcutIconResource { PackageName = context.PackageName, ResourceId = resourceId };
        }

        public override string ToString() => "Intent { act=" + Action + (Package != null ? " pkg=" + Package : "")
            + (Component != null ? " cmp=" + Component.ClassName : "") + (Data != null ? " dat=" + Data : "") + " }";
    }

    public partial class IntentFilter : Java.Lang.Object
    {
        public IntentFilter() { }
        public IntentFilter(string action) { AddAction(action); }

        public List<string> Actions { get; } = new List<string>();
        public List<string> Categories { get; } = new List<string>();

        public void AddAction(string action) => Actions.Add(action);
        public void AddCategory(string category) => Categories.Add(category);

        /// <summary>
        /// Only the action and the categories are compared. An intent with no action never matches
        /// here. Data, scheme and MIME type, which Android's IntentFilter matching also tests, are
        /// not checked.
        /// </summary>
        public bool Matches(Intent intent) => intent.Action != null && Actions.Contains(intent.Action)
            && intent.Categories.All(Categories.Contains);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class BroadcastReceiverAttribute : Attribute
    {
        public string Label { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public string Permission { get; set; }
    }

    public abstract partial class BroadcastReceiver : Java.Lang.Object
    {
        /// <summary>The result code of the broadcast being delivered (set by the sender, e.g. SmsManager).</summary>
        public Android.App.Result ResultCode { get; set; } = Android.App.Result.Ok;

        public abstract void OnReceive(Context context, Intent intent);
    }

    public sealed partial class ContentValues : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void Put(string key, string value) => Values[key] = value;
        public void Put(string key, int value) => Values[key] = value;
        public void Put(string key, long value) => Values[key] = value;
        /// <summary>
        /// A bool is stored as the int 1 or 0, so Get returns an int. Android's ContentValues keeps
        /// a Boolean.
        /// </summary>
        public void Put(string key, bool value) => Values[key] = value ? 1 : 0;
        public void Put(string key, byte[] value) => Values[key] = value;
        public void Put(string key, double value) => Values[key] = value;
        internal void PutObject(string key, object value) => Values[key] = value is bool b ? (b ? 1 : 0) : value;

        public IEnumerable<string> Keys => Values.Keys;
        public object Get(string key) => Values.TryGetValue(key, out var v) ? v : null;
    }

    public static partial class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) => Android.Net.Uri.WithAppendedPath(contentUri, id.ToString(System.Globalization.CultureInfo.InvariantCulture));
        /// <summary>
        /// Any last segment that does not parse, not only a missing one, gives -1 here. Android's
        /// ParseId throws NumberFormatException on a non-numeric segment.
        /// </summary>
        public static long ParseId(Android.Net.Uri uri) => long.TryParse(uri.LastPathSegment, out var id) ? id : -1;
    }

    /// <summary>The app's view of the content providers: each call goes to the provider the URI's authority names.</summary>
    public partial class ContentResolver : Java.Lang.Object
    {
        public static readonly ContentResolver Instance = new ContentResolver();

        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
            Providers.Query(uri, projection, selection, selectionArgs, sortOrder);

        public Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values) => Providers.Insert(uri, values);

        public int Update(Android.Net.Uri uri, ContentValues values, string where, string[] selectionArgs) => Providers.Update(uri, values, where, selectionArgs);

        public int Delete(Android.Net.Uri uri, string where, string[] selectionArgs) => Providers.Delete(uri, where, selectionArgs);

        public ContentProviderResult[] ApplyBatch(string authority, IList<ContentProviderOperation> operations) => Providers.ApplyBatch(authority, operations);

        /// <summary>
        /// The mode argument is ignored. The descriptor opens whatever stream the provider gives,
        /// whether the mode asks to read or to write.
        /// </summary>
        public AssetFileDescriptor OpenAssetFileDescriptor(Android.Net.Uri uri, string mode) => Providers.OpenAssetFile(uri);

        public void RegisterContentObserver(Android.Net.Uri uri, bool notifyForDescendants, Android.Database.ContentObserver observer) =>
            Providers.RegisterObserver(uri, notifyForDescendants, observer);

        public void UnregisterContentObserver(Android.Database.ContentObserver observer) => Providers.UnregisterObserver(observer);

        /// <summary>
        /// The observer argument is ignored. On Android it marks the observer that caused the
        /// change, which is then notified only if it asked for self-change notifications.
        /// </summary>
        public void NotifyChange(Android.Net.Uri uri, Android.Database.ContentObserver observer) => Providers.NotifyChange(uri);
    }

    public sealed partial class ContentProviderResult : Java.Lang.Object
    {
        public ContentProviderResult(Android.Net.Uri uri) { Uri = uri; }
        public ContentProviderResult(int count) { Count = count; }
        public Android.Net.Uri Uri { get; }
        public int Count { get; }
    }

    /// <summary>One insert/update/delete of a batch. A value back-reference takes the id of an earlier result.</summary>
    public sealed partial class ContentProviderOperation : Java.Lang.Object
    {
        public enum OperationType { Insert, Update, Delete }

        public OperationType Type { get; private set; }
        public Android.Net.Uri Uri { get; private set; }
        public ContentValues Values { get; } = new ContentValues();
        public Dictionary<string, int> BackReferences { get; } = new Dictionary<string, int>();
        public string Selection { get; private set; }
        public string[] SelectionArgs { get; private set; }

        public static Builder NewInsert(Android.Net.Uri uri) => new Builder(new ContentProviderOperation { Type = OperationType.Insert, Uri = uri });
        public static Builder NewUpdate(Android.Net.Uri uri) => new Builder(new ContentProviderOperation { Type = OperationType.Update, Uri = uri });
        public static Builder NewDelete(Android.Net.Uri uri) => new Builder(new ContentProviderOperation { Type = OperationType.Delete, Uri = uri });

        public sealed partial class Builder : Java.Lang.Object
        {
            readonly ContentProviderOperation op;
            internal Builder(ContentProviderOperation op) { this.op = op; }

            public Builder WithValue(string key, Java.Lang.Object value) { op.Values.PutObject(key, value?.Value ?? (object)value?.ToString()); return this; }
            public Builder WithValueBackReference(string key, int previousResult) { op.BackReferences[key] = previousResult; return this; }
            public Builder WithSelection(string selection, string[] selectionArgs) { op.Selection = selection; op.SelectionArgs = selectionArgs; return this; }
            /// <summary>
            /// This returns the builder's own operation rather than a copy, so later builder calls
            /// still change it. It also skips Android's check that throws for an update with empty
            /// values.
            /// </summary>
            public ContentProviderOperation Build() => op;
        }
    }
}
