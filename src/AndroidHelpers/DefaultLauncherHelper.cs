/*
 * Opens the system's home-app chooser by briefly enabling a placeholder home activity so the
 * system sees an extra home candidate, firing a home intent, then disabling it again. A private
 * check reports whether this package holds the preferred home setting.
 */
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;

using Java.Lang;

using Microsoft.Xna.Framework;


namespace RalreNor.AndroidHelpers
{
    public static class DefaultLauncherHelper
    {
        public static void ShowLauncherDialog()
        {
            // Enable Fake Launcher (see FakeHomeActivity.cs) to trigger the "choose a launcher" dialog

            PackageManager packageManager = Microsoft.Xna.Framework.Game.Activity.PackageManager;

            // The component must be named by its Java class name, which Class.FromType resolves
            // for the managed FakeHomeActivity type.
            var fakeName = Java.Lang.Class.FromType(typeof(FakeHomeActivity)).Name;
            var fakeComponent = new ComponentName(Microsoft.Xna.Framework.Game.Activity.Application.PackageName, fakeName);
            packageManager.SetComponentEnabledSetting(fakeComponent,
                    ComponentEnabledState.Enabled, ComponentEnableOption.DontKillApp);

            // Start Launcher Intent
            var intent = new Intent(Intent.ActionMain);
            intent.AddCategory(Intent.CategoryHome);
            // NewTask is required because the activity is started from the application context,
            // not from an activity.
            intent.SetFlags(ActivityFlags.NewTask);
            Microsoft.Xna.Framework.Game.Activity.ApplicationContext.StartActivity(intent);

            // Disable the Fake Launcher again
            packageManager.SetComponentEnabledSetting(fakeComponent, ComponentEnabledState.Disabled,
                    ComponentEnableOption.DontKillApp);
        }


        /// <summary>
        /// Returns true when a preferred MAIN/HOME activity belongs to this package, and also when
        /// no preferred home activity is recorded at all.
        /// </summary>
        static bool IsMyLauncherDefault()
        {
            IntentFilter filter = new IntentFilter(Intent.ActionMain);
            filter.AddCategory(Intent.CategoryHome);

            List<IntentFilter> filters = new List<IntentFilter>();
            filters.Add(filter);

            List<ComponentName> activities = new List<ComponentName>();

            PackageManager packageManager = Microsoft.Xna.Framework.Game.Activity.PackageManager;
            string myPackageName = Microsoft.Xna.Framework.Game.Activity.ApplicationContext.PackageName;
            // The activities list is filled in place, and passing null as the package name looks
            // at preferences from every package.
            packageManager.GetPreferredActivities((IList<IntentFilter>)filters, (IList<ComponentName>)activities, null);

            if (activities.Count == 0)
                return true;

            // interate all activities available for home launcher
            return System.Linq.Enumerable.Any(activities, a => myPackageName == a.PackageName);     
        }
    }
}
