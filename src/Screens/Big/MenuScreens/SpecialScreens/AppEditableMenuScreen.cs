/*
 * Abstract base for editable list screens with an OK button and an extra "add another" button kept
 * outside the regular items. Subclasses supply a background loader, which runs lazily on each
 * navigation, and an actualize method, which runs before OK, Back and Add leave the screen. This
 * class positions, updates, draws and handles touches for the add button itself, following the
 * scroll offset. The add button opens the add screen, and OK moves to the confirm screen.
 */
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.Helpers.FontHelpers;
using RalreNor.Screens;
using RalreNor.Screens.Big.MenuScreens;
using RalreNor.Screens.Components;
using RalreNor.Screens.Components.ButtonItems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.ComponentModel;
using System.Linq;

namespace RalreNor.Screens.Big.MenuScreens.SpecialScreens
{
    /// <summary>
    /// osnovna klasa za editable screen-ove
    /// </summary>
    public abstract class AppEditableMenuScreen : MenuScreen
    {
        /// <summary>
        /// The add button is not in items, so the load, touch, update and draw overrides below each
        /// handle it separately.
        /// </summary>
        private SmallButtonItem item;
        private AbsButtonItem hoverItem;
        private DoWorkEventHandler backgroundMethod;
        private VoidMethodHandler actualizeMethod;
        private Container.Type confirmScreenType;
        private Container.Type addScreenType;

        public override event SwitchBigHandler SwitchBigEvent;
        public override SwitchBigHandler RememberedSwitchBigHandler { get; set; }

        #region konstruktor
        /// <summary>
        /// osnovni konstruktor
        /// </summary>
        public AppEditableMenuScreen(string ID, string title, string confirmScreenID, string addScreenID, string topCategoryString, string buttonAddAnotherString)
            : base(ID, ItemType.Small, title)
        {
            // Both target screen types are resolved once, from their IDs, at construction.
            confirmScreenType = Container.GetTypeFromScreenID(confirmScreenID);
            addScreenType = Container.GetTypeFromScreenID(addScreenID);
            TopButton = TopButtonType.OK;
            drawCategorized = true;
            categories.Clear();
            // The single category header starts at item index 0.
            categories.Add(0, topCategoryString);
            Vector2 hoverPosition = new Vector2(6, 75);
            item = new SmallButtonItem(SmallButtonItem.Type.Favorite, buttonAddAnotherString, "", "", null, SmallButtonItem.BackgroundType.Blue);
            // Initial position only; Update repositions the button every frame from the scroll
            // offset.
            item.ActualizePosition(hoverPosition, false, false);
            item.ContentPressedEvent += PressedAddButton;
            item.IconPressedEvent += PressedAddButton;
            // The 60-unit top increment leaves room above the list for the add button.
            yTopItemIncrement = 60;
        }

        /// <summary>
        /// Either method may be null: a null loader skips lazy loading on navigation, and a null
        /// actualize method is skipped before leaving.
        /// </summary>
        protected void SetMethods(DoWorkEventHandler backgroundMethod, VoidMethodHandler actualizeMethod)
        {
            this.backgroundMethod = backgroundMethod;            
            this.actualizeMethod = actualizeMethod;
        }
        #endregion

        #region UpdateContent
        /// <summary>
        /// metoda koja se poziva kao screen koji se izabere
        /// </summary>
        protected override void OnNavigated(bool firstNavigation)
        {
            ResetScreen();
            if (backgroundMethod != null)
                InitializeLazyLoadMethods(backgroundMethod);            
            base.OnNavigated(firstNavigation);
        }

        #endregion

        #region Inherited from MenuScreen
        public override void LoadContent(ContentManager content)
        {
            item.LoadContent();
            base.LoadContent(content);
        }

        public override void TouchPressed(Vector2 screenTouchPosition)
        {
            // Only the add button is passed to TTS here, as a one-element array. hoverItem is
            // passed by ref through press, confirm and deactivate.
            AbsButtonItem[] _items = { item };
            TTS.HandleTouchPressedOnItems(screenTouchPosition, _items, ref hoverItem);
        }

        public override void TouchConfirmed(Vector2 screenTouchPosition)
        {
            AbsButtonItem[] _items = { item };
            TTS.HandleTouchConfirmedOnItems(screenTouchPosition, _items, ref hoverItem);
        }

        public override void DeactivateButtons()
        {
            TTS.HandleTouchDeactivateButtons(ref hoverItem);
        }
        #endregion

        #region Update i dalje
        /// <summary>
        /// updates state of items in screen
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // The button's y follows the scroll as 75 + PlanMovement. For example, a PlanMovement
            // of -40 puts it at y 35.
            item.ActualizePosition(new Vector2(6, 75 + kinScroll.PlanMovement), kinScroll.HasScrollbar(), false);
            TTS.UpdateItems(new AbsButtonItem[] { item }, gameTime);
            base.Update(gameTime);
        }

        /// <summary>
        /// metoda koja se pokrece kada se pritisne OK button
        /// </summary>
        public override void PressedOKButton()
        {
            if (actualizeMethod != null)
                actualizeMethod();
            // Pops this screen before moving to the confirm screen.
            Container.RemoveLastScreenFromStack();
            MoveToScreen(confirmScreenType, "");
            base.PressedOKButton();
        }

        /// <summary>
        /// metoda koja se pokrece kada se pritisne Back button
        /// </summary>
        public override void PressedBackButton()
        {
            if (actualizeMethod != null)
                actualizeMethod();
            base.PressedBackButton();
        }

        /// <summary>
        /// opening of add new screen
        /// </summary>
        private void PressedAddButton(AbsButtonItem item)
        {
            // Adapter that lets the button's press events, which pass the item, reach the
            // parameterless override.
            PressedAddButton();
        }

        /// <summary>
        /// metoda koja se pokrece kada se pritisne Add button
        /// </summary>
        public override void PressedAddButton()
        {
            if (actualizeMethod != null)
                actualizeMethod();
            MoveToScreen(addScreenType, "");
            // The add screen is looked up by its ID in BigScreens and reset after MoveToScreen is
            // called.
            Container.BigScreens[Container.GetID(addScreenType)].ResetScreen();
            base.PressedAddButton();
        }

        #endregion

        #region PressedItemLogic

        /// <summary>
        /// logic if content item is pressed
        /// </summary>
        protected override void ContentPressedItemLogic(AbsButtonItem item)
        {
            CheckItem(item);
        }

        /// <summary>
        /// logic if icon item is pressed
        /// </summary>
        protected override void IconPressedItemLogic(AbsButtonItem item)
        {
            CheckItem(item);  
        }
        #endregion

        #region Draw
        /// <summary>
        /// metoda koja iscrtava screen
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            // The add button is drawn before the base content.
            item.Draw(spriteBatch, kinScroll.HasScrollbar(), alpha, xMoveCoef);
            base.Draw(spriteBatch, alpha, xMoveCoef);
        }
        #endregion
    }
}
