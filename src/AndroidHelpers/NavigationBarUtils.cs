/*
 * Chooses and applies status-bar and navigation-bar visibility from two settings kept on Engine.
 * LoadSettingsFromStorage restores Engine.NotifPanel and Engine.SystemPanel from isolated storage,
 * writing defaults when nothing is stored, so it should run first. SetNavigationBar then maps the
 * pair onto one of six SystemUiVisibility flag sets and the window's fullscreen flags. On devices
 * with a permanent menu key, the navigation-bar setting is neither read nor applied.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;

using Microsoft.Xna.Framework;

using RalreNor.Helpers;


namespace RalreNor.AndroidHelpers
{
    public static class NavigationBarUtils
    {
        #region "SystemUiVisibility"

        /// <summary>
        /// The six values cover each top (status bar) and bottom (navigation) choice; Visible is 0,
        /// so topShown_bottomShown clears every flag.
        /// </summary>
        private static int topShown_bottomShown = (int)SystemUiFlags.Visible;
        private static int topShown_bottomHidden = (int)(SystemUiFlags.HideNavigation | SystemUiFlags.ImmersiveSticky);
        private static int topShown_bottomImmersive = (int)SystemUiFlags.LowProfile;

        private static int topHidden_bottomShown = (int)SystemUiFlags.Fullscreen;
        private static int topHidden_bottomHidden = (int)(SystemUiFlags.HideNavigation | SystemUiFlags.Fullscreen
            | SystemUiFlags.ImmersiveSticky);
        private static int topHidden_bottomImmersive = (int)(SystemUiFlags.LowProfile | SystemUiFlags.Fullscreen);

        #endregion       
        public static void LoadSettingsFromStorage()
        {
            var valueNotif = IsoStorage.Load("NotifBar_Settings");
            // Missing or empty storage defaults to Hidden and saves it; a stored value matching
            // neither enum name leaves NotifPanel as it was.
            if (String.IsNullOrEmpty(valueNotif))
            {
                Engine.NotifPanel = Engine.NotifPanelType.Hidden;                
                IsoStorage.Save("NotifBar_Settings", Engine.NotifPanel.ToString());
            }
            else
            {
                if (valueNotif == Engine.NotifPanelType.Hidden.ToString())
                    Engine.NotifPanel = Engine.NotifPanelType.Hidden;
                else if (valueNotif == Engine.NotifPanelType.Shown.ToString())
                    Engine.NotifPanel = Engine.NotifPanelType.Shown;                
            }

            // FullScreen is set before the menu-key check, so devices with a permanent key always
            // get it and skip the stored setting.
            Engine.SystemPanel = Engine.SystemPanelType.FullScreen;

            if (ViewConfiguration.Get(Android.App.Application.Context).HasPermanentMenuKey)
            {
                return;
            }

            var value = IsoStorage.Load("NavigationBar_Settings");
            if (String.IsNullOrEmpty(value))
            {
                // With nothing stored, API 14–18 default to LowProfile and API 19 and above to
                // FullScreen. Older versions keep FullScreen from above, and the choice is saved.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.IceCreamSandwich && Build.VERSION.SdkInt < BuildVersionCodes.Kitkat)
                    Engine.SystemPanel = Engine.SystemPanelType.LowProfile;
                else if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                    Engine.SystemPanel = Engine.SystemPanelType.FullScreen;

                IsoStorage.Save("NavigationBar_Settings", Engine.SystemPanel.ToString());
            }
            else
            {
                // Values are stored and compared as enum names, and an unrecognised name keeps
                // FullScreen.
                if (value == Engine.SystemPanelType.LowProfile.ToString())
                    Engine.SystemPanel = Engine.SystemPanelType.LowProfile;
                else if (value == Engine.SystemPanelType.FullScreen.ToString())
                    Engine.SystemPanel = Engine.SystemPanelType.FullScreen;
                else if (value == Engine.SystemPanelType.Shown.ToString())
                    Engine.SystemPanel = Engine.SystemPanelType.Shown;
            }            

        }

        public static void SetNavigationBar(Engine.SystemPanelType panelType)
        {
            int value = 0;

            // Picks the flag set from Engine.NotifPanel and Engine.SystemPanel; for example,
            // Hidden with FullScreen gives HideNavigation | Fullscreen | ImmersiveSticky. If
            // SystemPanel matches none of the three, value stays 0.
            if (Engine.NotifPanel == Engine.NotifPanelType.Shown)
            {
                if (Engine.SystemPanel == Engine.SystemPanelType.Shown)
                    value = NavigationBarUtils.topShown_bottomShown;
                else if (Engine.SystemPanel == Engine.SystemPanelType.FullScreen)
                    value = NavigationBarUtils.topShown_bottomHidden;
                else if (Engine.SystemPanel == Engine.SystemPanelType.LowProfile)
                    value = NavigationBarUtils.topShown_bottomImmersive;
            }
            else
            {
                if (Engine.SystemPanel == Engine.SystemPanelType.Shown)
                    value = NavigationBarUtils.topHidden_bottomShown;
                else if (Engine.SystemPanel == Engine.SystemPanelType.FullScreen)
                    value = NavigationBarUtils.topHidden_bottomHidden;
                else if (Engine.SystemPanel == Engine.SystemPanelType.LowProfile)
                    value = NavigationBarUtils.topHidden_bottomImmersive;
            }

            // Window fullscreen flags are applied even on devices with a permanent menu key,
            // before the early return skips the UI visibility flags.
            SetSystemNotificationPanel();

            if (ViewConfiguration.Get(Android.App.Application.Context).HasPermanentMenuKey)
            {
                return;
            }

            
            // The same flags go on both the game view and the window's decor view.
            Microsoft.Xna.Framework.Game.Activity.Game.GameView.SystemUiVisibility = (StatusBarVisibility)value;
            Microsoft.Xna.Framework.Game.Activity.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)value;
        }

        public static void SetSystemNotificationPanel()
        {
            try
            {
                // Hidden clears ForceNotFullscreen and sets Fullscreen. Shown sets
                // ForceNotFullscreen, which keeps the status bar visible even if Fullscreen is
                // still set. Any exception here is ignored.
                if (Engine.NotifPanel == Engine.NotifPanelType.Hidden)
                {
                    Microsoft.Xna.Framework.Game.Activity.Window.ClearFlags(Android.Views.WindowManagerFlags.ForceNotFullscreen);
                    Microsoft.Xna.Framework.Game.Activity.Window.SetFlags(Android.Views.WindowManagerFlags.Fullscreen, Android.Views.WindowManagerFlags.Fullscreen);
                }
                else
                {
                    Microsoft.Xna.Framework.Game.Activity.Window.SetFlags(Android.Views.WindowManagerFlags.ForceNotFullscreen, Android.Views.WindowManagerFlags.ForceNotFullscreen);
                }
            }
            catch { }
        }
    }

}
