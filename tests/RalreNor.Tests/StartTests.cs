// The program started as the README starts it: the host (Phone) reads the manifest and starts Activity1 -> Game1 ->
// Container in a window (run under xvfb-run). MonoGame runs one game per process, so the tests share one start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AndroidStandIn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using RalreNor.Helpers;
using RalreNor.Screens;
using RalreNor.Screens.Big.MenuScreens;
using RalreNor.Screens.Components;
using RalreNor.Screens.Components.ButtonItems;
using Xunit;

namespace RalreNor.Tests
{
    /// <summary>
    /// One started phone for all tests of the collection, because MonoGame runs one game per
    /// process. The constructor prepares the data folder and settings before Phone.Start, so the
    /// phone starts on them.
    /// </summary>
    public sealed class StartedPhone : IDisposable
    {
        public readonly Phone Phone;

        public StartedPhone()
        {
            Device.DataDir = Directory.CreateTempSubdirectory("ralrenor-start").FullName;
            File.WriteAllText(Path.Combine(Device.DataDir, "device.ini"), "imei=354122101234567\n");
            // Clearing the static settings object means the next access reads the settings anew
            // from the new data folder, as a new process would.
            typeof(IsolatedStorageSettings).GetField("applicationSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // a phone on which the tutorial was seen and the keypad home screen chosen (setting main_screen, item 0)
            IsoStorage.Save("Engine.ShowIntroTutorial", "shown");
            IsoStorage.Save("app_settings", IsoStorage.SerializeDictionaryToString(new Dictionary<string, string> { { "main_screen", "0" } }));
            Phone = Phone.Start();
        }

        public void Dispose() => Phone.Stop();

        public bool WaitFor(Func<bool> done, int timeoutMs = 10000) => Phone.PumpUntil(done, timeoutMs);

        /// <summary>A finger on the screen at a point of the app's 320-wide base layout, held for a moment.</summary>
        public void Tap(float baseX, float baseY, int holdMs = 200)
        {
            // Converts a base-layout point to screen pixels, and adds the status bar height when
            // the notification panel is shown. For example, at Scale 2.0, base (160, 100) becomes
            // (320, 200) plus the bar.
            var at = new Vector2(baseX, baseY) * Engine.Scale
                + new Vector2(0, Engine.NotifPanel == Engine.NotifPanelType.Shown ? Device.StatusBarHeight : 0);
            // Each tap takes a fresh id, starting at 101, so a press is never matched to an
            // earlier tap's release.
            MonoGameAndroidGameView.Touch(++touchId, TouchLocationState.Pressed, at);
            // A condition that is never true pumps the game for the whole time, which keeps the
            // loop running while the finger is held.
            Phone.PumpUntil(() => false, holdMs);
            MonoGameAndroidGameView.Touch(touchId, TouchLocationState.Released, at);
            Phone.PumpUntil(() => false, 300);
        }

        int touchId = 100;

        /// <summary>Taps the button with this label on the menu screen shown, scrolled into view first.</summary>
        public AbsButtonItem TapItem(string label)
        {
            var screen = (MenuScreen)Container.SelectedBig;
            var items = typeof(MenuScreen).GetField("items", BindingFlags.NonPublic | BindingFlags.Instance);
            AbsButtonItem item = null;
            WaitFor(() => false, 300); // laid out (a screen shown again fills its list anew)
            // The list is copied before searching because pumping may refill it meanwhile. Entries
            // can be null.
            Assert.True(WaitFor(() => (item = ((List<AbsButtonItem>)items.GetValue(screen)).ToArray().FirstOrDefault(i => i?.Title == label)) != null), label + " not on " + screen.ID);
            var scroll = (KineticScroll)typeof(MenuScreen).GetField("kinScroll", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
            float y = item.GetPosition().Y;
            // Outside the visible band (above 75 or below height minus 136), the list is shifted
            // so the item lands at 120. For example, y = 400 moves the plan by 120 - 400 = -280.
            if (y > Engine.GetBaseHeight() - 136 || y < 75)
            {
                scroll.SetPlanMovement(scroll.PlanMovement - y + 120);
                Engine.Game.ResumeGameLoop(); // as a finger's drag does: the paused loop lays the list out anew
                // This wait is not asserted: if the position does not change within 1 s, the tap
                // goes on regardless.
                WaitFor(() => item.GetPosition().Y != y, 1000);
                WaitFor(() => false, 300);
            }
            // The offset of 120 by 20 from the item's position puts the tap inside the button.
            Tap(item.GetPosition().X + 120, item.GetPosition().Y + 20);
            return item;
        }

        public static bool AtHome() => Engine.IsActivityShown && Container.anim.State == Animator.StateType.SmallScreen
            && Container.SelectedSmall?.ID == Container.GetID(Container.Type.SmallDefault);

        /// <summary>The hardware Home key (a HOME intent to the running launcher; not again on the home screen, where it
        /// opens the menu) until the home screen shows, without a dialog over it (a resume may bring the rating request).</summary>
        public void Home()
        {
            // The first start can take long, so this waits up to 60 s for the message box to exist
            // and the activity to show.
            Assert.True(WaitFor(() => Container.MsgBox != null && Engine.IsActivityShown, 60000), Phone.Crash?.ToString() ?? "not started");
            // Up to three Home intents are sent, each waiting up to 3 s for the home screen.
            for (int i = 0; i < 3 && !AtHome(); i++)
            {
                if (Container.MsgBox.IsActive()) Container.MsgBox.Hide();
                Activities.Start(Android.App.Application.Context, new Android.Content.Intent(Android.Content.Intent.ActionMain).AddCategory(Android.Content.Intent.CategoryHome));
                WaitFor(AtHome, 3000);
            }
            WaitFor(() => false, 500); // the home screen slides in
            // A dialog can appear once the screen has slid in, so it is hidden again here.
            if (Container.MsgBox.IsActive()) Container.MsgBox.Hide();
            Assert.True(WaitFor(() => AtHome() && !Container.MsgBox.IsActive()), Phone.Crash?.ToString() ?? "no home screen: "
                + Container.anim.State + " " + Container.SelectedBig?.ID + " " + Container.SelectedSmall?.ID);
        }
    }

    /// <summary>A group of job tests on the started phone: what the phone logs meanwhile, and the screen it shows.</summary>
    public abstract class PhoneJobTests : IDisposable
    {
        protected readonly StartedPhone phone;
        /// <summary>
        /// Filled from the Logged event and read by tests; every access takes the lock on this
        /// list.
        /// </summary>
        protected readonly List<string> log = new List<string>();

        protected PhoneJobTests(StartedPhone started)
        {
            phone = started;
            // Subscribes here and unsubscribes in Dispose, so handlers of earlier test classes do
            // not stay on the static event.
            Device.Logged += Logged;
        }

        public void Dispose() => Device.Logged -= Logged;

        void Logged(string tag, string message) { lock (log) log.Add("[" + tag + "] " + message); }

        /// <summary>
        /// Returns the newest line with this ordinal prefix, or null when none has been logged.
        /// </summary>
        protected string LastLog(string start) { lock (log) return log.LastOrDefault(l => l.StartsWith(start, StringComparison.Ordinal)); }

        protected bool Logs(string start) => LastLog(start) != null;

        protected void WaitLogs(string line, int timeoutMs = 10000) => Assert.True(phone.WaitFor(() => Logs(line), timeoutMs), line + " not logged; " + phone.Phone.Crash);

        /// <summary>
        /// Compares the big or the small screen according to the animator state; any other state
        /// counts as not shown.
        /// </summary>
        protected static bool Shows(Container.Type type) => Container.anim.State == Animator.StateType.BigScreen ? Container.SelectedBig.ID == Container.GetID(type)
            : Container.anim.State == Animator.StateType.SmallScreen && Container.SelectedSmall.ID == Container.GetID(type);

        protected void WaitShows(Container.Type type, int timeoutMs = 10000) => Assert.True(phone.WaitFor(() => Shows(type), timeoutMs), type + " not shown; "
            + phone.Phone.Crash + Container.anim.State + " " + Container.SelectedBig?.ID + " " + Container.SelectedSmall?.ID);

        protected AbsButtonItem TapItem(string label) => phone.TapItem(label);
    }

    /// <summary>
    /// Tests of this collection run one after another, because they share the single game.
    /// </summary>
    [CollectionDefinition("Started phone", DisableParallelization = true)]
    public class StartedPhoneCollection : ICollectionFixture<StartedPhone> { }

    [Collection("Started phone")]
    public class StartTests
    {
        readonly Phone phone;

        public StartTests(StartedPhone started) { phone = started.Phone; }

        static bool AtHome() => StartedPhone.AtHome();

        [Fact]
        public void StartsOnTheHomeScreen()
        {
            Assert.True(phone.PumpUntil(AtHome, 60000), phone.Crash?.ToString() ?? "no home screen");
        }

        [Fact]
        public void MenuKeyOpensTheMainMenuAndBackReturnsHome()
        {
            Assert.True(phone.PumpUntil(AtHome, 60000), phone.Crash?.ToString() ?? "no home screen");
            var menuKey = new Vector2(160, KeyPad.keyPos + 30) * Engine.Scale
                + new Vector2(0, Engine.NotifPanel == Engine.NotifPanelType.Shown ? Device.StatusBarHeight : 0);

            // The fixed id 9 is below the ids that Tap hands out, which start at 101.
            MonoGameAndroidGameView.Touch(9, TouchLocationState.Pressed, menuKey);
            phone.PumpUntil(() => false, 200);
            MonoGameAndroidGameView.Touch(9, TouchLocationState.Released, menuKey);

            Assert.True(phone.PumpUntil(() => Container.anim.State == Animator.StateType.BigScreen
                && Container.SelectedBig.ID == Container.GetID(Container.Type.MainMenu), 10000), phone.Crash?.ToString() ?? "no main menu");

            MonoGameAndroidGameView.RaiseBackButton();

            Assert.True(phone.PumpUntil(AtHome, 10000), phone.Crash?.ToString() ?? "not back home");
        }
    }
}
