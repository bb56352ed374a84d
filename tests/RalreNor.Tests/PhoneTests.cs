// The jobs that join the app to the phone (permissions, calls, licence code, trial, billing, SOS text, camera,
// receivers, crash logs), through the app's own code as Activity1 and the screens call it. Each test is a new phone.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Graphics;
using Android.Locations;
using Android.Provider;
using Android.Widget;
using AndroidStandIn;
using RalreNor.AndroidHelpers;
using RalreNor.AndroidHelpers.Callbacks;
using RalreNor.AndroidHelpers.Receivers;
using RalreNor.AndroidHelpers.Services;
using RalreNor.DataLayer;
using RalreNor.DataLayer.ComparableItems;
using RalreNor.Helpers;
using Xamarin.InAppBilling;
using Xunit;
using Path = System.IO.Path;

namespace RalreNor.Tests
{
    /// <summary>
    /// Tests in the "Device" collection run one after another, because Device.DataDir and the app's
    /// static state are shared by all of them.
    /// </summary>
    [Collection("Device")]
    public class PhoneTests
    {
        // A new phone with these device settings, the app's activity created on it (not yet started).
        static Activity1 NewPhone(params string[] settings)
        {
            // A fresh folder per phone, so files, settings and the device database never carry
            // over from an earlier test.
            Device.DataDir = Directory.CreateTempSubdirectory("ralrenor-phone").FullName;
            File.WriteAllLines(Path.Combine(Device.DataDir, "device.ini"), settings);
            // Clears the settings held in this private static field, so a value saved on an
            // earlier phone is not seen by this one.
            typeof(IsolatedStorageSettings).GetField("applicationSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return new Activity1();
        }

        // InsertLicenceNumberScreen's code for the phone's IMEI
        static string LicenceCode()
        {
            // The hash digits are reversed, and when more than three remain, the third and fourth
            // are dropped. For example, "12345" becomes "54321" and then "541".
            string important = new string(AndroidPhoneUtils.HashIMEI(AndroidPhoneUtils.GetImei()).ToString().Reverse().ToArray());
            if (important.Length > 3)
                important = important.Remove(2, 2);
            // Substring(0, 6) throws when the number has fewer than six digits. The test below
            // expects exactly six.
            return AndroidPhoneUtils.HashCodeToNumber(important).ToString(CultureInfo.InvariantCulture).Substring(0, 6);
        }

        [Fact]
        public void OfflineLicenceCodeBelongsToThePhonesImei()
        {
            NewPhone("imei=355003090726824");
            string code = LicenceCode();
            Assert.Matches("^[0-9]{6}$", code);
            Assert.Equal(code, LicenceCode());

            NewPhone("imei=355003090726825");
            Assert.NotEqual(code, LicenceCode());

            // A phone with no imei setting: working out the code must fail rather than give a
            // code.
            NewPhone();
            Assert.ThrowsAny<Exception>(() => LicenceCode());
        }

        [Fact]
        public void TrialDaysAreCountedFromTheFirstInstallation()
        {
            NewPhone();
            // The installation is dated ten days back, while the saved SilverEdition date is
            // today. A count of 10 shows the days come from the install date.
            Packages.Install(DateTimeOffset.Now.AddDays(-10));
            DateTime today = Operations.GetCorrectNow();
            IsoStorage.Save("SilverEdition_FirstDialogShown", "true");
            IsoStorage.Save("SilverEdition_Year", today.Year.ToString(CultureInfo.InvariantCulture));
            IsoStorage.Save("SilverEdition_Month", today.Month.ToString(CultureInfo.InvariantCulture));
            IsoStorage.Save("SilverEdition_Day", today.Day.ToString(CultureInfo.InvariantCulture));

            SilverEditionHelper.LoadApplicationState();

            Assert.Equal(10, SilverEditionHelper.GetDaysCount());
            Assert.Equal(Engine.AppEditionType.Silver, Engine.AppCurrentState);
        }

        [Fact]
        public void ContactsStayUnloadedWithoutTheContactsPermission()
        {
            var phone = NewPhone("deny_permissions=android.permission.READ_CONTACTS");
            File.WriteAllText(Path.Combine(Device.DataDir, "contacts.txt"), "Mom|+421905123456\n");
            PermissionHelper.RequestContactsPermission();
            var contacts = new ContactsAdapter(phone);
            contacts.FillContactsFromPhone();

            Assert.False(PermissionHelper.HasPermission(PermissionHelper.RequestID.Contacts));
            Assert.Null(contacts.ContactList);

            phone = NewPhone();
            File.WriteAllText(Path.Combine(Device.DataDir, "contacts.txt"), "Mom|+421905123456\n");
            PermissionHelper.RequestContactsPermission();
            contacts = new ContactsAdapter(phone);
            contacts.FillContactsFromPhone();

            Assert.Contains(contacts.ContactList, c => c.DisplayName == "Mom");
        }

        [Fact]
        public void GoldIsUnlockedOnlyByAPurchase()
        {
            NewPhone();
            int unlocked = 0;
            InappHelper.ProductPurchaseCompleted = () => unlocked++;
            Engine.AppEdition = Engine.AppEditionType.Silver;
            // The billing connection is static. It is dropped first so OnResume starts without
            // one.
            InappHelper.DestroyServiceConnection();
            try
            {
                InappHelper.OnResume();
                InappHelper.MakeInappPurchase();
                // No purchase is recorded yet, so asking to buy must not unlock gold on its own.
                Assert.Equal(0, unlocked);

                // bought with the same Google account elsewhere: found when the app comes back
                InAppBillingHandler.SetPurchased("gold_edition", true);
                InappHelper.OnResume();
                Assert.Equal(1, unlocked);
            }
            finally
            {
                // The purchase flag and the callback are static. They are reset even when an
                // assert fails, or later tests would start as gold.
                InAppBillingHandler.SetPurchased("gold_edition", false);
                InappHelper.DestroyServiceConnection();
                InappHelper.ProductPurchaseCompleted = null;
            }
        }

        [Fact]
        public void SosMessageLinksToTheLocationOnAMap()
        {
            NewPhone();
            // Fonts and Lang are static and created only once for all tests. Lang supplies the
            // text of the SOS message.
            Engine.Fonts ??= new RalreNor.Helpers.FontHelpers.FontHelper(new Microsoft.Xna.Framework.Content.ContentManager(new Microsoft.Xna.Framework.GameServiceContainer()));
            Engine.Lang ??= new LanguageHelper();
            var location = new Location("gps") { Latitude = 48.1486, Longitude = 17.1077 };

            // Coordinates are written with six decimals and a dot: 48.1486 gives "48.148600". A
            // null location gives the text alone, with no link.
            Assert.Equal(Engine.Lang.Get("sos_help_me") + " https://maps.google.com/maps?q=48.148600,17.107700",
                AndroidPhoneUtils.GetGoogleSosSmsString(location));
            Assert.Equal(Engine.Lang.Get("sos_help_me"), AndroidPhoneUtils.GetGoogleSosSmsString(null));
        }

        [Fact]
        public void CallStartsTheDialerUnlessTheNumberIsHidden()
        {
            NewPhone();
            var started = new List<Intent>();
            // StartActivity is swapped for a recorder and restored in finally, so other tests
            // still reach the real one.
            var host = Host.StartActivity;
            Host.StartActivity = (context, intent) => started.Add(intent);
            try
            {
                Assert.True(CallHelper.StartCall(new Contact { Number = "+421905123456" }));
                // A number of "-2" and an empty number both return false and start nothing. Only
                // the first call adds an intent.
                Assert.False(CallHelper.StartCall((object)new Call { ContactNumber = "-2" }));
                Assert.False(CallHelper.StartCall(""));
            }
            finally
            {
                Host.StartActivity = host;
            }

            var call = Assert.Single(started);
            // ACTION_CALL places the call directly; it does not only open the dialer with the
            // number.
            Assert.Equal("android.intent.action.CALL", call.Action);
            Assert.Equal("tel:+421905123456", call.Data.ToString());
        }

        [Fact]
        public void ScreenAndSmsReportReceiversListenWhileTheActivityLives()
        {
            NewPhone();
            int screenOff = 0;
            BroadReceivers.ScreenStateReceiver.SetEvents(() => screenOff++, null);

            BroadReceivers.OnCreate();
            Broadcasts.Send(new Intent(Intent.ActionScreenOff));
            // OnCreate registers the SMS report receivers next to the screen receiver. After
            // OnDestroy none of them stay registered.
            Assert.Equal(1, Broadcasts.RegisteredCount("SMS_SENT"));
            BroadReceivers.OnDestroy();
            // Sent after OnDestroy, so it must not reach the screen-off callback; the count stays
            // 1.
            Broadcasts.Send(new Intent(Intent.ActionScreenOff));

            Assert.Equal(1, screenOff);
            Assert.Equal(0, Broadcasts.RegisteredCount("SMS_DELIVERED"));
        }

        [Fact]
        public void PhotoIsSavedToDcimAndEntersTheMediaStore()
        {
            var phone = NewPhone("camera_sizes=1280x720,640x480");
            // Starts half visible, so the test can see it set back to 0 once the photo is taken.
            Activity1.CamBlackView = new RelativeLayout(phone) { Alpha = 0.5f };
            var holder = new CamSurfaceHolder();

            var size = holder.InitializeCameraPreview(320, 480);
            holder.StartPreview();
            holder.TakeAndSavePhoto();
            holder.StopCameraPreview();

            // The camera offers 1280x720 and 640x480. For a 320x480 view the 640-wide size is
            // expected.
            Assert.Equal(640, size.Width);
            var cursor = ContentResolver.Instance.Query(MediaStore.Images.Media.ExternalContentUri, new[] { "_data" }, null, null, null);
            Assert.True(cursor.MoveToFirst());
            string path = cursor.GetString(0);
            cursor.Close();
            Assert.StartsWith(Path.Combine(Device.DataDir, "sdcard", "DCIM", "Camera"), path);
            Assert.NotNull(BitmapFactory.DecodeFile(path));
            Assert.Equal(0, Activity1.CamBlackView.Alpha);
        }

        [Fact]
        public void ExceptionIsWrittenToALogFileAndReportedToAnalytics()
        {
            var phone = NewPhone();
            // Analytics hits are read back from the device log under the "analytics" tag.
            GAService.GetGASInstance().Initialize(phone);
            var hits = new List<string>();
            Action<string, string> logged = (tag, message) => { if (tag == "analytics") hits.Add(message); };
            // Device.Logged is static. The handler is removed in finally so it cannot collect
            // messages from later tests.
            Device.Logged += logged;
            try
            {
                ExceptionLogger.LogException(new InvalidOperationException("boom"));
            }
            finally
            {
                Device.Logged -= logged;
            }

            string log = File.ReadAllText(Path.Combine(Device.DataDir, "sdcard", "Android", "data", Device.PackageName, "files", "logs", "log_1_soft.txt"));
            Assert.Contains("InvalidOperationException: boom", log);
            Assert.Contains("Android: 6.0 (API 23)", log);
            Assert.Contains(hits, h => h.Contains("description=InvalidOperationException: boom") && h.Contains("fatal=0"));
        }
    }
}
