/*
 * Single-line menu row, 61 px tall: an icon square beside a title strip, with the icon art chosen
 * by the Type enum. ActualizePosition places the icon and strip according to text direction and
 * sets the font and crop width. Draw then renders the icon, or a custom texture, or gray art when
 * inactive, followed by the strip and the title, all shifted 2 px down while pressed.
 * LoadBigIconByType maps a Type to its texture and is also used by IconButton. The gray textures
 * are static, so all instances share them.
 */
using RalreNor.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RalreNor.Helpers.FontHelpers;
using RalreNor.Screens.Big.MenuScreens;

namespace RalreNor.Screens.Components.ButtonItems
{
    public class ButtonItem : AbsButtonItem
    {
        #region Enums

        /// <summary>
        /// Picks the icon art in LoadBigIconByType. None still loads a texture, but Draw skips
        /// drawing the icon for it.
        /// </summary>
        public enum Type
        {
            AlarmClock = 0,
            Photo = 1,
            Gallery = 2,
            BlankPhone = 3,
            Favorite = 4,
            Contacts = 5,
            Settings = 6,
            Message = 7,
            NewMessage = 8,
            Call = 9,
            Flashlight = 10,            
            Apps = 11,
            None = 12,
            Saved = 13,
            CSAS = 14
        }

        #endregion

        #region Fields

        /// <summary>
        /// Static, so every instance's LoadContent reassigns the same shared gray textures.
        /// </summary>
        private static Texture2D txBackIconGray;
        private static Texture2D txIconGray;
        public Type ItemType = Type.BlankPhone;
        /// <summary>
        /// Takes effect only while large font is off. ActualizePosition reads it for the font and
        /// Draw reads it for the margin, so set it before the next ActualizePosition.
        /// </summary>
        public bool DrawSmallerFont;

        #endregion

        /// <summary>
        /// One screen id serves as both the icon target and the content target.
        /// </summary>
        public ButtonItem(Type type, string title, string nextScreenID)
            : this(type, title, nextScreenID, nextScreenID, null)
        {

        }

        public ButtonItem(Type type, string title, string nextIconScreenID, string nextScreenID)
            : this(type, title, nextIconScreenID, nextScreenID, null)
        {

        }

        public ButtonItem(Type type, string title, string nextIconScreenID, string nextScreenID, object tag)
        {
            ItemType = type;
            Title = title;

            // Screen ids are resolved to Container types once, here; later id changes are not
            // seen.
            NextScreenType = Container.GetTypeFromScreenID(nextScreenID);
            NextIconScreenType = Container.GetTypeFromScreenID(nextIconScreenID);
            Tag = tag;

            // Gives a fresh item its font, crop width and height before a list places it at its
            // real position.
            ActualizePosition(Vector2.Zero, false);
        }

        public sealed override void ActualizePosition(Vector2 newPosition, bool isScrollbar, bool isWideItem = false)
        {
            // Right-to-left: the strip starts at newPosition and the icon sits to its right, 241 +
            // 6 = 247 px away, or 228 + 6 = 234 px when the current MenuScreen has a scrollbar.
            if (Engine.Lang.IsRightToLeftLanguage())
            {
                shadowPos = newPosition;

                int xAdd = 241;
                if (Container.SelectedBig is MenuScreen && (Container.SelectedBig as MenuScreen).HasScrollBar())
                {
                    xAdd = 228;
                }

                position = shadowPos + new Vector2(xAdd + 6, 0f);
            }
            else
            {
                // Left-to-right: the icon is at newPosition and the strip starts 67 px to its
                // right, e.g. (0, 100) puts the strip at (67, 100).
                position = newPosition;
                shadowPos = position + new Vector2(67f, 0f);
            }

            baseCropWidth = GetBaseCropWidth(isScrollbar);
            param = new FontParam(FontHelper.Type.LargeItem, false, false, 0f);
            if (DrawSmallerFont && !Engine.LargeFontActive)
            {
                param = new FontParam(FontHelper.Type.SmallItem, false, false, 0f);
            }

            // Matches the 61 px used by ItemIsOnScreen and by the custom icon box in Draw.
            ItemHeight = 61f;
        }

        /// <summary>
        /// Returns the leftmost part of the row: the icon in left-to-right layouts, the strip in
        /// right-to-left ones.
        /// </summary>
        public override Vector2 GetPosition()
        {
            if (!Engine.Lang.IsRightToLeftLanguage())
                return position;

            return shadowPos;
        }

        public override void LoadContent()
        {
            txBackIcon = Engine.Sprites.LoadTexture("icons_big\\pic_pozadi", ref txBackIcon, true);
            txBackShadow = Engine.Sprites.LoadTexture("itemback", ref txBackShadow);
            txBackShadowWide = Engine.Sprites.LoadTexture("NOSCROLL_itemback", ref txBackShadowWide);
            txBackIconGray = Engine.Sprites.LoadTexture("pic_pozadi_gray", ref txBackIconGray);
            txIconGray = Engine.Sprites.LoadTexture("icons_big\\pic_zamek", ref txIconGray, true);

            LoadBigIconByType(ItemType, ref txIcon);
        }

