/*
 * Keeps the app's shared settings and runtime state in static fields that screens read and write
 * directly, and derives theme-dependent colours from them. Most colour getters branch on Theme,
 * and some also check ContrastActive, so changing either field changes later draws without any
 * notification. SOS contacts go through IsoStorage: LoadSOSContactsFromStorage fills
 * SOS_SMSContacts and SOS_CallContact, and the two SaveToStorage methods write them back. The
 * package-name properties and the intro-tutorial flag read or write storage on every access
 * instead of caching a value.
 */
using RalreNor.Helpers;
using RalreNor.Screens;
using RalreNor.Screens.Components.Keyboards;
using RalreNor.Screens.Small.EditableScreens;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

using FontHelpers = RalreNor.Helpers.FontHelpers;
namespace RalreNor
{
    public static class Engine
    {
        /// <summary>
        /// Most colour getters treat Light as one case and everything else as the other. Only
        /// GetGrayFontColor and GetFavoriteTransparentColor give CustomBackground its own branch.
        /// </summary>
        public static ThemeType Theme = ThemeType.Dark;

        public static string ThemeTitle = "";

        public static AppEditionType AppEdition = AppEditionType.Gold;

        /// <summary>
        /// The current state of the app.
        /// </summary>
        public static AppEditionType AppCurrentState = AppEditionType.Gold;

        public static float Scale = 1f;
        public static Point ScreenSize = new Point(320, 480);

        public static Point VRViewportSize;

        /// <summary>
        /// Using this, you can access a structure, that provides fast and efficient access to ALL the textures of RalreNor.
        /// </summary>
        public static SpriteHelper Sprites;
        /// <summary>
        /// Using this, you can access a structure, that provides fast and efficient access to ALL the fonts of RalreNor.
        /// </summary>
        public static FontHelpers.FontHelper Fonts;
        public static LanguageHelper Lang;
        public static CharsetHelper Charset;

        public static Game1 Game = null;

        public static bool IsActivityShown = false;
        
        /// <summary>
        /// The initial TextKeyboardObject is an ABCMultitapKeyboard, which matches this MultitapABC
        /// default. ShowContactButtonOnJapaneseScreen checks both the enum and the object's runtime
        /// type, so the two are expected to describe the same keyboard.
        /// </summary>
        public static TextKeyboardType SelectedTextKeyboard = TextKeyboardType.MultitapABC;
        public static LayoutKeyboardType SelectedLayout = LayoutKeyboardType.QwertY;

        /// <summary>
        /// Handling and drawing logic to the current textkeyboard (The object that allows assigning letters to buttons).
        /// </summary>
        public static GenericKeyboard TextKeyboardObject = new ABCMultitapKeyboard();

        /// <summary>
        /// Handling and drawing logic to the current numeric keyboard (The object that allows inputting numbers).
        /// </summary>
        public static NumericKeyboard NumKeyboardObject = new NumericKeyboard();

        public static VibrationType Vibration = VibrationType.Short;
        public static FastAccessButtonType FastAccessButton = FastAccessButtonType.SOSButton;

        public static FastAccessButtonType InactiveHomeButton = FastAccessButtonType.Inactive;

        public static FastAccessButtonType ClockButton = FastAccessButtonType.Inactive;

        /// <summary>
        /// The three package-name properties below share this prefix, and each adds its own suffix
        /// to form a separate storage key.
        /// </summary>
        private static string packagePrefix = "CustomAppSelected_";
        public static string FastAccess_PackageName
        {
            // The value is loaded from storage on each get, not cached. A missing key (null)
            // becomes "", so callers never receive null.
            get { var str = IsoStorage.Load(packagePrefix + "fast_access_feature"); return (str != null) ? str : ""; }
            set { IsoStorage.Save(packagePrefix + "fast_access_feature", value); }
        }
        public static string InactiveHome_PackageName
        {
            get { var str = IsoStorage.Load(packagePrefix + "home_button"); return (str != null) ? str : ""; }
            set { IsoStorage.Save(packagePrefix + "home_button", value); }
        }
        public static string Clock_PackageName
        {
            get { var str = IsoStorage.Load(packagePrefix + "tap_on_clock"); return (str != null) ? str : ""; }
            set { IsoStorage.Save(packagePrefix + "tap_on_clock", value); }
        }
        public static bool SoundActive = true;
        public static bool BackButtonActive = true;
        public static bool LargeFontActive = false;
        public static BGImageHelper BGImage = new BGImageHelper();
        public static bool ContrastActive = false;
        public static bool AnimationsActive = true;
        public static bool AllowScreenRotation = true;
        public static bool AllowDelete = true;
        public static bool AllowEdit = true;
        public static bool AllowTextToSpeech = false;
        public static TTSType TextToSpeechInterval = TTSType.LongPress;
        public static bool AllowDictatingText = true;
        public static bool SMSDeliveryActive = true;

