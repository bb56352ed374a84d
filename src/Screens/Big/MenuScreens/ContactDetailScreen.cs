/*
 * Shows one contact as a big menu screen: a header block with name and number, two fixed buttons
 * for calling and messaging, a photo area, and a categorized list of further actions built for
 * that contact. Setting Tag to a Contact stores it, fills a missing number, picks its photo and
 * starts a background build of the action items, whose completion goes to the base class's default
 * handler. Touches go first to the two fixed buttons through the TTS helpers and are then tested
 * against the photo rectangle, where a short tap opens the gallery. Actions that need a real
 * contact id call LoadContactID first, which re-resolves contacts with id -1 and aborts with a
 * toast when none is found. Navigation, pause and resume hooks start and stop the orientation
 * sensor listener.
 */
using Android.Graphics;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.DataLayer;
using RalreNor.Helpers;
using RalreNor.Screens.Big.Parts;
using RalreNor.Screens.Components;
using RalreNor.Screens.Components.ButtonItems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using System.Collections.Generic;
using System.ComponentModel;

using FontHelpers = RalreNor.Helpers.FontHelpers;
using Rect = RalreNor.Helpers.Rect;
namespace RalreNor.Screens.Big.MenuScreens
{
    public class ContactDetailScreen : MenuScreen
    {
        /// <summary>
        /// The two fixed top buttons, index 0 for calling and index 1 for messaging; touch, update
        /// and draw code build their arrays from these two indexes, so the constructor must keep
        /// this order and count.
        /// </summary>
        private List<SmallButtonItem> callItems = new List<SmallButtonItem>();

        /// <summary>
        /// Top-left of the name/number header block, recomputed from the scroll offset in
        /// ActualizeCallItemsPosition and used as the origin for both header texts.
        /// </summary>
        private Vector2 doubleBlockPos = Vector2.Zero;

        private GraphicsDevice device;

        /// <summary>
        /// Favorite toggle, created in LoadNamesBG only for contacts in the contact list; its type
        /// and label depend on whether FavAdapter already holds the id.
        /// </summary>
        private SmallButtonItem favItem;

        /// <summary>
        /// Button currently under the finger, passed by reference to the TTS press, confirm and
        /// deactivate helpers.
        /// </summary>
        private AbsButtonItem hoverItem;

        private Contact contact;

        /// <summary>
        /// Static, so every instance of this screen shares one photo texture; TagChanged and
        /// LoadPhotoContent overwrite it.
        /// </summary>
        private static Texture2D txFullPhoto;

        /// <summary>
        /// Header background without scrollbar; Draw uses the Scroll variant instead whenever the
        /// scroller shows a scrollbar.
        /// </summary>
        private static Texture2D txTopShadow;
        private static Texture2D txTopShadowScroll;

        /// <summary>
        /// Fallback for a contact without photo: one pixel of txWhite is stretched and tinted over
        /// the photo area, then the default silhouette is drawn over it.
        /// </summary>
        private static Texture2D txDefaultPhoto;
        private static Texture2D txWhite;

        /// <summary>
        /// True from a press inside the photo rectangle until confirm or deactivate; while set,
        /// DrawPhoto draws the photo 2 base units lower.
        /// </summary>
        private bool pressedDownOnPhoto = false;
        /// <summary>
        /// Press point in base (unscaled) units, compared on release to tell a tap from a drag.
        /// </summary>
        private Vector2 originalTouchBasePos;

        public override event SwitchBigHandler SwitchBigEvent;

        public override SwitchBigHandler RememberedSwitchBigHandler { get; set; }

        public override event ChangeToSmallHandler ChangeToSmallEvent;

        public override ChangeToSmallHandler RememberedChangeToSmallHandler { get; set; }

