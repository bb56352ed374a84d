/*
 * Forwards screen-off and screen-on broadcasts to two callbacks supplied through SetEvents;
 * OnReceive does nothing before SetEvents is called or for any other action.
 */
using Android.App;
using Android.Content;
using RalreNor.Screens;

namespace RalreNor.AndroidHelpers.Receivers
{
    [BroadcastReceiver(Label = "Screen Receiver", Enabled = true)]
    public class ScreenReceiver : BroadcastReceiver
    {
        VoidMethodHandler action_ScreenOff, action_ScreenOn;
        /// <summary>
        /// Either callback may be null, which makes that screen event a no-op; a later call
        /// replaces both callbacks.
        /// </summary>
        public void SetEvents(VoidMethodHandler action_ScreenOff, VoidMethodHandler action_ScreenOn)
        {
            this.action_ScreenOff = action_ScreenOff;
            this.action_ScreenOn = action_ScreenOn;
        }

        public override void OnReceive(Context context, Intent intent) {
            if (intent.Action == Intent.ActionScreenOff)
            {
                // Screen is off
                if (action_ScreenOff != null) { action_ScreenOff(); }
            }
            else if (intent.Action == Intent.ActionScreenOn)
            {
                // Screen is on
                if (action_ScreenOn != null) { action_ScreenOn(); }
            }
        }
    }
}
