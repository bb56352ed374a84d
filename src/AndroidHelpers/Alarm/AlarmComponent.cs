using System;
using System.Collections.Generic;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Views;
using RalreNor.Helpers;
using RalreNor.Helpers.FontHelpers;
using RalreNor.Screens;
using RalreNor.Screens.Components;
using static RalreNor.Screens.Container;

namespace RalreNor.AndroidHelpers.Alarm
{
    /// <summary>
    /// A component that should be called from the app__Game class to handle Alarm intents.
    /// </summary>
    public class AlarmComponent
    {
        /// <summary>
        /// The fade lasts 20000 / 200 = 100 ticks. The stop timer runs separately and fires 60 s
        /// after the alarm starts, about 40 s after full volume.
        /// </summary>
        float timerStepMs = 200; // timer will have a tick every 200 ms..
        float fadeInTime = 20000; // ..for a period of 20 seconds
        float stopTimerTime = 60000; // elapsed to 60 secs and the alarm will stop ringing

        private MediaPlayer mPlayer = null;
        private System.Timers.Timer asyncFadeTimer;
        private System.Timers.Timer asyncStopTimer;
        /// <summary>
        /// Counts down from 100. The fade handler derives the volume from it and stops the fade
        /// once it passes below zero.
        /// </summary>
        private int timerIterationsLeft;
        /// <summary>
        /// If parsing an extra fails, the empty catch leaves this at its previous value, and the
        /// snooze time is computed from that value.
        /// </summary>
        private int hour; // the current set alarm, used for setting the next alarm
        private int minute; // the current set alarm, used for setting the next alarm
        private bool alarmRinging = false;

        /// <summary>
        /// Called when the alarm intent is fired.
        /// </summary>
        /// <param name="intent"></param>
        public void OnAlarmStartIntent(Intent intent)
        {
            // Returning here shows nothing, plays nothing and starts no stop timer, so this alarm
            // is dropped.
            if (MsgBox.IsActive()) // e.g. call is ringing. Then "return;" and don't start alarm.
            {
                return;
            }
            // A repeated intent while ringing is ignored, so the running player and timers are not
            // replaced.
            if (alarmRinging)
            {
                return;
            }

            string hourStr = intent.GetStringExtra(AlarmManagerHelper.HOUR);
            string minuteStr = intent.GetStringExtra(AlarmManagerHelper.MINUTE);
            Android.Util.Log.Debug("AlarmService", "AlarmComponent.OnAlarmIntent: alarm received. Displaying: " + hourStr + ":" + minuteStr);
            // Missing extras also drop the alarm, before the message box appears.
            if (String.IsNullOrEmpty(hourStr) || String.IsNullOrEmpty(minuteStr))
                return;

            try
            {
                hour = Convert.ToInt32(hourStr);
                minute = Convert.ToInt32(minuteStr);
            }
            catch { }

            MessageObject msgObj = new MessageObject(
            "alarm",
            new List<string>(),
            "alarm_stop", "alarm_postpone",
            MessageObject.ButtonType.Blue,
            MessageObject.ButtonType.Gray,
            MessageObject.IconType.AlarmClock)
            {
                LeftButtonMethod = CancelAlarmButtonPressed,
                RightButtonMethod = PostponeButtonPressed,
                DefaultCancelMethodHandler = null, // no default cancel option
                FontType = FontHelper.Type.LargeItem,
                ButtonStyle = MessageObject.ButtonStyleType.TwoBigButtons
            }; 
            // getting the lines to display
            msgObj.ContentLines.Clear();

            msgObj.ContentLines.Add(Engine.Lang.Get("alarm_is_ringing"));
            // Shows the current clock time, not the parsed alarm time.
            msgObj.ContentLines.Add(Operations.FormatClockString(DateTime.Now.Minute, DateTime.Now.Hour));
            MsgBox.Show(msgObj, true);

            // Tries the alarm sound, then the notification sound, then the ringtone. The first
            // non-null URI is played.
            Android.Net.Uri alert = RingtoneManager.GetDefaultUri(RingtoneType.Alarm);
            if (alert == null)
            { // alarm sounds are null. ringtone sounds (e.g. Motorola's palettebuzz.ogg) are not null.
                alert = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
            }
            if (alert == null)
            { // alarm sounds are null. ringtone sounds (e.g. Motorola's palettebuzz.ogg) are not null.
                alert = RingtoneManager.GetDefaultUri(RingtoneType.Ringtone);
            }

            if (alert != null)
            {
                try
                {
                    // check the state of the MediaPlayer object
                    if (mPlayer != null)
                        ReleaseMPlayer();

                    // Only StopAlarmSound clears this flag again.
                    alarmRinging = true;
                    mPlayer = new MediaPlayer();
                    mPlayer.SetDataSource(Android.App.Application.Context, alert);
                    mPlayer.SetAudioStreamType(Stream.Alarm);
                    mPlayer.Looping = true;

                    // silence the sound at the start of the fade-in
                    mPlayer.SetVolume(0, 0);

                    // Prepare is synchronous and must finish before Start.
                    mPlayer.Prepare();
                    mPlayer.Start();

                    // The old timer is not disabled here. Detaching the handler keeps it from
                    // driving the fade alongside the new one.
                    if (asyncFadeTimer != null)
                    {
                        // unsubscribe the event handler
                        asyncFadeTimer.Elapsed -= new ElapsedEventHandler(asyncFadeTimer_Elapsed);
                    }
                    asyncFadeTimer = new System.Timers.Timer(timerStepMs);
                    asyncFadeTimer.Elapsed += new ElapsedEventHandler(asyncFadeTimer_Elapsed);
                    asyncFadeTimer.Enabled = true;
                    timerIterationsLeft = (int)(fadeInTime / timerStepMs);
                }
                catch
                {
                    // on such an error, we press a specified key, which will stop the sound and hide the alarm screen
                    Container.PressKey();
                }
            }
            else
                // on such an error, we press a specified key, which will stop the sound and hide the alarm screen
                Container.PressKey();


            // Started even when no sound could be played, so the box still closes after 60 s. The
            // handler path ends in StopAlarmSound, which disables it, so it acts once.
            if (asyncStopTimer != null)
            {
                // unsubscribe the event handler
                asyncStopTimer.Elapsed -= new ElapsedEventHandler(asyncStopTimer_Elapsed);
            }
            asyncStopTimer = new System.Timers.Timer(stopTimerTime);
            asyncStopTimer.Elapsed += new ElapsedEventHandler(asyncStopTimer_Elapsed);
            asyncStopTimer.Enabled = true;
        }

