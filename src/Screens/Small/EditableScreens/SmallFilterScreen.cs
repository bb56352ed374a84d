/*
 * Text entry that sets the filter text of a menu screen. An InputFilterObject tag gives the ID of
 * the screen to filter and return to, plus the title label. On OK, the typed text is written into
 * that menu screen's Filter and the screen moves there. The screen is marked as having no
 * landscape variant, but it can still build a landscape copy, which gets its own copy of the
 * filter object.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

using RalreNor.Screens.Components;
using RalreNor.Helpers;
using RalreNor.Screens.Small.Generic;

namespace RalreNor.Screens.Small.EditableScreens
{
    public class SmallFilterScreen : GenericWriteTextScreen
    {
        /// <summary>
        /// Target and title for one filtering session: NextID is the big screen to filter and show
        /// next, and TopLabel becomes the title.
        /// </summary>
        public class InputFilterObject
        {
            public string NextID = "";
            public string PreviousID = "";
            public string TopLabel = "";

            public InputFilterObject(string nextId, string topLabel)
            {
                NextID = nextId;
                TopLabel = topLabel;
            }
        }

        /// <summary>
        /// Set by the last InputFilterObject tag; it stays null until one arrives.
        /// </summary>
        private InputFilterObject inputFilter = null;

        public override event SwitchSmallHandler SwitchSmallEvent;
        public override SwitchSmallHandler RememberedSwitchSmallHandler { get; set; }
        public override event ChangeToBigHandler ChangeToBigEvent;
        public override ChangeToBigHandler RememberedChangeToBigHandler { get; set; }

        public SmallFilterScreen(string ID, string title = "")
            : base(ID, title)
        {
            MessageLangParam = "cancel2_text";
            OKButtonLabel = Engine.Lang.Get("filter_btn");

            HasLandscapeVariant = false;
        }

        protected override void TagChanged()
        {
            if (Tag != null)
            {
                if (Tag is InputFilterObject)
                {
                    // A new filter object retitles the screen, then clears and resets it so no
                    // earlier text remains.
                    this.inputFilter = (InputFilterObject)Tag;
                    Title = this.inputFilter.TopLabel;

                    Input_ClearAllChars();
                    ResetScreen();
                }
            }
        }

        public override Screen MakeLandscapeCopy(bool firstInitialize = false)
        {
            Screen landscapeCopy = new SmallFilterScreen(ID + "_Landscape", "");
            CopyScreenParametersTo(landscapeCopy, firstInitialize);

            SetLandscapeScrollableText(landscapeCopy);
            return landscapeCopy;
        }

        public override void CopyScreenParametersTo(Screen scr, bool firstInitialize = false)
        {
            // Gives the copy its own InputFilterObject with the same three values instead of
            // sharing this one.
            if (inputFilter != null)
            {
                InputFilterObject inputFilter = new InputFilterObject(this.inputFilter.NextID, this.inputFilter.TopLabel);
                inputFilter.PreviousID = this.inputFilter.PreviousID;

                ((SmallFilterScreen)scr).inputFilter = inputFilter;
            }
            CopyGenericWriteTextParameters(scr, firstInitialize);
        }

        public override void PressedKeypadOKButton()
        {
            string text = GetInputString();
            // Empty input is ignored, so an empty filter is never applied.
            if (string.IsNullOrEmpty(text))
                return;

            // Filter is set only when NextID names a big screen that is a MenuScreen; the move
            // below happens in either case.
            if (Container.BigScreens.ContainsKey(inputFilter.NextID))
            {
                Screen scr = Container.BigScreens[inputFilter.NextID];
                if (scr != null && scr is RalreNor.Screens.Big.MenuScreens.MenuScreen)
                {

                    ((Big.MenuScreens.MenuScreen)scr).Filter = text;
                }
            }

            Container.RemoveLastScreenFromStack();
            Container.Type nextType = Container.GetTypeFromScreenID(inputFilter.NextID);
            Container.MoveFromSmallScreen(ID, nextType, SwitchSmallEvent, ChangeToBigEvent, null, false);
        }


    }
}
