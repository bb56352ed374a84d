using System;

using Android.Views;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace RalreNor.AndroidHelpers
{
    public class MyOnTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        public bool OnTouch(View v, MotionEvent e)
        {
            // GetX and GetY are relative to the touched view, not the screen.
            var pos = new Vector2(e.GetX(), e.GetY());

            // We call the event on the Activity
            ((Activity1)Microsoft.Xna.Framework.Game.Activity).OnTouchPressedOverActivity(pos);

            // Returning false causes other events to be sent to Microsoft XNA
            return false;
        }

    }
}
