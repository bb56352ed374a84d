/*
 * Number entry screen with a "choose contact" button that opens a contact selection screen, whose
 * type comes from the id given to the constructor. A Contact set as Tag fills the input with its
 * number, looking the number up by Id if it is missing. On small-height displays the button is
 * hidden and the top-bar contact button is used instead. Touches and updates for the button go
 * through the TTS helpers, which keep hoverItem current between press, confirm and deactivate.
 */
using System;
using RalreNor.Screens.Components;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.AndroidHelpers.Listeners;
using Microsoft.Xna.Framework;

using AppContent = Android.Content;

namespace RalreNor.Screens.Small.Generic
{
    public class GenericNumberContactSelection : GenericNumberScreen
    {
        protected SmallButtonItem item;
        /// <summary>
        /// Item under a pressed touch, kept across TouchPressed, TouchConfirmed and
        /// DeactivateButtons through ref.
        /// </summary>
        private AbsButtonItem hoverItem;
        /// <summary>
        /// Position of the button; Draw also starts the keypad's bottom background at its Y.
        /// </summary>
        private Vector2 itemPosition;


        /// <summary>
        /// Screen type opened both by the bottom button and by the top contact button.
        /// </summary>
        protected Container.Type chooseContactScreenType;


        public override event ChangeToBigHandler ChangeToBigEvent;
        public override ChangeToBigHandler RememberedChangeToBigHandler { get; set; }


        public GenericNumberContactSelection(String ID, String chooseContactScreenID, String title = "") : base(ID, title)
        {
            this.GreenButton = Screen.GreenButtonType.OK;
            this.KeypadType = Screen.KeyType.NumericKeypad;
            this.CanDeleteChars = true;
            this.keyboard = Engine.NumKeyboardObject;
            this.chooseContactScreenType = Container.GetTypeFromScreenID(chooseContactScreenID);
            this.HasLandscapeVariant = false;


            float xPos = 60;
            // The default text row sits at base height minus 372; the small-height branch below
            // replaces the ScrollableText with one at base height minus 320 and extraYOffset -9.
            float yPos = Engine.GetBaseHeight() - 317 - 3 - 52;
            float extraYOffset = -6;
            this.ScrollText = new ScrollableText(xPos, yPos, 0, Helpers.FontHelpers.FontHelper.Type.Numeric_DialNumber, extraYOffset, true, true);
            this.ScrollText.ClickedEvent = ClickedEvent;
            // On short displays the text row moves down and the top contact button is turned on,
            // because the bottom item is hidden further down.
            if (Engine.HasSmallHeightDisplay())
            {
                xPos = 60;
                float smallYPos = Engine.GetBaseHeight() - 317 - 3;
                extraYOffset = -9;
                this.ScrollText = new ScrollableText(xPos, smallYPos, 0, Helpers.FontHelpers.FontHelper.Type.Numeric_DialNumber, extraYOffset, true, true);
                this.ScrollText.ClickedEvent = ClickedEvent;

                this.SmallTopButton = Screen.SmallTopButtonType.Contact;
            }

            // Uses the default yPos even on small displays, where the item is hidden anyway.
            itemPosition = new Vector2(6, yPos - 2);
            item = new SmallButtonItem(SmallButtonItem.Type.Contact, Engine.Lang.Get("choose_contact"), "", "", null, SmallButtonItem.BackgroundType.Blue);
            item.ActualizePosition(itemPosition, true, false);
            // Both the label area and the icon open the chooser.
            item.ContentPressedEvent += PressedChooseContact;
            item.IconPressedEvent += PressedChooseContact;


            if (Engine.HasSmallHeightDisplay())
            {
                item.Visible = false;
            }
        }


        protected override void TagChanged()
        {
            if (this.Tag != null && this.Tag is RalreNor.DataLayer.Contact)
            {
                RalreNor.DataLayer.Contact cont = (RalreNor.DataLayer.Contact)this.Tag;
                // A contact without a number gets it looked up by Id. This writes into the Contact
                // object that was passed in, not into a copy.
                if (String.IsNullOrEmpty(cont.Number))
                {
                    cont.Number = Container.ContAdapter.GetNumberByID(cont.Id);
                }
                this.Input_ClearAllChars();
                for (int i = 0; i < cont.Number.Length; i++)
                {
                    this.Input_AddChar(cont.Number.Substring(i, 1));
                }
            }
        }

        public override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            this.item.LoadContent();
            base.LoadContent(content);
        }

        public override void TouchPressed(Vector2 screenTouchPosition)
        {
            // Base TouchPressed is not called; only the single item is handed to TTS, with
            // hoverItem updated by ref.
            AbsButtonItem[] buttonItems = { item };
            TTS.HandleTouchPressedOnItems(screenTouchPosition, buttonItems, ref hoverItem);
        }

        public override void TouchConfirmed(Vector2 screenTouchPosition)
        {
            AbsButtonItem[] buttonItems = { item };
            TTS.HandleTouchConfirmedOnItems(screenTouchPosition, buttonItems, ref hoverItem);
        }

        public override void DeactivateButtons()
        {
            TTS.HandleTouchDeactivateButtons(ref hoverItem);
        }

        public override void Update(GameTime gameTime)
        {
            // Base Update is not called; only the item is updated.
            TTS.UpdateItems(new AbsButtonItem[] { item }, gameTime);
        }

        public virtual void PressedChooseContact(AbsButtonItem item)
        {
            // Navigates with the change-to-big event and no tag.
            Container.MoveFromSmallScreen(this.ID, chooseContactScreenType, changeToBigEvent: this.ChangeToBigEvent);
        }

        public override void PressedContactButton()
        {
            Container.NavigateToScreenDirect(chooseContactScreenType);
        }

        public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            // The background and item are drawn after the base content, and only while the item is
            // visible.
            base.Draw(spriteBatch, alpha, xMoveCoef);

            int pos = (int)itemPosition.Y;
            if (item.Visible)
            {
                KeyPad.DrawBottomBackgroundFromYPos(spriteBatch, pos);
                item.Draw(spriteBatch, true, alpha, xMoveCoef);
            }
        }
    }
}
