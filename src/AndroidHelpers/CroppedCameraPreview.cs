/*
 * A ViewGroup that asks its parent for a fixed 400×400 size and, on each layout pass, stretches
 * the activity's camera surface and relative layout to fixed 1920×1080 bounds at the origin.
 */
using System.Linq;

using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.Views;
using Android.Widget;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace RalreNor.AndroidHelpers
{
    public class CroppedCameraPreview : ViewGroup //extend from view group enables the use of "onLayout"
    {
        public CroppedCameraPreview(Context context)
            : base(context)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            //set the Measurement for the Surface
            base.SetMeasuredDimension(400, 400);
        }

        /// <summary>
        /// The bounds passed in are ignored, and nothing is placed until Activity1.CamSurfaceView
        /// is set.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {

            if (Activity1.CamSurfaceView != null)
            {
                ((Android.Views.View)Activity1.CamSurfaceView).Layout(0, 0,1920,1080);
                ((Android.Views.View)Activity1.CamRelLayout).Layout(0, 0, 1920, 1080);
            }
        }

    }
}
