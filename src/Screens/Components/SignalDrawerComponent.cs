/*
 * Draws a status gauge of four stacked segments, then a battery or signal icon below it. Actualize
 * stores the fill level in coef. Draw then renders each segment either as a whole lit or unlit
 * sprite (ShowNormal) or as a partial fill (ShowPrecise), depending on the constructor flag.
 * Segment and icon positions are fixed offsets from basePosition, set through SetBasePosition. The
 * textures are static, so a LoadContent call from any instance replaces them for all instances.
 */
using Java.Lang;
using RalreNor.AndroidHelpers;
using RalreNor.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace RalreNor.Screens.Components
{
    public class SignalDrawerComponent
    {
        private static Texture2D top, middle, bottom;
        private static Texture2D topEmpty, middleEmpty, bottomEmpty;
        private static Texture2D signal, noSignal, battery, batteryWhite;

        private Vector2 basePosition;
        /// <summary>
        /// Fill level read by ShowNormal and ShowPrecise. The thresholds and quarter ranges used
        /// there span 0 to 1.
        /// </summary>
        private float coef = 1;
        private bool showPreciseValues;
        private bool charging;
        private bool isLowBattery;

        private IconType signalIcon;

        public SignalDrawerComponent(IconType signalIcon, bool showPreciseValues)
        {
            this.signalIcon = signalIcon;
            this.showPreciseValues = showPreciseValues;
        }

        public void SetBasePosition(Vector2 basePosition)
        {
            this.basePosition = basePosition;
        }

        public void LoadContent(ContentManager content)
        {
            top = Engine.Sprites.LoadTexture("barel-top-glow", ref top);
            middle = Engine.Sprites.LoadTexture("barel-middle-glow", ref middle);
            bottom = Engine.Sprites.LoadTexture("barel-bottom-glow", ref bottom);

            topEmpty = Engine.Sprites.LoadTexture("barel-top", ref topEmpty);
            middleEmpty = Engine.Sprites.LoadTexture("barel-middle", ref middleEmpty);
            bottomEmpty = Engine.Sprites.LoadTexture("barel-bottom", ref bottomEmpty);

            // The signal icons and the white battery are loaded with the Dark theme argument. The
            // plain battery uses the default theme.
            signal = Engine.Sprites.LoadTexture("barel-signal", ref signal, Engine.ThemeType.Dark);
            noSignal = Engine.Sprites.LoadTexture("barel-signal-none", ref noSignal, Engine.ThemeType.Dark);
            battery = Engine.Sprites.LoadTexture("barel-baterka", ref battery);
            batteryWhite = Engine.Sprites.LoadTexture("barel-baterka", ref batteryWhite, Engine.ThemeType.Dark);
        }

        public void Actualize(float coef, bool charging = false, bool isLowBattery = false)
        {
            this.coef = coef;
            this.charging = charging;
            this.isLowBattery = isLowBattery;
        }

        public void Draw(SpriteBatch spriteBatch, Color clockColor, float alpha, float xMoveCoef)
        {
            var pos1 = basePosition;
            // The segments sit 24, 47 and 70 units below the top one, matching the 21- and 20-tall
            // blobs plus small gaps.
            var pos2 = basePosition + new Vector2(0, 24);
            var pos3 = basePosition + new Vector2(0, 47);
            var pos4 = basePosition + new Vector2(0, 70);

            // BAREL
            if (!showPreciseValues)
            {
                ShowNormal(spriteBatch, alpha, xMoveCoef, pos1, pos2, pos3, pos4);
            }
            else
            {
                ShowPrecise(spriteBatch, alpha, xMoveCoef, pos1, pos2, pos3, pos4);
            }
            // BAREL END

            // SIGNAL
            var position = basePosition + new Vector2(4, 104);
            var scaleFactor = Vector2.One;

            // On short displays the icon is shrunk to 60% and raised by 6 units.
            if (Engine.HasSmallHeightDisplay())
            {
                scaleFactor = new Vector2(0.6f);
                position.X += 0.05f;
                position.Y -= 6f;
            }

            if (signalIcon == IconType.Battery)
            {
                if (isLowBattery)
                {
                    // A low battery swaps to the dark-theme battery tinted with the engine's red,
                    // ignoring clockColor.
                    Engine.Sprites.DrawCenter(spriteBatch, ref batteryWhite, position, scaleFactor, Engine.GetBatteryRedColor(), alpha, xMoveCoef);
                }
                else
                {
                    Engine.Sprites.DrawCenter(spriteBatch, ref battery, position, scaleFactor, clockColor, alpha, xMoveCoef);
                }
            }
            else if (signalIcon == IconType.Signal)
            {
                Engine.Sprites.DrawCenter(spriteBatch, ref signal, position, scaleFactor, clockColor, alpha, xMoveCoef);

                // The no-signal sprite is drawn over the normal signal icon rather than in place
                // of it.
                if (!SignalHelper.IsActiveSignal())
                {
                    Engine.Sprites.DrawCenter(spriteBatch, ref noSignal, position, scaleFactor, clockColor, alpha, xMoveCoef);
                }
            }

            // SIGNAL END
        }

        /// <summary>
        /// Each segment is lit once coef reaches its threshold (0.8, 0.6, 0.4, 0.2 from the top).
        /// Example: coef 0.5 leaves the top and the first middle unlit and lights the lower two.
        /// </summary>
        private void ShowNormal(SpriteBatch spriteBatch, float alpha, float xMoveCoef, Vector2 pos1, Vector2 pos2, Vector2 pos3, Vector2 pos4)
        {
            if (coef < 0.8f)
                Engine.Sprites.Draw(spriteBatch, ref topEmpty, pos1, alpha, xMoveCoef);
            else
                Engine.Sprites.Draw(spriteBatch, ref top, pos1, alpha, xMoveCoef);

            if (coef < 0.6f)
                Engine.Sprites.Draw(spriteBatch, ref middleEmpty, pos2, alpha, xMoveCoef);
            else
                Engine.Sprites.Draw(spriteBatch, ref middle, pos2, alpha, xMoveCoef);

            if (coef < 0.4f)
                Engine.Sprites.Draw(spriteBatch, ref middleEmpty, pos3, alpha, xMoveCoef);
            else
                Engine.Sprites.Draw(spriteBatch, ref middle, pos3, alpha, xMoveCoef);

            if (coef < 0.2f)
                Engine.Sprites.Draw(spriteBatch, ref bottomEmpty, pos4, alpha, xMoveCoef);
            else
                Engine.Sprites.Draw(spriteBatch, ref bottom, pos4, alpha, xMoveCoef);
        }

        /// <summary>
        /// Each segment owns a quarter of the range and fills by clamp((coef − base) × 4, 0, 1).
        /// Example: coef 0.6 gives the top 0, the next segment 0.4, and the lower two 1 each. The
        /// end segments are 21 tall and the middles 20.
        /// </summary>
        private void ShowPrecise(SpriteBatch spriteBatch, float alpha, float xMoveCoef, Vector2 pos1, Vector2 pos2, Vector2 pos3, Vector2 pos4)
        {
            ShowBlob(spriteBatch, Math.Max(Math.Min((coef - 0.75f) * 4, 1), 0), pos1, 21, ref topEmpty, ref top, alpha, xMoveCoef);
            ShowBlob(spriteBatch, Math.Max(Math.Min((coef - 0.5f) * 4, 1), 0), pos2, 20, ref middleEmpty, ref middle, alpha, xMoveCoef);
            ShowBlob(spriteBatch, Math.Max(Math.Min((coef - 0.25f) * 4, 1), 0), pos3, 20, ref middleEmpty, ref middle, alpha, xMoveCoef);
            ShowBlob(spriteBatch, Math.Max(Math.Min((coef) * 4, 1), 0), pos4, 21, ref bottomEmpty, ref bottom, alpha, xMoveCoef);
        }

        /// <summary>
        /// Splits one segment vertically: the upper (1 − coef) × height rows come from the empty
        /// texture and the rest from the lit texture. Both source rectangles use the same rows as
        /// their screen rectangles, so the halves meet without a seam. Example: height 20 and coef
        /// 0.4 give 12 empty rows and 8 lit rows starting 12 down. The parameters shadow the static
        /// fields of the same names.
        /// </summary>
        private void ShowBlob(SpriteBatch spriteBatch, float coef, Vector2 pos, int height, ref Texture2D topEmpty, ref Texture2D top, float alpha, float xMoveCoef)
        {
            var rect1 = Rect.Get(pos.X, pos.Y, 7, height * (1 - coef));
            var rect2 = Rect.Get(pos.X, pos.Y + height * (1 - coef), 7, height * coef);
            var sourceRect1 = Rect.Get(0, 0, 7, rect1.Height);
            var sourceRect2 = Rect.Get(0, rect1.Height, 7, rect2.Height);

            Engine.Sprites.Draw(spriteBatch, ref topEmpty, rect1, sourceRect1, alpha, xMoveCoef);
            Engine.Sprites.Draw(spriteBatch, ref top, rect2, sourceRect2, alpha, xMoveCoef);
        }

        public enum IconType
        {
            Signal,
            Battery
        }
    }
}
