/*
 * Tracks the best device location from the passive, network and GPS providers and reports three
 * milestones through delegates: the first accepted fix, the first accepted GPS fix, and the first
 * accepted fix that arrives more than 40 seconds after the first one. OnCreate must run before
 * StartReadingLocation, because it obtains the LocationManager and listener; without it starting
 * does nothing. Fixes enter EvaluateNewLocation from the last-known locations read at start, while
 * GPSListener forwards live updates to BroadReceivers.SosGPS.EvaluateNewLocation.
 * IsBetterThanPreviousLocation decides which fix replaces the stored one, and StopReading clears
 * all state so the next start begins the milestones again.
 */
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Provider;

namespace RalreNor.AndroidHelpers.Listeners.GPS
{
    public class GPSLocationHelper
    {
        private LocationManager locManager;
        private GPSListener gpsListener;

        /// <summary>
        /// Guards against registering the listener twice and gates EvaluateNewLocation, which
        /// ignores every fix while this is false.
        /// </summary>
        private bool listenerInitialized = false;

        private Location currentBestLocation= null;

        /// <summary>
        /// Record whether firstPosObtained and firstGPSPosObtained already fired in the current
        /// session, so each fires at most once per StartReadingLocation.
        /// </summary>
        bool
            firstPos = false,
            gpsPos = false;

        /// <summary>
        /// True from the first accepted fix until longBestPosObtained has fired.
        /// </summary>
        private bool
            isWaitingForTheBestFix = false;

        /// <summary>
        /// Wall-clock time of the first accepted fix; start of the 40 second window.
        /// </summary>
        private System.DateTime waitingTime;


         /// <summary>
         /// Milliseconds, matching the units of Location.Time, whose differences it is compared
         /// with.
         /// </summary>
         const int TWO_MINUTES = 1000 * 60 * 2;

         const int WAIT_TIME_BEST_FIX_MS = 40000;

         public const int WAIT_TIME_SHORT = 8500;
         public const int WAIT_TIME_MESSAGES = 3500;

         public const int WAIT_MAX_TIME = 600000; //10 minutes

        private LocationMethodHandler firstPosObtained;
        private LocationMethodHandler firstGPSPosObtained;
        private LocationMethodHandler longBestPosObtained;

        /// <summary>
        /// Any of the three handlers may be null; each is checked before it is called.
        /// </summary>
        public GPSLocationHelper(LocationMethodHandler firstPosObtained, LocationMethodHandler firstGPSPosObtained, LocationMethodHandler longBestPosObtained)
        {
            this.firstPosObtained = firstPosObtained;
            this.firstGPSPosObtained = firstGPSPosObtained;
            this.longBestPosObtained = longBestPosObtained;
        }

        public void OnCreate()
        {
            locManager = (LocationManager)Microsoft.Xna.Framework.Game.Activity.GetSystemService(Context.LocationService);
            gpsListener = new GPSListener();
        }

