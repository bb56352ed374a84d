using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using RalreNor.Helpers;

namespace RalreNor.AndroidHelpers.Alarm
{
    /// <summary>
    /// An Android component that handles alarm intent firing.
    /// <para></para>
    /// NOTE: If the alarm is planned for the next day (and this was only daytime clock change), the notations will differ.
    /// However, only daytime clock can be changed, no decisions are based on it.
    /// </summary>
    [IntentFilter(new string[] { "android.intent.action.BOOT_COMPLETED" })]
    [BroadcastReceiver]
    public class AlarmManagerHelper : BroadcastReceiver
    {
        // Times are stored as invariant-culture digit strings, and the load methods parse them
        // back with Convert.ToInt32.
        public const string KEY_HOUR = "AlarmManager_hour";
        public const string KEY_MINUTE = "AlarmManager_minute";
        public const string POSTPONED_KEY_HOUR = "AlarmManager_postponed_hour";
        public const string POSTPONED_KEY_MINUTE = "AlarmManager_postponed_minute";

        // ID of the daily alarm
        public const int ALARM_ID = 0;

        // ID of the postponed alarm
        public const int POSTPONED_ID = 1;

        // ******************************************** // 
        // extras of the alarm intent
        public const string INTENT_NAME = "ralrenor.alarm";
        // These extras carry the alarm time as strings; AlarmComponent parses them back.
        public const string HOUR = "timeHour";
        public const string MINUTE = "timeMinute";
        // ******************************************** // 

        public override void OnReceive(Context context, Intent intent)
        {
            // Registered for BOOT_COMPLETED. AlarmManager drops alarms on reboot, so this
            // reschedules the daily alarm from storage. Exceptions are logged, not rethrown.
            try
            {
                StartAlarm(context);
                Engine.Game.OnAlarmSetIntent();
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc);
            }
        }

        // Cancel runs before the keys are removed because it finds the pending alarm through the
        // stored time.
        public static void RemoveAlarmFromStorage()
        {
            CancelAlarm(Android.App.Application.Context);
            IsoStorage.Remove(KEY_HOUR);
            IsoStorage.Remove(KEY_MINUTE);
        }

        // Cancels the daily and the postponed alarm first, so at most one daily alarm stays
        // scheduled. With no stored time, nothing new is set.
        public static void StartAlarm(Context context)
        {
            // each time the alarm is set, any scheduled alert is canceled

            CancelAlarm(context);
            int hour = 0, minute = 0;
            if (LoadAlarmParamsFromStorage(out hour, out minute))
                SetAlarm(context, hour, minute, ALARM_ID);
        }

        private static void CancelAlarm(Context context)
        {
            // With no stored time, nothing is canceled here.
            int hour = 0, minute = 0;
            // This loads the time of the planned alarm. IF THE PLANNED ALARM DATE WAS changed e.g. the next day, 
            // then the pending intent has different Extra values and will wrongly cancell the intent for todays pending alarm.
            if (LoadAlarmParamsFromStorage(out hour, out minute))
                RemoveAlarm(context, hour, minute, ALARM_ID);

            // When the alarm fires, the postponed alarm will be canceled
            CancelPostponedAlarm(context);
        }

        public static void StartPostponedAlarm(Context context, int newHour, int newMinute)
        {
            // Schedules from the postponed time already in storage, so callers must save it with
            // SetPostponedAlarmParamsToStorage first.
            CancelPostponedAlarm(context);
            // Loads the postponed alert time that was saved to the storage.
            int originalHour, originalMinute;
            if (LoadPostponedAlarmParamsFromStorage(out originalHour, out originalMinute))
                SetAlarm(context, originalHour, originalMinute, POSTPONED_ID);
        }

        public static void CancelPostponedAlarm(Context context)
        {
            // Loads the postponed alert time that was saved to the storage.
            int originalHour, originalMinute;
            // This loads the time of the planned alarm. IF THE PLANNED ALARM DATE WAS changed e.g. the next day, 
            // then the pending intent has different Extra values and will wrongly cancell the intent for todays pending alarm.
            if (LoadPostponedAlarmParamsFromStorage(out originalHour, out originalMinute))
                RemoveAlarm(context, originalHour, originalMinute, POSTPONED_ID);
        }

