/*
 * Asks for the phone number a prepared message goes to and sends it through SMSHelper. An
 * SMSMessageToSend tag carries the message, the number and saved-message data; when it holds a
 * number, the screen types it in and sends at once. A Contact tag shows the contact's name in the
 * title, and any edit of the input resets the title to the default prompt. Sending clears the SMS
 * screen state, drops two screens and opens the sent messages screen.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

using RalreNor.Screens.Components;
using RalreNor.DataLayer;
using RalreNor.DataLayer.ComparableItems;
using RalreNor.AndroidHelpers.Receivers;
using RalreNor.AndroidHelpers;
using RalreNor.Screens.Small.Generic;

namespace RalreNor.Screens.Small.EditableScreens
{
    public class SetNumberMessageScreen : GenericNumberContactSelection
    {
        public override event SwitchSmallHandler SwitchSmallEvent;
        public override SwitchSmallHandler RememberedSwitchSmallHandler { get; set; }
        public override event ChangeToBigHandler ChangeToBigEvent;
        public override ChangeToBigHandler RememberedChangeToBigHandler { get; set; }

        /// <summary>
        /// Text of the message to send; it is set only from an SMSMessageToSend tag and kept until
        /// the next such tag.
        /// </summary>
        string message = "";
        /// <summary>
        /// Passed to SMSHelper together with savedFilePath; both are reset on every tag change and
        /// set only from an SMSMessageToSend tag.
        /// </summary>
        private bool removeFromSavedWhenSent = false;
        private string savedFilePath = "";

        public SetNumberMessageScreen(string ID, string chooseContactScreenID, string title = "")
            : base(ID, chooseContactScreenID, title)
        {
            OKButtonLabel = Engine.Lang.Get("send_btn");
            ShowHomeCancelDialog = true;
        }

        protected override void TagChanged()
        {
            // Every tag change starts from an empty number, the default title and no saved-message
            // data.
            Input_ClearAllChars();
            SetDefaultTitle();
            removeFromSavedWhenSent = false;
            savedFilePath = "";

            string number = "";
            if (Tag != null && Tag is SMSHelper.SMSMessageToSend)
            {
                SMSHelper.SMSMessageToSend msgToSend = (SMSHelper.SMSMessageToSend)Tag;
                message = msgToSend.Message;
                number = msgToSend.Phone;
                removeFromSavedWhenSent = msgToSend.RemoveFromSavedWhenSent;
                savedFilePath = msgToSend.SavedFilePath;

                // The number is fed in one character at a time through Input_AddChar, so it goes
                // through the same input handling as typing.
                for (int i = 0; i < number.Length; i++)
                {
                    Input_AddChar(number.Substring(i, 1));
                }
                // A non-empty number is sent straight away, and the return skips the base tag
                // handling.
                if (number != "")
                {
                    PressedKeypadOKButton();
                    return;
                }
            }
            else
            {
                // Other tags go to the base class first; for a Contact, the title then shows its
                // display name.
                base.TagChanged();

                if (Tag != null && Tag is Contact)
                {
                    Contact cont = (Contact)Tag;
                    Title = Engine.Lang.Get("contact") + ": " + cont.DisplayName;
                }
            }
        }

        private void SetDefaultTitle()
        {
            Title = Engine.Lang.Get("set_number") + ":";                
        }

        /// <summary>
        /// Each input change puts the default title back, so a contact name shown earlier
        /// disappears as soon as the number is edited.
        /// </summary>
        public override void Input_AddChar(string c)
        {
            SetDefaultTitle();
            base.Input_AddChar(c);
        }

        public override void Input_ClearAllChars()
        {
            SetDefaultTitle();
            base.Input_ClearAllChars();
        }

        public override void Input_ChangeChar(string c)
        {
            SetDefaultTitle();
            base.Input_ChangeChar(c);
        }
        
        public override void Input_RemoveLastChar()
        {
            SetDefaultTitle();
            base.Input_RemoveLastChar();
        }

        public override void PressedChooseContact(Components.ButtonItems.AbsButtonItem item)
        {
            // Opens the contact chooser screen with no tag.
            Container.MoveFromSmallScreen(ID, this.chooseContactScreenType, null, this.ChangeToBigEvent, null, true);
        }

        public override void PressedSaveButton()
        {
            // Saves the message text with the typed number to the phone before the base save
            // handling runs.
            string number = GetInputString();
            SMSMessage msg = SMSMessage.GenerateMessageToSave(message, number, "");
            Container.MsgAdapter.SaveMessageToPhone(msg, true, true);

            base.PressedSaveButton();
        }

        public override void PressedKeypadOKButton()
        {
            string number = GetInputString();
            if (string.IsNullOrEmpty(number))
                return;

            // With an empty message the user is asked first: the left button sends anyway, and the
            // right one goes back to writing the message.
            if (string.IsNullOrEmpty(message))
            {
                MessageObject msgObj = new MessageObject("message", new List<string>() { "send_empty_message" }, "yes_send", "set_message_text", MessageObject.ButtonType.Blue, MessageObject.ButtonType.Gray, MessageObject.IconType.Message)
                {
                    LeftButtonMethod = SendButtonPressed,
                    RightButtonMethod = ReturnBackToSMS,
                    ButtonStyle = MessageObject.ButtonStyleType.TwoBigButtons,
                    FontType = Helpers.FontHelpers.FontHelper.Type.TinyHelperText
                };
                Container.MsgBox.Show(msgObj, true);

                return;
            }
            
            SendMessage(number);
        }

        private void SendButtonPressed()
        {
            string number = GetInputString();
            SendMessage(number);
        }

        /// <summary>
        /// Goes back one screen and opens the write-message screen with the typed number as its
        /// tag.
        /// </summary>
        private void ReturnBackToSMS()
        {
            string number = GetInputString();
            Container.RemoveLastScreenFromStack();
            Container.MoveFromSmallScreen(ID, Container.Type.SmallWriteMessage, this.SwitchSmallEvent, this.ChangeToBigEvent, number, true);
        }


        private void SendMessage(string number)
        {
            // Order: send, clear the SMS screen's state and written text, clear this input, remove
            // two stack entries, open sent messages, then reset the selected big and small
            // screens.
            SMSHelper.SMSMessageToSend messageToSend = new SMSHelper.SMSMessageToSend(message, number, removeFromSavedWhenSent, savedFilePath);
            SMSHelper.SendMessage(messageToSend);
            SMSHelper.CleanSMSScreenState();
            SMSHelper.CleanSMSScreenWrittenText();

            this.Input_ClearAllChars();
            Container.RemoveLastScreenFromStack();
            Container.RemoveLastScreenFromStack();
            Container.MoveFromSmallScreen(ID, Container.Type.SentMessages, null, ChangeToBigEvent, null, true);

            Container.SelectedBig.ResetScreen();
            Container.SelectedSmall.ResetScreen();
        }

    }
}