        public static bool IsVRmode = false;

        public static int VREyeDistance = 50;
        public static int VREyeScale = 65;
        public static int VRDistortion1 = 15;
        public static int VRDistortion2 = 16;
        public static int VRViewMovement = 20;
        public static int VRSensitivity = 50;

        public static bool PasswordProtect = false;
        public static bool CanClickOnClock = false;
        public static bool CanClickOnDate = false;
        public static bool TapOnContact_OpenDetail = true;

        public static DefaultAppType DefaultAppPhoto = DefaultAppType.Koala;
        public static DefaultAppType DefaultAppGallery = DefaultAppType.Koala;
        public static DefaultAppType DefaultAppAlarmClock = DefaultAppType.Koala;
        public static DefaultAppType DefaultAppFlashlight = DefaultAppType.Koala;

        public static SystemPanelType SystemPanel = SystemPanelType.LowProfile;
        public static NotifPanelType NotifPanel = NotifPanelType.Hidden;
        public static HourFormatType HourFormat = HourFormatType.Hour24;
        public static MainScreenType MainScreen = MainScreenType.Keypad;

        /// <summary>
        /// Only Light gives black text; Dark and CustomBackground both give white.
        /// </summary>
        public static Color GetFontColor()
        {
            if (Theme == ThemeType.Light)
                return Color.Black;
            else
                return Color.White;
        }

        public static Color GetInverseFontColor()
        {
            if (Theme == ThemeType.Light)
                return Color.White;
            else
                return Color.Black;
        }

        public static Color GetGrayFontColor()
        {
            // High contrast is checked first, so it overrides every theme and returns the plain
            // font colour.
            if (ContrastActive)
                return GetFontColor();
            // A custom background always gets white, before the Light/Dark split is reached.
            if (Theme == ThemeType.CustomBackground)
                return Color.White;
            if (Theme == ThemeType.Light)
                return new Color(0x4d, 0x4d, 0x4d);
            else
                return new Color(0xb1, 0xb1, 0xb1);
        }

        public static Color GetGrayIconColor()
        {
            if (Theme == ThemeType.Light)
                return new Color(0xb6, 0xb6, 0xb6);
            else
                return new Color(0x8d, 0x8d, 0x8d);
        }

        public static Color GetGrayInactiveSilverColor()
        {
            if (ContrastActive)
                return Color.White;
            if (Theme == ThemeType.Light)
                return new Color(0xca, 0xca, 0xca);
            else
                return new Color(0xa5, 0xa5, 0xa5);
        }

        public static Color GetLightGrayColor_JP()
        {
            if (Theme == ThemeType.Light)
                return new Color(0x37, 0x37, 0x37);
            else
                return new Color(0xa5, 0xa5, 0xa5);
        }

        public static Color GetCursorColor()
        {
            if (Theme == ThemeType.Light)
                return new Color(0x75, 0x75, 0x75);
            else
                return new Color(0x93, 0x93, 0x93);
        }

        public static Color GetAccentColor()
        {
            // The accent depends only on the Activity1.IS_ORANGE flag, not on Theme or contrast.
            if (Activity1.IS_ORANGE)
                return new Color(255, 102, 0);
            else
                return new Color(0, 127, 244);
        }

        public static Color GetYellowColor()
        {
            // GetYellowColor and GetInverseYellowColor return the same two colours with the theme
            // branches swapped.
            if (Theme == ThemeType.Light)
                return new Color(209, 0, 0);
            else
                return new Color(255, 223, 43);
        }

        public static Color GetInverseYellowColor()
        {
            if (Theme == ThemeType.Light)
                return new Color(255, 223, 43);
            else
                return new Color(209, 0, 0);
        }

        public static Color GetTextVioletColor()
        {
            if (Theme == ThemeType.Light)
                return new Color(0, 45, 221);
            else
                return new Color(243, 159, 255);
        }

        public static Color GetBatteryRedColor()
        {
            return new Color(255, 50, 50);
        }

