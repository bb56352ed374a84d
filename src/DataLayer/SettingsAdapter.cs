/*
 * Builds the launcher's settings rows, with defaults picked by edition, build flags, UI language
 * and Android version. It then overlays the selection indexes saved under "app_settings" in
 * isolated storage and copies each row's chosen option into static Engine fields. At start-up
 * LoadAndSetSystemParams runs fill, load and apply in that order with userHasClicked false. The
 * settings screen later calls SetSystemParam with true, which may also navigate, rebuild the
 * screen container, save, ask for confirmation or restart the app. Rows are matched by their Title
 * string, and only the option index is stored. The VR-mode and language dialogs keep the pending
 * row in fields until their button callbacks run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.AndroidHelpers;
using RalreNor.Screens;
using Android.App;
using RalreNor.Screens.Components.Keyboards;
using Android.Content.PM;
using RalreNor.Screens.Components.Keyboards.Japan;
using RalreNor.Screens.Big.MenuScreens;
using Microsoft.Xna.Framework;
using RalreNor.Helpers.FontHelpers;
using Android.Media;
using RalreNor.Helpers;
using RalreNor.Screens.Components;
using Android.OS;
using Android.Content;

namespace RalreNor.DataLayer
{
    /// <summary>
    /// Owns the ordered list of settings rows and the category headers placed between them, and
    /// turns a row's selected option into engine state.
    /// </summary>
    public class SettingsAdapter
    {
        /// <summary>
        /// The list order is the display order. When Titles repeat, both loading and saving act on
        /// the first row with that Title.
        /// </summary>
        public List<SetItem> Items = new List<SetItem>();
        /// <summary>
        /// Maps an index in Items to the translated caption of the header shown before that row.
        /// Each key is Items.Count at the moment the header is added, so the header lands before
        /// the next row added. For example, after the Silver activation row is added the
        /// "accessibility" key is 1, which puts it before color_theme.
        /// </summary>
        public Dictionary<int, string> Categories = new Dictionary<int, string>();

        private string settingsLanguage;
        /// <summary>
        /// The language row that was current when the language dialog opened, so
        /// CancelLanguagePressed can move its selection back.
        /// </summary>
        private SettingsAdapter.SetItem settingsSetItem;

        /// <summary>
        /// The VR state the vr_mode row asks for. Only ChangeVRMode copies it into Engine.IsVRmode,
        /// so while the confirmation dialog is open the engine keeps its old value.
        /// </summary>
        private bool setVRmode;
        /// <summary>
        /// The vr_mode row that NotStartVRMode resets to index 1 ("turned_off"). It must be
        /// assigned before that method runs, which is why StopVRMode looks it up first.
        /// </summary>
        private SetItem vrSetItem;
        /// <summary>
        /// The language picked in the dialog. ChangeLanguageButtonPressed saves its first code.
        /// </summary>
        private LanguageHelper.LanguageObject settingsNewLanguage;

        private object backImageLock = new object();

        /// <summary>
        /// Start-up path. Defaults are rebuilt, saved selections are laid over them, and then every
        /// row is applied with userHasClicked false, so most rows only set Engine fields without
        /// navigating or showing dialogs.
        /// </summary>
        public void LoadAndSetSystemParams()
        {
            // Must run before loading, because stored indexes are written onto the rows created
            // here. A stored key with no matching row is ignored.
            FillDefaultSettings();
            LoadSettingsItemsFromStorage();
            // Set System settings
            for (int i = 0; i < Items.Count; i++)
            {
                // Rows are applied in list order, and later rows read state set by earlier ones.
                // screen_rotation, for example, checks Engine.IsVRmode, which the earlier vr_mode
                // row has already set. If VR ends up on, ChangeVRMode first sets rotation off, and
                // the screen_rotation row then forces it off again whatever its own option says.
                SetSystemParam(Items[i], false);
            }
        }

        /// <summary>
        /// Clears and recreates every row and header. Each SelectedItem set here is only a default
        /// index into that row's option list, and LoadSettingsItemsFromStorage may replace it.
        /// </summary>
        private void FillDefaultSettings()
        {
            Items.Clear();
            Categories.Clear();

            // Activation button for Bronze version
            if (Engine.AppEdition == Engine.AppEditionType.Silver)
            {
                // The activation row is built only in the Silver edition. It is hidden when the
                // licence-server flag is on and the current state is already Gold.
                bool show = true;

                // Hide when already activated through the licence server
                if (Activity1.IS_ACTIVATE_LICENCE_SERVER && Engine.AppCurrentState == Engine.AppEditionType.Gold)
                {
                    show = false;
                }
                if (show)
                {
                    // Both variants offer the single option "gold_unlock" and differ only in
                    // Title. SetSystemParam has no branch for either Title.
                    if (Activity1.IS_JALDARA || Activity1.IS_ACTIVATE_LICENCE_SERVER)
                    {
                        Items.Add(new SetItem("activate", new List<string>() { "gold_unlock" }));
                    }
                    else
                    {
                        Items.Add(new SetItem("gold_activate", new List<string>() { "gold_unlock" }));
                    }
                    // Keyed after the activation row is added, so this header appears only
                    // together with that row.
                    Categories.Add(Items.Count, Engine.Lang.Get("accessibility"));
                }
            }

            // Defaults to index 0, "dark". SetSystemParam maps "dark" and "light" to their own
            // ThemeType and every other option, including theme_custom, to CustomBackground.
            Items.Add(new SetItem("color_theme", new List<string>() { "dark", "light", "theme_bananas", "theme_deap_sea", "theme_forest", "theme_avenue", "theme_passion", "theme_custom" }) { SelectedItem = 0 });
            SetItem mainScreenItem, largeFontItem, 
                contrastItem, animationItem, systemPanelItem, notifPanelItem, 
                backHardwareButtonItem, screenRotationItem, speechRecognizerItem, 
                deliverySmsButtonItem, contactTappingItem, keyboardTypeItem, keyboardLayoutTypeItem, vibrationItem, 
                soundItem, pwItem, allowDeleteItem, timeItem, readItemsItem;

            // Settings - Main screen
            mainScreenItem = new SetItem("main_screen", new List<string>() { "main_screen_phone_keypad", "main_screen_menu" });
            mainScreenItem.HelperString_OneLine = "main_screen_helper";
            // The home screen defaults to the menu (index 1), except under IS_JALDARA, where it
            // defaults to the phone keypad (index 0).
            mainScreenItem.SelectedItem = 1;
            if (Activity1.IS_JALDARA)
                mainScreenItem.SelectedItem = 0;
            Items.Add(mainScreenItem);

            // Settings - Large font
            largeFontItem = new SetItem("text_size", new List<string>() { "normal", "large" });
            Items.Add(largeFontItem);

            // Settings - Increase contrast
            contrastItem = new SetItem("increase_contrast", new List<string>() { "yes", "no" }) { SelectedItem = 1 };
            Items.Add(contrastItem);

            // Settings - Turn off animations
            animationItem = new SetItem("animations", new List<string>() { "turned_on", "turned_off" });
            Items.Add(animationItem);

            // Settings - Advanced features
            Categories.Add(Items.Count, Engine.Lang.Get("advanced_features"));

            // SetSystemParam turns text-to-speech on for any option except "no" and reads
            // immediately only for "read_immediately". The bottom button carries the Android
            // accessibility-settings intent action string.
            readItemsItem = new SetItem("read_items", new List<string> { "read_immediately", "read_on_long_press", "no" })
            {
                HelperString_OneLine = "read_items_helper",
                SelectedItem = 1,
                BottomItems = new List<SmallButtonItem> {
                    new SmallButtonItem(SmallButtonItem.Type.Settings, Engine.Lang.Get("settings_acess"), "", "", "android.settings.ACCESSIBILITY_SETTINGS", SmallButtonItem.BackgroundType.Blue)
                },
                BottomHelperString = "read_items_bottom"
            };
            // Overrides the initializer's SelectedItem. IS_JAPAN defaults to reading immediately
            // (0), every other build to reading on long press (1).
            readItemsItem.SelectedItem = (Activity1.IS_JAPAN) ? 0 : 1;

            Items.Add(readItemsItem);

            // Settings - Open Speech recognizer
            speechRecognizerItem = new SetItem("speech_recognition", new List<string> { "yes", "no" })
            {
                HelperString_OneLine = "speech_recognition_helper",
                BottomHelperString = "speech_recognition_bottom"
            };
            // No SelectedItem is given, so dictation defaults to index 0, "yes".
            Items.Add(speechRecognizerItem);

            // Settings - VR MODE
            if (Activity1.ALLOW_VR_MODE && Activity1.IS_RENDATEC == false)
            {
                SetItem vrModeItem = new SetItem("vr_mode", new List<string>() { "turned_on", "turned_off" })
                {
                    // Defaults to off (index 1). The bottom button passes the VR settings screen's
                    // ID from Container.GetID.
                    SelectedItem = 1,
                    HelperString_OneLine = "vr_mode_helper",
                    BottomItems = new List<SmallButtonItem> { new SmallButtonItem(SmallButtonItem.Type.Settings, Engine.Lang.Get("vr_mode_button"), "", "", Screens.Container.GetID(Screens.Container.Type.VRSettingsScreen), SmallButtonItem.BackgroundType.Blue) },
                    BottomHelperString = "vr_mode_bottom"
                };
                Items.Add(vrModeItem);
            }

            // Settings - Keyboard
            Categories.Add(Items.Count, Engine.Lang.Get("keyboard"));
            // Japanese builds put the flick keyboard first, so default index 0 means
            // "japan_flick_keyboard_input" there and "multitap" elsewhere. The same stored index
            // therefore names different keyboards in the two lists.
            keyboardTypeItem = (Activity1.IS_JAPAN) ? new SetItem("keyboard_type", new List<string> { "japan_flick_keyboard_input", "multitap", "qwerty_slide", "abcde", "qwerty_standard" })
                : new SetItem("keyboard_type", new List<string> { "multitap", "qwerty_slide", "abcde", "qwerty_standard" });
            Items.Add(keyboardTypeItem);
            keyboardLayoutTypeItem = new SetItem("keyboard_layout_type", new List<string> { "layout_qwerty", "layout_qwertz", "layout_azerty", "layout_russian_cyrillic" });
            // The layout default follows the loaded UI language. Czech, Slovak and German give
            // QWERTZ (1), French gives AZERTY (2) and Russian gives Cyrillic (3). Any other
            // language keeps the constructor's 0, QWERTY.
            LanguageHelper.LanguageName lang = Engine.Lang.GetLoadedLanguage();
            switch (lang)
            {
                case LanguageHelper.LanguageName.Czech:
                case LanguageHelper.LanguageName.Slovak:
                case LanguageHelper.LanguageName.German:
                    keyboardLayoutTypeItem.SelectedItem = 1;
                    break;
                case LanguageHelper.LanguageName.French:
                    keyboardLayoutTypeItem.SelectedItem = 2;
                    break;
                case LanguageHelper.LanguageName.Russian:
                    keyboardLayoutTypeItem.SelectedItem = 3;
                    break;
            }
            Items.Add(keyboardLayoutTypeItem);

            // Settings - Vibration
            vibrationItem = new SetItem("keyboard_vibration", new List<string>() { "turned_off", "short", "normal", "long", "extra_long" })
            {
                SelectedItem = 1
            };
            // IS_RENDATEC replaces the row with one defaulting to index 2, "normal". Every other
            // build keeps index 1, "short".
            if (Activity1.IS_RENDATEC) // Set normal vibration as default
            {
                vibrationItem = new SetItem("keyboard_vibration", new List<string>() { "turned_off", "short", "normal", "long", "extra_long" }) { SelectedItem = 2 };
            }
            Items.Add(vibrationItem);

            // Settings - Sound
            soundItem = new SetItem("keyboard_sound", new List<string>() { "sound_off", "sound_25", "sound_50", "sound_75", "sound_100" })
            {
                SelectedItem = 1
            };
            Items.Add(soundItem);

            // Settings - App management
            Categories.Add(Items.Count, Engine.Lang.Get("app_management"));

            // Injecting language
            SetItem langItem = new SetItem("language", null);
            langItem.Items = new List<ItemString>();
            foreach (LanguageHelper.LanguageObject lo in Engine.Lang.Languages)
            {
                string _langPath = lo.Path;
                // Looks the same entry up again by Path. The label is its LanguageLabel, or the
                // path itself when no entry matches.
                LanguageHelper.LanguageObject langObj = Engine.Lang.Languages.FirstOrDefault(x => x.Path == _langPath);
                string label = (langObj != null) ? langObj.LanguageLabel : _langPath;

                langItem.Items.Add(new ItemString(_langPath) { LanguageLabelItem = label });
            }
            // Sorting uses ItemString.CompareTo, which orders by label when both labels are
            // non-empty and by path otherwise. The default selection below must therefore run
            // after the sort.
            langItem.Items.Sort();
            langItem.DoNotTranslateItems = true;
            langItem.LoadLanguageLabels = true;

            // Selects the first sorted option whose language Codes contain the phone culture's
            // three-character code. If none matches, the selection stays at 0.
            string lcode = Engine.Lang.GetSelectedPhoneCulture3Chars();

            for (int i = 0; i < langItem.Items.Count; i++)
            {
                LanguageHelper.LanguageObject it = Engine.Lang.Languages.FirstOrDefault(x => x.Path == langItem.Items[i].Item);
                if (it != null && it.Codes.Contains(lcode))
                {
                    langItem.SelectedItem = i;
                    break;
                }
            }

            Items.Add(langItem);

            // Settings - SOS button
            Items.Add(new SetItem("sos_button_settings", new List<string>() { "tap_to_change" }));

            // Settings - Password protect
            pwItem = new SetItem("password_protect", new List<string> { "yes", "no" })
            {
                // Defaults to index 1, "no".
                HelperString_OneLine = "password_protect_helper",
                SelectedItem = 1,
            };
            // Locked in the Silver state.
            if (Engine.AppCurrentState == Engine.AppEditionType.Silver)
                pwItem.Locked = true;
            Items.Add(pwItem);


            // Settings - Other
            Categories.Add(Items.Count, Engine.Lang.Get("other"));

            // Settings - Allow delete
            allowDeleteItem = new SetItem("allow_delete", new List<string>() { "yes", "no" })
            {
                HelperString_OneLine = "allow_delete_helper"
            };
            Items.Add(allowDeleteItem);

            // Settings - Time format
            timeItem = new SetItem("time_format", new List<string>() { "time_24", "time_12" });
            // Languages that use a 12-hour clock default to "time_12".
            if (Engine.Lang.Is12HourLanguage())
                timeItem.SelectedItem = 1;
            Items.Add(timeItem);

            // Settings - Screen rotation allowed
            screenRotationItem = new SetItem("screen_rotation", new List<string>() { "yes", "no" })
            {
                HelperString_OneLine = "screen_rotation_helper"
            };
            Items.Add(screenRotationItem);

            // Settings - Back Button
            backHardwareButtonItem = new SetItem("back_button", new List<string>() { "active", "inactive" })
            {
                SelectedItem = 0,
                HelperString_OneLine = "hardware_btn_helper"
            };
            Items.Add(backHardwareButtonItem);

            // Settings - Delivery sms
            if (AndroidPhoneUtils.IsSMSDeliverySupported())
            {
                deliverySmsButtonItem = new SetItem("sms_delivery_button", new List<string>() { "yes", "no" })
                {
                    HelperString_OneLine = "sms_delivery_button_helper"
                };
                Items.Add(deliverySmsButtonItem);
            }
            else
            {
                Engine.SMSDeliveryActive = false;
            }

            // Settings - Tap on contact to see details/call
            contactTappingItem = new SetItem("tap_on_contact", new List<string>() { "opens_detail", "starts_call" })
            {
                HelperString_OneLine = "tap_on_contact_helper"
            };
            Items.Add(contactTappingItem);


            // Settings - Fast access part
            Categories.Add(Items.Count, Engine.Lang.Get("home_screen_buttons"));

            // Settings - Home Button
            SetItem homeButtonItem = new SetItem("home_button",
                new List<string>() { "inactive" , "sos_button" , "hide_app" , "other_app", "new_message",
                "received_messages_long", "add_contact_new", "calls", "camera", "gallery", "alarm", "flashlight", "apps" });
            // Key 4 places the "features" sub-header before option 4, "new_message". The options
            // are 0 inactive, 1 sos_button, 2 hide_app, 3 other_app, 4 new_message.
            homeButtonItem.Categories.Add(4, "features");
            // vr_mode is appended last, so the indexes of the other options are the same whether
            // or not VR is allowed.
            if (Activity1.ALLOW_VR_MODE == true)
                homeButtonItem.Items.Add(new ItemString("vr_mode"));
            // IS_RENDATEC defaults to sos_button (1), other builds to new_message (4). GetIndex
            // returns 0, "inactive", when the option is missing. IS_JALDARA then overrides the
            // choice with index 2, "hide_app".
            homeButtonItem.SelectedItem = GetIndex(homeButtonItem, (Activity1.IS_RENDATEC) ? "sos_button" : "new_message");
            if (Activity1.IS_JALDARA)
            {
                homeButtonItem.SelectedItem = 2;
            }

            Items.Add(homeButtonItem);

            // Settings - Fast access feature - long press
            SetItem fastAccessItem = new SetItem("fast_access_feature",
                           new List<string>() { "sos_button", "hide_app", "other_app", "new_message",
                "received_messages_long", "add_contact_new", "calls", "camera", "gallery", "alarm", "flashlight", "apps" });
            // This long-press list has no "inactive" option, so the header key is 3 (new_message)
            // and the default index 0 is sos_button. The row is locked in the Silver state.
            fastAccessItem.Categories.Add(3, "features");
            if (Activity1.ALLOW_VR_MODE == true)
                fastAccessItem.Items.Add(new ItemString("vr_mode"));

            if (Engine.AppCurrentState == Engine.AppEditionType.Silver)
                fastAccessItem.Locked = true;
            Items.Add(fastAccessItem);

            // Settings - Clock Button
            SetItem clockButtonItem = new SetItem("tap_on_clock",
                           new List<string>() { "inactive", "hide_app", "other_app", "new_message",
                "received_messages_long", "add_contact_new", "calls", "camera", "gallery", "alarm", "flashlight", "apps" });
            // The default is index 0, "inactive", so SetSystemParam leaves Engine.CanClickOnClock
            // false until another option is chosen.
            clockButtonItem.Categories.Add(3, "features");
            if (Activity1.ALLOW_VR_MODE == true)
                clockButtonItem.Items.Add(new ItemString("vr_mode"));
            Items.Add(clockButtonItem);


            // Settings - System settings
            Categories.Add(Items.Count, Engine.Lang.Get("system_settings"));

            // Settings - default apps
            Items.Add(new SetItem("default_apps", new List<string>() { "tap_to_change" }));
            // SDK 19 is Android 4.4. The default-SMS-app row is added only from that level on.
            if ((int)Build.VERSION.SdkInt >= 19) // DEFAULT SMS APP - version with Kitkat Android 4.4 and newer
                Items.Add(new SetItem("default_sms_app", new List<string>() { "tap_to_set" }));

            // The system-panel row is added only from API 14 and when the device has no permanent
            // menu key.
            if ((int)Build.VERSION.SdkInt >= 14 && Android.Views.ViewConfiguration.Get(Application.Context).HasPermanentMenuKey == false)
            {
                if ((int)Build.VERSION.SdkInt >= 19) // From Kitkat - with a bunch of layout flags
                {
                    // From SDK 19 there are three options and the default is index 2, fullscreen.
                    // Older devices get two options and default to lowprofile (index 1).
                    systemPanelItem = new SetItem("system_panel", new List<string>() { "shown", "lowprofile", "fullscreen" })
                    {
                        SelectedItem = 2,
                        HelperString_OneLine = "system_panel_helper"
                    };
                }
                else // Only dim navigation buttons implementation
                {
                    systemPanelItem = new SetItem("system_panel", new List<string>() { "shown", "lowprofile" })
                    {
                        SelectedItem = 1,
                        HelperString_OneLine = "system_panel_helper"
                    };
                }
                Items.Add(systemPanelItem);
            }

            // Settings - Notification panel
            notifPanelItem = new SetItem("notification_panel", new List<string>() { "panel-shown", "panel-hidden" }) { SelectedItem = 1, HelperString_OneLine = "notification_panel_helper" };

            Items.Add(notifPanelItem);

            // Information about app
            Categories.Add(Items.Count, Engine.Lang.Get("other_info"));
            // The info and action rows carry a single empty option. SetSystemParam has no branch
            // for their Titles, so applying them changes nothing.
            Items.Add(new SetItem("about_app", new List<string> { "" }));

            // Other settings
            Items.Add(new SetItem("other_settings", new List<string> { "" }));

            Items.Add(new SetItem("back_to_system", new List<string> { "" })); // Back to system launcher
        }


        /// <summary>
        /// Overlays saved selections. Each saved key that equals a row Title sets that first row's
        /// SelectedItem. The value is stored without checking it against the row's option count,
        /// and Convert.ToInt32 throws FormatException on non-numeric text.
        /// </summary>
        private void LoadSettingsItemsFromStorage()
        {
            // A missing "app_settings" entry is replaced by an empty string before parsing.
            Dictionary<string, string> settings = IsoStorage.ParseStringToDictionary(IsoStorage.Load("app_settings") ?? "");
            foreach (KeyValuePair<string, string> s in settings)
            {
                if (Items.Any(item => item.Title == s.Key))
                {
                    Items.First(item => item.Title == s.Key).SelectedItem = Convert.ToInt32(s.Value);
                }
            }
        }

        /// <summary>
        /// Applies one row. It reads the option string at SelectedItem and branches on Title.
        /// userHasClicked separates quiet start-up application from a user change, which may also
        /// save, navigate, rebuild or open dialogs. Titles without a branch do nothing.
        /// </summary>
        public void SetSystemParam(SetItem setItem, bool userHasClicked = false)
        {
            // SelectedItem must be a valid index into Items. Otherwise this line throws
            // ArgumentOutOfRangeException.
            string item = setItem.Items[setItem.SelectedItem].Item;
            if (setItem.Title == "color_theme")
            {
                // The old type and title are kept so the Gallery screen can restore them if the
                // user cancels picking an image.
                string oldTheme = Engine.ThemeTitle;
                Engine.ThemeType oldThemeTypeDelay = Engine.Theme;
                if (item == "light")
                {
                    Engine.Theme = Engine.ThemeType.Light;
                }
                else if (item == "dark")
                {
                    Engine.Theme = Engine.ThemeType.Dark;
                }
                else
                {
                    // Every theme_* option shares CustomBackground, so Engine.ThemeTitle is what
                    // tells them apart.
                    Engine.Theme = Engine.ThemeType.CustomBackground;
                }
                Engine.ThemeTitle = item;
                if (userHasClicked)
                {
                    // If theme is custom, start Gallery screen to load image
                    if (item == "theme_custom")
                    {
                        // redirect to Gallery, second parameter choose where to return if user cancels loading image
                        Screens.Container.NavigateToScreenDirect(Container.Type.Gallery, new Tuple<Engine.ThemeType, string>(oldThemeTypeDelay, oldTheme));
                    }
                    else
                    {
                        // Assets are reloaded only when the ThemeType changes. Dark to light
                        // reloads everything, while theme_forest to theme_avenue (both
                        // CustomBackground) only reloads the background texture.
                        Screens.Container.LoadBackgroundTexture();
                        if (oldThemeTypeDelay != Engine.Theme)
                        {
                            Engine.Game.LoadAllAssetsAgain();
                        }
                    }
                }
                else // Load background when app starts only
                {
                    // At start-up only the custom theme needs work: its saved image is loaded
                    // once, if not already in memory.
                    if (item == "theme_custom" && Engine.BGImage.BackgroundImage == null)
                    {
                        Engine.BGImage.LoadSavedBackgroundImage();
                    }
                }
            }
            else if (setItem.Title == "vr_mode")
            {

                // A "VRMode_reset" value of "true" is used once. It is overwritten with "false",
                // VR is forced off, the row goes to index 1 and the selections are saved.
                string vrreset = IsoStorage.Load("VRMode_reset");

                if (string.IsNullOrEmpty(vrreset) == false && vrreset == "true")
                {
                    IsoStorage.Save("VRMode_reset", "false");

                    Engine.IsVRmode = false;
                    setItem.SelectedItem = 1;
                    SaveItemsToStorage();
                }
                else
                {

                    bool oldValue = Engine.IsVRmode;
                    setVRmode = (item == "turned_on");

                    // Saved before any dialog, so storage holds the user's choice while
                    // confirmation is pending. If the user declines, NotStartVRMode saves index 1
                    // again.
                    SaveItemsToStorage();

                    // Nothing happens when the requested state equals the current Engine.IsVRmode.
                    if (oldValue != setVRmode)
                    {
                        // Only a user turning VR on must confirm first. Turning it off, or any
                        // change applied at start-up, goes straight to ChangeVRMode.
                        if (setVRmode == true && userHasClicked == true)
                        {
                            // The row is kept for the dialog callbacks, which have no parameters.
                            vrSetItem = setItem;

                            // Show message
                            MessageObject message = new MessageObject("vr_mode",
                                new List<string>() { }, "start", "vr_cancel",
                                MessageObject.ButtonType.Blue, MessageObject.ButtonType.Gray,
                                MessageObject.IconType.CheckboxOK)
                            {
                                // Dismissing the dialog counts as declining, so the row and engine
                                // are reset the same way as with the gray button.
                                LeftButtonMethod = StartVRMode,
                                RightButtonMethod = NotStartVRMode,
                                DefaultCancelMethodHandler = NotStartVRMode,
                                HalfEmptyLines = true,
                                FontType = FontHelper.Type.TinyHelperText,
                                ButtonStyle = MessageObject.ButtonStyleType.TwoBigButtons
                            };
                            // The constructor's content lines are replaced by two translated lines
                            // with a one-space line between them.
                            message.ContentLines.Clear();
                            message.ContentLines.Add(Engine.Lang.Get("vr_start1"));
                            message.ContentLines.Add(" ");
                            message.ContentLines.Add(Engine.Lang.Get("vr_start2"));

                            Screens.Container.MsgBox.Show(message, true);
                        }
                        else
                        {
                            ChangeVRMode(userHasClicked);
                        }
                    }
                }
                // Runs on every vr_mode path, including start-up and the reset case. The return
                // skips the general branch chain below.
                Engine.Game.ResumeGameLoop();
                return;
            }
            else
            {
                if (setItem.Title == "time_format")
                {
                    if (item == "time_24")
                    {
                        Engine.HourFormat = Engine.HourFormatType.Hour24;
                    }
                    else if (item == "time_12")
                    {
                        Engine.HourFormat = Engine.HourFormatType.Hour12;
                    }
                }
                else if (setItem.Title == "main_screen")
                {
                    Engine.MainScreenType old = Engine.MainScreen;

                    if (item == "main_screen_phone_keypad")
                    {
                        Engine.MainScreen = Engine.MainScreenType.Keypad;
                    }
                    else if (item == "main_screen_menu")
                    {
                        Engine.MainScreen = Engine.MainScreenType.MenuDirect;
                    }
                    if (Engine.MainScreen != old)
                    {
                        // Only a user change realigns the home button. At start-up the saved
                        // home_button selection is kept.
                        if (userHasClicked)
                        {
                            // We have to change homeBtn settings, when moving between Menu direct and Keypad home screen
                            SetItem homeBtnItem = Items.First(x => x.Title == "home_button");
                            int index = 0;
                            if (Engine.MainScreen == Engine.MainScreenType.MenuDirect)
                            {
                                // For MenuDirect the home button gets sos_button (IS_RENDATEC) or
                                // new_message. For Keypad it gets "camera", which is index 8 in
                                // the home_button list.
                                index = GetIndex(homeBtnItem, (Activity1.IS_RENDATEC) ? "sos_button" : "new_message");
                            }
                            else
                            {
                                index = GetIndex(homeBtnItem, "camera");
                            }

                            homeBtnItem.SelectedItem = index;
                            // Passes true, but none of sos_button, new_message or camera is
                            // "other_app", so no app-picker navigation follows.
                            SetFastAccessParam(homeBtnItem.Items[homeBtnItem.SelectedItem].Item, ref Engine.InactiveHomeButton, homeBtnItem.Title, true);

                            // Saves the main-screen and home-button changes together.
                            SaveItemsToStorage();
                        }
                    }
                }
                else if (setItem.Title == "keyboard_vibration")
                {
                    // Any option not matched, including "turned_off", means no vibration.
                    if (item == "short")
                    {
                        Engine.Vibration = Engine.VibrationType.Short;
                    }
                    else if (item == "normal")
                    {
                        Engine.Vibration = Engine.VibrationType.Normal;
                    }
                    else if (item == "long")
                    {
                        Engine.Vibration = Engine.VibrationType.Long;
                    }
                    else if (item == "extra_long")
                    {
                        Engine.Vibration = Engine.VibrationType.ExtraLong;
                    }
                    else
                    {
                        Engine.Vibration = Engine.VibrationType.NoVibrations;
                    }
                }
                else if (setItem.Title == "keyboard_sound")
                {
                    // Returns at once, leaving the system music volume untouched.
                    if (item == "sound_off")
                    {
                        Engine.SoundActive = false;
                        return;
                    }

                    // The first IS_RENDATEC run is treated as a user click so the volume is set at
                    // start-up. The saved marker makes this happen only once. The screen-off
                    // timeout is 60 * 1000 ms, which is 60 seconds. Any exception from writing
                    // that system setting is ignored so start-up continues.
                    if (Activity1.IS_RENDATEC && string.IsNullOrEmpty(IsoStorage.Load("RENDATEC_first_run")))
                    {
                        userHasClicked = true;
                        IsoStorage.Save("RENDATEC_first_run", "started");
                        // Set screen off timeout on first start
                        try
                        {
                            Android.Provider.Settings.System.PutInt(((Context)Game.Activity).ContentResolver, Android.Provider.Settings.System.ScreenOffTimeout, 60 * 1000);
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                    // Sets the music stream to a share of its maximum. With a maximum of 15,
                    // sound_25 gives (int)3.75 = 3, sound_50 gives 7, sound_75 gives 11, and
                    // sound_100 falls through to 15. Exceptions from the audio service are
                    // ignored.
                    if (userHasClicked)
                    {
                        Engine.SoundActive = true;
                        try
                        {
                            AudioManager amanager = (AudioManager)Application.Context.GetSystemService(Context.AudioService);
                            int maxVol = amanager.GetStreamMaxVolume(Stream.Music);
                            int percent = maxVol;
                            if (item == "sound_25")
                            {
                                percent = (int)(maxVol * 0.25f);
                            }
                            else if (item == "sound_50")
                            {
                                percent = (int)(maxVol * 0.5f);
                            }
                            else if (item == "sound_75")
                            {
                                percent = (int)(maxVol * 0.75f);
                            }
                            amanager.SetStreamVolume(Stream.Music, percent, VolumeNotificationFlags.PlaySound);
                        }
                        catch { }
                    }
                }
                else if (setItem.Title == "keyboard_type")
                {
                    // Each option creates a fresh keyboard object. An option with no matching
                    // branch keeps the previous object, which is still reinitialized below.
                    if (item == "multitap")
                    {
                        Engine.SelectedTextKeyboard = Engine.TextKeyboardType.MultitapABC;
                        Engine.TextKeyboardObject = new ABCMultitapKeyboard();
                    }
                    else if (item == "abcde")
                    {
                        Engine.SelectedTextKeyboard = Engine.TextKeyboardType.ABCDEF;
                        Engine.TextKeyboardObject = new HalfScreenKeyboard(Engine.SelectedTextKeyboard);
                    }
                    else if (item == "qwerty")
                    {
                        Engine.SelectedTextKeyboard = Engine.TextKeyboardType.QWERTY;
                        Engine.TextKeyboardObject = new HalfScreenKeyboard(Engine.SelectedTextKeyboard);
                    }
                    else if (item == "qwerty_slide")
                    {
                        Engine.SelectedTextKeyboard = Engine.TextKeyboardType.SlidingQWERTY;
                        Engine.TextKeyboardObject = new SlidingKeyboard(Engine.SelectedTextKeyboard);
                    }
                    else if (item == "qwerty_standard")
                    {
                        Engine.SelectedTextKeyboard = Engine.TextKeyboardType.StandardPortraitQwerty;
                        Engine.TextKeyboardObject = new PortraitQwertyKeyboard();
                    }
                    else if (item == "japan_flick_keyboard_input")
                    {
                        Engine.SelectedTextKeyboard = Engine.TextKeyboardType.JapanMultitapKeyboard;
                        Engine.TextKeyboardObject = new JapanMultitapKeyboard();
                    }
                    // Reset
                    Engine.TextKeyboardObject.Initialize();
                    Engine.TextKeyboardObject.ResetLayout();
                    Engine.TextKeyboardObject.LoadContent();
                }
                else if (setItem.Title == "keyboard_layout_type")
                {
                    // The text keyboard and the landscape keyboard are rebuilt only when the
                    // layout really changes. At start-up the comparison is against Engine's
                    // current value.
                    Engine.LayoutKeyboardType old = Engine.SelectedLayout;
                    if (item == "layout_qwerty")
                    {
                        Engine.SelectedLayout = Engine.LayoutKeyboardType.QwertY;
                    }
                    else if (item == "layout_qwertz")
                    {
                        Engine.SelectedLayout = Engine.LayoutKeyboardType.QwertZ;
                    }
                    else if (item == "layout_azerty")
                    {
                        Engine.SelectedLayout = Engine.LayoutKeyboardType.AZerty;
                    }
                    else if (item == "layout_russian_cyrillic")
                    {
                        Engine.SelectedLayout = Engine.LayoutKeyboardType.RussianCyrilic;
                    }
                    if (Engine.SelectedLayout != old)
                    {
                        Engine.TextKeyboardObject.Initialize();
                        Engine.TextKeyboardObject.ResetLayout();
                        Engine.TextKeyboardObject.LoadContent();
                        Screens.Container.LandKeyboard.Initialize();
                        Screens.Container.LandKeyboard.LoadContent();
                    }
                }
                else if (setItem.Title == "text_size")
                {
                    Engine.LargeFontActive = (item == "large");
                }
                else if (setItem.Title == "increase_contrast")
                {
                    Engine.ContrastActive = (item == "yes");
                }
                else if (setItem.Title == "animations")
                {
                    Engine.AnimationsActive = (item == "turned_on");
                }
                else if (setItem.Title == "back_button")
                {
                    if (item == "active")
                    {
                        Engine.BackButtonActive = true;
                    }
                    else if (item == "inactive")
                    {
                        Engine.BackButtonActive = false;
                    }
                }
                else if (setItem.Title == "sos_button_position")
                {
                    if (item == "left")
                    {
                        Engine.SOSButtonPos = Engine.SOSButtonPosType.Left;
                    }
                    else if (item == "right")
                    {
                        Engine.SOSButtonPos = Engine.SOSButtonPosType.Right;
                    }
                }
                else if (setItem.Title == "allow_delete")
                {
                    Engine.AllowDelete = (item == "yes");
                }
                else if (setItem.Title == "allow_edit")
                {
                    Engine.AllowEdit = (item == "yes");
                }
                else if (setItem.Title == "read_items")
                {
                    // Any option other than "no" enables speech. Only "read_immediately" picks
                    // Immediately, and everything else, including "no", stores LongPress.
                    Engine.AllowTextToSpeech = (item != "no");
                    if (item == "read_immediately")
                    {
                        Engine.TextToSpeechInterval = Engine.TTSType.Immediately;
                    }
                    else
                    {
                        Engine.TextToSpeechInterval = Engine.TTSType.LongPress;
                    }
                }
                else if (setItem.Title == "screen_rotation")
                {
                    // VR mode always overrides this to false. This relies on the vr_mode row
                    // having been applied earlier in the list.
                    Engine.AllowScreenRotation = (item == "yes");
                    if (Engine.IsVRmode == true)
                        Engine.AllowScreenRotation = false;
                }
                else if (setItem.Title == "speech_recognition")
                {
                    Engine.AllowDictatingText = (item == "yes");
                }
                else if (setItem.Title == "sms_delivery_button")
                {
                    Engine.SMSDeliveryActive = (item == "yes");
                }
                else if (setItem.Title == "notification_panel")
                {
                    // The panel state is also saved under its own "NotifBar_Settings" key on every
                    // apply, including start-up. A full container rebuild happens only when a user
                    // change alters it.
                    Engine.NotifPanelType old = Engine.NotifPanel;
                    if (item == "panel-shown")
                    {
                        Engine.NotifPanel = Engine.NotifPanelType.Shown;
                    }
                    else if (item == "panel-hidden")
                    {
                        Engine.NotifPanel = Engine.NotifPanelType.Hidden;
                    }
                    IsoStorage.Save("NotifBar_Settings", Engine.NotifPanel.ToString());
                    if (Engine.NotifPanel != old)
                    {
                        if (userHasClicked)
                        {
                            NavigationBarUtils.SetNavigationBar(Engine.SystemPanel);
                            SaveItemsToStorage();
                            RecalculateContainer("notification_panel");
                        }
                    }
                }
                else if (setItem.Title == "system_panel")
                {
                    // The system-panel state is saved under "NavigationBar_Settings" on every
                    // apply. The selections are saved whenever the state changes, even at
                    // start-up.
                    Engine.SystemPanelType old = Engine.SystemPanel;
                    if (item == "shown")
                    {
                        Engine.SystemPanel = Engine.SystemPanelType.Shown;
                    }
                    else if (item == "fullscreen")
                    {
                        Engine.SystemPanel = Engine.SystemPanelType.FullScreen;
                    }
                    else if (item == "lowprofile")
                    {
                        Engine.SystemPanel = Engine.SystemPanelType.LowProfile;
                    }
                    IsoStorage.Save("NavigationBar_Settings", Engine.SystemPanel.ToString());
                    if (Engine.SystemPanel != old)
                    {
                        SaveItemsToStorage();
                        // Only a change into or out of FullScreen rebuilds the container. Shown to
                        // LowProfile, or back, only updates the bar.
                        if (old == Engine.SystemPanelType.FullScreen || Engine.SystemPanel == Engine.SystemPanelType.FullScreen)
                        {
                            NavigationBarUtils.SetNavigationBar(Engine.SystemPanel);
                            RecalculateContainer("system_panel");
                        }
                        else
                        {
                            NavigationBarUtils.SetNavigationBar(Engine.SystemPanel);
                        }
                    }
                }
                else if (setItem.Title == "fast_access_feature")
                {
                    // The three button rows share SetFastAccessParam, each writing into its own
                    // Engine field through ref.
                    SetFastAccessParam(item, ref Engine.FastAccessButton, setItem.Title, userHasClicked);
                }
                else if (setItem.Title == "home_button")
                {
                    SetFastAccessParam(item, ref Engine.InactiveHomeButton, setItem.Title, userHasClicked);
                }

                else if (setItem.Title == "tap_on_clock")
                {
                    SetFastAccessParam(item, ref Engine.ClockButton, setItem.Title, userHasClicked);
                    // The clock is clickable for any option except "inactive".
                    Engine.CanClickOnClock = !(Engine.ClockButton == Engine.FastAccessButtonType.Inactive);
                }
                else if (setItem.Title == "tap_on_contact")
                {
                    Engine.TapOnContact_OpenDetail = (item == "opens_detail");
                }
                else if (setItem.Title == "password_protect")
                {
                    // At start-up the stored yes/no is copied. A user choosing "yes" opens
                    // password setup on the settings detail screen and does not set
                    // PasswordProtect here. Choosing "no" clears it, with a toast, only if it was
                    // on.
                    if (userHasClicked == false)
                    {
                        Engine.PasswordProtect = (item == "yes");
                    }
                    else
                    {
                        if (item == "yes")
                        {
                            ((SettingsDetailScreen)Container.BigScreens[Container.GetID(Container.Type.SettingsDetail)]).SetNewPassword();
                        }
                        else if (item == "no")
                        {
                            if (Engine.PasswordProtect)
                            {
                                Operations.ShowToast(Engine.Lang.Get("password_deactivated"));
                                Engine.PasswordProtect = false;
                            }
                        }
                    }
                }
                else if (setItem.Title == "language")
                {
                    // At start-up this row has no effect in this method. A user change opens a
                    // confirmation dialog only when the chosen language differs from the one
                    // matching the stored culture code and exists in the list.
                    if (userHasClicked == true)
                    {
                        // Show change language request box
                        string langCode = Engine.Lang.GetSelectedPhoneCulture3Chars();
                        LanguageHelper.LanguageObject oldLang = Engine.Lang.Languages.FirstOrDefault(x => x.Codes.Contains(langCode));
                        LanguageHelper.LanguageObject newLang2 = Engine.Lang.Languages.FirstOrDefault(x => x.Path == setItem.Items[setItem.SelectedItem].Item);

                        if (oldLang != newLang2 && newLang2 != null)
                        {
                            // These fields are stashed for the dialog callbacks.
                            settingsNewLanguage = newLang2;
                            settingsSetItem = setItem;

                            MessageObject message = new MessageObject("language",
                                new List<string>() { "language_restart" }, "ok_big", "close",
                                MessageObject.ButtonType.Blue, MessageObject.ButtonType.Gray,
                                MessageObject.IconType.Settings)
                            {
                                LeftButtonMethod = ChangeLanguageButtonPressed,
                                RightButtonMethod = CancelLanguagePressed,
                                DefaultCancelMethodHandler = CancelLanguagePressed,
                                FontType = FontHelper.Type.TinyHelperText,
                                ButtonStyle = MessageObject.ButtonStyleType.TwoBigButtons
                            };
                            Screens.Container.MsgBox.Show(message, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns index to an array representing the index of provided itemstring in given setitem
        /// </summary>
        /// <param name="item"></param>
        /// <param name="itemString"></param>
        /// <returns></returns>
        public int GetIndex(SetItem item, string itemString)
        {
            for (int i = 0; i < item.Items.Count; i++)
            {
                if (item.Items[i].Item == itemString)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Full rebuild after a panel change. The settings ID is stored first so the rebuilt
        /// container can return to that row. The screens are then disposed, the screen size
        /// recalculated, the container created again and assets reloaded, in that order.
        /// </summary>
        private void RecalculateContainer(string settingsID)
        {
            // Back to system settings after restart
            Container.NavigateToSettings = settingsID;

            Container.DisposeAllScreens();
            Engine.Game.RecalculateScreen();
            Engine.Game.InitializeContainer();
            Engine.Game.LoadAllAssetsAgain();

            // Change navigation bar
            NavigationBarUtils.SetSystemNotificationPanel();
        }

        /// <summary>
        /// Confirm button: applies the pending VR state with a full rebuild but without reopening
        /// the settings screen.
        /// </summary>
        private void StartVRMode()
        { 
            ChangeVRMode(true);
        }
        /// <summary>
        /// Decline path. It turns both the requested and engine state off, moves the row to index
        /// 1, saves it, and hands the row to the settings detail screen's Tag. vrSetItem must
        /// already be set.
        /// </summary>
        private void NotStartVRMode()
        {
            setVRmode = false;
            Engine.IsVRmode = false;
            vrSetItem.SelectedItem = 1;
            SaveItemsToStorage();  
            Screens.Container.BigScreens[Container.GetID(Container.Type.SettingsDetail)].Tag = vrSetItem;
        }

        /// <summary>
        /// Lets other code turn VR off. Items.First throws InvalidOperationException when there is
        /// no vr_mode row, which FillDefaultSettings adds only with ALLOW_VR_MODE and without
        /// IS_RENDATEC.
        /// </summary>
        public void StopVRMode()
        {
            vrSetItem = Items.First(x => x.Title == "vr_mode");
            NotStartVRMode();
        }

        /// <summary>
        /// Copies setVRmode into the engine. For a user change it also rebuilds screen, container
        /// and assets, and with navigateToSettings it reopens the settings detail for the vr_mode
        /// row. Exceptions during that rebuild are ignored so the sensor step below still runs.
        /// </summary>
        public void ChangeVRMode(bool userHasClicked, bool navigateToSettings = false)
        {
            Engine.IsVRmode = setVRmode;

            try
            {
                if (userHasClicked == true)
                {
                    Engine.Game.RecalculateScreen();
                    Engine.Game.InitializeContainer();
                    Engine.Game.LoadAllAssetsAgain();

                    if (navigateToSettings == true)
                    {
                        vrSetItem = Items.First(x => x.Title == "vr_mode");
                        Screens.Container.NavigateToScreenDirect(Container.Type.SettingsDetail, vrSetItem);
                    }
                }
            }
            catch { }

            // Turning VR on disables rotation, creates the sensor listener the first time, starts
            // reading and recenters. Turning it off sets rotation allowed whatever the
            // screen_rotation row holds, and stops reading.
            if (Engine.IsVRmode)
            {
                Engine.AllowScreenRotation = false;
                if (Engine.Game.VRListener.IsInitialized == false)
                {
                    Engine.Game.VRListener.InitializeSensorListener();
                }
                Engine.Game.VRListener.StartSensorReading();
                Engine.Game.VRListener.CalibrateToCenter();
            }
            else
            {
                Engine.AllowScreenRotation = true;
                Engine.Game.VRListener.StopReading();
            }
        }

        /// <summary>
        /// Maps an option key to a FastAccessButtonType through ref. An unknown key leaves the
        /// field unchanged. "other_app" picked by a user also opens the one-app picker, passing the
        /// row Title so the picker knows which button it sets.
        /// </summary>
        private static void SetFastAccessParam(string it, ref Engine.FastAccessButtonType button, string itemTitle, bool userHasClicked)
        {
            if (it == "inactive")
            {
                button = Engine.FastAccessButtonType.Inactive;
            }
            else if (it == "hide_app")
            {
                button = Engine.FastAccessButtonType.HideApp;
            }
            else if (it == "other_app")
            {
                button = Engine.FastAccessButtonType.SystemApp;
                if (userHasClicked)
                {
                    Screens.Container.NavigateToScreenDirect(Container.Type.GetOneAppScreen, itemTitle);
                }
            }
            else if (it == "sos_button")
            {
                button = Engine.FastAccessButtonType.SOSButton;
            }
            else if (it == "new_message")
            {
                button = Engine.FastAccessButtonType.NewMessage;
            }
            else if (it == "received_messages_long")
            {
                button = Engine.FastAccessButtonType.ReceivedMessages;
            }
            else if (it == "add_contact_new")
            {
                button = Engine.FastAccessButtonType.AddContact;
            }
            else if (it == "calls")
            {
                button = Engine.FastAccessButtonType.Calls;
            }
            else if (it == "camera")
            {
                button = Engine.FastAccessButtonType.Camera;
            }
            else if (it == "gallery")
            {
                button = Engine.FastAccessButtonType.Gallery;
            }
            else if (it == "alarm")
            {
                button = Engine.FastAccessButtonType.Alarm;
            }
            else if (it == "flashlight")
            {
                button = Engine.FastAccessButtonType.Flashlight;
            }
            else if (it == "apps")
            {
                button = Engine.FastAccessButtonType.Apps;
            }
            else if (it == "vr_mode")
            {
                button = Engine.FastAccessButtonType.VRMode;
            }
        }

        /// <summary>
        /// Saves the first code of the chosen language as the phone culture and restarts the app.
        /// settingsNewLanguage must have been set by the language branch.
        /// </summary>
        private void ChangeLanguageButtonPressed()
        {
            string newLang = settingsNewLanguage.Codes[0];
            Engine.Lang.SavePhoneCulture3Chars(newLang);
            AndroidPhoneUtils.RestartApplication(Game.Activity);
        }
        /// <summary>
        /// Cancel or dismiss from the language dialog. Nothing is reverted unless the stored
        /// culture matches a language and the current big screen is the settings detail.
        /// </summary>
        private void CancelLanguagePressed()
        {
            string langCode = Engine.Lang.GetSelectedPhoneCulture3Chars();
            LanguageHelper.LanguageObject oldLang = Engine.Lang.Languages.FirstOrDefault(x => x.Codes.Contains(langCode));
            if (oldLang != null && Screens.Container.SelectedBig.ID == Container.GetID(Container.Type.SettingsDetail))
            {
                // Finds the option whose path equals the stored language's path. If several match,
                // the last one wins; if none does, index 0 is used.
                int i = 0;
                for (int j = 0; j < settingsSetItem.Items.Count; j++)
                {
                    LanguageHelper.LanguageObject it = Engine.Lang.Languages.First(x => x.Codes.Contains(langCode));
                    if (settingsSetItem.Items[j].Item == it.Path)
                    {
                        i = j;
                    }
                }
                // The row is handed back to the screen's Tag, the stored culture is rewritten with
                // the first code of the old language, and the selections are saved.
                settingsSetItem.SelectedItem = i;
                Screens.Container.SelectedBig.Tag = settingsSetItem;
                Engine.Lang.SavePhoneCulture3Chars(oldLang.Codes[0]);
                SaveItemsToStorage();
            }
        }



        /// <summary>
        /// Writes Title to selected index for every row, as decimal text, replacing the whole
        /// "app_settings" entry. A repeated Title keeps its first row, matching the first-row
        /// lookup used when loading.
        /// </summary>
        public void SaveItemsToStorage()
        {
            Dictionary<string, string> list = new Dictionary<string, string>();
            for (int i = 0; i < Items.Count; i++)
            {
                SetItem setItem = Items[i];
                if (!list.ContainsKey(setItem.Title))
                {
                    list.Add(setItem.Title, Convert.ToString(setItem.SelectedItem));
                }
            }
            string dictString = IsoStorage.SerializeDictionaryToString(list);
            IsoStorage.Save("app_settings", dictString);
        }

        /// <summary>
        /// One settings row. Title is the key for both SetSystemParam dispatch and storage, Items
        /// are the option keys, and SelectedItem is an index into Items.
        /// </summary>
        public class SetItem
        {
            public string Title = "";
            public List<string> HelperString = new List<string>();
            public string HelperString_OneLine = "";
            /// <summary>
            /// Sub-headers within the row's option list, keyed by the option index they appear
            /// before.
            /// </summary>
            public Dictionary<int, string> Categories = new Dictionary<int, string>();
            public List<ItemString> Items = new List<ItemString>();
            public int SelectedItem = 0;
            public List<SmallButtonItem> BottomItems;
            public string BottomHelperString;
            public bool Locked = false;
            public bool DoNotTranslateItems = false;
            public bool LoadLanguageLabels = false;

            /// <summary>
            /// A null list gives a row with no options. Each string is wrapped in an ItemString,
            /// replacing the field's initial list.
            /// </summary>
            public SetItem(string title, List<string> items)
            {
                if (items == null)
                {
                    items = new List<string>();
                }
                Title = title;
                Items = new List<ItemString>();
                foreach (string s in items)
                {
                    Items.Add(new ItemString(s));
                }
            }
        }

        /// <summary>
        /// One option: its key, plus an optional display label used for language rows.
        /// </summary>
        public class ItemString : IComparable<ItemString>
        {
            public string Item = "";
            public string LanguageLabelItem = "";
            public ItemString(string item)
            {
                Item = item;
            }

            /// <summary>
            /// Compares by label only when both labels are non-empty, and by key otherwise, using
            /// string.Compare. Two language entries labelled "Deutsch" and "English" sort by those
            /// labels regardless of their paths.
            /// </summary>
            public int CompareTo(ItemString other)
            {
                return (string.IsNullOrEmpty(this.LanguageLabelItem) == false &&
                     string.IsNullOrEmpty(other.LanguageLabelItem) == false) ?
                    string.Compare(this.LanguageLabelItem, other.LanguageLabelItem) :
                    string.Compare(this.Item, other.Item);
            }
        }
    }
}
