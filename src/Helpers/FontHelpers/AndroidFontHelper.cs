/*
 * Prepares Android text drawing: it owns an off-screen ARGB bitmap with a canvas and an
 * anti-aliased paint, and turns the program's font types, XNA colors and scale into Android text
 * size, paint color and baseline position. CreateNewBitmap must run before the other public
 * methods, because it creates the bitmap, canvas and paint they use. DrawString and MeasureString
 * both overwrite the shared paint's TextSize, so each call sets it again. Typefaces and opaque
 * colors are cached and built once.
 */
using RalreNor.Helpers.FontHelpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Content.Res;
using RalreNor.Screens.Components;
using static RalreNor.FontView;

using XColor = Microsoft.Xna.Framework.Color;
using SColor = System.Drawing.Color;

using PathData = System.Collections.Generic.KeyValuePair<RalreNor.FontView.FontAction, Android.Graphics.Path>;

namespace RalreNor.Helpers.FontHelpers
{
    public class AndroidFontHelper
    {
        public Bitmap FontBitmap;
        Canvas fontCanvas;
        Paint paint;
        /// <summary>
        /// Keyed by asset path, so each font file is read from the assets at most once.
        /// </summary>
        private Dictionary<string, Typeface> loadedFonts = new Dictionary<string, Typeface>();
        private Dictionary<FontHelper.Type, float> fontSizes = new Dictionary<FontHelper.Type, float>();
        private Dictionary<XColor, Android.Graphics.Color> colors = new Dictionary<XColor, Android.Graphics.Color>();
        Android.Graphics.Rect bounds = new Android.Graphics.Rect();

        /// <summary>
        /// Base size for each font type before scaling. A type missing here makes DrawString and
        /// MeasureString throw KeyNotFoundException.
        /// </summary>
        public AndroidFontHelper()
        {
            //Z nejakeho duvodu jsou tyto hodnoty na ostatnich zarizeni o neco vetsi (okolo 8.2% ?), takze to musim zmensit o nejakou konstantu
            fontSizes.Add(FontHelper.Type.Numeric_HugeClock, 66.7f);
            fontSizes.Add(FontHelper.Type.Numeric_DialNumber, 34f);
            fontSizes.Add(FontHelper.Type.LargeItem, 28.2f);
            fontSizes.Add(FontHelper.Type.SmallItem, 21.65f);
            fontSizes.Add(FontHelper.Type.TinyHelperText, 15.753f);
        }

        private Typeface LoadCorrectFont()
        {
            string fileName = "AndroidFonts/DejaVuSans.ttf";
            // The bold setting is read only when the typeface is loaded, so a change takes effect
            // at the next CreateNewBitmap.
            if (Engine.Fonts.IsBoldFontSet())
                fileName = "AndroidFonts/DejaVuSansCondensed-Bold.ttf";

            if (loadedFonts.ContainsKey(fileName))
                return loadedFonts[fileName];

            Typeface t = Typeface.CreateFromAsset(Microsoft.Xna.Framework.Game.Activity.Assets, fileName);
            loadedFonts.Add(fileName, t);
            return t;
        }

        private Android.Graphics.Color GetColorObject(XColor c, float alpha)
        {
            // Opaque requests are cached by XNA color and built from R, G and B only, so c.A is
            // dropped and the result is fully opaque.
            if (alpha >= 1)
            {
                if (colors.ContainsKey(c))
                    return colors[c];

                Android.Graphics.Color androidColor = new Android.Graphics.Color(c.R, c.G, c.B);
                colors.Add(c, androidColor);
                return androidColor;
            }
            else
            {
                // Translucent colors are not cached. The alpha is c.A scaled by the factor and
                // truncated: A 255 with alpha 0.5 gives 127.
                return new Android.Graphics.Color(c.R, c.G, c.B, (byte)(c.A * alpha));
            }
        }

        public void CreateNewBitmap(Microsoft.Xna.Framework.Point displaySize)
        {
            if (FontBitmap != null)
            {
                FontBitmap.Recycle();
                FontBitmap = null;
            }

            FontBitmap = Bitmap.CreateBitmap(displaySize.X, displaySize.Y, Bitmap.Config.Argb8888);

            fontCanvas = new Canvas(FontBitmap);
            paint = new Paint(PaintFlags.AntiAlias);
            Typeface t = LoadCorrectFont();
            paint.SetTypeface(t);
        }

        public void EraseAll()
        {
            FontBitmap.EraseColor(Android.Graphics.Color.Transparent);
        }

        public void EraseRectangle(Rectangle rect)
        {
            FontAction f = new FontAction();
            f.Rectangle = new Android.Graphics.Rect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        public void DrawString(FontParam param, string text, Vector2 realPos, float alpha, XColor color, Vector2 scale)
        {
            // Size is base × Engine.Scale × scale.X; SmallItem 21.65 at Engine.Scale 2 and scale.X
            // 1 gives 43.3. It is set on the paint first because Ascent below depends on it.
            paint.TextSize = fontSizes[param.FontType] * Engine.Scale * scale.X;

            FontAction action = new FontAction();
            action.IsStringAction = true;
            action.PaintColor = this.GetColorObject(color, alpha);
            // Ascent is negative on Android, so subtracting it moves the top-left position down to
            // the text baseline that Canvas text drawing expects.
            action.Position = new Vector2(realPos.X, realPos.Y - paint.Ascent());
            action.Text = text;
            action.TextSize = fontSizes[param.FontType] * Engine.Scale * scale.X;
        }

        public Vector2 MeasureString(FontParam param, string text)
        {
            // Only Engine.Scale is applied here, with no per-call scale. GetTextBounds returns the
            // tight ink box of the glyphs rather than the advance width.
            paint.TextSize = fontSizes[param.FontType] * Engine.Scale;
            paint.GetTextBounds(text, 0, text.Length, bounds);
            return new Vector2(bounds.Width(), bounds.Height());
        }
    }
}
