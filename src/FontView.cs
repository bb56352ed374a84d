using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace RalreNor
{
    /// <summary>
    /// Replays FontActions in list order on every draw.
    /// </summary>
    public class FontView : View
    {
        /// <summary>
        /// IsStringAction picks which fields apply: the text fields for strings, Rectangle
        /// otherwise.
        /// </summary>
        public class FontAction
        {
            public bool IsStringAction;

            //string params
            public string Text;
            public Color PaintColor;
            public float TextSize;
            public Microsoft.Xna.Framework.Vector2 Position;

            //rectangle params
            public Rect Rectangle;
        }

        private Paint paint;
        private Paint inversePaint;

        public List<FontAction> FontActions = new List<FontAction>();
        
        public FontView(Context context)
            : base(context)
        {
            Typeface tf = Typeface.CreateFromAsset(Microsoft.Xna.Framework.Game.Activity.Assets, "AndroidFonts/DejaVuSans.ttf");
            paint = new Paint(PaintFlags.AntiAlias);
            paint.SetTypeface(tf);
            inversePaint = new Paint(PaintFlags.AntiAlias);
            // Clear mode makes the pixels under the rectangle transparent instead of painting a
            // color.
            inversePaint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.Clear)); 
        }

        protected override void OnDraw(Canvas canvas)
        {
            // Order matters: a later rectangle erases earlier text, and later text draws over a
            // cleared area.
            for (var i = 0; i < FontActions.Count; i++)
            {
                if (FontActions[i].IsStringAction)
                {
                    var action = FontActions[i];
                    // The paint is shared, so color and size are set again for each action.
                    paint.Color = action.PaintColor;
                    paint.TextSize = action.TextSize;
                    // Position.Y is the text baseline, not its top.
                    canvas.DrawText(action.Text, action.Position.X, action.Position.Y, paint);
                }
                else
                {
                    var action = FontActions[i];
                    canvas.DrawRect(action.Rectangle, inversePaint);
                }
            }
            base.OnDraw(canvas);
        }
    }
}
