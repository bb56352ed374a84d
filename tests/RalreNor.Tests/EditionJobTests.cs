// The edition group of jobs (about, upgrade, licence code, trial and lock, screen receiver, IMEI whitelist, rate prompt,
// crash logs, licence server) as a user meets them on the started phone: taps, keys, resumes and broadcasts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Runtime;
using AndroidStandIn;
using Microsoft.Xna.Framework;
using RalreNor.AndroidHelpers;
using RalreNor.Helpers;
using RalreNor.Screens;
using RalreNor.Screens.Big.MenuScreens;
using RalreNor.Screens.Components;
using RalreNor.Screens.Components.ButtonItems;
using Xamarin.InAppBilling;
using Xunit;

namespace RalreNor.Tests
{
    /// <summary>
    /// The tests of this collection share one started phone and run one after another, so each test
    /// leaves the phone on the home screen and puts back what it changed.
    /// </summary>
    [Collection("Started phone")]
    public class EditionJobTests : PhoneJobTests
    {
        /// <summary>
        /// Used to read private fields of MessageBox and Activity1.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        public EditionJobTests(StartedPhone started) : base(started) { }

        /// <summary>Menu key, "settings", then the item.</summary>
        void OpenFromSettings(string item)
        {
            phone.Home();
            // The middle key of the top row above the keypad is the menu key.
            phone.Tap(160, KeyPad.keyPos + 30);
            WaitShows(Container.Type.MainMenu);
            TapItem(Engine.Lang.Get("settings"));
            WaitShows(Container.Type.Settings);
            TapItem(Engine.Lang.Get(item));
        }

        /// <summary>The n-th of the bottom buttons of About and Upgrade (laid out as those screens do).</summary>
        void TapBottomButton(int index, int count) => phone.Tap(120, Engine.GetBaseHeight() - 76 - count * 52 + 6 + index * 52 + 20);

        /// <summary>
        /// Maps '1'..'9' to n = 0..8 and '0' to 10, the middle of the fourth row. Keys are 106 wide
        /// and 63 tall, and the digit rows start 63 below keyPos. For example, '5' gives n = 4 and
        /// taps (161, keyPos + 157), and '0' taps (161, keyPos + 283).
        /// </summary>
        void TypeOnKeypad(string digits)
        {
            foreach (char c in digits)
            {
                int n = c == '0' ? 10 : c - '1';
                phone.Tap(2 + n % 3 * 106 + 53, KeyPad.keyPos + 63 + n / 3 * 63 + 31);
            }
        }

        /// <summary>
        /// Null when no dialog is active.
        /// </summary>
        static MessageObject Dialog() => Container.MsgBox.IsActive() ? (MessageObject)typeof(MessageBox).GetField("item", Private).GetValue(Container.MsgBox) : null;

        /// <summary>
        /// Trimmed lines are joined with spaces, so a wrapped text is matched as one string. With
        /// no dialog this is empty.
        /// </summary>
        static string DialogText() => string.Join(" ", (Dialog()?.ContentLines ?? new List<string>()).Select(l => l.Trim()));

        /// <summary>Waits for the dialog whose text starts so, closing any other dialog in front of it.</summary>
        void WaitDialog(string textStart, int ms = 10000) => Assert.True(phone.WaitFor(() =>
        {
            // A dialog in front hides the one waited for, so it is closed.
            if (Dialog() != null && !DialogText().StartsWith(textStart, StringComparison.Ordinal)) Container.MsgBox.Hide();
            return DialogText().StartsWith(textStart, StringComparison.Ordinal);
        }, ms), textStart + " not shown: " + DialogText() + "; " + phone.Phone.Crash);

        void TapDialogButton(string field)
        {
            // Waits half a second before the button position is read and tapped. The offsets put
            // the tap inside the button, not on its corner.
            phone.WaitFor(() => false, 500);
            var at = (Vector2)typeof(MessageBox).GetField(field, Private).GetValue(Container.MsgBox);
            phone.Tap(at.X + 40, at.Y + 20);
        }

        /// <summary>Android pauses the launcher and resumes it with a HOME intent (Activity1.OnResume runs its checks).</summary>
        static void Resume() => Activities.Start(Android.App.Application.Context, new Intent(Intent.ActionMain).AddCategory(Intent.CategoryHome));

        /// <summary>The phone as if the app had been installed that many days ago.</summary>
        static void InstalledDaysAgo(double days, long? atMs = null)
        {
            // The recorded first install time is removed, so only the time given to Install
            // counts. When atMs is given, days is ignored.
            File.Delete(Path.Combine(Device.Folder("data/" + Device.PackageName), "first_install_time"));
            Packages.Install(atMs.HasValue ? DateTimeOffset.FromUnixTimeMilliseconds(atMs.Value) : DateTimeOffset.UtcNow.AddDays(-days));
        }

