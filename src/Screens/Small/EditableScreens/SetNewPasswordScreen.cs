/*
 * Text entry screen that stores the typed text as the settings password, turns password protection
 * on and returns to settings. Each new tag clears the input, and the landscape copy is built with
 * the same write-text parameters.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

using RalreNor.Screens.Components;
using RalreNor.Helpers;
using RalreNor.Screens.Small.Generic;

namespace RalreNor.Screens.Small.EditableScreens
{
    public class SetNewPasswordScreen : GenericWriteTextScreen
    {
        public override event ChangeToBigHandler ChangeToBigEvent;
        public override ChangeToBigHandler RememberedChangeToBigHandler { get; set; }

        public SetNewPasswordScreen(string ID, string title = "")
            : base(ID, title)
        {
            MessageLangParam = "cancel2_pass";
            OKButtonLabel = Engine.Lang.Get("save_btn");
        }

        protected override void TagChanged()
        {
            Input_ClearAllChars();
        }

        public override Screen MakeLandscapeCopy(bool firstInitialize = false)
        {
            // The landscape copy is a new instance with _Landscape appended to the ID, carrying
            // this screen's parameters and scrollable text.
            Screen landscapeCopy = new SetNewPasswordScreen(ID + "_Landscape", "");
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

            // Empty input is ignored. Otherwise the text is saved under settings_password_string,
            // the key TestPasswordScreen compares against.
            IsoStorage.Save("settings_password_string", phone);
            Engine.PasswordProtect = true;
            
            Operations.ShowToast(Engine.Lang.Get("password_was_set"));

            // The move to settings is started first, then three stack entries are removed.
            Container.MoveFromSmallScreen(ID, Container.Type.Settings, null, ChangeToBigEvent, true, true);
            Container.RemoveLastScreenFromStack();
            Container.RemoveLastScreenFromStack();
            Container.RemoveLastScreenFromStack();
        }


    }
}
