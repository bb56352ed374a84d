/*
 * Edits the list of favorite apps. The base screen is given the IDs of the apps screen and the
 * add-app screen and two labels, and SetMethods hands it this file's loader and update step.
 * LoadItemsBG builds one checked item per favorite app, each keeping its AppInfo as Tag.
 * ActualizeItems then removes from favorites every package whose item is unchecked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.ComponentModel;
using RalreNor.Screens.Big.MenuScreens.SpecialScreens;
using static RalreNor.DataLayer.AppsAdapter;
using RalreNor.Screens.Components.ButtonItems;

namespace RalreNor.Screens.Big.MenuScreens
{
    public class AppEditScreen : AppEditableMenuScreen
    {
        #region Constructor

        public AppEditScreen(string ID, string title) : 
            base(ID, title, Container.GetID(Container.Type.Apps), Container.GetID(Container.Type.AppsAddNew),
            Engine.Lang.Get("favs_selected"), Engine.Lang.Get("favs_add_another"))
        {
            // The base screen calls these: the loader to build items, and ActualizeItems to write
            // the checked states back to favorites.
            this.SetMethods(new DoWorkEventHandler(LoadItemsBG), new VoidMethodHandler(ActualizeItems));
        }        

        #endregion

        #region Background load logic
        
        private void LoadItemsBG(object sender, DoWorkEventArgs e)
        {
            // Fill list of items with names from phone
            lock (tempLock)
            {
                // Locks are taken as tempLock, then LockFavsApps, so the favorites list does not
                // change while items are built.
                lock (Container.AppsAdapter.LockFavsApps)
                {
                    tempItems = new List<AbsButtonItem>();
                    for (int i = 0; i < Container.AppsAdapter.FavsAppList.Count; i++)
                    {
                        AppInfo info = Container.AppsAdapter.FavsAppList[i];                             

                        // Every favorite starts checked; a user unchecks an item to remove it.
                        SmallButtonItem.Type type = SmallButtonItem.Type.Checked;
                            
                        tempItems.Add(new SmallButtonItem(type,
                            info.AppName, "", "", info,
                            SmallButtonItem.BackgroundType.Blue));
                    }
                }
            }
        }
        #endregion

        #region Common methods

        
        // Actualize favorites variable
        private void ActualizeItems()
        {
            lock (itemsLock)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    SmallButtonItem item = (SmallButtonItem)items[i];
                    // Only unchecked items tagged with an AppInfo lead to removal; checked items
                    // leave favorites unchanged.
                    if (item.Tag != null && item.ItemType == SmallButtonItem.Type.UnChecked)
                    {
                        if (item.Tag is AppInfo)
                        {
                            // Is removed from favorites
                            Container.AppsAdapter.RemovePackageFromFavorites(((AppInfo)item.Tag).PackageName);
                        }
                    }
                }
            }
        }

        protected override void MoveToScreen(Container.Type nextScreenType, object tag)
        {
            // No small-screen event is passed, so this screen moves only to big screens.
            Container.MoveFromBigScreen(this.ID, nextScreenType, SwitchBigEvent, null, tag);
        }
        #endregion


        #region Events

        public override event SwitchBigHandler SwitchBigEvent;

        #endregion

        #region Events remembering

        public override SwitchBigHandler RememberedSwitchBigHandler
        { get; set; }

        #endregion
    }
}
