/*
 * Receiver for MMS push delivery whose handler only writes a debug log line and takes no other
 * action on the intent.
 */
using Android.Content;
using Android.Util;

namespace RalreNor.AndroidHelpers.Receivers
{
    [BroadcastReceiver(Label = "MMS Receiver", Enabled = true)]
    public class MMS_Receiver : BroadcastReceiver
    {
        // ReSharper disable UnassignedReadonlyField
        const string IntentAction = "android.provider.Telephony.WAP_PUSH_DELIVER";
        // ReSharper restore UnassignedReadonlyField
        public override void OnReceive(Context context, Intent intent) {
            Log.Debug("SMSService", "MMS_Receiver OnReceive called");
        }
    }
}
