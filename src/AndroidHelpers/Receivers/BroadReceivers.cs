using Android.App;
using Android.Content;
using Android.Database;
using Android.Provider;
using Android.Speech;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.AndroidHelpers.Listeners.GPS;
using RalreNor.AndroidHelpers.Observers;

namespace RalreNor.AndroidHelpers.Receivers
{
    /// <summary>
    /// The app's links to the phone while the activity lives: battery, screen on/off, SOS location,
    /// SMS sent/delivered reports, the observers of SMS, contacts, calls and photos, text to speech
    /// and speech recognition.
    /// </summary>
    public static class BroadReceivers
    {
        public static BatteryHelper Battery = new BatteryHelper();
        public static ScreenReceiver ScreenStateReceiver = new ScreenReceiver();
        public static GPSLogic SosGPS = new GPSLogic();

        /// <summary>
        /// Filled only by OnCreate. OnDestroy loops over it, so OnDestroy must not run before
        /// OnCreate.
        /// </summary>
        private static ContentObserver[] observers;
        private static SpeechRecognizer speechRecognizer;

        /// <summary>
        /// Sets up every phone link the activity needs. Each registration made here is undone in
        /// OnDestroy, and both must use the same activity instance.
        /// </summary>
        public static void OnCreate()
        {
            Activity activity = Microsoft.Xna.Framework.Game.Activity;

            IntentFilter screenFilter = new IntentFilter(Intent.ActionScreenOn);
            screenFilter.AddAction(Intent.ActionScreenOff);
            activity.RegisterReceiver(ScreenStateReceiver, screenFilter);

            SMSHelper.RegisterReceivers();

            // This array and uris below are parallel: observer i watches uri i. Keep the same
            // order and length in both.
            observers = new ContentObserver[] { new SMSContentObserver(), new ContactContentObserver(), new CallContentObserver(), new GalleryContentObserver() };
            Android.Net.Uri[] uris = { Android.Net.Uri.Parse("content://sms"), ContactsContract.Contacts.ContentUri, CallLog.Calls.ContentUri, MediaStore.Images.Media.ExternalContentUri };
            for (int i = 0; i < observers.Length; i++)
            {
                // true means notifyForDescendants, so changes under child URIs, such as a single
                // row, also reach the observer.
                activity.ContentResolver.RegisterContentObserver(uris[i], true, observers[i]);
            }

            SosGPS.OnCreate();
            TTS.OnCreate();
        }

        public static void OnDestroy()
        {
            Activity activity = Microsoft.Xna.Framework.Game.Activity;

            // Mirrors OnCreate. UnregisterReceiver throws if the receiver was not registered with
            // this activity.
            activity.UnregisterReceiver(ScreenStateReceiver);
            SMSHelper.UnregisterReceivers();
            foreach (ContentObserver observer in observers)
            {
                activity.ContentResolver.UnregisterContentObserver(observer);
            }
            SosGPS.OnDestroy();

            // The recognizer exists only after StartSpeechRecognition has run. Nulling it lets a
            // later start create a fresh one.
            if (speechRecognizer != null)
            {
                speechRecognizer.Destroy();
                speechRecognizer = null;
            }
        }

        /// <summary>
        /// Keeps the launcher's process alive: a service in the foreground, with its icon in the status bar.
        /// </summary>
        public static void StartForegroundService()
        {
            Context context = Android.App.Application.Context;
            context.StartService(new Intent(context, typeof(KeepAliveService)));
        }

        /// <summary>
        /// Listens for speech (again after every result); the words go to the app via SpeechRecognitionListener.
        /// </summary>
        public static void StartSpeechRecognition()
        {
            Activity activity = Microsoft.Xna.Framework.Game.Activity;
            // SpeechRecognizer has to be created and called on the main thread, which is why all
            // of this runs inside RunOnUiThread.
            activity.RunOnUiThread(() =>
            {
                // Created once and then reused by every start until OnDestroy.
                if (speechRecognizer == null)
                {
                    speechRecognizer = SpeechRecognizer.CreateSpeechRecognizer(activity);
                    speechRecognizer.SetRecognitionListener(new SpeechRecognitionListener());
                }
                Intent intent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
                intent.PutExtra(RecognizerIntent.ExtraLanguageModel, RecognizerIntent.LanguageModelFreeForm);
                speechRecognizer.StartListening(intent);
            });
        }

        public static void StopSpeechRecognition()
        {
            Microsoft.Xna.Framework.Game.Activity.RunOnUiThread(() =>
            {
                if (speechRecognizer != null)
                    speechRecognizer.StopListening();
            });
        }
    }

    [Service]
    public class KeepAliveService : Service
    {
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Notification id 1. StartForeground needs a non-zero id and a notification with a
            // small icon.
            StartForeground(1, new Notification.Builder(this).SetSmallIcon(Resource.Drawable.Notification).Build());
            // Sticky: if the system kills the process, it recreates the service and calls this
            // again with a null intent, which is not read here.
            return StartCommandResult.Sticky;
        }

        public override Android.OS.IBinder OnBind(Intent intent)
        {
            // Started only, never bound.
            return null;
        }
    }
}
