// Stand-in for the app listing of Xamarin.Android's PackageManager (QueryIntentActivities, GetApplicationIcon,
// GetLaunchIntentForPackage) and for BitmapDrawable. The installed apps are the device's: <device folder>/apps.txt,
// one "package|label" a line, and optional icons/<package>.png.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidStandIn;

namespace Android.Content.PM
{
    public partial class ActivityInfo : PackageItemInfo { }

    public partial class ResolveInfo : Java.Lang.Object
    {
        internal string Label;
        public ActivityInfo ActivityInfo { get; internal set; }
        public string LoadLabel(PackageManager pm) => Label;
    }

    public partial class PackageManager
    {
        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        static List<ResolveInfo> InstalledApps()
        {
            string file = System.IO.Path.Combine(Device.DataDir, "apps.txt");
            if (!File.Exists(file)) return new List<ResolveInfo>();
            return File.ReadAllLines(file).Select(l => l.Split('|')).Where(f => f.Length >= 2 && f[0].Trim().Length > 0)
                .Select(f => new ResolveInfo { Label = f[1].Trim(), ActivityInfo = new ActivityInfo { PackageName = f[0].Trim() } }).ToList();
        }

        /// <summary>The launchable activities (action MAIN, category LAUNCHER) of the installed apps.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) =>
            intent.Action == Intent.ActionMain && intent.Categories.Contains(Intent.CategoryLauncher) ? InstalledApps() : new List<ResolveInfo>();

        /// <summary>The app's icon: a BitmapDrawable of icons/&lt;package&gt;.png, or a plain Drawable when the app has no such file.</summary>
        public Drawable GetApplicationIcon(string packageName)
        {
            if (InstalledApps().All(a => a.ActivityInfo.PackageName != packageName)) throw new NameNotFoundException(packageName);
            string file = System.IO.Path.Combine(Device.DataDir, "icons", packageName + ".png");
            return File.Exists(file) ? new BitmapDrawable(BitmapFactory.DecodeFile(file)) : new Drawable();
        }

        public Intent GetLaunchIntentForPackage(string packageName) =>
            InstalledApps().Any(a => a.ActivityInfo.PackageName == packageName)
                ? new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetPackage(packageName) : null;
    }
}

namespace Android.Graphics.Drawables
{
    public partial class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
    }
}