        /// <summary>
        /// Sets the alarm on a background worker, so that the screen doesn't freeze.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="hour"></param>
        /// <param name="minute"></param>
        /// <param name="id"></param>
        private static void SetAlarm(Context context, int hour, int minute, int id) 
        {            
            // Returns before the alarm is set. Errors are caught inside SetAlarmBG, since no
            // completion handler is attached.
            BackgroundWorker bgw_SetAlarm = new BackgroundWorker();
            bgw_SetAlarm.DoWork += SetAlarmBG;
            bgw_SetAlarm.RunWorkerAsync(new Tuple<Context, int, int, int>(context, hour, minute, id));
        }

        private static void SetAlarmBG(object sender, DoWorkEventArgs e)
        {
            var arg = (Tuple<Context, int, int, int>)e.Argument;
            Context context = arg.Item1;
            int hour = arg.Item2;
            int minute = arg.Item3;
            int id = arg.Item4;

            try
            {
                PendingIntent alarmPendingIntent = CreatePendingIntent(context, hour, minute, id);
                AlarmManager manager = (AlarmManager)context.GetSystemService(Context.AlarmService);
                Log.Debug("AlarmService", "Alarm set: " + hour + ":" + minute + ". ID: " + id);

                // Despite the name, this is an absolute wall-clock time in ms, as RtcWakeup
                // expects.
                long milisUntilNextCheck = GetMilisecondsUntilNextCheck(hour, minute);

                // From API 19, Set may be deferred by the system; SetExact keeps the exact time.
                if ((int)Build.VERSION.SdkInt >= 19)
                    manager.SetExact(AlarmType.RtcWakeup, milisUntilNextCheck, alarmPendingIntent);
                else
                    manager.Set(AlarmType.RtcWakeup, milisUntilNextCheck, alarmPendingIntent);
            }
            catch (System.Exception exc)
            {
                ExceptionLogger.LogException(exc);
            }
        }

