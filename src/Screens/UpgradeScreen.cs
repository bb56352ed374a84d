/*
 * Shows a scrollable explanation chosen by edition and licence state. Only in the Silver edition
 * it also shows two buttons: activate, which calls SilverEditionHelper.ActivateGold, and licence
 * code, which opens the licence number screen. Initialize builds both buttons once. TagChanged
 * picks the text, adds a no-connection note when the tag is true, and decides whether the buttons
 * are shown. Touch, update and draw all work on shownItems, so with an empty list the buttons
 * neither draw nor react.
 */
using System.Collections.Generic;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.Helpers;
using RalreNor.Helpers.FontHelpers;
using RalreNor.Screens.Components;
using RalreNor.Screens.Components.ButtonItems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace RalreNor.Screens
{
    /// <summary>
    /// Silver edition information: get the full (Gold) version, or enter a licence code.
    /// </summary>
    public class UpgradeScreen : Screen
    {
        ScrollableText scrollableText;
        List<AbsButtonItem> items = new List<AbsButtonItem>();
        List<AbsButtonItem> shownItems = new List<AbsButtonItem>();
        AbsButtonItem hoverItem;

        public override event SwitchBigHandler SwitchBigEvent;
        public override SwitchBigHandler RememberedSwitchBigHandler { get; set; }
        public override event ChangeToSmallHandler ChangeToSmallEvent;
        public override ChangeToSmallHandler RememberedChangeToSmallHandler { get; set; }

        public UpgradeScreen(string ID, string title = "")
            : base(ID, title)
        { }

        public override void Initialize()
        {
            // The JALDARA build and licence server activation use the "activate" label; otherwise
            // the label is "gold_activate".
            string activateLabel = (Activity1.IS_JALDARA || Activity1.IS_ACTIVATE_LICENCE_SERVER) ? "activate" : "gold_activate";
            items.Add(new SmallButtonItem(SmallButtonItem.Type.Favorite, Engine.Lang.Get(activateLabel), "", "", null, SmallButtonItem.BackgroundType.Blue));
            items.Add(new SmallButtonItem(SmallButtonItem.Type.NumericKeypad, Engine.Lang.Get("licence_code"), "", "", null, SmallButtonItem.BackgroundType.Blue));

            float yDistance = 52;
            // For two buttons yPos = height - 76 - 104 + 6, so with a base height of 800 the
            // buttons are at 626 and 678.
            float yPos = Engine.GetBaseHeight() - 76 - (items.Count * yDistance) + 6;
            for (int i = 0; i < items.Count; i++)
            {
                items[i].ActualizePosition(new Vector2(6, yPos + i * yDistance), false);
            }

            items[0].ContentPressedEvent += PressedActivate;
            items[0].IconPressedEvent += PressedActivate;
            items[1].ContentPressedEvent += PressedLicenceCode;
            items[1].IconPressedEvent += PressedLicenceCode;

            // The text area ends 6 above the first button.
            scrollableText = new ScrollableText(75, yPos - 6, 83, FontHelper.Type.SmallItem);
        }

        protected override void TagChanged()
        {
            string text;
            // Gold wins over everything. Otherwise the current state being Silver puts a leading
            // part before the last text, and any other state shows only the last text.
            if (Engine.AppEdition == Engine.AppEditionType.Gold)
                text = Engine.Lang.Get("silver_text7");
            else if (Engine.AppCurrentState == Engine.AppEditionType.Silver)
                text = Activity1.IS_JALDARA ? Engine.Lang.Get("licence_end") + " " + Engine.Lang.Get("licence_2") : Engine.Lang.Get("silver_text3") + " " + Engine.Lang.Get("silver_text6");
            else
                text = Activity1.IS_JALDARA ? Engine.Lang.Get("licence_2") : Engine.Lang.Get("silver_text6");

            // Activation through the licence server was not possible (no network)
            if (Tag is bool && (bool)Tag)
                text += "\n\n" + Engine.Lang.Get("licence_cannot_connect");

            // The scroll is reset before the new text is set, so every new text starts at the top.
            scrollableText.ResetScroll();
            scrollableText.SetText(text);
            // In Silver the shown list is items itself. Every other edition gets an empty list,
            // which hides the buttons.
            shownItems = Engine.AppEdition == Engine.AppEditionType.Silver ? items : new List<AbsButtonItem>();
            base.TagChanged();
        }

        /// <summary>
        /// Navigation requested while a big screen is shown (Container.NavigateToScreenDirect).
        /// </summary>
        public void NavigateToScreen(Container.Type nextScreenType, object tag)
        {
            // Starts from Container.SelectedBig.ID rather than this screen's ID, so the move
            // leaves whichever big screen is selected.
            Container.MoveFromBigScreen(Container.SelectedBig.ID, nextScreenType, SwitchBigEvent, ChangeToSmallEvent, tag);
        }

        void PressedActivate(AbsButtonItem item)
        {
            SilverEditionHelper.ActivateGold();
        }

        void PressedLicenceCode(AbsButtonItem item)
        {
            Container.MoveFromBigScreen(ID, Container.Type.LicenceNumber, SwitchBigEvent, ChangeToSmallEvent, null);
        }

        public override void LoadContent(ContentManager content)
        {
            scrollableText.LoadContent(content);
            foreach (AbsButtonItem item in items)
                item.LoadContent();
        }

        public override void HandleTouch(List<TouchLocation> tc)
        {
            // Only scrolls the text. The buttons get taps through TouchPressed and TouchConfirmed.
            scrollableText.HandleTouch(tc);
        }

        public override void TouchPressed(Vector2 screenTouchPosition)
        {
            TTS.HandleTouchPressedOnItems(screenTouchPosition, shownItems, ref hoverItem);
        }

        public override void TouchConfirmed(Vector2 screenTouchPosition)
        {
            TTS.HandleTouchConfirmedOnItems(screenTouchPosition, shownItems, ref hoverItem);
        }

        public override void DeactivateButtons()
        {
            TTS.HandleTouchDeactivateButtons(ref hoverItem);
        }

        public override void Update(GameTime gameTime)
        {
            scrollableText.Update(gameTime);
            TTS.UpdateItems(shownItems, gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            scrollableText.Draw(spriteBatch, alpha, xMoveCoef);
            scrollableText.DrawScrollbar(spriteBatch, alpha, xMoveCoef);

            foreach (AbsButtonItem item in shownItems)
                item.Draw(spriteBatch, false, alpha, xMoveCoef);
        }
    }
}
