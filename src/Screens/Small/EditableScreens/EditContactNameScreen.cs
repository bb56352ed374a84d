/*
 * Lets the user edit a contact's display name as the first of two edit steps, then passes the
 * contact and the typed name on to the number-editing screen. The name arrives in a Contact set as
 * Tag and is loaded into the input one character per entry. On OK, the screen picks its navigation
 * call by whether it is the portrait instance or its "_Landscape" copy.
 */
using RalreNor.Screens.Small.Generic;
using System;
using RalreNor.DataLayer;
using RalreNor.Screens.Components.Keyboards;
using RalreNor.Screens.Components;
using Microsoft.Xna.Framework.Input.Touch;
using RalreNor.Helpers;
using Microsoft.Xna.Framework;
using RalreNor.Screens.Components.Keyboards.Japan;

namespace RalreNor.Screens.Small.EditableScreens
{
    public class EditContactNameScreen : GenericWriteTextScreen
    {
        public override event SwitchSmallHandler SwitchSmallEvent;
        public override SwitchSmallHandler RememberedSwitchSmallHandler { get; set; }
        public override event ChangeToSmallHandler ChangeToSmallEvent;
        public override ChangeToSmallHandler RememberedChangeToSmallHandler { get; set; }

        /// <summary>
        /// Placeholder until a Contact arrives through Tag; a landscape copy holds the same
        /// instance.
        /// </summary>
        private Contact contact = new Contact();


        public EditContactNameScreen(String ID, String title = "") : base(ID, title)
        {
            MessageLangParam = "cancel2_name";
            OKButtonLabel = Engine.Lang.Get("next_btn");
        }

        public override Screen MakeLandscapeCopy(bool firstInitialize = false)
        {
            Screen currScreen = new EditContactNameScreen(ID + "_Landscape");
            CopyScreenParametersTo(currScreen, firstInitialize);
            SetLandscapeScrollableText(currScreen);
            return currScreen;
        }

        /// <summary>
        /// Shares the Contact reference with the copy, then relies on the base helper for text,
        /// cursor and keyboard state.
        /// </summary>
        public override void CopyScreenParametersTo(Screen scr, bool firstInitialize = false)
        {
            ((EditContactNameScreen)scr).contact = this.contact;
            base.CopyGenericWriteTextParameters(scr, firstInitialize);
        }

        protected override void TagChanged()
        {
            if (this.Tag != null && this.Tag is Contact)
            {
                contact = (Contact)this.Tag;
                this.Input_ClearAllChars();
                // Each character becomes its own input entry, so a five-letter name gives five
                // entries and leaves the cursor at index 5.
                for (int i = 0; i < contact.DisplayName.Length; i++)
                {
                    this.Input_AddChar(contact.DisplayName.Substring(i, 1));
                }
            }
        }

        public override void PressedKeypadOKButton()
        {
            String name = this.GetInputString();
            // With an empty name the screen stays open and nothing is sent on.
            if (String.IsNullOrEmpty(name))
            {
                return;
            }

            // Copies made by MakeLandscapeCopy carry the "_Landscape" suffix, so they leave
            // through the big-screen path with the change-to-small event. Portrait leaves through
            // the small-screen path. Both send the unchanged contact paired with the new name.
            if (this.ID.Contains("_Landscape"))
            {
                Container.MoveFromBigScreen(ID, Container.Type.SmallEditNumber, changeToSmallEvent: ChangeToSmallEvent, tag: new Tuple<Contact, string>(contact, name));
            }
            else
            {
                Container.MoveFromSmallScreen(ID, Container.Type.SmallEditNumber, switchSmallEvent: SwitchSmallEvent, tag: new Tuple<Contact, string>(contact, name));
            }
        }
    }
}