        /// <summary>
        /// From KitKat on, reads the location mode setting, where 0 means off; older versions treat
        /// a non-empty allowed-providers string as enabled. A failed read is logged and reported as
        /// disabled.
        /// </summary>
        public bool IsLocationEnabled()
        {
            bool isLocationEnabled;
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Kitkat)
            {
                try
                {
                    isLocationEnabled = Settings.Secure.GetInt(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.LocationMode) != 0;                
                }
                catch (System.Exception ex)
                {
                    ExceptionLogger.LogException(ex, false, true);
                    isLocationEnabled = false;
                }
            }
            else
            {
                isLocationEnabled = !string.IsNullOrEmpty(Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.LocationProvidersAllowed));
            }
            return isLocationEnabled;
        }

        /// <summary>
        /// Registers for all three providers with zero minimum time and distance, each in its own
        /// try so one unavailable provider does not stop the others. Does nothing if already
        /// started or if OnCreate has not run.
        /// </summary>
        public void StartReadingLocation()
        {
            if (!listenerInitialized && locManager != null)
            {
                try
                {
                    locManager.RequestLocationUpdates(LocationManager.PassiveProvider, 0, 0, gpsListener); //passive
                }
                catch { }
                try
                {
                    locManager.RequestLocationUpdates(LocationManager.NetworkProvider, 0, 0, gpsListener); //wifi
                }
                catch { }
                try
                {
                    locManager.RequestLocationUpdates(LocationManager.GpsProvider, 0, 0, gpsListener); //gps
                }
                catch { }

             

                // Must be set before the last-known fixes below are evaluated, or
                // EvaluateNewLocation would drop them.
                listenerInitialized = true;
                currentBestLocation = null;
                firstPos = false;
                gpsPos = false;
                isWaitingForTheBestFix = false;


                // Seeds the session with cached fixes in the order passive, network, GPS; a later
                // one replaces an earlier one only if it is better, and null results are dropped
                // in EvaluateNewLocation.
                try
                {
                    EvaluateNewLocation(locManager.GetLastKnownLocation(LocationManager.PassiveProvider)); //passive
                }
                catch { }
                try
                {
                    EvaluateNewLocation(locManager.GetLastKnownLocation(LocationManager.NetworkProvider)); //wifi
                }
                catch { }
                try
                {
                    EvaluateNewLocation(locManager.GetLastKnownLocation(LocationManager.GpsProvider)); //gps
                }
                catch { }

            }
        }

        /// <summary>
        /// Removes updates and resets the flags so a later StartReadingLocation registers again and
        /// fires the first-fix callbacks anew.
        /// </summary>
        public void StopReading()
        {
            if (locManager != null && gpsListener != null)
            {
                try
                {
                    locManager.RemoveUpdates(gpsListener);
                }
                catch { }
                currentBestLocation = null;
                firstPos = false;
                gpsPos = false;
                isWaitingForTheBestFix = false;
                listenerInitialized = false;
            }
        }
        /// <summary>
        /// Only fixes better than the current best are handled. One fix may trigger both the
        /// first-fix and first-GPS-fix callbacks. longBestPosObtained fires with the first accepted
        /// fix that arrives after the window, timed by the clock on arrival rather than the fix's
        /// own time; if no better fix comes later, it never fires.
        /// </summary>
        public void EvaluateNewLocation(Location newLocation)
        {
                if (newLocation == null) { return; }
                if (IsBetterThanPreviousLocation(newLocation) && listenerInitialized)
                {
                    currentBestLocation = newLocation;
                    if (!firstPos)
                    {
                        if (firstPosObtained != null)
                        {
                            firstPosObtained(newLocation);
                        }
                        firstPos = true;
                        isWaitingForTheBestFix = true;
                    waitingTime = System.DateTime.Now;
                }
                    if (newLocation.Provider == LocationManager.GpsProvider && !gpsPos)
                    {
                        if (firstGPSPosObtained != null)
                        {
                            firstGPSPosObtained(newLocation);
                        }
                        gpsPos = true;
                    }

                    if (isWaitingForTheBestFix)
                    {
                        // Example: first fix at 10:00:00; a better fix at 10:00:30 leaves the wait
                        // running, a better fix at 10:00:45 calls longBestPosObtained.
                        if (((System.DateTime.Now) - waitingTime).TotalMilliseconds > WAIT_TIME_BEST_FIX_MS)
                        {
                            if (longBestPosObtained != null)
                            {
                                longBestPosObtained(newLocation);
                            }
                        isWaitingForTheBestFix = false;
                        }
                    }

                }
            
        }

        /// <summary>
        /// Null until a fix is accepted and again after StopReading.
        /// </summary>
        public Location GetBestLocation()
        {
            return currentBestLocation;
        }

        /// <summary>
        /// Age decides first: more than two minutes newer always wins, more than two minutes older
        /// always loses. Otherwise accuracy radius decides, smaller being better: any more accurate
        /// fix wins, a newer one wins if not less accurate, and a newer one up to 200 m less
        /// accurate wins only from the same provider. Example: fix 30 s newer at 150 m against 20 m
        /// gives accuracyDelta 130, accepted only if the provider matches.
        /// </summary>
        private bool IsBetterThanPreviousLocation(Location location)
        {
            if (currentBestLocation == null)
            {
                return true;
            }
            long deltaTime = location.Time - currentBestLocation.Time;
            bool isSignificantlyNewer = deltaTime > TWO_MINUTES;
            bool isSignificantlyOlder = deltaTime < -TWO_MINUTES;
            bool isNewer = deltaTime > 0;
            if (isSignificantlyNewer)
            {
                return true;
            }
            else if (isSignificantlyOlder)
            {
                return false;
            }
            // Truncated to int, so differences under one metre count as equal accuracy.
            int accuracyDelta = (int)(location.Accuracy - currentBestLocation.Accuracy);
            bool isLessAccurate = accuracyDelta > 0;
            bool isMoreAccurate = accuracyDelta < 0;
            bool isSignificantlyLessAccurate = accuracyDelta > 200;
            bool isFromSameProvider = IsSameProvider(location.Provider, currentBestLocation.Provider);
            if (isMoreAccurate)
            {
                return true;
            }
            else if (isNewer && !isLessAccurate)
            {
                return true;
            }
            else if (isNewer && !isSignificantlyLessAccurate && isFromSameProvider)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Null-tolerant string compare; two null providers count as the same.
        /// </summary>
        private bool IsSameProvider(string provider1, string provider2)
        {
            if (provider1 == null)
            {
                return provider2 == null;
            }
            return provider1.Equals(provider2);
        }


    }
}
