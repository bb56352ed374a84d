using System;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using RalreNor.AndroidHelpers.Receivers;

namespace RalreNor.AndroidHelpers.Listeners.GPS
{
    /// <summary>
    /// Only location changes are acted on; the provider and status callbacks are left empty.
    /// </summary>
    public class GPSListener : Java.Lang.Object, ILocationListener
    {
        // called when location is changed - passes it to the SOS location helper
        public void OnLocationChanged(Location location)
        {
            // Every fix from each registered provider (passive, network, gps) arrives here.
            BroadReceivers.SosGPS.EvaluateNewLocation(location);
        }

        // called when gps location is turned of - not used 
        public void OnProviderDisabled(string provider)
        {
        }

        // called when new gps providers is available - not used 
        public void OnProviderEnabled(string provider)
        {
        }

        // called when gps provider is changing status 
        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
        }
    }
}