        public static Color GetFavoriteGrayColor()
        {
            if (Theme == ThemeType.Light)
            {
                return new Color(210, 210, 210);
            }
            else
            {
                return new Color(35, 35, 35);
            }
        }

        public static Color GetFavoriteTransparentColor()
        {
            // Multiplying a Color by a float scales all four channels, alpha included, so the
            // result is a translucent colour. The fallback branch covers CustomBackground: it
            // starts from black and uses the lower factor of 0.4.
            if (Theme == ThemeType.Light)
                return new Color(0xda, 0xda, 0xda) * 0.5f;
            else if (Theme == ThemeType.Dark)
                return new Color(60, 60, 60) * 0.5f;
            else
                return new Color(0, 0, 0) * 0.4f;
        }

        public static Color GetOneTouchKeyboardColor()
        {
            return new Color(176, 217, 255);
        }

        public static int GetBaseHeight()
        {
            // Divides the physical height by Scale and adds 0.5 before truncating, which rounds to
            // the nearest integer. With Y = 800 and Scale = 1.5: 533.33 + 0.5 = 533.83, giving
            // 533. With the default Y = 480 and Scale = 1 the result is 480.
            return (int)(Engine.ScreenSize.Y / Engine.Scale + 0.5f);
        }

        public static void LoadSOSContactsFromStorage()
        {
            // Replaces the SMS list with whatever the stored string parses to, before the call
            // contact is read. The migration check below depends on both being loaded first.
            SOS_SMSContacts = IsoStorage.ParseSOSContactsToList(IsoStorage.Load("SOSSettingsScreen_contacts_dict_key"));
            
            // The call contact is built only when the key exists and its value is non-empty.
            // Otherwise SOS_CallContact keeps whatever value it already had.
            if (IsoStorage.Contains("SOSNumber_help"))
            if (!string.IsNullOrEmpty(IsoStorage.Load("SOSNumber_help")))
            {
                SOS_CallContact = new SOSContact(IsoStorage.Load("SOSNumber_help"), IsoStorage.Load("SOSNumber_displayname"));
                // An empty stored display name falls back to the number, so screens always have
                // text to show.
                if (string.IsNullOrEmpty(SOS_CallContact.DisplayName))
                {
                    SOS_CallContact.DisplayName = SOS_CallContact.Number;
                }
            }

            // One-time migration: if the marker key is still empty, the SMS list is empty and a
            // call contact exists, the call contact is copied into the SMS list and saved. For
            // example, a stored call contact with no SMS contacts yields a one-entry SMS list.
            if (string.IsNullOrEmpty(IsoStorage.Load("SOSSettingsScreen_old_loaded_key")) && SOS_SMSContacts.Count == 0 && SOS_CallContact != null)
            {
                SOS_SMSContacts.Add(new SOSContact(SOS_CallContact.Number, SOS_CallContact.DisplayName));
                SaveToStorage_SMSContacts();
            }
            // The marker is written on every call, even when the migration did not run. The copy
            // is therefore attempted only while the marker is empty and is never retried later.
            IsoStorage.Save("SOSSettingsScreen_old_loaded_key", "initialized");
        }

        public static void SaveToStorage_CallContact()
        {
            // When SOS_CallContact is null, both keys are removed. A later
            // LoadSOSContactsFromStorage then finds no number and does not build a call contact.
            if (SOS_CallContact != null)
            {
                IsoStorage.Save("SOSNumber_help", SOS_CallContact.Number);
                IsoStorage.Save("SOSNumber_displayname", SOS_CallContact.DisplayName);
            }
            else
            {
                IsoStorage.Remove("SOSNumber_help");
                IsoStorage.Remove("SOSNumber_displayname");
            }
        }

        public static void SaveToStorage_SMSContacts()
        {
            // Serializes the whole list and overwrites the previous stored string, so removing an
            // entry from SOS_SMSContacts only persists once this is called.
            string CustomColorsStr = IsoStorage.SerializeSOSContactsToString(SOS_SMSContacts);

            IsoStorage.Save("SOSSettingsScreen_contacts_dict_key", CustomColorsStr);
        }

        public class SOSContact
        {
            public string Number;
            public string DisplayName;
            public bool RemoveFromScreen = false;
            public SOSContact(string number, string displayName)
            {
                Number = number;
                DisplayName = displayName;
            }
        }
        /// <summary>
        /// Shared mutable list that LoadSOSContactsFromStorage replaces and the migration step
        /// appends to. SaveToStorage_SMSContacts must be called to persist changes.
        /// </summary>
        public static List<SOSContact> SOS_SMSContacts = new List<SOSContact>();
        public static SOSContact SOS_CallContact = null;
        public static bool SOSContactSelected = false;
        public static SOSButtonPosType SOSButtonPos = SOSButtonPosType.Left;