        /// <summary>
        /// Lets the activity turn the screen on and show over the lock screen. ReleaseFlags clears
        /// all four flags.
        /// </summary>
        public void AcquireFlags()
        {
            (Microsoft.Xna.Framework.Game.Activity as Activity).Window.AddFlags(
            WindowManagerFlags.KeepScreenOn | WindowManagerFlags.TurnScreenOn
            );
            (Microsoft.Xna.Framework.Game.Activity as Activity).Window.AddFlags(
            WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard
            );
        }

        private void ReleaseFlags()
        {
            (Microsoft.Xna.Framework.Game.Activity as Activity).Window.ClearFlags(WindowManagerFlags.TurnScreenOn);
            (Microsoft.Xna.Framework.Game.Activity as Activity).Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
            (Microsoft.Xna.Framework.Game.Activity as Activity).Window.ClearFlags(WindowManagerFlags.ShowWhenLocked);
            (Microsoft.Xna.Framework.Game.Activity as Activity).Window.ClearFlags(WindowManagerFlags.DismissKeyguard);
        }

        /// <summary>
        /// Event handler increasing the volume of the ringing sound (gentle alarm).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void asyncFadeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread. Example: the first tick leaves 99, so volume is (20000
            // - 99*200) / 20000 = 0.01. At 0 it is 1.0, and at -1 the timer is disabled.
            timerIterationsLeft--;
            if (timerIterationsLeft < 0)
            {
                if (asyncFadeTimer != null)
                {
                    asyncFadeTimer.Enabled = false;
                }
                mPlayer.SetVolume(1, 1);
            }
            else
            {
                float volume = (fadeInTime - timerIterationsLeft * timerStepMs) / fadeInTime; // e.g. 20000-0*200/20000 ... 20000-(100-1)*200/20000
                mPlayer.SetVolume(volume, volume);
            }
        }

        /// <summary>
        /// The user canceled the alarm.
        /// </summary>
        private void CancelAlarmButtonPressed()
        {
            StopAlarmSound();

            // Only the pending snooze is canceled; the daily alarm stays scheduled.
            AlarmManagerHelper.CancelPostponedAlarm(Android.App.Application.Context);

            if (asyncFadeTimer != null)
            {
                asyncFadeTimer.Enabled = false;
            }
        }

        private void PostponeButtonPressed()
        {
            // The snooze is scheduled only while the sound is still playing; otherwise only
            // StopAlarmSound runs.
            if (alarmRinging) // if still ringing
            {
                int newMinute, newHour;
                // Adds 10 minutes to the alarm time parsed from the intent, not to the current
                // time.
                GetNewMinuteAndHour(out newMinute, out newHour, 10); // every 10 minutes
                // StartPostponedAlarm schedules from the stored postponed time, so the save must
                // come first.
                AlarmManagerHelper.SetPostponedAlarmParamsToStorage(newHour, newMinute);
                AlarmManagerHelper.StartPostponedAlarm(Android.App.Application.Context, newHour, newMinute);
                Operations.ShowToast(Engine.Lang.Get("alarm_postponed"));

                if (asyncStopTimer != null)
                {
                    asyncStopTimer.Enabled = false;
                }
                if (asyncFadeTimer != null)
                {
                    asyncFadeTimer.Enabled = false;
                }
            }
            StopAlarmSound();
        }

