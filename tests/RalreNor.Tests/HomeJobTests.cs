// The home-screen group of jobs (home screen, menus, banners, shortcut keys, settings, read aloud, tutorial, start-up,
// permissions, launcher) as a user does them on the started phone: taps, keys and typed commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AndroidStandIn;
using Microsoft.Xna.Framework;
using RalreNor.Helpers;
using RalreNor.Screens;
using RalreNor.Screens.Big.MenuScreens;
using RalreNor.Screens.Components;
using RalreNor.Screens.Components.ButtonItems;
using Xunit;

namespace RalreNor.Tests
{
    /// <summary>
    /// The tests of this collection share one started phone and run one after another.
    /// </summary>
    [Collection("Started phone")]
    public class HomeJobTests : PhoneJobTests
    {
        public HomeJobTests(StartedPhone started) : base(started) { }

        void Home() => phone.Home();

        /// <summary>Taps the clock or the date of the home screen (its touch regions).</summary>
        void TapHome(string region, int holdMs = 200)
        {
            // The region is a private Rectangle of the home screen, and its centre is tapped.
            // Holding longer than the default 200 ms reads the clock aloud.
            var at = ((Rectangle)Container.SelectedSmall.GetType().GetField(region, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Container.SelectedSmall)).Center;
            phone.Tap(at.X, at.Y, holdMs);
        }

        /// <summary>Menu key, "settings", the setting, then the option (keys of the language file, or the option's label).</summary>
        void ChooseSetting(string setting, string option, bool isLabel = false)
        {
            Home();
            phone.Tap(160, KeyPad.keyPos + 30);
            WaitShows(Container.Type.MainMenu);
            TapItem(Engine.Lang.Get("settings"));
            WaitShows(Container.Type.Settings);
            TapItem(Engine.Lang.Get(setting));
            WaitShows(Container.Type.SettingsDetail);
            // isLabel is for options that are shown by their own label, as languages are, rather
            // than by a language key.
            var item = (SmallButtonItem)TapItem(isLabel ? option : Engine.Lang.Get(option));
            // The item turning Checked shows that the choice was taken.
            Assert.True(phone.WaitFor(() => item.ItemType == SmallButtonItem.Type.Checked), option + " not chosen");
        }

