/*
 * Loads menu items on a BackgroundWorker and merges them into the live list, manages the optional
 * search filter with its cancel button, and routes item presses to screen changes, the upgrade
 * screen or system apps. InitializeLazyLoadMethods starts a worker, and its completion handler
 * sets contentLoad. The next Update then calls LazyLoadMenuItems, which copies tempItems into
 * items while holding itemsLock and then tempLock. A press on an item runs the virtual
 * *PressedItemLogic hook first and NavigateToNextScreen second, so system apps and edition gates
 * can act before any navigation.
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
using RalreNor.AndroidHelpers.Receivers;
using System.ComponentModel;
using RalreNor.AndroidHelpers;
using RalreNor.AndroidHelpers.Listeners;
using Android.Content;
using Android.Util;
using Android.Provider;
using Android.OS;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;

namespace RalreNor.Screens.Big.MenuScreens
{
    public partial class MenuScreen : Screen
    {
        /// <summary>
        /// Guards tempItems. LazyLoadMenuItems takes it inside itemsLock, so any code holding both
        /// locks must take them in that same order.
        /// </summary>
        protected object tempLock = new object();
        /// <summary>
        /// Set by DefaultLoadBG_Completed when the worker finishes. Update polls it and runs
        /// LazyLoadMenuItems, which clears it again.
        /// </summary>
        protected volatile bool contentLoad = false;

        /// <summary>
        /// Source list that SyncMenuItems merges into items; while it is null, LazyLoadMenuItems
        /// has nothing to merge.
        /// </summary>
        protected volatile List<AbsButtonItem> tempItems = null;
        /// <summary>
        /// Stays true from the start of a worker until its result is merged, so
        /// InitializeLazyLoadMethods ignores calls made in that window; Draw also shows the loading
        /// text while it is set and the list is empty.
        /// </summary>
        protected volatile bool startedLoadingItems = false;
        /// <summary>
        /// Cleared whenever a worker starts; while true, Draw shows the loading text in place of
        /// the empty message.
        /// </summary>
        protected volatile bool waitingToStartLoad = false;
        /// <summary>
        /// Set when TagChanged clears the filter and cleared in LoadItemsBG_Completed, so the
        /// loading text covers the gap before the unfiltered items arrive.
        /// </summary>
        protected volatile bool loadingFilterItems = false;

        /// <summary>
        /// Set by the Filter setter only when the value actually changes; nothing in this class
        /// clears it.
        /// </summary>
        protected bool filterChanged = false;
        /// <summary>
        /// Tag value that TagChanged treats as a request to drop the current filter.
        /// </summary>
        public const string REMOVE_FILTER = "removeFilter";
        private string filter = "";
        /// <summary>
        /// Gates all filter touch, update, draw and content loading; when true,
        /// InitializeFilterMechanism must already have created filterItem.
        /// </summary>
        public bool CanBeFiltered = false;
        /// <summary>
        /// Shown by DrawFilterLabel as "&lt;filter_showing&gt; FilteredCount &lt;filter_from&gt;
        /// AllItemsCount".
        /// </summary>
        public int FilteredCount = 0;
        public int AllItemsCount = 0;

        /// <summary>
        /// Red cancel-search button built in InitializeFilterMechanism; it is drawn and positioned
        /// only while Filter is non-empty.
        /// </summary>
        private SmallButtonItem filterItem;
        /// <summary>
        /// Kept so PressedRemoveFilter can start the same load again without the filter.
        /// </summary>
        private DoWorkEventHandler backgroundMethodBG = null;
        private RunWorkerCompletedEventHandler completedMethodBG = null;

        protected void InitializeLazyLoadMethods(DoWorkEventHandler backgroundMethod)
        {
            // Uses the default completion handler and a false updateOnlyFilter argument.
            InitializeLazyLoadMethods(backgroundMethod, new RunWorkerCompletedEventHandler(DefaultLoadBG_Completed), false);
        }

        /// <summary>
        /// Starts a worker only when none is pending; a second call before the merge is dropped,
        /// not queued. updateOnlyFilter reaches the worker as e.Argument as a boxed bool, readable
        /// through GetBoolValue.
        /// </summary>
        protected void InitializeLazyLoadMethods(DoWorkEventHandler backgroundMethod, RunWorkerCompletedEventHandler completedMethod, bool updateOnlyFilter = false)
        {
            if (!startedLoadingItems)
            {
                // Set before RunWorkerAsync so that a call arriving while the worker starts is
                // already refused.
                startedLoadingItems = true;
                contentLoad = false;
                waitingToStartLoad = false;
                BackgroundWorker bgWorker = new BackgroundWorker();
                bgWorker.DoWork += backgroundMethod;
                bgWorker.RunWorkerCompleted += completedMethod;
                bgWorker.RunWorkerAsync(updateOnlyFilter);
            }
        }

        /// <summary>
        /// Unboxes a worker argument: null or any non-bool gives false. For example, a boxed true
        /// gives true and the string "true" gives false.
        /// </summary>
        protected bool GetBoolValue(object argument)
        {
            bool retVal = false;
            if (argument != null && argument is Boolean)
            {
                retVal = (Boolean)argument;
            }
            return retVal;
        }

        /// <summary>
        /// Sets contentLoad before resuming the game loop, so the Update that follows sees the flag
        /// and merges the new items.
        /// </summary>
        protected void DefaultLoadBG_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            contentLoad = true;
            Engine.Game.ResumeGameLoop();
        }

        /// <summary>
        /// If tempItems is null, this returns with both flags still set, so Update calls it again
        /// every frame and no new load can start until tempItems is assigned.
        /// </summary>
        private void LazyLoadMenuItems()
        {
            if (tempItems == null) { return; }

            lock (itemsLock)
            {
                lock (tempLock)
                {
                    // A reference check: when tempItems is the same list object as items, there is
                    // nothing to merge.
                    if (items != tempItems)
                    {
                        SyncMenuItems();

                    }
                }
            }

            // Clearing the flags only after the merge lets InitializeLazyLoadMethods accept the
            // next load.
            contentLoad = false;
            startedLoadingItems = false;
        }

        /// <summary>
        /// Merges tempItems into items in place and keeps existing item objects where the type
        /// matches, so their content is not reloaded. For example, with items at 5 and tempItems at
        /// 3, the last 2 are removed and 3 are updated; with items at 2 and tempItems at 4, 2 are
        /// updated and 2 are appended.
        /// </summary>
        private void SyncMenuItems()
        {
            // Captured before the lengths are equalised, because afterwards the counts always
            // match.
            bool diffSize = (items.Count != tempItems.Count);

            if (items.Count > tempItems.Count)
            {
                items.RemoveRange(tempItems.Count, (items.Count - tempItems.Count));
            }

            // After the trim, items.Count is never larger than tempItems.Count, so tempItems[i] is
            // in range.
            for (int i = 0; i < items.Count; i++)
            {
                if (IsSameMenuItemType(items[i], tempItems[i]))
                {
                    CopyMenuItemParams(items[i], tempItems[i]);
                }
                else
                {
                    // When the type differs, the new object itself replaces the old one, so it
                    // needs its content loaded and its handlers wired here.
                    items[i] = null;
                    items[i] = tempItems[i];
                    items[i].LoadContent();
                    SetMenuItemEvents(items[i]);
                }
            }

            if (tempItems.Count > items.Count)
            {
                // Handlers are wired before the range is added; items.Count is still the old
                // length, which is the first new index.
                for (int i = items.Count; i < tempItems.Count; i++)
                {
                    SetMenuItemEvents(tempItems[i]);
                }
                items.AddRange(tempItems.GetRange(items.Count, tempItems.Count - items.Count));
            }

            // Scroll height depends on the item count, so the scroller is rebuilt only when the
            // count changed.
            if (diffSize)
            {
                InitializeKinScroll();
            }
        }

        /// <summary>
        /// True only when both items pass the same one of the four `is` checks; `is` also matches
        /// subclasses. Any other pair is treated as different, and SyncMenuItems replaces the item.
        /// </summary>
        private bool IsSameMenuItemType(AbsButtonItem it1, AbsButtonItem it2)
        {
            if (it1 is SmallButtonItem && it2 is SmallButtonItem)
            {
                return true;
            }
            if (it1 is ButtonItem && it2 is ButtonItem)
            {
                return true;
            }
            if (it1 is DoubleButtonItem && it2 is DoubleButtonItem)
            {
                return true;
            }
            if (it1 is ToggleButtonItem && it2 is ToggleButtonItem)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the press handlers first, then lets SetMenuItemEvents fill whichever is still
        /// null with this screen's handlers. ItemType changes trigger LoadContent, and only then.
        /// ToggleButtonItem gets only the common fields.
        /// </summary>
        private void CopyMenuItemParams(AbsButtonItem it1, AbsButtonItem it2)
        {
            it1.ContentPressedEvent = it2.ContentPressedEvent;
            it1.IconPressedEvent = it2.IconPressedEvent;
            SetMenuItemEvents(it1);
            it1.Title = it2.Title;
            it1.SmallTitle = it2.SmallTitle;
            it1.NextScreenType = it2.NextScreenType;
            it1.NextIconScreenType = it2.NextIconScreenType;
            it1.Tag = it2.Tag;
            it1.CustomIconTexture = it2.CustomIconTexture;
            it1.DrawExtraWideShadow = it2.DrawExtraWideShadow;
            it1.Visible = it2.Visible;
            it1.Active = it2.Active;

            if (it1 is SmallButtonItem && it2 is SmallButtonItem)
            {
                ((SmallButtonItem)it1).BackType = ((SmallButtonItem)it2).BackType;
                if (((SmallButtonItem)it1).ItemType != ((SmallButtonItem)it2).ItemType)
                {
                    ((SmallButtonItem)it1).ItemType = ((SmallButtonItem)it2).ItemType;
                    it1.LoadContent();
                }
            }
            if (it1 is ButtonItem && it2 is ButtonItem)
            {
                if (((ButtonItem)it1).ItemType != ((ButtonItem)it2).ItemType)
                {
                    ((ButtonItem)it1).ItemType = ((ButtonItem)it2).ItemType;
                    it1.LoadContent();
                }
            }
            if (it1 is DoubleButtonItem && it2 is DoubleButtonItem)
            {
                ((DoubleButtonItem)it1).BackType = ((DoubleButtonItem)it2).BackType;
                ((DoubleButtonItem)it1).DrawSmallerTitle = ((DoubleButtonItem)it2).DrawSmallerTitle;
                ((DoubleButtonItem)it1).Locked = ((DoubleButtonItem)it2).Locked;
                if (((DoubleButtonItem)it1).ItemType != ((DoubleButtonItem)it2).ItemType)
                {
                    ((DoubleButtonItem)it1).ItemType = ((DoubleButtonItem)it2).ItemType;
                    it1.LoadContent();
                }
            }
        }

        /// <summary>
        /// Fills only null handlers, so a handler the item already carries is kept.
        /// </summary>
        private void SetMenuItemEvents(AbsButtonItem it1)
        {
            if(it1.ContentPressedEvent == null)
            {
                it1.ContentPressedEvent += new ButtonItemMethodHandler(ContentPressedItem);
            }
            if (it1.IconPressedEvent == null)
            {
                it1.IconPressedEvent += new ButtonItemMethodHandler(IconPressedItem);
            }
        }

        /// <summary>
        /// Rebuilds the layout and scroller through Initialize, then restores the plan movement,
        /// scrolling value and scrolling state, so a resize keeps the user's place. Initialize
        /// takes itemsLock again; C# locks are re-entrant.
        /// </summary>
        protected void InitializeKinScroll()
        {
            lock (itemsLock)
            {
                float lastPlanMovement = 0f;
                float lastScrollingValue = 0f;
                bool lastIsScroling = false;
                if (kinScroll != null)
                {
                    lastPlanMovement = kinScroll.PlanMovement;
                    lastScrollingValue = kinScroll.ScrollingValue;
                    lastIsScroling = kinScroll.IsScrolling;
                }
                Initialize();
                if (kinScroll != null)
                {
                    kinScroll.SetPlanMovement(lastPlanMovement);
                    kinScroll.ScrollingValue = lastScrollingValue;
                    kinScroll.IsScrolling = lastIsScroling;
                }
            }
        }

        public void ClearCustomIconTextures()
        {
            lock (itemsLock)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].CustomIconTexture = null;
                }
            }
        }

        /// <summary>
        /// Assigning the same string again leaves filterChanged as it was.
        /// </summary>
        public string Filter
        {
            get
            {
                return filter;
            }
            set
            {
                if(value != filter)
                {
                    filterChanged = true;
                }
                filter = value;
            }
        }

        protected void InitializeFilterMechanism(DoWorkEventHandler backgroundMethod)
        {
            // Uses LoadItemsBG_Completed, which also repositions the cancel button and clears
            // loadingFilterItems.
            InitializeFilterMechanism(backgroundMethod, new RunWorkerCompletedEventHandler(LoadItemsBG_Completed));
        }

        /// <summary>
        /// Creates the cancel button at the list top (6, 75); a press on either its content or its
        /// icon clears the filter. The handlers are stored for PressedRemoveFilter.
        /// </summary>
        protected void InitializeFilterMechanism(DoWorkEventHandler backgroundMethod, RunWorkerCompletedEventHandler completedMethod)
        {
            Vector2 pos = new Vector2(6, 75);
            filterItem = new SmallButtonItem(SmallButtonItem.Type.Xko, Engine.Lang.Get("cancel_search"), "", "", null, SmallButtonItem.BackgroundType.Red);
            filterItem.ActualizePosition(pos, false, false);
            filterItem.ContentPressedEvent += new ButtonItemMethodHandler(PressedRemoveFilter);
            filterItem.IconPressedEvent += new ButtonItemMethodHandler(PressedRemoveFilter);

            backgroundMethodBG = backgroundMethod;
            completedMethodBG = completedMethod;
        }

        /// <summary>
        /// Runs only when a filter is active. Clearing items and re-running Initialize under the
        /// lock empties the list and resizes the scroller; loadingFilterItems then makes Draw show
        /// the loading text. No worker is started here.
        /// </summary>
        protected override void TagChanged()
        {
            if(Tag is string && (string)Tag == REMOVE_FILTER && !string.IsNullOrEmpty(Filter))
            {
                lock (itemsLock)
                {
                    // needed for sms (and other) screen to clean all items
                    // parameters are set in inicialize anyway
                    items.Clear();
                    Initialize();
                }
                loadingFilterItems = true;
                Filter = "";
            }
            base.TagChanged();
        }

        /// <summary>
        /// Clears the filter and reloads with updateOnlyFilter true. Resetting activeTouchId means
        /// that releasing this same touch is not also handled as a click on a list item.
        /// </summary>
        public virtual void PressedRemoveFilter(AbsButtonItem item)
        {
            Filter = "";
            InitializeLazyLoadMethods(backgroundMethodBG, completedMethodBG, true);
            Container.PressKey();
            activeTouchId = null;
        }

        private void LoadItemsBG_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            DefaultLoadBG_Completed(sender, e);
            ActualizeFilterItemPosition();
            loadingFilterItems = false;
        }

        public void Filter_LoadContent(ContentManager content)
        {
            filterItem.LoadContent();
        }

        public void Filter_HandleTouch(List<TouchLocation> tc)
        {
            // Only the first pressed touch reaches the button; the return ends the loop after it.
            foreach (TouchLocation t in tc.Where(t => t.State == TouchLocationState.Pressed))
            {
                filterItem.TouchPressed(t.Position);
                return;
            }
        }

        public void Filter_Update(GameTime gameTime)
        {
            ActualizeFilterItemPosition();
        }

        /// <summary>
        /// On a filterable screen this decides yTopItemIncrement on every call: 60 px is reserved
        /// for the cancel button while filtering and 0 otherwise, so a value set elsewhere does not
        /// last. It reads kinScroll, so it must run after the scroller exists.
        /// </summary>
        protected void ActualizeFilterItemPosition()
        {
            if (!CanBeFiltered) { return; }

            if (Filter != "")
            {
                // The button sits at the list top and moves with the scroll offset, like the items
                // below it.
                filterItem.ActualizePosition(new Vector2(6, 75 + kinScroll.PlanMovement), HasScrollBar(), false);
                yTopItemIncrement = 60;
            }
            else
            {
                yTopItemIncrement = 0;
            }
        }

        public void Filter_Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            if (Filter != "")
            {
                filterItem.Draw(spriteBatch, HasScrollBar(), alpha, xMoveCoef);
            }
        }

        /// <summary>
        /// Builds the count label from localized words and the two counts. With a large font it is
        /// moved up 6 px; it is drawn 28 px above and 1 px left of pos.
        /// </summary>
        private void DrawFilterLabel(SpriteBatch spriteBatch, float alpha, float xMoveCoef, FontParam param, int i, Vector2 pos)
        {
            string text = Engine.Lang.Get("filter_showing") + " " + FilteredCount +" "+Engine.Lang.Get("filter_from")+" "+AllItemsCount;
            if (Engine.LargeFontActive)
            {
                pos -= new Vector2(0, 6);
            }
            Engine.Fonts.DrawString(spriteBatch, param, text, pos - new Vector2(1, 28), alpha, xMoveCoef, Engine.GetGrayFontColor());
        }

        #region new implementation of change screen events
        /// <summary>
        /// Both events are handed to Container.MoveFromBigScreen by MoveToScreen.
        /// </summary>
        public override event SwitchBigHandler SwitchBigEvent;
        public override SwitchBigHandler RememberedSwitchBigHandler { get; set; }
        public override event ChangeToSmallHandler ChangeToSmallEvent;
        public override ChangeToSmallHandler RememberedChangeToSmallHandler { get; set; }
        #endregion

        /// <summary>
        /// Unlike SetMenuItemEvents, this replaces both handlers with the screen's own and discards
        /// any custom ones; Initialize calls it for every item.
        /// </summary>
        protected void ActualizeEvents(List<AbsButtonItem> itms)
        {
            for (int i = 0; i < itms.Count; i++)
            {
                itms[i].ContentPressedEvent = null;
                itms[i].ContentPressedEvent += new ButtonItemMethodHandler(ContentPressedItem);
                itms[i].IconPressedEvent = null;
                itms[i].IconPressedEvent += new ButtonItemMethodHandler(IconPressedItem);
            }
        }

        /// <summary>
        /// Runs the overridable logic before navigating, so system apps or the upgrade screen can
        /// act first.
        /// </summary>
        private void ContentPressedItem(AbsButtonItem item)
        {
            ContentPressedItemLogic(item);
            NavigateToNextScreen(item, item.NextScreenType);
        }

        private void IconPressedItem(AbsButtonItem item)
        {
            IconPressedItemLogic(item);
            NavigateToNextScreen(item, item.NextIconScreenType);
        }

        /// <summary>
        /// Checks in order: an edition gate on the message and call screens, an empty target,
        /// targets handled by a system app, a reset of the target when coming from the messages
        /// list, and a password redirect for Settings.
        /// </summary>
        private void NavigateToNextScreen(AbsButtonItem item, Container.Type nextScreenType)
        {
            // subscription is needed for messages
            if (Container.GetTypeFromScreenID(ID) == Container.Type.SentMessages ||
                Container.GetTypeFromScreenID(ID) == Container.Type.ReceivedMessages)
            {
                // In the Silver edition, items flagged with DrawExtraWideShadow open the upgrade
                // screen instead of their target.
                if (Engine.AppCurrentState == Engine.AppEditionType.Silver && item.DrawExtraWideShadow)
                {
                    MoveToScreen(Container.Type.Upgrade, null);
                    return;
                }
            }

            // subscription is needed for calls
            if (Container.GetTypeFromScreenID(ID) == Container.Type.AllCalls)
            {
                if (Engine.AppCurrentState == Engine.AppEditionType.Silver && item.DrawExtraWideShadow)
                {
                    MoveToScreen(Container.Type.Upgrade, null);
                    return;
                }
            }

            // Comes after the edition gates, so a gated item goes to the upgrade screen even when
            // it has no target.
            if (nextScreenType == Container.Type.Empty)
            {
                return;
            }

            // From the main menu, these targets were already opened as system apps by
            // PressedItemLogic, so no in-app screen is shown for them.
            if (Container.GetTypeFromScreenID(ID) == Container.Type.MainMenu || Container.GetTypeFromScreenID(ID) == Container.Type.MenuDirect)
            {
                if (nextScreenType == Container.Type.Camera && Engine.DefaultAppPhoto == Engine.DefaultAppType.SystemApp)
                {
                    return;
                }

                if (nextScreenType == Container.Type.Gallery && Engine.DefaultAppGallery == Engine.DefaultAppType.SystemApp)
                {
                    return;
                }

                if (nextScreenType == Container.Type.AlarmClock && Engine.DefaultAppAlarmClock == Engine.DefaultAppType.SystemApp)
                {
                    return;
                }
            }
            
            if (nextScreenType != Container.Type.Empty)
            {
                // Resets the target screen first, so opening it from the messages list starts it
                // fresh.
                if (Container.GetTypeFromScreenID(ID) == Container.Type.MessagesList && Container.BigScreens.ContainsKey(Container.GetID(nextScreenType)))
                {
                    Container.BigScreens[Container.GetID(nextScreenType)].ResetScreen();
                }
                // With password protection on, Settings is reached only through the password
                // screen.
                if (nextScreenType == Container.Type.Settings && Engine.PasswordProtect)
                {
                    nextScreenType = Container.Type.SmallTestPassword;
                }
                MoveToScreen(nextScreenType, item.Tag);
            }
        }

        /// <summary>
        /// Virtual so subclasses can intercept navigation; it passes this screen's switch events
        /// and the item's tag.
        /// </summary>
        protected virtual void MoveToScreen(Container.Type nextScreenType, object tag)
        {
            Container.MoveFromBigScreen(ID, nextScreenType, SwitchBigEvent, ChangeToSmallEvent, tag);
        }

        protected virtual void IconPressedItemLogic(AbsButtonItem item)
        {
            PressedItemLogic(item, item.NextIconScreenType);
        }

        protected virtual void ContentPressedItemLogic(AbsButtonItem item)
        {
            PressedItemLogic(item, item.NextScreenType);
        }

        /// <summary>
        /// Runs before navigation. From the main menu or the messages list it resets the target
        /// screen. In the Silver edition, the Camera, Gallery, AlarmClock and Flashlight targets of
        /// the main menu open the upgrade screen. Otherwise, targets set to a system app open that
        /// app.
        /// </summary>
        protected void PressedItemLogic(AbsButtonItem item, Container.Type nextScreenType)
        {
            if (nextScreenType == Container.Type.Empty)
            {
                return;
            }

            string nextScreenID = Container.GetID(nextScreenType);
            if (ID == Container.GetID(Container.Type.MainMenu) && Container.BigScreens.ContainsKey(nextScreenID))
            {
                Container.BigScreens[nextScreenID].ResetScreen();
            }

            if (ID == Container.GetID(Container.Type.MessagesList) && Container.BigScreens.ContainsKey(nextScreenID))
            {
                Container.BigScreens[nextScreenID].ResetScreen();
            }

            if (ID == Container.GetID(Container.Type.MainMenu) || ID == Container.GetID(Container.Type.MenuDirect))
            {
                if (Engine.AppCurrentState == Engine.AppEditionType.Silver)
                {
                    if (nextScreenID == Container.GetID(Container.Type.Camera) ||
                        nextScreenID == Container.GetID(Container.Type.Gallery) ||
                        nextScreenID == Container.GetID(Container.Type.AlarmClock) ||
                        nextScreenID == Container.GetID(Container.Type.Flashlight))
                    {
                        MoveToScreen(Container.Type.Upgrade, null);
                        return;
                    }
                }
            }

            if (Engine.DefaultAppPhoto == Engine.DefaultAppType.SystemApp)
            {
                if (ID == Container.GetID(Container.Type.MainMenu) || ID == Container.GetID(Container.Type.MenuDirect))
                {
                    if (nextScreenID == Container.GetID(Container.Type.Camera))
                    {
                        AndroidPhoneUtils.OpenSystemCameraApp();
                    }
                }
            }

            if (Engine.DefaultAppGallery == Engine.DefaultAppType.SystemApp)
            {
                if (ID == Container.GetID(Container.Type.MainMenu) || ID == Container.GetID(Container.Type.MenuDirect))
                {
                    if (nextScreenID == Container.GetID(Container.Type.Gallery))
                    {
                        AndroidPhoneUtils.OpenSystemGalleryApp();
                    }
                }
            }

            if (Engine.DefaultAppAlarmClock == Engine.DefaultAppType.SystemApp)
            {
                if (ID == Container.GetID(Container.Type.MainMenu) || ID == Container.GetID(Container.Type.MenuDirect))
                {
                    if (nextScreenID == Container.GetID(Container.Type.AlarmClock))
                    {
                        AndroidPhoneUtils.OpenSystemAlarmApp();
                    }
                }
            }
        }

        /// <summary>
        /// Used for the fast-access buttons: it returns true when a system app was opened. The
        /// button type matches at most one branch, so at most one app opens. For example, Camera
        /// with DefaultAppPhoto set to SystemApp opens the camera and returns true; with the in-app
        /// camera it returns false.
        /// </summary>
        public static bool NavigateToSystemApp(Engine.FastAccessButtonType buttonType)
        {
            bool retVal = false;
            if (buttonType == Engine.FastAccessButtonType.Camera && Engine.DefaultAppPhoto == Engine.DefaultAppType.SystemApp)
            {
                AndroidPhoneUtils.OpenSystemCameraApp();
                retVal = true;
            }
            if (buttonType == Engine.FastAccessButtonType.Gallery && Engine.DefaultAppGallery == Engine.DefaultAppType.SystemApp)
            {
                AndroidPhoneUtils.OpenSystemGalleryApp();
                retVal = true;
            }
            if (buttonType == Engine.FastAccessButtonType.Alarm && Engine.DefaultAppAlarmClock == Engine.DefaultAppType.SystemApp)
            {
                AndroidPhoneUtils.OpenSystemAlarmApp();
                retVal = true;
            }
            return retVal;
        }
    }
}
