/*
 * Lets the user set an alarm hour and minute as four digits typed on a temporary numeric keyboard,
 * then hands the result back to the alarm clock screen. The digits live in the time array, and
 * index points at the digit the next key press fills. Input_AddChar writes the digits, and
 * GetTimeStrings turns them into text for drawing, spoken feedback and saving. Draw also records
 * delimXposition, the x coordinate the touch handlers use to tell hour taps from minute taps.
 * While the screen is up, the engine's text keyboard is replaced by an alarm keypad, and the
 * previous keyboard is kept so it can be restored when leaving, pausing or saving.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using RalreNor.Helpers.FontHelpers;
using RalreNor.Helpers;
using RalreNor.Screens.Components.Keyboards;
using RalreNor.DataLayer;

namespace RalreNor.Screens.Small.EditableScreens
{
    public class EditAlarmScreen : Screen
    {
        /// <summary>
        /// Position in time of the digit the next key fills: 0 and 1 are the hour digits, 2 and 3
        /// the minute digits. Values 0 and 1 also make the hour the highlighted field in Draw.
        /// </summary>
        private int index = 0;
        /// <summary>
        /// Digits of the time as hour tens, hour ones, minute tens, minute ones; for example
        /// {1,7,4,5} is 17:45.
        /// </summary>
        private int[] time = new int[4];
        /// <summary>
        /// Keyboard type and object that were active before SetAlarmNumericKeyboard replaced them;
        /// SetLastKeyboardBack puts both back.
        /// </summary>
        private Engine.TextKeyboardType lastKeyboardType;
        private GenericKeyboard lastKeyboardObject;
        private Vector2 position;
        /// <summary>
        /// Unscaled x coordinate of the middle of the colon, written on every Draw. Until Draw has
        /// run it is 0, so every touch in the band counts as a minute tap.
        /// </summary>
        private float delimXposition = 0;

        /// <summary>
        /// Static, so all instances share the two textures that LoadContent loads.
        /// </summary>
        private static Texture2D txActive;
        private static Texture2D txInactive;

        /// <summary>
        /// Selects the active sprite and the normal font color in Draw; it becomes true once a
        /// tuple tag has been received.
        /// </summary>
        private bool turnedOn = false;
        /// <summary>
        /// Set while a touch is held on the hour or the minute field, so that Draw shifts that part
        /// down by 2 pixels.
        /// </summary>
        private bool pressedHour;
        private bool pressedMin;

        public override event ChangeToBigHandler ChangeToBigEvent;
        public override ChangeToBigHandler RememberedChangeToBigHandler { get; set; }

        public EditAlarmScreen(string ID, string title = "")
            : base(ID, title)
        {
            GreenButton = GreenButtonType.OK;
            OKButtonLabel = Engine.Lang.Get("save_btn");

            KeypadType = Screen.KeyType.TextInput;

            // Short displays place the widget higher, at y 46 instead of 89.
            if (Engine.HasSmallHeightDisplay())
                position = new Vector2(6, 46);
            else
                position = new Vector2(6, 89);
        }

        protected override void TagChanged()
        {
            // Only a tuple of hour, minute and two flags starts an edit; any other tag leaves the
            // screen as it is.
            if (Tag != null && Tag is Tuple<int, int, bool, bool>)
            {
                Tuple<int, int, bool, bool> tpl = (Tuple<int, int, bool, bool>)Tag;
                // Hour and minute pass through their decimal text so ParseStrings can split them
                // into digits: 7 and 5 become "7" and "5", stored as 0,7 and 0,5.
                string hourStr = Convert.ToString(tpl.Item1);
                string minStr = Convert.ToString(tpl.Item2);
                ParseStrings(hourStr, minStr);

                turnedOn = true;
                // The fourth item chooses where typing starts: true starts at the hour tens digit,
                // false at the minute tens digit.
                index = tpl.Item4 ? 0 : 2;
                // Installs the alarm keypad each time a tag arrives, remembering the keyboard that
                // was in use before it.
                SetAlarmNumericKeyboard();

                OKButtonLabel = Engine.Lang.Get("save_btn");
                Input_ClearAllChars();
            }
        }

        /// <summary>
        /// Splits hour and minute text into the four digits, padding a single digit with a leading
        /// zero. Text of any other length falls back to 07 for the hour and 00 for the minutes.
        /// </summary>
        private void ParseStrings(string hourStr, string minStr)
        {
            if (hourStr.Length == 1)
            {
                time[0] = 0;
                time[1] = Convert.ToInt32(hourStr[0].ToString());
            }
            else if (hourStr.Length == 2)
            {
                time[0] = Convert.ToInt32(hourStr[0].ToString());
                time[1] = Convert.ToInt32(hourStr[1].ToString());
            }
            else
            {
                time[0] = 0;
                time[1] = 7;
            }

            if (minStr.Length == 1)
            {
                time[2] = 0;
                time[3] = Convert.ToInt32(minStr[0].ToString());
            }
            else if (minStr.Length == 2)
            {
                time[2] = Convert.ToInt32(minStr[0].ToString());
                time[3] = Convert.ToInt32(minStr[1].ToString());
            }
            else
            {
                time[2] = 0;
                time[3] = 0;
            }
        }

        public override void LoadContent(ContentManager content)
        {
            // Loads both textures into the shared static fields through the engine's sprite
            // helper.
            txActive = Engine.Sprites.LoadTexture("budik_active", ref txActive, true, false);
            txInactive = Engine.Sprites.LoadTexture("budik_inactive", ref txInactive, false, false);
        }

        /// <summary>
        /// Runs when a touch goes down. It marks which half of the time was hit and speaks that
        /// number through the text to speech listener.
        /// </summary>
        public override void TouchPressed(Vector2 screenTouchPosition)
        {
            string hourStr;
            string minStr;
            GetTimeStrings(out hourStr, out minStr);

            pressedHour = false;
            pressedMin = false;

            // Touches arrive in scaled screen units; dividing by Engine.Scale puts them in the
            // same units as delimXposition and the fixed bounds.
            Vector2 pos = screenTouchPosition / Engine.Scale;

            // The tappable band runs from y 60 down to 320 units above the bottom of the base
            // height; touches outside it pick no field.
            float maxYPos = Engine.GetBaseHeight() - 317 - 3;

            if (pos.Y > 60 && pos.Y < maxYPos)
            {
                if (pos.X < delimXposition)
                {
                    pressedHour = true;
                    // Converting to int and back drops the leading zero, so hour 07 is spoken as
                    // 7.
                    AndroidHelpers.Listeners.TTS.TouchPressed(Convert.ToInt32(hourStr).ToString(System.Globalization.CultureInfo.InvariantCulture), true);
                }
                else
                {
                    pressedMin = true;
                    AndroidHelpers.Listeners.TTS.TouchPressed(Convert.ToInt32(minStr).ToString(System.Globalization.CultureInfo.InvariantCulture), true);
                }
            }
        }

        /// <summary>
        /// On release inside the same band, moves the cursor to the tens digit of the tapped field
        /// and then calls Container.PressKey.
        /// </summary>
        public override void TouchConfirmed(Vector2 screenTouchPosition)
        {         
            Vector2 pos = screenTouchPosition / Engine.Scale;
            float maxYPos = Engine.GetBaseHeight() - 317 - 3;

            if (pos.Y > 60 && pos.Y < maxYPos)
            {
                // Example: if the boundary is at 152, a release at x 120 gives index 0 (hour) and
                // one at x 200 gives index 2 (minutes).
                index = (pos.X < delimXposition) ? 0 : 2;
                Container.PressKey();
            }

            pressedHour = false;
            pressedMin = false;
        }

        /// <summary>
        /// Clears both pressed flags so no field stays drawn shifted down.
        /// </summary>
        public override void DeactivateButtons()
        {
            pressedHour = false;
            pressedMin = false;
        }

        /// <summary>
        /// Toggles between hour and minutes and always lands on a tens digit: index 0 or 1 becomes
        /// 2, index 2 or 3 becomes 0.
        /// </summary>
        public void SwitchHourMinutes()
        {
            index = (index <= 1) ? 2 : 0;
        }

        public override void Update(GameTime gameTime)
        {

        }

        /// <summary>
        /// Remembers the current engine keyboard, then installs a new multitap keyboard and
        /// prepares it with initialize, layout reset and content load before
        /// InitializeAlarmNumericKeyboard sets it up for alarm digits.
        /// </summary>
        private void SetAlarmNumericKeyboard()
        {
            lastKeyboardType = Engine.SelectedTextKeyboard;
            lastKeyboardObject = Engine.TextKeyboardObject;
            
            Engine.SelectedTextKeyboard = Engine.TextKeyboardType.MultitapABC;
            Engine.TextKeyboardObject = new ABCMultitapKeyboard();
            
            ABCMultitapKeyboard kbrd = (ABCMultitapKeyboard)Engine.TextKeyboardObject;
            kbrd.Initialize();
            kbrd.ResetLayout();
            kbrd.LoadContent();

            kbrd.InitializeAlarmNumericKeyboard();
        }

        private void SetLastKeyboardBack()
        {
            Engine.SelectedTextKeyboard = this.lastKeyboardType;
            Engine.TextKeyboardObject = this.lastKeyboardObject;
        }

        /// <summary>
        /// Restores the previous keyboard before the base class handles leaving the screen.
        /// </summary>
        public override void OnNavigatedFrom_Started()
        {
            SetLastKeyboardBack();
            base.OnNavigatedFrom_Started();
        }

        public override void OnPause()
        {
            // The keyboard is restored here, and reinstalled in OnResume, only when this alarm
            // editor is the selected small screen and the animator is in the small screen state.
            if (Container.SelectedSmall.ID == Container.GetID(Container.Type.SmallEditAlarm) && Container.anim.State == Animator.StateType.SmallScreen)
            {
                SetLastKeyboardBack();
            }
            base.OnPause();
        }

        public override void OnResume()
        {
            if (Container.SelectedSmall.ID == Container.GetID(Container.Type.SmallEditAlarm) && Container.anim.State == Animator.StateType.SmallScreen)
            {
                SetAlarmNumericKeyboard();
            }
            base.OnResume();
        }

        /// <summary>
        /// Saves the time. It converts the digit strings to numbers, restores the keyboard, drops
        /// this screen from the stack and moves to the alarm clock screen with a tuple of hour and
        /// minute, such as (7, 30) for digits 0,7,3,0.
        /// </summary>
        public override void PressedKeypadOKButton()
        {
            string hourStr;
            string minStr;
            GetTimeStrings(out hourStr, out minStr);

            int hour = Convert.ToInt32(hourStr);
            int min = Convert.ToInt32(minStr);

            SetLastKeyboardBack();

            Container.RemoveLastScreenFromStack();
            Container.MoveFromSmallScreen(ID, Container.Type.AlarmClock, null, ChangeToBigEvent, new Tuple<int, int>(hour, min), true);
            
        }

        /// <summary>
        /// Builds the hour text from the two hour digits and the minute text from the two minute
        /// digits; {0,7,3,0} gives "07" and "30". The tens digit is prefixed only when it is 2 or
        /// less.
        /// </summary>
        private void GetTimeStrings(out string hourStr, out string minuteStr)
        {
            hourStr = "" + time[1];
            if (time[0] <= 2)
                hourStr = time[0] + hourStr;
            
            minuteStr = "" + time[2] + time[3];

        }

        /// <summary>
        /// Stores one typed digit at index and advances, keeping the result a valid 24-hour time.
        /// </summary>
        public override void Input_AddChar(string c)
        {
            int value = Convert.ToInt32(c);

            // An hour tens digit of 3 or more cannot start an hour, so it becomes the ones digit
            // with a tens digit of 0: typing 5 gives 05 and the cursor moves on to the minutes.
            if (index == 0 && value >= 3)
            {
                time[0] = 0;
                index = 1;
            }
            // After a tens digit of 2, a ones digit above 3 is clamped, so typing 2 then 7 gives
            // 23.
            if (index == 1 && time[0] == 2 && value >= 4)
            {
                value = 3;
            }
            // A minute tens digit above 5 is clamped, so 8 becomes 5.
            if (index == 2 && value >= 6)
            {
                value = 5;
            }
            time[index] = value;
            index++;
            // After the last minute digit the cursor wraps back to the hour tens digit.
            if (index > 3)
            {
                index = 0;
            }
        }

        /// <summary>
        /// Deleting does nothing; digits are only ever overwritten.
        /// </summary>
        public override void Input_RemoveLastChar()
        {

        }

        /// <summary>
        /// Always reports that input is present, so the input is never treated as empty.
        /// </summary>
        public override bool Input_IsEmpty()
        {
            return false;
        }

        /// <summary>
        /// Draws the alarm sprite and the time as hour, colon and minutes, highlighting the field
        /// being edited, and recomputes delimXposition for the touch handlers.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            Vector2 tmpSpriteScale = Vector2.One;
            Vector2 tmpPositionOffset = Vector2.Zero;
            float tmpFontScale = 1f;
            Vector2 offset = Vector2.Zero;
            // Short displays draw at 0.8 sprite scale and 0.9 font scale, with small offsets.
            if (Engine.HasSmallHeightDisplay())
            {
                tmpSpriteScale = new Vector2(0.8f);
                tmpPositionOffset = new Vector2(10, 5);
                tmpFontScale = 0.9f;
                offset = new Vector2(0, 3);
            }

            if (turnedOn)
            {
                Engine.Sprites.Draw(spriteBatch, ref txActive, position + tmpPositionOffset, alpha, xMoveCoef, tmpSpriteScale);
            }
            else
            {
                Engine.Sprites.Draw(spriteBatch, ref txInactive, position + tmpPositionOffset, alpha, xMoveCoef, tmpSpriteScale);
            }

            string hourStr;
            string minuteStr;
            GetTimeStrings(out hourStr, out minuteStr);
            
            //remove leading zero
            if (hourStr.Length == 2)
            {
                if (hourStr[0].ToString() == "0")
                {
                    hourStr = hourStr[1].ToString();
                }
            }

            // The hour is yellow while the cursor is on an hour digit, and the minutes are yellow
            // otherwise. The other field and the colon use the normal font color when turnedOn and
            // gray when not.
            bool boolColor = index <= 1;
            Color enabledColor = turnedOn ? Engine.GetFontColor() : Engine.GetGrayFontColor();
            Color fnt1Color = boolColor ? Engine.GetYellowColor() : enabledColor;
            Color fnt2Color = !boolColor ? Engine.GetYellowColor() : enabledColor;
            Vector2 pressedHourOffset = pressedHour ? new Vector2(0, 2) : Vector2.Zero;
            Vector2 pressedMinOffset = pressedMin ? new Vector2(0, 2) : Vector2.Zero;

            FontParam fp = new FontParam(FontHelper.Type.Numeric_HugeClock);

            Vector2 tmpFontOffset = position + new Vector2(76, -10) + offset;
            // The clock font is drawn at 0.885 of its base size, multiplied by 0.9 on short
            // displays.
            Vector2 fntScale = new Vector2(0.885f,0.885f) * tmpFontScale;
            // Only the widths matter, so the heights are zeroed; the minutes start after the hour
            // width plus the colon width.
            Vector2 firstPartSize = new Vector2(Engine.Fonts.GetBaseStringSize(fp, hourStr).X, 0) * fntScale;
            Vector2 delimSize = new Vector2(Engine.Fonts.GetBaseStringSize(fp, ":").X, 0) * fntScale;

            // Example: the text starts at x 82 (position 6 plus 76). With an hour width of 60 and
            // a colon width of 20, the boundary is 82 + 60 + 10 = 152.
            delimXposition = tmpFontOffset.X + firstPartSize.X + delimSize.X / 2;

            Engine.Fonts.DrawString(spriteBatch, fp, hourStr, tmpFontOffset + pressedHourOffset, alpha, xMoveCoef, fnt1Color, fntScale);
            Engine.Fonts.DrawString(spriteBatch, fp, ":", tmpFontOffset + firstPartSize, alpha, xMoveCoef, enabledColor, fntScale);
            Engine.Fonts.DrawString(spriteBatch, fp, minuteStr, tmpFontOffset + firstPartSize + delimSize + pressedMinOffset, alpha, xMoveCoef, fnt2Color, fntScale);
        }
    }
}
