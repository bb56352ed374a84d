/*
 * Shows one SMS message full screen: a header with the sender name and formatted time, the
 * scrollable message body, and a column of buttons (reply/edit and, when Engine.AllowDelete is
 * set, delete). The message arrives through Tag, and TagChanged fills the title, the top button,
 * the first button's label and the text, and marks an unread message as read in the phone store,
 * the cached inbox list and the notifications. Initialize must run before TagChanged and
 * LoadContent, because both index or iterate the button list, which starts out empty. Touch,
 * Update and Draw all offer the delete button only when AllowDelete is set, and tapping the header
 * opens the contact detail screen.
 */
using Android.Graphics;
using Android.OS;
using Android.Provider;
using RalreNor.DataLayer;
using RalreNor.DataLayer.ComparableItems;
using RalreNor.AndroidHelpers;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.Helpers;
using RalreNor.Screens.Big.MenuScreens;
using RalreNor.Screens.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Collections.Generic;
using System.Linq;

using RalreNor.Screens.Components.ButtonItems;
using RalreNor.Helpers.FontHelpers;
using RalreNor.AndroidHelpers.Receivers;

namespace RalreNor.Screens.Big
{
    public class MessageDetailScreen : Screen
    {
        /// <summary>
        /// Set only in TagChanged; the button, call and touch handlers use it without a null check,
        /// so they depend on a message tag having arrived.
        /// </summary>
        private SMSMessage message;
        /// <summary>
        /// Static, so shared by every instance; besides being drawn, txTopShadow also serves as the
        /// hit area for header taps in TouchContactPressed.
        /// </summary>
        private static Texture2D txTopShadow;
        private static Texture2D txTopShadow_long;

        /// <summary>
        /// The button currently under a press, updated by reference inside the TTS helpers.
        /// </summary>
        private AbsButtonItem hoverItem;

        /// <summary>
        /// Formatted once per tag change so Draw does not reformat the time every frame.
        /// </summary>
        private string formatedTime = "";
        /// <summary>
        /// Top-left of the header panel; Initialize sets it to (6, 75), the same y as the text
        /// band's start.
        /// </summary>
        private Vector2 position = Vector2.Zero;

        public override event ChangeToSmallHandler ChangeToSmallEvent;
        public override ChangeToSmallHandler RememberedChangeToSmallHandler { get; set; }

        public override event SwitchBigHandler SwitchBigEvent;
        public override SwitchBigHandler RememberedSwitchBigHandler { get; set; }

        /// <summary>
        /// Top edge of the first button row.
        /// </summary>
        private float yPos;

        private List<AbsButtonItem> items = new List<AbsButtonItem>();

        private ScrollableText scrollableText;

        public MessageDetailScreen(string ID, string title = "")
            : base(ID, title)
        {
            // TopButton starts as Save, but TagChanged later replaces it with Remove or NoButton.
            GreenButton = GreenButtonType.Call;

            TopButton = TopButtonType.Save;

            float yStart, yEnd, yContentIndent;
            GetScrollableTextParams(out yStart, out yEnd, out yContentIndent);

            scrollableText = new ScrollableText(yStart, yEnd, yContentIndent, FontHelper.Type.SmallItem);
        }

        /// <summary>
        /// Gets params for the scrollable text
        /// </summary>
        private static void GetScrollableTextParams(out float yStart, out float yEnd, out float yContentIndent)
        {
            yStart = 75;
            // The 6-unit gap keeps the text above the first button at base height minus 122; with
            // a base height of 480, yEnd is 352, or 300 when AllowDelete adds a button.
            yEnd = Engine.GetBaseHeight() - 76 - 46 - 6;

            // 52 equals one button row (the itemMargin in ActualizeItemPositions), so the text
            // stops above the extra delete button.
            if (Engine.AllowDelete)
                yEnd -= 52;

            yContentIndent = 83;
        }

        public override void Initialize()
        {
            position = new Vector2(6, 75);

            // Replacing the list discards any earlier buttons along with their event
            // subscriptions.
            items = new List<AbsButtonItem>();

            // The reply button's next screen type is what PressedIconSendMessageButton navigates
            // to; the delete button has none.
            items.Add(new SmallButtonItem(SmallButtonItem.Type.Message, Engine.Lang.Get("reply"), Container.GetID(Container.Type.SmallWriteMessage), Container.GetID(Container.Type.SmallWriteMessage), message, SmallButtonItem.BackgroundType.Blue));
            items.Add(new SmallButtonItem(SmallButtonItem.Type.Delete, Engine.Lang.Get("remove_message"), null, null, message, SmallButtonItem.BackgroundType.Blue));

            // Content and icon taps on each button lead to the same action.
            items[0].ContentPressedEvent += PressedSendMessageButton;
            items[0].IconPressedEvent += PressedIconSendMessageButton;

            items[1].ContentPressedEvent += PressedRemoveMessageButton;
            items[1].IconPressedEvent += PressedRemoveMessageButton;

            ActualizeItemPositions();
        }