        /// <summary>
        /// Every defined Type has a case. A value outside the enum leaves tx unchanged. Saved loads
        /// from a different folder and passes a theme instead of the bool flag.
        /// </summary>
        public static void LoadBigIconByType(Type type, ref Texture2D tx)
        {
            switch (type)
            {
                case Type.AlarmClock:
                    tx = Engine.Sprites.LoadTexture("icons_big\\pic_budik", ref tx, true);
                    break;
                case Type.Photo:
                    tx = Engine.Sprites.LoadTexture("icons_big\\pic_foto", ref tx, true);
                    break;
                case Type.Gallery:
                    tx = Engine.Sprites.LoadTexture("icons_big\\pic_galerie", ref tx, true);
                    break;
                case Type.BlankPhone:
                    tx = Engine.Sprites.LoadTexture("icons_big\\pic_hovor", ref tx, true);
                    break;
                case Type.Favorite:
                     tx = Engine.Sprites.LoadTexture("icons_big\\pic_fav", ref tx, true);
                    break;
                case Type.Contacts:
                    tx = Engine.Sprites.LoadTexture("icons_big\\pic_kontakt", ref tx, true);
                    break;
                case Type.Settings:
                     tx = Engine.Sprites.LoadTexture("icons_big\\pic_nastaveni", ref tx, true);
                    break;
                case Type.Message:
                     tx = Engine.Sprites.LoadTexture("icons_big\\pic_zprava", ref tx, true);
                    break;
                case Type.NewMessage:
                     tx = Engine.Sprites.LoadTexture("icons_big\\pic_nova_zprava", ref tx, true);
                    break;
                case Type.Call:
                    tx = Engine.Sprites.LoadTexture("icons_big\\pic_sluchatko", ref tx, true);
                    break;
                case Type.Flashlight:
                    tx = Engine.Sprites.LoadTexture("icons_big\\pic_svitilna", ref tx, true);
                    break;
                case Type.Apps:
                    tx = Engine.Sprites.LoadTexture("icons_big\\pic_app", ref tx, true);
                    break;
                case Type.CSAS:
                    tx = Engine.Sprites.LoadTexture("icons_big\\pic_csas", ref tx, true);
                    break;
                case Type.Saved:
                    tx = Engine.Sprites.LoadTexture("icons_top\\save", ref tx, Engine.ThemeType.Light);
                    break;
                case Type.None:
                    tx = Engine.Sprites.LoadTexture("icons_big\\pic_app", ref tx, true);//only dummy - no icon will be drawn
                    break;
            }
        }

        /// <summary>
        /// Refreshes the four instance textures through the sprite cache. The static gray textures
        /// are not part of this call.
        /// </summary>
        public override void LoadCachedTextures()
        {
            Engine.Sprites.LoadCachedTexture(ref txBackIcon);
            Engine.Sprites.LoadCachedTexture(ref txBackShadow);
            Engine.Sprites.LoadCachedTexture(ref txBackShadowWide);
            Engine.Sprites.LoadCachedTexture(ref txIcon);
        }

        public override void Draw(SpriteBatch spriteBatch, bool isScrollbar, float alpha, float xMoveCoef)
        {
            if (!ItemIsOnScreen(position))
                return;

            if (!Visible)
                return;

            // Loads textures lazily if the item is drawn before LoadContent has run.
            if (txBackIcon == null)
            {
                LoadContent();
            }

            Vector2 drawPos = position;
            Vector2 drawShadowPos = shadowPos;

            // The pressed look moves icon and strip 2 px down; the title gets the same shift
            // further below.
            if (hoverActive)
            {
                drawPos = drawPos + new Vector2(0f, 2f);
                drawShadowPos = drawShadowPos + new Vector2(0f, 2f);
            }

            if (Active)
            {
                if (CustomIconTexture == null)
                {
                    Engine.Sprites.Draw(spriteBatch, ref txBackIcon, drawPos, alpha, xMoveCoef);
                    if (ItemType != Type.None)
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txIcon, drawPos, alpha, xMoveCoef);
                    }
                }
                else
                {
                    // A custom texture replaces only the icon; the standard background is still
                    // drawn under it.
                    Engine.Sprites.Draw(spriteBatch, ref txBackIcon, drawPos, alpha, xMoveCoef);

                    // Fits the custom texture inside the 61 px square with 6 px padding: a box of
                    // 61 - 12 = 49 px at (X + 6, Y + 6), moved 30 px per unit of xMoveCoef. It is
                    // scaled by Engine.Scale here because spriteBatch.Draw is called directly.
                    int padding = 6;
                    int iconWidth = 61 - 2 * padding;
                    float posX = drawPos.X + xMoveCoef * 30 + padding;
                    float posY = drawPos.Y + padding;
                    Rectangle destRect = Rect.Get(posX, posY, iconWidth, iconWidth);
                    destRect = Rect.MultiplyBy(destRect, Engine.Scale);
                    spriteBatch.Draw(CustomIconTexture, destRect, Color.White * alpha);
                }
            }
            else
            {
                // Inactive items ignore ItemType and CustomIconTexture and draw the gray
                // background with the tinted txIconGray.
                Engine.Sprites.Draw(spriteBatch, ref txBackIconGray, drawPos, alpha, xMoveCoef);
                Engine.Sprites.Draw(spriteBatch, ref txIconGray, drawPos, alpha, xMoveCoef, Vector2.One, Engine.GetGrayInactiveSilverColor());
            }

