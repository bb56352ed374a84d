/*
 * Lets the user pick one installed app for the setting named by the string Tag:
 * "fast_access_feature", "home_button" or "tap_on_clock". TagChanged also uses that key as the
 * title's language key and restarts the background load. LoadAppsBG lists all apps and checks the
 * one whose package matches the Engine setting. Icons are loaded during Draw for on-screen rows
 * only, and RefreshScreenGraphics drops them so they reload. Selecting an app stores its package
 * name in the matching Engine field and leaves for the screen type given at construction.
 */
using RalreNor.DataLayer;
using RalreNor.Helpers;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.Screens.Small.EditableScreens;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace RalreNor.Screens.Big.MenuScreens
{
    public class GetOneAppScreen : MenuScreen
    {
        public override event SwitchBigHandler SwitchBigEvent;
        public override SwitchBigHandler RememberedSwitchBigHandler { get; set; }

        /// <summary>
        /// One string acts as both the title's language key and the selector of which Engine
        /// package setting is read and written.
        /// </summary>
        private string itemTitle;
        private Container.Type nextScreenType = Container.Type.MainMenu;

        public GetOneAppScreen(string ID, string title, Container.Type nextScreenType)
            : base(ID, MenuScreen.ItemType.Small, title)
        {
            this.nextScreenType = nextScreenType;
        }

        protected override void TagChanged()
        {
            if (Tag != null && Tag is string)
            {
                itemTitle = (string)Tag;
                Title = Engine.Lang.Get(itemTitle);
            }

            // The reset and new loader run on every Tag change, even a non-string one, so the list
            // is rebuilt each time.
            ResetScreen();
            InitializeLazyLoadMethods(LoadAppsBG, LoadAppsBG_Completed, false);

            helperLines.Clear();
            string helper = Engine.Lang.Get("other_app_helper");
            TokenizeHelperString(helper);
            InitializeHelperLines();

            base.TagChanged();
        }

        protected override void RefreshScreenGraphics()
        {
            // Clearing every row's texture after disposing the cache makes Draw fetch fresh icons.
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

        private void LoadAppsBG(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Container.AppsAdapter.FillAllAppsList();
            // For an unrecognised key, packageName stays empty and is compared as is.
            string packageName = "";

            if (itemTitle == "fast_access_feature")
            {
                packageName = Engine.FastAccess_PackageName;
            }
            else if (itemTitle == "home_button")
            {
                packageName = Engine.InactiveHome_PackageName;
            }
            else if (itemTitle == "tap_on_clock")
            {
                packageName = Engine.Clock_PackageName;
            }

            // Locks are taken in the order tempLock then LockAllApps while the shared app list is
            // read.
            lock (tempLock)
            {
                lock (Container.AppsAdapter.LockAllApps)
                {
                    tempItems = new List<AbsButtonItem>();
                    for (int i = 0; i < Container.AppsAdapter.AllAppList.Count; i++)
                    {
                        AppsAdapter.AppInfo app = Container.AppsAdapter.AllAppList[i];

                        // The AppInfo is stored as the row's tag, and ItemSelected and Draw cast
                        // it back.
                        SmallButtonItem newItem = new SmallButtonItem(SmallButtonItem.Type.UnChecked, app.AppName, "", "", app, SmallButtonItem.BackgroundType.Blue);

                        if (app.PackageName == packageName)
                        {
                            newItem.ItemType = SmallButtonItem.Type.Checked;
                        }

                        tempItems.Add(newItem);
                    }
                }
            }
        }

        private void LoadAppsBG_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            DefaultLoadBG_Completed(sender, e);
        }

        protected override void IconPressedItemLogic(AbsButtonItem item)
        {
            ItemSelected(item);
        }

        protected override void ContentPressedItemLogic(AbsButtonItem item)
        {
            ItemSelected(item);
        }

        private void ItemSelected(AbsButtonItem item)
        {
            // Rows without an AppInfo tag are ignored.
            if (item.Tag == null || !(item.Tag is AppsAdapter.AppInfo))
                return;

            AppsAdapter.AppInfo app = (AppsAdapter.AppInfo)item.Tag;

            if (itemTitle == "fast_access_feature")
            {
                Engine.FastAccess_PackageName = app.PackageName;
            }
            else if (itemTitle == "home_button")
            {
                Engine.InactiveHome_PackageName = app.PackageName;
            }
            else if (itemTitle == "tap_on_clock")
            {
                Engine.Clock_PackageName = app.PackageName;
            }

            Container.RemoveLastScreenFromStack();
            // No change-to-small event and no tag are passed to the next screen.
            Container.MoveFromBigScreen(ID, nextScreenType, SwitchBigEvent, null, null);
        }

        public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            lock (itemsLock)
            {
                if (items != null && items.Count > 0)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        // Only rows currently on screen get their icon assigned, so off-screen
                        // rows cost no icon loading in this frame.
                        if (!items[i].ItemIsOnScreen(items[i].GetPosition()))
                            continue;

                        AppsAdapter.AppInfo app = (AppsAdapter.AppInfo)items[i].Tag;
                        items[i].CustomIconTexture = Container.AppsAdapter.LoadCachedIcon(app, false);
                    }
                }
            }
            
            base.Draw(spriteBatch, alpha, xMoveCoef);
        }

    }
}
