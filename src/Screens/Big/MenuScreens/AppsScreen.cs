/*
 * Shows the favourite apps as a scrollable list of launch buttons, followed by two fixed buttons
 * for editing favourites and opening the full app list. Each navigation starts a background load
 * that rebuilds the favourites from the apps adapter into tempItems. On completion the base class
 * takes the items, categories are cleared, and the two bottom buttons are created. Update
 * repositions those buttons every frame from the scroller's height. Touches on them go through TTS
 * helpers that share hoverItem, and icons come from the adapter's cache only for items visible in
 * Draw.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Widget;
using RalreNor.AndroidHelpers;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.Helpers;
using RalreNor.Helpers.FontHelpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using static RalreNor.DataLayer.AppsAdapter;

namespace RalreNor.Screens.Big.MenuScreens
{
    public class AppsScreen : MenuScreen
    {
        private GraphicsDevice device;
        SmallButtonItem editFavsItem;
        SmallButtonItem allAppsItem;
        /// <summary>
        /// Item under the current touch, passed by reference to the TTS helpers;
        /// ActualizeItemPositions moves it along with the bottom button it sits on.
        /// </summary>
        AbsButtonItem hoverItem;

        public virtual event SwitchBigHandler SwitchBigEvent;

        public virtual SwitchBigHandler RememberedSwitchBigHandler { get; set; }

        #region ctor

        public AppsScreen(string ID, string title, GraphicsDevice device)
            : base(ID, ItemType.Big, title)
        {
            this.device = device;
            TopButton = TopButtonType.Search;
            // Favourites are drawn without category headers, so the category table starts empty
            // and is emptied again after every load.
            this.drawCategorized = true;
            this.categories.Clear();
            yTopItemIncrement = 0;
            // Extra space below the list where ActualizeItemPositions places the two bottom
            // buttons.
            yBottomItemIncrement = 104 + Con.CATEGORY_GAP();
        }

        protected override void OnNavigated(bool firstNavigation)
        {
            // The lazy load runs on every navigation, not just the first, so favourites changed on
            // the edit or add screens show up on return.
            InitializeLazyLoadMethods(LoadItemsBG, LoadItemsBG_Completed, false);
            base.OnNavigated(firstNavigation);
        }

        public override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            // The bottom buttons exist only after a load has completed; both are created together,
            // so checking one is enough.
            if (allAppsItem != null)
            {
                allAppsItem.LoadContent();
                editFavsItem.LoadContent();
            }
            base.LoadContent(content);
        }

        #endregion

        #region lazy load

        // ASYNC THREAD

        private void LoadItemsBG(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs on the worker thread: the favourites are refilled before any lock is taken,
            // then tempLock is held around the adapter's LockFavsApps while the list is copied.
            Container.AppsAdapter.FillFavoriteAppsList();
            lock (tempLock)
            {
                lock (Container.AppsAdapter.LockFavsApps)
                {
                    tempItems = new List<AbsButtonItem>();

                    for (int i = 0; i < Container.AppsAdapter.FavsAppList.Count; i++)
                    {
                        AppInfo app = Container.AppsAdapter.FavsAppList[i];

                        // Each button carries its AppInfo as Tag; StartApp checks it, while Draw
                        // casts it directly.
                        ButtonItem item = new ButtonItem(ButtonItem.Type.None,
                            app.AppName,
                            "",
                            "", 
                            app);

                        tempItems.Add(item);
                    }
                }
            }
        }

        private void LoadItemsBG_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // The base completion runs first, then the categories are cleared again and new bottom
            // buttons replace any from an earlier load.
            DefaultLoadBG_Completed(sender, e);

            lock (itemsLock)
            {
                categories.Clear();
            }
            InitializeBottomItems();
        }
        #endregion

        #region initializations

        private void InitializeBottomItems()
        {
            // Icon and content presses lead to the same handler, so the whole button acts as one
            // target.
            editFavsItem = new SmallButtonItem(SmallButtonItem.Type.Favorite,
                Engine.Lang.Get("edit_apps"), "", "", null, SmallButtonItem.BackgroundType.Blue);

            editFavsItem.ContentPressedEvent += PressedEditFavorites;
            editFavsItem.IconPressedEvent += PressedEditFavorites;
            editFavsItem.LoadContent();

            allAppsItem = new SmallButtonItem(SmallButtonItem.Type.Apps,
                Engine.Lang.Get("show_all_apps"), "", "", REMOVE_FILTER, SmallButtonItem.BackgroundType.Blue);

            allAppsItem.ContentPressedEvent += PressedAllApps;
            allAppsItem.IconPressedEvent += PressedAllApps;
            allAppsItem.LoadContent();

            ActualizeItemPositions();
        }

        private void ActualizeItemPositions()
        {
            if (allAppsItem != null)
            {
                // Example: with ContentHeight 500 and PlanMovement 0, startHeight is 75 + 500 + 0
                // - 46 = 529, so the edit button goes to y 477 and the all-apps button to y 529.
                float startHeight =
                    75 +
                    kinScroll.ContentHeight +
                    kinScroll.PlanMovement - 46;

                float emptyAdditive = 0;
                if (items == null || items.Count == 0)
                {
                    // With no favourites both buttons move up 11, e.g. to 466 and 518 in the
                    // example above.
                    emptyAdditive = -11;
                }

                // Positions are compared before the buttons move, to learn which button the hover
                // item was sitting on.
                bool hoverOnEdit = false;
                bool hoverOnAll = false;
                if (hoverItem != null)
                {
                    if (hoverItem.GetPosition() == editFavsItem.GetPosition())
                    {
                        hoverOnEdit = true;
                    }
                    if (hoverItem.GetPosition() == allAppsItem.GetPosition())
                    {
                        hoverOnAll = true;
                    }
                }

                editFavsItem.ActualizePosition(new Vector2(6, startHeight - 52 + emptyAdditive), HasScrollBar(), false);
                allAppsItem.ActualizePosition(new Vector2(6, startHeight + emptyAdditive), HasScrollBar(), false);

                // Moves the hover item to its button's new position so the highlight follows the
                // button while scrolling.
                if (hoverOnEdit && hoverItem.GetPosition() != editFavsItem.GetPosition())
                {
                    hoverItem.ActualizePosition(editFavsItem.GetPosition(), HasScrollBar(), false);
                }
                if (hoverOnAll && hoverItem.GetPosition() != allAppsItem.GetPosition())
                {
                    hoverItem.ActualizePosition(allAppsItem.GetPosition(), HasScrollBar(), false);
                }
            }
        }
        #endregion
        //gui
        #region Screen methods

        protected override void RefreshScreenGraphics()
        {
            // Disposing the cache and dropping every item's texture makes Draw fetch each icon
            // again through LoadCachedIcon.
            Container.AppsAdapter.DisposeIconCache();
            lock (itemsLock)
            {
                if (items != null)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        items[i].CustomIconTexture = null;
                    }
                }
            }
            base.RefreshScreenGraphics();
        }

        #region touch

        public override void TouchPressed(Vector2 screenTouchPosition)
        {
            if (allAppsItem != null)
            {
                // The array is built per touch because the buttons are recreated after each load.
                AbsButtonItem[] extraItems = { allAppsItem, editFavsItem };
                TTS.HandleTouchPressedOnItems(screenTouchPosition, extraItems, ref hoverItem);
            }
        }

        public override void TouchConfirmed(Vector2 screenTouchPosition)
        {
            if (allAppsItem != null)
            {
                AbsButtonItem[] extraItems = { allAppsItem, editFavsItem };
                TTS.HandleTouchConfirmedOnItems(screenTouchPosition, extraItems, ref hoverItem);
            }
        }

        public override void DeactivateButtons()
        {
            if (allAppsItem != null)
            {
                TTS.HandleTouchDeactivateButtons(ref hoverItem);
            }
        }
        #endregion

        public override void Update(GameTime gameTime)
        {
            // Positions are recomputed before the buttons update, since content height and
            // movement change while scrolling.
            ActualizeItemPositions();
            if (allAppsItem != null)
            {
                TTS.UpdateItems(new AbsButtonItem[] { allAppsItem, editFavsItem }, gameTime);
            }
            base.Update(gameTime);
        }
        #endregion

        #region Control Methods

        public override void PressedSearchButton()
        {
            // The filter targets the all-apps screen's ID, so a search filters the full app list
            // rather than the favourites.
            Small.EditableScreens.SmallFilterScreen.InputFilterObject obj = new Small.EditableScreens.SmallFilterScreen.InputFilterObject(Container.GetID(Container.Type.AllApps), Engine.Lang.Get("filter_app"));
            MoveToScreen(Container.Type.SmallFilter, obj);
        }

        public void PressedAllApps(AbsButtonItem item)
        {
            MoveToScreen(Container.Type.AllApps, REMOVE_FILTER);
        }

        public void PressedEditFavorites(AbsButtonItem item)
        {
            // With no favourites there is nothing to edit, so the press opens the add-new screen
            // instead.
            MoveToScreen(Container.AppsAdapter.FavsAppList.Count == 0 ? Container.Type.AppsAddNew : Container.Type.AppsEdit, REMOVE_FILTER);
        }

        public override void PressedAddButton()
        {
            // The add-new screen gets the Apps screen's ID as its tag and is reset after
            // navigation so it starts fresh.
            MoveToScreen(Container.Type.AppsAddNew, Container.GetID(Container.Type.Apps));
            Container.BigScreens[Container.GetID(Container.Type.AppsAddNew)].ResetScreen();
            base.PressedAddButton();
        }

        public override void PressedEditButton()
        {
            MoveToScreen(Container.Type.AppsEdit, "");
            base.PressedEditButton();
        }

        #endregion

        #region Item Logic

        protected override void IconPressedItemLogic(AbsButtonItem item)
        {
            StartApp(item);
        }

        protected override void ContentPressedItemLogic(AbsButtonItem item)
        {
            StartApp(item);
        }

        private void StartApp(AbsButtonItem item)
        {
            // The is-check also rejects a null Tag, so items without an AppInfo do nothing.
            if (item.Tag != null && item.Tag is AppInfo)
            {
                AppInfo app = ((AppInfo)item.Tag);
                Container.AppsAdapter.StartApplicationActivity(app.PackageName);
            }
        }

        #endregion

        #region Draw

        public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            lock (itemsLock)
            {
                if (items != null && items.Count > 0)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        // Only buttons on screen get their icon from the adapter's cache.
                        if (items[i].ItemIsOnScreen(items[i].GetPosition()))
                        {
                            AppInfo info = (AppInfo)items[i].Tag;

                            items[i].CustomIconTexture = Container.AppsAdapter.LoadCachedIcon(info, false);
                        }
                    }
                }
            }

            if (allAppsItem != null)
            {
                editFavsItem.Draw(spriteBatch, HasScrollBar(), alpha, xMoveCoef);
                allAppsItem.Draw(spriteBatch, HasScrollBar(), alpha, xMoveCoef);

                // The "other_actions" label is drawn at the edit button's position, heading the
                // two bottom buttons.
                this.DrawLabel(spriteBatch, alpha, xMoveCoef, new FontParam(FontHelper.Type.TinyHelperText, false, false, 0f), 0, editFavsItem.GetPosition(), Engine.Lang.Get("other_actions"));
            }
            base.Draw(spriteBatch, alpha, xMoveCoef);
        }
        #endregion
    }
}