        /// <summary>Runs the body on a phone with this IMEI (device.ini of the started phone's folder).</summary>
        static void WithImei(string imei, Action body)
        {
            string ini = Path.Combine(Device.DataDir, "device.ini");
            File.WriteAllText(ini, "imei=" + imei + "\n");
            Device.DataDir = Device.DataDir; // the same folder: its settings are read again
            // The ini is removed and read again in finally, so the later tests see the phone
            // without this IMEI.
            try { body(); }
            finally { File.Delete(ini); Device.DataDir = Device.DataDir; }
        }

        /// <summary>Where ExceptionLogger writes its files (the app's external files dir, logs/).</summary>
        static string LogsFolder => Android.App.Application.Context.GetExternalFilesDir("logs").AbsolutePath;

        /// <summary>
        /// Drops the gold purchase and the stored edition keys, then reloads them, so
        /// Engine.AppEdition is back to the trial.
        /// </summary>
        static void BackToTrial()
        {
            InAppBillingHandler.SetPurchased("gold_edition", false);
            foreach (var key in new[] { "SilverEdition_A", "SilverEdition_D", "SilverEdition_Remaining2", "SilverEdition_Remaining_End" })
                IsoStorage.Remove(key);
            SilverEditionHelper.LoadApplicationState();
        }

        [Fact]
        public void AboutLoadsWithoutErrorAndItsButtonsOpenTheStoreAndMailTheLogs()
        {
            Assert.DoesNotContain(Directory.GetFiles(LogsFolder), f => File.ReadAllText(f).Contains("AboutScreen"));
            OpenFromSettings("about_app");
            WaitShows(Container.Type.AboutApp);

            // With three buttons, button 0 is tapped at height - 206, and each further button is
            // 52 lower.
            TapBottomButton(0, 3);
            Assert.True(Logs("[phone] would open another app: Intent { act=android.intent.action.VIEW dat=market://details?id=" + Device.PackageName), string.Join("\n", log));
            TapBottomButton(1, 3);
            Assert.True(Logs("[phone] would open another app: Intent { act=android.intent.action.SEND }"));
            TapBottomButton(2, 3);
            Assert.True(Logs("[phone] would open another app: Intent { act=android.intent.action.SEND_MULTIPLE }"));
            phone.Home();
        }

        [Fact]
        public void UpgradeBuysGoldOnlyWhenTheStoreSaysItWasPurchased()
        {
            try
            {
                OpenFromSettings("gold_activate");
                WaitShows(Container.Type.Upgrade);
                TapBottomButton(0, 2);
                Assert.True(phone.WaitFor(() => Logs("[billing] gold_edition not purchased")), string.Join("\n", log));
                // Half a second more, so a late switch to gold would still fail the test.
                phone.WaitFor(() => false, 500);
                Assert.Equal(Engine.AppEditionType.Silver, Engine.AppEdition);

                InAppBillingHandler.SetPurchased("gold_edition", true);
                TapBottomButton(0, 2);
                Assert.True(phone.WaitFor(() => Engine.AppEdition == Engine.AppEditionType.Gold), phone.Phone.Crash?.ToString());
                Assert.Equal("true", IsoStorage.Load("SilverEdition_A"));
            }
            finally { BackToTrial(); }
            phone.Home();
        }

        [Fact]
        public void LicenceCodeFromTheImeiUnlocksGoldAndAWrongCodeIsRefused() => WithImei("354122101234567", () =>
        {
            // the code a licence is issued with: the rule InsertLicenceNumberScreen checks
            string hash = new string(AndroidPhoneUtils.HashIMEI("354122101234567").ToString().Reverse().ToArray()).Remove(2, 2);
            // The invariant culture keeps the number's text the same on any phone culture. Only
            // its first six characters are typed.
            string code = AndroidPhoneUtils.HashCodeToNumber(hash).ToString(System.Globalization.CultureInfo.InvariantCulture).Substring(0, 6);
            // Only the first digit differs, so the wrong code never equals the right one. For
            // example, 483920 becomes 183920.
            string wrong = code[0] == '1' ? "2" + code.Substring(1) : "1" + code.Substring(1);
            try
            {
                OpenFromSettings("gold_activate");
                WaitShows(Container.Type.Upgrade);
                // The second of the two Upgrade buttons opens the licence number screen.
                TapBottomButton(1, 2);
                WaitShows(Container.Type.LicenceNumber);

                TypeOnKeypad(wrong);
                // The left key of the top row submits the typed code.
                phone.Tap(55, KeyPad.keyPos + 30);
                WaitDialog(Engine.Lang.Get("licence_verification1"));
                Assert.Equal(Engine.AppEditionType.Silver, Engine.AppEdition);
                TapDialogButton("btnPosLeft");
                // Clearing the input keeps the right code from being appended to the wrong one.
                Container.SelectedSmall.Input_ClearAllChars();

                TypeOnKeypad(code);
                phone.Tap(55, KeyPad.keyPos + 30);
                Assert.True(phone.WaitFor(() => Engine.AppEdition == Engine.AppEditionType.Gold), phone.Phone.Crash?.ToString());
            }
            finally { BackToTrial(); }
            phone.Home();
        });

