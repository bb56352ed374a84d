/*
 * Gathers facts about the phone and the app from Android system services, build properties and the
 * Engine's state, and turns them into strings or objects for licensing, logs, analytics and
 * support. ReturnDeviceInfoObject and GenerateDeviceInfo reuse the smaller getters such as
 * GetImei, GetSilverGoldInfo and GetInstallTime. The market, dislike and log actions first report
 * an analytics event through GAService, then start an activity on the game's Activity. The two
 * e-mail actions share CreateSupportEmail. The SOS helpers return only the localized help text
 * when no location is known.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Android.Util;
using RalreNor.AndroidHelpers.Listeners.GPS;
using RalreNor.AndroidHelpers.Services;
using RalreNor.Helpers;

namespace RalreNor.AndroidHelpers
{
    /// <summary>
    /// What the app asks the phone: identity and capabilities of the device, the app's installation,
    /// system apps and market/e-mail intents, texts for logs and SOS messages.
    /// </summary>
    public static class AndroidPhoneUtils
    {
        /// <summary>
        /// Sole recipient of every support e-mail built by CreateSupportEmail.
        /// </summary>
        private const string SUPPORT_EMAIL = "info@launcher.example";

        #region Device

        public static string GetImei()
        {
            TelephonyManager tm = (TelephonyManager)Application.Context.GetSystemService(Context.TelephonyService);
            // The Imei property exists from API 26 on; older systems only offer DeviceId, which is
            // read instead.
            if ((int)Build.VERSION.SdkInt >= 26)
                return tm.Imei;
            return tm.DeviceId;
        }

        /// <summary>
        /// Number derived from the IMEI, the base of the offline licence code.
        /// </summary>
        public static long HashIMEI(string imei)
        {
            long hash = 17;
            // Multiply-by-31 rolling hash over the characters, left to wrap on overflow; e.g. "1"
            // gives 17*31+49 = 576.
            foreach (char c in imei)
                hash = unchecked(hash * 31 + c);
            // Clearing the sign bit keeps the result non-negative even after the products wrapped.
            return hash & long.MaxValue;
        }

        /// <summary>
        /// Twelve-digit number derived from the (reworked) IMEI hash; the licence code is its first six digits.
        /// </summary>
        public static long HashCodeToNumber(string code)
        {
            long number = 0;
            // The remainder keeps number below 900000000000, so number*131 stays far inside the
            // long range. Adding 100000000000 at the end moves every result into
            // 100000000000..999999999999, always twelve digits; e.g. "1" gives 49 and then
            // 100000000049.
            foreach (char c in code)
                number = (number * 131 + c) % 900000000000L;
            return number + 100000000000L;
        }

        public static DateTime GetInstallTime()
        {
            PackageInfo info = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0);
            // FirstInstallTime is in milliseconds since the Unix epoch; dividing by 1000d keeps
            // the fraction for the seconds-based converter.
            return Operations.UnixTimeStampToDateTime(info.FirstInstallTime / 1000d);
        }

        public static DateTime GetBuildDate()
        {
            // Uses the last write time of the app's assembly file as the build date.
            return System.IO.File.GetLastWriteTime(typeof(AndroidPhoneUtils).Assembly.Location);
        }

        public static string GetSilverGoldInfo()
        {
            // The Gold edition wins. Otherwise the current state tells an expired Silver (state
            // Silver) from a running trial.
            if (Engine.AppEdition == Engine.AppEditionType.Gold)
                return "Gold";
            return Engine.AppCurrentState == Engine.AppEditionType.Silver ? "Silver expired" : "Silver trial";
        }

        public static bool HasCameraFlash()
        {
            return Application.Context.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFlash);
        }

        public static bool IsNetworkAvailable()
        {
            ConnectivityManager cm = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            NetworkInfo network = cm.ActiveNetworkInfo;
            return network != null && network.IsConnected;
        }

        public static bool IsMultipartSMSSupported()
        {
            // Before Lollipop support is assumed. From Lollipop on the carrier config decides,
            // with true when the carrier sets no value.
            return Build.VERSION.SdkInt < BuildVersionCodes.Lollipop
                || SmsManager.Default.CarrierConfigValues.GetBoolean(SmsManager.MmsConfigMultipartSmsEnabled, true);
        }

        public static bool IsSMSDeliverySupported()
        {
            // Same rule as IsMultipartSMSSupported, for delivery reports.
            return Build.VERSION.SdkInt < BuildVersionCodes.Lollipop
                || SmsManager.Default.CarrierConfigValues.GetBoolean(SmsManager.MmsConfigSmsDeliveryReportEnabled, true);
        }

        /// <summary>
        /// A tablet has a screen diagonal of 7 inches or more.
        /// </summary>
        public static bool IsTabletDevice(Activity activity, Context context)
        {
            DisplayMetrics metrics = new DisplayMetrics();
            activity.WindowManager.DefaultDisplay.GetMetrics(metrics);
            // Pixels divided by dots per inch give inches per side; e.g. 1080x1920 at 480 dpi is
            // 2.25 x 4 in, a diagonal of about 4.6 in, so no tablet.
            double width = metrics.WidthPixels / metrics.Xdpi;
            double height = metrics.HeightPixels / metrics.Ydpi;
            return Math.Sqrt(width * width + height * height) >= 7;
        }

        public static Licence.Device ReturnDeviceInfoObject()
        {
            // APP_VERSION must look like "name (code)": e.g. "2.5 (250)" splits into "2.5" and
            // "250", and the latter is parsed as the version code. Without the parenthesised part
            // version[1] does not exist and the call throws.
            string[] version = Activity1.APP_VERSION.Split(new[] { " (", ")" }, StringSplitOptions.RemoveEmptyEntries);
            // Float divisor, so the byte counts below become megabytes with fractions. TotalMemory
            // is the managed heap in use without forcing a collection, and MaxMemory is the memory
            // the GC may use.
            const float MB = 1024 * 1024;

            return new Licence.Device
            {
                IMEI = GetImei(),
                AppVersionName = version[0],
                AppVersionCode = Convert.ToInt32(version[1], CultureInfo.InvariantCulture),
                SilverGoldInfo = GetSilverGoldInfo(),
                LicenceActivationTime = DateTime.Now,
                OSVersion = Build.VERSION.Release,
                OSAPILevel = ((int)Build.VERSION.SdkInt).ToString(CultureInfo.InvariantCulture),
                DeviceName = Build.Manufacturer + " " + Build.Model,
                ProductName = Build.Product,
                UICulture = Engine.Lang.GetSelectedPhoneCulture3Chars(),
                IsTablet = Engine.IsTablet,
                ScreenSizeX = Engine.ScreenSize.X,
                ScreenSizeY = Engine.ScreenSize.Y,
                EngineScale = Engine.Scale,
                AvailableProcessors = System.Environment.ProcessorCount,
                TotalMemory = GC.GetTotalMemory(false) / MB,
                MaxMemory = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / MB,
                InstallationTime = GetInstallTime(),
            };
        }

        #endregion

        #region Logs

        public static string GenerateDeviceInfo()
        {
            StringBuilder sb = new StringBuilder();
            // Five lines: version and edition, device, Android version, screen and UI culture.
            // This text is the body of every support e-mail.
            sb.AppendLine("RalreNor " + Engine.Version + " " + GetSilverGoldInfo());
            sb.AppendLine("Device: " + Build.Manufacturer + " " + Build.Model + " (" + Build.Product + ")");
            sb.AppendLine("Android: " + Build.VERSION.Release + " (API " + (int)Build.VERSION.SdkInt + ")");
            sb.AppendLine("Screen: " + Engine.ScreenSize.X + "x" + Engine.ScreenSize.Y + ", scale " + Engine.Scale.ToString(CultureInfo.InvariantCulture) + (Engine.IsTablet ? ", tablet" : ""));
            sb.AppendLine("Culture: " + CultureInfo.CurrentUICulture.Name);
            return sb.ToString();
        }

        public static string GenerateExceptionInfo(Exception e, int errorNumber, bool softException)
        {
            // Header "Error N (handled|crash), timestamp" in invariant culture, then on the next
            // line the exception's full ToString, with inner exceptions and stack trace.
            return "Error " + errorNumber + (softException ? " (handled)" : " (crash)") + ", "
                + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + System.Environment.NewLine + e;
        }

        /// <summary>
        /// One line for analytics: exception type, message and the place it was thrown.
        /// </summary>
        public static string GenerateShortExceptionInfo(Exception e)
        {
            // Only the topmost stack frame is kept. An exception that was never thrown has a null
            // StackTrace and gets no place part.
            string place = e.StackTrace == null ? "" : " " + e.StackTrace.Split('\n')[0].Trim();
            return e.GetType().Name + ": " + e.Message + place;
        }

        #endregion

        #region System apps, market and e-mail

        public static void OpenSystemCameraApp()
        {
            Microsoft.Xna.Framework.Game.Activity.StartActivity(new Intent(MediaStore.IntentActionStillImageCamera));
        }

        public static void OpenSystemGalleryApp()
        {
            Microsoft.Xna.Framework.Game.Activity.StartActivity(new Intent(Intent.ActionMain).AddCategory(Intent.CategoryAppGallery));
        }

        public static void OpenSystemAlarmApp()
        {
            Microsoft.Xna.Framework.Game.Activity.StartActivity(new Intent(AlarmClock.ActionShowAlarms));
        }

        /// <summary>
        /// Starts the app again (language change, Gold activation): the activity is launched anew and this process ends.
        /// </summary>
        public static void RestartApplication(Activity activity)
        {
            // Relaunches the activity's own class; NewTask and ClearTop drop the activity stack
            // above it.
            Intent intent = new Intent(activity, activity.GetType());
            intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
            activity.StartActivity(intent);
            // The process is killed only after StartActivity has handed the intent to the system,
            // so the relaunched activity comes up in a new process with all static state reset.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        public static void TrackRateOnMarketplace(string label)
        {
            // Every rating, dislike and log-sending action is reported as a "rating" event,
            // labelled with the action and the edition text.
            GAService.GetGASInstance().Track_App_Event("rating", label, GetSilverGoldInfo());
        }

        public static void RateAppOnMarketplace(string source)
        {
            TrackRateOnMarketplace("Rate_" + source);
            Activity activity = Microsoft.Xna.Framework.Game.Activity;
            activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + activity.PackageName)));
        }

        /// <summary>
        /// Bug report: an e-mail to the authors with the device info.
        /// </summary>
        public static void PressedDislike(string source)
        {
            TrackRateOnMarketplace("Dislike_" + source);
            Microsoft.Xna.Framework.Game.Activity.StartActivity(CreateSupportEmail(Intent.ActionSend));
        }

        /// <summary>
        /// An e-mail to the authors with the log files attached.
        /// </summary>
        public static void PressedSendLogFiles(string source)
        {
            TrackRateOnMarketplace("SendLogs_" + source);
            // Each file in the logs folder becomes a file URI, cast to IParcelable, the element
            // type the stream extra needs.
            IList<IParcelable> files = FileOperations.GetFilesInFolder("logs")
                .Select(f => (IParcelable)Android.Net.Uri.FromFile(new Java.IO.File(f))).ToList();
            // ActionSendMultiple is needed for a list of attachments; ActionSend carries at most
            // one.
            Intent intent = CreateSupportEmail(Intent.ActionSendMultiple);
            intent.PutParcelableArrayListExtra(Intent.ExtraStream, files);
            Microsoft.Xna.Framework.Game.Activity.StartActivity(intent);
        }

        private static Intent CreateSupportEmail(string action)
        {
            Intent intent = new Intent(action);
            // The rfc822 type limits the chooser to e-mail apps. The subject carries the app
            // version, the body the device info.
            intent.SetType("message/rfc822");
            intent.PutExtra(Intent.ExtraEmail, new[] { SUPPORT_EMAIL });
            intent.PutExtra(Intent.ExtraSubject, "RalreNor " + Engine.Version);
            intent.PutExtra(Intent.ExtraText, GenerateDeviceInfo());
            return intent;
        }

        #endregion

        #region SOS

        /// <summary>
        /// SOS text with a Google Maps link to the location.
        /// </summary>
        public static string GetGoogleSosSmsString(Location location)
        {
            string help = Engine.Lang.Get("sos_help_me");
            if (location == null)
                return help;
            // Invariant culture keeps the decimal point in any UI language; e.g. latitude 48.1486
            // and longitude 17.1077 give q=48.148600,17.107700.
            return help + " https://maps.google.com/maps?q="
                + location.Latitude.ToString("0.000000", CultureInfo.InvariantCulture) + ","
                + location.Longitude.ToString("0.000000", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// SOS text with the GPS coordinates written out (N/S, E/W) and their accuracy.
        /// </summary>
        public static string GetRendatecSosSmsString(Location location)
        {
            string help = Engine.Lang.Get("sos_help_me");
            if (location == null)
                return help;
            // The sign is dropped and left to the reference from GPSFormatHelper; e.g. latitude
            // -33.8688 prints as 33.86880 after its reference. An accuracy of 12.7 m is cut to
            // "(+-12 m)".
            return help + " GPS: "
                + GPSFormatHelper.LatitudeRef(location.Latitude) + " " + Math.Abs(location.Latitude).ToString("0.00000", CultureInfo.InvariantCulture) + ", "
                + GPSFormatHelper.LongitudeRef(location.Longitude) + " " + Math.Abs(location.Longitude).ToString("0.00000", CultureInfo.InvariantCulture)
                + " (+-" + (int)location.Accuracy + " m)";
        }

        #endregion
    }
}