        private static void RemoveAlarm(Context context, int hour, int minute, int id)
        {
            try
            {
                PendingIntent alarmPendingIntent = CreatePendingIntent(context, hour, minute, id);
                AlarmManager manager = (AlarmManager)context.GetSystemService(Context.AlarmService);
                manager.Cancel(alarmPendingIntent);
                Log.Debug("AlarmService", "Previous alarm canceled. ID: " + id);
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc);
            }
        }

        /// <summary>
        /// Returns the wall clock time in milliseconds of the next occurrence of the given hour and minute.
        /// Arguments are e.g.: timeHour = "6", timeMinute = "30"
        /// </summary>
        /// <param name="hour"></param>
        /// <param name="minute"></param>
        /// <returns></returns>
        public static Int64 GetMilisecondsUntilNextCheck(int hour, int minute)
        {
            // Example: at 07:00 with an alarm of 06:30, the target is 06:30 the next day, so
            // 84,600,000 ms are added to the Java calendar's current time. The offset is at most
            // one day, well inside Int32.
            DateTime now = Helpers.Operations.GetCorrectNow();
            DateTime nextAlert = now.Date.AddHours(hour).AddMinutes(minute);
            TimeSpan timer = nextAlert - now;
            // When now equals the alarm time, the offset is 0 and the alarm is due at once.
            if (now > nextAlert)
            {
                nextAlert = nextAlert.AddDays(1);
                timer = nextAlert - now;
            }

            using (Java.Util.Calendar calendar = Java.Util.Calendar.GetInstance(Java.Util.TimeZone.Default))
            {
                // Ceiling rounds a fractional ms up, so the target is never before the alarm time.
                calendar.Add(Java.Util.CalendarField.Millisecond, (Int32)Math.Ceiling(timer.TotalMilliseconds));
                return calendar.TimeInMillis;
            }
        }

        /// <summary>
        /// Creates the pending intent that starts the AlarmService with the alarm's time as extras.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="hour"></param>
        /// <param name="minute"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private static PendingIntent CreatePendingIntent(Context context, int hour, int minute, int id)
        {
            Intent alarmIntent = new Intent(context, typeof(AlarmService));
            alarmIntent.PutExtra("id", id);
            alarmIntent.PutExtra("name", INTENT_NAME);
            alarmIntent.PutExtra(HOUR, hour.ToString(System.Globalization.CultureInfo.InvariantCulture));
            alarmIntent.PutExtra(MINUTE, minute.ToString(System.Globalization.CultureInfo.InvariantCulture));
            alarmIntent.PutExtra("alarmTone", "default");
            // The id is the request code. It keeps the daily (0) and postponed (1) pending intents
            // apart, so each can be canceled alone.
            return PendingIntent.GetService(context, id, alarmIntent, 0); // Pending intent should be unique.
        }

        public static void SetAlarmParamsToStorage(int hour, int minute)
        {
            IsoStorage.Save(KEY_HOUR, hour.ToString(System.Globalization.CultureInfo.InvariantCulture));
            IsoStorage.Save(KEY_MINUTE, minute.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        // Returns false with 0:00 when either key is missing or empty. Non-numeric stored text
        // throws FormatException to the caller.
        public static bool LoadAlarmParamsFromStorage(out int hour, out int minute)
        {
            string hourString = IsoStorage.Load(KEY_HOUR);
            string minuteString = IsoStorage.Load(KEY_MINUTE);

            if (!String.IsNullOrEmpty(hourString) && !String.IsNullOrEmpty(minuteString))
            {
                hour = Convert.ToInt32(hourString);
                minute = Convert.ToInt32(minuteString);
                return true;
            }
            hour = 0;
            minute = 0;
            return false;
        }

        public static void SetPostponedAlarmParamsToStorage(int hour, int minute)
        {
            IsoStorage.Save(POSTPONED_KEY_HOUR, hour.ToString(System.Globalization.CultureInfo.InvariantCulture));
            IsoStorage.Save(POSTPONED_KEY_MINUTE, minute.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        // Same rules as LoadAlarmParamsFromStorage, applied to the postponed keys.
        private static bool LoadPostponedAlarmParamsFromStorage(out int hour, out int minute)
        {
            string hourString = IsoStorage.Load(POSTPONED_KEY_HOUR);
            string minuteString = IsoStorage.Load(POSTPONED_KEY_MINUTE);
            if (!String.IsNullOrEmpty(hourString) && !String.IsNullOrEmpty(minuteString))
            {
                hour = Convert.ToInt32(hourString);
                minute = Convert.ToInt32(minuteString);
                return true;
            }
            hour = 0;
            minute = 0;
            return false;
        }
    }

    /// <summary>
    /// Service started by the alarm's pending intent. It starts Activity1 and schedules the next alarm.
    /// </summary>
    [Service]
    public class AlarmService : Service
    {
        /// <summary>
        /// Set by the constructor, so it is null until a service instance exists.
        /// </summary>
        public static string TAG;
        private const string ALARM_INTENT = "com.ralrenor.fire_alarm";
        private AlarmComponent alarmReceiver = new AlarmComponent(); // alarmReceiver

        public AlarmService()
        {
            TAG = typeof(AlarmService).Name;
        }

        public override void OnStart(Intent intent, int startId)
        {
            base.OnStart(intent, startId);

            Log.Debug(TAG, "AlarmService started");
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            Log.Debug(TAG, "AlarmService stopped");
        }

        /// <summary>
        /// Binding is not supported; the service is only started.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        /// <summary>
        /// The wake lock is taken before the activity starts and is released by
        /// AlarmComponent.StopAlarmSound.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // keep the device awake while the app starts
            WakeLock.Acquire(Application.Context, TAG);
            try
            {
                Intent intentNotify = new Intent(this, typeof(Activity1));
                // NewTask is required to start an activity from a service context.
                intentNotify.AddFlags(ActivityFlags.NewTask);
                intentNotify.AddFlags(ActivityFlags.ReorderToFront);
                // Passes the HOUR and MINUTE extras on to the activity.
                intentNotify.PutExtras(intent); // extras include the alarm's hour and minute
                StartActivity(intentNotify);

                Android.Util.Log.Debug(TAG, "AlarmService OnStartCommand: alarm fired, starting Activity1");

                // Also cancels the postponed alarm. A daily firing therefore drops a pending
                // snooze, and a snooze firing reschedules the daily alarm.
                AlarmManagerHelper.StartAlarm(this);
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc);
                Android.Util.Log.Debug(TAG, "ERROR: AlarmService OnStartCommand");
            }

            return base.OnStartCommand(intent, flags, startId);
        }
    }
}
