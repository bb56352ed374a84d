/*
 * Picks text assets and draws or measures strings with MonoGame SpriteFonts or with
 * HybridFontHelper, chosen by the DrawMonogameFonts and DrawHybridFonts flags. The constructor
 * snaps Engine.Scale to one of the prebuilt density folders. ZoomCoef is that folder's factor, and
 * shrinkCoef covers the remaining gap so glyphs baked for the folder appear at the real scale.
 * Callers give positions and widths in base units: draw methods multiply them by Engine.Scale, and
 * GetBaseStringSize divides measurements back down. Draw overloads end in the core DrawString or
 * DrawStringCenter, which use FontUtils to swap font types in large-font mode or when text is
 * wider than FontParam.MaxFontWidth.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Android.Util;

namespace RalreNor.Helpers.FontHelpers
{
    /// <summary>
    /// The class that handles all rendering operations regarding fonts in the game (loading fonts, drawing fonts, etc).
    /// </summary>
    public class FontHelper
    {
        /// <summary>
        /// Font roles; GetFontName turns each into an asset name, and HybridFontHelper keys its
        /// text sizes on them.
        /// </summary>
        public enum Type
        {
            Numeric_HugeClock = 0,
            Numeric_DialNumber,
            LargeItem,
            TinyHelperText,
            SmallItem
        }

        /// <summary>
        /// SmallItem has no branch of its own, so it and any other unlisted value fall through to
        /// "Date".
        /// </summary>
        public string GetFontName(FontHelper.Type type)
        {
            if (type == FontHelper.Type.Numeric_HugeClock)
                return "Clock";
            if (type == FontHelper.Type.Numeric_DialNumber)
                return "DialNumber";
            if (type == FontHelper.Type.LargeItem)
                return "TopTitle";
            if (type == FontHelper.Type.TinyHelperText)
                return "SmallText";

            return "Date";
        }

        ContentManager content;

        /// <summary>
        /// The asset path is built as this prefix, then "Regular\\" or "Bold\\", then the density
        /// folder number, then the asset name.
        /// </summary>
        string fontFolder = "Fonts\\";
        /// The actual % density of the font loaded. E.g. 75 means that the fonts are loaded for 75% of screen size.
        int dpiFolder = 75;

        /// <summary>
        /// Sprite scale applied to MonoGame text so that glyphs baked at dpiFolder percent are
        /// drawn at Engine.Scale; it also converts raw font measurements in GetBaseStringSize.
        /// </summary>
        float shrinkCoef = 1;
        public float ZoomCoef = 1f;

        /// <summary>
        /// FindNearestDPI scans this list from left to right and relies on it being ascending.
        /// </summary>
        int[] dpiPercents = { 75, 100, 150, 225, 337 };

        /// <summary>
        /// The key includes the weight folder and the density folder, so bold and regular versions
        /// of the same asset are cached as separate entries.
        /// </summary>
        Dictionary<string, SpriteFont> loadedFonts = new Dictionary<string, SpriteFont>();

        HybridFontHelper hybridFontHelper = new HybridFontHelper();

        //settingd
        public bool DrawMonogameFonts = true;
        /// <summary>
        /// Both flags may be on at once: DrawBySelectedTechnology then draws the text twice, while
        /// measuring uses MonoGame only.
        /// </summary>
        public bool DrawHybridFonts;

        /// <summary>
        /// Reads Engine.Scale and Engine.ScreenSize here, and the hybridFontHelper initializer
        /// reads ScreenSize too, so Engine must be set up before construction.
        /// </summary>
        public FontHelper(ContentManager content, string fontFolder = "Fonts\\")
        {
            this.content = content;
            this.fontFolder = fontFolder;

            // Scale as a whole percent, for example 1.2 becomes 120, which FindNearestDPI then
            // snaps to a folder.
            int rounding = (int)Math.Round(Engine.Scale * 100f);
            this.dpiFolder = this.FindNearestDPI(rounding);

            // With a 1.2 scale on a screen at least 768 wide, the folder is 150, so ZoomCoef is
            // 1.5 and shrinkCoef is 0.8. On a narrower screen the folder is 100, so ZoomCoef is 1
            // and shrinkCoef is 1.2.
            this.ZoomCoef = (float)this.dpiFolder / 100.0f;

            this.shrinkCoef = Engine.Scale / this.ZoomCoef;
        }

        /// <summary>
        /// The method that loads the font.
        /// </summary>
        /// <param name="assetName">The name of the font, e.g. Font2.aa (depends on the actual name of the file).</param>
        /// <returns>The loaded in font.</returns>
        public SpriteFont LoadFont(string assetName)
        {
            // The weight is decided on each call from the contrast setting, so turning contrast on
            // makes later draws load and cache the Bold variant.
            string folder = "Regular\\";
            if (IsBoldFontSet())
                folder = "Bold\\";

            string key = folder + dpiFolder + assetName;
            if (loadedFonts.ContainsKey(key))
                return loadedFonts[key];

            // The stopwatch only feeds the debug log line, and its elapsed time is read before
            // Stop.
            Stopwatch sw = new Stopwatch(); sw.Start();

            SpriteFont font = content.Load<SpriteFont>(Path.Combine((fontFolder + folder) + dpiFolder, assetName));
            loadedFonts.Add(key, font);

            Log.Debug("LOAD", "FONT load " + assetName + " (ms): " + sw.ElapsedMilliseconds.ToString(CultureInfo.InvariantCulture));

            sw.Stop();

            return font;
        }

        /// <summary>
        /// Bold text is tied to Engine.ContrastActive; HybridFontHelper also checks this to pick
        /// its typeface and to tell cache entries apart.
        /// </summary>
        public bool IsBoldFontSet()
        {
            return Engine.ContrastActive;
        }

        /// <summary>
        /// Loads the texture from disk.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        Texture2D LoadTexture(string path)
        {
            return Engine.Sprites.LoadDirectTexture(path);
        }

        /// <summary>
        /// Finds the nearest DPI.
        /// </summary>
        /// <param name="dpi">The DPI.</param>
        /// <returns></returns>
        private int FindNearestDPI(int dpi)
        {
            if (this.dpiPercents.Length == 0)
            {
                // An empty bucket list falls back to 100, which makes ZoomCoef 1.
                return 100;
            }
            else
            {
                int dpiUsed = this.dpiPercents[0];
                for (int i = 1; i < this.dpiPercents.Length; i++)
                {
                    if (dpi >= this.dpiPercents[i])
                    {
                        dpiUsed = this.dpiPercents[i];
                    }
                    else
                    {
                        if (Engine.ScreenSize.X < 768)
                        {
                            break;
                        }
                        else
                        {
                            dpiUsed = this.dpiPercents[i];
                            break;
                        }
                    }
                }

                if (dpiUsed > this.dpiPercents[this.dpiPercents.Length - 1])
                {
                    dpiUsed = this.dpiPercents[this.dpiPercents.Length - 1];
                }

                return dpiUsed;
            }
        }

        /// <summary>
        /// Draws the string.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch.</param>
        /// <param name="param">The param.</param>
        /// <param name="text">The text.</param>
        /// <param name="basePosition">The base position.</param>
        /// <param name="alpha">The alpha.</param>
        /// <param name="xMoveCoef">The x move coef.</param>
        public void DrawString(SpriteBatch spriteBatch, FontParam param, string text, Vector2 basePosition, float alpha = 1f, float xMoveCoef = 0)
        {
            DrawString(spriteBatch, param, text, basePosition, alpha, xMoveCoef, Engine.GetFontColor());
        }

        public void DrawString(SpriteBatch spriteBatch, FontParam param, string text, Vector2 basePosition, float alpha, float xMoveCoef, Color color)
        {
            DrawString(spriteBatch, param, text, basePosition, alpha, xMoveCoef, color, Vector2.One);
        }

        /// <summary>
        /// Core draw. basePosition is in base units; xMoveCoef shifts it by 30 base units per unit,
        /// and the sum is scaled to screen pixels. Example: base (10,20), xMoveCoef 1 and Scale 2
        /// give (80,40).
        /// </summary>
        public void DrawString(SpriteBatch spriteBatch, FontParam param, string text, Vector2 basePosition, float alpha, float xMoveCoef, Color color, Vector2 scale)
        {
            if (text == null)
                text = "";

            Vector2 offsetFix = new Vector2(xMoveCoef * 30f, 0);
            Vector2 realPos = (basePosition + offsetFix) * Engine.Scale;
            // MonoGame text needs shrinkCoef folded into its scale. The hybrid path gets the plain
            // scale, because it builds Engine.Scale into its text size.
            Vector2 realScale = new Vector2(shrinkCoef, shrinkCoef) * scale;

            // When ForceMaxWidth is set and the text is wider than MaxFontWidth, the text is drawn
            // one font type smaller.
            FontParam loadedParam = FontUtils.LoadSmallerFontWhenNeeded(param, text);
            DrawBySelectedTechnology(spriteBatch, text, alpha, color, loadedParam, realPos, scale, realScale);
        }

        /// <summary>
        /// Draws the string.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch.</param>
        /// <param name="param">The param.</param>
        /// <param name="text">The text.</param>
        /// <param name="basePosition">The base position.</param>
        /// <param name="alpha">The alpha.</param>
        /// <param name="xMoveCoef">The x move coef.</param>
        /// <param name="baseCropWidth">Width of the base crop.</param>
        public void DrawString(SpriteBatch spriteBatch, FontParam param, string text, Vector2 basePosition, float alpha, float xMoveCoef, float baseCropWidth)
        {
            DrawString(spriteBatch, param, text, basePosition, alpha, xMoveCoef, Engine.GetFontColor(), baseCropWidth);
        }

        public void DrawString(SpriteBatch spriteBatch, FontParam param, string text, Vector2 basePosition, float alpha, float xMoveCoef, Color color, float baseCropWidth)
        {
            DrawString(spriteBatch, param, text, basePosition, alpha, xMoveCoef, color, baseCropWidth, Vector2.One);
        }

        /// <summary>
        /// Builds the longest prefix whose width times scale.X fits baseCropWidth. If the text
        /// overflows, it drops up to three more characters until there is room for 0.7 of an
        /// underscore's width for the dots, then draws the prefix followed by dots.
        /// </summary>
        public void DrawString(SpriteBatch spriteBatch, FontParam param, string text, Vector2 basePosition, float alpha, float xMoveCoef, Color color, float baseCropWidth, Vector2 scale)
        {
            if (text == null)
                text = "";

            bool wasTooLarge = false;
            float kerningCorrection = 0.7f;

            StringBuilder displayString = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (GetBaseStringSize(param, displayString.ToString() + text[i]).X * scale.X > baseCropWidth)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        // The test is repeated on each of the three passes, so trimming stops as
                        // soon as the prefix plus the dot allowance fits, and the text never drops
                        // below one character.
                        if ((GetBaseStringSize(param, displayString.ToString()).X + GetBaseStringSize(param, "_").X * kerningCorrection) * scale.X > baseCropWidth && displayString.Length >= 1)
                            displayString.Remove(displayString.Length - 1, 1);
                    }
                    wasTooLarge = true;
                    break;
                }
                displayString.Append(text[i]);
            }

            // The width is measured without the scale factor. In right-to-left languages this
            // width is used to align the text 6 units inside the right edge of the crop box.
            float drawnDispWidth = Engine.Fonts.GetBaseStringSize(param, displayString.ToString()).X;
            if (Engine.Lang.IsRightToLeftLanguage())
                basePosition.X += baseCropWidth - drawnDispWidth - 6f;

            DrawString(spriteBatch, param, displayString.ToString(), basePosition, alpha, xMoveCoef, color, scale);

            if (wasTooLarge)
            {
                string displayStringToSend = displayString.ToString();
                // Dots are drawn only when characters were cut, and they are placed from the
                // shifted basePosition so they follow the text in either direction.
                DrawThreeDots(spriteBatch, displayStringToSend, param, basePosition, alpha, xMoveCoef, color, scale);
            }
        }

        /// <summary>
        /// Drawing string which will automatically add ... when too long.
        /// </summary>
        public void DrawString_ThreeDots(SpriteBatch spriteBatch, FontParam param, string text, Vector2 basePosition, float alpha = 1f, float xMoveCoef = 0)
        {
            // Unlike the cropping overload, the ThreeDots variants draw the dots after the text on
            // every call without checking its width.
            DrawString_ThreeDots(spriteBatch, param, text, basePosition, alpha, xMoveCoef, Engine.GetFontColor(), Vector2.One);
        }

        /// <summary>
        /// Drawing string which will automatically add ... when too long.
        /// </summary>
        public void DrawString_ThreeDots(SpriteBatch spriteBatch, FontParam param, string text, Vector2 basePosition, float alpha, float xMoveCoef, Color color, Vector2 scale)
        {
            if (text == null)
                text = "";

            DrawString(spriteBatch, param, text, basePosition, alpha, xMoveCoef, color, scale);
            DrawThreeDots(spriteBatch, text, param, basePosition, alpha, xMoveCoef, color, scale);
        }

        /// <summary>
        /// The first dot starts where the text ends, and the other two follow at steps of one sixth
        /// of the text height. In right-to-left languages the dots start further left by the text
        /// width plus 1.26 underscore widths, so they land on the left side.
        /// </summary>
        private void DrawThreeDots(SpriteBatch spriteBatch, string dotsText, FontParam param, Vector2 basePosition, float alpha, float xMoveCoef, Color color, Vector2 scale)
        {
            Vector2 mesStr = GetBaseStringSize(param, dotsText) * scale;
            Vector2 mesSkalaStr = new Vector2(mesStr.X, 0) * scale;
            Vector2 stepAdd = new Vector2(mesStr.Y / 6, 0);

            Vector2 drawPosition = basePosition;
            if (Engine.Lang.IsRightToLeftLanguage())
                drawPosition.X -= mesSkalaStr.X + GetBaseStringSize(param, "_").X * 1.26f;

            DrawString(spriteBatch, param, ".", drawPosition + mesSkalaStr, alpha, xMoveCoef, color, scale);
            DrawString(spriteBatch, param, ".", drawPosition + mesSkalaStr + stepAdd, alpha, xMoveCoef, color, scale);
            DrawString(spriteBatch, param, ".", drawPosition + mesSkalaStr + (2 * stepAdd), alpha, xMoveCoef, color, scale);
        }

        /// <summary>
        /// Draws the string centered (so that it will be automatically adjusted showing it in center).
        /// </summary>
        /// <param name="spriteBatch">The sprite batch.</param>
        /// <param name="param">The param.</param>
        /// <param name="text">The text.</param>
        /// <param name="basePosition">The base position.</param>
        /// <param name="alpha">The alpha.</param>
        /// <param name="xMoveCoef">The x move coef.</param>
        public void DrawStringCenter(SpriteBatch spriteBatch, FontParam param, string text, Vector2 basePosition, float alpha = 1f, float xMoveCoef = 0)
        {
            DrawStringCenter(spriteBatch, param, text, basePosition, alpha, xMoveCoef, Engine.GetFontColor());
        }

        public void DrawStringCenter(SpriteBatch spriteBatch, FontParam param, string text, Vector2 basePosition, float alpha, float xMoveCoef, Color color)
        {
            DrawStringCenter(spriteBatch, param, text, basePosition, alpha, xMoveCoef, color, Vector2.One);
        }

        /// <summary>
        /// size is in screen pixels, and the offset places the text's horizontal center and bottom
        /// edge at basePosition.
        /// </summary>
        public void DrawStringCenter(SpriteBatch spriteBatch, FontParam param, string text, Vector2 basePosition, float alpha, float xMoveCoef, Color color, Vector2 scale)
        {
            Vector2 size = GetBaseStringSize(param, text) * Engine.Scale;

            Vector2 offset = new Vector2(-size.X / 2f, -size.Y);
            // In hybrid mode the vertical offset uses the height of "ABC" times 1.35, the same
            // factor GetLineHeight uses. Lines whose glyphs are taller or shorter then still share
            // one baseline.
            if (Engine.Fonts.DrawHybridFonts)
            {
                Vector2 refSize = GetBaseStringSize(param, "ABC") * Engine.Scale;
                offset = new Vector2(-size.X / 2f, -refSize.Y * 1.35f);
            }

            Vector2 offsetFix = new Vector2(xMoveCoef * 30f, 0);
            Vector2 realPos = (basePosition + offsetFix) * Engine.Scale + offset;
            // Keeps scaled text centered. Example: a width of 100 at scale 0.5 moves the text
            // right by 25 pixels.
            if (scale != Vector2.One)
                realPos += (size - size * scale) / 2f;

            // If even the possibly smaller font is too wide, the text is drawn left-aligned and
            // cropped with dots inside a box of MaxFontWidth minus 8, starting 2 units in from its
            // left edge. Otherwise the call repeats with ForceMaxWidth cleared so it cannot
            // recurse again.
            if (param.ForceMaxWidth) //test if it is too long for given size
            {
                FontParam correctParam = FontUtils.LoadSmallerFontWhenNeeded(param, text);

                size = GetBaseStringSize(correctParam, text) * Engine.Scale;
                if (size.X / Engine.Scale > param.MaxFontWidth)
                {
                    Vector2 drawPosition = new Vector2(basePosition.X - param.MaxFontWidth / 2f + 2f, realPos.Y / Engine.Scale + 4f);
                    float maxWidth = param.MaxFontWidth - 8f;
                    DrawString(spriteBatch, correctParam, text, drawPosition, alpha, xMoveCoef, color, maxWidth);
                    return;
                }
                else
                {
                    correctParam = new FontParam(correctParam.FontType, correctParam.ForceSize, false, correctParam.MaxFontWidth);
                    // Raises the position by two thirds of the height lost by switching to the
                    // smaller font, which keeps it visually in line with full-size neighbours.
                    basePosition.Y -= (GetBaseStringSize(param, text).Y - GetBaseStringSize(correctParam, text).Y) * 2f / 3f;
                    DrawStringCenter(spriteBatch, correctParam, text, basePosition, alpha, xMoveCoef, color, scale);
                    return;
                }
            }

            DrawBySelectedTechnology(spriteBatch, text, alpha, color, param, realPos, scale, shrinkCoef * scale);
        }

        public void DrawMultilineStringCenter(SpriteBatch spriteBatch, FontParam param, string text, Vector2 basePosition, float alpha = 1f, float xMoveCoef = 0)
        {
            DrawMultilineStringCenter(spriteBatch, param, text, basePosition, alpha, xMoveCoef, Engine.GetFontColor());
        }

        /// <summary>
        /// Each line from MessageParser.Tokens is centered on basePosition.X, and lines are stacked
        /// downward by GetLineHeight. Because DrawStringCenter anchors the bottom edge, the first
        /// line's bottom sits at basePosition.
        /// </summary>
        public void DrawMultilineStringCenter(SpriteBatch spriteBatch, FontParam param, string text, Vector2 basePosition, float alpha, float xMoveCoef, Color color, float baseCropWidth = 308f)
        {
            var tokens = new List<string>();

            var parser = new MessageParser();
            parser.TokenizeMessage(text, param, baseCropWidth);
            tokens.AddRange(parser.Tokens);

            float lineHeight = GetLineHeight(param);
            float drawnHeight = 0;

            foreach (string line in tokens)
            {
                DrawStringCenter(spriteBatch, param, line, basePosition + new Vector2(0, drawnHeight), alpha, xMoveCoef, color);
                drawnHeight += lineHeight;
            }
        }

        /// <summary>
        /// Uses "ABC" so the line pitch does not depend on the text drawn. The 1.35 factor in
        /// hybrid mode matches the offset used in DrawStringCenter.
        /// </summary>
        public float GetLineHeight(FontParam param)
        {
            var height = Engine.Fonts.GetBaseStringSize(param, "ABC").Y;
            if (Engine.Fonts.DrawHybridFonts)
                height *= 1.35f;

            return height;
        }

        /// <summary>
        /// Returns sizes in base units. For MonoGame, raw font pixels times shrinkCoef give screen
        /// pixels, then dividing by Scale gives base units. Example: Scale 1.2 and folder 150 turn
        /// a measured 150 into 100. The hybrid measure is already in screen pixels, and the result
        /// is zero when both flags are off.
        /// </summary>
        public Vector2 GetBaseStringSize(FontParam param, string text)
        {
            if (DrawMonogameFonts)
                return MeasureBySelectedTechnology(param, text) * shrinkCoef / Engine.Scale;
            if (DrawHybridFonts)
                return MeasureBySelectedTechnology(param, text) / Engine.Scale;
            return Vector2.Zero;
        }

        /// <summary>
        /// When both flags are on, MonoGame wins here.
        /// </summary>
        private Vector2 MeasureBySelectedTechnology(FontParam param, string text)
        {
            if (DrawMonogameFonts)
            {
                var font = GetMonoGameFont(param);
                return font.MeasureString(text);
            }
            else if (DrawHybridFonts)
            {
                FontParam loadedParam = FontUtils.ChooseLargerParamWhenSet(param);
                return hybridFontHelper.MeasureString(loadedParam, text);
            }

            return Vector2.Zero;
        }

        private void DrawBySelectedTechnology(SpriteBatch spriteBatch, string text, float alpha, Color color, FontParam param, Vector2 realPos, Vector2 scale, Vector2 realScale)
        {
            if (DrawMonogameFonts)
            {
                var font = GetMonoGameFont(param);
                spriteBatch.DrawString(font, text, realPos, color * alpha, 0, Vector2.Zero, realScale, SpriteEffects.None, 0);
            }

            if (DrawHybridFonts)
            {
                // The large-font swap is applied here and in GetMonoGameFont, so callers pass the
                // requested type and not the displayed one.
                FontParam loadedParam = FontUtils.ChooseLargerParamWhenSet(param);
                hybridFontHelper.DrawString(spriteBatch, loadedParam, text, realPos, alpha, color, scale);
            }
        }

        /// <summary>
        /// Applies the large-font swap before choosing the asset, then relies on LoadFont's cache.
        /// It returns null when MonoGame drawing is off.
        /// </summary>
        public SpriteFont GetMonoGameFont(FontParam param)
        {
            if (DrawMonogameFonts)
            {
                FontParam loadedParam = FontUtils.ChooseLargerParamWhenSet(param);
                string fontName = GetFontName(loadedParam.FontType);

                var font = LoadFont(fontName);
                return font;
            }
            else
                return null;
        }

        /// <summary>
        /// Must be called before a frame's draws; together with EndFrame_HybridFontHelper it
        /// decides which cached hybrid textures stay alive.
        /// </summary>
        public void StartFrame_HybridFontHelper()
        {
            hybridFontHelper.StartFrame();
        }

        public void EndFrame_HybridFontHelper()
        {
            hybridFontHelper.EndFrame();
        }
    }

    /// <summary>
    /// The class that helps with loading font params.
    /// </summary>
    public class FontParam
    {
        public FontHelper.Type FontType = FontHelper.Type.LargeItem;
        /// <summary>
        /// When true, ChooseLargerParamWhenSet leaves the type unchanged even in large-font mode.
        /// </summary>
        public bool ForceSize;

        /// <summary>
        /// Together with MaxFontWidth, in base units, this makes the draw methods drop to a smaller
        /// type and crop the text when it is too wide.
        /// </summary>
        public bool ForceMaxWidth;
        public float MaxFontWidth;

        public FontParam(FontHelper.Type fontType, bool forceSize = false, bool forceMaxWidth = false, float maxFontWidth = 0)
        {
            FontType = fontType;
            ForceSize = forceSize;
            ForceMaxWidth = forceMaxWidth;
            MaxFontWidth = maxFontWidth;
        }
    }

    /// <summary>
    /// Font-type swaps shared by FontHelper's draw and measure paths.
    /// </summary>
    public static class FontUtils
    {
        //makes small -> large
        //makes tiny -> small
        public static FontParam ChooseLargerParamWhenSet(FontParam param)
        {
            // Only SmallItem and TinyHelperText are raised, each by one step. The returned params
            // lose ForceMaxWidth and MaxFontWidth, and every other case returns the same object.
            if (Engine.LargeFontActive && !param.ForceSize)
            {
                if (param.FontType == FontHelper.Type.SmallItem)
                    return new FontParam(FontHelper.Type.LargeItem, false);
                if (param.FontType == FontHelper.Type.TinyHelperText)
                    return new FontParam(FontHelper.Type.SmallItem, false);
            }

            return param;
        }

        //makes large -> small when too large
        //makes small -> tiny when too large
        public static FontParam LoadSmallerFontWhenNeeded(FontParam param, string text)
        {
            FontParam loadedParam;

            // The width is measured with the upgraded type the text would actually use. The result
            // is one step below that type, with ForceSize set so large-font mode cannot raise it
            // back. Example: SmallItem in large-font mode displays as LargeItem; if that is too
            // wide it becomes SmallItem. The smaller choice is not measured again.
            if (param.ForceMaxWidth && Engine.Fonts.GetBaseStringSize(param, text).X > param.MaxFontWidth)
            {
                var paramAfterLargeFont = ChooseLargerParamWhenSet(param);
                loadedParam = new FontParam(ChooseSmallerFont(paramAfterLargeFont.FontType), true);
            }
            else
                loadedParam = param;

            return loadedParam;
        }

        //makes large -> small
        //makes small -> tiny
        public static FontHelper.Type ChooseSmallerFont(FontHelper.Type param)
        {
            // The numeric types and TinyHelperText have no smaller step and come back unchanged.
            if (param == FontHelper.Type.LargeItem)
                return FontHelper.Type.SmallItem;
            if (param == FontHelper.Type.SmallItem)
                return FontHelper.Type.TinyHelperText;

            return param;
        }
    }
}
