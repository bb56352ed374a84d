/*
 * A number-entry screen for calling: the green button calls the typed number, and the save button
 * hands the digits to the add-name screen. A string Tag preloads the digits, hides the save button
 * and puts a stored display name in the title at once. A BackgroundWorker then looks up a contact
 * by a similar number and sets the title and the stored name again. Navigating here clears the
 * input and restores the save button and the default title. After a successful call the input is
 * cleared and the screen moves to the default small screen on the keypad main screen, or to the
 * direct menu otherwise.
 */
using System;
using System.ComponentModel;
using RalreNor.AndroidHelpers;
using RalreNor.Helpers;
using RalreNor.Screens.Big;
using RalreNor.Screens.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RalreNor.Screens.Small.Generic;

namespace RalreNor.Screens.Small.EditableScreens
{
	internal class DialNumberScreen : GenericNumberScreen
	{
		public override event SwitchSmallHandler SwitchSmallEvent;
		public override SwitchSmallHandler RememberedSwitchSmallHandler { get; set; }
		public override event ChangeToBigHandler ChangeToBigEvent;
		public override ChangeToBigHandler RememberedChangeToBigHandler { get; set; }

		public DialNumberScreen(string ID, string title = "")
			: base(ID, title)
		{
			GreenButton = GreenButtonType.Call;
			SmallTopButton = SmallTopButtonType.Save;
		}

		protected override void OnNavigated(bool firstNavigation)
		{
			Input_ClearAllChars();

			SmallTopButton = SmallTopButtonType.Save;
			SetTitle("");
			base.OnNavigated(firstNavigation);
		}

		protected override void TagChanged()
		{
			if (Tag != null && Tag is string) {
				string number = Tag as string;

				Input_ClearAllChars();
				for (int i = 0; i < number.Length; i++) {
					Input_AddChar(number.Substring(i, 1));
				}

				SmallTopButton = SmallTopButtonType.NoButton;

				// The title shows the stored name before the lookup finishes. The lookup
				// overwrites the stored value only when it finds a non-empty name.
				string contactDisplayName = IsoStorage.Load("SOSNumber_displayname");
				SetTitle(contactDisplayName);
				BackgroundWorker bw = new BackgroundWorker();
				bw.DoWork += StartLoadDisplayNameBG;
				bw.RunWorkerAsync(number);
			}

			base.TagChanged();
		}

		private void StartLoadDisplayNameBG(object sender, DoWorkEventArgs e)
		{
			string displayNameFromBackgroundLoad = "";
			long contactId;
			Container.ContAdapter.LoadContactNameBySimilarNumber((string)e.Argument, out displayNameFromBackgroundLoad, out contactId);

			if (!string.IsNullOrEmpty(displayNameFromBackgroundLoad)) {
				IsoStorage.Save("SOSNumber_displayname", displayNameFromBackgroundLoad);
			}
			// Runs even when nothing was found; an empty name makes SetTitle fall back to the
			// call-number or dial-a-number title, depending on the main screen type.
			SetTitle(displayNameFromBackgroundLoad);
		}

		private void SetTitle(string displayName)
		{
			if (!string.IsNullOrEmpty(displayName)) {
				Title = Engine.Lang.Get("call") + ": " + displayName;
			}
			else {
				if (Engine.MainScreen == Engine.MainScreenType.Keypad) {
					Title = Engine.Lang.Get("call_number") + ":";
				}
				else {
					Title = Engine.Lang.Get("dial_a_number") + ":";
				}
			}
		}

		public override void PressedCallButton()
		{
			if (CallHelper.StartCall(GetInputString())) {
				System.Threading.Thread.Sleep(300);
				(Container.SmallScreens[Container.GetID(Container.Type.SmallDialNumber)] as DialNumberScreen).Input_ClearAllChars();
				if (Engine.MainScreen == Engine.MainScreenType.Keypad) {
					Container.MoveFromSmallScreen(ID, Container.Type.SmallDefault, SwitchSmallEvent, null, null, false);
				}
				else {
					Container.MoveFromSmallScreen(ID, Container.Type.MenuDirect, SwitchSmallEvent, ChangeToBigEvent, null, false);
				}
			}

			base.PressedCallButton();
		}

		public override void PressedSaveButton()
		{
			// Reads the digits from the screen registered as SmallDialNumber, not necessarily this
			// instance, and passes them as the add-name screen's Tag.
			DialNumberScreen dialNumber = Container.SmallScreens[Container.GetID(Container.Type.SmallDialNumber)] as DialNumberScreen;
			Container.MoveFromSmallScreen(ID, Container.Type.SmallAddName, SwitchSmallEvent, null, dialNumber.GetInputString());

			base.PressedSaveButton();
		}
	}
}
