// Stand-in for the fork's game view as one of the activity's views and as the source of the game's UI-thread events.
// A touch goes through the activity's content view first (as Android's touch events do), so the native views laid over
// the game (the camera's buttons) can take it. The view's events run on the UI thread while the game loop holds still
// at the end of an Update (as the fork's view, paused between touches, does), still doing the GL work other threads
// hand it meanwhile (a texture the touch's handler makes), so the handler and a Draw never wait for each other.
using System;
using System.Reflection;
using System.Threading;
using Android.Views;
using AndroidStandIn;
using Microsoft.Xna.Framework.Input.Touch;

namespace Microsoft.Xna.Framework
{
    public partial class MonoGameAndroidGameView
    {
        static readonly MethodInfo runGlWork = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
            .GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static);
        static readonly object holdLock = new object();
        static int holdAsked;
        static bool holding, reached;

        /// <summary>Lays out the activity's views (at a press) and hands them the touch; false if it reached the game view or no view took it.</summary>
        static bool TakenByOverlay(TouchLocationState state, Vector2 at)
        {
            var root = AndroidGameActivity.Current?.ContentView;
            if (root == null) return false;
            if (state == TouchLocationState.Pressed) root.Layout(0, 0, Device.ScreenSize.Width, Device.ScreenSize.Height);
            reached = false;
            var action = state == TouchLocationState.Pressed ? MotionEventActions.Down : state == TouchLocationState.Released ? MotionEventActions.Up : MotionEventActions.Move;
            return root.DispatchTouchEvent(new MotionEvent(action, at.X, at.Y)) && !reached;
        }

        /// <summary>
        /// This stub only notes that the touch reached the game view and reports it handled;
        /// Android's passes it to the view's touch listener and onTouchEvent.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e) => reached = true;

        /// <summary>Raises a view event while the game loop holds (waiting at most a second for it to get there).</summary>
        static void WhileGameHolds(Action raise)
        {
            bool ask = AndroidGameActivity.GameThreadId != 0 && Thread.CurrentThread.ManagedThreadId != AndroidGameActivity.GameThreadId;
            if (ask)
                lock (holdLock)
                {
                    holdAsked++;
                    long until = Environment.TickCount64 + 1000;
                    while (!holding && Environment.TickCount64 < until) Monitor.Wait(holdLock, 20);
                }
            try { raise(); }
            finally
            {
                if (ask) lock (holdLock) { holdAsked--; Monitor.PulseAll(holdLock); }
            }
        }

        /// <summary>On the game thread at the end of an Update: holds while the UI thread raises an event, doing queued GL work.</summary>
        internal static void HoldIfAsked()
        {
            if (Thread.CurrentThread.ManagedThreadId != AndroidGameActivity.GameThreadId) return;
            lock (holdLock)
            {
                holding = holdAsked > 0;
                Monitor.PulseAll(holdLock);
                while (holdAsked > 0)
                {
                    runGlWork.Invoke(null, null);
                    Monitor.Wait(holdLock, 2);
                }
                holding = false;
            }
        }
    }
}
