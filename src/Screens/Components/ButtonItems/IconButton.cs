/*
 * Standalone tappable icon that reuses ButtonItem's icon art. It is drawn optionally on a gray
 * square or a wide button background and calls a supplied handler when tapped. LoadContent loads
 * the background for its style plus the icon. Draw and TouchPressed use the same placement: the
 * wide background is drawn and hit-tested 21 px left of basePosition. The background textures are
 * static and shared by all instances.
 */
using RalreNor.Helpers;
using RalreNor.Screens.Components.ButtonItems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace RalreNor.Screens.Components.ButtonItems
{
    public class IconButton
    {
        public enum BackgroundType
        {
            None,
            GraySquare,
            Wide
        }

        private Texture2D txIcon;
        /// <summary>
        /// Static and shared, so loading for one button also replaces the texture seen by other
        /// buttons of the same style.
        /// </summary>
        private static Texture2D txBackBtn;
        private static Texture2D txWideBtn;
        private ButtonItem.Type type = ButtonItem.Type.BlankPhone;
        private BackgroundType backType = BackgroundType.GraySquare;
        private Vector2 basePosition = Vector2.Zero;
        private VoidMethodHandler onClickMethod;

        public IconButton(ButtonItem.Type type, BackgroundType backType, Vector2 basePosition, VoidMethodHandler onClickMethod)
        {
            this.type = type;
            this.backType = backType;
            this.basePosition = basePosition;
            this.onClickMethod = onClickMethod;
        }

        /// <summary>
        /// Loads only the background its style needs, then the icon through
        /// ButtonItem.LoadBigIconByType.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            if (backType == BackgroundType.GraySquare)
            {
                txBackBtn = Engine.Sprites.LoadTexture("icons_top\\pozadi", ref txBackBtn);
            }
            else if (backType == BackgroundType.Wide)
            {
                txWideBtn = Engine.Sprites.LoadTexture("dialer-button", ref txWideBtn);
            }

            ButtonItem.LoadBigIconByType(type, ref txIcon);
        }

        public void ActualizePosition(Vector2 newPosition)
        {
            basePosition = newPosition;
        }

        public void TouchPressed(Vector2 screenTouchPos)
        {
            // The hit region matches what Draw shows: the gray square, the shifted wide
            // background, or the bare icon for None.
            Vector2 hitPos = backType == BackgroundType.Wide ? basePosition - new Vector2(21, 0) : basePosition;
            Texture2D hitTex = backType == BackgroundType.GraySquare ? txBackBtn : (backType == BackgroundType.Wide ? txWideBtn : txIcon);
            // A null handler makes a hit a no-op.
            if (Engine.Sprites.Collides(screenTouchPos, ref hitTex, hitPos))
            {
                if (onClickMethod != null)
                {
                    onClickMethod();
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            if (backType == BackgroundType.GraySquare)
            {
                Engine.Sprites.Draw(spriteBatch, ref txBackBtn, basePosition, alpha, xMoveCoef);
            }
            else if (backType == BackgroundType.Wide)
            {
                // The wide background is shifted 21 px left so the icon, drawn at basePosition,
                // sits inside it.
                Vector2 posOffSet = new Vector2(21, 0);

                Engine.Sprites.Draw(spriteBatch, ref txWideBtn, basePosition - posOffSet, alpha, xMoveCoef);
            }

            // The icon is always drawn last, at basePosition, on top of any background.
            Engine.Sprites.Draw(spriteBatch, ref txIcon, basePosition, alpha, xMoveCoef);
        }
    }
}
