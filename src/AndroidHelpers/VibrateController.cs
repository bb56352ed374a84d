/*
 * Drives the device vibrator for short taps whose length comes from Engine.Vibration, shared
 * through the lazily created Default instance. Each start vibrates for the chosen time and arms a
 * 150 ms timer whose handler disarms itself and cancels the vibrator, so every start is followed
 * by one stop. Starts are skipped when vibration is off, in VR mode, or when the time falls
 * outside 0–5 seconds.
 */
using System;

using Android.OS;
using Android.App;
using Android.Media;
using Android.Content;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

using System.Timers;

namespace RalreNor.AndroidHelpers
{
    public class VibrateController
    {
        private static VibrateController _instance;
        private Timer asyncStopTimer;

        public static VibrateController Default
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new VibrateController();
                }
                return _instance;
            }
        }

        public VibrateController()
        {
            asyncStopTimer = new Timer(150);
            asyncStopTimer.Elapsed += asyncStopTimer_Elapsed;
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread; disabling the timer first makes it fire once per
        /// start even though it is set to repeat.
        /// </summary>
        void asyncStopTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (asyncStopTimer != null)
            {
                asyncStopTimer.Enabled = false;
            }
            Stop();
        }

        public void Start()
        {
            if (Engine.Vibration == Engine.VibrationType.NoVibrations)
                return;
            var duration = TimeSpan.FromSeconds(GetSeconds(Engine.Vibration));
            this.Start(duration);
        }

        public void StartHalfVibration()
        {
            if (Engine.Vibration == Engine.VibrationType.NoVibrations)
                return;
            // A quarter of the full length: Normal gives 0.020 / 4 = 0.005 s, or 5 ms.
            var duration = TimeSpan.FromSeconds(GetSeconds(Engine.Vibration) / 4f);
            this.Start(duration);
        }

        private float GetSeconds(Engine.VibrationType vibration)
        {
            float res;
            // The length follows Engine.Vibration: Short 4 ms, Normal 20 ms, Long 50 ms, and
            // anything else 100 ms.
            if (Engine.Vibration == Engine.VibrationType.Short)
                res = 0.004f;
            else if (Engine.Vibration == Engine.VibrationType.Normal)
                res = 0.020f;
            else if (Engine.Vibration == Engine.VibrationType.Long)
                res = 0.05f;
            else
                res = 0.1f;
            return res;
        }

        private void Start(TimeSpan duration)
        {
            if (duration.TotalSeconds > 5 || duration.TotalSeconds < 0)
                return;

            if (Engine.IsVRmode)
                return;

            try
            {
                var vibrator = (Vibrator)Application.Context.GetSystemService("vibrator");
                vibrator.Vibrate((long)duration.TotalMilliseconds);
                // If getting or using the vibrator throws, the failure is swallowed and the timer
                // is not armed.
                asyncStopTimer.Enabled = true;
            }
            catch { }
        }

        public void Stop()
        {
            try
            {
                var vibrator = (Vibrator)Application.Context.GetSystemService("vibrator");
                vibrator.Cancel();
            }
            catch { }
        }
    }
}
