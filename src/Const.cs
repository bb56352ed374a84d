using Microsoft.Xna.Framework;
using RalreNor.Screens.Big;
using RalreNor.Screens;

namespace RalreNor
{
    /// <summary>
    /// Shared layout and timing constants; the few that depend on Engine.LargeFontActive are
    /// methods so they are read at call time.
    /// </summary>
    public static class Con // Constants
    {
        public const int BIG_ICON_SIZE = 61;
        public const int SMALL_ICON_SIZE = 46;
        public const int DOUBLE_ITEM_SIZE = 77;
        public const int TOGGLE_WIDTH = 70;

        public const int GAP = 6;
        public const int BTN_WIDTH = 104;
        public const int BTN_HEIGHT = 61;
        public const int HALFSCREENKEY_WIDTH = 51;
        public const int HALFSCREENKEY_HEIGHT = 61;
        public const int SLIDEKEY_WIDTH = 39;
        public const int SLIDEKEY_HEIGHT = 58;
        public const int LANDSCAPEKEY_HEIGHT = 49;
        public const int BIG_GAP = 14;
        public const int SCROLL_SIZE = 7; //7

        /// <summary>
        /// 45 with the large font, otherwise the same value as SLIDEKEY_WIDTH (39), so changing
        /// SLIDEKEY_WIDTH also changes this.
        /// </summary>
        public static int CATEGORY_GAP()
        {
            if (Engine.LargeFontActive)
                return 45;
            else
                return SLIDEKEY_WIDTH;
        }

        /// <summary>
        /// Tied to TOP_GAP, so changing TOP_GAP (12) also moves categories.
        /// </summary>
        public static int CATEGORY_TOP_DECREMENT()
        {
            return TOP_GAP;
        }
        
        public const int LEFT_GAP = 6;
        public const int RIGHT_GAP = 6;
        public const int MINI_GAP = 2;
        public const int TOP_GAP = 12;
        public const int BOTTOM_GAP = 13;
        public const int WIDTH = 320;


        public const int KEYPAD_HEIGHT = 317;
        public const int SIDE_ANIM = 30;

        public const int CONTENT_TOP = 75;
        public const int CONTENT_BOTTOM = 76;

        public const int SMALL_CONTENT_TOP = 60;

        public const int CLICK_GAP = 3;

        /// <summary>
        /// Derived from CLICK_GAP: 3 * 6 = 18.
        /// </summary>
        public const int SCROLL_CLICK_GAP = CLICK_GAP * 6;
        public const int SCROLL_MIN_MOVEMENT = 14;

        public const int GESTURE_MIN_MOVEMENT = 40;

        public const int FLICK_MIN_MOVEMENT = 35;

        public const int FLICK_TEXTURE_RADIUS = 66;
        public const int FLICK_SIDE_BORDER = 30;

        public const float JAPAN_SMALL_TEXT_SCALE = 0.7f;


        public const int PHOTO_RADIUS = 8;
        public const int TEXT_CROP_RIGHT_GAP = 0;

        public const int JAPAN_ITEMWIDTH_INCREMENT = 10;


        public const float ITEM_HOVER_ALPHA = 0.3f;
        public const float ITEM_HOVER_TEXT_ALPHA = 0.75f;

        /// <summary>
        /// Equals the gap between the two HELPER_LINE_HEIGHT values: 36.333 - 25.666 = 10.667.
        /// </summary>
        public const float LARGE_MIDDLE_FONT_DIFF = 10.667f;

        public const int BTN_PRESSED_INCR = 2;

        public const int TIMER_WAIT_MS = (int)(900); //tartós lenyomásnál érvényes reakcióidő
        /// <summary>
        /// Currently the same 900 as TIMER_WAIT_MS; the two are set separately.
        /// </summary>
        public const int TIMER_WAIT_MS_JAPAN = (int)(900); //tartós lenyomásnál érvényes reakcióidő
        public const int TIMER_SHORTWAIT_MS = (int)(200); //gyors lenyomásnál érvényes reakcióidő

        public const float HIGH_CONTRAST_COEF = 0.89f;
        public const float ALARM_CLOCK_SCALE = 0.885f;

        /// <summary>
        /// Keep these two IDs distinct, or their results cannot be told apart by ID.
        /// </summary>
        public const int SpeechResultIntentID = 417;
        public const int PictureTakenIntentID = 418;

        public const int MAX_SILVER_ITEMS_COUNT = 3;

        public const float INACTIVE_FONT_ALPHA_COEF = 0.78f;
        public const float HALF_LINE_HEIGHT_COEF = 0.4f;

        public const int LARGEFONT_LEFTDECR = 5;
        public const int LARGEFONT_TOPDECR = 4;

        /// <summary>
        /// Checked on every call, so a font switch takes effect without a restart.
        /// </summary>
        public static float HELPER_LINE_HEIGHT()
        {
            return Engine.LargeFontActive ? 36.333f : 25.666f;

        }
    }
}