        [Fact]
        public void TrialWarnsInItsLastDaysAndContinuingAfterItsEndLocksTheCamera()
        {
            // The real install time is kept so that finally can restore it exactly.
            long installed = Packages.FirstInstallTime.Value;
            try
            {
                phone.Home();
                InstalledDaysAgo(5);
                Resume();
                // Five days after install, two days are left. At eight days the end-of-trial text
                // shows.
                WaitDialog(Engine.Lang.Get("silver_5") + ": 2.");
                // Hidden, so the next resume's dialog is not behind it.
                Container.MsgBox.Hide();

                InstalledDaysAgo(8);
                Resume();
                WaitDialog(Engine.Lang.Get("silver_text3"));
                TapDialogButton("btnPosLeft"); // "continue": the features are blocked and the screens built again
                // Rebuilding the screens can take long, hence the two-minute limit.
                Assert.True(phone.WaitFor(() => Engine.AppCurrentState == Engine.AppEditionType.Silver && StartedPhone.AtHome(), 120000), phone.Phone.Crash?.ToString());

                phone.Home();
                phone.Tap(160, KeyPad.keyPos + 30);
                WaitShows(Container.Type.MainMenu, 60000);
                TapItem(Engine.Lang.Get("camera"));
                // Camera is blocked in the locked trial and leads to Upgrade.
                WaitShows(Container.Type.Upgrade);
            }
            finally
            {
                InstalledDaysAgo(0, installed);
                BackToTrial();
            }
            phone.Home();
        }

        [Fact]
        public void ScreenOffAfterAPauseReachesTheActivity()
        {
            phone.Home();
            var activity = AndroidGameActivity.Current;
            ActivityThread.Pause(activity);
            Broadcasts.Send(new Intent(Intent.ActionScreenOff));
            // The flag is read while the activity is paused. The assert waits until the screen is
            // on and the activity resumed, so a failure does not leave them off.
            bool called = (bool)typeof(Activity1).GetField("ScreenOffWasCalled", Private).GetValue(activity);
            Broadcasts.Send(new Intent(Intent.ActionScreenOn));
            ActivityThread.Resume(activity);
            Assert.True(called);
            phone.Home();
        }

        [Fact]
        public void OnlyWhitelistedImeisPassTheDeviceCheck()
        {
            phone.Home();
            Activity1.IS_VALIDATE_IMEI = true; // the check of a whitelisted build, at every resume
            try
            {
                // A whitelisted IMEI shows no dialog within two seconds.
                WithImei("354122101234567", () => { Resume(); Assert.False(phone.WaitFor(() => Dialog() != null, 2000), DialogText()); });
                WithImei("490154203237518", () => { Resume(); WaitDialog(Engine.Lang.Get("notsupported")); });
                Container.MsgBox.Hide(); // its button would end the process
            }
            finally { Activity1.IS_VALIDATE_IMEI = false; }
            phone.Home();
        }

        [Fact]
        public void TenthResumeAsksForARatingAndLikeOpensTheStore()
        {
            // Both values are kept so they can be restored. Null means the key was absent.
            string count = IsoStorage.Load("RateCounter_Count"), stop = IsoStorage.Load("RateCounter_Stop");
            try
            {
                phone.Home();
                // With the count at 9, the next resume is the tenth.
                IsoStorage.Save("RateCounter_Count", "9");
                Resume();
                // Only the first word of the text is matched.
                WaitDialog(Engine.Lang.Get("rate_dialog").Split(' ')[0]);
                // The left button is "like": it opens the store and stops further prompts.
                TapDialogButton("btnPosLeft");
                Assert.True(phone.WaitFor(() => Logs("[phone] would open another app: Intent { act=android.intent.action.VIEW dat=market://")), string.Join("\n", log));
                Assert.Equal("true", IsoStorage.Load("RateCounter_Stop"));
            }
            finally
            {
                // With no count stored before, 1 is saved.
                IsoStorage.Save("RateCounter_Count", count ?? "1");
                if (stop == null) IsoStorage.Remove("RateCounter_Stop");
            }
            phone.Home();
        }

        [Fact]
        public void UnhandledExceptionIsWrittenToALogFileAndReported()
        {
            phone.Home();
            AndroidEnvironment.RaiseUnhandled(new InvalidOperationException("edition test crash"));
            // Single requires exactly one log file holding this crash.
            string file = Directory.GetFiles(LogsFolder).Single(f => File.ReadAllText(f).Contains("edition test crash"));
            Assert.Matches(@"log_\d+\.txt$", file);
            // The crash must also reach analytics as a fatal report.
            Assert.True(Logs("[analytics]") && log.Any(l => l.Contains("InvalidOperationException: edition test crash") && l.EndsWith("fatal=1")), string.Join("\n", log));
        }

        [Fact]
        public void LicenceServerReplyNotSignedWithItsKeyUnlocksNothing()
        {
            byte[] hash = System.Text.Encoding.ASCII.GetBytes("354122101234567_registered_1");
            // A freshly made key, not the server's, so verification has to fail.
            using var other = new System.Security.Cryptography.RSACryptoServiceProvider(1024);
            Assert.False(Licence.RSAClass.VerifySignedHash(hash, other.SignData(hash, System.Security.Cryptography.SHA1.Create())));
        }
    }
}
