// Stand-in for Xamarin.Android's Android.Content.PM and Android.Content.Res: package manager, manifest
// enums, assets and resources as RalreNor calls them.
using System;
using System.Collections.Generic;
using System.IO;
using AndroidStandIn;

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, Keyboard = 0x10, KeyboardHidden = 0x20, ScreenSize = 0x400 }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4, SensorLandscape = 6 }

    public enum ComponentEnabledState { Default = 0, Enabled = 1, Disabled = 2 }

    [Flags]
    public enum ComponentEnableOption { DontKillApp = 1 }

    public partial class PackageItemInfo : Java.Lang.Object
    {
        public int Icon { get; set; }
        public string Name { get; set; }
        public string PackageName { get; set; }
    }

    public partial class ApplicationInfo : PackageItemInfo
    {
        public string ClassName { get; set; }
    }

    /// <summary>The device's package manager: the enabled state of this app's components, and the launchers
    /// the user chose as preferred home (none: Android would ask).</summary>
    public partial class PackageManager : Java.Lang.Object
    {
        public static readonly PackageManager Instance = new PackageManager();

        readonly Dictionary<string, ComponentEnabledState> componentStates = new Dictionary<string, ComponentEnabledState>();

        public void SetComponentEnabledSetting(ComponentName component, ComponentEnabledState state, ComponentEnableOption flags)
        {
            lock (componentStates) componentStates[component.ClassName] = state;
            Device.Log("package", component.ClassName + " " + state);
        }

        public ComponentEnabledState GetComponentEnabledSetting(ComponentName component)
        {
            lock (componentStates)
                return componentStates.TryGetValue(component.ClassName, out var s) ? s : ComponentEnabledState.Default;
        }

        public int GetPreferredActivities(IList<IntentFilter> outFilters, IList<ComponentName> outActivities, string packageName) => 0;
    }
}

namespace Android.Content.Res
{
    public partial class Configuration : Java.Lang.Object { }

    /// <summary>The app's assets: files under the app's base directory (where Android's Assets folder is packed).</summary>
    public partial class AssetManager : Java.Lang.Object
    {
        public static readonly AssetManager Instance = new AssetManager();

        public static string Root => AppContext.BaseDirectory;

        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Root, fileName.Replace('\\', '/')));
    }

    public partial class AssetFileDescriptor : Java.Lang.Object
    {
        readonly Func<Stream> open;
        public AssetFileDescriptor(Func<Stream> open) { this.open = open; }
        public Stream CreateInputStream() => open();
        public void Close() { }
    }

    /// <summary>The app's resources: ids from RalreNor.Resource (Resource.Designer.cs) map to files under
    /// Resources/&lt;kind&gt;/&lt;name&gt;.* in the app's base directory; a few framework dimensions are the device's.</summary>
    public partial class Resources : Java.Lang.Object
    {
        public static readonly Resources Instance = new Resources();

        public int GetIdentifier(string name, string defType, string defPackage) =>
            defPackage == "android" && defType == "dimen" && name == "status_bar_height" ? 0x01050000 : ResourceIds.Find(defType, name);

        public int GetDimensionPixelSize(int id) => id == 0x01050000 ? Device.StatusBarHeight : 0;

        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.Drawable(ResourceIds.FilePath(id));
    }
}