        /// <summary>
        /// Sets the green button to Call, turns on categorized drawing with a single category under
        /// key 0 for the other actions, and offsets the list's top by 339 base units. Content and
        /// icon presses of each fixed button go to the same handler.
        /// </summary>
        public ContactDetailScreen(string ID, string title, GraphicsDevice device)
            : base(ID, ItemType.Small, title)
        {
            this.device = device;
            GreenButton = GreenButtonType.Call;
            drawCategorized = true;
            categories.Clear();
            categories.Add(0, Engine.Lang.Get("other_actions"));
            yTopItemIncrement = 339;

            callItems = new List<SmallButtonItem>()
            {
                new SmallButtonItem(SmallButtonItem.Type.Call, Engine.Lang.Get("call"), "", ""),
                new SmallButtonItem(SmallButtonItem.Type.Message, Engine.Lang.Get("send_message"), Container.GetID(Container.Type.SmallWriteMessage), Container.GetID(Container.Type.SmallWriteMessage)),
            };
            // If no scroller exists yet, ActualizeCallItemsPosition takes the scroll offset as 0.
            ActualizeCallItemsPosition();

            callItems[0].ContentPressedEvent += new ButtonItemMethodHandler(PressedStartCallButton);
            callItems[1].ContentPressedEvent += new ButtonItemMethodHandler(PressedMessageButton);

            callItems[0].IconPressedEvent += new ButtonItemMethodHandler(PressedStartCallButton);
            callItems[1].IconPressedEvent += new ButtonItemMethodHandler(PressedMessageButton);
        }

        protected override void OnNavigated(bool firstNavigation)
        {
            // Sensor reading starts only when this instance carries the ContactDetail id and
            // rotation is allowed.
            if (ID == Container.GetID(Container.Type.ContactDetail))
            {
                if (Engine.AllowScreenRotation)
                {
                    Activity1.OrientListener.StartSensorReading();
                }
            }
            base.OnNavigated(firstNavigation);
        }

        public override void OnNavigatedFrom_Started()
        {
            // The orientation listener is stopped as soon as navigation away begins; OnPause stops
            // it too.
            Activity1.OrientListener.StopReading();
            base.OnNavigatedFrom_Started();
        }

        public override void OnPause()
        {
            Activity1.OrientListener.StopReading();
            base.OnPause();
        }

        public override void OnResume()
        {
            // Reading restarts only if the animator shows a big screen, the selected big screen
            // has the ContactDetail id, and rotation is allowed.
            if (Container.anim.State == Animator.StateType.BigScreen &&
                Container.SelectedBig.ID == Container.GetID(Container.Type.ContactDetail) && Engine.AllowScreenRotation)
            {
                Activity1.OrientListener.StartSensorReading();
            }
            base.OnResume();
        }

        public override void LoadContent(ContentManager content)
        {
            // Stored before LoadPhotoContent, which loads nothing while the content manager is
            // null.
            this.content = content;
            for (int a = 0; a < callItems.Count; a++)
            {
                callItems[a].LoadContent();
            }

            LoadPhotoContent();
            // LoadTexture receives the static field by ref and its result is assigned back to the
            // same field.
            txTopShadow = Engine.Sprites.LoadTexture("NOSCROLL_double_item_large", ref txTopShadow, false, false);
            txTopShadowScroll = Engine.Sprites.LoadTexture("double_item_large", ref txTopShadowScroll, false, false);
            txDefaultPhoto = Engine.Sprites.LoadTexture("blank_person2_large", ref txDefaultPhoto, false, false);
            txWhite = Engine.Sprites.LoadTexture("white", ref txWhite, true, false);

            base.LoadContent(content);
        }

        protected override void RefreshScreenGraphics()
        {
            LoadPhotoContent();
            base.RefreshScreenGraphics();
        }

        protected override void TagChanged()
        {
            // A null or non-Contact tag clears the contact; the scroller is reset in both
            // branches.
            if (Tag != null && Tag is Contact)
            {
                contact = (Contact) Tag;
                if (string.IsNullOrEmpty(contact.Number))
                {
                    // An empty number is filled from the adapter by the contact's id before
                    // anything displays or uses it.
                    contact.Number = Container.ContAdapter.GetNumberByID(contact.Id);
                }

                // A photo already attached to the contact is used as is; otherwise it is fetched
                // through the adapter.
                if (contact.Photo != null)
                {
                    txFullPhoto = contact.Photo;
                }
                else
                {
                    LoadPhotoContent();
                }

                InitializeLazyLoadMethods(LoadNamesBG, LoadItemsBG_Completed, false);
            }
            else
            {
                contact = null;
            }
            if (kinScroll != null)
            {
                kinScroll.Reset();
            }
        }

