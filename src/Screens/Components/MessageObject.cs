/*
 * Holds the settings for one message dialog: its localized title, content lines and button labels,
 * the button colors and style, the icon, background, font and layout flags, and four button
 * callbacks. The constructor that takes IDs looks up each text through Engine.Lang.Get. Both
 * constructors point every callback at DefaultHideDialogMethod, so no delegate starts out null.
 * All fields are public, so callers adjust them after construction.
 */
using RalreNor.Helpers;
using RalreNor.Helpers.FontHelpers;
using System.Collections.Generic;

namespace RalreNor.Screens.Components
{
    /// <summary>
    /// Represent the information needed for message handling
    /// </summary>
    public class MessageObject
    {
        #region enums

        public enum BackgroundType { Blue, Green, Violet, Red }
        public enum ButtonStyleType { SmallButtons, OneBigButton, TwoBigButtons, ThreeBigButtons}
        public enum ButtonType { Green, Red, Blue, Gray, Violet, NoButton }
        public enum IconType { AlarmClock, Call, Message, Settings, Contact, Delete, CheckboxOK, Warning, Mic, Favorite}

        #endregion

        #region constructors

        /// <summary>
        /// Constructor that initializes an instance of the class MessageObject
        /// </summary>
        public MessageObject()
        {
            InitializeDefaultMethods();
        }

        /// <summary>
        /// Constructor that initializes an instance of the class MessageObject
        /// </summary>
        public MessageObject(string titleID, IEnumerable<string> contentIDs, string leftLabelID,
            string rightLabelID, ButtonType leftButtonType, ButtonType rightButtonType, IconType iconType)
        {
            // The title and labels store the looked-up text, not the IDs that were passed in.
            Title = Engine.Lang.Get(titleID);
            // Replaces the field-initialized list so it holds only the lines from contentIDs, in
            // the same order. An empty sequence gives an empty list.
            ContentLines = new List<string>();
            foreach(string id in contentIDs)
                ContentLines.Add(Engine.Lang.Get(id));
            LeftLabel = Engine.Lang.Get(leftLabelID);
            RightLabel = Engine.Lang.Get(rightLabelID);
            LeftButtonType = leftButtonType;
            RightButtonType = rightButtonType;
            Type = iconType;
            // This constructor takes no callbacks, so callers assign LeftButtonMethod and the
            // others afterwards to override this default.
            InitializeDefaultMethods();
        }
        
        /// <summary>
        /// Initializes delegates
        /// </summary>
        private void InitializeDefaultMethods()
        {
            // All four callbacks share the same static empty method, so invoking one that was not
            // overridden does nothing and does not throw.
            LeftButtonMethod = DefaultHideDialogMethod;
            RightButtonMethod = DefaultHideDialogMethod;
            ThirdButtonMethod = DefaultHideDialogMethod;
            DefaultCancelMethodHandler = DefaultHideDialogMethod;
        }

        #endregion

        #region properties & members

        public BackgroundType BackType = BackgroundType.Blue;
        public IconType Type = IconType.Settings;
        public ButtonType RightButtonType = ButtonType.Red;
        /// <summary>
        /// Neither constructor sets the third button, so it stays NoButton with an empty label
        /// unless a caller changes it.
        /// </summary>
        public ButtonType ThirdButtonType = ButtonType.NoButton;
        public VoidMethodHandler LeftButtonMethod;
        public VoidMethodHandler RightButtonMethod;
        public VoidMethodHandler ThirdButtonMethod;
        public VoidMethodHandler DefaultCancelMethodHandler;
        public string LeftLabel = "x";
        public string RightLabel = "y";
        public string ThirdLabel = "";
        public string Title = "";
        public List<string> ContentLines = new List<string>();
        public FontHelper.Type FontType = FontHelper.Type.SmallItem;
        public ButtonType LeftButtonType = ButtonType.Green;
        public ButtonStyleType ButtonStyle = ButtonStyleType.SmallButtons;
        public bool ShowTopBanner = true;
        /// <summary>
        /// Null means no line limit is set.
        /// </summary>
        public int? MaxLineCount = null;
        public bool HalfEmptyLines = false;
        public bool DrawFirstLineBold = false;

        #endregion

        #region methods

        /// <summary>
        /// Behavior that is executed when using "return" device button instead of cancel button
        /// </summary>
        public static void DefaultHideDialogMethod()
        {
        }

        #endregion
    }
}
