/*
 * Lists every SetItem of Container.SetAdapter as a two-line row showing the localized title and
 * the label of its selected value, grouped under the adapter's categories. Each navigation
 * re-registers LoadItemsBG so the rows reflect current values, and on Android 6 and newer it shows
 * the initial permissions dialog. Rows target the SettingsDetail screen with their SetItem as tag.
 * MoveToScreen checks the SetItem's Title key against a fixed set of keys to open dedicated
 * screens, dialogs, the system settings app or the Upgrade screen, and otherwise sets the target
 * screen's title and navigates normally.
 */
using Android.Content;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using static RalreNor.DataLayer.SettingsAdapter;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.Helpers;
using RalreNor.AndroidHelpers.Receivers;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.AndroidHelpers;
using RalreNor.Screens.Components;

namespace RalreNor.Screens.Big.MenuScreens
{
    class SettingsScreen : MenuScreen
    {
        /// <summary>
        /// Declared with new rather than override, so code calling through a MenuScreen reference
        /// reaches the base member, not this one.
        /// </summary>
        public new virtual event SwitchBigHandler SwitchBigEvent;
        public new virtual SwitchBigHandler RememberedSwitchBigHandler
        {
            get;
            set;
        }

        public override event ChangeToSmallHandler ChangeToSmallEvent;
        public override ChangeToSmallHandler RememberedChangeToSmallHandler
        {
            get;
            set;
        }

        public SettingsScreen(string ID, string title = "")
            : base(ID, ItemType.Double, title)
        {
            drawCategorized = true; //submenus from settings screen are categorized
        }

        protected override void OnNavigated(bool firstNavigation)
        {
            // Reloads on every navigation, not only the first, so values changed in the detail
            // screen show up on return.
            InitializeLazyLoadMethods(LoadItemsBG);

            if (PermissionHelper.IsAndroid6AndNewer())
            {
                PermissionHelper.ShowInitialPermissionsDialog();
            }
        }


        /// <summary>
        /// Left empty so a generic reset keeps the scroll position; ResetScroll performs the base
        /// reset on demand.
        /// </summary>
        public override void ResetScreen()
        {
        }

        public void ResetScroll()
        {
            base.ResetScreen();
        }

        private void LoadItemsBG(object sender, DoWorkEventArgs e)
        {
            lock (tempLock)
            {
                // Both IDs point at the SettingsDetail screen, and the Locked flag is copied from
                // the setting.
                tempItems = new List<AbsButtonItem>();
                for (int i = 0; i < Container.SetAdapter.Items.Count; i++)
                {
                    SetItem sitem = Container.SetAdapter.Items[i];
                    DoubleButtonItem item = new DoubleButtonItem(DoubleButtonItem.Type.Settings,
                        Engine.Lang.Get(sitem.Title),
                        Engine.Lang.GetCorrectLanguageLabel(sitem, sitem.SelectedItem),
                        Container.GetID(Container.Type.SettingsDetail), Container.GetID(Container.Type.SettingsDetail),
                        (object)sitem, DoubleButtonItem.BackgroundType.Blue);
                    item.DrawExtraWideShadow = true;

                    item.Locked = sitem.Locked;

                    tempItems.Add(item);
                }
            }

            lock (itemsLock)
            {
                // Category names are copied as they are, without passing through Engine.Lang.
                categories.Clear();
                categories = new Dictionary<int, string>();
                foreach (var cat in Container.SetAdapter.Categories)
                {
                    categories.Add(cat.Key, cat.Value);
                }
            }
        }

        protected override void MoveToScreen(Container.Type nextScreenType, object tag)
        {
            // Keys are checked in order and the first match returns; password_protect and
            // fast_access_feature only redirect to Upgrade in the Silver edition and otherwise
            // fall through to normal navigation.
            if (tag != null)
            {
                SetItem si = (SetItem)tag;

                if (si.Title == "sos_button_settings")
                {
                    base.MoveToScreen(Container.Type.SOSSettingsScreen, null);
                    return;
                }

                if (si.Title == "default_apps")
                {
                    base.MoveToScreen(Container.Type.DefaultAppsSettings, null);
                    return;
                }

                if (si.Title == "about_app")
                {
                    base.MoveToScreen(Container.Type.AboutApp, tag);
                    return;
                }

                if (si.Title == "other_settings")
                {
                    Container.AppsAdapter.StartApplicationActivity("com.android.settings");
                    return;
                }

                if (si.Title == "menu_items")
                {
                    base.MoveToScreen(Container.Type.MenuConfigEdit, tag);
                    return;
                }

                if (si.Title == "back_to_system")
                {
                    DefaultLauncherHelper.ShowLauncherDialog();
                    return;
                }

                if (si.Title == "default_sms_app")
                {
                    SMSHelper.HandleKitKatSMSDialog_Force(true);
                    return;
                }

                if (si.Title == "gold_activate" || si.Title == "activate")
                {
                    base.MoveToScreen(Container.Type.Upgrade, null);
                    return;
                }

                if (si.Title == "password_protect")
                {
                    if (Engine.AppCurrentState == Engine.AppEditionType.Silver)
                    {
                        base.MoveToScreen(Container.Type.Upgrade, null);
                        return;
                    }
                }

                if (si.Title == "fast_access_feature")
                {
                    if (Engine.AppCurrentState == Engine.AppEditionType.Silver)
                    {
                        base.MoveToScreen(Container.Type.Upgrade, null);
                        return;
                    }
                }
            }

            //change title
            SetItem detailSi = (SetItem)tag;
            // With a null tag the cast yields null, so the target's title is left unchanged.
            if (detailSi != null)
            {
                string screenId = Container.GetID(nextScreenType);
                // The target big screen's title is set to the localized setting title before
                // navigation, so the detail screen shows it right away.
                Container.BigScreens[screenId].Title = Engine.Lang.Get(detailSi.Title);
            }

            base.MoveToScreen(nextScreenType, tag);
        }
    }
}
