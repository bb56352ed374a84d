/*
 * A base screen that shows a vertical list of button items: fixed-height rows with optional
 * category gaps, helper text above, optional pinned bottom buttons and kinetic scrolling.
 * Initialize lays out the rows and builds a KineticScroll sized from the items. Each Update merges
 * any lazily loaded items, advances the scroll, lays the rows out again at the new offset and
 * updates them. Draw paints helper text, items or the empty or loading text, then covers the 75 px
 * header and the right strip, and draws the scrollbar. Touch input is scaled to base coordinates;
 * a press hovers an item, and the release of the same touch clicks it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using RalreNor.Helpers;
using RalreNor.Helpers.FontHelpers;
using RalreNor.Screens.Components;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.AndroidHelpers;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.AndroidHelpers.Receivers;

namespace RalreNor.Screens.Big.MenuScreens
{
    public partial class MenuScreen : Screen
    {
        /// <summary>
        /// Chooses the row height: Small gives 46, Big gives 61 (the default) and Double gives 77,
        /// each plus a 6 px gap.
        /// </summary>
        public enum ItemType { Small, Big, Double }

        private ItemType itemType = ItemType.Big;
        /// <summary>
        /// Row height without the gap; Initialize sets yIncr to this plus 6.
        /// </summary>
        private float itemHeight = 61f;
        private Scrollbar scrollbar = new Scrollbar();

        /// <summary>
        /// The live list; layout, drawing, touch clicks and merging use it under itemsLock.
        /// </summary>
        protected volatile List<AbsButtonItem> items = new List<AbsButtonItem>();
        protected object itemsLock = new object();
        public bool RefreshMenuItems = true;

        /// <summary>
        /// Wrapped lines from TokenizeHelperString, drawn above the first item and scrolled with
        /// it.
        /// </summary>
        protected List<string> helperLines = new List<string>();
        /// <summary>
        /// Shown centred when the list is empty and no load is in progress.
        /// </summary>
        protected string emptyMessage = "";

        /// <summary>
        /// A key is the index of the item that gets a label and an extra CATEGORY_GAP above it; a
        /// null value keeps the gap but draws no label. Key 0 also shifts the whole list up by
        /// CATEGORY_TOP_DECREMENT.
        /// </summary>
        protected Dictionary<int, string> categories = new Dictionary<int, string>();

        /// <summary>
        /// Pinned buttons stacked above the footer; they are drawn and laid out only when
        /// drawBottomItems is true.
        /// </summary>
        protected List<SmallButtonItem> bottomItems = new List<SmallButtonItem>();

        /// <summary>
        /// Created in InitializeKinScrollByItems; Update and Draw use it without a null check, so
        /// it must exist before the first frame.
        /// </summary>
        protected KineticScroll kinScroll;


        /// <summary>
        /// Sets the row height from itemType; the main menu also gets its category labels by
        /// edition.
        /// </summary>
        public MenuScreen(string ID, ItemType itemType, string title = "")
            : base(ID, title)
        {
            this.itemType = itemType;
            if (itemType == MenuScreen.ItemType.Small) { itemHeight = 46; }
            else if (itemType == MenuScreen.ItemType.Double) { itemHeight = 77; }

            if (ID == Container.GetID(Container.Type.MainMenu))
            {
                drawCategorized = true;
                categories.Clear();
                categories = new Dictionary<int, string>();

                // add categories
                if (Engine.AppCurrentState == Engine.AppEditionType.Silver)
                {
                    categories.Add(3, Engine.Lang.Get("other"));
                    categories.Add(5, Engine.Lang.Get("features"));
                }
                else
                {
                    categories.Add(3, Engine.Lang.Get("features"));
                    // Label positions are item indexes, so an optional flashlight item or the
                    // prototype build moves the "other" label down by one. For example, a device
                    // with a flash on the prototype build puts it before item 8.
                    int victoryCategoryOrder = AndroidHelpers.AndroidPhoneUtils.HasCameraFlash() ? 7 : 6;
                    if (Activity1.IS_TALTETRO_PROTOTYPE)
                    {
                        victoryCategoryOrder++;
                    }
                    categories.Add(victoryCategoryOrder, Engine.Lang.Get("other"));
                }
            }
        }

        protected int yTopItemIncrement = 0;
        protected int yBottomItemIncrement = 0;
        protected bool drawCategorized = false;

        protected bool drawBottomItems = false;
        private float yBottomItemsDecr = 0;
        /// <summary>
        /// Stacks the bottom buttons up from the footer at a 52 px step (46 high plus a 6 px gap).
        /// For example, with 2 buttons the block is 2*46+6=98 high, the first sits at
        /// baseHeight-76-98 and the second 52 px lower, and yBottomItemsDecr becomes 98+14=112.
        /// </summary>
        protected void ActualizeSmallBottomItems()
        {
            if (!drawBottomItems) { return; }

            int c = bottomItems.Count;
            float yPos = Engine.GetBaseHeight() - 76 - (c * 46 + (c - 1) * 6);

            float yIncr = 52;
            for (int i = 0; i < bottomItems.Count; i++)
            {
                bottomItems[i].ActualizePosition(new Vector2(6, yPos + i * yIncr), false, false);
            }

            // is used because of 14 * draw cover
            yBottomItemsDecr = c * 46 + (c - 1) * 6 + 14;
            (Game.Activity as Android.App.Activity).RunOnUiThread(() =>
            {
                foreach (SmallButtonItem b in bottomItems)
                {
                    b.LoadContent();
                }
            });
        }

        /// <summary>
        /// The item highlighted by the current press; it is deselected on release or when a drag
        /// begins.
        /// </summary>
        private AbsButtonItem hoverItem = null;

        /// <summary>
        /// Rebuilds the scroller on every arrival, so its height matches the current items. The
        /// orientation sensor runs only on the messages list when rotation is allowed; leaving the
        /// screen or pausing stops it.
        /// </summary>
        protected override void OnNavigated(bool firstNavigation)
        {
            InitializeKinScrollByItems();
            if (ID == Container.GetID(Container.Type.MessagesList) && Engine.AllowScreenRotation)
            {
                Activity1.OrientListener.StartSensorReading();
            }
            base.OnNavigated(firstNavigation);
        }

        public override void OnNavigated_Finished(string oldAnimID)
        {
            if (ID == Container.GetID(Container.Type.MessagesList))
            {
                // kitkat sms dialog info - needs to be placed after finish to avoid screen unpress
                if ((int)Android.OS.Build.VERSION.SdkInt >= 19)
                {
                    // Shows the dialog only on API 19 or newer, when a default SMS app exists, is
                    // not this package and the "don't show again" key has not been saved.
                    string defSMSApp = Android.Provider.Telephony.Sms.GetDefaultSmsPackage(Game.Activity as Android.Content.Context);
                    if (defSMSApp != null)
                    {
                        if (defSMSApp != (Game.Activity as Android.Content.Context).PackageName)
                        {
                            if (string.IsNullOrEmpty(Helpers.IsoStorage.Load("HandleKitKatSMSDialog_dontshownagain")))
                            {
                                SMSHelper.ShowForceKitKatSMSDialog(true);
                            }
                        }
                    }
                }

                // it is said in kitkat sms dialog info that we should ask for sms permission upon entering sms screen
                if (AndroidHelpers.PermissionHelper.IsAndroid6AndNewer())
                {
                    AndroidHelpers.PermissionHelper.RequestSMSPermission();
                }
            }
            base.OnNavigated_Finished(oldAnimID);
        }

        public override void OnNavigatedFrom_Started()
        {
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
            // On resume the sensor restarts only when a big screen is shown and the selected one
            // is the messages list.
            if (Container.anim.State == Animator.StateType.BigScreen)
            {
                if (Container.SelectedBig.ID == Container.GetID(Container.Type.MessagesList) && Engine.AllowScreenRotation)
                {
                    Activity1.OrientListener.StartSensorReading();
                }
            }
            base.OnResume();
        }

        /// <summary>
        /// Adds an item
        /// </summary>
        /// <param name="item">item to be added</param>
        public void AddItem(AbsButtonItem item)
        {
            items.Add(item);
        }

        public void ClearItems()
        {
            items.Clear();
        }

        /// <summary>
        /// Sets the row pitch, lays rows out at 75 + yTopItemIncrement with no scroll offset,
        /// resets every item's handlers to this screen's own, then rebuilds the scroller. yIncr
        /// must be set before any ActualizePosition call.
        /// </summary>
        public override void Initialize()
        {
            yIncr = itemHeight + 6;
            lock (itemsLock)
            {
                if (items != null)
                {
                    // calculates position of buttons
                    ActualizePosition(75 + yTopItemIncrement);
                    ActualizeEvents(items);
                }
            }
            InitializeKinScrollByItems();
        }

        /// <summary>
        /// Content height is n*itemHeight + (n-1)*6 plus the top increment, the category gaps and
        /// yBottomItemIncrement, minus the top decrement when key 0 exists. The viewport is
        /// baseHeight-151 minus the bottom block. For example, 10 Big rows with nothing else give
        /// 610+54=664, and 663 is passed. The previous plan movement is carried over so a rebuild
        /// keeps the scroll position.
        /// </summary>
        protected void InitializeKinScrollByItems()
        {
            lock (itemsLock)
            {
                if (items != null)
                {
                    float itemHieghtDecrement = categories.Count * Con.CATEGORY_GAP() + yBottomItemIncrement;

                    // calculates heights used by kinetic scroll
                    float tmpHeight = items.Count * itemHeight + (items.Count - 1) * 6 + yTopItemIncrement + itemHieghtDecrement;
                    float baseScreenHeight = Engine.GetBaseHeight() - 76 - 75;

                    if (drawCategorized)
                    {
                        if (categories.ContainsKey(0))
                        {
                            tmpHeight -= Con.CATEGORY_TOP_DECREMENT();
                        }
                    }

                    if (drawBottomItems)
                    {
                        int c = bottomItems.Count;
                        baseScreenHeight -= (c * 46 + (c - 1) * 6 + 14);
                    }

                    float lastPlanMovement = 0f;
                    if (kinScroll != null)
                    {
                        lastPlanMovement = kinScroll.PlanMovement;
                    }

                    kinScroll = new KineticScroll(baseScreenHeight, (tmpHeight - 1));
                    kinScroll.SetPlanMovement(lastPlanMovement);

                    if (kinScroll.TouchMovedEvent == null)
                    {
                        kinScroll.TouchMovedEvent += new VoidMethodHandler(TouchMovedFromKinScroll);
                    }
                    if (kinScroll.HeightUpdatedEvent == null)
                    {
                        kinScroll.HeightUpdatedEvent += new VoidMethodHandler(HeightUpdatedFromKinScroll);
                    }
                }
            }
        }

        /// <summary>
        /// False until the scroller exists.
        /// </summary>
        public bool HasScrollBar()
        {
            return ((kinScroll != null) && (kinScroll.HasScrollbar()));
        }

        /// <summary>
        /// Reserves room for the helper text: for example, 3 lines give 3*HELPER_LINE_HEIGHT+5. It
        /// must run after TokenizeHelperString has filled helperLines.
        /// </summary>
        protected void InitializeHelperLines()
        {
            yTopItemIncrement = (int)(helperLines.Count * Con.HELPER_LINE_HEIGHT()) + 6 - 1;
        }

        /// <summary>
        /// Distance between row tops, itemHeight + 6; it stays 0 until Initialize runs.
        /// </summary>
        float yIncr;

        /// <summary>
        /// Parses helper string into tokens which then adds to other tokens
        /// </summary>
        /// <param name="helperStr">helper string with message</param>
        protected void TokenizeHelperString(string helperStr)
        {
            if (!string.IsNullOrEmpty(helperStr))
            {
                MessageParser p = new MessageParser();
                int maxWidth = 308;
                int scrollbarDecrement = 9; // scrollbar + its decrements
                maxWidth = maxWidth - scrollbarDecrement;
                p.TokenizeMessage(helperStr, new FontParam(FontHelper.Type.TinyHelperText, false, false), maxWidth);
                helperLines.AddRange(p.Tokens);
            }
        }
        /// <summary>
        /// Row i goes at x 6, y = yPos + i*yIncr, plus one CATEGORY_GAP for each category key at or
        /// before i. For example, with yIncr 67, keys {3,5} and yPos 75, rows 0 to 2 sit at 75, 142
        /// and 209, row 3 sits at 276+gap and row 5 at 410+2*gap.
        /// </summary>
        protected void ActualizePosition(float yPos)
        {
            lock (itemsLock)
            {
                if (drawCategorized)
                {
                    int c = 0;
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (categories.ContainsKey(i))
                        {
                            c++;
                        }
                        float _yPos = yPos + i * yIncr + c * Con.CATEGORY_GAP();
                        items[i].ActualizePosition(new Vector2(6, _yPos), HasScrollBar(), false);
                    }
                    // Key 0 adds a gap to every row, so every row is pulled back up by
                    // CATEGORY_TOP_DECREMENT.
                    if (categories.ContainsKey(0))
                    {
                        for (int i = 0; i < items.Count; i++)
                        {
                            items[i].ActualizePosition(items[i].GetPosition() - new Vector2(0, Con.CATEGORY_TOP_DECREMENT()), HasScrollBar(), false);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        float _yPos = yPos + i * yIncr;
                        items[i].ActualizePosition(new Vector2(6, _yPos), HasScrollBar(), false);
                    }
                }
            }
        }

        protected ContentManager content;
        /// <summary>
        /// Loads the items, the scrollbar, the bottom buttons and, on filterable screens, the
        /// cancel button, which InitializeFilterMechanism must have created.
        /// </summary>
        public override void LoadContent(ContentManager content)
        {
            this.content = content;
            lock (itemsLock)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].LoadContent();
                }
            }
            scrollbar.LoadContent();
            foreach (SmallButtonItem b in bottomItems)
            {
                b.LoadContent();
            }

            if (CanBeFiltered)
            {
                Filter_LoadContent(content);
            }
        }

        public void LoadCachedTextures()
        {
            lock (itemsLock)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].LoadCachedTextures();
                }
            }
            scrollbar.LoadCachedTextures();
        }

        /// <summary>
        /// Only the scroll state is reset; other menu screens call this before navigating here.
        /// </summary>
        public override void ResetScreen()
        {
            if (kinScroll != null)
            {
                kinScroll.Reset();
            }
        }

        /// <summary>
        /// Id of the touch that pressed inside the list, not on the scrollbar. Only that touch's
        /// release can click, and its moves keep scrolling even outside the list area.
        /// </summary>
        private int? activeTouchId = null;

        public override void HandleTouch(List<TouchLocation> tc)
        {
            HandleKineticMovement(tc);
            if (CanBeFiltered)
            {
                Filter_HandleTouch(tc);
            }
        }

        /// <summary>
        /// Each touch is divided by Engine.Scale into base coordinates. The list area runs from y
        /// 75 to baseHeight-76, minus the bottom block. A press there drags the scrollbar or starts
        /// a kinetic drag with hover and a spoken title; a release anywhere ends the drag and may
        /// click.
        /// </summary>
        private void HandleKineticMovement(List<TouchLocation> tc)
        {
            foreach (TouchLocation t in tc)
            {
                TouchLocation tTmp = new TouchLocation(t.Id, t.State, t.Position / Engine.Scale);

                int yMin = 75;
                int yMax = Engine.GetBaseHeight() - 76;
                if (drawBottomItems)
                {
                    yMax -= (int)yBottomItemsDecr;
                }

                if (tTmp.Position.Y >= yMin && tTmp.Position.Y <= yMax)
                {
                    if (t.State == TouchLocationState.Pressed)
                    {
                        Vector2 scrollPos;
                        float scrollHeight;
                        scrollbar.GetScrollPosition(out scrollPos, out scrollHeight);
                        // A scrollbar press leaves activeTouchId null, so releasing it never
                        // clicks an item.
                        if (scrollbar.TestPosition(HasScrollBar(), tTmp, scrollPos, scrollHeight))
                        {
                            kinScroll.ScrollbarPressed(tTmp, scrollPos, scrollHeight, yMin, yMax);
                        }
                        else
                        {
                            for (int i = 0; i < items.Count; i++)
                            {
                                if (items[i].Collides(t.Position))
                                {
                                    if (hoverItem != null)
                                    {
                                        hoverItem.HoverTouchDeselect();
                                    }

                                    hoverItem = items[i];
                                    items[i].HoverTouchStart();
                                    // Speaks "Title" alone, or "Title, SmallTitle" when a small
                                    // title is set.
                                    if (items[i].SmallTitle == "")
                                    {
                                        TTS.TouchPressed(items[i].Title, true);
                                    }
                                    else
                                    {
                                        TTS.TouchPressed(items[i].Title + ", " + items[i].SmallTitle, true);
                                    }
                                }
                            }

                            kinScroll.TouchPressed(tTmp);
                            activeTouchId = t.Id;
                        }
                    }
                    else if (t.State == TouchLocationState.Moved)
                    {
                        kinScroll.TouchMoved(tTmp);
                    }
                }
                else
                {
                    // A finger that left the list area keeps scrolling only if it is the touch
                    // that started the drag.
                    if (activeTouchId != null && activeTouchId.Value == tTmp.Id && t.State == TouchLocationState.Moved)
                    {
                        kinScroll.TouchMoved(tTmp);
                    }
                }

                if (t.State == TouchLocationState.Released)
                {
                    // The scroller decides whether the release counts as a tap; a click also needs
                    // the same touch id and TTS confirmation.
                    bool onClick = kinScroll.TouchReleased(tTmp);
                    if (onClick && activeTouchId != null && activeTouchId.Value == tTmp.Id)
                    {
                        lock (itemsLock)
                        {
                            if (TTS.WasTouchConfirmed())
                            {
                                for (int i = 0; i < items.Count; i++)
                                {
                                    // Every item receives the release position; ClickedOnItem runs
                                    // after them as a hook for subclasses.
                                    items[i].TouchPressed(t.Position);
                                }
                                ClickedOnItem(t);
                            }
                        }
                    }
                    // Hover and the stored id are cleared on every release, clicked or not.
                    ReleaseHover();
                    activeTouchId = null;
                }
            }
        }

        private void ReleaseHover()
        {
            if (hoverItem != null)
            {
                hoverItem.HoverTouchDeselect();
            }
            TTS.TouchDeactivated();
        }

        /// <summary>
        /// Called when scrollbar is manipulated by finger (not by physics) 
        /// for example child class can deselect buttons if controll is changed from pressing on items to pressing on scroller
        /// </summary>
        private void TouchMovedFromKinScroll()
        {
            if (HasScrollBar() && kinScroll.IsDragging())
            {
                ReleaseHover();
            }
        }

        /// Called everytime the physics update height and recalc positions of helper and item positions
        protected virtual void HeightUpdatedFromKinScroll()
        {
        }

        /// <summary>
        /// Empty hook that subclasses override to react to a confirmed tap in the list.
        /// </summary>
        protected virtual void ClickedOnItem(TouchLocation t)
        {
        }

        public override void PressedSettingsButton()
        {
        }

        /// <summary>
        /// Flips a SmallButtonItem between Checked and UnChecked; any other ItemType becomes
        /// Checked. Other item classes fail the cast.
        /// </summary>
        protected void CheckItem(AbsButtonItem item)
        {
            SmallButtonItem b = (SmallButtonItem)item;
            if (b.ItemType == SmallButtonItem.Type.Checked)
            {
                b.ItemType = SmallButtonItem.Type.UnChecked;
            }
            else
            {
                b.ItemType = SmallButtonItem.Type.Checked;
            }
            Container.PressKey();
        }

        protected virtual void PreUpdate(GameTime gameTime)
        {
        }
        /// <summary>
        /// Order matters: merging first lets new items be placed and updated in the same frame, and
        /// the scroll physics advance by elapsed milliseconds before rows are placed at the new
        /// offset.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            PreUpdate(gameTime);

            if (contentLoad)
            {
                LazyLoadMenuItems();
            }

            kinScroll.Update((float)gameTime.ElapsedGameTime.TotalMilliseconds);

            if (!drawBottomItems)
            {
                scrollbar.SetParameters(kinScroll);
            }
            else
            {
                // With bottom buttons the scrollbar track runs at x 307 from 75 down to 5 px above
                // the bottom block, not over the full list height.
                float bottomGap = 307;
                Vector2 pos1 = new Vector2(bottomGap, 75);
                Vector2 pos2 = new Vector2(bottomGap, Engine.GetBaseHeight() - 76 - yBottomItemsDecr - 5);

                scrollbar.SetParameters(kinScroll, pos1, pos2, false);
            }

            lock (itemsLock)
            {
                if (items != null)
                {
                    ActualizePosition(75f + kinScroll.PlanMovement + yTopItemIncrement);

                    for (int i = 0; i < items.Count; i++)
                    {
                        items[i].Update(gameTime);
                    }
                }
            }

            if (CanBeFiltered)
            {
                ActualizeFilterItemPosition();
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            FontParam tinyFontParam = new FontParam(FontHelper.Type.TinyHelperText, false, false);
            // Helper lines are offset by the scroll plan movement, so they scroll with the items.
            Vector2 pozAdjust = new Vector2(1f, 75f + kinScroll.PlanMovement);
            
            // small helper text
            lock (itemsLock)
            {
                float helperMaxWidth = 313;
                if (HasScrollBar())
                {
                    helperMaxWidth -= 13;
                }

                for (int i = 0; i < helperLines.Count; i++)
                {
                    Vector2 pozLine = new Vector2(6f, i * Con.HELPER_LINE_HEIGHT());
                    Engine.Fonts.DrawString(spriteBatch, tinyFontParam, helperLines[i], pozLine + pozAdjust, alpha, xMoveCoef, Engine.GetGrayFontColor(), helperMaxWidth);
                }
            }

            //filter
            if (CanBeFiltered)
            {
                Filter_Draw(spriteBatch, alpha, xMoveCoef);
            }

            lock (itemsLock)
            {
                // empty message, for example no messages
                if (items != null && items.Count == 0)
                {
                    if (drawCategorized)
                    {
                        if (categories.ContainsKey(0))
                        {
                            if (categories[0] != null)
                            {
                                // custom category for example filter
                                Vector2 pos = new Vector2(6 , 75 + yTopItemIncrement + Con.CATEGORY_GAP() - Con.CATEGORY_TOP_DECREMENT());
                                DrawCategoryLabel(spriteBatch, alpha, xMoveCoef, tinyFontParam, 0, pos);
                            }
                        }
                    }
                }

                if (items != null && items.Count > 0)
                {
                    // If any title at the large font reaches the first item's crop width, every
                    // ButtonItem switches to the smaller font, so all rows stay the same size.
                    if (items[0] is ButtonItem)
                    {
                        bool drawSmallerFont = false;
                        float maxWidth = ((ButtonItem)items[0]).GetBaseCropWidth(HasScrollBar());
                        for (int i = 0; i < items.Count; i++)
                        {
                            FontParam largeFontParam = new FontParam(FontHelper.Type.LargeItem, false, false);
                            Vector2 size = Engine.Fonts.GetBaseStringSize(largeFontParam, items[i].Title);
                            if (size.X >= maxWidth)
                            {
                                drawSmallerFont = true;
                                break;
                            }
                        }
                        for (int i = 0; i < items.Count; i++)
                        {
                            ((ButtonItem)items[i]).DrawSmallerFont = drawSmallerFont;
                        }
                    }

                    for (int i = 0; i < items.Count; i++)
                    {
                        items[i].Draw(spriteBatch, HasScrollBar(), alpha, xMoveCoef);
                        if(drawCategorized)
                        {
                            if (categories.ContainsKey(i))
                            {
                                if (categories[i] != null)
                                {
                                    Vector2 pos = items[i].GetPosition();
                                    DrawCategoryLabel(spriteBatch, alpha, xMoveCoef, tinyFontParam, i, pos);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Centred at x 160, 40 px below the list top. On a filterable categorized
                    // screen it moves one helper line lower to clear the count label, and 4 px
                    // lower with a large font.
                    Vector2 prosPos = new Vector2(160f, 115f + yTopItemIncrement);

                    if (CanBeFiltered)
                    {
                        if (drawCategorized)
                        {
                            if (categories.Count > 0)
                            {
                                prosPos += new Vector2(0, Con.HELPER_LINE_HEIGHT());
                            }
                        }
                    }

                    if (Engine.LargeFontActive)
                    {
                        prosPos.Y += 4;
                    }

                    // Any of the three load flags shows "loading..."; otherwise the empty message
                    // is drawn, wrapped at 308 px.
                    if (startedLoadingItems || waitingToStartLoad || loadingFilterItems)
                    {
                        string loadingText = Engine.Lang.Get("loading");
                        Engine.Fonts.DrawStringCenter(spriteBatch, new FontParam(FontHelper.Type.SmallItem, false, false), loadingText + "...", prosPos, alpha, xMoveCoef, Engine.GetGrayFontColor());
                    }
                    else
                    {
                        Engine.Fonts.DrawMultilineStringCenter(spriteBatch, tinyFontParam, emptyMessage, prosPos, alpha, xMoveCoef, Engine.GetGrayFontColor(), 308);
                    }
                }
            }

            // Drawn after the items, so rows scrolled above the list are hidden under the header
            // area.
            Container.DrawBackroundOnRectangle(spriteBatch, new Rectangle(0, 0, 320, 75), alpha, 0f, false);

            if (drawBottomItems)
            {
                int c = bottomItems.Count;
                int cvY = Engine.GetBaseHeight() - 76 - (c * 46 + (c - 1) * 6) - 14 + 1;
                KeyPad.DrawBottomBackgroundFromYPos(spriteBatch, cvY);

                foreach (SmallButtonItem s in bottomItems)
                {
                    s.Draw(spriteBatch, false, alpha, xMoveCoef);
                }
            }

            // manage position of black background used with vertical bar
            float xMove = -(int)(xMoveCoef * 30);
            float xWidth = 5 + 13 + 1 + xMove;

            if (!HasScrollBar())
            {
                xWidth = 5 + 1 + xMove;
            }

            Vector2 trVector = new Vector2(320 - xWidth, 75);
            Rectangle rectBg = Rect.Get(trVector.X, trVector.Y, xWidth, Engine.GetBaseHeight() - 75 - 76);
            if (drawBottomItems)
            {
                rectBg.Height -= (int)yBottomItemsDecr;
            }

            float alphaBg = 1f;
            if (xMoveCoef == 0)
            {
                alphaBg = alpha; // because when animating, it changes
            }
            
            Container.DrawBackroundOnRectangle(spriteBatch, rectBg, alphaBg, 0f, false);

            if (HasScrollBar())
            {
                scrollbar.Draw(spriteBatch, kinScroll.ScrollPressed, alpha, xMoveCoef);
            }
        }

        /// <summary>
        /// On a filterable screen with an active filter, key 0 shows the result count instead of
        /// the category text.
        /// </summary>
        private void DrawCategoryLabel(SpriteBatch spriteBatch, float alpha, float xMoveCoef, FontParam tinyFontParam, int i, Vector2 pos)
        {
            if (i == 0 && CanBeFiltered && Filter != "")
            {
                DrawFilterLabel(spriteBatch, alpha, xMoveCoef, tinyFontParam, i, pos);
            }
            else
            {
                DrawLabel(spriteBatch, alpha, xMoveCoef, tinyFontParam, i, pos, categories[i]);
            }
        }

        /// <summary>
        /// Drawn 28 px above and 1 px left of the item, or 6 px higher with a large font. The width
        /// limit is 320 - x - 1, for example 313 at x 6, less 13 with a scrollbar.
        /// </summary>
        protected void DrawLabel(SpriteBatch spriteBatch, float alpha, float xMoveCoef, FontParam tinyFontParam, int i, Vector2 pos, string text)
        {
            if (Engine.LargeFontActive)
            {
                pos -= new Vector2(0, 6);
            }
            float maxWidth = 320 - pos.X - 6 - 1 + 6;
            if (HasScrollBar())
            {
                maxWidth -= 13;
            }
            Engine.Fonts.DrawString(spriteBatch, tinyFontParam, text, pos - new Vector2(1, 28), alpha, xMoveCoef, Engine.GetGrayFontColor(), maxWidth);
        }
    }
}
