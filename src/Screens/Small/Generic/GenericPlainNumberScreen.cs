/*
 * Number entry screen that borrows the text keypad. While it is shown, it swaps the engine's
 * global text keyboard for a new ABC multitap keyboard set to alarm numeric mode. TagChanged
 * installs the swap, OnNavigatedFrom_Started and OnPause put the saved keyboard type and object
 * back, and OnResume installs it again. Pause and resume act only when this screen is the selected
 * small screen and the animator is in small-screen state.
 */
using Microsoft.Xna.Framework.Input.Touch;
using System;
using RalreNor.Screens.Components;
using RalreNor.Screens.Components.Keyboards;
using RalreNor.DataLayer;
using RalreNor.AndroidHelpers.Listeners;

namespace RalreNor.Screens.Small.Generic
{
    public abstract class GenericPlainNumberScreen : GenericWriteTextScreen
    {
        /// <summary>
        /// Engine keyboard type and object saved just before the swap; SetLastKeyboardBack writes
        /// them back.
        /// </summary>
        Engine.TextKeyboardType lastKeyboardType;
        GenericKeyboard lastKeyboardObject;
        public bool ShowMinusButton = false;


        public override event ChangeToBigHandler ChangeToBigEvent;
        public override ChangeToBigHandler RememberedChangeToBigHandler { get; set; }


        public GenericPlainNumberScreen(String ID, String title = "") : base(ID, title)
        {
            this.GreenButton = Screen.GreenButtonType.OK;
            this.OKButtonLabel = Engine.Lang.Get("save_btn");
            this.KeypadType = Screen.KeyType.TextInput;
            this.CanDeleteChars = true;
            this.keyboard = Engine.TextKeyboardObject;
            this.MessageLangParam = "cancel2_number";
            this.HasLandscapeVariant = false;


            float xPos = 60;
            float yPos = Engine.GetBaseHeight() - 317 - 3;
            float extraYOffset = -9;
            this.ScrollText = new ScrollableText(xPos, yPos, 0, Helpers.FontHelpers.FontHelper.Type.Numeric_DialNumber, extraYOffset, true, true);
            this.ScrollText.ClickedEvent = ClickedEvent;
        }


        protected override void TagChanged()
        {
            // The keyboard swap runs before the base TagChanged.
            SetAlarmNumericKeyboard();
            base.TagChanged();
        }

        private void SetAlarmNumericKeyboard()
        {
            // Saves the current keyboard before replacing it. The new object is then initialized,
            // its layout reset and its content loaded before it is switched to alarm numeric mode.
            this.lastKeyboardType = Engine.SelectedTextKeyboard;
            this.lastKeyboardObject = Engine.TextKeyboardObject;
            Engine.SelectedTextKeyboard = Engine.TextKeyboardType.MultitapABC;
            Engine.TextKeyboardObject = new ABCMultitapKeyboard();
            var numKeyboard = (ABCMultitapKeyboard)Engine.TextKeyboardObject;
            numKeyboard.Initialize();
            numKeyboard.ResetLayout();
            numKeyboard.LoadContent();
            numKeyboard.InitializeAlarmNumericKeyboard();
        }

        private void SetLastKeyboardBack()
        {
            Engine.SelectedTextKeyboard = lastKeyboardType;
            Engine.TextKeyboardObject = this.lastKeyboardObject;
        }

        public override void OnNavigatedFrom_Started()
        {
            SetLastKeyboardBack();
            base.OnNavigatedFrom_Started();
        }

        public override void OnPause()
        {
            // When another screen is active, the engine keyboard belongs to that screen and is
            // left as it is.
            if (Container.SelectedSmall.ID == this.ID && Container.anim.State == Helpers.Animator.StateType.SmallScreen)
            {
                SetLastKeyboardBack();
            }
            base.OnPause();
        }

        public override void OnResume()
        {
            if (Container.SelectedSmall.ID == this.ID && Container.anim.State == Helpers.Animator.StateType.SmallScreen)
            {
                SetAlarmNumericKeyboard();
            }
            base.OnResume();
        }
    }
}
