/*
 * Second step of contact editing: it takes the contact and the new name from the previous step and
 * lets the user edit the number. On OK it writes the number and name through the contact adapter,
 * clears both edit screens and opens the contact detail screen with the updated contact.
 */
using RalreNor.Screens.Small.Generic;
using System;

using RalreNor.DataLayer;
using RalreNor.Helpers.FontHelpers;
using RalreNor.AndroidHelpers.Listeners;

namespace RalreNor.Screens.Small.EditableScreens
{
    public class EditNumberScreen : GenericNumberScreen
    {
        public override event SwitchSmallHandler SwitchSmallEvent;
        public override SwitchSmallHandler RememberedSwitchSmallHandler { get; set; }
        public override event ChangeToBigHandler ChangeToBigEvent;
        public override ChangeToBigHandler RememberedChangeToBigHandler { get; set; }

        private Contact contact = new Contact();
        /// <summary>
        /// Name typed in the previous step; it stays empty unless Tag carried a Tuple.
        /// </summary>
        private string contactName = "";


        public EditNumberScreen(String ID, String title = "") : base(ID, title)
        {
            this.OKButtonLabel = Engine.Lang.Get("save_btn");
            ShowHomeCancelDialog = true;
        }

        protected override void TagChanged()
        {
            // Only a Tuple<Contact, string> reloads state; a Tag of any other type keeps the
            // previous contact and name.
            if (this.Tag != null && this.Tag is Tuple<Contact, string>)
            {
                var temp = (Tuple<Contact, string>)this.Tag;
                this.contact = temp.Item1;
                this.contactName = temp.Item2;
                this.Input_ClearAllChars();
                for (int i = 0; i < contact.Number.Length; i++)
                {
                    this.Input_AddChar(contact.Number.Substring(i, 1));
                }
            }
        }

        public override void PressedKeypadOKButton()
        {
            String number = this.GetInputString();
            if (String.IsNullOrEmpty(number))
            {
                return;
            }

            // Receives the old contact, the new number and the new name; the Contact it returns is
            // what the detail screen gets as its tag.
            Contact newCont = Container.ContAdapter.UpdateContact(contact, number, contactName);

            // Clears the name screen's input as well, so the next edit of any contact starts from
            // empty fields.
            Container.SmallScreens[Container.GetID(Container.Type.SmallEditName)].Input_ClearAllChars();
            this.Input_ClearAllChars();
            // Two entries are popped from the screen stack before moving to the detail screen.
            Container.RemoveLastScreenFromStack();
            Container.RemoveLastScreenFromStack();

            Container.MoveFromSmallScreen(ID, Container.Type.ContactDetail, changeToBigEvent: ChangeToBigEvent, tag: newCont);
        }
    }
}