            float fontAlpha;
            float titleAlpha;
            // fontAlpha fades the strip and titleAlpha fades the text, both derived from the hover
            // state.
            Operations.GetItemAlphaCoef(hoverActive, hoverAnim.State, hoverAnim.AnimCoef, out fontAlpha, out titleAlpha);

            float highContrastAlpha = 1f;
            // In high contrast the strip is drawn at 89% of its computed alpha.
            if (Engine.ContrastActive)
                highContrastAlpha = 0.89f;

            // A scrollbar leaves less room, so the narrower txBackShadow is used; otherwise the
            // wide strip is drawn.
            if (isScrollbar)
            {
                Engine.Sprites.Draw(spriteBatch, ref txBackShadow, drawShadowPos, alpha * fontAlpha * highContrastAlpha, xMoveCoef);
            }
            else
            {
                Engine.Sprites.Draw(spriteBatch, ref txBackShadowWide, drawShadowPos, alpha * fontAlpha * highContrastAlpha, xMoveCoef);
            }

            Color fontColor = Engine.GetFontColor();

            if (!Active)
            {
                fontColor = Engine.GetGrayFontColor();

                // An inactive title is drawn gray, and also at 78% alpha unless high contrast is
                // on.
                if (!Engine.ContrastActive)
                    titleAlpha *= 0.78f;
            }

            // Title offset inside the strip. Default (13, 9); the Japanese build in Japanese
            // becomes (5, 9); the smaller font adds (-3, 4), giving (10, 13) or (2, 13).
            Vector2 margin = new Vector2(13f, 9f);

            if (Activity1.IS_JAPAN && Engine.Lang.GetLoadedLanguage() == LanguageHelper.LanguageName.Japanese)
            {
                margin.X -= 8;
            }
            if (DrawSmallerFont && !Engine.LargeFontActive)
            {
                margin += new Vector2(-3f, 4f);
            }

            Vector2 adjustedShadowPos = shadowPos;
            if (hoverActive)
            {
                adjustedShadowPos = adjustedShadowPos + new Vector2(0f, 2f);
            }

            // Example: left-to-right at (0, 100) with default margin, the title starts at (67 - 2
            // + 13, 100 + 9) = (78, 109), or one row 2 px lower while pressed.
            Engine.Fonts.DrawString(spriteBatch, param, Title, adjustedShadowPos + new Vector2(-2f, 0f) + margin, alpha * titleAlpha, xMoveCoef, fontColor, baseCropWidth);
        }

        /// <summary>
        /// Trace: no scrollbar gives 214 + 13 + 8 = 235, and a scrollbar gives 222. Right-to-left
        /// on a MenuScreen without a scrollbar subtracts 6, giving 229. The Japanese build in
        /// Japanese adds 10 to each.
        /// </summary>
        public float GetBaseCropWidth(bool isScrollbar)
        {
            int xAdd = 13;
            if (isScrollbar)
            {
                xAdd = 0;
            }

            if (Engine.Lang.IsRightToLeftLanguage()
                && (Container.SelectedBig is MenuScreen)
                && !(Container.SelectedBig as MenuScreen).HasScrollBar())
            {
                xAdd -= 6;
            }

            if (Activity1.IS_JAPAN && Engine.Lang.GetLoadedLanguage() == LanguageHelper.LanguageName.Japanese)
            {
                xAdd += 10;
            }

            return 214 + xAdd + 8;
        }

        /// <summary>
        /// Visible only while the bottom edge (Y + 61) is at least 75 and the top is no lower than
        /// base height - 76. Y = 14 gives 75 and is visible; Y = 13 is hidden.
        /// </summary>
        public override bool ItemIsOnScreen(Vector2 position)
        {
            if (position.Y + 61f < 75f)
                return false;

            if (position.Y > Engine.GetBaseHeight() - 76)
                return false;

            return true;
        }
    }
}
