// The camera, gallery, flashlight, alarm and apps group of jobs (20-28, 51, 52) as a user does them on the started phone:
// taps on the game and on the camera's native buttons, swipes; alarms the phone fires and a boot it announces.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Provider;
using AndroidStandIn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using RalreNor.AndroidHelpers.Alarm;
using RalreNor.Helpers;
using RalreNor.Screens;
using RalreNor.Screens.Big;
using RalreNor.Screens.Big.MenuScreens;
using RalreNor.Screens.Big.Parts;
using RalreNor.Screens.Components;
using RalreNor.Screens.Components.ButtonItems;
using Xunit;

namespace RalreNor.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel and share the one StartedPhone fixture,
    /// so each test leaves the phone at home for the next.
    /// </summary>
    [Collection("Started phone")]
    public class MediaJobTests : PhoneJobTests
    {
        /// <summary>
        /// Only instance fields. The static alarmComponent needs BindingFlags.Static instead.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        public MediaJobTests(StartedPhone started) : base(started)
        {
            // Every test first waits up to 60 s for the activity to be shown.
            if (!Engine.IsActivityShown) phone.WaitFor(() => Engine.IsActivityShown, 60000);
        }

        /// <summary>
        /// GetType() is the runtime type, so a private field declared on a base class is not found.
        /// A wrong name throws on the null FieldInfo, and a wrong T throws on the cast.
        /// </summary>
        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, Private).GetValue(o);

        /// <summary>
        /// GetPosition is the item's top-left corner, so the offsets land the tap inside the item.
        /// </summary>
        void TapAt(AbsButtonItem item) => phone.Tap(item.GetPosition().X + 120, item.GetPosition().Y + 20);

        void Home() => phone.Home();

        void OpenFromMenu(string title, Container.Type type)
        {
            // Going home first makes the middle key open the main menu from a known state.
            Home();
            phone.Tap(160, KeyPad.keyPos + 30);
            WaitShows(Container.Type.MainMenu);
            TapItem(title);
            WaitShows(type);
        }

        /// <summary>
        /// Null when no box is up, so callers compare with ?.
        /// </summary>
        MessageObject Dialog() => Container.MsgBox.IsActive() ? Field<MessageObject>(Container.MsgBox, "item") : null;

        void TapDialog(string button)
        {
            // The condition never holds, so this is a fixed 500 ms pause before the button's
            // position is read.
            phone.WaitFor(() => false, 500);
            // The button is named by the box's field holding its top-left corner, e.g.
            // "btnPosLeft".
            var at = Field<Vector2>(Container.MsgBox, button);
            phone.Tap(at.X + 40, at.Y + 20);
        }

        /// <summary>A picture another app saved and put in the media store, taken and added at the given second.</summary>
        static string AddPhoto(string name, long addedSec)
        {
            // The picture is a 64×48 teal JPEG at quality 80, written to the file before its media
            // row exists.
            string file = Path.Combine(Device.Folder("sdcard/DCIM/G4"), name + ".jpg");
            using (var bitmap = new SkiaSharp.SKBitmap(64, 48))
            using (var stream = File.Create(file))
            {
                bitmap.Erase(SkiaSharp.SKColors.Teal);
                bitmap.Encode(stream, SkiaSharp.SKEncodedImageFormat.Jpeg, 80);
            }
            var values = new ContentValues();
            values.Put("_data", file);
            values.Put("date_added", addedSec);
            // date_added is in seconds and datetaken in milliseconds, so 5 s becomes 5000.
            values.Put("datetaken", addedSec * 1000);
            ContentResolver.Instance.Insert(MediaStore.Images.Media.ExternalContentUri, values);
            return file;
        }

        static bool InMediaStore(string file)
        {
            // Exact match on the stored path. The cursor is closed before the result is returned.
            var c = ContentResolver.Instance.Query(MediaStore.Images.Media.ExternalContentUri, null, "_data = ?", new[] { file }, null);
            bool found = c.MoveToNext();
            c.Close();
            return found;
        }

        /// <summary>Opens the gallery from the menu and taps the photo of that file.</summary>
        void OpenPhoto(string file)
        {
            OpenFromMenu(GalleryScreen.GetGalleryTitle(), Container.Type.Gallery);
            int i = -1;
            // The index is kept in i for the tap. The wait also covers the rectangles, which can
            // lag behind the items, so i must already have a rectangle.
            Assert.True(phone.WaitFor(() => (i = Container.GalAdapter.GalleryItems.ToArray().ToList().FindIndex(g => g.ImageURI == file)) >= 0
                && Field<List<Rectangle>>(Container.SelectedBig, "photoRectangles").Count > i), file + " not in the gallery");
            var rect = Field<List<Rectangle>>(Container.SelectedBig, "photoRectangles")[i];
            var scroll = Field<KineticScroll>(Container.SelectedBig, "kinScroll");
            // The rectangle is shifted by the scroller's PlanMovement so the tap hits where the
            // photo is drawn.
            phone.Tap(rect.Center.X, rect.Center.Y + scroll.PlanMovement);
            WaitShows(Container.Type.PhotoDetail);
            phone.WaitFor(() => false, 1000); // the slide from the gallery
        }

        /// <summary>
        /// Null when the primary photo has no gallery item.
        /// </summary>
        static string PhotoShown() => Field<PhotoItem>(Container.SelectedBig, "primaryPhoto").GalItem?.ImageURI;

        /// <summary>
        /// Each swipe takes the next id, so no swipe reuses an earlier touch.
        /// </summary>
        int touchId = 4000;

        void Swipe(float fromX, float toX, float y)
        {
            int id = ++touchId;
            // Press, one move at the midpoint, then release. From 260 to 60 the move is at 160.
            foreach (var (state, x) in new[] { (TouchLocationState.Pressed, fromX), (TouchLocationState.Moved, (fromX + toX) / 2), (TouchLocationState.Released, toX) })
            {
                // Positions are in base coordinates, and the view takes them scaled by
                // Engine.Scale.
                MonoGameAndroidGameView.Touch(id, state, new Vector2(x, y) * Engine.Scale);
                phone.WaitFor(() => false, 60);
            }
        }

        // a key of the keypad (column 0-2, row 0-3) and the green key above it
        void Key(int col, int row) => phone.Tap(55 + col * 106, KeyPad.keyPos + 94 + row * 63, 100);
        /// <summary>
        /// '1'–'9' map to index c-'1' laid out three per row, and '0' is the middle of the bottom
        /// row. '5' → index 4 → column 1, row 1.
        /// </summary>
        void Digits(string digits) { foreach (char c in digits) Key(c == '0' ? 1 : (c - '1') % 3, c == '0' ? 3 : (c - '1') / 3); }
        void Green() => phone.Tap(55, KeyPad.keyPos + 30);

        /// <summary>
        /// Hour and minute are compared as unpadded strings ("7", not "07"). With no match the
        /// default is returned, whose Intent is null, and that is what callers test.
        /// </summary>
        static (long At, Android.App.PendingIntent Intent) Armed(int id, int hour, int minute) => Alarms.Pending.FirstOrDefault(p => p.Intent.RequestCode == id
            && p.Intent.Intent.GetStringExtra("timeHour") == hour.ToString() && p.Intent.Intent.GetStringExtra("timeMinute") == minute.ToString());

        void TypeAlarm(string time)
        {
            // The first item of the alarm screen opens the time editor. The digits are HHmm and
            // green confirms.
            TapAt(Field<List<SmallButtonItem>>(Container.SelectedBig, "items")[0]);
            WaitShows(Container.Type.SmallEditAlarm);
            Digits(time);
            Green();
            WaitShows(Container.Type.AlarmClock);
        }

        /// <summary>A daily alarm three hours from now, armed as the alarm screen arms it.</summary>
        static (int Hour, int Minute) ArmAlarm()
        {
            // Only hour and minute are returned. Past midnight the hour wraps, so 22:15 gives
            // 1:15.
            var at = DateTime.Now.AddHours(3);
            AlarmManagerHelper.SetAlarmParamsToStorage(at.Hour, at.Minute);
            AlarmManagerHelper.StartAlarm(Android.App.Application.Context);
            return (at.Hour, at.Minute);
        }

        /// <summary>The phone's clock passes the alarm: it fires, AlarmService starts the app, the dialog rings.</summary>
        void Ring((int Hour, int Minute) alarm)
        {
            Home(); // the home screen arms an alarm it finds newly set again
            phone.WaitFor(() => false, 500);
            Assert.True(phone.WaitFor(() => Armed(0, alarm.Hour, alarm.Minute).Intent != null), "alarm not armed");
            // Two days ahead covers an alarm set for today or for tomorrow.
            Alarms.FireDue(DateTimeOffset.UtcNow.AddDays(2).ToUnixTimeMilliseconds());
            // The crash text is added to the message so a failed start shows why.
            Assert.True(phone.WaitFor(() => Dialog()?.Title == Engine.Lang.Get("alarm")), "not ringing; " + Dialog()?.Title + phone.Phone.Crash);
        }

        [Fact]
        public void ShutterButtonOverThePreviewSavesThePhotoToDcimAndTheMediaStore()
        {
            string folder = Device.Folder("sdcard/DCIM/Camera");
            // Files already there are kept so the new photo is found by difference.
            var before = Directory.GetFiles(folder, "IMG_*.jpg").ToList();
            OpenFromMenu(Engine.Lang.Get("camera"), Container.Type.Camera);
            Assert.True(phone.WaitFor(() => Activity1.CamButtonLayout.Visibility == Android.Views.ViewStates.Visible), "no shutter button");

            // the native buttons are where the screen's paddings put them
            (float X, float Y) Centre(Android.Views.View layout) => ((layout.Padding.Left + Device.ScreenSize.Width - layout.Padding.Right) / 2f / Engine.Scale,
                (layout.Padding.Top + Device.ScreenSize.Height - layout.Padding.Bottom) / 2f / Engine.Scale);
            // Centre is the middle of the area inside the paddings, in base units. Width 720 with
            // left padding 40, right 0 and scale 2 gives (40+720)/2/2 = 190.
            var flash = Centre(Activity1.CamFlashLayout);
            phone.Tap(flash.X, flash.Y);
            // The expectation comes from the stored state after the tap, so the test holds whether
            // the toggle turned the flash on or off.
            bool flashOn = IsoStorage.Load("camera_flash_on") == "true";
            WaitLogs("[camera] flash " + (flashOn ? "on" : "off"));
            var preview = Centre(Activity1.CamRelLayout);
            phone.Tap(preview.X, preview.Y);                    // a tap on the preview focuses
            WaitLogs("[camera] focus");
            var shutter = Centre(Activity1.CamButtonLayout);
            phone.Tap(shutter.X, shutter.Y);

            WaitLogs("[camera] picture taken");
            // The log line ends in " with flash" exactly when the flash is on.
            Assert.Equal(flashOn, LastLog("[camera] picture taken").EndsWith(" with flash"));
            string photo = null;
            Assert.True(phone.WaitFor(() => (photo = Directory.GetFiles(folder, "IMG_*.jpg").Except(before).FirstOrDefault()) != null), "no photo saved");
            Assert.True(phone.WaitFor(() => InMediaStore(photo)), "photo not in the media store");
            // The gallery is told to reload after the new photo.
            Assert.True(Container.GalAdapter.RefreshAdapter);
            Home();
        }

        [Fact]
        public void GalleryOpensAMediaStorePhotoAndSwipesToTheNextAndBack()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The older photo is added one second earlier, so it is the one after the newer.
            string older = AddPhoto("G4_21_older", now - 1), newer = AddPhoto("G4_21_newer", now);
            OpenPhoto(newer);
            Assert.True(phone.WaitFor(() => PhotoShown() == newer));

            Swipe(260, 60, 200);
            Assert.True(phone.WaitFor(() => PhotoShown() == older), "next photo not shown: " + PhotoShown() + " of " + string.Join(", ", Container.GalAdapter.GalleryItems.Select(g => Path.GetFileName(g.ImageURI))));
            Swipe(60, 260, 200);
            Assert.True(phone.WaitFor(() => PhotoShown() == newer), "previous photo not shown");
            Home();
        }

        [Fact]
        public void ConfirmedDeleteRemovesThePhotoFileAndItsMediaRowAndShowsTheNext()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The kept photo is one second older, so it is shown once the newer one is gone.
            string next = AddPhoto("G4_22_keep", now - 1), doomed = AddPhoto("G4_22_delete", now);
            OpenPhoto(doomed);
            Assert.True(Engine.AllowDelete);
            // The first button asks for removal.
            TapAt(Field<List<AbsButtonItem>>(Container.SelectedBig, "items")[0]);
            Assert.True(phone.WaitFor(() => Dialog()?.Title == Engine.Lang.Get("photo_remove")), "no confirm dialog");
            // The left button confirms.
            TapDialog("btnPosLeft");

            Assert.True(phone.WaitFor(() => !File.Exists(doomed) && !InMediaStore(doomed)), "photo not deleted");
            Assert.True(phone.WaitFor(() => PhotoShown() == next), "next photo not shown");
            // The neighbouring photo's file and row must survive.
            Assert.True(File.Exists(next) && InMediaStore(next));
            Home();
        }

        [Fact]
        public void FlashlightLightsTheTorchOnOpeningAndTheToggleSwitchesItOff()
        {
            OpenFromMenu(Engine.Lang.Get("flashlight"), Container.Type.Flashlight);
            WaitLogs("[camera] flash torch");
            phone.Tap(126, Engine.GetBaseHeight() - 76 - 46 + 20);
            WaitLogs("[camera] flash off");
            Home();
        }

        [Fact]
        public void AlarmTypedOnTheKeypadIsArmedForAlarmServiceWithAToastAndTheHomeIcon()
        {
            var at = DateTime.Now.AddHours(3);
            try
            {
                OpenFromMenu(Engine.Lang.Get("alarm"), Container.Type.AlarmClock);
                // HHmm gives four digits, so 14:05 is typed as "1405".
                TypeAlarm(at.ToString("HHmm"));

                Assert.True(phone.WaitFor(() => Armed(0, at.Hour, at.Minute).Intent?.Intent.ComponentType == typeof(AlarmService)), "alarm not armed");
                // The set minute with seconds dropped, in local time: 14:05:37 → 14:05:00.
                long minute = new DateTimeOffset(at.Date.AddHours(at.Hour).AddMinutes(at.Minute)).ToUnixTimeMilliseconds();
                Assert.InRange(Armed(0, at.Hour, at.Minute).At, minute, minute + 1000); // at the set minute, not before it
                // The seconds are dropped, so the alarm is a little under three hours away and the
                // toast counts 2.
                WaitLogs("[toast] " + Engine.Lang.Get("alarm_will_ring") + " 2 ");

                // the hour stays in the day: 0 is read back as 0 (switched off and on, the alarm is 0:30 again), 25 is 23
                TypeAlarm("0030");
                // One tap switches the alarm off, and a second tap has to arm the same 0:30 again.
                var toggle = Field<ToggleButtonItem>(Container.SelectedBig, "toggle");
                TapAt(toggle);
                Assert.True(phone.WaitFor(() => Armed(0, 0, 30).Intent == null), "alarm not switched off");
                TapAt(toggle);
                Assert.True(phone.WaitFor(() => Armed(0, 0, 30).Intent != null), "0:30 not armed again");
                TypeAlarm("2500");
                // An hour of 25 is stored as 23.
                Assert.True(phone.WaitFor(() => Armed(0, 23, 0).Intent != null), "25 not armed as 23");
                Home();
                // CanClickOnDate is the home screen's alarm icon.
                Assert.True(Engine.CanClickOnDate, "no alarm icon on the home screen");
            }
            finally
            {
                // The stored alarm and the on-flag are cleared so later tests start with no alarm.
                AlarmManagerHelper.RemoveAlarmFromStorage();
                IsoStorage.Save("alarmclock_turnedon", "false");
            }
        }

        [Fact]
        public void AlarmSwitchedOffIsCancelledAndLeavesTheHomeScreen()
        {
            try
            {
                var alarm = ArmAlarm();
                // Marked on, so the screen opens with its toggle on.
                IsoStorage.Save("alarmclock_turnedon", "true");
                OpenFromMenu(Engine.Lang.Get("alarm"), Container.Type.AlarmClock);
                Assert.True(phone.WaitFor(() => Armed(0, alarm.Hour, alarm.Minute).Intent != null), "alarm not armed");
                TapAt(Field<ToggleButtonItem>(Container.SelectedBig, "toggle"));
                Assert.True(phone.WaitFor(() => Armed(0, alarm.Hour, alarm.Minute).Intent == null), "alarm still armed");
                // Switching off is stored as "false".
                Assert.Equal("false", IsoStorage.Load("alarmclock_turnedon"));
                Home();
                Assert.False(Engine.CanClickOnDate, "alarm icon still on the home screen");
            }
            finally { AlarmManagerHelper.RemoveAlarmFromStorage(); }
        }

        [Fact]
        public void SnoozeWhileTheAlarmRingsStopsTheSoundAndArmsItTenMinutesLater()
        {
            // alarmComponent is a static field, so Private would not find it.
            var component = typeof(Container).GetField("alarmComponent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var fadeInTime = component.GetType().GetField("fadeInTime", Private);
            try
            {
                var alarm = ArmAlarm();
                foreach (float fadeIn in new[] { 20000f, 400f }) // snoozed while the sound fades in, and after it has
                {
                    // Any snooze left by the previous round is dropped, so the POSTPONED_ID check
                    // only sees this round's.
                    AlarmManagerHelper.CancelPostponedAlarm(Android.App.Application.Context);
                    // Earlier lines are cleared so WaitLogs only matches this round.
                    lock (log) log.Clear();
                    // Set before ringing so the sound uses it.
                    fadeInTime.SetValue(component, fadeIn);
                    Ring(alarm);
                    WaitLogs("[sound] playing");
                    Assert.EndsWith("on Alarm (looping)", LastLog("[sound] playing"));
                    // The fade timer still runs after a 20 s fade-in but has finished a 0.4 s one.
                    Assert.True(phone.WaitFor(() => Field<System.Timers.Timer>(component, "asyncFadeTimer").Enabled == fadeIn > 1000), "fade-in");
                    // The right button snoozes.
                    TapDialog("btnPosRight");

                    // AddMinutes carries into the hour, so 9:55 → 10:05 and 23:55 → 0:05.
                    var snooze = DateTime.Today.AddHours(alarm.Hour).AddMinutes(alarm.Minute + 10);
                    Assert.True(phone.WaitFor(() => Armed(AlarmManagerHelper.POSTPONED_ID, snooze.Hour, snooze.Minute).Intent != null), "snooze not armed");
                    WaitLogs("[toast] " + Engine.Lang.Get("alarm_postponed"));
                    WaitLogs("[sound] stopped");
                    Assert.True(phone.WaitFor(() => Dialog()?.Title != Engine.Lang.Get("alarm")), "still ringing");
                    Home();
                }
            }
            finally
            {
                // The fade-in is left at 20000 ms, the first round's value, for later tests.
                fadeInTime.SetValue(component, 20000f);
                AlarmManagerHelper.CancelPostponedAlarm(Android.App.Application.Context);
                // The postponed time is kept in its own keys, so they are removed too.
                IsoStorage.Remove(AlarmManagerHelper.POSTPONED_KEY_HOUR);
                IsoStorage.Remove(AlarmManagerHelper.POSTPONED_KEY_MINUTE);
                AlarmManagerHelper.RemoveAlarmFromStorage();
            }
        }

        [Fact]
        public void FiredAlarmWakesThePhoneRearmsTheNextOneAndStopSilencesIt()
        {
            try
            {
                var alarm = ArmAlarm();
                Ring(alarm);
                WaitLogs("[power] wake lock AlarmService acquired");
                // A daily alarm is armed again for the same hour and minute after it fires.
                Assert.True(phone.WaitFor(() => Armed(0, alarm.Hour, alarm.Minute).Intent != null), "next alarm not armed");
                // The left button stops the ringing.
                TapDialog("btnPosLeft");
                WaitLogs("[sound] stopped");
                Assert.True(phone.WaitFor(() => Dialog()?.Title != Engine.Lang.Get("alarm")), "still ringing");
                Home();
            }
            finally { AlarmManagerHelper.RemoveAlarmFromStorage(); }
        }

        [Fact]
        public void BootCompletedReArmsTheStoredAlarm()
        {
            try
            {
                var alarm = ArmAlarm();
                Assert.True(phone.WaitFor(() => Armed(0, alarm.Hour, alarm.Minute).Intent != null), "alarm not armed");
                foreach (var p in Alarms.Pending) Alarms.Cancel(p.Intent); // a reboot forgets every alarm
                // Only the boot broadcast can bring the alarm back.
                Broadcasts.Send(new Intent(Intent.ActionBootCompleted));
                Assert.True(phone.WaitFor(() => Armed(0, alarm.Hour, alarm.Minute).Intent != null), "alarm not re-armed");
            }
            finally { AlarmManagerHelper.RemoveAlarmFromStorage(); }
        }

        /// <summary>The Apps screen's own button, once the favourites are loaded and the buttons placed under them.</summary>
        SmallButtonItem AppsButton(string name)
        {
            // startedLoadingItems is private to MenuScreen, so it is read through
            // typeof(MenuScreen) and not the runtime type.
            Assert.True(phone.WaitFor(() => !(bool)typeof(MenuScreen).GetField("startedLoadingItems", Private).GetValue(Container.SelectedBig)
                && Field<SmallButtonItem>(Container.SelectedBig, name) != null), "Apps not loaded");
            // An extra 500 ms for the buttons to be placed under the favourites.
            phone.WaitFor(() => false, 500);
            return Field<SmallButtonItem>(Container.SelectedBig, name);
        }

        static void InstallApps() // the phone's installed apps (the device folder's apps.txt)
        {
            string apps = Path.Combine(Device.DataDir, "apps.txt");
            // Each line is package|label. The lines are appended only when the radio app is
            // absent, so repeated runs add no duplicates.
            if (!File.Exists(apps) || !File.ReadAllText(apps).Contains("org.g4.radio"))
                File.AppendAllText(apps, "org.g4.radio|G4 Radio\norg.g4.notes|G4 Notes\n");
        }

        [Fact]
        public void AllAppsListsTheInstalledAppsAndATapStartsOne()
        {
            InstallApps();
            OpenFromMenu(Engine.Lang.Get("apps"), Container.Type.Apps);
            TapAt(AppsButton("allAppsItem"));
            WaitShows(Container.Type.AllApps);
            TapItem("G4 Radio");
            WaitLogs("[phone] would open another app: Intent { act=android.intent.action.MAIN pkg=org.g4.radio");
            Home();
        }

        [Fact]
        public void FavouriteAppAddedAndRemovedInTheEditorIsKeptInStorage()
        {
            InstallApps();
            IsoStorage.Remove("FAVapps");
            OpenFromMenu(Engine.Lang.Get("apps"), Container.Type.Apps);
            TapAt(AppsButton("editFavsItem"));
            WaitShows(Container.Type.AppsAddNew);
            TapItem("G4 Notes");
            phone.Tap(287, 33); // OK
            WaitShows(Container.Type.Apps);
            Assert.Contains("org.g4.notes", IsoStorage.Load("FAVapps"));
            TapItem("G4 Notes");
            WaitLogs("[phone] would open another app: Intent { act=android.intent.action.MAIN pkg=org.g4.notes");

            TapAt(AppsButton("editFavsItem"));
            WaitShows(Container.Type.AppsEdit);
            TapItem("G4 Notes");
            phone.Tap(287, 33);
            WaitShows(Container.Type.Apps);
            // A missing value counts as no favourites.
            Assert.DoesNotContain("org.g4.notes", IsoStorage.Load("FAVapps") ?? "");
            Home();
        }

        [Fact]
        public void SystemAlarmAppChosenInDefaultAppsOpensFromTheMenu()
        {
            try
            {
                OpenFromMenu(Engine.Lang.Get("settings"), Container.Type.Settings);
                TapItem(Engine.Lang.Get("default_apps"));
                WaitShows(Container.Type.DefaultAppsSettings);
                TapItem(Engine.Lang.Get("alarm"));
                WaitShows(Container.Type.SelectDefaultApp);
                TapItem(Engine.Lang.Get("system_app_short"));
                phone.Tap(287, 33); // OK
                WaitShows(Container.Type.DefaultAppsSettings);
                Assert.Equal("systemApp", IsoStorage.Load("DefaultApp_AlarmClock"));

                Home();
                // Opened by hand because the system alarm app opens outside the phone's screens
                // and there is no screen type to wait for.
                phone.Tap(160, KeyPad.keyPos + 30);
                WaitShows(Container.Type.MainMenu);
                TapItem(Engine.Lang.Get("alarm"));
                WaitLogs("[phone] would open another app: Intent { act=android.intent.action.SHOW_ALARMS");
            }
            finally
            {
                // Both the stored setting and the engine's copy go back to Koala, so the alarm
                // entry opens the own screen again.
                IsoStorage.Save("DefaultApp_AlarmClock", "koala");
                Engine.DefaultAppAlarmClock = Engine.DefaultAppType.Koala;
                Home();
            }
        }
    }
}
