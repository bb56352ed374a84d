/*
 * Reads the sticky battery-changed broadcast by registering a null receiver, which only returns
 * the last intent. It then stores the charge fraction and a charging flag on
 * BroadReceivers.Battery.
 */
using Android.App;
using Android.Content;
using Android.OS;

using RalreNor.AndroidHelpers.Receivers;

namespace RalreNor.AndroidHelpers
{
    public class BatteryHelper
    {
        public bool Charging = false;

        public void LoadBatteryValues()
        {
            var ifilter = new IntentFilter(Intent.ActionBatteryChanged);
            var batteryStatus = Microsoft.Xna.Framework.Game.Activity.RegisterReceiver(null, ifilter);


            int level = batteryStatus.GetIntExtra(BatteryManager.ExtraLevel, -1);
            int scale = batteryStatus.GetIntExtra(BatteryManager.ExtraScale, -1);
            int status = batteryStatus.GetIntExtra(BatteryManager.ExtraStatus, -1);

            // Gives level/scale as a 0–1 fraction: level 45 on scale 100 is 45 × 100 / 100 / 100 =
            // 0.45.
            var _batteryPerc = (float)level * 100 / (float)scale / 100;
            var _charging = status == (int)BatteryStatus.Charging;

            BroadReceivers.Battery.Value = _batteryPerc;
            BroadReceivers.Battery.Charging = _charging;
        }

        public float Value = 1;
    }
}
