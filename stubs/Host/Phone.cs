// The phone's part in running RalreNor (the rest of Android is the stand-in in stubs/Android): reads the app's
// manifest, creates its Application and launcher activity, runs the activity's OnCreate on a game thread (as
// Android's GL thread runs the game) and makes the calling thread Android's UI thread: lifecycle calls, posted
// actions, broadcasts, alarms, the activities the app starts, and typed commands for what only the radio or
// the microphone could do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace AndroidStandIn
{
    public sealed class Phone : Java.Lang.Thread.IUncaughtExceptionHandler
    {
        public const string Help = "commands: sms <number> <text> | missed <number> | say <words> | screen off | screen on";
        const string AppAssembly = "RalreNor";
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";

        sealed record Component(string Name, Type Type, bool Enabled, List<IntentFilter> Filters);

        readonly List<Component> activities = new List<Component>();
        List<Component> receivers;
        Component launcher;
        volatile Activity activity;
        volatile bool gameEnded;
        bool resumed, destroyed;
        long nextAlarmCheck;

        /// <summary>The exception that ended the app, as Android's "has stopped".</summary>
        public Exception Crash { get; private set; }
        public bool Ended => destroyed || Crash != null;

        [DllImport("libc")] static extern int setenv(string name, string value, int overwrite);

        /// <summary>Starts the app from its manifest (Properties/AndroidManifest.xml in the app's output folder).
        /// The calling thread becomes the UI thread: call PumpUntil on it.</summary>
        public static Phone Start()
        {
            // No sound device under Xvfb: OpenAL (which reads the C environment) must use its null driver.
            if (Environment.GetEnvironmentVariable("ALSOFT_DRIVERS") == null) setenv("ALSOFT_DRIVERS", "null", 0);
            var phone = new Phone();
            phone.Boot();
            return phone;
        }

        void Boot()
        {
            UiThread.BindCurrentThread();
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root;
            Device.PackageName = (string)manifest.Attribute("package");
            var app = manifest.Element("application");
            Component Read(XElement e) => new Component((string)e.Attribute(A + "name"), Type.GetType((string)e.Attribute(A + "name") + ", " + AppAssembly, true),
                (string)e.Attribute(A + "enabled") != "false", e.Elements("intent-filter").Select(f =>
                {
                    var filter = new IntentFilter();
                    foreach (var a in f.Elements("action")) filter.AddAction((string)a.Attribute(A + "name"));
                    foreach (var c in f.Elements("category")) filter.AddCategory((string)c.Attribute(A + "name"));
                    return filter;
                }).ToList());
            receivers = app.Elements("receiver").Select(Read).Where(r => r.Enabled).ToList();
            foreach (var r in receivers)
                foreach (var f in r.Filters) Broadcasts.RegisterManifestReceiver(r.Type, f);
            activities.AddRange(app.Elements("activity").Select(Read));
            launcher = activities.First(a => a.Filters.Any(f => f.Actions.Contains(Intent.ActionMain) && f.Categories.Contains(Intent.CategoryLauncher)));

            Host.StartActivity = (context, intent) => Open(intent);
            Host.MovedToBack = a => Device.Log("phone", "the app would leave the screen; this phone has no other screen to show");
            Host.KillProcess = Kill;
            Packages.Install(); // the first start on a device folder is the app's installation there
            Java.Lang.Thread.DefaultUncaughtExceptionHandler = this;

            var application = (Application)Activator.CreateInstance(Read(app).Type, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            application.OnCreate();
            // Starting this program is switching the phone on (its alarms are gone): Android tells the receivers of
            // BOOT_COMPLETED before the launcher starts.
            SystemBroadcast(Intent.ActionBootCompleted);
            UiThread.Pump(0);

            new Thread(() =>
            {
                try
                {
                    // In a test process another test may have made a Game before: MonoGame's graphics calls must come
                    // from the thread that first touched MonoGame (make it this one), and the GL context that game left
                    // to be deleted by the next game loop belongs to a window that is gone (forget it).
                    typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetField("_mainThreadId", BindingFlags.NonPublic | BindingFlags.Static)
                        .SetValue(null, Environment.CurrentManagedThreadId);
                    ((System.Collections.IList)typeof(Microsoft.Xna.Framework.Graphics.GraphicsDevice).GetField("_disposeContexts", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
                    activity = (Activity)Activator.CreateInstance(launcher.Type);
                    activity.Intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetComponent(new ComponentName(Device.PackageName, launcher.Name));
                    // On Android game.Run() returns at once; on DesktopGL it blocks until the window closes,
                    // so OnCreate (and any line after game.Run() in it) returns only at exit here.
                    ActivityThread.Create(activity, null);
                }
                catch (Exception ex) { Uncaught(ex); }
                gameEnded = true;
            }) { Name = "GLThread", IsBackground = true }.Start();
        }

        /// <summary>Works as the UI thread until done() holds, the app has ended, or the time is up; returns done().</summary>
        public bool PumpUntil(Func<bool> done, int timeoutMs)
        {
            UiThread.BindCurrentThread();
            var time = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && !Ended && (timeoutMs < 0 || time.ElapsedMilliseconds < timeoutMs))
            {
                try { Step(); }
                catch (Exception ex) { Uncaught(ex); }
            }
            return done();
        }

        void Step()
        {
            if (!resumed && !gameEnded)
            {
                // On Android the UI thread is in OnCreate until game.Run() returns: here, until the game is up.
                if (!TouchPanel.AppInitialized) { Thread.Sleep(20); return; }
                resumed = true;
                ActivityThread.Start(activity);
                ActivityThread.Resume(activity);
                activity.OnWindowFocusChanged(true);
            }
            UiThread.Pump(20);
            if (gameEnded && Crash == null)
            {
                destroyed = true;
                if (resumed)
                {
                    ActivityThread.Pause(activity);
                    ActivityThread.Stop(activity);
                }
                ActivityThread.Destroy(activity);
            }
            if (Environment.TickCount64 >= nextAlarmCheck)
            {
                nextAlarmCheck = Environment.TickCount64 + 1000;
                Alarms.FireDue(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            }
        }

        /// <summary>Closes the app's window and lets the app finish; then the host is gone from this process.</summary>
        public void Stop()
        {
            if (!Ended)
            {
                AndroidGameActivity.Current?.Game?.Exit();
                PumpUntil(() => Ended, 30000);
            }
            Host.StartActivity = null;
            Host.MovedToBack = null;
            Host.KillProcess = null;
            UiThread.Unbind();
        }

        /// <summary>An activity the app starts: its own (or the home screen) gets the intent; a call is placed;
        /// anything else belongs to another app, which is not on this phone.</summary>
        void Open(Intent intent)
        {
            ownStartAt = intent.ComponentType == launcher.Type ? Environment.TickCount64 : ownStartAt;
            bool home = intent.Action == Intent.ActionMain && intent.Categories.Contains(Intent.CategoryHome);
            if (home || intent.ComponentType == launcher.Type || intent.Component?.ClassName == launcher.Name)
            {
                var otherHomes = activities.Where(a => home && a != launcher && Enabled(a) && a.Filters.Any(f => f.Categories.Contains(Intent.CategoryHome)));
                if (otherHomes.Any())
                    Device.Log("phone", "Android asks which home screen to use: " + launcher.Name + ", " + string.Join(", ", otherHomes.Select(a => a.Name)) + " or the phone's launcher");
                else
                    UiThread.PostLater(() =>
                    {
                        // An activity is always paused before it receives a new intent.
                        ActivityThread.Pause(activity);
                        ActivityThread.NewIntent(activity, intent);
                        ActivityThread.Resume(activity);
                    });
            }
            else if (intent.Action == "android.intent.action.CALL" && intent.Data?.Scheme == "tel")
            {
                string number = Uri.UnescapeDataString(intent.Data.ToString().Substring(4));
                Device.Log("phone", "calling " + number);
                Providers.AddCallLogEntry(number, 2, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), 0, false);
            }
            else
                Device.Log("phone", "would open another app: " + intent + (intent.Package != null ? " in " + intent.Package : ""));
        }

        long ownStartAt = -10000;

        /// <summary>The process ends; Android starts it again for an activity start the app asked for just before (a restart).</summary>
        void Kill()
        {
            if (Environment.TickCount64 - ownStartAt < 2000)
            {
                var args = Environment.GetCommandLineArgs();
                bool viaDotnet = Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet";
                var start = new System.Diagnostics.ProcessStartInfo(Environment.ProcessPath) { UseShellExecute = false };
                foreach (var a in viaDotnet ? args : args.Skip(1)) start.ArgumentList.Add(a);
                Device.Log("phone", "restarting the app");
                System.Diagnostics.Process.Start(start);
            }
            Environment.Exit(0);
        }

        static bool Enabled(Component c) => PackageManager.Instance.GetComponentEnabledSetting(new ComponentName(Device.PackageName, c.Name)) switch
        {
            ComponentEnabledState.Enabled => true,
            ComponentEnabledState.Disabled => false,
            _ => c.Enabled,
        };

        /// <summary>One typed command (see Help).</summary>
        public void Command(string line)
        {
            var p = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 3 && p[0] == "sms")
            {
                var intent = new Intent("android.provider.Telephony.SMS_RECEIVED");
                intent.PutExtra("pdus", Java.Lang.Object.Wrap(new[] { Android.Telephony.SmsMessage.CreatePdu(p[1], p[2]) }));
                Broadcasts.Send(intent);
            }
            else if (p.Length == 2 && p[0] == "missed")
                Providers.AddCallLogEntry(p[1], 3, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), 0, true);
            else if (p.Length == 2 && p[0] == "screen" && (p[1] == "off" || p[1] == "on"))
                SystemBroadcast(p[1] == "off" ? Intent.ActionScreenOff : Intent.ActionScreenOn);
            else if (p.Length >= 2 && p[0] == "say")
            {
                if (!Android.Speech.SpeechRecognizer.Hear(line.Trim().Substring(3).Trim())) Console.WriteLine("nobody is listening");
            }
            else
                Console.WriteLine(Help);
        }

        /// <summary>A broadcast of the phone's own, to the receivers the manifest or the app registered for it.</summary>
        void SystemBroadcast(string action)
        {
            var intent = new Intent(action);
            Device.Log("phone", action + " to " + string.Join(", ", receivers.Where(r => r.Filters.Any(f => f.Matches(intent))).Select(r => r.Name)
                .Append(Broadcasts.RegisteredCount(action) + " receiver(s) the app registered")));
            Broadcasts.Send(intent);
        }

        /// <summary>What Xamarin.Android does with an exception no code caught: the managed handlers, then the Java
        /// thread's handler, whose default ends the app.</summary>
        void Uncaught(Exception ex)
        {
            if (AndroidEnvironment.RaiseUnhandled(ex)) return;
            try { Java.Lang.Thread.CurrentThread().DispatchUncaughtException(ex as Java.Lang.Throwable ?? new Java.Lang.Throwable(ex.ToString())); }
            finally { Crash ??= ex; }
        }

        public void UncaughtException(Java.Lang.Thread thread, Java.Lang.Throwable ex) => Device.Log("AndroidRuntime", "FATAL EXCEPTION: " + ex.Message);
    }
}
