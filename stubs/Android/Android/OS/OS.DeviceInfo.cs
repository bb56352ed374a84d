// Stand-in for the Xamarin.Android members that tell RalreNor's phone helpers about the device: Build.Product,
// the display metrics (device setting dpi, default 240), network connectivity (device setting network=yes|no; the
// connectivity service is added to the system services here),
// the carrier's SMS configuration (device settings sms_multipart, sms_delivery_reports) and the speech intent names.
using AndroidStandIn;

namespace Android.OS
{
    public static partial class Build
    {
        public static string Product => Device.Setting("product", Model);
    }
}

namespace Android.Util
{
    public partial class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Xdpi { get; set; }
        public float Ydpi { get; set; }
    }
}

namespace Android.Views
{
    public partial class Display
    {
        public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = Width;
            outMetrics.HeightPixels = Height;
            outMetrics.Xdpi = outMetrics.Ydpi = float.Parse(Device.Setting("dpi", "240"), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

namespace Android.Net
{
    public partial class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => true;
    }

    public partial class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>The network in use, or null when the device has none.</summary>
        public NetworkInfo ActiveNetworkInfo => Device.Setting("network", "yes") == "yes" ? new NetworkInfo() : null;
    }
}

namespace Android.Telephony
{
    public partial class SmsManager
    {
        public const string MmsConfigMultipartSmsEnabled = "enableMultipartSMS";
        public const string MmsConfigSmsDeliveryReportEnabled = "enableSMSDeliveryReports";

        public Android.OS.Bundle CarrierConfigValues
        {
            get
            {
                var b = new Android.OS.Bundle();
                b.Put(MmsConfigMultipartSmsEnabled, Device.Setting("sms_multipart", "yes") == "yes");
                b.Put(MmsConfigSmsDeliveryReportEnabled, Device.Setting("sms_delivery_reports", "yes") == "yes");
                return b;
            }
        }
    }
}

namespace Android.Speech
{
    public static partial class RecognizerIntent
    {
        public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
        public const string ExtraLanguageModel = "android.speech.extra.LANGUAGE_MODEL";
        public const string LanguageModelFreeForm = "free_form";
    }
}

namespace AndroidStandIn
{
    public static partial class SystemServices
    {
        static SystemServices() { services[Android.Content.Context.ConnectivityService] = new Android.Net.ConnectivityManager(); }
    }
}
