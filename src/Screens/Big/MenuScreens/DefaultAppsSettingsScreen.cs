/*
 * Lets the user choose, per feature, between the app's own implementation and the system app. The
 * constructor loads four preferences from IsoStorage into Engine fields and lists camera, photos
 * and alarm as rows tagged with short keys. Pressing a row opens the choice screen with an
 * ItemObject whose callback is ItemChoosedMethod. The callback persists the picked index (0 =
 * app's own, 1 = system) and refreshes the row subtitles. The flashlight preference is loaded and
 * saved by the same keys but has no row here.
 */
using Android.App;
using RalreNor.DataLayer;
using RalreNor.Helpers;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.Screens.Small.EditableScreens;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace RalreNor.Screens.Big.MenuScreens
{
    public class DefaultAppsSettingsScreen : MenuScreen
    {
        public DefaultAppsSettingsScreen(string ID, string title)
            : base(ID, MenuScreen.ItemType.Double, title)
        {
            // Loading happens in the constructor, so the Engine fields are set before any row
            // title is computed from them.
            LoadParam("DefaultApp_Photo", ref Engine.DefaultAppPhoto);

            LoadParam("DefaultApp_Gallery", ref Engine.DefaultAppGallery);

            LoadParam("DefaultApp_AlarmClock", ref Engine.DefaultAppAlarmClock);

            LoadParam("DefaultApp_Flashlight", ref Engine.DefaultAppFlashlight);

            lock (itemsLock)
            {
                yTopItemIncrement = 0;

                items.Clear();
                // The last string is the row's tag, which GetSelectedIndex and ItemChoosedMethod
                // match on.
                items.Add(new DoubleButtonItem(DoubleButtonItem.Type.Photo, Engine.Lang.Get("camera"), "", "", "", "camera", DoubleButtonItem.BackgroundType.Blue) { DrawExtraWideShadow = false });
                items.Add(new DoubleButtonItem(DoubleButtonItem.Type.Gallery, Engine.Lang.Get("photos"), "", "", "", "photos", DoubleButtonItem.BackgroundType.Blue) { DrawExtraWideShadow = false });
                items.Add(new DoubleButtonItem(DoubleButtonItem.Type.AlarmClock, Engine.Lang.Get("alarm"), "", "", "", "alarm", DoubleButtonItem.BackgroundType.Blue) { DrawExtraWideShadow = false });

                // SetItemTitles addresses rows by position, so this insertion order must stay
                // camera, photos, alarm.
                SetItemTitles();

                helperLines.Clear();
                string helper = Engine.Lang.Get("default_apps_helper");
                TokenizeHelperString(helper);
                InitializeHelperLines();
            }
        }

        /// <summary>
        /// A missing key defaults to "koala" and is written back, so later loads find it. When the
        /// key exists, only the exact value "koala" maps to Koala, and any other stored value
        /// becomes SystemApp.
        /// </summary>
        private void LoadParam(string key, ref Engine.DefaultAppType appTypeItem)
        {
            if (!IsoStorage.Contains(key))
            {
                appTypeItem = Engine.DefaultAppType.Koala;
                IsoStorage.Save(key, "koala");
                return;
            }

            string value = IsoStorage.Load(key);
            appTypeItem = (value == "koala") ? Engine.DefaultAppType.Koala : Engine.DefaultAppType.SystemApp;
        }

        private void SetItemTitles()
        {
            items[0].SmallTitle = GetTitle(Engine.DefaultAppPhoto);
            items[1].SmallTitle = GetTitle(Engine.DefaultAppGallery);
            items[2].SmallTitle = GetTitle(Engine.DefaultAppAlarmClock);
        }

        private string GetTitle(Engine.DefaultAppType appType)
        {
            return Engine.Lang.Get((appType == Engine.DefaultAppType.Koala) ? "koala_app" : "system_app");
        }

        protected override void ContentPressedItemLogic(AbsButtonItem item)
        {
            SelectItem(item);
            base.ContentPressedItemLogic(item);
        }

        protected override void IconPressedItemLogic(AbsButtonItem item)
        {
            SelectItem(item);
            base.IconPressedItemLogic(item);
        }

        /// <summary>
        /// The ItemObject's next screen is this screen's own ID, so OK on the choice screen comes
        /// back here.
        /// </summary>
        private void SelectItem(AbsButtonItem item)
        {
            string title = item.Title;
            string helperText = "";

            List<string> itemTitles = new List<string>();
            itemTitles.Add(Engine.Lang.Get("koala_app"));
            itemTitles.Add(Engine.Lang.Get("system_app_short"));

            List<string> itemIDs = new List<string>();
            // The ItemIDs order matches the indices that GetSelectedIndex and SaveParam use: 0 is
            // "koala" and 1 is the system app.
            itemIDs.Add("koala");
            itemIDs.Add("system_app");

            ChooseItemScreen.ItemObject chooseScreenItem = new ChooseItemScreen.ItemObject(title, helperText, itemTitles, itemIDs, ID);
            string tag = (string)item.Tag;
            chooseScreenItem.SelectedIndex = GetSelectedIndex(tag);
            chooseScreenItem.ItemChoosedMethod = ItemChoosedMethod;
            // The row tag travels as ItemObject.Tag and returns as ChoosedItemObject.ItemID in the
            // callback.
            chooseScreenItem.Tag = tag;

            MoveToScreen(Container.Type.SelectDefaultApp, chooseScreenItem);
        }

        /// <summary>
        /// Maps the current Engine setting to the option index. With DefaultAppAlarmClock set to
        /// SystemApp, "alarm" gives 1. Unknown tags fall back to 0.
        /// </summary>
        private int GetSelectedIndex(string tag)
        {
            if (tag == "camera")
            {
                if (Engine.DefaultAppPhoto == Engine.DefaultAppType.Koala)
                    return 0;
                else
                    return 1;
            }

            if (tag == "photos")
            {
                if (Engine.DefaultAppGallery == Engine.DefaultAppType.Koala)
                    return 0;
                else
                    return 1;
            }

            if (tag == "alarm")
            {
                if (Engine.DefaultAppAlarmClock == Engine.DefaultAppType.Koala)
                    return 0;
                else
                    return 1;
            }

            if (tag == "flashlight")
            {
                if (Engine.DefaultAppFlashlight == Engine.DefaultAppType.Koala)
                    return 0;
                else
                    return 1;
            }

            return 0;
        }

        /// <summary>
        /// Runs while the choice screen is showing, so each tap is saved immediately and does not
        /// wait for OK.
        /// </summary>
        private void ItemChoosedMethod(ChooseItemScreen.ChoosedItemObject choosedItem)
        {
            if (choosedItem.ItemID == "camera")
            {
                SaveParam("DefaultApp_Photo", ref Engine.DefaultAppPhoto, choosedItem.SelectedItem);
            }

            if (choosedItem.ItemID == "photos")
            {
                SaveParam("DefaultApp_Gallery", ref Engine.DefaultAppGallery, choosedItem.SelectedItem);
            }

            if (choosedItem.ItemID == "alarm")
            {
                SaveParam("DefaultApp_AlarmClock", ref Engine.DefaultAppAlarmClock, choosedItem.SelectedItem);
            }

            if (choosedItem.ItemID == "flashlight")
            {
                SaveParam("DefaultApp_Flashlight", ref Engine.DefaultAppFlashlight, choosedItem.SelectedItem);
            }

            SetItemTitles();
        }

        private void SaveParam(string key, ref Engine.DefaultAppType appType, int selectedItem)
        {
            // Index 1 writes "systemApp". LoadParam reads any non-"koala" value as SystemApp, so
            // this round-trips.
            IsoStorage.Save(key, (selectedItem == 0) ? "koala" : "systemApp");
            appType = (selectedItem == 0) ? Engine.DefaultAppType.Koala : Engine.DefaultAppType.SystemApp;
        }

    }
}