        private void ActualizeItemPositions()
        {
            // Example with base height 480: yPos is 358, so a lone reply button sits at 358; with
            // AllowDelete, yPos becomes 306 and the delete button lands at 306 + 52 = 358.
            yPos = Engine.GetBaseHeight() - 76 - 46;

            if (Engine.AllowDelete)
                yPos -= 52;

            float itemMargin = 52;
            for (int i = 0; i < items.Count; i++)
            {
                items[i].ActualizePosition(new Vector2(6, yPos + i * itemMargin), false, false);
            }
        }

        protected override void OnNavigated(bool firstNavigation)
        {
            // Guarded because a navigation can happen before any message tag has been set.
            if (scrollableText != null && message != null)
                scrollableText.SetText(message.Text, 0, true);

            base.OnNavigated(firstNavigation);
        }

        protected override void TagChanged()
        {
            if (Tag != null && Tag is SMSMessage)
            {
                // API level 19 is Android 4.4.
                if ((int)Build.VERSION.SdkInt >= 19)
                {
                    SMSHelper.HandleKitKatSMSDialog();
                }

                message = (SMSMessage)Tag;

                // Message types other than these three keep the previous title.
                if (message.Type == MessageListScreen.MessageType.Sent)
                    Title = Engine.Lang.Get("sent");
                else if (message.Type == MessageListScreen.MessageType.Inbox)
                    Title = Engine.Lang.Get("received");
                else if (message.Type == MessageListScreen.MessageType.Saved)
                    Title = Engine.Lang.Get("saved");

                formatedTime = Operations.FormatDateTime(message.Time, true);

                // Saved messages can be removed from the top bar; other messages get no top
                // button.
                TopButton = (message.IsSavedMessage ? TopButtonType.Remove : TopButtonType.NoButton);

                float yStart, yEnd, yContentIndent;
                GetScrollableTextParams(out yStart, out yEnd, out yContentIndent);
                // The bounds are recomputed from the current AllowDelete value, and the scroll is
                // reset so each new message opens at the top.
                scrollableText.SetStartAndEnd(yStart, yEnd);
                scrollableText.ResetScroll();

                scrollableText.SetText(message.Text, 0, true);

                if (!message.IsRead)
                {
                    // A message without an ID takes the ID of the latest received message from the
                    // same contact, and that ID is then used to mark it read.
                    if (String.IsNullOrEmpty(message.MessageID))
                    {
                        SMSMessage obj = Container.MsgAdapter.GetLastReceivedMessageByContactID(message.ContactID, message.ContactNumber);
                        message.MessageID = obj.MessageID;
                    }

                    SMSHelper.SetMessageAsRead(message.MessageID);
                    message.IsRead = true;

                    // The shared inbox cache is updated under its lock; every cached entry with
                    // the same ID is flagged, so list screens show it as read without reloading.
                    lock (Container.MsgAdapter.LockInbox)
                    {
                        if (Container.MsgAdapter.InboxList != null)
                        {
                            for (int i = 0; i < Container.MsgAdapter.InboxList.Count; i++)
                            {
                                SMSMessage msg = Container.MsgAdapter.InboxList[i];
                                if (msg.MessageID == message.MessageID)
                                {
                                    msg.IsRead = true;
                                }
                            }
                        }
                    }

                    Container.NotifAdapter.RemoveUnreadMessage(this.message.MessageID);
                }

                // The saved flag wins over the type, so a saved message of any type shows "edit".
                if (message.IsSavedMessage)
                    items[0].Title = Engine.Lang.Get("edit");
                else if (message.Type == MessageListScreen.MessageType.Inbox)
                    items[0].Title = Engine.Lang.Get("reply");
                else if (message.Type == MessageListScreen.MessageType.Sent)
                    items[0].Title = Engine.Lang.Get("send_another");
                else if (message.Type == MessageListScreen.MessageType.Saved)
                    items[0].Title = Engine.Lang.Get("edit");
            }

            // Runs even when the tag is not a message, so button positions follow the current
            // AllowDelete value.
            ActualizeItemPositions();
            base.TagChanged();
        }

        public void PressedSendMessageButton(AbsButtonItem item)
        {
            PressedIconSendMessageButton(item);
        }

        public void PressedIconSendMessageButton(AbsButtonItem item)
        {
            // Saved messages are flagged so the editor opens with their content; the message
            // itself travels to the write screen as the navigation argument.
            if (message.Type == MessageListScreen.MessageType.Saved || message.IsSavedMessage)
                message.LoadMessageContentToSMSEditor = true;

            Container.MoveFromBigScreen(ID, item.NextScreenType, null, ChangeToSmallEvent, message);
        }

