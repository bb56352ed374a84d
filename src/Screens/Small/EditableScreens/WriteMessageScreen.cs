/*
 * An SMS composer that keeps the typed text, the recipient number and the name, and hands them to
 * the set-number screen when OK is pressed. TagChanged decides whether to resume or start fresh. A
 * Contact without ShowContinueMessageDialog only sets the recipient. Any other Tag first stores
 * previously saved composer state as a phone message and clears everything; an SMSMessage marked
 * for loading then has its text filled back in. Two overlay buttons share one row above the text
 * area: stop-recording during dictation, and choose-contact when no recipient is set. The scroll
 * area shrinks to make room for them. Dictated text arrives through BroadcastTextToApp, and each
 * input change refreshes the length counter in the top bar.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using RalreNor.Screens.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RalreNor.Screens.Big;
using RalreNor.Screens.Small.Generic;
using RalreNor.Helpers;
using RalreNor.AndroidHelpers.Receivers;
using Android.Telephony;
using RalreNor.AndroidHelpers;
using RalreNor.DataLayer;
using Microsoft.Xna.Framework.Audio;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.DataLayer.ComparableItems;

using ButtonItems = RalreNor.Screens.Components.ButtonItems;
using Listeners = RalreNor.AndroidHelpers.Listeners;
namespace RalreNor.Screens.Small.EditableScreens
{
	public class WriteMessageScreen : GenericWriteTextScreen
	{
		public override event SwitchSmallHandler SwitchSmallEvent;
		public override SwitchSmallHandler RememberedSwitchSmallHandler { get; set; }
		public override event ChangeToBigHandler ChangeToBigEvent;
		public override ChangeToBigHandler RememberedChangeToBigHandler { get; set; }
		public override event SwitchBigHandler SwitchBigEvent;
		public override SwitchBigHandler RememberedSwitchBigHandler { get; set; }
		public override event ChangeToSmallHandler ChangeToSmallEvent;
		public override ChangeToSmallHandler RememberedChangeToSmallHandler { get; set; }

		/// <summary>
		/// Recipient number. Empty means none is chosen: the OK label then reads recipient, the
		/// contact button can show and the title asks to write a message.
		/// </summary>
		private string SMSnumber = "";
		private string ContactName = "";
		/// <summary>
		/// Set once the speech info dialog has been shown, so later mic presses start recording
		/// directly; FinishInitialization resets it.
		/// </summary>
		private bool dialogShown = false;
		private Components.ButtonItems.SmallButtonItem item;
		private Components.ButtonItems.SmallButtonItem contactItem;
		private Components.ButtonItems.AbsButtonItem hoverItem;
		/// <summary>
		/// Remembers whether the contact button was shown, so stopping a recording can give the row
		/// back to it and keep the small scroll size.
		/// </summary>
		private bool contactButtonDisplayed = false;
		/// <summary>
		/// Set only when a saved message is loaded for editing. It travels with savedFilePath to
		/// the set-number screen inside SMSMessageToSend.
		/// </summary>
		private bool removeFromSavedWhenSent = false;
		private string savedFilePath;

		public WriteMessageScreen(string ID, string title = "")
            : base(ID, title)
		{
			MessageLangParam = "cancel2_message";
			OKButtonLabel = Engine.Lang.Get("send_btn");
			SmallTopButton = Engine.AllowDictatingText ? SmallTopButtonType.Mic : SmallTopButtonType.NoButton;
			// Both overlay buttons are placed at this same position; the code shows one and hides
			// the other when it switches between them.
			Vector2 itemPos = GetSmallScreenItemPosition();

			item = new ButtonItems.SmallButtonItem(ButtonItems.SmallButtonItem.Type.Xko, Engine.Lang.Get("stop_recording"), "", "", null, ButtonItems.SmallButtonItem.BackgroundType.Red);
			item.ActualizePosition(itemPos);
			item.ContentPressedEvent += PressedStopRecording;
			item.IconPressedEvent += PressedStopRecording;
			item.Visible = false;

			contactItem = new ButtonItems.SmallButtonItem(ButtonItems.SmallButtonItem.Type.Contact, Engine.Lang.Get("choose_contact"), "", "", null, ButtonItems.SmallButtonItem.BackgroundType.Blue);
			contactItem.ActualizePosition(itemPos);
			contactItem.ContentPressedEvent += PressedChooseContact;
			contactItem.IconPressedEvent += PressedChooseContact;
			contactItem.Visible = false;
		}

		public override void SaveScreenState()
		{
			// The stored text and recipient are what WriteNewMessage later turns into a saved
			// phone message before starting a new one.
			SMSHelper.SaveSMSScreenState(GetInputString(), SMSnumber, ContactName);
			base.SaveScreenState();
		}


		public override Screen MakeLandscapeCopy(bool firstInitialize = false)
		{
			Screen tmp = (new WriteMessageScreen(this.ID + "_Landscape", ""));
			CopyScreenParametersTo(tmp, firstInitialize);

			// Landscape scroll text is set on the copy only when firstInitialize is true.
			if (firstInitialize)
				SetLandscapeScrollableText(tmp);

			return tmp;
		}

		public override void CopyScreenParametersTo(Screen scr, bool firstInitialize = false)
		{
			(scr as WriteMessageScreen).SMSnumber = this.SMSnumber;
			(scr as WriteMessageScreen).dialogShown = this.dialogShown;

			// A landscape copy hides the overlay buttons and stops any running dictation; a
			// portrait copy recomputes its contact-button visibility. The scroll-size calls act on
			// this screen, using this screen's contactButtonDisplayed.
			if (scr.ID.EndsWith("_Landscape")) {
				(scr as WriteMessageScreen).HideCancelButton();
				BroadReceivers.StopSpeechRecognition();
			}
			else {
				(scr as WriteMessageScreen).SetContactButtonVisibility();
				if (contactButtonDisplayed)
					SetSmallScrollSize();
				else
					SetBigScrollSize();
			}

			CopyGenericWriteTextParameters(scr, firstInitialize);
		}


		protected override void TagChanged()
		{
			// Runs SMSHelper's KitKat dialog handling on API level 19 and above before the Tag is
			// processed.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat) {
				SMSHelper.HandleKitKatSMSDialog();
			}

			// A Contact without the continue-message flag keeps the current text and only takes
			// its recipient. Every other Tag, null included, saves the old state and starts over.
			if (Tag is Contact && !(Tag as Contact).ShowContinueMessageDialog) {
				FinishInitialization();
			}
			else {
				WriteNewMessage();
				ResetScreen();
				FinishInitialization();
			}
		}

		private void WriteNewMessage()
		{
			string message, number, name;
			// Earlier composer state, if any, is stored as a phone message with both notice flags
			// false before the state is cleared.
			if (SMSHelper.LoadSMSScreenState(out message, out number, out name)) {
				// save message
				SMSMessage msg = SMSMessage.GenerateMessageToSave(message, number, name);
				Container.MsgAdapter.SaveMessageToPhone(msg, false, false);
			}

			SMSnumber = "";
			ContactName = "";
			Input_ClearAllChars();
			SMSHelper.CleanSMSScreenState();
			savedFilePath = "";
			removeFromSavedWhenSent = false;

			// A loaded message keeps its saved file path and sets removeFromSavedWhenSent; both go
			// out with the message on OK.
			if (IsLoadMessage()) {
				// load message 
				savedFilePath = (Tag as SMSMessage).SavedFilePath;
				removeFromSavedWhenSent = true;
				FillLoadedMessageToInput(message);
			}


			FinishInitialization();
		}

		public void SaveMessageToPhone(bool showErrorOnUnsuccess = true, bool showSuccessMessage = true)
		{
			SMSMessage message = SMSMessage.GenerateMessageToSave(GetInputString(), SMSnumber, ContactName);
			Container.MsgAdapter.SaveMessageToPhone(message, showErrorOnUnsuccess, showSuccessMessage);
		}

		public bool IsMessageSaved()
		{
			// Builds the same message SaveMessageToPhone would store and asks whether it already
			// exists under "messages".
			SMSMessage message = SMSMessage.GenerateMessageToSave(GetInputString(), SMSnumber, ContactName);
			return SMSMessage.SavedMessageExistsInPhone("messages", message);
		}


		private void FinishInitialization()
		{
			// The recipient is taken by Tag type. A non-empty string is used as both number and
			// name, so the title shows the bare number. Any other Tag leaves the values as they
			// were.
			if (Tag != null) {
				if (Tag is Contact) {
					SMSnumber = (Tag as Contact).Number;
					ContactName = (Tag as Contact).DisplayName;
				}
				else if (Tag is SMSMessage) {
					SMSnumber = (Tag as SMSMessage).ContactNumber;
					ContactName = (Tag as SMSMessage).DisplayName;
				}
				else if (Tag is string && !String.IsNullOrEmpty(Tag as string)) {
					SMSnumber = (Tag as string);
					ContactName = (Tag as string);
				}
			}

			// Without a number the OK button leads to choosing a recipient; with one it reads
			// send.
			OKButtonLabel = Engine.Lang.Get(SMSnumber == "" ? "recipient_btn" : "send_btn");
			SmallTopButton = Engine.AllowDictatingText ? SmallTopButtonType.Mic : SmallTopButtonType.NoButton;
			SetContactButtonVisibility();
			if (contactButtonDisplayed)
				SetSmallScrollSize();
			else
				SetBigScrollSize();
			
			// Landscape copies show no title.
			if (!ID.EndsWith("_Landscape")) {
				if (SMSnumber == "")
					Title = Engine.Lang.Get("write_message") + ":";
				else
					Title = Engine.Lang.Get("sms") + ": " + ContactName;
			}
			else {
				Title = "";
			}

			dialogShown = false;
		}

		private bool IsLoadMessage()
		{
			return Tag is SMSMessage && (Tag as SMSMessage).LoadMessageContentToSMSEditor;
		}

		private void FillLoadedMessageToInput(string message)
		{
			SMSMessage msg = Tag as SMSMessage;
			if (!String.IsNullOrEmpty(msg.Text)) {
				string tmp = msg.Text;
				for (int i = 0; i < tmp.Length; i++) {
					Input_AddChar(tmp[i].ToString());
				}
			}

			Engine.TextKeyboardObject.ResetLayout();
		}



		public void SetContactButtonVisibility()
		{
			// The contact button is visible only in portrait with no recipient. It is then hidden
			// again on small-height displays, and in the Japan build when
			// ShowContactButtonOnJapaneseScreen returns false. The stop button is always hidden
			// here.
			if (ID.EndsWith("_Landscape"))
				contactItem.Visible = false;
			else
				contactItem.Visible = (SMSnumber == "");

			bool showContactButton = false;
			if (Activity1.IS_JAPAN) {
				showContactButton = !Engine.ShowContactButtonOnJapaneseScreen();
			}
			if (Engine.HasSmallHeightDisplay() || showContactButton) {
				contactItem.Visible = false;
			}
			contactButtonDisplayed = contactItem.Visible;
			item.Visible = false;
		}

		public override void Initialize()
		{
			SMSnumber = "";
			base.Initialize();
		}

		public override void LoadContent(ContentManager content)
		{
			item.LoadContent();
			contactItem.LoadContent();
			base.LoadContent(content);
		}

		private Vector2 GetSmallScreenItemPosition()
		{
			// Example: with a base height of 800 the row's top is at 800 - 317 - 3 - 52 = 428, and
			// the item is placed at (6, 426).
			float ySize = Engine.GetBaseHeight() - 317 - 3 - 52;
			Vector2 itemPos = new Vector2(6, ySize - 2);

			return itemPos;
		}

		public override void TouchPressed(Vector2 screenTouchPosition)
		{
			// Both overlay buttons go to the TTS helper, which tracks the hovered one in hoverItem
			// across press, confirm and deactivate.
			ButtonItems.AbsButtonItem[] items = { item, contactItem };
			Listeners.TTS.HandleTouchPressedOnItems(screenTouchPosition, items, ref hoverItem);
			base.TouchPressed(screenTouchPosition);
		}

		public override void TouchConfirmed(Vector2 screenTouchPosition)
		{
			ButtonItems.AbsButtonItem[] items = { item, contactItem };
			Listeners.TTS.HandleTouchConfirmedOnItems(screenTouchPosition, items, ref hoverItem);
			base.TouchConfirmed(screenTouchPosition);
		}

		public override void DeactivateButtons()
		{
			Listeners.TTS.HandleTouchDeactivateButtons(ref hoverItem);
			base.DeactivateButtons();
		}

		public override void Update(GameTime gameTime)
		{
			ButtonItems.AbsButtonItem[] items = { item, contactItem };
			Listeners.TTS.UpdateItems(items, gameTime);
			base.Update(gameTime);
		}

		public override void Input_AddChar(string c)
		{
			base.Input_AddChar(c);
			// Each input change, whether adding, removing or clearing, refreshes the counter so it
			// matches the text.
			ActualizeSmallTopBar();
		}

		public override void Input_ClearAllChars()
		{
			base.Input_ClearAllChars();
			ActualizeSmallTopBar();
		}

		public override void Input_RemoveLastChar()
		{
			base.Input_RemoveLastChar();
			ActualizeSmallTopBar();
		}

		private void ActualizeSmallTopBar()
		{
			string msg = GetInputString();
			// Example: 20 typed characters show "20/" followed by the maximum length from
			// SMSHelper in the Japan build, or by the message part count otherwise. Empty input
			// clears the counter.
			if (!String.IsNullOrEmpty(msg)) {
				if (Activity1.IS_JAPAN) {
					SmallTopBarText = msg.Length + "/" + SMSHelper.GetMaxMessageLength(msg);
				}
				else {
					SmallTopBarText = msg.Length + "/" + SMSHelper.GetMessagePartCount(msg);
				}
			}
			else {
				SmallTopBarText = "";
			}
		}

		public override void PressedKeypadOKButton()
		{
			string message = GetInputString();
			if (string.IsNullOrEmpty(message))
				return;

			// The landscape copy is a big screen, so it leaves with ChangeToSmallEvent; portrait
			// moves between small screens. Either way the set-number screen gets the text, number
			// and saved-message details.
			if (ID.Contains("_Landscape")) {
				Container.MoveFromBigScreen(ID, Container.Type.SmallSetMessageNumber, null, ChangeToSmallEvent, 
					new SMSHelper.SMSMessageToSend(message, SMSnumber, removeFromSavedWhenSent, savedFilePath));
			}
			else {
				Container.MoveFromSmallScreen(ID, Container.Type.SmallSetMessageNumber, SwitchSmallEvent, null,
					new SMSHelper.SMSMessageToSend(message, SMSnumber, removeFromSavedWhenSent, savedFilePath));
			}
		}

		public override void PressedMicButton()
		{
			// Dictation needs a network; without one only an informational box is shown. With one,
			// the first press shows an info dialog whose start button begins recording, and later
			// presses start at once.
			if (!AndroidPhoneUtils.IsNetworkAvailable()) {
				string header = "speech_recognition";
				List<string> messageList = new List<string> { "cannot_run", "speech_recognition_bottom" };
				MessageObject msgObj = new MessageObject(header, messageList, "close", "close", MessageObject.ButtonType.Gray, MessageObject.ButtonType.Gray, MessageObject.IconType.Mic);
				msgObj.FontType = Helpers.FontHelpers.FontHelper.Type.TinyHelperText;
				msgObj.ButtonStyle = MessageObject.ButtonStyleType.OneBigButton;
				Container.MsgBox.Show(msgObj);
			}
			else {
				if (!dialogShown) {
					string header = "speech_recognition";
					List<string> messageList = new List<string> { "speech_recognition_info" };
					MessageObject msgObj = new MessageObject(header, messageList, "start", "close", MessageObject.ButtonType.Green, MessageObject.ButtonType.Gray, MessageObject.IconType.Mic);
					msgObj.LeftButtonMethod = StartRecordingSpeech_CheckPermissions;
					msgObj.FontType = Helpers.FontHelpers.FontHelper.Type.TinyHelperText;
					msgObj.ButtonStyle = MessageObject.ButtonStyleType.TwoBigButtons;
					Container.MsgBox.Show(msgObj);
					dialogShown = true;
				}
				else {
					StartRecordingSpeech_CheckPermissions();
				}
			}
		}

		private void StartRecordingSpeech_CheckPermissions()
		{
			// On Android 6 and newer, missing microphone permission only brings up the permission
			// dialog; recording is not started here.
			if (PermissionHelper.IsAndroid6AndNewer() && !PermissionHelper.HasPermission(PermissionHelper.RequestID.Microphone)) {
				PermissionHelper.ShowMicrophonePermissionsDialog();
				return;
			}
			StartRecordingSpeech();
		}

		public void StartRecordingSpeech()
		{
			// The stop button takes the shared row, so the contact button is hidden, the text area
			// shrinks, and the view scrolls back to the cursor after the resize.
			item.Visible = true;
			item.ResetHoverAnimation();
			if (contactItem.Visible)
				contactItem.Visible = false;
			SetSmallScrollSize();
			ScrollText.AutoScrollToCursor();
			BroadReceivers.StartSpeechRecognition();
			SmallColor = SmallTopButtonColorType.Green;
		}

		private void SetSmallScrollSize()
		{
			if (!ID.Contains("_Landscape")) {
				float start = 60;
				// The small size ends 52 units above the big size, the height of the overlay row;
				// landscape keeps its own scroll bounds.
				float end = Engine.GetBaseHeight() - 317 - 3 - 52;
				ScrollText.SetStartAndEnd(start, end);
			}
		}

		private void SetBigScrollSize()
		{
			if (!ID.Contains("_Landscape")) {
				float start = 60;
				float end = Engine.GetBaseHeight() - 317 - 3;
				ScrollText.SetStartAndEnd(start, end);
			}
		}

		private void PressedStopRecording(ButtonItems.AbsButtonItem item)
		{
			HideCancelButton();
			BroadReceivers.StopSpeechRecognition();
		}

		private void PressedChooseContact(ButtonItems.AbsButtonItem item)
		{
			Container.MoveFromSmallScreen(ID, Container.Type.ChooseContactSMSMessage, null, ChangeToBigEvent);
		}

		public void HideCancelButton()
		{
			item.Visible = false;

			// In portrait the contact button returns if it was shown before, keeping the small
			// scroll size; otherwise the text regains the full height.
			if (!this.ID.EndsWith("_Landscape")) {
				if (contactButtonDisplayed) {
					contactItem.Visible = true;
				}
				else {
					SetBigScrollSize();
				}
			}
		}

		public override void BroadcastTextToApp(string text)
		{
			if (String.IsNullOrEmpty(text))
				return;

			string inputString = GetInputString();
			// Inserts a separating space unless the input is empty or already ends with one.
			if (String.IsNullOrEmpty(inputString) || inputString[inputString.Length - 1] != ' ') {
				if (!Input_IsEmpty())
					Input_AddChar(" ");
			}

			// An empty input gets no space, so this still sees it as empty; example: dictated
			// "hello" into an empty composer becomes "Hello".
			if (Input_IsEmpty() && !String.IsNullOrEmpty(text) && text.Length > 0) {
				text = MakeFirstCharUpper(text);
			}

			// A new sentence also starts with a capital letter.
			if (Input_IsEndOfSentence()) {
				text = MakeFirstCharUpper(text);
			}

			for (int i = 0; i < text.Length; i++) {
				Input_AddChar(text.Substring(i, 1));
			}
		}

		private static string MakeFirstCharUpper(string text)
		{
			// Example: "ok" becomes "Ok", and a one-character text is simply upper-cased. The text
			// must not be empty, which BroadcastTextToApp checks before calling.
			string tmp = text[0].ToString().ToUpper();
			if (text.Length > 1) {
				tmp += text.Substring(1);
			}
			text = tmp;
			return text;
		}

		public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
		{
			base.Draw(spriteBatch, alpha, xMoveCoef);

			// A 320 by 52 background strip is drawn behind the row, starting 6 units above the
			// stop button's position, whenever either overlay button shows; both buttons share
			// that position.
			if (item.Visible || contactItem.Visible) {
				int rectYPos = (int)item.GetPosition().Y - 6;
				Rectangle rect = Rect.Get(0, rectYPos, 320, 52);
				Container.DrawBackroundOnRectangle(spriteBatch, rect, alpha, xMoveCoef);
			}

			item.Draw(spriteBatch, false, alpha, xMoveCoef);
			contactItem.Draw(spriteBatch, false, alpha, xMoveCoef);
		}
	}
}
