using Android.App;
using Android.Content;
using Android.Telephony;

namespace RalreNor.AndroidHelpers
{
    /// <summary>
    /// The signal strength shown in the status bar, as the SignalStrengthListener last heard it from the telephony.
    /// </summary>
    public static class SignalHelper
    {
        private static SignalStrengthListener listener = new SignalStrengthListener();

        /// <summary>
        /// (Re)registers the listener: the telephony answers with the current signal strength.
        /// </summary>
        public static void LoadSignalValue()
        {
            TelephonyManager telephony = (TelephonyManager)Application.Context.GetSystemService(Context.TelephonyService);
            telephony.Listen(listener, PhoneStateListenerFlags.SignalStrengths);
        }

        public static int GetSignalLevel()
        {
            return listener.SignalLevel;
        }

        public static float GetSignalCoef()
        {
            return listener.SignalCoef;
        }

        public static bool IsActiveSignal()
        {
            return listener.IsActiveSignal;
        }
    }
}
