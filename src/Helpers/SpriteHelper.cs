/*
 * Maps a fixed-width layout space onto the real screen and loads and draws textures made for the
 * nearest asset density. The constructor derives realZoomCoef from screen width over base width,
 * picks the smallest ZoomType at or above it, and keeps shrinkCoef to scale those textures to
 * exact size. LoadTexture and LoadBackgroundTexture read no file: they build a path from zoom
 * folder, theme and asset name and return a 1x1 placeholder whose Tag holds a CacheInfo. Draw,
 * DrawCenter and Collides first call LoadCachedTexture, which swaps the placeholder, through the
 * ref parameter, for the texture ContentHelper loads. The LoadAllDPI methods and LoadDirectTexture
 * load through ContentHelper at once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using System.IO;
using System.Globalization;
using RalreNor.Screens;

namespace RalreNor.Helpers
{
    public class SpriteHelper
    {
        private ZoomType zoom;
        private float txZoomCoef;//used for zoomed textures, basicly like 0.75, 1, 1.5, ..
        private float realZoomCoef;//used for unzoomed textures, usually to move pixel-perfectly (but not on exact same coords eg. samsung tab 4 10.1 has 0.899 ratio, but we want to use "ldpi" assets)

        private float shrinkCoef;//this is just because aliasing on small scale is not perfect, so we are using larger images and then shrinking them (even like 0.995 helps)

        /// <summary>
        /// Set by InitializeColoredAssetsMemory, so the colored asset list is filled only once.
        /// </summary>
        private bool memoryInitialized = false;
        public SpriteHelper(int screenWidth, int baseWidth, ContentManager content, GraphicsDevice device)
        {
            // Example: screenWidth 480 and baseWidth 240 give realZoomCoef 2.0, so the loop looks
            // for a value of at least 200, picks Zoom225, and sets txZoomCoef 2.25 and shrinkCoef
            // 2 / 2.25 = 0.889.
            realZoomCoef = (float)screenWidth / baseWidth;
            zoom = ZoomType.Zoom75;
            this.content = content;

            this.contentHelper = new ContentHelper(device);
            this.device = device;


            // Enum.GetValues returns the values in ascending order, so the first match is the
            // smallest texture set that is not smaller than needed. The product is truncated, so
            // realZoomCoef 1.004 still picks Zoom100 with shrinkCoef 1.004.
            foreach (ZoomType val in Enum.GetValues(typeof(ZoomType)))
            {
                if ((int)val >= (int)(realZoomCoef * 100))
                {
                    zoom = val;

                    txZoomCoef = (int)zoom / 100f;
                    shrinkCoef = realZoomCoef / txZoomCoef;
                    return;
                }
            }

            // Reached only when realZoomCoef * 100 is above 337; the largest set, Zoom337, is used
            // and shrinkCoef comes out above 1, so textures are enlarged.
            zoom = (ZoomType)Enum.GetValues(typeof(ZoomType)).GetValue(Enum.GetValues(typeof(ZoomType)).Length - 1);

            txZoomCoef = (int)zoom / 100f;
            shrinkCoef = realZoomCoef / txZoomCoef;
        }

        public enum ZoomType { Zoom75 = 75, Zoom100 = 100, Zoom150 = 150, Zoom225 = 225, Zoom337 = 337 };

        #region Loading

        /// <summary>
        /// Delegates to the ContentHelper that LoadCachedTexture and the LoadAllDPI methods load
        /// through.
        /// </summary>
        public void ReloadMyGraphicsContent()
        {
            contentHelper.ReloadMyGraphicsContent();
        }

        /// <summary>
        /// The theme comes from Engine.Theme. With zoom Zoom150 and the Light theme the path
        /// becomes Content/150/light/&lt;assetName&gt;.png, built with the platform's separator.
        /// The "color" folder is chosen only under CustomBackground and only for names in the
        /// colored list.
        /// </summary>
        public Texture2D LoadTexture(string assetName, ref Texture2D oldTextureObject, Engine.ThemeType theme)
        {
            string thm = "dark";
            if (Engine.Theme == Engine.ThemeType.Light)
                thm = "light";

            if (Engine.Theme == Engine.ThemeType.CustomBackground && IsColoredAssetname(assetName))
                thm = "color";

            string path = Path.Combine(((int)zoom).ToString(CultureInfo.InvariantCulture), thm, assetName);
            path = Path.Combine("Content", path + ".png");

            return SetDefaultTexture(path);
        }

        /// <summary>
        /// The folder is picked in three steps, each able to override the one before: the normal
        /// theme with the colored check, then inverseTheme, then themeUniversal.
        /// </summary>
        public Texture2D LoadTexture(string assetName, ref Texture2D oldTextureObject, bool themeUniversal = false, bool inverseTheme = false)
        {
            string thm = (Engine.Theme == Engine.ThemeType.Light ? "light" : "dark");

            if (Engine.Theme == Engine.ThemeType.CustomBackground && IsColoredAssetname(assetName))
                thm = "color";

            // Under CustomBackground an inverted asset always resolves to "light", whether or not
            // it is in the colored list.
            if (inverseTheme)
            {
                thm = (Engine.Theme == Engine.ThemeType.Light ? "dark" : "light");

                if (Engine.Theme == Engine.ThemeType.CustomBackground && IsColoredAssetname(assetName))
                    thm = "light";
            }


            thm = (themeUniversal ? "universal" : thm);

            string path = Path.Combine(((int)zoom).ToString(CultureInfo.InvariantCulture), thm, assetName);
            path = Path.Combine("Content", path + ".png");

            return SetDefaultTexture(path);
        }

        /// <summary>
        /// Wallpapers are .jpg files kept per zoom folder but not per theme.
        /// </summary>
        public Texture2D LoadBackgroundTexture(string assetName, ref Texture2D oldTextureObject)
        {
            string path = Path.Combine(((int)zoom).ToString(CultureInfo.InvariantCulture), "wallpapers", assetName);
            path = Path.Combine("Content", path + ".jpg");

            return SetDefaultTexture(path);
        }

        /// <summary>
        /// The list is filled on the first query; the match is exact and case-sensitive, as
        /// List.Contains uses default string equality.
        /// </summary>
        private bool IsColoredAssetname(String assetName)
        {
            if (!memoryInitialized)
                InitializeColoredAssetsMemory();

            return coloredAssets.Contains(assetName);
        }

        List<String> coloredAssets = new List<String>();
        private void InitializeColoredAssetsMemory()
        {
            // Clearing first keeps a repeated call from adding duplicates.
            coloredAssets.Clear();
            coloredAssets.Add("barel-bottom");
            coloredAssets.Add("barel-middle");
            coloredAssets.Add("barel-top");
            coloredAssets.Add("budik_button_inactive");
            coloredAssets.Add("budik_panel");
            coloredAssets.Add("dialer-button");
            coloredAssets.Add("dialer-dark");
            coloredAssets.Add("dialer-panel");
            coloredAssets.Add("double_item_large");
            coloredAssets.Add("double_item_small");
            coloredAssets.Add("itemback");
            coloredAssets.Add("itemback_small");
            coloredAssets.Add("NOSCROLL_double_item_large");
            coloredAssets.Add("NOSCROLL_double_item_small");
            coloredAssets.Add("NOSCROLL_itemback");
            coloredAssets.Add("NOSCROLL_itemback_small");
            coloredAssets.Add("NOSCROLL_smallx_item_large");
            coloredAssets.Add("qwerty-button-small");
            coloredAssets.Add("qwerty-button-small_dark");
            coloredAssets.Add("qwerty-button-small_QWERTY");
            coloredAssets.Add("qwerty-button-small_QWERTY_dark");
            coloredAssets.Add("qwerty-button-small_SLIDE");
            coloredAssets.Add("qwerty-button-small_SLIDE_dark");
            coloredAssets.Add("qwerty-button-space");
            coloredAssets.Add("qwerty-button-swipe");
            coloredAssets.Add("qwerty-button-swipe_dark");
            coloredAssets.Add("scrollbar_back");
            coloredAssets.Add("scrollbar_back_horiz");
            coloredAssets.Add("smallx_item_large");
            coloredAssets.Add("top_banner");
            coloredAssets.Add("top_banner_notification");
            coloredAssets.Add("top_banner_small");
            coloredAssets.Add("ztmaveni");
            coloredAssets.Add("budik_inactive");
            coloredAssets.Add("svitilna_inactive");
            memoryInitialized = true;
        }

        /// <summary>
        /// Static, so it holds every placeholder created by SetDefaultTexture across all
        /// SpriteHelper instances.
        /// </summary>
        private static List<Texture2D> staticTextures = new List<Texture2D>();
        private ContentManager content;
        private ContentHelper contentHelper;
        private GraphicsDevice device;
        /// <summary>
        /// A CacheInfo in a texture's Tag is what LoadCachedTexture checks to treat that texture as
        /// a placeholder; TexturePath is the full path it loads.
        /// </summary>
        public class CacheInfo
        {
            public bool Loaded = false;
            public string TexturePath = "";

            public CacheInfo(string texturePath, bool loaded)
            {
                this.TexturePath = texturePath;
                this.Loaded = loaded;
            }
        }

        /// <summary>
        /// Any exception while creating the placeholder gives null. The Draw and DrawCenter methods
        /// then draw nothing, and Collides returns false.
        /// </summary>
        Texture2D SetDefaultTexture(string path)
        {
            try
            {
                staticTextures.Add(new Texture2D(device, 1, 1));
                CacheInfo info = new CacheInfo(path, false);
                staticTextures[staticTextures.Count - 1].Tag = info;
                return staticTextures[staticTextures.Count - 1];
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// No zoom folder and no colored variant: the file under Content/alldpi/&lt;light|dark&gt;
        /// is loaded immediately rather than through a placeholder.
        /// </summary>
        public Texture2D LoadAllDPITexture(string assetName, ref Texture2D oldTextureObject)
        {
            string thm = (Engine.Theme == Engine.ThemeType.Light ? "light" : "dark");

            string path = Path.Combine("alldpi", thm, assetName);
            return contentHelper.Load(Path.Combine("Content", path + ".png"));
        }

        /// <summary>
        /// The folder argument stands where the theme name would be, so the path is
        /// Content/alldpi/&lt;folder&gt;/&lt;assetName&gt;.png.
        /// </summary>
        public Texture2D LoadAllDPITexture_NoTheme(string assetName, string folder, ref Texture2D oldTextureObject)
        {
            string path = Path.Combine("alldpi", folder, assetName);
            return contentHelper.Load(Path.Combine("Content", path + ".png"));
        }

        #endregion

        public bool Collides(Vector2 touchPosition, ref Texture2D tx, Vector2 basePosition)//basePosition uses 240x400 coordinate system (not 300x500)
        {
            if (tx == null)
                return false;

            // Loading first matters because the placeholder is 1x1 and would give a one-pixel hit
            // box.
            this.LoadCachedTexture(ref tx);
            // A texture's pixel size times shrinkCoef is its size on screen: at realZoomCoef 2 a
            // 225 px wide Zoom225 texture covers 225 * 0.889 = 200 screen pixels, the same as 100
            // base units. Touch coordinates are truncated to int before the test.
            return Rect.Get(basePosition.X * realZoomCoef, basePosition.Y * realZoomCoef, tx.Width * shrinkCoef, tx.Height * shrinkCoef).Contains((int)touchPosition.X, (int)touchPosition.Y);
        }

        public bool Collides(Vector2 touchPosition, ref Texture2D tx, Vector2 basePosition, Rectangle baseSourceRect)//basePosition uses 240x400 coordinate system (not 300x500)
        {
            if (tx == null)
                return false;

            this.LoadCachedTexture(ref tx);
            // Here the hit box size comes from baseSourceRect in base units scaled by
            // realZoomCoef, not from the texture size.
            return Rect.Get(basePosition.X * realZoomCoef, basePosition.Y * realZoomCoef, baseSourceRect.Width * realZoomCoef, baseSourceRect.Height * realZoomCoef).Contains((int)touchPosition.X, (int)touchPosition.Y);
        }

        public void Draw(SpriteBatch spriteBatch, ref Texture2D texture, Vector2 basePosition)//basePosition uses 240x400 coordinate system (not 300x500)
        {
            Draw(spriteBatch, ref texture, basePosition, 1);
        }

        public void Draw(SpriteBatch spriteBatch, ref Texture2D texture, Vector2 basePosition, float alpha)//basePosition uses 240x400 coordinate system (not 300x500)
        {
            Draw(spriteBatch, ref texture, basePosition, alpha, 0);
        }

        public void Draw(SpriteBatch spriteBatch, ref Texture2D texture, Vector2 basePosition, float alpha, float xMoveCoef)//basePosition uses 240x400 coordinate system (not 300x500)
        {
            Draw(spriteBatch, ref texture, basePosition, alpha, xMoveCoef, Vector2.One);
        }

        public void Draw(SpriteBatch spriteBatch, ref Texture2D texture, Vector2 basePosition, float alpha, float xMoveCoef, Vector2 scale)//basePosition uses 240x400 coordinate system (not 300x500)
        {
            Draw(spriteBatch, ref texture, basePosition, alpha, xMoveCoef, scale, Color.White);
        }

        public void Draw(SpriteBatch spriteBatch, ref Texture2D tx, Vector2 basePosition, float alpha, float xMoveCoef, Vector2 scale, Color color)//basePosition uses 240x400 coordinate system (not 300x500)
        {
            LoadCachedTexture(ref tx);
            if (tx == null)
                return;

            // xMoveCoef shifts the sprite by 30 base units per unit before scaling: 0.5 moves it
            // 15 base units, which is 30 screen pixels at realZoomCoef 2.
            Vector2 moveVector = new Vector2(xMoveCoef * 30, 0);
            Vector2 position = (basePosition + moveVector) * this.realZoomCoef;
            // color * alpha scales all four channels, and shrinkCoef * scale turns the texture's
            // own pixels into screen pixels.
            spriteBatch.Draw(tx, position, null, color * alpha, 0, Vector2.Zero, shrinkCoef * scale, SpriteEffects.None, 0);
        }

        //sourceRectangle
        public void Draw(SpriteBatch spriteBatch, ref Texture2D texture, Vector2 basePosition, Rectangle baseSourceRect)//basePosition uses 240x400 coordinate system (not 300x500)
        {
            Draw(spriteBatch, ref texture, basePosition, baseSourceRect, 1);
        }

        public void Draw(SpriteBatch spriteBatch, ref Texture2D texture, Vector2 basePosition, Rectangle baseSourceRect, float alpha)//basePosition uses 240x400 coordinate system (not 300x500)
        {
            Draw(spriteBatch, ref texture, basePosition, baseSourceRect, alpha, 0);
        }

        public void Draw(SpriteBatch spriteBatch, ref Texture2D texture, Vector2 basePosition, Rectangle baseSourceRect, float alpha, float xMoveCoef)//basePosition uses 240x400 coordinate system (not 300x500)
        {
            Draw(spriteBatch, ref texture, basePosition, baseSourceRect, alpha, xMoveCoef, Vector2.One);
        }

        public void Draw(SpriteBatch spriteBatch, ref Texture2D texture, Vector2 basePosition, Rectangle baseSourceRect, float alpha, float xMoveCoef, Vector2 scale)//basePosition uses 240x400 coordinate system (not 300x500)
        {
            Draw(spriteBatch, ref texture, basePosition, baseSourceRect, alpha, xMoveCoef, scale, Color.White);
        }

        public void Draw(SpriteBatch spriteBatch, ref Texture2D tx, Vector2 basePosition, Rectangle baseSourceRect, float alpha, float xMoveCoef, Vector2 scale, Color color, bool isDestionationRect = false)//basePosition uses 240x400 coordinate system (not 300x500)
        {
            this.LoadCachedTexture(ref tx);
            if (tx == null)
                return;

            if (!isDestionationRect)//use basePosition as location and baseSourceRect as source rectangle
            {
                Vector2 moveVector = new Vector2(xMoveCoef * 30, 0);
                Vector2 position = (basePosition + moveVector) * this.realZoomCoef;

                // The source rectangle is given in base units and scaled by txZoomCoef into this
                // texture's pixels. If it would run past the bottom or right edge, it is shifted
                // up or left and keeps its size.
                Rectangle sourceRectangle = Rect.MultiplyBy(baseSourceRect, this.txZoomCoef);
                if (sourceRectangle.Y + sourceRectangle.Height > tx.Height)
                    sourceRectangle.Y = tx.Height - sourceRectangle.Height;

                if (sourceRectangle.X + sourceRectangle.Width > tx.Width)
                    sourceRectangle.X = tx.Width - sourceRectangle.Width;

                spriteBatch.Draw(tx, position, sourceRectangle, color * alpha, 0, Vector2.Zero, shrinkCoef * scale, SpriteEffects.None, 0);
            }
            else//use basePosition as destination rectangle and baseSourceRect as source rectangle
            {
                // In this mode basePosition is taken as screen pixels and baseSourceRect as
                // texture pixels, with no zoom scaling and no xMoveCoef shift.
                spriteBatch.Draw(tx, basePosition, baseSourceRect, color * alpha, 0, Vector2.Zero, shrinkCoef * scale, SpriteEffects.None, 0);
            }
        }

        //baseDestRectangle_size_based_on_240_400 is not of baseDestRectangle's size, but size of it's bounding box for 240x400 space
        public Rectangle Draw(SpriteBatch spriteBatch, ref Texture2D tx, Rectangle baseDestRectangle, Rectangle baseSourceRect, float alpha, float xMoveCoef = 0)//basePosition uses 240x400 coordinate system (not 300x500)
        {
            return Draw(spriteBatch, ref tx, baseDestRectangle, baseSourceRect, alpha, xMoveCoef, Color.White);
        }

        public Rectangle Draw(SpriteBatch spriteBatch, ref Texture2D tx, Rectangle baseDestRectangle, Rectangle baseSourceRect, float alpha, float xMoveCoef, Color color, bool isDestionationRect = false)//basePosition uses 240x400 coordinate system (not 300x500)
        {
            this.LoadCachedTexture(ref tx);

            Vector2 moveVector = new Vector2(xMoveCoef * 30, 0);
            // The bounding rectangle in screen pixels is built even when the texture is null, so
            // callers still get a layout rectangle back.
            Rectangle boundingRect = Rect.Get(baseDestRectangle.X + moveVector.X, baseDestRectangle.Y + moveVector.Y, baseDestRectangle.Width, baseDestRectangle.Height);
            boundingRect = Rect.MultiplyBy(boundingRect, this.realZoomCoef);

            if (tx == null)
                return boundingRect;

            if (!isDestionationRect)
            {
                Rectangle sourceRectangle = Rect.MultiplyBy(baseSourceRect, this.txZoomCoef);
                if (sourceRectangle.Y + sourceRectangle.Height > tx.Height)
                    sourceRectangle.Y = tx.Height - sourceRectangle.Height;

                if (sourceRectangle.X + sourceRectangle.Width > tx.Width)
                    sourceRectangle.X = tx.Width - sourceRectangle.Width;

                // For a source that starts at the left or top edge, a negative offset left by the
                // clamp is folded into the size. Example: a 200 px wide texture and a scaled width
                // of 225 give X = -25 after the clamp, then Width 200 and X 0.
                if (baseSourceRect.X == 0)
                {
                    sourceRectangle.Width += sourceRectangle.X;
                    sourceRectangle.X = 0;
                }

                if (baseSourceRect.Y == 0)
                {
                    sourceRectangle.Height += sourceRectangle.Y;
                    sourceRectangle.Y = 0;
                }

                // The destination is a rectangle, so the source is stretched to fill boundingRect
                // and no shrinkCoef is applied.
                spriteBatch.Draw(tx, boundingRect, sourceRectangle, color * alpha);
            }
            else//use baseDestRectangle as destination rectangle and baseSourceRect as source rectangle
            {
                // Draws at baseDestRectangle as given, but still returns the scaled boundingRect
                // computed above.
                spriteBatch.Draw(tx, baseDestRectangle, baseSourceRect, color * alpha);
            }
            return boundingRect;
        }

        public void DrawCenter(SpriteBatch spriteBatch, ref Texture2D tx, Vector2 baseCenterPosition, Vector2 scale, float alpha = 1, float xMoveCoef = 0, SpriteEffects spriteEffects = SpriteEffects.None, float rotation = 0)
        {
            DrawCenter(spriteBatch, ref tx, baseCenterPosition, scale, Color.White, alpha, xMoveCoef, spriteEffects, rotation);
        }

        public void DrawCenter(SpriteBatch spriteBatch, ref Texture2D tx, Vector2 baseCenterPosition, Vector2 scale, Color color, float alpha = 1, float xMoveCoef = 0, SpriteEffects spriteEffects = SpriteEffects.None, float rotation = 0)
        {
            LoadCachedTexture(ref tx);
            if (tx == null)
                return;

            Vector2 moveVector = new Vector2(xMoveCoef * 30, 0);
            Vector2 position = (baseCenterPosition + moveVector) * this.realZoomCoef;

            // The origin is half the texture's own pixel size, so the sprite is centred on the
            // position and rotated about its centre.
            Vector2 originPoint = new Vector2(tx.Width, tx.Height) / 2;

            spriteBatch.Draw(tx, position, null, color * alpha, rotation, originPoint, shrinkCoef * scale, spriteEffects, 0);
        }

        /// <summary>
        /// Works through ref, so the caller's field ends up holding the loaded texture. The
        /// CacheInfo is copied onto the loaded texture, so every later call on that field goes
        /// through contentHelper.Load again with the same path.
        /// </summary>
        public void LoadCachedTexture(ref Texture2D texture)
        {
            if (texture != null)
                if (texture.Tag is CacheInfo)
                {
                    var info = (CacheInfo)texture.Tag;
                    texture = this.contentHelper.Load(info.TexturePath);
                    texture.Tag = info;
                }

        }


        /// <summary>
        /// The path is passed through as given, with no Content prefix, zoom folder, theme folder
        /// or file extension added.
        /// </summary>
        public Texture2D LoadDirectTexture(string path)
        {
            return this.contentHelper.Load(path);
        }

    }
}