        /// <summary>Waits for the dialog with this title (behind any other dialog, which is closed) and taps a button of it.</summary>
        void TapDialogButton(string titleId, string button)
        {
            var box = Container.MsgBox;
            MessageObject Shown() => box.IsActive() ? (MessageObject)typeof(MessageBox).GetField("item", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box) : null;
            Assert.True(phone.WaitFor(() =>
            {
                // Any other dialog in front is closed first.
                if (Shown() != null && Shown().Title != Engine.Lang.Get(titleId)) box.Hide();
                return Shown()?.Title == Engine.Lang.Get(titleId) && Container.MsgBox.IsActive();
            }), titleId + " not shown");
            phone.WaitFor(() => false, 500);
            var at = (Vector2)typeof(MessageBox).GetField(button, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            phone.Tap(at.X + 40, at.Y + 20);
            // The title going away shows that the tap was taken.
            Assert.True(phone.WaitFor(() => Shown()?.Title != Engine.Lang.Get(titleId)));
        }

        /// <summary>
        /// Android's HOME intent, as the Home key sends it.
        /// </summary>
        static void HomeIntent() => Activities.Start(Android.App.Application.Context,
            new Android.Content.Intent(Android.Content.Intent.ActionMain).AddCategory(Android.Content.Intent.CategoryHome));

        /// <summary>Back to the started phone's setting, as SettingsDetailScreen saves a choice.</summary>
        static void RestoreSetting(string setting, int index)
        {
            // First throws if no setting has this title.
            var item = Container.SetAdapter.Items.First(i => i.Title == setting);
            item.SelectedItem = index;
            Container.SetAdapter.SetSystemParam(item, false);
            // Saved as the settings screen saves a choice, so it outlasts a restart.
            Container.SetAdapter.SaveItemsToStorage();
        }

        [Fact]
        public void TutorialPagesLeadToTheHomeScreen()
        {
            Home();
            // as Container.Initialize shows it on a phone where it was not seen
            Container.SelectedBig = Container.BigScreens[Container.GetID(Container.Type.Tutorial1)];
            Container.SelectedBig.OnNavigatedTo();
            // Both animations are set to their end, so the tutorial shows without a transition.
            Container.anim.ResetToFullState();
            KeyPad.menuAnim.ResetToFullState();
            WaitShows(Container.Type.Tutorial1);

            foreach (var next in new[] { Container.Type.Tutorial2, Container.Type.Tutorial3 })
            {
                // Tutorial1's forward button is at height - 56. On the later pages it is one row
                // (52) higher, at height - 108.
                phone.Tap(100, Engine.GetBaseHeight() - 76 - (next == Container.Type.Tutorial2 ? 0 : 52) + 20);
                WaitShows(next);
            }
            phone.Tap(100, Engine.GetBaseHeight() - 76 - 52 + 20);

            Assert.True(phone.WaitFor(StartedPhone.AtHome));
            // Finishing marks the tutorial as seen.
            Assert.False(Engine.ShowIntroTutorial());
        }

        [Fact]
        public void HomeShowsTheClockAndOpensTheAlarmFromTheDateWhenAnAlarmIsSet()
        {
            // An alarm at 6:45 makes the date open the alarm clock.
            IsoStorage.Save("AlarmManager_hour", "6");
            IsoStorage.Save("AlarmManager_minute", "45");
            Home();
            phone.Tap(160, KeyPad.keyPos + 30);
            // Going to the menu and back enters the home screen again after the alarm was saved.
            Home();

            // the clock (centre, above the date), held until it is read aloud
            TapHome("rectClock", 700);
            // The clock is read as two numbers, the hour and the minute.
            lock (log) Assert.Contains(log, l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^\[speech\] says: \d+ \d+$"));

            TapHome("rectDate");
            WaitShows(Container.Type.AlarmClock);
            IsoStorage.Remove("AlarmManager_hour");
            IsoStorage.Remove("AlarmManager_minute");
            Home();
        }

        [Fact]
        public void MenuKeyItemsOpenFeaturesAndTheMenuHomeScreenHasAKeypadKey()
        {
            Home();
            phone.Tap(160, KeyPad.keyPos + 30);
            WaitShows(Container.Type.MainMenu);
            TapItem(Engine.Lang.Get("calls"));
            WaitShows(Container.Type.AllCalls);

            // The menu home screen stays set until finally puts index 0 back.
            ChooseSetting("main_screen", "main_screen_menu");
            try
            {
                HomeIntent();
                // With that setting, HOME shows MenuDirect, whose menu key opens number dialling.
                WaitShows(Container.Type.MenuDirect);
                phone.Tap(160, KeyPad.keyPos + 30);
                WaitShows(Container.Type.SmallDialNumber);
            }
            finally
            {
                RestoreSetting("main_screen", 0);
            }
            Home();
        }

        [Fact]
        public void ClosedMessageLeavesABannerThatOpensItOrIsDismissed()
        {
            Home();
            phone.Phone.Command("sms +421900300001 Banner one");
            // The right button closes the received message, which leaves a banner.
            TapDialogButton("msg_received", "btnPosRight");
            Assert.True(phone.WaitFor(() => Container.NotifAdapter.GetLastNotification()?.MessageObject.Text == "Banner one"));
            // A tap on the left of the banner opens the message, and a tap on the right (426)
            // dismisses it.
            phone.Tap(120, 20);
            WaitShows(Container.Type.MessageDetail);
            Assert.Equal("Banner one", ((RalreNor.DataLayer.ComparableItems.SMSMessage)Container.SelectedBig.Tag).Text);

            Home();
            phone.Phone.Command("sms +421900300002 Banner two");
            TapDialogButton("msg_received", "btnPosRight");
            Assert.True(phone.WaitFor(() => Container.NotifAdapter.GetLastNotification()?.MessageObject.Text == "Banner two"));
            phone.Tap(300, 20);
            Assert.True(phone.WaitFor(() => !Container.NotifAdapter.Notifications.Any(n => n.MessageObject.Text == "Banner two")));
            Assert.True(StartedPhone.AtHome());
        }

        [Fact]
        public void TapOnTheClockLaunchesTheAppChosenForIt()
        {
            // A "package|label" line makes the app listed among the installed ones.
            System.IO.File.AppendAllText(System.IO.Path.Combine(Device.DataDir, "apps.txt"), "com.example.g1weather|Weather G1\n");
            ChooseSetting("tap_on_clock", "other_app");
            try
            {
                WaitShows(Container.Type.GetOneAppScreen);
                TapItem("Weather G1");
                WaitShows(Container.Type.SettingsDetail);
                Home();
                TapHome("rectClock");
                Assert.True(Logs("[phone] would open another app: Intent { act=android.intent.action.MAIN") && log.Any(l => l.Contains("com.example.g1weather")), string.Join("\n", log));
            }
            finally
            {
                RestoreSetting("tap_on_clock", 0);
            }
        }

        [Fact]
        public void TwentyFourHourTimeFormatShowsOnTheHomeClock()
        {
            ChooseSetting("time_format", "time_24");
            try
            {
                Home();
                var home = Container.SelectedSmall;
                string Field(string name) => (string)home.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(home);
                // H gives no leading zero, as in 9:05. The previous minute is accepted, since the
                // clock may have been set just before the minute changed.
                Assert.Contains(Field("sClock"), new[] { DateTime.Now.ToString("H:mm"), DateTime.Now.AddMinutes(-1).ToString("H:mm") });
                Assert.Equal(Operations.GetDate(), Field("sDate"));
            }
            finally
            {
                // Index 1 is the started phone's time format.
                RestoreSetting("time_format", 1);
            }
        }

        [Fact]
        public void OwnPhotoChosenInTheGalleryBecomesTheBackground()
        {
            string photo = System.IO.Path.Combine(Device.Folder("sdcard/DCIM/Camera"), "g1_theme.jpg");
            using (var file = System.IO.File.Create(photo))
                Android.Graphics.Bitmap.CreateBitmap(64, 48, Android.Graphics.Bitmap.Config.Argb8888).Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 90, file);
            var values = new Android.Content.ContentValues();
            values.Put("_data", photo);
            // Registering its path in MediaStore is what lists it in the gallery.
            Android.Content.ContentResolver.Instance.Insert(Android.Provider.MediaStore.Images.Media.ExternalContentUri, values);

            ChooseSetting("color_theme", "theme_custom");
            try
            {
                WaitShows(Container.Type.Gallery);
                var rects = (List<Rectangle>)typeof(RalreNor.Screens.Big.GalleryScreen).GetField("photoRectangles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Container.SelectedBig);
                // Waits until this photo is first and its tiles are laid out, since the tap uses
                // the first tile's centre.
                Assert.True(phone.WaitFor(() => Container.GalAdapter.GalleryItems.FirstOrDefault()?.ImageURI == photo && rects.Count > 0));
                phone.WaitFor(() => false, 500);
                phone.Tap(rects[0].Center.X, rects[0].Center.Y);
                WaitShows(Container.Type.SettingsDetail);
                Assert.True(phone.WaitFor(() => Engine.BGImage.BackgroundImage != null && !Engine.BGImage.IsImageLoading));
                Assert.Equal(Engine.ThemeType.CustomBackground, Engine.Theme);
            }
            finally
            {
                ChooseSetting("color_theme", "dark");
            }
        }

        [Fact]
        public void ChosenLanguageIsSavedAndTheAppRestarts()
        {
            Home();
            // A language other than the phone's culture, so choosing it is a change.
            string language = Engine.Lang.Languages.First(l => !l.Codes.Contains(Engine.Lang.GetSelectedPhoneCulture3Chars())).LanguageLabel;
            var kill = Host.KillProcess;
            bool killed = false;
            try
            {
                Host.KillProcess = () => killed = true; // the restart: Android starts the app again
                ChooseSetting("language", language, true);
                TapDialogButton("language", "btnPosLeft");
                // The language's first code is what gets stored.
                Assert.Equal(Engine.Lang.Languages.First(l => l.LanguageLabel == language).Codes[0], IsoStorage.Load("Language_SettingsAdapter2"));
                // The killed process is followed by a fresh start of Activity1.
                Assert.True(killed && Logs("[activity] start Intent { act= cmp=RalreNor.Activity1"), string.Join("\n", log));
            }
            finally
            {
                Host.KillProcess = kill;
                IsoStorage.Remove("Language_SettingsAdapter2");
                var item = Container.SetAdapter.Items.First(i => i.Title == "language");
                // Restored to English by its index in the setting's list.
                RestoreSetting("language", item.Items.FindIndex(i => i.LanguageLabelItem == "english"));
            }
        }

        [Fact]
        public void SettingsAskForThePasswordOnceItIsSet()
        {
            ChooseSetting("password_protect", "yes");
            try
            {
                WaitShows(Container.Type.SmallSetNewPassword);
                // The letter row is 93 below keyPos. x 160 and 266 are the middle and right
                // columns.
                float letters = KeyPad.keyPos + 93;
                phone.Tap(160, letters); // a
                phone.Tap(266, letters); // d
                // The same 1.2 s pause comes before each tap of the confirm key.
                phone.WaitFor(() => false, 1200);
                phone.Tap(53, KeyPad.keyPos + 30);
                WaitShows(Container.Type.Settings);
                Assert.True(Logs("[toast] " + Engine.Lang.Get("password_was_set")));

                Home();
                phone.Tap(160, KeyPad.keyPos + 30);
                WaitShows(Container.Type.MainMenu);
                TapItem(Engine.Lang.Get("settings"));
                WaitShows(Container.Type.SmallTestPassword);
                // "a" alone is wrong: a toast shows and the password screen stays.
                phone.Tap(160, letters);
                phone.WaitFor(() => false, 1200);
                phone.Tap(53, KeyPad.keyPos + 30);
                Assert.True(phone.WaitFor(() => Logs("[toast] " + Engine.Lang.Get("password_wrong"))));
                Assert.True(Shows(Container.Type.SmallTestPassword));
                phone.Tap(160, letters);
                phone.Tap(266, letters);
                phone.WaitFor(() => false, 1200);
                phone.Tap(53, KeyPad.keyPos + 30);
                WaitShows(Container.Type.Settings);
            }
            finally
            {
                RestoreSetting("password_protect", 1);
                // The stored password is removed too, or settings would still ask for it.
                IsoStorage.Remove("settings_password_string");
            }
        }

        [Fact]
        public void ClockIsReadAloudAtOnceOrNeverAsChosen()
        {
            ChooseSetting("read_items", "read_immediately");
            try
            {
                Home();
                // Cleared, so speech from earlier taps does not count.
                lock (log) log.Clear();
                TapHome("rectClock");
                Assert.True(Logs("[speech] says: "));

                ChooseSetting("read_items", "no");
                Home();
                lock (log) log.Clear();
                // An 800 ms hold would read the clock aloud under the other settings, so silence
                // here comes from "no".
                TapHome("rectClock", 800);
                Assert.False(Logs("[speech] says: "));
            }
            finally
            {
                RestoreSetting("read_items", 1);
            }
        }

        [Fact]
        public void StartPreloadsTheListsAndKeepsAServiceInTheForeground()
        {
            Home();
            string deviceLog = System.IO.File.ReadAllText(System.IO.Path.Combine(Device.DataDir, "device.log"));
            Assert.Contains("[service] KeepAliveService runs in the foreground", deviceLog);
            // The call list and both message lists must be loaded without opening their screens.
            Assert.True(phone.WaitFor(() => Container.CallAdapter.AllCallsList != null && Container.MsgAdapter.InboxList != null && Container.MsgAdapter.SentList != null));
        }

        [Fact]
        public void FirstStartAsksForTheDataPermissions()
        {
            Home();
            string deviceLog = System.IO.File.ReadAllText(System.IO.Path.Combine(Device.DataDir, "device.log"));
            foreach (var permission in new[] { "READ_CONTACTS", "READ_CALL_LOG", "READ_SMS", "SEND_SMS", "RECEIVE_SMS", "WRITE_EXTERNAL_STORAGE" })
                Assert.Contains("android.permission." + permission + "=Granted", deviceLog);
            Assert.True(RalreNor.AndroidHelpers.PermissionHelper.HasAllIntroPermissions());
        }

        [Fact]
        public void HomeKeyGoesHomeOpensTheMenuThereAndBackToSystemAsksForALauncher()
        {
            Home();
            phone.Tap(160, KeyPad.keyPos + 30);
            WaitShows(Container.Type.MainMenu);
            HomeIntent();
            Assert.True(phone.WaitFor(StartedPhone.AtHome));
            // HOME while already at home opens the menu.
            HomeIntent();
            WaitShows(Container.Type.MainMenu);

            TapItem(Engine.Lang.Get("settings"));
            WaitShows(Container.Type.Settings);
            TapItem(Engine.Lang.Get("back_to_system"));
            // "Back to system" lets Android ask for a launcher, and FakeHomeActivity is left
            // disabled.
            Assert.True(phone.WaitFor(() => Logs("[phone] Android asks which home screen to use: RalreNor.Activity1, RalreNor.FakeHomeActivity")), string.Join("\n", log));
            Assert.Equal(Android.Content.PM.ComponentEnabledState.Disabled, Android.Content.PM.PackageManager.Instance.GetComponentEnabledSetting(
                new Android.Content.ComponentName(Device.PackageName, "RalreNor.FakeHomeActivity")));
        }
    }
}
