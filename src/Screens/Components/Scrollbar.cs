/*
 * Draws a scroll track with a movable thumb whose length and offset mirror a KineticScroll's
 * visible fraction and scroll position. SetParameters must run before GetScrollPosition,
 * TestPosition or Draw, since it computes the cached track length, thumb length and thumb offset
 * those members read. Each bar is drawn from a w-sized top cap, a bottom cap and a stretched
 * middle slice. In horizontal mode the caller passes coordinates with X and Y swapped, and DrawBar
 * swaps them back at draw time. The four textures are static, so every instance shares them.
 */
using RalreNor.AndroidHelpers;
using RalreNor.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using System;

namespace RalreNor.Screens.Components
{
    public class Scrollbar
    {
        /// <summary>
        /// Both the bar's thickness and the size of each end cap, in base units.
        /// </summary>
        private int w = 7;

        private static Texture2D txBack;
        private static Texture2D txFront;
        private static Texture2D txBackHoriz;
        private static Texture2D txFrontHoriz;

        private Vector2 startPos;
        private Vector2 endPos;
        private float height, smallHeight, movement;

        private bool switchAxes;

        /// <summary>
        /// Default placement: a vertical track at x = 307 from y = 75 down to the base height minus
        /// 76 minus w.
        /// </summary>
        public void SetParameters(KineticScroll kinScroll)
        {
            var x = 307f;

            var start = new Vector2(x, 75f);
            var end = new Vector2(x, Engine.GetBaseHeight() - 76 - w);

            SetParameters(kinScroll, start, end);
        }

        /// <summary>
        /// Example: ScreenHeight 400 and ContentHeight 800 give coef 0.5. A track height of 300
        /// then gives a 150 thumb. PlanMovement −200 is half of the 400 scrollable range, so
        /// movement = 150 × 0.5 = 75. Only Y values are used, which is why horizontal callers pass
        /// swapped coordinates.
        /// </summary>
        public void SetParameters(KineticScroll kinScroll, Vector2 startPos, Vector2 endPos, bool switchAxes = false)
        {
            this.startPos = startPos;
            this.endPos = endPos;

            this.switchAxes = switchAxes;

            float coef = kinScroll.ScreenHeight / kinScroll.ContentHeight;
            height = endPos.Y - startPos.Y + w - 1;
            smallHeight = height * coef;
            // Keeps the thumb at least 36 long even when content is far taller than the screen.
            smallHeight = Math.Max(smallHeight, 36f);
            movement = (height - smallHeight) * (-kinScroll.PlanMovement / (kinScroll.ContentHeight - kinScroll.ScreenHeight));
        }

        public void GetScrollPosition(out Vector2 position, out float scrollHeight)
        {
            position = startPos + new Vector2(0f, movement);
            scrollHeight = smallHeight;
        }

        /// <summary>
        /// The hit area reaches 18 units left of, above and below the thumb, with no bound on the
        /// right.
        /// </summary>
        public bool TestPosition(bool hasScrollbar, TouchLocation baseT, Vector2 scrollPos, float scrollHeight)
        {
            return hasScrollbar &&       
                baseT.Position.X >= scrollPos.X - 18f &&
                baseT.Position.Y >= scrollPos.Y - 18f &&
                baseT.Position.Y <= scrollPos.Y + scrollHeight + 18f;
        }

        public void LoadContent()
        {
            txBack = Engine.Sprites.LoadTexture("scrollbar_back", ref txBack);
            txFront = Engine.Sprites.LoadTexture("scrollbar_front", ref txFront);
            txBackHoriz = Engine.Sprites.LoadTexture("scrollbar_back_horiz", ref txBackHoriz);
            txFrontHoriz = Engine.Sprites.LoadTexture("scrollbar_front_horiz", ref txFrontHoriz);
        }

        public void LoadCachedTextures()
        {
            Engine.Sprites.LoadCachedTexture(ref txBack);
            Engine.Sprites.LoadCachedTexture(ref txFront);
        }

        /// <summary>
        /// In vertical mode an active thumb is drawn six times over with the track texture in place
        /// of the front texture. Horizontal mode ignores scrollbarActive.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, bool scrollbarActive, float alpha, float xMoveCoef)
        {
            if (!switchAxes)
            {
                DrawBar(spriteBatch, ref txBack, startPos, height, alpha, xMoveCoef);
                if (scrollbarActive)
                    for (int i = 0; i < 6; i++)
                        DrawBar(spriteBatch, ref txBack, startPos + new Vector2(0f, movement), smallHeight, alpha, xMoveCoef);
                else
                    DrawBar(spriteBatch, ref txFront, startPos + new Vector2(0f, movement), smallHeight, alpha, xMoveCoef);
            }
            else
            {
                DrawBar(spriteBatch, ref txBackHoriz, startPos, height, alpha, xMoveCoef);
                DrawBar(spriteBatch, ref txFrontHoriz, startPos + new Vector2(0f, movement), smallHeight, alpha, xMoveCoef);
            }
        }

        /// <summary>
        /// The caps take source rows 0 and 21 − w of the texture. The middle is stretched over
        /// exactly the gap between the two screen rectangles the caps return.
        /// </summary>
        private void DrawBar(SpriteBatch spriteBatch, ref Texture2D texture, Vector2 pos, float height, float alpha, float xMoveCoef)
        {
            if (this.switchAxes)
            {
                pos = new Vector2(pos.Y, pos.X);

                var rect1 = Engine.Sprites.Draw(spriteBatch, ref texture, Rect.Get(pos.X, pos.Y, w, w), Rect.Get (0, 0, w, w), alpha, xMoveCoef);
                var rect2 = Engine.Sprites.Draw(spriteBatch, ref texture, Rect.Get(pos.X + height - w, pos.Y, w, w), Rect.Get (21 - w, 0, w, w), alpha, xMoveCoef);

                // The texture is run through the sprite cache before the raw SpriteBatch call,
                // which takes it by value rather than through the helper's ref.
                Engine.Sprites.LoadCachedTexture(ref texture);

                var rect3 = new Rectangle(rect1.X + rect1.Width, rect1.Y, rect2.X - rect1.X - rect1.Width, rect1.Height);

                // The source slice skips 3 × Engine.Scale past the cap width, so the stretched
                // part avoids the cap's edge pixels.
                spriteBatch.Draw(texture, rect3, Rect.Get(w + 3 * Engine.Scale, 0, w - 3 * Engine.Scale, w), Color.White * alpha);
            }
            else
            {
                var rect1 = Engine.Sprites.Draw(spriteBatch, ref texture, Rect.Get(pos.X, pos.Y, w, w), Rect.Get(0, 0, w, w), alpha, xMoveCoef);
                var rect2 = Engine.Sprites.Draw(spriteBatch, ref texture, Rect.Get(pos.X, pos.Y + height - w, w, w), Rect.Get(0, 21 - w, w, w), alpha, xMoveCoef);

                Engine.Sprites.LoadCachedTexture(ref texture);

                var rect3 = new Rectangle(rect1.X, rect1.Y + rect1.Height, rect1.Width, rect2.Y - rect1.Y - rect1.Height);

                spriteBatch.Draw(texture, rect3, Rect.Get(0, w + 3 * Engine.Scale, w, w - 3 * Engine.Scale), Color.White * alpha);
            }
        }
    }
}
