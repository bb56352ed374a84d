/*
 * Builds and draws a compact list item: an icon tile chosen by item type and background colour, a
 * panel beside it, and a title that can wrap over several lines. The constructor stores the type,
 * colour, title, tag and two target screen types, then calls ActualizePosition. ActualizePosition
 * sets the icon position and the panel position (mirrored for right-to-left languages), the title
 * crop width, the wrapped lines and the item height. Draw reads those values every frame and calls
 * LoadContent itself while txBackIcon is still null. The lines and height reflect the latest
 * ActualizePosition call, so a changed Title or WrapText appears only after it runs again.
 */
using System.Collections.Generic;
using RalreNor.Helpers;
using RalreNor.Helpers.FontHelpers;
using RalreNor.Screens.Big.MenuScreens;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RalreNor.Screens.Components.ButtonItems
{
    public class SmallButtonItem : AbsButtonItem
    {
        /// <summary>
        /// Title split into display lines by the latest ActualizePosition; when WrapText is off it
        /// holds only the whole title.
        /// </summary>
        private List<string> textLines = new List<string>();

        /// <summary>
        /// Shorter form of the constructor: no tag and the blue icon background.
        /// </summary>
        public SmallButtonItem(Type type,
            string title, string nextIconScreenID, string nextScreenID)
            : this(type, title, nextIconScreenID, nextScreenID, null, BackgroundType.Blue)
        {

        }
        public SmallButtonItem(Type type,
            string title, string nextIconScreenID, string nextScreenID, object tag, BackgroundType backgroundType = BackgroundType.Blue)
        {
            ItemType = type;
            BackType = backgroundType;
            Title = title;
            // Screen IDs are resolved to screen types once, here, through Container;
            // NextIconScreenType comes from the icon ID and NextScreenType from the other one.
            NextScreenType = Container.GetTypeFromScreenID(nextScreenID);
            NextIconScreenType = Container.GetTypeFromScreenID(nextIconScreenID);
            Tag = tag;

            // Initial layout at the origin without a scrollbar, so ItemHeight, the crop width and
            // textLines are set before the owner places the item.
            ActualizePosition(Vector2.Zero, false);
        }

        public Type ItemType;
        public BackgroundType BackType;

        public enum BackgroundType
        {
            Blue, Green, Violet, Red
        }

        /// <summary>
        /// Static, so every SmallButtonItem instance shares these textures.
        /// </summary>
        private static Texture2D txBackIcon2;
        private static Texture2D txBackIcon3;
        private static Texture2D txBackIconRed;
        private static Texture2D txChecked;
        private static Texture2D txUnChecked;
        private static Texture2D txOptionChecked;
        private static Texture2D txOptionUnChecked;
        private static Texture2D txOptionCheckedWhite;

        /// <summary>
        /// When set, Checked and UnChecked items draw the option-box graphics, with no icon
        /// background, instead of the checkbox graphics.
        /// </summary>
        public bool IsOptionBox;
        /// <summary>
        /// Height of one wrapped line, assigned only when WrapText is on; Draw steps each following
        /// line down by it.
        /// </summary>
        private float lineHeight;

        /// <summary>
        /// Left-to-right: the icon sits at newPosition and the panel 52 px to its right.
        /// Right-to-left: the panel sits at newPosition and the icon after it, 256+6 = 262 px away,
        /// or 243+6 = 249 px when the selected big screen is a MenuScreen with a scrollbar and
        /// isWideItem is false.
        /// </summary>
        public sealed override void ActualizePosition(Vector2 newPosition, bool isScrollbar = false, bool isWideItem = false)
        {
            if (Engine.Lang.IsRightToLeftLanguage())
            {
                shadowPos = newPosition;
                int bgw = 256;
                if (Container.SelectedBig is MenuScreen && ((MenuScreen)Container.SelectedBig).HasScrollBar() && !isWideItem)
                {
                    bgw = 243;
                }
                position = shadowPos + new Vector2(bgw + 6, 0);
            }
            else
            {
                position = newPosition;
                shadowPos = position + new Vector2(52, 0);
            }


            // Title crop width is 230 + 13 + 2 = 245 without a scrollbar and 232 with one, then
            // +52 for the extra-wide panel, +5 for the large font and +4 when IS_ORANGE is set.
            // Example: scrollbar, extra-wide and large font give 232 + 52 + 5 = 289.
            int extraWidth = 13;
            if (isScrollbar)
            {
                extraWidth = 0;
            }

            baseCropWidth = (230 + extraWidth) + 2;
            if (DrawExtraWideShadow)
            {
                baseCropWidth += 52;
            }
            if (Engine.LargeFontActive)
            {
                baseCropWidth += 5;
            }
            if (Activity1.IS_ORANGE)
            {
                baseCropWidth += 4;
            }

            // Rebuilt on each layout pass; the same param is used for wrapping here and for
            // drawing in Draw.
            param =
                new FontParam(FontHelper.Type.SmallItem, false, false, 0) { };

            // Cleared first, so repeated layout calls replace the lines instead of appending to
            // them.
            textLines.Clear();

            // The parser splits Title into tokens that fit baseCropWidth, and the item grows by
            // one line height for each extra line. Example: three lines with a 20 px line height
            // give 46 + 2 * 20 = 86.
            if (WrapText)
            {
                MessageParser parser = new MessageParser();
                parser.TokenizeMessage(Title, param, baseCropWidth);
                textLines.AddRange(parser.Tokens);
                lineHeight = Engine.Fonts.GetLineHeight(param);
                ItemHeight = 46 + (textLines.Count - 1) * lineHeight;
            }
            else
            {
                // A single line at the fixed 46 px height; lineHeight keeps its previous value.
                textLines.Add(Title);
                ItemHeight = 46;
            }
        }

        /// <summary>
        /// Returns the newPosition last given to ActualizePosition in both layouts: the icon in
        /// left-to-right layouts and the panel in right-to-left ones. In both cases this is the
        /// leftmost drawn part.
        /// </summary>
        public override Vector2 GetPosition()
        {
            if (!Engine.Lang.IsRightToLeftLanguage())
            {
                return position;
            }
            return shadowPos;
        }

        /// <summary>
        /// Takes effect at the next Draw, because DrawIconBackground reads BackType on every frame.
        /// </summary>
        public void SetBackgroundType(BackgroundType bType)
        {
            BackType = bType;
        }

        /// <summary>
        /// Loads all four icon backgrounds and all four panel textures on each call, but only the
        /// icon for this ItemType. Checked and UnChecked load the checkbox and option-box set
        /// instead. Blank matches no case and loads no icon; Draw shows CustomIconTexture for it.
        /// </summary>
        public override void LoadContent()
        {
            txBackIcon = Engine.Sprites.LoadTexture("icons_small\\mini_pozadi", ref txBackIcon, true);
            txBackIcon2 = Engine.Sprites.LoadTexture("icons_small\\mini_pozadi2.2", ref txBackIcon2, true);
            txBackIcon3 = Engine.Sprites.LoadTexture("icons_small\\mini-pozadi3.2", ref txBackIcon3, true);
            txBackIconRed = Engine.Sprites.LoadTexture("icons_small\\mini_pozadi3", ref txBackIconRed, true);

            txBackShadow = Engine.Sprites.LoadTexture("itemback_small", ref txBackShadow);
            txBackShadowWide = Engine.Sprites.LoadTexture("NOSCROLL_itemback_small", ref txBackShadowWide);
            txExtraBackShadow = Engine.Sprites.LoadTexture("smallx_item_large", ref txExtraBackShadow);
            txExtraBackShadowWide = Engine.Sprites.LoadTexture("NOSCROLL_smallx_item_large", ref txExtraBackShadowWide);

            // Each case loads one texture into txIcon. Save is the only case that reads from
            // icons_top and passes the dark theme instead of true.
            switch (ItemType)
            {
                case Type.AlarmClock:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_budik", ref txIcon, true);
                    break;
                case Type.NextMessage:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_dalsi_zprava", ref txIcon, true);
                    break;
                case Type.MissedCall:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_neprijaty_hovor", ref txIcon, true);
                    break;
                case Type.Favorite:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_oblibene", ref txIcon, true);
                    break;
                case Type.FavoriteRemove:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_odebrat_oblibene", ref txIcon, true);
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
                case Type.Contact:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_kontakt", ref txIcon, true);
                    break;
                case Type.Apps:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_app", ref txIcon, true);
                    break;
                case Type.AddContact:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_fav_plus", ref txIcon, true);
                    break;
                case Type.Xko:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_xko", ref txIcon, true);
                    break;
                case Type.Delete:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_smazat", ref txIcon, true);
                    break;
                case Type.Edit:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_edit", ref txIcon, true);
                    break;
                case Type.NumericKeypad:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\ciselnik", ref txIcon, true);
                    break;
                case Type.CallList:
                    txIcon = Engine.Sprites.LoadTexture("icons_small\\mini_hovor", ref txIcon, true);
                    break;
                case Type.Save:
                    txIcon = Engine.Sprites.LoadTexture("icons_top\\mini_save", ref txIcon, Engine.ThemeType.Dark);
                    break;
                case Type.Checked:
                case Type.UnChecked:
                    txChecked = Engine.Sprites.LoadTexture("icons_small\\mini_checkbox_full", ref txChecked, true);
                    txUnChecked = Engine.Sprites.LoadTexture("icons_small\\mini_checkbox_empty", ref txUnChecked, true);
                    txOptionChecked = Engine.Sprites.LoadTexture("icons_small\\optionbox_checked", ref txOptionChecked, true);
                    txOptionCheckedWhite = Engine.Sprites.LoadTexture("icons_small\\optionbox_checked_white", ref txOptionCheckedWhite, true);
                    txOptionUnChecked = Engine.Sprites.LoadTexture("icons_small\\optionbox", ref txOptionUnChecked, true);
                    break;
            }
        }

        /// <summary>
        /// Hands only three textures to the sprite cache: the blue icon background, the normal
        /// panel and the type icon.
        /// </summary>
        public override void LoadCachedTextures()
        {
            Engine.Sprites.LoadCachedTexture(ref txBackIcon);
            Engine.Sprites.LoadCachedTexture(ref txBackShadow);
            Engine.Sprites.LoadCachedTexture(ref txIcon);
        }

        /// <summary>
        /// Chooses the icon in LoadContent and the branch in Draw. Checked, UnChecked and Blank
        /// have their own branches; every other value draws the coloured background with txIcon on
        /// top.
        /// </summary>
        public enum Type
        {
            AlarmClock,
            NextMessage,
            MissedCall,
            Favorite,
            FavoriteRemove,
            OutcomingCall,
            MessageRespond,
            IncomingCall,
            Call,
            Message,
            Settings,
            Checked,
            UnChecked,
            Contact,
            AddContact,
            Apps,
            Xko,
            Delete,
            Edit,
            Save,
            NumericKeypad,
            CallList,
            Blank
        }

        /// <summary>
        /// Draw order is the icon tile, then the panel, then the title, then (left-to-right only) a
        /// background-coloured strip past the panel's right end. The icon tile is skipped entirely
        /// in extra-wide mode. Off-screen or hidden items return before anything is drawn.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, bool isScrollbar, float alpha, float xMoveCoef)
        {
            if (!ItemIsOnScreen(position)) return;
            if (!Visible) return;
            if (txBackIcon == null) LoadContent();

            Vector2 pos = position;
            Vector2 shp = shadowPos;
            // The extra-wide panel starts at the icon position instead of 52 px to its right, and
            // the icon block below is skipped.
            if (DrawExtraWideShadow)
            {
                shp = pos;
            }
            // Hover moves both icon and panel 2 px down; the text gets the same shift further
            // below.
            if (hoverActive)
            {
                pos += new Vector2(0, 2);
                shp += new Vector2(0, 2);
            }

            if (!DrawExtraWideShadow)
            {
                if (ItemType == Type.Checked)
                {
                    if (!IsOptionBox)
                    {
                        DrawIconBackground(spriteBatch, pos, alpha, xMoveCoef);

                        Engine.Sprites.Draw(spriteBatch, ref txChecked,
                            pos, alpha, xMoveCoef);
                    }
                    else
                    {
                        if (Engine.Theme == Engine.ThemeType.Dark)
                        {
                            Engine.Sprites.Draw(spriteBatch, ref txOptionCheckedWhite,
                                pos, alpha, xMoveCoef);
                        }
                        else
                        {
                            Engine.Sprites.Draw(spriteBatch, ref txOptionChecked,
                                pos, alpha, xMoveCoef);
                        }
                    }

                }
                else if (ItemType == Type.UnChecked)
                {
                    if (!IsOptionBox)
                    {
                        // An unchecked checkbox can show a custom image under the empty-box
                        // graphic; the checked branch has no custom image.
                        if (CustomIconTexture != null && !CustomIconTexture.IsDisposed)
                        {
                            DrawCustomTexture(spriteBatch, pos, alpha, xMoveCoef);
                        }

                        Engine.Sprites.Draw(spriteBatch, ref txUnChecked,
                            pos, alpha, xMoveCoef);
                    }
                    else
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txOptionUnChecked,
                            pos, alpha, xMoveCoef);
                    }
                }
                else if (ItemType == Type.Blank)
                {
                    DrawIconBackground(spriteBatch, pos, alpha, xMoveCoef);
                    if (CustomIconTexture != null && !CustomIconTexture.IsDisposed)
                    {
                        DrawCustomTexture(spriteBatch, pos, alpha, xMoveCoef);
                    }
                }
                else
                {
                    DrawIconBackground(spriteBatch, pos, alpha, xMoveCoef);

                    Engine.Sprites.Draw(spriteBatch, ref txIcon,
                        pos, alpha, xMoveCoef);
                }
            }


            // The hover animation gives separate alpha factors for the panel and the text;
            // contrast mode also dims the panel to 89%.
            float bgAlpha, txAlpha;
            Operations.GetItemAlphaCoef(hoverActive, hoverAnim.State, hoverAnim.AnimCoef, out bgAlpha, out txAlpha);
            float dkCoef = 1;
            if (Engine.ContrastActive) dkCoef = 0.89f;

            // The panel texture depends on whether a scrollbar is present and on extra-wide mode,
            // giving four combinations.
            if (isScrollbar)
            {
                if (!DrawExtraWideShadow)
                {
                    Engine.Sprites.Draw(spriteBatch, ref txBackShadow, shp, alpha * bgAlpha * dkCoef, xMoveCoef);
                }
                else
                {
                    Engine.Sprites.Draw(spriteBatch, ref txExtraBackShadow, shp, alpha * bgAlpha * dkCoef, xMoveCoef);
                }
            }
            else
            {
                if (!DrawExtraWideShadow)
                {
                    Engine.Sprites.Draw(spriteBatch, ref txBackShadowWide, shp, alpha * bgAlpha * dkCoef, xMoveCoef);
                }
                else
                {
                    Engine.Sprites.Draw(spriteBatch, ref txExtraBackShadowWide, shp, alpha * bgAlpha * dkCoef, xMoveCoef);
                }
            }

            // Together with the -3 px below, the text starts 10,6 from the panel, or 5,1 with the
            // large font.
            Vector2 strMoveCoef = new Vector2(13, 6);
            if (Engine.LargeFontActive)
            {
                strMoveCoef -= new Vector2(5, 5);
            }
            // Built from shadowPos rather than shp, so in extra-wide mode the text stays where the
            // normal panel would begin, not at the icon position.
            Vector2 textPos = shadowPos;
            if (hoverActive)
            {
                textPos += new Vector2(0, 2);
            }
            if (WrapText)
            {
                // Line i is drawn i * lineHeight below the first line, and each line is cropped to
                // baseCropWidth.
                for (int i = 0; i < textLines.Count; i++)
                {
                    Engine.Fonts.DrawString(spriteBatch, param, textLines[i], textPos + new Vector2(-3, i * lineHeight) + strMoveCoef, alpha * txAlpha, xMoveCoef, Engine.GetFontColor(), baseCropWidth);
                }
            }
            else
            {
                Engine.Fonts.DrawString(spriteBatch, param, Title, textPos + new Vector2(-3, 0) + strMoveCoef, alpha * txAlpha, xMoveCoef, Engine.GetFontColor(), baseCropWidth);
            }

            // Paints the screen background over a strip 46 px tall that starts at the panel's
            // right end: 243 or 256 px from the panel, +52 when extra-wide. The strip is 5 px wide
            // with a scrollbar and 15 px without. Example: no scrollbar, normal panel, panel at x
            // = 60 gives a 15 px strip at x = 316.
            if (!Engine.Lang.IsRightToLeftLanguage())
            {
                int bgw = 0;
                if (isScrollbar)
                {
                    bgw = DrawExtraWideShadow ? 243 + 52 : 243;
                }
                else
                {
                    bgw = DrawExtraWideShadow ? 256 + 52 : 256;
                }
                int cpOfsX = (int)shadowPos.X + bgw;
                int cpOfsWidth = 5;
                if (!isScrollbar)
                {
                    cpOfsWidth = 15;
                }
                Container.DrawBackroundOnRectangle(spriteBatch, new Rectangle(cpOfsX, (int)shadowPos.Y, cpOfsWidth, 46), alpha, 0, false);
            }
        }

        /// <summary>
        /// Green, Violet and Red each have their own tile; Blue, and any other value, fall back to
        /// txBackIcon.
        /// </summary>
        private void DrawIconBackground(SpriteBatch spriteBatch, Vector2 pos, float alpha, float xMoveCoef)
        {
            if (BackType == BackgroundType.Green)
            {
                Engine.Sprites.Draw(spriteBatch, ref txBackIcon2,
                    pos, alpha, xMoveCoef);
            }
            else if (BackType == BackgroundType.Violet)
            {
                Engine.Sprites.Draw(spriteBatch, ref txBackIcon3,
                    pos, alpha, xMoveCoef);
            }
            else if (BackType == BackgroundType.Red)
            {
                Engine.Sprites.Draw(spriteBatch, ref txBackIconRed,
                    pos, alpha, xMoveCoef);
            }
            else
            {
                Engine.Sprites.Draw(spriteBatch, ref txBackIcon,
                    pos, alpha, xMoveCoef);
            }
        }

        /// <summary>
        /// Fits the custom image into a 34 px square (46 minus a 6 px margin on each side) and
        /// shifts it right by 30 * xMoveCoef. It then scales the square by Engine.Scale and draws
        /// it straight through the SpriteBatch. Example: pos (10, 100) with xMoveCoef 0 gives (16,
        /// 106, 34, 34) before scaling.
        /// </summary>
        private void DrawCustomTexture(SpriteBatch spriteBatch, Vector2 pos, float alpha, float xMoveCoef)
        {
            int margin = 6;
            int size = 46 - 2 * margin;

            Rectangle destRect =
                Rect.Get(
                    pos.X + xMoveCoef * 30 + margin,
                    pos.Y + margin,
                    size, size);
            destRect = Rect.MultiplyBy(destRect, Engine.Scale);

            spriteBatch.Draw(CustomIconTexture, destRect, Color.White * alpha);
        }


        /// <summary>
        /// The item is drawn when its 46 px height overlaps the band from y = 75 to base height
        /// minus 76. Example: with a base height of 800, any y from 29 to 724 passes.
        /// </summary>
        public override bool ItemIsOnScreen(Vector2 position)
        {
            if (position.Y + 46 < 75)
                return false;
            if (position.Y > Engine.GetBaseHeight() - 76)
                return false;
            return true;
        }
    }
}
