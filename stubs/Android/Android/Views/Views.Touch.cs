// Stand-in for Android's layout and touch dispatch through an activity's views (View.layout, ViewGroup.dispatchTouchEvent,
// View.onTouchEvent): a layout puts each child in its parent's padded box, at the size its LayoutParams give or filling
// the box; a press goes to the top-most visible view under it that takes it (a view with a Click handler does, and is
// clicked when the finger lifts over it), and the rest of that touch follows it.
using System.Linq;

namespace Android.Views
{
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }

    public partial class MotionEvent
    {
        public MotionEvent(MotionEventActions action, float x, float y) : this(x, y) { Action = action; }
        public MotionEventActions Action { get; }
    }

    public partial class View
    {
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (Click != null && e.Action == MotionEventActions.Up && e.GetX() >= 0 && e.GetY() >= 0
                && e.GetX() < Frame.Right - Frame.Left && e.GetY() < Frame.Bottom - Frame.Top)
                PerformClick();
            return Click != null;
        }
    }

    public partial class ViewGroup
    {
        View touchTarget;

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            for (int i = 0; i < ChildCount; i++)
            {
                var c = GetChildAt(i);
                int w = c.LayoutParameters?.Width > 0 ? c.LayoutParameters.Width : r - l - Padding.Left - Padding.Right;
                int h = c.LayoutParameters?.Height > 0 ? c.LayoutParameters.Height : b - t - Padding.Top - Padding.Bottom;
                c.Layout(Padding.Left, Padding.Top, Padding.Left + w, Padding.Top + h);
            }
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
                touchTarget = Enumerable.Range(1, ChildCount).Select(i => GetChildAt(ChildCount - i)).FirstOrDefault(c => c.Visibility == ViewStates.Visible
                    && e.GetX() >= c.Frame.Left && e.GetX() < c.Frame.Right && e.GetY() >= c.Frame.Top && e.GetY() < c.Frame.Bottom
                    && c.DispatchTouchEvent(new MotionEvent(e.Action, e.GetX() - c.Frame.Left, e.GetY() - c.Frame.Top)));
            else if (touchTarget != null)
                return touchTarget.DispatchTouchEvent(new MotionEvent(e.Action, e.GetX() - touchTarget.Frame.Left, e.GetY() - touchTarget.Frame.Top));
            return touchTarget != null || base.DispatchTouchEvent(e);
        }
    }
}