        /// <summary>
        /// Work is moved to the UI thread because it hides the message box and changes window
        /// flags.
        /// </summary>
        private void asyncStopTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            (Microsoft.Xna.Framework.Game.Activity as Activity).RunOnUiThread(() =>
            {
                // stop the alarm sound.
                // equivalent to PostponeButtonPressed:
                PostponeButtonPressed();
                ReleaseFlags();
                MsgBox.Hide();
                Engine.Game.ResumeGameLoop();
            });
        }

        /// <summary>
        /// The date part is discarded, so 23:55 plus 10 gives 00:05. A snooze fires with its own
        /// time in the extras, so repeated snoozes step on from it: 00:05, then 00:15.
        /// </summary>
        private void GetNewMinuteAndHour(out int newMinute, out int newHour, int increment)
        {
            DateTime now = DateTime.Now;
            DateTime currAlarm = new DateTime(now.Year, now.Month, now.Day, hour, minute, 0);
            currAlarm += TimeSpan.FromMinutes(increment);
            newHour = currAlarm.Hour;
            newMinute = currAlarm.Minute;
        }

        /// <summary>
        /// Tears down the sound, both timers, the window flags and the wake lock taken by
        /// AlarmService. Each step is guarded or swallows errors, so repeated calls are tolerated.
        /// </summary>
        private void StopAlarmSound()
        {
            alarmRinging = false;

            ReleaseMPlayer();

            if (asyncStopTimer != null)
            {
                asyncStopTimer.Enabled = false;
            }
            if (asyncFadeTimer != null)
            {
                asyncFadeTimer.Enabled = false;
            }

            ReleaseFlags();

            // Does nothing when the lock is no longer held.
            WakeLock.Release();
        }

        public void OnPause()
        {
        }

        public void OnStop()
        {
        }


        public void OnResume()
        {
        }

        private void ReleaseMPlayer()
        {
            // Errors from Stop or Release are swallowed. The field still refers to the released
            // player afterwards.
            try
            {
                // release the resources
                if (mPlayer != null)
                {
                    mPlayer.Stop();
                    mPlayer.Release();
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Holds a wake lock that wakes the device and turns the screen on while the alarm starts the app.
    /// </summary>
    public static class WakeLock
    {
        /// <summary>
        /// One process-wide lock. Acquire replaces it and Release drops it.
        /// </summary>
        private static PowerManager.WakeLock wakeLock;
        private static System.Timers.Timer asyncStopTimer;

        public static void Acquire(Android.Content.Context context, string tag)
        {
            if (wakeLock != null)
            {
                // Release any existing lock before acquiring a new one.
                wakeLock.Release();
            }
            try
            {
                // A full wake lock that turns the screen on when acquired and keeps it on for a while after release.
                wakeLock = (context.GetSystemService(Context.PowerService) as PowerManager).NewWakeLock(
                        WakeLockFlags.Full | WakeLockFlags.AcquireCausesWakeup | WakeLockFlags.OnAfterRelease, tag);
                wakeLock.Acquire(); // Held until Release() is called.
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc);
            }
        }

        /// <summary>
        /// Only the newest timer keeps the handler, so repeated calls push the release back to 10 s
        /// after the last call.
        /// </summary>
        public static void ReleaseIn10Seconds()
        {
            float timerTime = 10000; // this sets how long the wakelock should be held for.

            // set async timer to release the wakelock
            if (asyncStopTimer != null)
            {
                // unsubscribe the event handler
                asyncStopTimer.Elapsed -= new ElapsedEventHandler(asyncStopTimer_Elapsed);
            }
            asyncStopTimer = new System.Timers.Timer(timerTime);
            asyncStopTimer.Elapsed += new ElapsedEventHandler(asyncStopTimer_Elapsed);
            asyncStopTimer.Enabled = true;
        }

        /// <summary>
        /// Runs on a thread-pool thread. Disabling the timer makes the release happen once.
        /// </summary>
        private static void asyncStopTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Release();
            if (asyncStopTimer != null)
            {
                asyncStopTimer.Enabled = false;
            }
        }

        /// <summary>
        /// The field is nulled only when the lock was held.
        /// </summary>
        public static void Release()
        {
            if (wakeLock != null && wakeLock.IsHeld) // wakeLock.IsHeld is true also if just acquired with .Acquire()
            {
                wakeLock.Release();
                wakeLock = null;
            }
        }
    }
}