        /// <summary>
        /// Runs as the background load step and builds tempItems under tempLock. Listed contacts
        /// get Edit, Remove only when deletion is allowed, and a favorite toggle, with no top
        /// button; other numbers get only Save and a Save top button. Example: a listed favorite
        /// with AllowDelete false yields Edit and FavoriteRemove. Each item's Tag string (edit,
        /// delete, save, fav) is what HandleItemLogic dispatches on.
        /// </summary>
        private void LoadNamesBG(object sender, DoWorkEventArgs e)
        {
            lock (tempLock)
            {
                tempItems = new List<AbsButtonItem>();
                if (contact.InContactList)
                {
                    SmallButtonItem edit = new SmallButtonItem(SmallButtonItem.Type.Edit,
                        Engine.Lang.Get("edit_contact"), "", "", "edit", SmallButtonItem.BackgroundType.Blue);
                    tempItems.Add(edit);
                    if (Engine.AllowDelete)
                    {
                        SmallButtonItem delete = new SmallButtonItem(SmallButtonItem.Type.Delete,
                            Engine.Lang.Get("remove_contact"), "", "", "delete", SmallButtonItem.BackgroundType.Blue);
                        tempItems.Add(delete);
                    }
                    TopButton = TopButtonType.NoButton;
                }
                else
                {
                    SmallButtonItem save = new SmallButtonItem(SmallButtonItem.Type.Save,
                        Engine.Lang.Get("save_number"), "", "", "save", SmallButtonItem.BackgroundType.Blue);
                    tempItems.Add(save);
                    TopButton = TopButtonType.Save;
                }

                if (contact.InContactList)
                {
                    if (Container.FavAdapter.ContainsID(contact.Id))
                    {
                        favItem = new SmallButtonItem(SmallButtonItem.Type.FavoriteRemove,
                            Engine.Lang.Get("fav_remove"), "", "", "fav", SmallButtonItem.BackgroundType.Blue);
                    }
                    else
                    {
                        favItem = new SmallButtonItem(SmallButtonItem.Type.Favorite,
                            Engine.Lang.Get("fav_add"), "", "", "fav", SmallButtonItem.BackgroundType.Blue);
                    }
                    tempItems.Add(favItem);
                }
            }
        }

        private void LoadItemsBG_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            DefaultLoadBG_Completed(sender, e);
            ActualizePhotoSize();
        }

        /// <summary>
        /// Needs both the content manager and a contact; otherwise the previous photo texture stays
        /// in place.
        /// </summary>
        private void LoadPhotoContent()
        {
            if (content != null && contact != null)
            {
                txFullPhoto = Container.ContAdapter.GetContactPhoto(contact, device, content, false);
            }
        }

        protected override void HeightUpdatedFromKinScroll()
        {
            ActualizePhotoSize();
            base.HeightUpdatedFromKinScroll();
        }

        private void ActualizePhotoSize()
        {
        }

        public override void TouchPressed(Vector2 screenTouchPosition)
        {
            // The press is offered to the fixed buttons first, then tested against the photo.
            AbsButtonItem[] list = new AbsButtonItem[] { callItems[0], callItems[1] };
            TTS.HandleTouchPressedOnItems(screenTouchPosition, list, ref hoverItem);

            // Cleared on every press, so only a press that lands inside the photo sets it.
            pressedDownOnPhoto = false;
            // Divides by Engine.Scale into the base units of GetBasePhotoRect; e.g. with scale 1.5
            // a touch at (30, 450) becomes (20, 300), inside the unshifted photo rect x 6 to 314,
            // y 262 to 402 when the scroll offset is 0.
            Vector2 basePos = screenTouchPosition / Engine.Scale;
            if (GetBasePhotoRect(0).Contains(basePos))
            {
                originalTouchBasePos = basePos;
                pressedDownOnPhoto = true;
                TTS.TouchPressed(Engine.Lang.Get("choose_contact_photo"), true);
                return;
            }
        }

        public override void TouchConfirmed(Vector2 screenTouchPosition)
        {
            AbsButtonItem[] list = new AbsButtonItem[] { callItems[0], callItems[1] };
            TTS.HandleTouchConfirmedOnItems(screenTouchPosition, list, ref hoverItem);

            Vector2 basePos = screenTouchPosition / Engine.Scale;
            if (GetBasePhotoRect(0).Contains(basePos))
            {
                // Counts as a tap only within 28 base units of the press point: a release 20 units
                // away opens the photo action, a 40 unit drag does not.
                if (Vector2.Distance(basePos, originalTouchBasePos) < 28)
                {
                    PressedContactPhoto();
                }
            }
            pressedDownOnPhoto = false;
            TTS.TouchDeactivated();
        }

        public override void DeactivateButtons()
        {
            TTS.HandleTouchDeactivateButtons(ref hoverItem);
            pressedDownOnPhoto = false;
        }

