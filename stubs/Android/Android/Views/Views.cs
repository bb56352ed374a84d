// Stand-in for Xamarin.Android's Android.Views, Android.Views.Animations, Android.Widget and Android.Util:
// the native views RalreNor lays over the game (camera overlay, toasts) keep their state; nothing of them
// is drawn. A toast is written to the device log, where the host also shows it.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using AndroidStandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum SystemUiFlags { Visible = 0, LowProfile = 1, HideNavigation = 2, Fullscreen = 4, LayoutStable = 256, LayoutHideNavigation = 512, LayoutFullscreen = 1024, Immersive = 2048, ImmersiveSticky = 4096 }

    public enum StatusBarVisibility { Visible = 0, Hidden = 1 }

    [Flags]
    public enum GravityFlags { CenterHorizontal = 1, Center = 17, Bottom = 80 }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80, Fullscreen = 0x400, ForceNotFullscreen = 0x800, DismissKeyguard = 0x400000,
        ShowWhenLocked = 0x80000, TurnScreenOn = 0x200000,
    }

    public partial class MotionEvent : Java.Lang.Object
    {
        readonly float x, y;
        public MotionEvent(float x, float y) { this.x = x; this.y = y; }
        public float GetX() => x;
        public float GetY() => y;
    }

    public partial class View : Java.Lang.Object
    {
        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        IOnTouchListener touchListener;

        public View(Context context) { }
        protected View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }
        public View(Context context, Android.Util.IAttributeSet attrs) { }
        public View(Context context, Android.Util.IAttributeSet attrs, int defStyle) { }

        public ViewStates Visibility { get; set; }
        public float Alpha { get; set; } = 1f;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public Color BackgroundColor { get; private set; }
        public (int Left, int Top, int Right, int Bottom) Padding { get; private set; }
        public (int Left, int Top, int Right, int Bottom) Frame { get; private set; }
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }

        public event EventHandler Click;

        public void SetBackgroundColor(Color color) => BackgroundColor = color;
        public void SetPadding(int left, int top, int right, int bottom) => Padding = (left, top, right, bottom);
        public void SetOnTouchListener(IOnTouchListener listener) => touchListener = listener;
        /// <summary>
        /// Does nothing in this stub, whereas Android starts the animation on the view.
        /// </summary>
        public void StartAnimation(Android.Views.Animations.Animation animation) { }
        /// <summary>
        /// Always passes changed as true, whereas Android passes true only when the new bounds
        /// differ from the old ones.
        /// </summary>
        public void Layout(int l, int t, int r, int b) { Frame = (l, t, r, b); OnLayout(true, l, t, r, b); }
        protected void SetMeasuredDimension(int width, int height) { MeasuredWidth = width; MeasuredHeight = height; }
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) { }
        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
        protected virtual void OnDraw(Canvas canvas) { }

        /// <summary>A touch on this view (the host delivers touches to visible overlay views).</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e) => (touchListener?.OnTouch(this, e) ?? false) || OnTouchEvent(e);

        /// <summary>Clicks the view, as a tap on it would.</summary>
        public void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public partial class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        protected ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public ViewGroup(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public int ChildCount => children.Count;
        /// <summary>
        /// A null child is skipped and a child that already has a parent is added anyway, whereas
        /// Android throws in both cases.
        /// </summary>
        public void AddView(View child) { if (child != null) children.Add(child); }
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public void RemoveAllViews() => children.Clear();

        public partial class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public partial class SurfaceView : View
    {
        public SurfaceView(Context context) : base(context) { }
        public void SetZOrderMediaOverlay(bool isMediaOverlay) { }
    }

    public partial class Display : Java.Lang.Object
    {
        /// <summary>
        /// Width and Height give the full screen size, the same as GetRealSize, while Android's may
        /// leave out system decorations such as the navigation bar.
        /// </summary>
        public int Width => Device.ScreenSize.Width;
        public int Height => Device.ScreenSize.Height;
        public void GetRealSize(Point outSize) { outSize.X = Width; outSize.Y = Height; }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    internal sealed partial class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    /// <summary>The activity's window: its flags, and the decor view that carries the system-UI flags.</summary>
    public partial class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }
        public View DecorView { get; } = new View(null);
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
    }

    public partial class ViewConfiguration : Java.Lang.Object
    {
        public static ViewConfiguration Get(Context context) => new ViewConfiguration();
        /// <summary>
        /// Always false here; Android reports whether the device has a hardware menu key.
        /// </summary>
        public bool HasPermanentMenuKey => false;
    }
}

namespace Android.Views.Animations
{
    public enum Dimension { Absolute = 0, RelativeToSelf = 1, RelativeToParent = 2 }

    public partial class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
        public bool FillAfter { get; set; }
    }

    public partial class RotateAnimation : Animation
    {
        public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue)
        {
            // The pivot types and values are discarded; only the two angles are kept.
            FromDegrees = fromDegrees; ToDegrees = toDegrees;
        }
        public float FromDegrees { get; }
        public float ToDegrees { get; }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public partial class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public partial class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public partial class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        protected RelativeLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public RelativeLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public partial class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; }
        public float TextSize { get; private set; }
        /// <summary>
        /// The unit is ignored and the size stored as given, whereas Android converts it to pixels
        /// before storing it.
        /// </summary>
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size) => TextSize = size;
    }

    public partial class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public Android.Graphics.Drawables.Drawable Drawable { get; private set; }
        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) => Drawable = drawable;
        public void SetScaleType(ScaleType scaleType) { }

        public enum ScaleType { FitXy = 1, Center = 5 }
    }

    public partial class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public partial class Toast : Java.Lang.Object
    {
        /// <summary>The last toast shown (the host draws it over the game for a while).</summary>
        public static Toast Last { get; private set; }

        Toast(Context context, string text)
        {
            var layout = new LinearLayout(context);
            layout.AddView(new TextView(context) { Text = text });
            View = layout;
            Text = text;
        }

        public string Text { get; }
        public View View { get; }
        public DateTime ShownAt { get; private set; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text);

        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { }

        public void Show()
        {
            ShownAt = DateTime.Now;
            Last = this;
            Device.Log("toast", Text);
        }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

    public interface IAttributeSet { }

    public static partial class Log
    {
        /// <summary>Android's logcat: kept out of the device log, printed only when RALRENOR_LOGCAT is set.</summary>
        public static int Debug(string tag, string msg)
        {
            // Returns 0 either way, whereas Android's Log returns the number of bytes written.
            if (Environment.GetEnvironmentVariable("RALRENOR_LOGCAT") != null) Console.WriteLine("D/" + tag + ": " + msg);
            return 0;
        }

        /// <summary>
        /// Info and Error print with the D/ prefix, not at their own priority as on Android.
        /// </summary>
        public static int Info(string tag, string msg) => Debug(tag, msg);
        public static int Error(string tag, string msg) => Debug(tag, msg);
    }
}

namespace Android
{
    public static partial class Resource
    {
        public static partial class Attribute
        {
            public const int StatePressed = 16842919;
            public const int StateFocused = 16842908;
        }
    }
}
