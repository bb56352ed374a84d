/*
 * Text entry screen that, once some text is typed, removes two stack entries on OK, returns to the
 * photo detail screen and shows an email-sent toast.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using RalreNor.DataLayer;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.Screens.Small.Generic;
using RalreNor.Helpers;

namespace RalreNor.Screens.Small.EditableScreens
{
    public class EmailTestScreen : GenericWriteTextScreen
    {
        public override event SwitchSmallHandler SwitchSmallEvent;
        public override SwitchSmallHandler RememberedSwitchSmallHandler { get; set; }
        public override event ChangeToBigHandler ChangeToBigEvent;
        public override ChangeToBigHandler RememberedChangeToBigHandler { get; set; }

        public EmailTestScreen(string ID, string title = "")
            : base(ID, title)
        {
            OKButtonLabel = Engine.Lang.Get("send_btn");

            // When the QWERTY keyboard is selected, the current keyboard object is flagged as an
            // email keyboard.
            if (Engine.SelectedTextKeyboard == Engine.TextKeyboardType.QWERTY)
            {
                ((Components.Keyboards.ABCMultitapKeyboard)Engine.TextKeyboardObject).IsEmailKeyboard = true;
            }
        }

        public override void PressedKeypadOKButton()
        {

            // Empty input keeps the screen open and nothing is removed from the stack.
            string phone = GetInputString();
            if (string.IsNullOrEmpty(phone))
                return;

            Container.RemoveLastScreenFromStack();
            Container.RemoveLastScreenFromStack();

            Container.MoveFromSmallScreen(ID, Container.Type.PhotoDetail, SwitchSmallEvent, ChangeToBigEvent, null, true);

            Operations.ShowToast(Engine.Lang.Get("email_sent"));

        }
    }
}
