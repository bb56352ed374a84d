/*
 * Asks for a new contact's name and forwards it, paired with a number, to the add-number screen.
 * The number comes from a string Tag. Without one the number is empty and the OK button reads next
 * instead of save, since the number still has to be typed. The forwarded Tuple holds the number
 * first and the name second. Landscape copies, recognised by the _Landscape suffix in their ID,
 * move away as big screens; portrait ones move as small screens.
 */
using System;
using RalreNor.Screens.Big;
using RalreNor.Screens.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RalreNor.Screens.Small.Generic;

using ButtonItems = RalreNor.Screens.Components.ButtonItems;
namespace RalreNor.Screens.Small.EditableScreens
{
	public class NewContactNameScreen : GenericWriteTextScreen
	{
		public override event SwitchSmallHandler SwitchSmallEvent;
		public override SwitchSmallHandler RememberedSwitchSmallHandler { get; set; }
		public override event ChangeToSmallHandler ChangeToSmallEvent;
		public override ChangeToSmallHandler RememberedChangeToSmallHandler { get; set; }

		private string nextScreenID = "";
		private string contactNumber = "";
		private Components.ButtonItems.SmallButtonItem item;
		private Components.ButtonItems.AbsButtonItem hoverItem;

		public NewContactNameScreen(string ID, string nextScreenID, string title = "")
            : base(ID, title)
		{
			this.nextScreenID = nextScreenID;

            MessageLangParam = "cancel2_name";
            OKButtonLabel = Engine.Lang.Get("next_btn");
		}

		protected override void TagChanged()
		{
			if (Tag != null && Tag is string) {
				contactNumber = Tag as string;
			}
			else {
				contactNumber = "";
			}

			// Example: a Tag of "123" gives the save label; a null or non-string Tag gives next.
			OKButtonLabel = Engine.Lang.Get(contactNumber == "" ? "next_btn" : "save_btn");

			base.TagChanged();
		}

		public override Screen MakeLandscapeCopy(bool firstInitialize = false)
		{
			Screen tmp = new NewContactNameScreen(this.ID + "_Landscape", nextScreenID, "");
			CopyScreenParametersTo(tmp, firstInitialize);
			SetLandscapeScrollableText(tmp);
			return tmp;
		}

		/// <summary>
		/// Copies the number and next-screen ID, so a rotated copy forwards the same data as the
		/// screen it was made from.
		/// </summary>
		public override void CopyScreenParametersTo(Screen scr, bool firstInitialize = false)
		{
			(scr as NewContactNameScreen).contactNumber = this.contactNumber;
			(scr as NewContactNameScreen).nextScreenID = this.nextScreenID;

			CopyGenericWriteTextParameters(scr, firstInitialize);
		}


		private void PressedSetContactNumber(ButtonItems.AbsButtonItem item)
		{
			PressedKeypadOKButton();
		}

		public override void PressedKeypadOKButton()
		{
			// An empty name is ignored and the screen stays where it is.
			if (string.IsNullOrEmpty(GetInputString()))
				return;

			if (ID.Contains("_Landscape")) {
				Container.MoveFromBigScreen(ID, Container.Type.SmallAddNumber, null, ChangeToSmallEvent, new Tuple<string, string>(contactNumber, GetInputString()));
			}
			else {
				Container.MoveFromSmallScreen(ID, Container.Type.SmallAddNumber, SwitchSmallEvent, null, new Tuple<string, string>(contactNumber, GetInputString()));
			}
		}
	}
}
