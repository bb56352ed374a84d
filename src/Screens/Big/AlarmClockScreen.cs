/*
 * Lets the user view an alarm time, switch it on or off, and edit it. The hour, minute and on flag
 * are kept in IsoStorage and read back by LoadAlarmParamsFromStorage on Initialize and on every
 * navigation; the toggle, the clock icon and the large time text all follow those fields. A press
 * on the icon or the toggle flips the alarm through SetAlarm, and a press on the button or on the
 * time opens a small edit screen. An (hour, minute) pair set as Tag switches the alarm on and
 * stores all three values. Draw measures where the hour ends, so TouchConfirmed can tell whether
 * the hour or the minute was tapped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.App;
using RalreNor.AndroidHelpers.Alarm;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.Helpers;
using RalreNor.Helpers.FontHelpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace RalreNor.Screens.Big
{
    public class AlarmClockScreen : Screen
    {
        /// <summary>
        /// Handed to Container.MoveFromBigScreen when the edit screen is opened.
        /// </summary>
        public override event ChangeToSmallHandler ChangeToSmallEvent;
        public override ChangeToSmallHandler RememberedChangeToSmallHandler { get; set; }

        List<SmallButtonItem> items = new List<SmallButtonItem>();
        ToggleButtonItem toggle;
        AbsButtonItem hoverItem;

        /// <summary>
        /// Static, so all instances share these textures; they are loaded through the ref overload.
        /// </summary>
        static Texture2D txActive;
        static Texture2D txInactive;

        bool turnedOn;

        /// <summary>
        /// The first load from storage overwrites this value, and that load falls back to 7 on its
        /// own when no hour is stored.
        /// </summary>
        int hour = 7;
        int minute;

        float yAlarmPos;

        bool pressedDownOnIcon;
        bool pressedDownOnTime;

        Vector2 position;
        Vector2 alarmDecrPos;

        Rectangle rectIcon;
        Rectangle rectTime;

        public AlarmClockScreen(string ID, string title = "")
            : base(ID, title)
        { }

        public override void Initialize()
        {
            items = new List<SmallButtonItem>();
            items.Add(new SmallButtonItem(
                SmallButtonItem.Type.AlarmClock,
                Engine.Lang.Get("alarm_set_time_button"),
                "", "", null, SmallButtonItem.BackgroundType.Blue));

            // The single button sits 46 units above the 76-unit bottom offset, at y = H − 122.
            float yPos = Engine.GetBaseHeight() - 76 - 46;
            float yDistance = 52;

            for (int i = 0; i < items.Count; i++)
            {
                items[i].ActualizePosition(new Vector2(6, yPos + (i) * yDistance), true);
            }

            items[0].IconPressedEvent += PressedEditAlarm;
            items[0].ContentPressedEvent += PressedEditAlarm;

            yAlarmPos = 89;
            // The toggle sits 86 units below the top of the alarm row, at y = 175.
            toggle = new ToggleButtonItem(new Vector2(6, yAlarmPos + 72 + 14), Engine.Lang.Get("alarm_on"), null);
            toggle.IconPressedEvent += PressedToggleButton;
            toggle.ContentPressedEvent += PressedToggleButton;

            position = new Vector2(6, yAlarmPos);
            alarmDecrPos = new Vector2(2, -86);
            // The icon hit area is 64 by 70 at x = 6 − 2 = 4, y = 89. The time area starts 6 units
            // to its right, at x = 74, and is 320 wide.
            rectIcon = Rect.Get(position.X - alarmDecrPos.X, position.Y, 64, 70);
            float x = rectIcon.X + rectIcon.Width + 6;
            rectTime = Rect.Get(x, rectIcon.Y, 320, 70);

            
            // The toggle must exist before this call, because loading writes its title and checked
            // state.
            LoadAlarmParamsFromStorage();
        }

        protected override void OnNavigated(bool firstNavigation)
        {
            LoadAlarmParamsFromStorage();

            base.OnNavigated(firstNavigation);
        }

        /// <summary>
        /// Clears all three fields, then reloads each one in its own try, so one bad value does not
        /// block the others. For example, a null or empty stored hour leaves hourLoaded false and
        /// gives hour 7; a minute read that fails leaves 0; any failure on the flag leaves the
        /// alarm off.
        /// </summary>
        void LoadAlarmParamsFromStorage()
        {
            turnedOn = false;
            hour = 0;
            minute = 0;
            bool hourLoaded = false;
            try
            {
                string storedHour = IsoStorage.Load("alarmclock_hour");
                hour = Convert.ToInt32(storedHour);
                // Set only after Convert.ToInt32 succeeds, so an unparsable hour also counts as
                // not loaded.
                hourLoaded = !string.IsNullOrEmpty(storedHour);
            }
            catch { }

            try { minute = Convert.ToInt32(IsoStorage.Load("alarmclock_minute")); }
            catch { }

            // Any stored text other than "true" leaves the alarm off.
            try { turnedOn = IsoStorage.Load("alarmclock_turnedon") == "true"; }
            catch { }

            if (!hourLoaded)
                hour = 7;

            toggle.Title = Engine.Lang.Get(turnedOn ? "alarm_on" : "alarm_off");
            toggle.Checked = turnedOn;
        }

        protected override void TagChanged()
        {
            // Reacts only to a Tuple<int, int> Tag, read as (hour, minute). The alarm is switched
            // on and scheduled, and all three values are saved with the invariant culture so
            // Convert.ToInt32 can read them back. The reload then brings the fields and the toggle
            // in line with storage.
            if (Tag != null && Tag is Tuple<int, int>)
            {
                Tuple<int, int> param = (Tuple<int, int>)Tag;
                hour = param.Item1;
                minute = param.Item2;
                turnedOn = true;

                SetAlarm();

                IsoStorage.Save("alarmclock_turnedon", turnedOn ? "true" : "false");
                IsoStorage.Save("alarmclock_hour", hour.ToString(CultureInfo.InvariantCulture));
                IsoStorage.Save("alarmclock_minute", minute.ToString(CultureInfo.InvariantCulture));

                LoadAlarmParamsFromStorage();
            }
        }

        
        public override void LoadContent(ContentManager content)
        {
            txActive = Engine.Sprites.LoadTexture("budik_active", ref txActive, true, false);
            txInactive = Engine.Sprites.LoadTexture("budik_inactive", ref txInactive, false, false);

            toggle.LoadContent();

            foreach (SmallButtonItem item in items)
                item.LoadContent();
        }

        void PressedEditAlarm(AbsButtonItem item)
        {
            PressedEditAlarm(item, true);
        }
        /// <summary>
        /// Passes the current hour, minute, on flag and whether the hour part was chosen; the
        /// one-argument overload used by the button always chooses the hour.
        /// </summary>
        void PressedEditAlarm(AbsButtonItem item, bool clickedOnHour)
        {
            Container.MoveFromBigScreen(ID, Container.Type.SmallEditAlarm, null, ChangeToSmallEvent, new Tuple<int, int, bool, bool>(hour, minute, turnedOn, clickedOnHour));
            
        }


        void PressedToggleButton(AbsButtonItem item)
        {
            // Flips the toggle, plays the key press, and applies the new state. Only the on flag
            // is saved here; SetAlarm gives the time to AlarmManagerHelper only when the alarm is
            // switched on.
            ToggleButtonItem tbi = (ToggleButtonItem)item;
            tbi.Checked = !tbi.Checked;

            Container.PressKey();
            turnedOn = tbi.Checked;
            
            SetAlarm();

            IsoStorage.Save("alarmclock_turnedon", turnedOn ? "true" : "false");
        }

        void SetAlarm()
        {
            // Keeps the toggle label and check in step with turnedOn. It then either stores and
            // starts the alarm and shows a toast with the formatted time, or removes the stored
            // alarm.
            toggle.Title = Engine.Lang.Get(turnedOn ? "alarm_on" : "alarm_off");
            toggle.Checked = turnedOn;

            if (turnedOn)
            {
                AlarmManagerHelper.SetAlarmParamsToStorage(hour, minute);
                AlarmManagerHelper.StartAlarm(Application.Context);
                Operations.ShowToast(Operations.FormatAlarmInfoString(hour, minute));
            }
            else
            {
                AlarmManagerHelper.RemoveAlarmFromStorage();
            }
        }

        public override void TouchPressed(Vector2 screenTouchPosition)
        {
            // Buttons are tested first through the TTS helper. The icon and time areas are then
            // tested in base coordinates, found by dividing by Engine.Scale, and they set the
            // press flags that Draw uses.
            AbsButtonItem[] itms = new AbsButtonItem[2] { items[0], toggle };
            
            TTS.HandleTouchPressedOnItems(screenTouchPosition, itms, ref hoverItem);


            pressedDownOnIcon = false;
            pressedDownOnTime = false;
            Vector2 vec = screenTouchPosition / Engine.Scale;

            if (rectIcon.Contains(vec))
            {
                pressedDownOnIcon = true;
                TTS.TouchPressed(toggle.Title, true);
            }
            else if (rectTime.Contains(vec))
            {
                pressedDownOnTime = true;
                // Speaks the time, built from the same minute-then-hour arguments that Draw passes
                // to FormatClockString.
                TTS.TouchPressed(Operations.ConvertClockForTTS(Operations.FormatClockString(minute, hour)), true);
            }
        }
        public override void TouchConfirmed(Vector2 screenTouchPosition)
        {
            AbsButtonItem[] itms = new AbsButtonItem[2] { items[0], toggle };

            TTS.HandleTouchConfirmedOnItems(screenTouchPosition, itms, ref hoverItem);


            Vector2 vec = screenTouchPosition / Engine.Scale;


            // Releasing on the icon toggles the alarm. Releasing on the time opens the editor and
            // picks the minute when X is at or right of delimXposition: with pos.X = 82, a scaled
            // hour width of 30 and a colon width of 10, releases at X ≥ 122 pick the minute.
            if (rectIcon.Contains(vec))
                PressedToggleButton(toggle);
            else if (rectTime.Contains(vec))
                PressedEditAlarm(items[0], !(vec.X >= delimXposition));

            pressedDownOnIcon = false;
            pressedDownOnTime = false;
        }

        public override void DeactivateButtons()
        {
            TTS.HandleTouchDeactivateButtons(ref hoverItem);

            pressedDownOnIcon = false;
            pressedDownOnTime = false;
        }


        public override void Update(GameTime gameTime)
        {
            AbsButtonItem[] items2 = new AbsButtonItem[2] { items[0], toggle };
            TTS.UpdateItems(items2, gameTime);
        }

        public override void ResetScreen()
        {
            
        }

        /// <summary>
        /// Base X where the minutes begin in the drawn time. Every Draw writes it and
        /// TouchConfirmed reads it, so it reflects the last frame drawn.
        /// </summary>
        float delimXposition;
        public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {

            // A pressed icon or time shifts down 2 units, and the pressed time also drops to 75%
            // alpha.
            Vector2 pressOffset = pressedDownOnIcon ? new Vector2(0, 2) : Vector2.Zero;
            if (turnedOn)
                Engine.Sprites.Draw(spriteBatch, ref txActive, position + pressOffset, alpha, xMoveCoef);
            else
                Engine.Sprites.Draw(spriteBatch, ref txInactive, position + pressOffset, alpha, xMoveCoef);

            string time = Operations.FormatClockString(minute, hour);

            Color fontColor = Engine.GetFontColor();
            // Gray text marks an alarm that is off.
            if (!turnedOn)
                fontColor = Engine.GetGrayFontColor();


            FontParam fp = new FontParam(FontHelper.Type.Numeric_HugeClock);
            float fontAlpha = pressedDownOnTime ? 0.75f : 1f;
            Vector2 fontPressOffset = pressedDownOnTime ? new Vector2(0, 2) : Vector2.Zero;

            Vector2 pos = position + new Vector2(76, -10);
            Vector2 scale = new Vector2(0.885f, 0.885f);
            Engine.Fonts.DrawString(spriteBatch, fp, time, pos + fontPressOffset, alpha * fontAlpha, xMoveCoef, fontColor, scale);
            
            string sHour = hour.ToString(CultureInfo.InvariantCulture);
            // Only the widths matter here. They are scaled by the same 0.885 used to draw the
            // time, so the hour/minute boundary lines up with the drawn digits.
            Vector2 sizeHourXY = new Vector2(Engine.Fonts.GetBaseStringSize(fp, sHour).X, 0) * scale;
            Vector2 sizeDelimXY = new Vector2(Engine.Fonts.GetBaseStringSize(fp, ":").X, 0) * scale;
            this.delimXposition = pos.X + sizeHourXY.X + sizeDelimXY.X;


            toggle.Draw(spriteBatch, false, alpha, xMoveCoef);

            foreach (SmallButtonItem item in items)
                item.Draw(spriteBatch, false, alpha, xMoveCoef);

        }

        
    }
}
