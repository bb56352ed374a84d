/*
 * Draws an on/off row: a switch graphic at the item position and a panel carrying the title 76 px
 * to its right. The constructor lays the row out through ActualizePosition. LoadContent must run
 * before Draw, because Draw returns without drawing while txBackShadow is null. Checked selects
 * the switch images on every frame.
 */
using RalreNor.Helpers;
using RalreNor.Helpers.FontHelpers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RalreNor.Screens.Components.ButtonItems
{
    public class ToggleButtonItem : AbsButtonItem
    {
        private static Texture2D txUnChecked;
        private static Texture2D txToggle;

        public ToggleButtonItem(Vector2 basePosition, string title, object tag)
        {
            Title = title;
            Tag = tag;
            ActualizePosition(basePosition, false, false);
        }

        /// <summary>
        /// Starts in the on state; Draw reads it each frame to pick the switch base and knob
        /// position.
        /// </summary>
        public bool Checked = true;

        /// <summary>
        /// Fixed 46 px row. The crop width is 232 + 13 - 24 = 221 without a scrollbar and 208 with
        /// one, plus 5 for the large font.
        /// </summary>
        public sealed override void ActualizePosition(Vector2 newPosition, bool isScrollbar, bool isWideItem = false)
        {
            position = newPosition;
            shadowPos = position + new Vector2(76, 0);

            int extraWidth = 13;
            if (isScrollbar)
            {
                extraWidth = 0;
            }

            param =
                new FontParam(FontHelper.Type.SmallItem, false, false, 0) { };
            baseCropWidth = (232 + extraWidth) - 24;
            if (Engine.LargeFontActive)
            {
                baseCropWidth += 5;
            }

            ItemHeight = 46;
        }

        public override void LoadContent()
        {
            // Both panel fields load the same texture, so the scrollbar and non-scrollbar branches
            // in Draw look alike.
            txBackShadow = Engine.Sprites.LoadTexture("budik_panel", ref txBackShadow);
            txBackShadowWide = Engine.Sprites.LoadTexture("budik_panel", ref txBackShadowWide);
            txBackIcon = Engine.Sprites.LoadTexture("budik_button_active", ref txBackIcon);
            txUnChecked = Engine.Sprites.LoadTexture("budik_button_inactive", ref txUnChecked);
            txToggle = Engine.Sprites.LoadTexture("budik_toggle", ref txToggle);
        }

        public override void LoadCachedTextures()
        {
        }

        public override void Draw(SpriteBatch spriteBatch, bool isScrollbar, float alpha, float xMoveCoef)
        {
            if (!ItemIsOnScreen(position)) return;
            if (!Visible) return;
            if (txBackShadow == null) return;

            Vector2 pos = position;
            Vector2 sp = shadowPos;
            if (hoverActive)
            {
                pos += new Vector2(0, 2);
                sp += new Vector2(0, 2);
            }

            // On: the active base with the knob 39 px to the right. Off: the inactive base with
            // the knob at the left edge.
            if (Checked)
            {
                float tOffset = 39;

                Engine.Sprites.Draw(spriteBatch, ref txBackIcon, pos, alpha, xMoveCoef);
                Engine.Sprites.Draw(spriteBatch, ref txToggle, pos + new Vector2(tOffset, 0), alpha, xMoveCoef);
            }
            else
            {
                Engine.Sprites.Draw(spriteBatch, ref txUnChecked, pos, alpha, xMoveCoef);
                Engine.Sprites.Draw(spriteBatch, ref txToggle, pos, alpha, xMoveCoef);
            }


            float bgAlpha, txAlpha;
            Operations.GetItemAlphaCoef(hoverActive, hoverAnim.State, hoverAnim.AnimCoef, out bgAlpha, out txAlpha);
            float dkCoef = 1;
            if (Engine.ContrastActive) dkCoef = 0.89f;

            if (isScrollbar)
            {
                Engine.Sprites.Draw(spriteBatch, ref txBackShadow, sp, alpha * bgAlpha * dkCoef, xMoveCoef);
            }
            else
            {
                Engine.Sprites.Draw(spriteBatch, ref txBackShadowWide, sp, alpha * bgAlpha * dkCoef, xMoveCoef);
            }

            Vector2 strMoveCoef = new Vector2(13, 6);
            if (Engine.LargeFontActive)
            {
                strMoveCoef -= new Vector2(5, 5);
            }
            // Placed from the switch position: 73 px right plus the 13,6 offset (8,1 with the
            // large font), which is 3 px left of the panel plus the offset, and includes the hover
            // shift.
            Engine.Fonts.DrawString(spriteBatch, param, Title, pos + new Vector2(73, 0) + strMoveCoef, alpha * txAlpha, xMoveCoef, baseCropWidth);

            // Covers a 15 x 46 px strip starting 232 px right of the panel with the screen
            // background, at the hover-adjusted y.
            int bgw = 232;
            int cpOfsX = (int)shadowPos.X + bgw;
            Container.DrawBackroundOnRectangle(spriteBatch, new Rectangle(cpOfsX, (int)sp.Y, 15, 46), alpha, 0, false);
        }

        public override Vector2 GetPosition()
        {
            return position;
        }

        /// <summary>
        /// The same band as the small item: the row is drawn when y lies between 75 - 46 = 29 and
        /// the base height minus 76.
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
