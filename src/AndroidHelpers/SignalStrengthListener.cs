/*
 * Turns each telephony signal-strength update into a 0–4 bar level and a matching coefficient from
 * 0.19 to 1. It also records whether a usable signal exists, then resumes the game loop. GSM
 * readings are banded by their ASU value, with fallbacks for unknown readings and an LTE path.
 * CDMA readings use either the EVDO SNR or the weaker of the dBm and Ec/Io bands.
 */
using System;

using Android.App;
using Android.OS;
using Android.Telephony;
using Android.Provider;


namespace RalreNor.AndroidHelpers
{
    public class SignalStrengthListener : PhoneStateListener
    {
        public float SignalCoef = 0f;
        public int SignalLevel = 0;
        public Boolean IsActiveSignal = false;

        public delegate void SignalStrengthChangedDelegate();
        public event SignalStrengthChangedDelegate SignalStrengthChanged;

        public override void OnSignalStrengthsChanged(SignalStrength ss)
        {
            // Subscribers run before the fields below are updated, so during the event they still
            // see the previous update's values.
            if (SignalStrengthChanged != null)
                SignalStrengthChanged();
            TelephonyManager mTelephonyManager = (TelephonyManager)Application.Context.GetSystemService(Android.Content.Context.TelephonyService);
            this.IsActiveSignal = mTelephonyManager.SimState != SimState.Absent;
            if (IsAirplaneMode())
                this.IsActiveSignal = false;
            SetSignalCoef(ss, mTelephonyManager);
            Engine.Game.ResumeGameLoop();
        }

        private void SetSignalCoef(SignalStrength ss, TelephonyManager telManager)
        {

            int siglevel = 0;
            if (ss.IsGsm)
            {
                // 99 is the GSM code for an unknown strength; an ASU of 0 defers to the platform's
                // Level, clamped to 0–4.
                if (ss.GsmSignalStrength != 99)
                {
                    if (ss.GsmSignalStrength == 0)
                    {
                        siglevel = ss.Level;
                        if (siglevel > 4)
                            siglevel = 4;
                        if (siglevel < 0)
                            siglevel = 0;
                    }
                    else
                    {
                        // ASU 12 or more gives 4, 9–11 gives 3, 7–8 gives 2, 5–6 gives 1, and 1–4
                        // stays 0; for example, ASU 10 gives 3 and a coefficient of 0.79.
                        if (ss.GsmSignalStrength >= 12)
                            siglevel = 4;
                        else if (ss.GsmSignalStrength >= 9)
                            siglevel = 3;
                        else if (ss.GsmSignalStrength >= 7)
                            siglevel = 2;
                        else if (ss.GsmSignalStrength >= 5)
                            siglevel = 1;
                    }
                }
                else if (Build.VERSION.SdkInt <= BuildVersionCodes.GingerbreadMr1)
                {
                    // With an unknown GSM reading, old platform versions, non-LTE networks and
                    // unparsable LTE text all report full strength.
                    siglevel = 4;
                }
                else
                {
                    if (telManager.NetworkType == NetworkType.Lte)
                    {
                        try
                        {
                            // Takes the ninth space-separated token of the SignalStrength text and
                            // converts it as value × 2 − 113. A token of 20 gives −73 dBm, which
                            // is at least −75, so 4 bars.
                            int dBm = Convert.ToInt32(ss.ToString().Split(' ')[8]) * 2 - 113;
                            if (dBm >= -75)
                                siglevel = 4;
                            else if (dBm >= -85)
                                siglevel = 3;
                            else if (dBm >= -95)
                                siglevel = 2;
                            else if (dBm >= -100)
                                siglevel = 1;
                            else
                                siglevel = 0;
                        }
                        catch
                        {
                            siglevel = 4; // cann't get value... on this device
                        }
                    }
                    else
                    {
                        siglevel = 4;
                    }
                }
            }
            else
            {
                int evdoSnr = ss.EvdoSnr;
                int cdmaDbm = ss.CdmaDbm;
                int cdmaEcio = ss.CdmaEcio;
                // With EvdoSnr at −1, the level comes from CDMA dBm and Ec/Io, each banded to 0–4.
                if (evdoSnr == -1)
                {
                    int levelD;
                    if (cdmaDbm >= -75)
                        levelD = 4;
                    else if (cdmaDbm >= -85)
                        levelD = 3;
                    else if (cdmaDbm >= -95)
                        levelD = 2;
                    else if (cdmaDbm >= -100)
                        levelD = 1;
                    else
                        levelD = 0;
                    int levelE;
                    if (cdmaEcio >= -90)
                        levelE = 4;
                    else if (cdmaEcio >= -110)
                        levelE = 3;
                    else if (cdmaEcio >= -130)
                        levelE = 2;
                    else if (cdmaEcio >= -150)
                        levelE = 1;
                    else
                        levelE = 0;
                    // The weaker band wins: CdmaDbm −90 gives 2 and CdmaEcio −100 gives 3, so the
                    // level is 2.
                    siglevel = (levelD < levelE) ? levelD : levelE;
                }
                else
                {
                    // SNR pairs map to bars, from 7–8 as 4 down to 1–2 as 1; any other value,
                    // including 0, leaves 0.
                    if (evdoSnr == 7 || evdoSnr == 8)
                        siglevel = 4;
                    else if (evdoSnr == 5 || evdoSnr == 6)
                        siglevel = 3;
                    else if (evdoSnr == 3 || evdoSnr == 4)
                        siglevel = 2;
                    else if (evdoSnr == 1 || evdoSnr == 2)
                        siglevel = 1;
                }
            }
            // siglevel is always 0–4 here, so SignalCoef is always set, and each bar below 4
            // lowers it by about 0.2.
            if (siglevel == 4)
                SignalCoef = 1f;
            else if (siglevel == 3)
                SignalCoef = 0.79f;
            else if (siglevel == 2)
                SignalCoef = 0.59f;
            else if (siglevel == 1)
                SignalCoef = 0.39f;
            else if (siglevel == 0)
                SignalCoef = 0.19f;

            SignalLevel = siglevel;
        }

        private bool IsAirplaneMode()
        {
            try
            {
                if (Build.VERSION.SdkInt < BuildVersionCodes.JellyBeanMr1)
                {
                    // Reads the airplane-mode setting with a default of 0 (off); any exception
                    // means false.
                    return Settings.System.GetInt(Application.Context.ContentResolver, Settings.System.AirplaneModeOn, 0) != 0;
                }
                else
                {
                    return Settings.System.GetInt(Application.Context.ContentResolver, Settings.System.AirplaneModeOn, 0) != 0;
                }
            }
            catch { }

            return false;
        }
    }
}
