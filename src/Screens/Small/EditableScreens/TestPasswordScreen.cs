/*
 * Asks for the settings password and opens the settings screen when the input matches the stored
 * one. The portrait instance moves there as a small screen and the landscape copy as a big screen;
 * a wrong password shows a toast and clears the input.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

using RalreNor.Screens.Components;
using RalreNor.Helpers;
using RalreNor.Screens.Small.Generic;

namespace RalreNor.Screens.Small.EditableScreens
{
    public class TestPasswordScreen : GenericWriteTextScreen
    {
        public override event ChangeToBigHandler ChangeToBigEvent;
        public override ChangeToBigHandler RememberedChangeToBigHandler { get; set; }
        public override event SwitchBigHandler SwitchBigEvent;
        public override SwitchBigHandler RememberedSwitchBigHandler { get; set; }

        public TestPasswordScreen(string ID, string title = "")
            : base(ID, title)
        {
            MessageLangParam = "cancel2_pass";
            OKButtonLabel = Engine.Lang.Get("ok_big");
        }

        /// <summary>
        /// Each new tag clears the input and removes the top entry of the container's screen stack.
        /// </summary>
        protected override void TagChanged()
        {
            Input_ClearAllChars();
            Container.RemoveLastScreenFromStack();
        }

        public override Screen MakeLandscapeCopy(bool firstInitialize = false)
        {
            // The landscape copy has _Landscape appended to its ID, which PressedKeypadOKButton
            // checks to choose the big-screen path.
            Screen landscapeCopy = new TestPasswordScreen(ID + "_Landscape", "");
            CopyScreenParametersTo(landscapeCopy, firstInitialize);

            SetLandscapeScrollableText(landscapeCopy);
            return landscapeCopy;
        }

        public override void CopyScreenParametersTo(Screen scr, bool firstInitialize = false)
        {
            CopyGenericWriteTextParameters(scr, firstInitialize);
        }

        public override void PressedKeypadOKButton()
        {
            string phone = GetInputString();
            if (string.IsNullOrEmpty(phone))
                return;

            // Compares the input with the text SetNewPasswordScreen saved under
            // settings_password_string; empty input has already returned before this check.
            if (IsoStorage.Load("settings_password_string") == phone)
            {
                // Landscape copies leave through the big-screen move with SwitchBigEvent; portrait
                // instances use the small-screen move with ChangeToBigEvent.
                if (ID.Contains("_Landscape"))
                {
                    Container.MoveFromBigScreen(ID, Container.Type.Settings, SwitchBigEvent, null, true);
                }
                else
                {
                    Container.MoveFromSmallScreen(ID, Container.Type.Settings, null, ChangeToBigEvent, true, true);
                }
            }
            else
            {
                // A wrong password keeps the screen open with an empty input for another try.
                Operations.ShowToast(Engine.Lang.Get("password_wrong"));                
                Input_ClearAllChars();
            }
        }
    }
}
