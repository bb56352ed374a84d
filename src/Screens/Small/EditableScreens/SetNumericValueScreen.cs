/*
 * Asks for a whole number within limits for a named setting and returns the name and value to the
 * VR settings screen.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

using RalreNor.Screens.Components;
using RalreNor.Helpers;
using RalreNor.Screens.Small.Generic;

namespace RalreNor.Screens.Small.EditableScreens
{
    public class SetNumericValueScreen : GenericPlainNumberScreen
    {
        public override event ChangeToBigHandler ChangeToBigEvent;
        public override ChangeToBigHandler RememberedChangeToBigHandler { get; set; }

        string paramName = "";
        /// <summary>
        /// min defaults to 0 and max to 100 until a tag sets them.
        /// </summary>
        int min;
        int max = 100;

        public SetNumericValueScreen(string ID, string title = "")
            : base(ID, title)
        {
        }

        protected override void TagChanged()
        {
            if (Tag != null)
            {
                // The tag gives the parameter name, minimum, maximum and a default. The title
                // shows the range, and the minus button is offered only when the minimum is
                // negative.
                if (Tag is Tuple<string, int, int, int>) 
                {
                    Tuple<string, int, int, int> tpl = (Tuple<string, int, int, int>)Tag;
                    paramName = tpl.Item1;
                    min = tpl.Item2;
                    max = tpl.Item3;
                    int defaultVal = tpl.Item4;

                    Title = Engine.Lang.Get("vr_insert") + " " + min + " " + Engine.Lang.Get("vr_value_to") + " " + max + ":";
                    ShowMinusButton = min < 0;

                    Input_ClearAllChars();
                }
            }
            base.TagChanged();
        }

        public override void PressedKeypadOKButton()
        {
            string phone = GetInputString();
            if (string.IsNullOrEmpty(phone))
                return;

            int value = 0;
            // Text that does not convert to an int leaves value at 0 before clamping.
            try
            {
                value = Convert.ToInt32(phone);
            }
            catch { }

            // Clamps into range: with min 10 and max 50, 75 becomes 50 and 3 becomes 10.
            value = Math.Max(min, value);
            value = Math.Min(max, value);

            // Returns to VR settings with (name, value) as the tag, then runs the base OK
            // handling.
            Container.RemoveLastScreenFromStack();
            Container.MoveFromSmallScreen(ID, Container.Type.VRSettingsScreen, null, ChangeToBigEvent, new Tuple<string, int>(paramName, value), true);
            
            base.PressedKeypadOKButton();
        }
        
    }
}
