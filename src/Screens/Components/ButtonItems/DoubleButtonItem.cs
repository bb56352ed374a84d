/*
 * Two-line menu row, 77 px tall: a small icon on a colored background beside a strip that shows
 * Title with a gray SmallTitle beneath it. The constructor forces the background color for two
 * call types. ActualizePosition places the icon and strip according to text direction and sets the
 * font and crop width. Draw renders the background, icon, strip, an optional lock and both text
 * lines. With DrawExtraWideShadow the icon is omitted and a larger strip starts at the row's
 * leftmost point. The background and lock textures are static and shared.
 */
using RalreNor.Helpers;
using RalreNor.Helpers.FontHelpers;
using RalreNor.Screens.Big.MenuScreens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RalreNor.Screens.Components.ButtonItems
{
    public class DoubleButtonItem : AbsButtonItem
    {
        #region Enums

        /// <summary>
        /// Selects the icon background in Draw. Blue, and any unmatched value, use txBackIcon.
        /// </summary>
        public enum BackgroundType
        {
            Blue,
            Green,
            Violet,
            Red
        }

        /// <summary>
        /// Selects the small icon art in LoadContent. The grouping comments name colors, but the
        /// constructor enforces only Green for OutcomingCall and Red for MissedCall; all other
        /// types keep the backgroundType passed in.
        /// </summary>
        public enum Type
        {
            //Blue
            Message,
            NextMessage,
            MessageRespond,
            
            //Red
            MissedCall,
            
            //Green
            OutcomingCall,

            IncomingCall,

            //Blue
            Call,
            Settings,
            AlarmClock,
            Photo,
            Gallery,
            Flashlight
        }

        #endregion

        #region Fields

        public Type ItemType;
        public BackgroundType BackType;
        /// <summary>
        /// Switches the title font to TinyHelperText in ActualizePosition and moves both text lines
        /// down in Draw. Set it before ActualizePosition runs.
        /// </summary>
        public bool DrawSmallerTitle;

        private static Texture2D txBackIcon2;
        private static Texture2D txBackIcon3;
        private static Texture2D txBackIcon4;

        private static Texture2D txLock;
        /// <summary>
        /// Has a visible effect only in the Silver edition, where it adds a lock icon and grays the
        /// title.
        /// </summary>
        public bool Locked;

        #endregion

        /// <summary>
        /// No tag, and the background defaults to Blue unless the type forces a color.
        /// </summary>
        public DoubleButtonItem(Type type, string title, string smallTitle, string nextIconScreenID, string nextScreenID)
            : this(type, title, smallTitle, nextIconScreenID, nextScreenID, null, BackgroundType.Blue)
        {
        }

        public DoubleButtonItem(Type type, string title, string smallTitle, string nextIconScreenID, string nextScreenID, object tag, BackgroundType backgroundType = BackgroundType.Blue)
        {
            ItemType = type;
            BackType = backgroundType;

            // The forced color overrides any backgroundType argument; SetBackgroundType can still
            // change it later.
            if (ItemType == Type.OutcomingCall)
            {
                BackType = BackgroundType.Green;
            }
            else if (ItemType == Type.MissedCall)
            {
                BackType = BackgroundType.Red;
            }

            Title = title;
            SmallTitle = smallTitle;

            NextScreenType = Container.GetTypeFromScreenID(nextScreenID);
            NextIconScreenType = Container.GetTypeFromScreenID(nextIconScreenID);
            Tag = tag;

            ActualizePosition(Vector2.Zero, false);
        }

        #region Methods

        public sealed override void ActualizePosition(Vector2 newPosition, bool isScrollbar, bool isWideItem = false)
        {
            // Right-to-left: the strip is at newPosition and the icon sits 256 + 6 = 262 px to its
            // right, or 249 px when the current MenuScreen has a scrollbar. Left-to-right: the
            // strip starts 52 px right of the icon.
            if (Engine.Lang.IsRightToLeftLanguage())
            {
                shadowPos = newPosition;

                int xAdd = 256;
                if (Container.SelectedBig is MenuScreen && (Container.SelectedBig as MenuScreen).HasScrollBar())
                {
                    xAdd = 243;
                }

                position = shadowPos + new Vector2(xAdd + 6, 0f);
            }
            else
            {
                position = newPosition;
                shadowPos = position + new Vector2(52f, 0f);
            }

            int xAdd2 = 13;
            if (isScrollbar)
            {
                xAdd2 = 0;
            }

            // DrawExtraWideShadow, DrawSmallerTitle and the large-font setting are read here, so
            // changes show only after the next ActualizePosition.
            param = new FontParam(FontHelper.Type.SmallItem, false, false, 0f);
            if (DrawSmallerTitle)
                param = new FontParam(FontHelper.Type.TinyHelperText, false, false, 0f);

            // Trace: 230 + 13 + 2 = 245 without a scrollbar, 232 with one. Extra wide adds 52 (297
            // or 284), and large font adds 5 more.
            baseCropWidth = 230 + xAdd2 + 2;
            if (DrawExtraWideShadow)
            {
                baseCropWidth += 52;
            }
            if (Engine.LargeFontActive)
            {
                baseCropWidth += 5;
            }

            // Matches the 77 px used by ItemIsOnScreen and the lock placement in Draw.
            ItemHeight = 77f;
        }

        public override Vector2 GetPosition()
        {
            if (!Engine.Lang.IsRightToLeftLanguage())
                return position;

            return shadowPos;
        }

        /// <summary>
        /// Sets the color directly, bypassing the constructor's forced colors for call types.
        /// </summary>
        public void SetBackgroundType(BackgroundType bType)
        {
            BackType = bType;
        }

        public override void LoadContent()
        {
            txBackIcon = Engine.Sprites.LoadTexture("icons_small\\mini_pozadi", ref txBackIcon, true);
            // The static background and lock textures are reassigned on every instance's
            // LoadContent.
            txBackIcon2 = Engine.Sprites.LoadTexture("icons_small\\mini_pozadi2.2", ref txBackIcon2, true);
            txBackIcon3 = Engine.Sprites.LoadTexture("icons_small\\mini-pozadi3.2", ref txBackIcon3, true);
            txBackIcon4 = Engine.Sprites.LoadTexture("icons_small\\mini_pozadi3", ref txBackIcon4, true);
            txLock = Engine.Sprites.LoadTexture("icons_small\\mini_zamek", ref txLock, true);

            txBackShadow = Engine.Sprites.LoadTexture("double_item_small", ref txBackShadow);
            txBackShadowWide = Engine.Sprites.LoadTexture("NOSCROLL_double_item_small", ref txBackShadowWide);
            txExtraBackShadow = Engine.Sprites.LoadTexture("double_item_large", ref txExtraBackShadow);
            txExtraBackShadowWide = Engine.Sprites.LoadTexture("NOSCROLL_double_item_large", ref txExtraBackShadowWide);

            // Every defined Type has a case. A value outside the enum leaves txIcon unloaded, so
            // Draw would pass a null icon.
            switch (ItemType)
            {
                case Type.NextMessage:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_dalsi_zprava", ref txIcon, true);
                    break;
                case Type.MissedCall:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_neprijaty_hovor", ref txIcon, true);
                    break;
                case Type.OutcomingCall:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_odchozi_hovor", ref txIcon, true);
                    break;
                case Type.MessageRespond:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_odpovedet_zprava", ref txIcon, true);
                    break;
                case Type.IncomingCall:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_prichozi_hovor", ref txIcon, true);
                    break;
                case Type.Call:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_sluchatko", ref txIcon, true);
                    break;
                case Type.Message:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_zprava", ref txIcon, true);
                    break;
                case Type.Settings:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_nastaveni", ref txIcon, true);
                    break;
                case Type.AlarmClock:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_budik", ref txIcon, true);
                    break;
                case Type.Photo:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_foto", ref txIcon, true);
                    break;
                case Type.Gallery:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_galerie", ref txIcon, true);
                    break;
                case Type.Flashlight:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_svitilna", ref txIcon, true);
                    break;
            }
        }

        /// <summary>
        /// Refreshes only these three textures through the sprite cache.
        /// </summary>
        public override void LoadCachedTextures()
        {
            Engine.Sprites.LoadCachedTexture(ref txBackIcon);
            Engine.Sprites.LoadCachedTexture(ref txBackShadow);
            Engine.Sprites.LoadCachedTexture(ref txIcon);
        }

        public override void Draw(SpriteBatch spriteBatch, bool isScrollbar, float alpha, float xMoveCoef)
        {
            if (!ItemIsOnScreen(position))
                return;

            if (!Visible)
                return;

            if (txBackIcon == null)
            {
                LoadContent();
            }

            Vector2 drawPos = position;
            Vector2 drawShadowPos = shadowPos;
            // Extra wide starts the strip at the leftmost point of the row. In left-to-right
            // layouts that is the icon position, so the strip takes over the icon's area; in
            // right-to-left layouts shadowPos is unchanged.
            if (DrawExtraWideShadow)
            {
                drawShadowPos = GetPosition();
            }

            if (hoverActive)
            {
                drawPos = drawPos + new Vector2(0f, 2f);
                drawShadowPos = drawShadowPos + new Vector2(0f, 2f);
            }

            // No icon or background is drawn in extra-wide mode, matching TouchPressed, which then
            // hit-tests only the strip.
            if (!DrawExtraWideShadow)
            {
                if (BackType == BackgroundType.Green)
                {
                    Engine.Sprites.Draw(spriteBatch, ref txBackIcon2, drawPos, alpha, xMoveCoef);
                }
                else if (BackType == BackgroundType.Violet)
                {
                    Engine.Sprites.Draw(spriteBatch, ref txBackIcon3, drawPos, alpha, xMoveCoef);
                }
                else if (BackType == BackgroundType.Red)
                {
                    Engine.Sprites.Draw(spriteBatch, ref txBackIcon4, drawPos, alpha, xMoveCoef);
                }
                else
                {
                    Engine.Sprites.Draw(spriteBatch, ref txBackIcon, drawPos, alpha, xMoveCoef);
                }

                Engine.Sprites.Draw(spriteBatch, ref txIcon, drawPos, alpha, xMoveCoef);
            }

            float fontAlpha;
            float titleAlpha;

            Operations.GetItemAlphaCoef(hoverActive, hoverAnim.State, hoverAnim.AnimCoef, out fontAlpha, out titleAlpha);
            
            float highContrastAlpha = 1f;
            if(Engine.ContrastActive)
                highContrastAlpha = 0.89f;

            // The strip texture depends on two choices: scrollbar or not, and normal or extra
            // wide.
            if (isScrollbar)
            {
                if (!DrawExtraWideShadow)
                {
                    Engine.Sprites.Draw(spriteBatch, ref txBackShadow, drawShadowPos, alpha * fontAlpha * highContrastAlpha, xMoveCoef);
                }
                else
                {
                    Engine.Sprites.Draw(spriteBatch, ref txExtraBackShadow, drawShadowPos, alpha * fontAlpha * highContrastAlpha, xMoveCoef);
                }
            }
            else
            {
                if (!DrawExtraWideShadow)
                {
                    Engine.Sprites.Draw(spriteBatch, ref txBackShadowWide, drawShadowPos, alpha * fontAlpha * highContrastAlpha, xMoveCoef);
                }
                else
                {
                    Engine.Sprites.Draw(spriteBatch, ref txExtraBackShadowWide, drawShadowPos, alpha * fontAlpha * highContrastAlpha, xMoveCoef);
                }
            }

            if (Engine.AppCurrentState == Engine.AppEditionType.Silver && Locked)
            {
                float margin = 19;
                if (!isScrollbar)
                {
                    margin = 6;
                }
                // The lock's X is fixed regardless of row position and text direction: 320 - 19 -
                // 46 + 4 = 259 with a scrollbar, 272 without. Its Y is the strip bottom (Y + 77)
                // minus 46.
                Vector2 lockIconPos = new Vector2(320 - margin - 46 + 4, drawShadowPos.Y + 77 - 46);
                float contrastAlpha = 1;
                if (!Engine.ContrastActive)
                    contrastAlpha = 0.78f;
                Engine.Sprites.Draw(spriteBatch, ref txLock, lockIconPos, alpha * contrastAlpha, xMoveCoef, Vector2.One, Engine.GetGrayFontColor());
            }

            // Title offset starts at (13, 5), becomes (13, 10) with the smaller title, and large
            // font then subtracts (5, 4).
            Vector2 margin2 = new Vector2(13, 5);
            if (DrawSmallerTitle)
                margin2 += new Vector2(0, 5);

            Color fontColor = Engine.GetFontColor();
            float titleCoef = 1f;
            // A locked Silver item draws both lines at 78% alpha unless high contrast is on, and
            // draws the title gray.
            if (Engine.AppCurrentState == Engine.AppEditionType.Silver 
                && Locked)
            {
                if (!Engine.ContrastActive)
                    titleCoef = 0.78f;

                fontColor = Engine.GetGrayFontColor();
            }

            if (Engine.LargeFontActive)
                margin2 -= new Vector2(5, 4);

            Engine.Fonts.DrawString(spriteBatch, param, Title, drawShadowPos + new Vector2(-4f, 0f) + margin2, alpha * titleAlpha * titleCoef, xMoveCoef, fontColor, baseCropWidth);

            // Moves the subtitle 6 px back up, so with the smaller title it sits 1 px above its
            // default place.
            if (DrawSmallerTitle)
                margin2 -= new Vector2(0, 6);

            FontParam smallerFontParam = new FontParam(FontHelper.Type.TinyHelperText, false, false, 0f);
            // The subtitle sits 38 px below the title origin, or 42 px with large font.
            // Left-to-right at (0, Y): strip at (52, Y), so the subtitle starts at (52 - 4 + 13, Y
            // + 5 + 38) = (61, Y + 43).
            Vector2 bottomSmallMargin = new Vector2(0f, 38);
            if (Engine.LargeFontActive)
            {
                bottomSmallMargin += new Vector2(0, 4);
            }
            Engine.Fonts.DrawString(spriteBatch, smallerFontParam, SmallTitle, drawShadowPos + new Vector2(-4f, 0f) + margin2 + bottomSmallMargin, alpha * titleAlpha * titleCoef, xMoveCoef, Engine.GetGrayFontColor(), baseCropWidth);
        }

        /// <summary>
        /// Visible while the bottom (Y + 77) is at least 75, so Y can go down to -2, and while the
        /// top is no lower than base height - 76.
        /// </summary>
        public override bool ItemIsOnScreen(Vector2 position)
        {
            if (position.Y + 77f < 75f)
                return false;

            if (position.Y > Engine.GetBaseHeight() - 76)
                return false;

            return true;
        }

        #endregion
    }
}
