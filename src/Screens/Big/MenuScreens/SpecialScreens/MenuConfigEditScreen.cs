/*
 * Edits a menu item selection through AppEditableMenuScreen, with Settings and AppsAddNew as the
 * screens handed to the base, plus two labels. Its registered loader produces an empty item list,
 * and its actualize step does nothing.
 */
using RalreNor.Screens.Big.MenuScreens.SpecialScreens;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.Screens.Small.EditableScreens;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace RalreNor.Screens.Big.MenuScreens.SpecialScreens
{
    public class MenuConfigEditScreen : AppEditableMenuScreen
    {
        public override event SwitchBigHandler SwitchBigEvent;
        public override SwitchBigHandler RememberedSwitchBigHandler { get; set; }

        public MenuConfigEditScreen(string ID, string title)
            : base(ID, title, Container.GetID(Container.Type.Settings), Container.GetID(Container.Type.AppsAddNew), Engine.Lang.Get("items_selected"), Engine.Lang.Get("add_another"))
        {
            SetMethods(LoadItemsBG, ActualizeItems);
        }

        private void LoadItemsBG(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            lock (tempLock)
            {
                tempItems = new List<AbsButtonItem>();
            }
        }

        private void ActualizeItems()
        {
        }

        protected override void MoveToScreen(Container.Type nextScreenType, object tag)
        {
            // No change-to-small event is passed when navigating from this screen.
            Container.MoveFromBigScreen(ID, nextScreenType, SwitchBigEvent, null, tag);
        }
    }
}
