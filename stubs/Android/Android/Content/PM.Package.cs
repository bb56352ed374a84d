// Stand-in for Xamarin.Android's PackageManager.GetPackageInfo / HasSystemFeature and PackageInfo: this app's
// first-install time, kept in the device folder from its installation (AndroidStandIn.Packages.Install, done by
// the host before the app first starts), and the device's hardware features (device setting flash=yes|no).
using System;
using System.Globalization;
using System.IO;
using AndroidStandIn;

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags { None = 0 }

    public partial class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        /// <summary>Milliseconds since 1970 (UTC).</summary>
        public long FirstInstallTime { get; set; }
    }

    public partial class PackageManager
    {
        public const string FeatureCameraFlash = "android.hardware.camera.flash";

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            long? installed = packageName == Device.PackageName ? Packages.FirstInstallTime : null;
            if (installed == null) throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = packageName, FirstInstallTime = installed.Value };
        }

        public bool HasSystemFeature(string name) =>
            name == FeatureCameraFlash && Device.Setting("camera", "yes") == "yes" && Device.Setting("flash", "yes") == "yes";
    }
}

namespace AndroidStandIn
{
    /// <summary>The installation of this app on the device: its first-install time, written once.</summary>
    public static partial class Packages
    {
        static string RecordPath => Path.Combine(Device.Folder("data/" + Device.PackageName), "first_install_time");

        /// <summary>Installs the app (now, or at the given time); a reinstall keeps the first time.</summary>
        public static void Install(DateTimeOffset? at = null)
        {
            if (!File.Exists(RecordPath))
                File.WriteAllText(RecordPath, (at ?? DateTimeOffset.UtcNow).ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture));
        }

        public static long? FirstInstallTime => File.Exists(RecordPath) ? long.Parse(File.ReadAllText(RecordPath), CultureInfo.InvariantCulture) : null;
    }
}