        /// <summary>
        /// Opens the gallery with this contact as tag once LoadContactID has resolved the id; a
        /// failed lookup leaves the screen unchanged.
        /// </summary>
        private void PressedContactPhoto()
        {
            if (LoadContactID())
            {
                return;
            }

            Container.MoveFromBigScreen(ID, Container.Type.Gallery, SwitchBigEvent, null, contact);
        }

        public override void Update(GameTime gameTime)
        {
            // Recomputed every frame so the fixed buttons and header follow the scroller's planned
            // movement.
            ActualizeCallItemsPosition();
            TTS.UpdateItems(new AbsButtonItem[] { callItems[0], callItems[1] }, gameTime);
            base.Update(gameTime);
        }

        public override void ResetScreen()
        {
        }

        /// <summary>
        /// Buttons sit at x 6, the first at y 158 and each next one 52 lower, and the header at y
        /// 75, all shifted by PlanMovement. With PlanMovement -40: call at 118, message at 170,
        /// header at 35.
        /// </summary>
        private void ActualizeCallItemsPosition()
        {
            float planMove = 0;
            if (kinScroll != null)
            {
                planMove = kinScroll.PlanMovement;
            }
            float firstY = 158 + planMove;
            float yDif = 52;
            for (int a = 0; a < callItems.Count; a++)
            {
                callItems[a].ActualizePosition(new Vector2(6, firstY + a * yDif), kinScroll != null && kinScroll.HasScrollbar(), false);
            }
            doubleBlockPos = new Vector2(6, 75 + planMove);
        }

        public void PressedStartCallButton(AbsButtonItem item)
        {
            CallHelper.StartCall(contact);
        }

        /// <summary>
        /// Opens the small write-message screen with both switch handlers and the contact as tag.
        /// </summary>
        public void PressedMessageButton(AbsButtonItem item)
        {
            Container.MoveFromBigScreen(ID, Container.Type.SmallWriteMessage, SwitchBigEvent, ChangeToSmallEvent, contact);
        }

        /// <summary>
        /// Icon and content presses both go through the same tag dispatch before the base logic
        /// runs.
        /// </summary>
        protected override void IconPressedItemLogic(AbsButtonItem item)
        {
            HandleItemLogic(item);
            base.IconPressedItemLogic(item);
        }

        protected override void ContentPressedItemLogic(AbsButtonItem item)
        {
            HandleItemLogic(item);
            base.ContentPressedItemLogic(item);
        }

        /// <summary>
        /// Dispatches on the item's Tag text; a tag matching none of the four strings does nothing
        /// here. Tag must not be null, since ToString is called on it.
        /// </summary>
        private void HandleItemLogic(AbsButtonItem item)
        {
            if (item.Tag.ToString() == "edit")
            {
                PressedEditButton(item);
            }
            if (item.Tag.ToString() == "save")
            {
                PressedSaveButton(item);
            }
            if (item.Tag.ToString() == "delete")
            {
                PressedRemoveButton(item);
            }
            if (item.Tag.ToString() == "fav")
            {
                PressedFavItem(item);
            }
        }

        /// <summary>
        /// Toggles favorite membership for the resolved id, moves to the all-contacts list and
        /// resets it, then pops one screen from the back stack.
        /// </summary>
        public void PressedFavItem(AbsButtonItem item)
        {
            if (LoadContactID())
            {
                return;
            }

            if (Container.FavAdapter.ContainsID(contact.Id))
            {
                Container.FavAdapter.RemoveContactID(contact.Id);
            }
            else
            {
                Container.FavAdapter.AddContactID(contact.Id);
            }

            Container.MoveFromBigScreen(ID, Container.Type.AllContactsList, SwitchBigEvent, null, null);
            Container.SelectedBig.ResetScreen();
            Container.RemoveLastScreenFromStack();

            // Read after the first pop, so it reflects the already trimmed stack; one more pop
            // follows if it names the all-contacts list, two more if it names the filter screen.
            string lastLastID = Container.PeekLastLastScreenID();
            if (lastLastID == Container.GetID(Container.Type.AllContactsList))
            {
                Container.RemoveLastScreenFromStack();
            }
            if (lastLastID == Container.GetID(Container.Type.FilterContacts))
            {
                Container.RemoveLastScreenFromStack();
                Container.RemoveLastScreenFromStack();
            }
        }

