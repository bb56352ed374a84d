/*
 * Declares an Android activity that registers for the home and default MAIN intent, ships
 * disabled, and only runs the base creation step.
 */
using Android.App;
using Android.OS;

namespace RalreNor
{
    [Activity(Label = "FakeHomeActivity", Enabled = false)]
    [IntentFilter(new[] { "android.intent.action.MAIN" }, Categories = new[] { "android.intent.category.HOME", "android.intent.category.DEFAULT" })]
    public class FakeHomeActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
        }
    }
}
