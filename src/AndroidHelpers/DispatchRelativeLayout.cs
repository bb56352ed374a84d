/*
 * A RelativeLayout whose touch dispatch simply defers to the base class, so touches reach children
 * as usual. Its constructors mirror the base ones, including the handle-based form used when the
 * runtime wraps an existing Java instance.
 */
using System;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Views;

using Microsoft.Xna.Framework;

namespace RalreNor.AndroidHelpers
{
    public class DispatchRelativeLayout : Android.Widget.RelativeLayout
    {
        protected DispatchRelativeLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {

        }

        public DispatchRelativeLayout(Context context) : base(context) { }
        public DispatchRelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public DispatchRelativeLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            return base.DispatchTouchEvent(e);
        }       
    }
}