        public override void PressedCallButton()
        {
            CallHelper.StartCall(message);

            base.PressedCallButton();
        }

        private void PressedRemoveMessageButton(AbsButtonItem item)
        {
            PressedRemoveButton();
        }

        public override void PressedRemoveButton()
        {
            // Only the left (yes) button deletes; the right button and cancel both just hide the
            // dialog.
            MessageObject obj = new MessageObject();
            obj.Title = Engine.Lang.Get("msg_remove");
            obj.ContentLines.Add(Engine.Lang.Get("msg_remove_text"));

            obj.LeftLabel = Engine.Lang.Get("yes_big");
            obj.RightLabel = Engine.Lang.Get("no_big");

            obj.LeftButtonType = MessageObject.ButtonType.Red;
            obj.RightButtonType = MessageObject.ButtonType.Gray;

            obj.Type = MessageObject.IconType.Delete;

            obj.LeftButtonMethod = DeleteMessageButtonPressed;
            obj.RightButtonMethod = MessageObject.DefaultHideDialogMethod;
            obj.DefaultCancelMethodHandler = MessageObject.DefaultHideDialogMethod;

            Container.MsgBox.Show(obj, true);

            Container.PressKey();
        }

        private void DeleteMessageButtonPressed()
        {
            bool succesfulRemoval;

            // Saved messages go through the saved-message path; other messages are deleted from
            // the phone by message ID and contact ID.
            if (message.IsSavedMessage)
                succesfulRemoval = SMSHelper.DeleteSavedMessage(message, true);
            else
                succesfulRemoval = SMSHelper.DeleteMessageFromPhone(message.MessageID, message.ContactID);

            // If deletion fails, the screen stays on the message.
            if (succesfulRemoval == true)
            {
                Container.Type screenType;

                // Returns to the list the message came from; any type other than Sent counts as
                // received.
                if (message.IsSavedMessage)
                    screenType = Container.Type.SavedMessages;
                else
                    screenType = (message.Type == MessageListScreen.MessageType.Sent ? Container.Type.SentMessages : Container.Type.ReceivedMessages);

                // After the move, SelectedBig is the list screen just entered, so it is reset, and
                // then two entries are removed from the screen stack.
                Container.MoveFromBigScreen(ID, screenType, SwitchBigEvent, null, null);
                Container.SelectedBig.ResetScreen();
                Container.RemoveLastScreenFromStack();
                Container.RemoveLastScreenFromStack();
            }
        }

        public override void PressedSaveButton()
        {
            // Saves the message, then opens the saved-messages list.
            Container.MsgAdapter.SaveMessageToPhone(message, true, true);
            Container.MoveFromBigScreen(ID, Container.Type.SavedMessages, SwitchBigEvent, ChangeToSmallEvent, null);
        }

        public override void LoadContent(ContentManager content)
        {
            // Called per instance, so the shared static textures are reassigned each time.
            txTopShadow = Engine.Sprites.LoadTexture("double_item_large", ref txTopShadow);
            txTopShadow_long = Engine.Sprites.LoadTexture("NOSCROLL_double_item_large", ref txTopShadow_long);

            // Needs the buttons created by Initialize.
            foreach (var item in items)
                item.LoadContent();

            scrollableText.LoadContent(content);
        }

        public override void HandleTouch(List<TouchLocation> tc)
        {
            // The scrollable text sees every touch first; each newly pressed touch is then tested
            // as a possible header tap.
            scrollableText.HandleTouch(tc);

            foreach (var t in tc.Where(t => t.State == TouchLocationState.Pressed))
            {
                TouchContactPressed(t.Position);
            }
        }

        public override void TouchPressed(Vector2 screenTouchPosition)
        {
            // Without AllowDelete, only the first button receives touches, matching what Draw
            // shows.
            if (Engine.AllowDelete)
                TTS.HandleTouchPressedOnItems(screenTouchPosition, items, ref hoverItem);
            else
                TTS.HandleTouchPressedOnItems(screenTouchPosition, new AbsButtonItem[] { items[0] }, ref hoverItem);
        }

        public override void TouchConfirmed(Vector2 screenTouchPosition)
        {
            if (Engine.AllowDelete)
                TTS.HandleTouchConfirmedOnItems(screenTouchPosition, items, ref hoverItem);
            else
                TTS.HandleTouchConfirmedOnItems(screenTouchPosition, new AbsButtonItem[] { items[0] }, ref hoverItem);
        }

        /// <summary>
        /// Clears the pressed button through the TTS helper.
        /// </summary>
        public override void DeactivateButtons()
        {
            TTS.HandleTouchDeactivateButtons(ref hoverItem);
        }

