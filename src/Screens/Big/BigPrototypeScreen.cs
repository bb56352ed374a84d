/*
 * Displays one static prototype image and turns taps on it into screen changes. LoadContent loads
 * the image named by the PrototypeObject and sizes it to a 320-unit-wide destination, and Draw
 * renders it there. HandleTouch maps each released touch into image coordinates and tests it
 * against the object's rectangles. LoadContent and HandleTouch both read the object passed to the
 * constructor, so LoadContent must run before Draw.
 */
using System.Collections.Generic;
using System.Linq;
using RalreNor.Helpers;
using RalreNor.Screens.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace RalreNor.Screens.Big
{
    public class BigPrototypeScreen : Screen
    {
        protected Texture2D texture;

        protected PrototypeObject prototypeObject;

        protected Rectangle destRect;

        protected Rectangle sourceRect;

        public const string PROTOTYPE_FOLDER = "prototype";

        public override event SwitchBigHandler SwitchBigEvent;
        public override SwitchBigHandler RememberedSwitchBigHandler { get; set; }
        public override event ChangeToSmallHandler ChangeToSmallEvent;
        public override ChangeToSmallHandler RememberedChangeToSmallHandler { get; set; }

        public BigPrototypeScreen(string ID, PrototypeObject obj, string title = "")
            : base(ID, title)
        {
            if (obj != null)
                prototypeObject = obj;
        }

        public override void LoadContent(ContentManager content)
        {
            texture = Engine.Sprites.LoadAllDPITexture_NoTheme(prototypeObject.ImagePath, PROTOTYPE_FOLDER, ref texture);

            sourceRect = new Rectangle(0, 0, texture.Width, texture.Height);
            // Width is fixed at 320 and height keeps the aspect ratio: a 640x960 texture gives
            // (320/640)*960 = 480. The float division avoids the truncation that an integer
            // 320/texture.Width would cause.
            destRect = new Rectangle(0, prototypeObject.ImageTopMargin,
                320, (int) ((320f/texture.Width)*texture.Height));
        }

        public override void Update(GameTime gameTime)
        {
        }

        public override void HandleTouch(List<TouchLocation> tc)
        {
            foreach (var touch in tc.Where(x => x.State == TouchLocationState.Released))
            {
                Vector2 topY = new Vector2(0, prototypeObject.ImageTopMargin);
                // Dividing by Engine.Scale and subtracting the top margin puts the touch in the
                // rectangles' coordinates, measured from the image top. With scale 2 and margin
                // 56, a tap at (100, 212) becomes (50, 50).
                TouchLocation location = new TouchLocation(touch.Id, touch.State, touch.Position/Engine.Scale - topY);

                foreach (var rect in prototypeObject.Rectangles)
                {
                    if (rect.BaseRectagle.Contains(location.Position))
                    {
                        if (rect.ClickMethod != null)
                        {
                            rect.ClickMethod();
                        }

                        Container.MoveFromBigScreen(ID, rect.NextScreenType, SwitchBigEvent, ChangeToSmallEvent);
                        // Only the first matching rectangle acts for a touch, but any further
                        // released touches in the list are still checked.
                        break;
                    }
                }
            }

            base.HandleTouch(tc);
        }

        public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            Engine.Sprites.Draw(spriteBatch, ref texture, destRect, sourceRect, alpha, xMoveCoef);
        }
    }
}
