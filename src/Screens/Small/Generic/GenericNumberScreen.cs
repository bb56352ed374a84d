/*
 * Sets up a number-entry screen on top of the text-writing base. It uses OK as the green button,
 * the numeric keypad with deleting allowed, the shared Engine.NumKeyboardObject, a cancel message
 * key, and no landscape variant.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using RalreNor.Screens.Components;
using System;

namespace RalreNor.Screens.Small.Generic
{
    public abstract class GenericNumberScreen : GenericWriteTextScreen
    {



        public override event ChangeToBigHandler ChangeToBigEvent;
        public override ChangeToBigHandler RememberedChangeToBigHandler { get; set; }



        public GenericNumberScreen(string ID, string title = "")
            : base(ID, title)
        {
            GreenButton = GreenButtonType.OK;

            KeypadType = KeyType.NumericKeypad;
            CanDeleteChars = true;

            this.keyboard = Engine.NumKeyboardObject;

            MessageLangParam = "cancel2_number";

            this.HasLandscapeVariant = false;


            float x = 60;
            // The number field sits 320 units above the bottom of the base height (y = 480 for a
            // height of 800), at x 60 in the dial-number font; its clicks go to ClickedEvent.
            float y = Engine.GetBaseHeight() - 317 - 3;
            float wMax = 0;
            float bonusYOffset = -9;

            ScrollText = new ScrollableText(x, y, wMax, Helpers.FontHelpers.FontHelper.Type.Numeric_DialNumber, bonusYOffset, true, true);

            ScrollText.ClickedEvent = ClickedEvent;
        }
    }
}
