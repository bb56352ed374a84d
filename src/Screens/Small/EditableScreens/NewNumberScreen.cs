/*
 * Asks for the phone number of a new contact whose name arrives as the second item of a Tuple Tag,
 * then saves the contact. A non-empty first item fills the input and saves at once, so a number
 * already known skips the typing. Saving adds the contact through the contact adapter, clears this
 * input and the add-name screen's input, and removes two screens from the stack. It then opens
 * contact details, using a locally built Contact when the adapter returns null.
 */
using System;
using RalreNor.Helpers;
using RalreNor.Screens.Big;
using RalreNor.Screens.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RalreNor.Screens.Small.Generic;
using RalreNor.DataLayer;
using RalreNor.AndroidHelpers;

namespace RalreNor.Screens.Small.EditableScreens
{
	public class NewNumberScreen : GenericNumberScreen
	{
		public override event SwitchSmallHandler SwitchSmallEvent;
		public override SwitchSmallHandler RememberedSwitchSmallHandler { get; set; }
		public override event ChangeToBigHandler ChangeToBigEvent;
		public override ChangeToBigHandler RememberedChangeToBigHandler { get; set; }

		private string contactName = "";

		public NewNumberScreen(string ID, string title = "")
            : base(ID, title)
		{
			OKButtonLabel = Engine.Lang.Get("save_btn");
			ShowHomeCancelDialog = true;
		}

		protected override void TagChanged()
		{
			if (Tag != null && Tag is Tuple<string, string>) {
				Tuple<string, string> pair = Tag as Tuple<string, string>;

				contactName = pair.Item2;
				Input_ClearAllChars();
				for (int i = 0; i < pair.Item1.Length; i++) {
					Input_AddChar(pair.Item1.Substring(i, 1));
				}

				if (pair.Item1 != "") {
					PressedKeypadOKButton();
				}
			}
		}

		public override void PressedKeypadOKButton()
		{
			string number = GetInputString();

			if (string.IsNullOrEmpty(number))
				return;

			try {
				Contact c = Container.ContAdapter.AddNewContact(number, contactName);

				// The add-name screen may not exist, so its input is cleared only when it is
				// registered.
				if (Container.SmallScreens.ContainsKey(Container.GetID(Container.Type.SmallAddName))) {
					Container.SmallScreens[Container.GetID(Container.Type.SmallAddName)].Input_ClearAllChars();
				}
				Input_ClearAllChars();
				Container.RemoveLastScreenFromStack();
				Container.RemoveLastScreenFromStack();
				if (c != null) {
					Container.MoveFromSmallScreen(ID, Container.Type.ContactDetail, null, ChangeToBigEvent, c, true);
				}
				else {
					// Built when the adapter returns no contact, so the details screen still gets
					// the typed name and number, with Id set to -1.
					Contact contact = new Contact();
					contact.DisplayName = contactName;
					contact.Number = number;
					contact.Id = -1;
					Container.MoveFromSmallScreen(ID, Container.Type.ContactDetail, null, ChangeToBigEvent, contact, true);
				}
			}
			catch (Exception e) {
				ExceptionLogger.LogException(e);
			}
		}
	}
}
