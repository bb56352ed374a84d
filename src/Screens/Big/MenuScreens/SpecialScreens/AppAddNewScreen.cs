/*
 * Lists installed apps that are not yet favourites as checkable buttons and adds the checked ones
 * to the favourites. The base screen receives the loader, its completion handler and
 * ActualizeItems through SetMethods. The loader rebuilds tempItems from the adapter's full app
 * list on a worker thread. ActualizeItems appends each checked app to FavsAppList and saves it to
 * storage. Icons come from the adapter's cache only for visible buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using RalreNor.AndroidHelpers;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.DataLayer;
using static RalreNor.DataLayer.AppsAdapter;
using RalreNor.Helpers;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.Screens.Small.EditableScreens;
using Microsoft.Xna.Framework;

namespace RalreNor.Screens.Big.MenuScreens.SpecialScreens
{
    public class AppAddNewScreen : AppAddNew_MenuScreen
    {
        public override event SwitchBigHandler SwitchBigEvent;

        #region SwitchBigHandler - agreed interface properties

        public override SwitchBigHandler RememberedSwitchBigHandler { get; set; }

        #endregion

        public AppAddNewScreen(string ID, string title)
            : base(ID, title, Container.GetID(Container.Type.Apps), Engine.Lang.Get("no_apps"), "helper_app")
        {
            this.SetMethods(LoadItemsBG, LoadItemsBG_Completed, ActualizeItems);
        }

        #region Screen methods

        protected override void RefreshScreenGraphics()
        {
            // Disposing the cache and dropping each texture makes Draw fetch icons again.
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
        #endregion

        #region lazy load

        // ASYNC THREAD

        private void LoadItemsBG(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs on the worker thread; checked buttons are first removed from the current list,
            // and i is stepped back after each removal so the element moving into slot i is
            // examined next, e.g. after removing index 2 the old index 3 is checked.
            lock (itemsLock)
            {
                if (items != null)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (((SmallButtonItem)items[i]).ItemType == SmallButtonItem.Type.Checked)
                        {
                            items.RemoveAt(i--);
                        }
                    }
                }
            }
            bool shouldRefill = Container.AppsAdapter.AllAppList == null || Container.AppsAdapter.AllAppList.Count == 0;
            // The full app list is refilled when the argument does not read as true or no apps are
            // held.
            if (!GetBoolValue(e.Argument) || shouldRefill)
            {
                Container.AppsAdapter.FillAllAppsList();
            }
            lock (tempLock)
            {
                lock (Container.AppsAdapter.LockAllApps)
                {
                    tempItems = new List<AbsButtonItem>();
                    for (int i = 0; i < Container.AppsAdapter.AllAppList.Count; i++)
                    {
                        AppInfo app = Container.AppsAdapter.AllAppList[i];

                        SmallButtonItem item = new SmallButtonItem(SmallButtonItem.Type.UnChecked,
                            app.AppName,
                            "",
                            "",
                            app,
                            SmallButtonItem.BackgroundType.Blue);

                        // All is true when no favourite has this package name, so with no
                        // favourites every app is listed; a listed button starts Checked when
                        // CheckedItem finds a checked button for the same package.
                        if (Container.AppsAdapter.FavsAppList.All(itm => itm.PackageName != app.PackageName))
                        {
                            // dont show app again if its already favourite
                            if (CheckedItem(app.PackageName)) item.ItemType = SmallButtonItem.Type.Checked;
                            tempItems.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Casts every Tag in items to AppInfo and returns true only if a button with this package
        /// is Checked; with items null it returns false.
        /// </summary>
        private bool CheckedItem(string packageName)
        {
            lock (itemsLock)
            {
                if (items != null)
                {
                    if (items.Where(t => ((AppInfo)t.Tag).PackageName == packageName)
                        .Any(t => ((SmallButtonItem)t).ItemType == SmallButtonItem.Type.Checked))
                        return true;
                }
            }
            return false;
        }

        private void LoadItemsBG_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            DefaultLoadBG_Completed(sender, e);
            // Marks in the adapter that the full app list has been shown, then repositions the
            // filter item.
            Container.AppsAdapter.AllAppsWereShown = true;
            this.ActualizeFilterItemPosition();
        }
        #endregion

        private void ActualizeItems()
        {
            lock (itemsLock)
            {
                // Each checked button's AppInfo is appended to FavsAppList and the favourites
                // saved to storage, all under itemsLock.
                for (int i = 0; i < items.Count; i++)
                {
                    SmallButtonItem item = (SmallButtonItem)items[i];
                    if (item.ItemType == SmallButtonItem.Type.Checked)
                    {
                        AppInfo newAppInfo = (AppInfo)item.Tag;
                        Container.AppsAdapter.FavsAppList.Add(newAppInfo);
                        Container.AppsAdapter.SaveFavoriteAppsToStorage();
                    }
                }
            }
        }

        #region Control Methods

        protected override void MoveToScreen(Container.Type nextScreenType, object tag)
        {
            // Navigation passes the tag through with this screen's ID and SwitchBigEvent.
            Container.MoveFromBigScreen(ID, nextScreenType, SwitchBigEvent, null, tag);
        }
        #endregion

        #region Draw

        public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            lock (itemsLock)
            {
                if (items != null && items.Count > 0)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        // Only visible buttons receive their icon from the adapter's cache.
                        if (items[i].ItemIsOnScreen(items[i].GetPosition()))
                        {
                            AppInfo info = (AppInfo)items[i].Tag;

                            items[i].CustomIconTexture = Container.AppsAdapter.LoadCachedIcon(info, false);
                        }
                    }
                }
            }
            base.Draw(spriteBatch, alpha, xMoveCoef);
        }
        #endregion
    }
}
