/*
 * Checks a typed licence number against a code derived from the device IMEI. On a match it clears
 * the entered name and this input, drops two screens and refreshes the edition info. On a mismatch
 * it shows a warning message box with a single big button and leaves the input in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using RalreNor.Screens.Small.Generic;
using RalreNor.Screens.Components;
using RalreNor.Helpers;

namespace RalreNor.Screens.Small.EditableScreens
{
    public class InsertLicenceNumberScreen : GenericNumberScreen
    {
        public override event SwitchSmallHandler SwitchSmallEvent;
        public override SwitchSmallHandler RememberedSwitchSmallHandler { get; set; }
        public override event ChangeToBigHandler ChangeToBigEvent;
        public override ChangeToBigHandler RememberedChangeToBigHandler { get; set; }

        public InsertLicenceNumberScreen(string ID, string title = "")
            : base(ID, title)
        {
            OKButtonLabel = Engine.Lang.Get("save_btn");
            ShowHomeCancelDialog = true;
        }

        public override void PressedKeypadOKButton()
        {
            string phone = GetInputString();
            if (string.IsNullOrEmpty(phone))
                return;

            // The expected code comes from the device: the IMEI hash as decimal text, reversed,
            // with the characters at positions 2 and 3 removed when it is longer than three
            // characters. That text is then turned into a number, and the first six digits of that
            // number must equal the input.
            string importantLicenceString = new string(AndroidHelpers.AndroidPhoneUtils.HashIMEI(AndroidHelpers.AndroidPhoneUtils.GetImei()).ToString().Reverse().ToArray());
            if (importantLicenceString.Length > 3)
            {
                importantLicenceString = importantLicenceString.Remove(2, 2);
            }
            
            string valueToCompare = AndroidHelpers.AndroidPhoneUtils.HashCodeToNumber(importantLicenceString).ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Substring needs at least six characters here and throws otherwise.
            valueToCompare = valueToCompare.Substring(0, 6);            

            if (phone == valueToCompare)
            {
                ((GenericWriteTextScreen)Container.SmallScreens[Container.GetID(Container.Type.SmallEditName)]).Input_ClearAllChars();
                // Both the name screen's input and this one are cleared before the two screens
                // leave the stack.
                this.Input_ClearAllChars();
                Container.RemoveLastScreenFromStack();
                Container.RemoveLastScreenFromStack();

                // Reloads the edition info; in the Silver edition, SilverEditionHelper then
                // completes the purchase step.
                AndroidHelpers.AndroidPhoneUtils.GetSilverGoldInfo();

                if (Engine.AppEdition == Engine.AppEditionType.Silver)
                {
                    SilverEditionHelper.ProductPurchaseCompleted();
                }
            }
            else
            {
                // The body text is empty; the shown message comes from the language key
                // licence_verification1.
                string messageToUser = "";
                MessageObject msgObj = new MessageObject(messageToUser, new List<string>() { "licence_verification1" }, "ok_big", "", MessageObject.ButtonType.Blue, MessageObject.ButtonType.Gray, MessageObject.IconType.Warning)
                {
                    FontType = Helpers.FontHelpers.FontHelper.Type.SmallItem,
                    ButtonStyle = MessageObject.ButtonStyleType.OneBigButton
                };
                msgObj.Title = "RalreNor";
                Container.MsgBox.Show(msgObj, true);
            }
        }
    }
}