        public void PressedCallButton(AbsButtonItem item)
        {
            CallHelper.StartCall(contact);
        }

        public void PressedEditButton(AbsButtonItem item)
        {
            if (LoadContactID())
            {
                return;
            }

            Container.MoveFromBigScreen(ID, Container.Type.SmallEditName, SwitchBigEvent, ChangeToSmallEvent, contact);
        }

        /// <summary>
        /// Shows a confirm dialog: the red Yes runs DeleteContactButtonPressed, the gray No and the
        /// cancel path only hide it, so nothing is deleted before Yes.
        /// </summary>
        public void PressedRemoveButton(AbsButtonItem item)
        {
            if (LoadContactID())
            {
                return;
            }

            MessageObject msg = new MessageObject();

            msg.Title = Engine.Lang.Get("contact_remove");
            msg.ContentLines.Add(Engine.Lang.Get("contact_remove_text"));
            msg.LeftLabel = Engine.Lang.Get("yes_big");
            msg.RightLabel = Engine.Lang.Get("no_big");
            msg.LeftButtonType = MessageObject.ButtonType.Red;
            msg.RightButtonType = MessageObject.ButtonType.Gray;

            msg.Type = MessageObject.IconType.Delete;

            msg.LeftButtonMethod = new VoidMethodHandler(DeleteContactButtonPressed);
            msg.RightButtonMethod = new VoidMethodHandler(MessageObject.DefaultHideDialogMethod);
            msg.DefaultCancelMethodHandler = new VoidMethodHandler(MessageObject.DefaultHideDialogMethod);

            Container.MsgBox.Show(msg, true);
            Container.PressKey();
        }

        /// <summary>
        /// Removes the contact, pops one screen and returns to the screen now on top of the stack,
        /// or to the all-contacts list when the peek gives null.
        /// </summary>
        private void DeleteContactButtonPressed()
        {
            Container.ContAdapter.RemoveContact(contact);
            Container.RemoveLastScreenFromStack();
            string scrID = Container.PeekLastScreenID();
            if (scrID != null)
            {
                Container.Type tp = Container.GetTypeFromScreenID(scrID);
                Container.MoveFromBigScreen(ID, tp, SwitchBigEvent, ChangeToSmallEvent, null);
            }
            else
            {
                Container.MoveFromBigScreen(ID, Container.Type.AllContactsList, SwitchBigEvent, null, null);
            }
        }

        public void PressedSaveButton(AbsButtonItem item)
        {
            PressedSaveButton();
        }

        public override void PressedSaveButton()
        {
            // Passes only the number, not the contact, to the add-name screen, and no switch-big
            // handler.
            Container.MoveFromBigScreen(ID, Container.Type.SmallAddName, null, ChangeToSmallEvent, contact.Number);
            base.PressedSaveButton();
        }

        public override void PressedCallButton()
        {
            CallHelper.StartCall(contact);
            base.PressedCallButton();
        }

        /// <summary>
        /// Returns true when the caller must abort. For id -1 the phone contacts are reloaded and
        /// searched by name and number; a match replaces the field, no match shows a toast. Any
        /// other id returns false at once without a lookup.
        /// </summary>
        private bool LoadContactID()
        {
            // a contact with id -1 is looked up again by name and number
            if (contact.Id == -1)
            {
                Container.ContAdapter.FillContactsFromPhone();
                Contact cnt = Container.ContAdapter.GetContactByNameAndNumber(contact.DisplayName, contact.Number);
                if (cnt != null)
                {
                    contact = cnt;
                }
                else
                {
                    Operations.ShowToast(Engine.Lang.Get("cannot_update_contact"));
                    return true;
                }
            }
            return false;
        }

        protected override void MoveToScreen(Container.Type nextScreenType, object tag)
        {
            // Base navigation requests are forwarded with both of this screen's handlers.
            Container.MoveFromBigScreen(ID, nextScreenType, SwitchBigEvent, ChangeToSmallEvent, tag);
        }

        /// <summary>
        /// Draws header background, name and number, photo, the two fixed buttons, then the base
        /// list; kinScroll must already exist. Name width is 284 base units plus 13 without a
        /// scrollbar. Large fonts move text by (-5,-4), widen it by 5 and drop the number 4
        /// further: without a scrollbar the name lands at header + (3,1) with width 302, the number
        /// at header + (3,43).
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            if (kinScroll.HasScrollbar())
            {
                Engine.Sprites.Draw(spriteBatch, ref txTopShadowScroll, doubleBlockPos, alpha, xMoveCoef);
            }
            else
            {
                Engine.Sprites.Draw(spriteBatch, ref txTopShadow, doubleBlockPos, alpha, xMoveCoef);
            }

