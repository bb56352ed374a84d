/*
 * Shows the phone's installed apps as one categorized, filterable list and launches the tapped
 * app. Every load goes through LoadItemsBG on a background worker, whether it is started by
 * navigation, by a pending RefreshMenuItems flag or by a changed filter. The worker builds
 * tempItems under the adapter's app lock, and LoadItemsBG_Completed hands them to the base screen
 * and marks the list as shown. Each item carries its AppInfo as Tag: StartApp uses it to launch
 * the package, and Draw uses it to fetch cached icons only for items on screen.
 * RefreshScreenGraphics drops that cache so the next Draw reloads the icons.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.ComponentModel;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.Screens.Small.EditableScreens;
using static RalreNor.DataLayer.AppsAdapter;
using RalreNor.Helpers;

// Android
using Android.Content;
using RalreNor.AndroidHelpers;
using Android.App;
using Android.Graphics.Drawables;
using Android.Views;
using Debug = System.Diagnostics.Debug;
using Microsoft.Xna.Framework.Audio;
using Android.Content.PM;

namespace RalreNor.Screens.Big.MenuScreens
{
    public class AllAppsScreen : MenuScreen
    {
        #region Fields

        private GraphicsDevice device;

        #endregion

        #region Constructor

        public AllAppsScreen(string ID, string title, GraphicsDevice device)
            : base(ID, ItemType.Small, title)
        {
            this.device = device;
            
            this.emptyMessage = Engine.Lang.Get("no_apps");
            base.TopButton = Screen.TopButtonType.Search;            

            // The screen uses a single category with key 0, labelled as all apps; clearing first
            // makes sure no category added earlier stays in the header set.
            this.drawCategorized = true;
            
            this.categories.Clear();
            this.categories.Add(0, Engine.Lang.Get("helper_all_apps"));            

            // Filtering is given the same loader and completion pair as lazy loading, so a
            // filtered list and a full list are built by one code path.
            this.CanBeFiltered = true;
            this.InitializeFilterMechanism(new DoWorkEventHandler(LoadItemsBG),
                new RunWorkerCompletedEventHandler(LoadItemsBG_Completed));
        }

        #endregion

        #region In/Out

        protected override void OnNavigated(bool firstNavigation)
        {
            ResetScreen(); // Reset for search press if you are in different list
            RefreshScreen();

            base.OnNavigated(firstNavigation);
        }

        public void RefreshScreen()
        {
            // RefreshMenuItems is consumed here: it is cleared before the load starts, so a later
            // navigation reloads everything only if something sets it again. Otherwise a reload
            // happens only when the filter changed.
            if (RefreshMenuItems)
            {
                RefreshMenuItems = false;
                this.InitializeLazyLoadMethods(new DoWorkEventHandler(LoadItemsBG),
                    new RunWorkerCompletedEventHandler(LoadItemsBG_Completed), false);
            }            
            else
            {
                ActualizeFilterScreen();
            }
        }

        private void ActualizeFilterScreen()
        {
            // filterChanged is cleared before the load is started, so one filter change leads to
            // one reload rather than a reload on every navigation.
            if (this.filterChanged)
            {
                this.filterChanged = false;
                // Filter has changed
                this.InitializeLazyLoadMethods(new DoWorkEventHandler(LoadItemsBG),
                    new RunWorkerCompletedEventHandler(LoadItemsBG_Completed), false);
            }
        }
        #endregion    

        #region Background load logic        

        /// <summary>
        /// Loads all data for the screen in a second thread.
        /// </summary>
        private void LoadItemsBG(object sender, DoWorkEventArgs e)
        {

            // A missing or empty app list forces a fill even when the worker argument says a
            // filter search is running, because there would be nothing to filter otherwise.
            bool shouldReturnEarly = (Container.AppsAdapter.AllAppList == null || Container.AppsAdapter.AllAppList.Count == 0);
            // Refresh only if not filtering (WhileFilterSearching=false) or the list is empty
            if (!GetBoolValue(e.Argument) || shouldReturnEarly)
            {
                // Load list of apps
                Container.AppsAdapter.FillAllAppsList();
            }

            // The filter is lowercased and normalized once here instead of once per app. The match
            // below uses this normalized form, while the empty-filter test uses the raw Filter.
            string filter = Helpers.Operations.RemoveDiacritics(this.Filter.ToLowerInvariant());

            // Locks are taken in the order tempLock, then LockAllApps; other code holding both
            // should keep this order so the two threads cannot wait on each other.
            lock (tempLock)
            {
                lock (Container.AppsAdapter.LockAllApps)
                {
                    // Fill list of items with names from phone
                    tempItems = new System.Collections.Generic.List<AbsButtonItem>();
                    for (int i = 0; i < Container.AppsAdapter.AllAppList.Count; i++)
                    {
                        AppInfo info = Container.AppsAdapter.AllAppList[i];

                        // textarea item - list
                        if (this.Filter == "" || Helpers.Operations.ContainsPureFilter(info.AppName, filter))
                        {
                            // The AppInfo goes into the item's Tag; StartApp and Draw read it back
                            // from there.
                            SmallButtonItem item = new SmallButtonItem(SmallButtonItem.Type.Blank,
                                info.AppName, "", "", info,
                                SmallButtonItem.BackgroundType.Blue);
                            tempItems.Add(item);
                        }
                    }

                    // Both counts are set while the app list is still locked. For example, 40
                    // installed apps with 3 matches give FilteredCount 3 and AllItemsCount 40.
                    this.FilteredCount = tempItems.Count;
                    this.AllItemsCount = Container.AppsAdapter.AllAppList.Count;
                }
            }
        }

        /// <summary>
        /// Finishes loading of the screen after the data has been loaded.
        /// </summary>
        private void LoadItemsBG_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            DefaultLoadBG_Completed(sender, e);

            // Set only after the base completion has run, so the flag means the loaded list has
            // been handed to the screen.
            Container.AppsAdapter.AllAppsWereShown = true;

            ActualizeFilterItemPosition();
        }
        

        protected override void RefreshScreenGraphics()
        {
            // The icon cache is disposed first and each item's icon reference is then cleared, so
            // no item keeps a texture from the disposed cache; Draw fetches fresh icons for
            // visible items on the next frame.
            Container.AppsAdapter.DisposeIconCache();

            // Reload all
            lock (itemsLock)
            {
                if (this.items != null)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        items[i].CustomIconTexture = null;
                    }
                }
            }

            base.RefreshScreenGraphics();
        }

        #endregion

        #region Common methods        
        
        public override void PressedSearchButton()
        {
            // The filter screen receives this screen's own ID, so the entered filter is returned
            // to this list.
            SmallFilterScreen.InputFilterObject ifo = new SmallFilterScreen.InputFilterObject(
                    this.ID, Engine.Lang.Get("filter_app") + ":");
            
            MoveToScreen(Container.Type.SmallFilter, ifo);
        }     
        
        /// <summary>
        /// This one should be overriden in order to set right target ID for the next screen
        /// </summary>
        /// <param name="item">Selected item</param>
        protected override void IconPressedItemLogic(AbsButtonItem item)
        {
            StartApp(item);
        }

        /// <summary>
        /// This one should be overriden in order to set right target ID for the next screen
        /// </summary>
        /// <param name="item">Selected item</param>
        protected override void ContentPressedItemLogic(AbsButtonItem item)
        {
            StartApp(item);
        }

        private void StartApp(AbsButtonItem item)
        {
            // Items without an AppInfo tag are ignored instead of launching anything.
            if (item.Tag != null && item.Tag is AppInfo)
            {
                AppInfo info = (AppInfo)item.Tag;

                // Attempt to load the correct Launcher Intent for the package.
                Container.AppsAdapter.StartApplicationActivity(info.PackageName);
            }
        }

        #endregion

        #region Draw logic

        public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            // Load icon from cache (to reduce memory consumption!)
            lock (itemsLock)
            {
                // This runs on every frame, and only items currently on screen fetch their icon.
                // The cast relies on each item's Tag being an AppInfo, as LoadItemsBG creates
                // them.
                if (this.items != null && this.items.Count > 0)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (items[i].ItemIsOnScreen(items[i].GetPosition()))
                        {
                            // Load item only if is visible
                            AppInfo info = (AppInfo)items[i].Tag;
                            items[i].CustomIconTexture = Container.AppsAdapter.LoadCachedIcon(info, false);
                        }
                    }
                }
            }
            

            base.Draw(spriteBatch, alpha, xMoveCoef);
        }

        #endregion

        #region Events

        public virtual event SwitchBigHandler SwitchBigEvent;

        #endregion

        #region Events remembering

        public virtual SwitchBigHandler RememberedSwitchBigHandler
        { get; set; }

        #endregion
    }
}
