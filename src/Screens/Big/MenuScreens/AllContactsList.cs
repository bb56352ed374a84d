/*
 * Shows the contacts screen: fixed buttons at the top, a two-column grid of favorite contact
 * photos, then the scrollable list of all contacts. In keypad mode or when Activity1.IS_JAPAN is
 * set, only the add-contact button is used; otherwise dial and last-calls buttons sit above it,
 * and touch, update, position and draw code all repeat that test. LoadNamesBG reloads data on a
 * background worker only when a refresh flag is set, and LoadItemsBG_Completed finishes on the UI
 * thread by sizing photos and starting kinetic scroll. GetPhotoRect is the single grid layout,
 * shared by drawing and touch hit-testing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RalreNor.Screens.Components.ButtonItems;
using Microsoft.Xna.Framework.Content;
using RalreNor.Helpers.FontHelpers;
using System.ComponentModel;
using RalreNor.DataLayer;
using RalreNor.Screens.Small.EditableScreens;

// Android
using Android.Content;
using RalreNor.AndroidHelpers;
using RalreNor.AndroidHelpers.Listeners;
using Android.App;
using Android.Telephony;
using RalreNor.Helpers;
using Debug = System.Diagnostics.Debug;
using RalreNor.Screens.Big.Parts;

namespace RalreNor.Screens.Big.MenuScreens
{
    public class AllContactsList : MenuScreen
    {
        #region Fields

        /// <summary>
        /// Add-contact button; it is the only fixed button handled and drawn in keypad or IS_JAPAN
        /// mode.
        /// </summary>
        private SmallButtonItem item;
        /// <summary>
        /// Dial-a-number button, used only outside keypad and IS_JAPAN mode.
        /// </summary>
        private SmallButtonItem item2;
        /// <summary>
        /// Last-calls button, used only outside keypad and IS_JAPAN mode.
        /// </summary>
        private SmallButtonItem item3;
        /// <summary>
        /// Passed by reference to the TTS helpers, which track in it which fixed button is
        /// currently hovered.
        /// </summary>
        private AbsButtonItem hoverItem;
        /// <summary>
        /// Favorite set on touch press and compared on confirm, so a tap acts only when press and
        /// release land on the same photo. It is cleared after confirm and on deactivate, and
        /// DrawPhoto uses it to show the pressed photo shifted down.
        /// </summary>
        private Contact touchPressedContact;
        /// <summary>
        /// Size of one favorite tile in base (unscaled) units, computed in ActualizePhotoSize from
        /// whether a scrollbar is shown.
        /// </summary>
        private Point photoSize;
        /// <summary>
        /// The textures are static, so every instance of this screen shares the same loaded copies.
        /// </summary>
        private static Texture2D txDefaultPhoto;
        private static Texture2D txBlue;
        private static Texture2D txWhite;
        private GraphicsDevice device;
        private Stopwatch sw;
        /// <summary>
        /// Stored in base units (touch position divided by Engine.Scale), so the tap-versus-scroll
        /// distance test does not depend on screen density.
        /// </summary>
        private Vector2 startBaseTouch = Vector2.Zero;

        #endregion

        #region Constructor

        public AllContactsList(string ID, GraphicsDevice device, string title = "")
            : base(ID, ItemType.Small, title)
        {
            this.device = device;
            this.emptyMessage = Engine.Lang.Get("no_contacts");
            // A first value before favorites are known: 62 in keypad or IS_JAPAN mode, 166
            // otherwise. ActualizePhotoSize replaces it once the grid size is known.
            this.yTopItemIncrement = GetTopItemsHeight() + 2;

            // ItemType.TEXTAREAWITHBUTTON
            this.item2 = new SmallButtonItem(SmallButtonItem.Type.NumericKeypad,
                Engine.Lang.Get("dial_a_number"), "", "", null,
                SmallButtonItem.BackgroundType.Blue);
            // Content and icon presses share one handler, so tapping anywhere on the button opens
            // the dial screen.
            this.item2.ContentPressedEvent += new ButtonItemMethodHandler(PressedDialANumber);
            this.item2.IconPressedEvent += new ButtonItemMethodHandler(PressedDialANumber);

            // ItemType.BUTTON
            this.item3 = new SmallButtonItem(SmallButtonItem.Type.CallList,
                Engine.Lang.Get("last_calls"), "", "", null,
                SmallButtonItem.BackgroundType.Blue);
            this.item3.ContentPressedEvent += new ButtonItemMethodHandler(PressedLastCallsButton);
            this.item3.IconPressedEvent += new ButtonItemMethodHandler(PressedLastCallsButton);

            // Y of 75 is the top of the content area used throughout this screen; Update
            // repositions the buttons every frame from here with the scroll offset.
            Vector2 baseStart = new Vector2(6, 75);
            // ItemType.TEXT
            this.item = new SmallButtonItem(SmallButtonItem.Type.AddContact, Engine.Lang.Get("add_contact_new"),
                "", "", null,
                SmallButtonItem.BackgroundType.Blue);
            this.item.ActualizePosition(baseStart, false, false);
            this.item.ContentPressedEvent += new ButtonItemMethodHandler(PressedAddNewContact);
            this.item.IconPressedEvent += new ButtonItemMethodHandler(PressedAddNewContact);

            SetScreenTitle();
            base.TopButton = TopButtonType.Search;
        }

        #endregion

        #region In/Out

        protected override void OnNavigated(bool firstNavigation)
        {
            SetScreenTitle();

            // The loader runs on every navigation, but LoadNamesBG ends at once unless a contacts
            // or favorites refresh flag is set, so a plain return to this screen reuses the built
            // list.
            InitializeLazyLoadMethods(new DoWorkEventHandler(LoadNamesBG), new RunWorkerCompletedEventHandler(LoadItemsBG_Completed),
                false);

            base.OnNavigated(firstNavigation);

            // When entering the Alla Kontakter screen on Android 6+ devices
            if (PermissionHelper.IsAndroid6AndNewer())
            {
                // On Android 6 and newer the contacts permission is requested after the base
                // navigation logic has run.
                PermissionHelper.RequestContactsPermission();
            }
        }

        private void SetScreenTitle()
        {
            // Keypad or IS_JAPAN mode titles the screen as contacts; other modes title it as call.
            if (Engine.MainScreen == Engine.MainScreenType.Keypad || Activity1.IS_JAPAN)
            {
                base.Title = Engine.Lang.Get("contacts");
            }
            else
            {
                base.Title = Engine.Lang.Get("call");
            }
        }

        /// <summary>
        /// Should be called ONLY when AFTER YOU ADD A NEW CONTACT (and nowhere else)
        /// Refreshes the contact list
        /// </summary>
        public void RefreshContacts()
        {
            // Setting the flag is what makes LoadNamesBG reload the phone contacts instead of
            // returning early.
            Container.ContAdapter.RefreshContacts = true;
            InitializeLazyLoadMethods(new DoWorkEventHandler(LoadNamesBG), new RunWorkerCompletedEventHandler(LoadItemsBG_Completed),
                false);
        }

        #endregion

        #region Content load

        /// <summary>
        /// An useful method where you load each content (texture) that you will use for the screen.
        /// </summary>
        /// <param name="content">The content</param>
        public override void LoadContent(ContentManager content)
        {
            // Kept for RefreshScreenGraphics and for the photo loads done in the background worker
            // and its completion.
            this.content = content;

            // button which changes screen to Detail screen
            this.item.LoadContent();

            this.item2.LoadContent();
            this.item3.LoadContent();

            // load favorite photos
            Container.FavAdapter.LoadContentOfPhotos(content, device);

            // load colorizable textures
            txBlue = Engine.Sprites.LoadAllDPITexture("blue", ref txBlue);
            // A plain texture that DrawPhoto tints with a color, both as the empty-photo
            // background and as the name band.
            txWhite = Engine.Sprites.LoadTexture("white", ref txWhite);

            // Load static common textures
            txDefaultPhoto = Engine.Sprites.LoadTexture("blank_person2", ref txDefaultPhoto, false);            

            base.LoadContent(content); // includes KINETIC SCROLL
        }

        /// <summary>
        /// Only favorite photos and the blue textures are reloaded here. The content check skips
        /// them while LoadContent has not stored a ContentManager yet.
        /// </summary>
        protected override void RefreshScreenGraphics()
        {
            // Device shutdown
            if (content != null)
            {
                // Load favorite photos
                Container.FavAdapter.LoadContentOfPhotos(content, device);

                // Blue textures
                txBlue = Engine.Sprites.LoadAllDPITexture("blue", ref txBlue);                
            }

            base.RefreshScreenGraphics();
        }
        #endregion

        #region Touch

        public override void TouchPressed(Vector2 screenTouchPosition)
        {
            if (Engine.MainScreen == Engine.MainScreenType.Keypad || Activity1.IS_JAPAN)
            {
                // The set of buttons passed to TTS matches the set that ActualizeItemPositions
                // positions and Draw draws in each mode.
                TTS.HandleTouchPressedOnItems(screenTouchPosition, new AbsButtonItem[] { item }, ref hoverItem);
            }
            else
            {
                TTS.HandleTouchPressedOnItems(screenTouchPosition, new AbsButtonItem[] { item, item2, item3 }, ref hoverItem);
            }

            // Only favorite photos are hit-tested here; a touch outside the grid gives null.
            Contact pressedContact = GetPressedContact(screenTouchPosition);
            this.touchPressedContact = pressedContact;

            if (pressedContact != null)
            {
                TTS.TouchPressed(pressedContact.DisplayName, true);
                this.startBaseTouch = screenTouchPosition / Engine.Scale; // important to start inside scrollview (to scroll)
            }
        }

        public override void TouchConfirmed(Vector2 screenTouchPosition)
        {
            if (Engine.MainScreen == Engine.MainScreenType.Keypad || Activity1.IS_JAPAN)
            {
                TTS.HandleTouchConfirmedOnItems(screenTouchPosition, new AbsButtonItem[] { item }, ref hoverItem);
            }
            else
            {
                TTS.HandleTouchConfirmedOnItems(screenTouchPosition, new AbsButtonItem[] { item, item2, item3 }, ref hoverItem);
            }

            Contact pressedContact = GetPressedContact(screenTouchPosition);

            // Both the press and the release must hit the same favorite; a press on one photo
            // released over another does nothing.
            if (pressedContact != null && this.touchPressedContact == pressedContact)
            {
                // Prevents press on list when we want to scroll
                if (Vector2.Distance(this.startBaseTouch, screenTouchPosition / Engine.Scale) < 7 * 2)
                {
                    // The tap counts only if the finger moved less than 14 base units. For
                    // example, a press at y 300 released at y 310 (distance 10) opens or calls;
                    // released at y 320 (distance 20) it is treated as a scroll.
                    // TapOnContact_OpenDetail picks between opening the contact detail and calling
                    // at once.
                    if (Engine.TapOnContact_OpenDetail)
                    {
                        Container.MoveFromBigScreen(this.ID, Container.Type.ContactDetail, SwitchBigEvent,
                            null, pressedContact);
                    }
                    else
                    {
                        CallHelper.StartCall(pressedContact);
                    }

                    // KIN - button has been clicked so deactivate scrolling
                    kinScroll.DeactivateScrolling();
                } 
            }

            // Cleared whether or not the tap counted, so the next press starts without a stale
            // contact.
            this.touchPressedContact = null;

        }
        
        public override void DeactivateButtons()
        {            
            // Clears the hovered button, forgets the pressed favorite, then ends speech feedback.
            TTS.HandleTouchDeactivateButtons(ref hoverItem);

            this.touchPressedContact = null;

            TTS.TouchDeactivated();           
        }


        #endregion

        #region Update logic

        /// <summary>
        /// Button positions are recomputed from the current scroll offset before the TTS update, so
        /// hover checks use where the buttons are on this frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // With kinetic scroll:
            ActualizeItemPositions();

            if (Engine.MainScreen == Engine.MainScreenType.Keypad || Activity1.IS_JAPAN)
            {
                TTS.UpdateItems(new AbsButtonItem[] { item }, gameTime);
            }
            else
            {
                TTS.UpdateItems(new AbsButtonItem[] { item, item2, item3 }, gameTime);
            }

            base.Update(gameTime);
        }

        public override void ResetScreen()
        {
            // kinScroll can still be null before scrolling has been set up, so the reset is
            // skipped then.
            if (kinScroll != null)
            {
                // Set scroll position to top
                kinScroll.Reset();
            }
        }
        #endregion

        #region Item actualization

        /// <summary>
        /// Changes item positions if there is a scrollbar (for keypadding) or not 
        /// </summary>
        private void ActualizeItemPositions()
        {
            // Button stacking moves with the scroll offset. Outside keypad mode each row is 46
            // high with a 6 gap, so the rows start at 75, 127 and 179 plus PlanMovement; with
            // PlanMovement -20 they sit at 55, 107 and 159.
            if (Engine.MainScreen == Engine.MainScreenType.Keypad || Activity1.IS_JAPAN)
            {
                item.ActualizePosition(new Vector2(6, 75 + kinScroll.PlanMovement), this.HasScrollBar(), false);
            }
            else
            {
                item2.ActualizePosition(new Vector2(6, 75 + kinScroll.PlanMovement), this.HasScrollBar(), false);

                item3.ActualizePosition(
                    new Vector2(6, 75 + kinScroll.PlanMovement + 46 + 6),
                    this.HasScrollBar(), false);

                item.ActualizePosition(
                    new Vector2(6, 75 + kinScroll.PlanMovement + 104),
                    this.HasScrollBar(), false);
            }
        }
        #endregion

        #region Background load logic        

        /// <summary>
        /// Loads all data for the screen in a second thread.
        /// </summary>
        private void LoadNamesBG(object sender, DoWorkEventArgs e)
        {
            // With no refresh flag set the worker ends at once without rebuilding tempItems, so
            // the list built by the last load stays in use.
            if (!Container.ContAdapter.RefreshContacts && !Container.FavAdapter.RefreshFavorites)
            {
                contentLoad = false;
                startedLoadingItems = false;
                return; // do not load the screen again
            }

            // While contentLoad is true, Draw skips the favorite grid.
            contentLoad = true; // a few cached items were loaded at the beginning
            this.sw = new Stopwatch();
            sw.Start();

            try
            {
                // Contacts are filled whenever either flag is set, because the favorites steps
                // below match favorites against ContactList.
                Container.ContAdapter.FillContactsFromPhone();

                if (Container.FavAdapter.RefreshFavorites)
                {
                    Container.FavAdapter.LoadFavoritesFromStorage();

                    // Only fill first lists (little memory allocation)
                    Container.FavAdapter.SynchronizeFavoritesWithContacts(Container.ContAdapter.ContactList);

                    // Only call FAV selection if there are no edited favs (for example, user is just leaving Santa Claus screen where new favorites are set)
                    // If the favorites are edited, there is no need to call (and may lead to big performance impact later)
                    if (!Container.FavAdapter.FavContactsEdited)
                    {
                        // Number of favorites to pick from the call list: 4 in keypad or IS_JAPAN
                        // mode, 2 otherwise.
                        int favCount = (Engine.MainScreen == Engine.MainScreenType.Keypad || Activity1.IS_JAPAN) ? 4 : 2;

                        Container.CallAdapter.FillAllLists();

                        Container.FavAdapter.SelectFavoritesFromCallList(Container.ContAdapter.ContactList, 
                            Container.CallAdapter.AllCallsList, favCount);
                    }  

                    Container.FavAdapter.LoadObjectsOfContacts(Container.ContAdapter.ContactList);

                    // Load favorite photos
                    Container.FavAdapter.LoadContentOfPhotos(content, device, true); // foreground use so that photos are sure loaded
                }                                         
            }
            catch (Exception exc)
            {
                // A failure is logged and the list below is still built from whatever ContactList
                // holds at this point.
                ExceptionLogger.LogException(exc, false, true);
            }         
            
            // Locks are taken as tempLock, then LockContactNames; other code holding both should
            // keep this order.
            lock(tempLock)
            {
                lock (Container.ContAdapter.LockContactNames)
                {
                    tempItems = new List<AbsButtonItem>();

                    // Fill list of items with names from phone
                    for (int i = 0; i < Container.ContAdapter.ContactList.Count; i++)
                    {
                        // Each list item keeps its Contact as Tag and the contact detail screen ID
                        // as its target, which ContentPressedItemLogic and IconPressedItemLogic
                        // then act on.
                        Contact c = Container.ContAdapter.ContactList[i];

                        // textarea item - list
                        SmallButtonItem item = new SmallButtonItem(SmallButtonItem.Type.Contact, c.DisplayName,
                            Container.GetID(Container.Type.ContactDetail), Container.GetID(Container.Type.ContactDetail),
                            c, SmallButtonItem.BackgroundType.Blue);
                        tempItems.Add(item);
                    }
                }
            }

        } // LoadNamesBG

        /// <summary>
        /// Finishes loading of the screen after the data has been loaded.
        /// </summary>
        private void LoadItemsBG_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Refreshes screen after loading items
            ((Activity)Game.Activity).RunOnUiThread(() => {
                // The whole completion runs on the Android UI thread, and any exception is logged
                // instead of leaving the callback. showMessage is read before RefreshFavorites is
                // cleared below, so it still reflects whether this load refreshed anything.
                try
                {
                    // Show message if contact list was updated
                    bool showMessage = Container.ContAdapter.RefreshContacts || Container.FavAdapter.RefreshFavorites;

                    // Continue with loading graphics
                    Engine.Game.ResumeGameLoop(); // resume the game after waiting for resume

                    // Calculate size of photos
                    this.ActualizePhotoSize();

                    // Load favorite photos
                    if (Container.FavAdapter.RefreshFavorites)
                    {
                        Container.FavAdapter.LoadContentOfPhotos(content, device);
                        // The flag is cleared only after photos were loaded, so a later navigation
                        // does not reload favorites again.
                        Container.FavAdapter.RefreshFavorites = false;
                    }

                    // Kinetic scroll is initialized after the photo size is known, since the top
                    // offset of the list depends on the grid height.
                    InitializeKinScroll();

                    if (showMessage)
                    {
                        // The base completion runs only when data was actually refreshed.
                        DefaultLoadBG_Completed(sender, e);
                    }
                }
                catch (Exception exc)
                {
                    ExceptionLogger.LogException(exc, false, true);
                }
            });

        }

        #endregion

        #region Kinetic scroll

        /// <summary>
        /// When content height changes a scrollbar may appear or disappear, which changes the photo
        /// width, so the size is recomputed.
        /// </summary>
        protected override void HeightUpdatedFromKinScroll()
        {
            ActualizePhotoSize();

            base.HeightUpdatedFromKinScroll();
        }

        /// <summary>
        /// Without a scrollbar the usable width is 308, so photoSize.X = (308 - 6) / 2 = 151; with
        /// one it is 295, giving 144. The height is (329 - 12) / 3 = 105 either way. The list
        /// offset and category header are then set from the favorite count.
        /// </summary>
        private void ActualizePhotoSize()
        {
        // Actualize photo size
            bool hasScrollBar = false; // screen without scrollbar
            if (kinScroll != null)
            {
                hasScrollBar = (this.kinScroll.ContentHeight > this.kinScroll.ScreenHeight);
            }

            int rightLen = 308;
            if (hasScrollBar)
            {
                rightLen = 308 - 11 - 2;
            }

            int srcHeight = 329;
            this.photoSize.X = (rightLen - 6) / 2;
            this.photoSize.Y = (srcHeight - 12) / 3;

            // CATEGORIES - all contact list, phone contacts
            this.drawCategorized = true;

            lock (itemsLock)
            {
                categories.Clear();
                if (Container.FavAdapter.FavIDs.Count > 0)
                {
                    categories.Add(0, Engine.Lang.Get("all_contacts_small"));

                    // Rows round up for two columns: 3 favorites give 2 rows. Then
                    // totalPhotoHeight = 2 * 105 + 1 * 6 + 27 + 14 = 257, and outside keypad mode
                    // yTopItemIncrement becomes 164 + 257 + 1 = 422.
                    int rowCount = (Container.FavAdapter.FavIDs.Count + 1) / 2;
                    int totalPhotoHeight = rowCount * this.photoSize.Y +
                        (rowCount - 1) * 6 + 27 + 14;

                    // Remove Alla kontakter gap
                    if (tempItems != null && tempItems.Count == 0)
                    {
                        // With favorites but no list items, 35 units of header gap are removed.
                        totalPhotoHeight = totalPhotoHeight - 35;
                    }

                    this.yTopItemIncrement = GetTopItemsHeight() + totalPhotoHeight + 1;

                    if (Engine.LargeFontActive)
                    {
                        // The extra 6 for large fonts matches the same 6 that GetPhotoRect adds to
                        // the grid start.
                        yTopItemIncrement = yTopItemIncrement + 6;
                    }
                }
                else
                {
                    // Without favorites the category header is added only if there are list items,
                    // and the list starts right under the fixed buttons.
                    if (tempItems != null && tempItems.Count > 0)
                    {
                        categories.Add(0, Engine.Lang.Get("all_contacts_small"));
                    }

                    this.yTopItemIncrement = GetTopItemsHeight();
                }
            }
        }
        #endregion


        #region Common methods

        /// <summary>
        /// Height of the fixed button area: 60 when only the add-contact button shows, 164 with all
        /// three.
        /// </summary>
        private int GetTopItemsHeight()
        {
            if (Engine.MainScreen == Engine.MainScreenType.Keypad || Activity1.IS_JAPAN)
            {
                return 60;
            }
            else
            {
                return 164;
            }
        }

        public void PressedAddNewContact(AbsButtonItem item)
        {
            MoveToScreen(Container.Type.SmallAddName, null);
        }

        private void PressedLastCallsButton(AbsButtonItem item)
        {
            MoveToScreen(Container.Type.AllCalls, null);
        }

        private void PressedDialANumber(AbsButtonItem item)
        {
            MoveToScreen(Container.Type.SmallDialNumber, null);
        }

        public override void PressedSearchButton()
        {
            // Unlike the apps screen, the filter result is sent to the separate contacts filter
            // screen rather than back to this one.
            SmallFilterScreen.InputFilterObject ifo = new SmallFilterScreen.InputFilterObject(
                Container.GetID(Container.Type.FilterContacts), Engine.Lang.Get("filter_name"));
            MoveToScreen(Container.Type.SmallFilter, ifo);
        }       

        /// <summary>
        /// Different from default method - sets NextScreenType to Empty to prevent VISIBLE/INVISIBLE automatical
        /// operations.
        /// </summary>
        /// <param name="item">Selected item</param>
        protected override void ContentPressedItemLogic(AbsButtonItem item)
        {
            // The chosen NextScreenType decides what the base press handling does next:
            // ContactDetail opens the detail, Empty stops any screen change after the call was
            // started.
            if (Engine.TapOnContact_OpenDetail)
            {
                // so that PhotoHelper cache extractions work correctly...
                item.NextScreenType = Container.Type.ContactDetail;
            }
            else
            {
                CallHelper.StartCall(item.Tag);
                item.NextScreenType = Container.Type.Empty;
            }
        }

        protected override void IconPressedItemLogic(AbsButtonItem item)
        {
            // An icon press always opens the contact detail, whatever TapOnContact_OpenDetail
            // says.
            item.NextScreenType = Container.Type.ContactDetail;
        }

        protected override void MoveToScreen(Container.Type nextScreenType, object tag)
        {
            // Both the big-screen and small-screen events are passed, so this screen can move to
            // either kind of target.
            Container.MoveFromBigScreen(this.ID, nextScreenType, SwitchBigEvent, ChangeToSmallEvent, tag);
        }

        #endregion

        #region Draw logic   

        public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            // The add-contact button is drawn in every mode; the other two only outside keypad and
            // IS_JAPAN mode.
            this.item.Draw(spriteBatch, this.HasScrollBar(), alpha, xMoveCoef);

            if (!(Engine.MainScreen == Engine.MainScreenType.Keypad || Activity1.IS_JAPAN))
            {
                item2.Draw(spriteBatch, this.HasScrollBar(), alpha, xMoveCoef);
                item3.Draw(spriteBatch, this.HasScrollBar(), alpha, xMoveCoef);
            }

            // DRAW FAVORITE GRID
            if (Container.FavAdapter.FavIDs.Count > 0 && !contentLoad)
            {
                // All contacts label header
                Vector2 labelPosition = new Vector2(6, 75 + GetTopItemsHeight() + Con.CATEGORY_GAP() - Con.CATEGORY_TOP_DECREMENT() + this.kinScroll.PlanMovement);
                // The favorites label is drawn above the grid, at the same scroll offset as the
                // photos.
                DrawLabel(spriteBatch, alpha, xMoveCoef, new FontParam(FontHelper.Type.TinyHelperText, false, false, 0), 0, labelPosition, Engine.Lang.Get("favs_small2"));

                // The same lock as GetPressedContact, so the favorites list is not changed while
                // it is drawn or hit-tested.
                lock (Container.FavAdapter.FavContactsLock)
                {
                    for (int i = 0; i < Container.FavAdapter.FavContacts.Count; i++)
                    {
                        // A null favorite is skipped but keeps its index, so its grid slot stays
                        // empty.
                        if (Container.FavAdapter.FavContacts[i] != null)
                        {
                            float xGridStart, xStart, yStart;
                            // Tiles lying fully above the top bar (bottom edge at or above 75) or
                            // starting at or below the bottom bar (76 from the base height) are
                            // not drawn.
                            Rectangle photoRect = GetPhotoRect(xMoveCoef, i, out xGridStart, out xStart, out yStart);

                            // If contact is not in viewport (top bounds) - don't need to be drawn
                            if ((photoRect.Y + photoRect.Height) / Engine.Scale <= 75)
                            {
                                continue;
                            }
                            // If photo is not in the viewport (bottom bounds) - don't need to be drawn
                            else if (photoRect.Y / Engine.Scale >= Engine.GetBaseHeight() - 76)
                            {
                                continue;
                            }

                            DrawPhoto(spriteBatch, alpha, xMoveCoef, i, photoRect, xStart, yStart, xGridStart);
                        }
                    }
                }
            }

            // Draw kinetic scroll props
            base.Draw(spriteBatch, alpha, xMoveCoef);
        }

        /// <summary>
        /// Draws one favorite tile: photo or placeholder, name band, right-hand shadow and rounded
        /// back corners. A pressed tile is moved 2 base units down, and both the scaled and the
        /// base rectangles follow that shift.
        /// </summary>
        private void DrawPhoto(SpriteBatch spriteBatch, float alpha, float xMoveCoef,
            int i, Rectangle photoRect, float xStart, float yStart, float xBaseStart)
        {
            // If photo is pressed
            float bigDiff = 0;
            if (this.touchPressedContact != null && this.touchPressedContact == Container.FavAdapter.FavContacts[i])
            {
                photoRect = Rect.Get(
                        photoRect.X,
                        photoRect.Y + (2 * Engine.Scale),
                        photoRect.Width,
                        photoRect.Height);
                bigDiff = 2;
            }

            // Height of the name band in base units: 25, or 33 with large fonts.
            float textHeight = 25;

            if (Engine.LargeFontActive)
            {
                textHeight = textHeight + 8;
            }

            Rectangle smallRect = Rect.Get(
                photoRect.X,
                photoRect.Y,
                photoRect.Width, // first two are set to 6
                photoRect.Height - (textHeight * Engine.Scale)); // last two are set to 25
            Rectangle photoBaseRectBaseVersion = Rect.Get(
                xStart,
                yStart + bigDiff,
                photoSize.X,
                photoSize.Y - textHeight); // last two are set to 25
            // Corner size for DrawBackCorners, 8 base units scaled to pixels.
            int distance = (int)(8 * Engine.Scale);

            // A contact without a photo gets a tinted fill and the default person image in the
            // base-unit rectangle above the name band.
            if (Container.FavAdapter.FavContacts[i].Photo != null)
            {
                PhotoHelper.Draw(spriteBatch,
                    ref Container.FavAdapter.FavContacts[i].Photo, smallRect, alpha);
            }
            else
            {
                // Draw this instead of a photo
                Engine.Sprites.Draw(spriteBatch, ref txWhite, photoBaseRectBaseVersion,
                                    new Rectangle(0, 0, 1, 1), alpha, 0f,
                                    Engine.GetFavoriteTransparentColor(), false);

                Rectangle r = Rect.Get(0, 0,
                        photoBaseRectBaseVersion.Width,
                        photoBaseRectBaseVersion.Height);

                Engine.Sprites.Draw(spriteBatch, ref txDefaultPhoto, photoBaseRectBaseVersion,
                                    r, alpha, 0);
            }

            // The name band fills the bottom textHeight of the tile in the accent color.
            Rectangle photoInsideRect = Rect.Get(
                    xStart,
                    yStart + photoSize.Y - textHeight + bigDiff,
                    photoSize.X, // Width
                    textHeight); // height
            
            Engine.Sprites.Draw(spriteBatch, ref txWhite, photoInsideRect,
                                    new Rectangle(0, 0, 4, 4), alpha, 0f,
                                    Engine.GetAccentColor(), false);
            
            Vector2 leftPadding = new Vector2(4, 0);
            // The name is limited to the tile width less 6 units of padding, e.g. 151 - 4 - 2 =
            // 145.
            float textWidth = photoSize.X - leftPadding.X - 2;

            Engine.Fonts.DrawString(spriteBatch, new FontParam(FontHelper.Type.TinyHelperText),
                Container.FavAdapter.FavContacts[i].DisplayName,
                new Vector2(xBaseStart, photoInsideRect.Y) + leftPadding,
                alpha, xMoveCoef, Color.White, textWidth);

            // Draw shadow
            Rectangle res = new Rectangle(
                  photoBaseRectBaseVersion.X + photoBaseRectBaseVersion.Width,
                  photoBaseRectBaseVersion.Y,
                  6,
                  photoRect.Height);
            // A 6-unit background strip right of the tile acts as its shadow.
            Container.DrawBackroundOnRectangle(spriteBatch, res, alpha, xMoveCoef, false);

            // Do background cropping
            PhotoHelper.DrawBackCorners(spriteBatch, photoRect, alpha, distance);
        }

        /// <summary>
        /// Gets final, displayed photo's position and size
        /// </summary>
        /// <param name="xBaseStart">xStart of base (non-scaled) photo</param>
        /// <param name="xStart">Scaled start of base! photo - used for drawing of photo's content</param>
        /// <param name="yStart">Scaled start of base! photo - used for drawing of photo's content</param>
        private Rectangle GetPhotoRect(float xMoveCoef, int i,
            out float xBaseStart, out float xStart, out float yStart)
        {
            // Index i maps to column i % 2 and row i / 2. For i = 3 with a 151 by 105 tile outside
            // keypad mode: xBaseStart = 6 + 157 = 163 and yStart = 75 + 111 + PlanMovement + 164 +
            // 27 = 377 + PlanMovement, all then scaled by Engine.Scale.
            xBaseStart = (6 + (i % 2) * (6 + photoSize.X)); // position inside grid
            // The horizontal shift of the screen animation; hit-testing passes 0 so touches use
            // the resting position.
            xStart = xBaseStart + xMoveCoef * 30; // with bounce
            yStart = 75 + (i / 2) * (6 + photoSize.Y) + this.kinScroll.PlanMovement;
            yStart = yStart + GetTopItemsHeight() + 27;
            if (Engine.LargeFontActive)
            {
                yStart = yStart + 6;
            }

            Rectangle photo = Rect.MultiplyBy(Rect.Get(xStart, yStart, photoSize.X, photoSize.Y), Engine.Scale);

            return photo;
        }

        #endregion

        #region Touch methods

        /// <summary>
        /// Returns pressed contact provided pressed position. If contact was no pressed,
        /// returns null.
        /// </summary>
        /// <param name="touchPos">Touch's position</param>
        /// <returns>Pressed contact</returns>
        private Contact GetPressedContact(Vector2 touchPos)
        {
            // Touch positions are in screen pixels and are compared with the scaled tile
            // rectangle; the first favorite whose tile contains the point is returned.
            lock (Container.FavAdapter.FavContactsLock)
            {
                for (int i = 0; i < Container.FavAdapter.FavContacts.Count; i++)
                {
                    if (Container.FavAdapter.FavContacts[i] != null)
                    {
                        // Is not outside of faver bounds
                        int top = 75;
                        int bot = Engine.GetBaseHeight() - 76;
                        // Touches over the top or bottom bars never pick a photo, even when a tile
                        // scrolled under them.
                        if (touchPos.Y / Engine.Scale >= top && touchPos.Y / Engine.Scale <= bot)
                        {
                            float xBaseStart, xStart, yStart;
                            Rectangle photoRect = GetPhotoRect(0, i, out xBaseStart, out xStart, out yStart);
                            
                            if (photoRect.Contains((int)touchPos.X, (int)touchPos.Y))
                            {
                                return Container.FavAdapter.FavContacts[i];
                            }
                        }
                    }
                }
            }

            return null;
        }
        #endregion

        #region Events

        public override event SwitchBigHandler SwitchBigEvent;
        public override event ChangeToSmallHandler ChangeToSmallEvent;

        #endregion

        #region Events remembering

        public override SwitchBigHandler RememberedSwitchBigHandler
        { get; set; }
        public override ChangeToSmallHandler RememberedChangeToSmallHandler
        { get; set; }

        #endregion
    }
}