            Vector2 addPos = new Vector2(8, 5);
            if (contact != null)
            {
                int addW = 13;
                if (kinScroll.HasScrollbar())
                {
                    addW = 0;
                }

                float width = 284;
                if (Engine.LargeFontActive)
                {
                    addPos -= new Vector2(5, 4);
                    width += 5;
                }

                Engine.Fonts.DrawString(spriteBatch, new FontHelpers.FontParam(FontHelpers.FontHelper.Type.SmallItem, false, false, 0f), contact.DisplayName,
                    doubleBlockPos + addPos, alpha, xMoveCoef, width + addW);

                Vector2 addPos2 = new Vector2(0, 38);
                if (Engine.LargeFontActive)
                {
                    addPos2 += new Vector2(0, 4);
                }

                Engine.Fonts.DrawString(spriteBatch, new FontHelpers.FontParam(FontHelpers.FontHelper.Type.TinyHelperText, false, false, 0f), contact.Number,
                    doubleBlockPos + addPos + addPos2, alpha, xMoveCoef, Engine.GetGrayFontColor(), width + addW);
            }

            DrawPhoto(spriteBatch, alpha, xMoveCoef);

            for (int a = 0; a < callItems.Count; a++)
            {
                callItems[a].Draw(spriteBatch, kinScroll.HasScrollbar(), alpha, xMoveCoef);
            }

            base.Draw(spriteBatch, alpha, xMoveCoef);
        }

        /// <summary>
        /// Builds the rect in base units and scales it to pixels; the fallback path divides back by
        /// the scale before drawing. Corners of 8 base units, scaled, are drawn over both cases.
        /// </summary>
        private void DrawPhoto(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            var rect = GetBasePhotoRect(xMoveCoef);
            if (pressedDownOnPhoto)
            {
                rect = Rect.Get(rect.X, rect.Y + 2, rect.Width, rect.Height);
            }
            rect = Rect.MultiplyBy(rect, Engine.Scale);

            int cornerSize = (int) (8*Engine.Scale);

            if (txFullPhoto != null)
            {
                PhotoHelper.Draw(spriteBatch, ref txFullPhoto, rect, alpha);
            }
            else
            {
                var rectOrig = Rect.MultiplyBy(rect, 1 / Engine.Scale);
                Engine.Sprites.Draw(spriteBatch, ref txWhite, rectOrig, new Rectangle(0, 0, 1, 1),
                    alpha, 0, Engine.GetFavoriteTransparentColor(), false);

                // Source rectangle of the same size as the destination, starting at the texture's
                // origin.
                var rectFinal = Rect.Get(0, 0, rectOrig.Width, rectOrig.Height);
                Engine.Sprites.Draw(spriteBatch, ref txDefaultPhoto, rectOrig, rectFinal, alpha, 0);
            }
            PhotoHelper.DrawBackCorners(spriteBatch, rect, alpha, cornerSize);
        }

        /// <summary>
        /// Photo rect in base units: x from 6 to 314, or to 301 with a scrollbar, shifted 30 per
        /// unit of xMoveCoef; y from 262 plus the scroll offset, 140 tall. E.g. xMoveCoef 0.5
        /// without scrollbar gives x 21 to 329.
        /// </summary>
        private Rectangle GetBasePhotoRect(float xMoveCoef)
        {
            float x1 = 6 + xMoveCoef*30;
            float x2 = 314 + xMoveCoef*30;
            if (kinScroll.HasScrollbar())
            {
                x2 -= 13;
            }
            float y1 = 262 + kinScroll.PlanMovement;
            float y2 = y1 + 140;
            if (y2 <= y1)
            {
                y2 = y1 + 1;
            }

            return Rect.Get(x1, y1, x2 - x1, y2 - y1);
        }

        /// <summary>
        /// Re-resolves the contact by name and number without reloading phone contacts; with no
        /// match the current contact is kept.
        /// </summary>
        public void RefreshContactID()
        {
            Contact cnt = Container.ContAdapter.GetContactByNameAndNumber(contact.DisplayName, contact.Number);
            if (cnt != null)
            {
                contact = cnt;
            }
        }
    }
}
