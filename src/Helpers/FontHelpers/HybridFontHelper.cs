/*
 * Draws text with an Android Paint onto one shared Bitmap, copies the covered area into a
 * Texture2D and draws that with SpriteBatch. Textures are cached by text, color, scale, font param
 * fields and bold state. StartFrame clears each entry's used flag, and EndFrame disposes and
 * removes entries not drawn since. MeasureString uses the same Paint, so its sizes match the
 * bitmaps. On screens wider than 1080 pixels, bitmaps are shrunk by shrinkScale before upload and
 * drawn enlarged by its inverse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Android.Content.Res;
using Android.Content;
using Java.Lang;
using Color = Android.Graphics.Color;

namespace RalreNor.Helpers.FontHelpers
{
    public class HybridFontHelper
    {
        /// <summary>
        /// One paint, bitmap and canvas serve every uncached draw; the bitmap is erased before each
        /// one.
        /// </summary>
        Paint paint;
        Bitmap androidBitmap;
        Canvas fontCanvas;

        /// <summary>
        /// Multiplies every text size, in both measuring and drawing.
        /// </summary>
        public const float DEFAULT_SCALE_COEF = 1.35f;

        /// <summary>
        /// Base text sizes before Engine.Scale. All five font types are filled in the constructor,
        /// because lookups index this dictionary directly.
        /// </summary>
        Dictionary<FontHelper.Type, float> fontSizes = new Dictionary<FontHelper.Type, float>();

        Typeface normalFont, boldFont;
        Android.Graphics.Rect bounds = new Android.Graphics.Rect();
        /// <summary>
        /// Holds opaque Android colors only; GetColorObject builds translucent ones fresh on each
        /// call.
        /// </summary>
        Dictionary<Microsoft.Xna.Framework.Color, Color> colors = new Dictionary<Microsoft.Xna.Framework.Color, Color>();

        /// <summary>
        /// Example: a 1440-wide screen gives 0.75, so bitmaps are shrunk to 75% and drawn at about
        /// 1.333 times size.
        /// </summary>
        float shrinkScale = 1;

        //caching
        private object lockFontObjects = new object();
        /// <summary>
        /// Access is guarded by lockFontObjects; entries live from the draw that creates them until
        /// an EndFrame in which they were not drawn.
        /// </summary>
        private List<FontCacheObject> fontObjects = new List<FontCacheObject>();

        public HybridFontHelper()
        {
            fontSizes.Add(FontHelper.Type.Numeric_HugeClock, 66.7f);
            fontSizes.Add(FontHelper.Type.Numeric_DialNumber, 34f);
            fontSizes.Add(FontHelper.Type.LargeItem, 28.2f);
            fontSizes.Add(FontHelper.Type.SmallItem, 21.65f);
            fontSizes.Add(FontHelper.Type.TinyHelperText, 15.753f);

            if (Engine.ScreenSize.X > 1080)
                shrinkScale = 1080f / Engine.ScreenSize.X;

            InitAndroidRenderObjects();
        }

        /// <summary>
        /// The bitmap is as wide as the larger screen side and one sixth as tall, for example 1920
        /// by 320. Taller text is clipped in DrawString. Clearing both typefaces makes
        /// LoadFontIfNeeded set a typeface on the new Paint.
        /// </summary>
        void InitAndroidRenderObjects()
        {
            if (androidBitmap != null)
            {
                androidBitmap.Recycle();
                androidBitmap = null;
            }

            var size = Java.Lang.Math.Max(Engine.ScreenSize.X, Engine.ScreenSize.Y);

            androidBitmap = Bitmap.CreateBitmap(size, size / 6, Bitmap.Config.Argb4444);
            fontCanvas = new Canvas(androidBitmap);
            paint = new Paint(PaintFlags.AntiAlias);

            DisposeFont(ref normalFont);
            DisposeFont(ref boldFont);
        }

        /// <summary>
        /// Takes a ref so the caller's field becomes null, which LoadFontIfNeeded reads as not
        /// loaded.
        /// </summary>
        void DisposeFont(ref Typeface font)
        {
            if (font != null)
            {
                font.Dispose();
                font = null;
            }
        }

        /// <summary>
        /// Width is the advance from MeasureText. Height is the larger of the glyph top and the
        /// font ascent, plus the glyph bottom. The result is in screen pixels at scale 1, for
        /// example a LargeItem at Scale 1 uses size 28.2 times 1.35.
        /// </summary>
        public Vector2 MeasureString(FontParam param, string text)
        {
            LoadFontIfNeeded();

            paint.TextSize = fontSizes[param.FontType] * Engine.Scale * DEFAULT_SCALE_COEF;
            paint.GetTextBounds(text, 0, text.Length, bounds);

            float realWidth = paint.MeasureText(text);
            int realHeight = (int)(Java.Lang.Math.Max(-bounds.Top, -paint.Ascent()) + bounds.Bottom);

            return new Vector2(realWidth, realHeight);
        }

        public void DrawString(SpriteBatch spriteBatch, FontParam param, string text, Vector2 realPos, float alpha, Microsoft.Xna.Framework.Color color, Vector2 scale)
        {
            //caching font
            lock (lockFontObjects)
            {
                // Linear search; the first match is drawn and marked as used so EndFrame keeps it.
                var rendInst = fontObjects.Where(obj => IsObjectInFontCache(obj, param, text, color, scale)).ToList();
                if (rendInst.Count > 0)
                {
                    DrawTexture(spriteBatch, realPos, alpha, rendInst[0].Texture);
                    rendInst[0].IsRenderedThisFrame = true;
                    return;
                }
            }

            LoadFontIfNeeded();

            // Only scale.X enters the text size, so the Y scale is not applied separately.
            paint.TextSize = fontSizes[param.FontType] * Engine.Scale * scale.X * DEFAULT_SCALE_COEF;
            paint.Color = GetColorObject(color, 1);
            androidBitmap.EraseColor(Color.Transparent);
            // The baseline is at the negative ascent, so the top of the text sits at row 0 of the
            // bitmap.
            fontCanvas.DrawText(text, 0, -paint.Ascent(), paint);

            //everything bigger than 1080 (-1%) must be shrinked (thise checks are pretty expensive per call due to bad quality)
            Vector2 baseSize = MeasureString(param, text) * scale;
            // Measures at scale 1 and multiplies by scale. The +1 covers fractional pixels, and
            // the clamp keeps the copy inside the shared bitmap.
            int innerWidth = Java.Lang.Math.Min((int)baseSize.X + 1, androidBitmap.Width); 
            int innerHeight = Java.Lang.Math.Min((int)baseSize.Y + 1, androidBitmap.Height);

            var partialBitmap = Bitmap.CreateBitmap(androidBitmap, 0, 0, innerWidth, innerHeight);

            Bitmap bitmapToUse = null;
            if (Engine.ScreenSize.X > 1080)
            {
                int scaledWidth = Java.Lang.Math.Max(1, (int)(innerWidth * shrinkScale));
                int scaledHeight = Java.Lang.Math.Max(1, (int)(innerHeight * shrinkScale));

                var shrunkBitmap = Bitmap.CreateScaledBitmap(partialBitmap, scaledWidth, scaledHeight, true);
                partialBitmap.Recycle();
                bitmapToUse = shrunkBitmap;
            }
            else
                bitmapToUse = partialBitmap;

            // Pixels and final size are read before Recycle; the size comes from bitmapToUse
            // because the shrunk bitmap differs from innerWidth and innerHeight.
            var values = GraphicsOperations.GetIntArrayValuesFromBitmap(bitmapToUse);
            innerWidth = bitmapToUse.Width;
            innerHeight = bitmapToUse.Height;

            bitmapToUse.Recycle();

            var renderedTexture = GraphicsOperations.ConvertIntDataToTexture2D(Engine.Game.GraphicsDevice, values, innerWidth, innerHeight);
            DrawTexture(spriteBatch, realPos, alpha, renderedTexture);

            // Records the bold state at render time so a later change in contrast mode makes this
            // entry miss.
            lock (lockFontObjects)
            {
                FontCacheObject fco = new FontCacheObject()
                {
                    Param = param,
                    Text = text,
                    Color = color,
                    Scale = scale,
                    Texture = renderedTexture,
                    IsBoldFont = Engine.Fonts.IsBoldFontSet(),
                    IsRenderedThisFrame = true
                };
                fontObjects.Add(fco);
            }
        }

        /// <summary>
        /// realPos is already in screen pixels; on wide screens, drawing at 1 / shrinkScale
        /// restores the texture to full size.
        /// </summary>
        private void DrawTexture(SpriteBatch spriteBatch, Vector2 realPos, float alpha, Texture2D texture)
        {
            Vector2 shifted = new Vector2(realPos.X, realPos.Y);

            if (Engine.ScreenSize.X > 1080)
                spriteBatch.Draw(texture, shifted, null, Microsoft.Xna.Framework.Color.White * alpha, 0, Vector2.Zero, 1f / shrinkScale, SpriteEffects.None, 0);
            else
                spriteBatch.Draw(texture, shifted, Microsoft.Xna.Framework.Color.White * alpha);
        }

        /// <summary>
        /// FontParam is compared field by field and not by reference, because the FontUtils calls
        /// create new FontParam objects on each draw.
        /// </summary>
        private bool IsObjectInFontCache(FontCacheObject cacheObj, FontParam param, string text, Microsoft.Xna.Framework.Color color, Vector2 scale)
        {
            if (cacheObj.Text != text)
                return false;
            if (cacheObj.Color != color)
                return false;
            if (cacheObj.Scale != scale)
                return false;
            if (cacheObj.IsBoldFont != Engine.Fonts.IsBoldFontSet())
                return false;

            if (cacheObj.Param.FontType != param.FontType)
                return false;
            if (cacheObj.Param.ForceMaxWidth != param.ForceMaxWidth)
                return false;
            if (cacheObj.Param.ForceSize != param.ForceSize)
                return false;
            if (cacheObj.Param.MaxFontWidth != param.MaxFontWidth)
                return false;

            return true;
        }
        
        /// <summary>
        /// Only one typeface is kept: loading one weight sets it on the paint and disposes the
        /// other, so switching back reloads it and sets it again.
        /// </summary>
        void LoadFontIfNeeded()
        {
            if (Engine.Fonts.IsBoldFontSet() && boldFont == null)
            {
                boldFont = LoadFont(true);
                paint.SetTypeface(boldFont);

                DisposeFont(ref normalFont);
            }
            if (!Engine.Fonts.IsBoldFontSet() && normalFont == null)
            {
                normalFont = LoadFont(false);
                paint.SetTypeface(normalFont);

                DisposeFont(ref boldFont);
            }
        }

        Typeface LoadFont(bool isBoldFont)
        {
            string path = "AndroidFonts/DejaVuSans.ttf";
            if (isBoldFont)
                path = "AndroidFonts/DejaVuSansCondensed-Bold.ttf";

            return Typeface.CreateFromAsset(Game.Activity.Assets, path);
        }

        /// <summary>
        /// The cached color is keyed by the full XNA color, including A, but is built from R, G and
        /// B only. Translucent colors take alpha as A times alpha.
        /// </summary>
        Color GetColorObject(Microsoft.Xna.Framework.Color c, float alpha)
        {
            if (alpha >= 1)
            {
                if (colors.ContainsKey(c))
                    return colors[c];

                var colObj = new Color(c.R, c.G, c.B);
                colors.Add(c, colObj);
                return colObj;
            }
            else
                return new Color(c.R, c.G, c.B, (byte)(c.A * alpha));
        }

        public void StartFrame()
        {
            lock (lockFontObjects)
            {
                foreach (var item in fontObjects)
                    item.IsRenderedThisFrame = false;
            }
        }

        /// <summary>
        /// i-- after RemoveAt makes the loop look again at the entry that moved into the freed
        /// slot.
        /// </summary>
        public void EndFrame()
        {
            lock (lockFontObjects)
            {
                for (int i = 0; i < fontObjects.Count; i++)
                {
                    if (!fontObjects[i].IsRenderedThisFrame)
                    {
                        //a lot of disposing there
                        GraphicsOperations.DisposeTexture(ref fontObjects[i].Texture);
                        fontObjects[i].Param = null;
                        fontObjects.RemoveAt(i--);
                    }
                }
            }
        }

        public class FontCacheObject
        {
            public FontParam Param;
            public bool IsBoldFont;
            public string Text;
            public Microsoft.Xna.Framework.Color Color;
            public Vector2 Scale;
            public Texture2D Texture;

            public bool IsRenderedThisFrame;
        }
    }
}