        public static bool HasSmallHeightDisplay()
        {
            // Both sides are cast to float, so this is a true aspect ratio, not integer division.
            // The default 320x480 gives 1.5 (false), while 480x640 gives about 1.33 (true).
            return ((float)ScreenSize.Y / (float)ScreenSize.X) < 1.4f;
        }

        public static bool ShowContactButtonOnJapaneseScreen()
        {
            // Outside the Japan build the button is never shown.
            if (!Activity1.IS_JAPAN)
                return false;
            bool candidatesBool = true;
            // If the current keyboard object is not the Japanese multitap type, candidatesBool
            // stays true and the button is shown.
            if (TextKeyboardObject is RalreNor.Screens.Components.Keyboards.Japan.JapanMultitapKeyboard)
            {
                bool areCandidatesDisplayed = ((RalreNor.Screens.Components.Keyboards.Japan.JapanMultitapKeyboard)TextKeyboardObject).CandidatesDisplayed();
                bool hasSmallHeightDisp = HasSmallHeightDisplay();

                // With the Japanese multitap keyboard, every condition must hold: the matching
                // enum is selected, the message-writing screen is active, no candidates are
                // displayed, and the display is not short.
                candidatesBool = Activity1.IS_JAPAN &&
                    SelectedTextKeyboard == TextKeyboardType.JapanMultitapKeyboard &&
                    Screens.Container.SelectedSmall is WriteMessageScreen &&
                    areCandidatesDisplayed == false &&
                    hasSmallHeightDisp == false;
            }
            return candidatesBool;
        }

        public static bool RefreshUpdate = true, RefreshDraw = true;
        public static bool RefreshVRDraw = false;

        public static string Version = "loading";

        public static bool IsTablet = false;

        private static string introKey = "Engine.ShowIntroTutorial";
        public static bool FirstStart = true;
        public static bool ShowIntroTutorial()
        {
            // Returns true only during the first start and only while the storage key has never
            // been written. Clearing FirstStart hides the tutorial even on a fresh install.
            if (FirstStart && !IsoStorage.Contains(introKey))
                return true;
            return false;
        }
        public static void SetIntroTutorialShown()
        {
            // The key is written only once; its presence alone is what ShowIntroTutorial checks,
            // so the stored value does not matter.
            if (IsoStorage.Contains(introKey))
                return;
            IsoStorage.Save(introKey, "shown");
        }

        public enum HourFormatType
        {
            Hour24,
            Hour12,
        }

        public enum MainScreenType
        {
            Keypad,
            MenuDirect,
        }

        public enum NotifPanelType
        {
            Hidden,
            Shown,
        }

        public enum SystemPanelType
        {
            LowProfile,
            Shown,
            FullScreen,
        }

        public enum LayoutKeyboardType
        {
            QwertY,
            QwertZ,
            AZerty,
            RussianCyrilic,
        }

        public enum TTSType
        {
            Immediately,
            LongPress,
        }

        public enum TextKeyboardType
        {
            MultitapABC,
            ABCDEF,
            QWERTY,
            SlidingABCDEF,
            SlidingQWERTY,
            LandscapeQwerty,
            StandardPortraitQwerty,
            JapanMultitapKeyboard,
        }

        public enum ThemeType
        {
            Light,
            Dark,
            CustomBackground,
        }

        public enum AppEditionType
        {
            Silver,
            Gold,
        }

        public enum DefaultAppType
        {
            Koala,
            SystemApp,
        }

        /// <summary>
        /// This enum is used by FastAccessButton, InactiveHomeButton and ClockButton, each starting
        /// from a different default. Each of those three buttons has a package-name property above
        /// whose storage key uses its own suffix.
        /// </summary>
        public enum FastAccessButtonType
        {
            SOSButton,
            NewMessage,
            ReceivedMessages,
            AddContact,
            Calls,
            Camera,
            Gallery,
            Alarm,
            Flashlight,
            Apps,
            VRMode,
            Inactive,
            SystemApp,
            HideApp,
        }
        public enum VibrationType
        {
            Short,
            Normal,
            Long,
            ExtraLong,
            NoVibrations,
        }
        public enum SOSButtonPosType
        { 
            Left,
            Right,
        }
    }
}