        public override void Update(GameTime gameTime)
        {
            // Without AllowDelete, only the first button is updated, matching Draw and the touch
            // handlers.
            scrollableText.Update(gameTime);

            if (Engine.AllowDelete)
                TTS.UpdateItems(items, gameTime);
            else
                TTS.UpdateItems(new AbsButtonItem[] { items[0] }, gameTime);
        }

        public void TouchContactPressed(Vector2 touch)
        {
            // The touch is converted from screen pixels to base coordinates and must fall in the
            // text band; that band ignores the AllowDelete shrink, and the raw touch is then
            // tested against the header shifted by the current scroll.
            Vector2 posInCoordinates = touch / Engine.Scale;
            if (posInCoordinates.Y > 75 && posInCoordinates.Y < Engine.GetBaseHeight() - 76 - 46 - 6)
            {
                Vector2 planMovements = new Vector2(0, scrollableText.GetPlanMovement());

                if (Engine.Sprites.Collides(touch, ref txTopShadow, position + planMovements))
                {
                    String displayName;
                    long contactID;
                    // Looks up the contact by a similar number; when the contact is not in the
                    // list, it is shown as unsaved with the message's raw number.
                    Container.ContAdapter.LoadContactNameBySimilarNumber(message.ContactNumber, out displayName, out contactID);
                    Contact cont = Container.ContAdapter.ReturnContactByID(contactID);
                    if (!cont.InContactList)
                    {
                        cont.DisplayName = Engine.Lang.Get("numbernotsaved");
                        cont.Number = message.ContactNumber;
                    }

                    Container.MoveFromBigScreen(ID, Container.Type.ContactDetail, SwitchBigEvent, null, cont);
                }
            }
        }

        public override void ResetScreen()
        {
            // Only the scroll position is reset; the message and its text stay.
            scrollableText.ResetScroll();
        }

        public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            // The header moves with the scroll offset; txTopShadow is used when a scrollbar is
            // shown, otherwise the long variant.
            Vector2 planMovements = new Vector2(0, scrollableText.GetPlanMovement());

            if (scrollableText.HasScrollbar())
                Engine.Sprites.Draw(spriteBatch, ref txTopShadow, position + planMovements, alpha, xMoveCoef);
            else
                Engine.Sprites.Draw(spriteBatch, ref txTopShadow_long, position + planMovements, alpha, xMoveCoef);

            Vector2 textPosition = new Vector2(8, 5);

            if (message != null)
            {
                // Without a scrollbar, the name and time fields gain 13 units of width.
                int helperTextIndent = 13;
                if (scrollableText.HasScrollbar())
                    helperTextIndent = 0;

                float widthForTextField = 284;

                // The large font shifts the text 5 left and 4 up and widens it by 5; the date row
                // sits 38 below the name, or 42 with the large font.
                if (Engine.LargeFontActive)
                {
                    textPosition -= new Vector2(5, 4);
                    widthForTextField += 5;
                }

                // Draw nameOfContact
                Engine.Fonts.DrawString(spriteBatch, new FontParam(FontHelper.Type.SmallItem), message.DisplayName, position + textPosition + planMovements, alpha, xMoveCoef, widthForTextField + helperTextIndent);

                // DateTime
                Vector2 date = new Vector2(0, 38);
                if (Engine.LargeFontActive)
                    date += new Vector2(0, 4);

                // The time field gets 7 more units of width than the name.
                Engine.Fonts.DrawString(spriteBatch, new FontParam(FontHelper.Type.TinyHelperText), formatedTime, position + textPosition + date + planMovements, alpha, xMoveCoef, Engine.GetGrayFontColor(), widthForTextField + helperTextIndent + 7);
            }

            // Draw messages
            scrollableText.Draw(spriteBatch, alpha, xMoveCoef, HighlightType.Yellow);

            // Draw Top Background
            Container.DrawBackroundOnRectangle(spriteBatch, new Rectangle(0, 0, 320, 75), alpha, 0, false);

            // Drawing order matters: the top background, painted after the text over 0..75, hides
            // text scrolled above the band; the bottom background then covers the base height
            // minus 135 (or minus 187 with delete), and the buttons and scrollbar go on top.
            int yStartForBackgroundRectangle = 135;
            if (Engine.AllowDelete)
                yStartForBackgroundRectangle += 52;

            int height = (Engine.GetBaseHeight() - yStartForBackgroundRectangle);

            KeyPad.DrawBottomBackgroundFromYPos(spriteBatch, height);

            // Draw Buttons
            if (Engine.AllowDelete)
            {
                foreach (var item in items)
                {
                    item.Draw(spriteBatch, false, alpha, xMoveCoef);
                }
            }
            else
            {
                // Only the reply/edit button is shown when deleting is not allowed.
                items[0].Draw(spriteBatch, false, alpha, xMoveCoef);
            }

            scrollableText.DrawScrollbar(spriteBatch, alpha, xMoveCoef);
        }
    }
}
