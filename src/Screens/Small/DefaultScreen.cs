/*
 * Draws the small home screen: a large clock and a date, signal and battery icons, an alarm icon
 * when an alarm is stored, and a notification component. Their height comes from the base screen
 * height and the notification area. Three System.Timers.Timer instances drive a charging fill
 * animation, a low-battery blink and a periodic signal reload. Each Elapsed handler runs on a
 * thread-pool thread, changes a field that Update and Draw read, and calls ResumeGameLoop. Update
 * detects charging and low-battery changes and builds touch rectangles from sizes measured in the
 * previous Draw. A clock or date tap is armed on press and acts only if the release lands on the
 * same element.
 */
using Android.OS;
using Android.Provider;
using RalreNor.AndroidHelpers;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.AndroidHelpers.Receivers;
using RalreNor.Helpers;
using RalreNor.Screens.Big;
using RalreNor.Screens.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;


namespace RalreNor.Screens.Small
{
    /// <summary>
    /// Navigation and lifecycle overrides pause and restart the timers with the screen.
    /// RefreshScreenGraphics, OnResume and OnNavigated_Finished each reload alarm and signal data.
    /// </summary>
    class DefaultScreen : Screen
    {
        /// <summary>
        /// Rebuilt by RefreshTime; also spoken through TTS when the clock or date is touched.
        /// </summary>
        string sClock = "";
        string sDate = "";

        private NotifCenterComponent notifComponent;

        private SignalDrawerComponent battery;
        private SignalDrawerComponent signal;

        float baseYPos = 0f;

        #region CHARGING

        private bool lastBatCharging = false;

        /// <summary>
        /// chState counts charging-animation steps of 0.25 each; a value of -1 makes the next tick
        /// restart from 0.
        /// </summary>
        float chargingValue = 0;
        int chState = 0;

        /// <summary>
        /// Charging fill timer; it runs only while the battery reports charging.
        /// </summary>
        System.Timers.Timer asyncTimer = null;
        const int ANIM_INTERVAL = 500;

        #endregion

        #region LOWBAT
        bool isLowBattery = false;
        /// <summary>
        /// Toggled by the low-battery timer to blink the warning; Update passes it to the battery
        /// icon only when not charging.
        /// </summary>
        bool showLowBattery = false;
        System.Timers.Timer asyncLowbatTimer = null;

        #endregion

        #region SIGNAL
        const int ANIM_SIGNAL_INTERVAL = 2000;
        System.Timers.Timer asyncSignalTimer = null;

        #endregion

        #region Touch region

        /// <summary>
        /// Touch rectangles in base (unscaled) coordinates, rebuilt in Update from the centres and
        /// sizes that Draw stored.
        /// </summary>
        Rectangle rectDate;
        Rectangle rectClock;

        bool pressedDownOnClock = false;
        bool pressedDownOnDate = false;

        #endregion

        #region Alarm

        int alarmHour = 0;
        int alarmMinute = 0;
        /// <summary>
        /// Set by LoadAlarmInfo; it decides whether the alarm icon is drawn and whether the date is
        /// tappable.
        /// </summary>
        bool alarmSet = false;

        Vector2 clockCenter = Vector2.Zero;
        Vector2 dateCenter = Vector2.Zero;

        Vector2 clockSize = Vector2.Zero;
        Vector2 dateSize = Vector2.Zero;


        /// <summary>
        /// Static, so all instances share one texture; LoadContent passes it by ref to LoadTexture.
        /// </summary>
        static Texture2D txAlarm=null;


        #endregion

        public bool HideTime = false;


        static Texture2D txBackShadow = null;

        /// <summary>
        /// Redeclared events; handlers added through this type are what gets passed to
        /// Container.MoveFromSmallScreen when leaving for another screen.
        /// </summary>
        public override event SwitchSmallHandler SwitchSmallEvent;
        public override SwitchSmallHandler RememberedSwitchSmallHandler { get; set; }

        public override event ChangeToBigHandler ChangeToBigEvent;
        public override ChangeToBigHandler RememberedChangeToBigHandler { get; set; }

        /// <summary>
        /// Creates the notification component with callbacks for unread-message and missed-call
        /// taps, creates all three timers disabled, and loads signal and alarm data so the first
        /// frames have values.
        /// </summary>
        public DefaultScreen(string ID) : base(ID, "")
        {
            MenuButton = MenuButtonType.MenuDots;

            notifComponent = new NotifCenterComponent(ID, PressedUnreadMessageEvent, PressedMissedCallEvent);

            // Battery charging
            if (asyncTimer != null)
            {
                asyncTimer.Stop();
            }
            // Created disabled; Update resets its interval to ANIM_INTERVAL and starts it when
            // charging begins, and ResumeAnimations re-enables it.
            asyncTimer = new System.Timers.Timer(500);
            asyncTimer.Elapsed += new ElapsedEventHandler(asyncTimer_Elapsed);
            asyncTimer.Enabled = false;

            // Low battery timer
            if (asyncLowbatTimer != null)
            {
                asyncLowbatTimer.Stop();
            }
            asyncLowbatTimer = new System.Timers.Timer(500);
            asyncLowbatTimer.Elapsed += new ElapsedEventHandler(asyncLowbatTimer_Elapsed);
            asyncLowbatTimer.Enabled = false;


            // Signal timer
            if (asyncSignalTimer != null)
            {
                asyncSignalTimer.Stop();
            }
            // While enabled, reloads the signal value every 2000 ms.
            asyncSignalTimer = new System.Timers.Timer(ANIM_SIGNAL_INTERVAL);
            asyncSignalTimer.Elapsed += new ElapsedEventHandler(asyncSignalTimer_Elapsed);
            asyncSignalTimer.Enabled = false;

            AndroidHelpers.SignalHelper.LoadSignalValue();

            // Because alarmSet starts false, a stored alarm found here also triggers StartAlarm.
            LoadAlarmInfo();
        }




        /// <summary>
        /// Leaves from the currently selected small screen, which need not be this instance,
        /// passing this screen's events.
        /// </summary>
        public void NavigateToScreen(Container.Type nextScreenType, object tag)
        {
            Container.MoveFromSmallScreen(Container.SelectedSmall.ID, nextScreenType, SwitchSmallEvent, ChangeToBigEvent, tag);
        }


        /// <summary>
        /// Runs when the animation into this screen ends: it restarts animations and reloads alarm
        /// and signal data that may have changed while another screen was shown.
        /// </summary>
        public override void OnNavigated_Finished(string oldAnimID)
        {
            notifComponent.ResumeAnimations();
            ResumeAnimations();


            LoadAlarmInfo();
            AndroidHelpers.SignalHelper.LoadSignalValue();

            base.OnNavigated_Finished(oldAnimID);
        }



        public override void OnNavigatedFrom_Started()
        {
            notifComponent.StopAnimations();
            StopAnimations();

            base.OnNavigatedFrom_Started();
        }


        public override void OnPause()
        {
            StopAnimations();
            base.OnPause();
        }


        public override void OnResume()
        {
            // Timers are restarted and data refreshed only when the small state is active and the
            // default screen is the selected one; otherwise only the base sensor logic runs.
            if (Container.anim.State == Helpers.Animator.StateType.SmallScreen)
            {
                if (Container.SelectedSmall.ID == Container.GetID(Container.Type.SmallDefault))
                {

                    ResumeAnimations();

                    RefreshTime();

                    LoadAlarmInfo();
                    AndroidHelpers.SignalHelper.LoadSignalValue();

                    Engine.Game.ResumeGameLoop();
                }
            }

            base.OnResume();
        }
        
        
        /// <summary>
        /// Reached through RefreshGraphics when GraphicsNotValid is set; refreshes the clock text
        /// and the alarm and signal data for the next Draw.
        /// </summary>
        protected override void RefreshScreenGraphics()
        {
            RefreshTime();

            LoadAlarmInfo();
            AndroidHelpers.SignalHelper.LoadSignalValue();

            base.RefreshScreenGraphics();
        }


        public void LoadAlarmInfo()
        {
            bool wasAlarmSet = alarmSet;
            // The out parameters overwrite alarmHour and alarmMinute on every load.
            alarmSet = AndroidHelpers.Alarm.AlarmManagerHelper.LoadAlarmParamsFromStorage(out alarmHour, out alarmMinute);

            // A date tap opens the alarm clock, so taps are allowed only while an alarm is stored.
            Engine.CanClickOnDate = alarmSet;

            // StartAlarm runs only on a change from not set to set, such as the first load with a
            // stored alarm, not on every reload.
            if (!wasAlarmSet && alarmSet)
            {
                AndroidHelpers.Alarm.AlarmManagerHelper.StartAlarm(Android.App.Application.Context);
            }
        }


        /// <summary>
        /// The charging and low-battery timers restart only if their condition still holds; the
        /// signal timer always restarts.
        /// </summary>
        public void ResumeAnimations()
        {
            if (asyncTimer != null)
                if (BroadReceivers.Battery.Charging)
                    asyncTimer.Enabled = true;


            if (asyncLowbatTimer != null)
                if (isLowBattery)
                    asyncLowbatTimer.Enabled = true;


            if (asyncSignalTimer != null)
                asyncSignalTimer.Enabled = true;

            Engine.Game.StartAsyncTimer();

            Engine.Game.ResumeGameLoop();
        }

        /// <summary>
        /// Stops all three timers and clears showLowBattery so the warning is not passed to the
        /// battery icon while stopped.
        /// </summary>
        public void StopAnimations()
        {
            if (asyncTimer != null)
                asyncTimer.Stop();

            if (asyncLowbatTimer != null)
                asyncLowbatTimer.Stop();

            if (asyncSignalTimer != null)
                asyncSignalTimer.Stop();


            Engine.Game.StopAsyncTimer();

            showLowBattery = false;

            Engine.Game.ResumeGameLoop();
        }



        // Battery value animation

        private void asyncTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Each tick grows the shown level by 0.25 until it reaches the real value, then snaps
            // to it and sets chState to -1. With a battery value of 0.6 the sequence is 0.25, 0.5,
            // 0.6, 0, 0.25, and so on. With a value of 0 it stays at 0.
            chState += 1;
            chargingValue = chState * 0.25f;

            if (chargingValue >= BroadReceivers.Battery.Value)
            {
                chargingValue = BroadReceivers.Battery.Value;
                chState = -1;
            }

            Engine.Game.ResumeGameLoop();
        }


        // Low battery value animation
        private void asyncLowbatTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Flips on each tick, so the warning alternates between shown and hidden every
            // ANIM_INTERVAL once Update has started the timer.
            showLowBattery = !showLowBattery;
            Engine.Game.ResumeGameLoop();
        }

        // Signal value animation
        private void asyncSignalTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Only reloads the value; Update reads it through GetSignalCoef on the next frame.
            AndroidHelpers.SignalHelper.LoadSignalValue();
        }


        /// <summary>
        /// LoadContent, Update and Draw use signal and battery, so this must run before them.
        /// </summary>
        public override void Initialize()
        {
            signal = new SignalDrawerComponent(SignalDrawerComponent.IconType.Signal, false);
            battery = new SignalDrawerComponent(SignalDrawerComponent.IconType.Battery, true);
        }

        /// <summary>
        /// Besides its own textures, loads content for the main menu big screen when that screen is
        /// a MenuScreen, then that screen's cached textures.
        /// </summary>
        public override void LoadContent(ContentManager content)
        {
            battery.LoadContent(content);
            signal.LoadContent(content);
            notifComponent.LoadContent(content);

            txAlarm = Engine.Sprites.LoadTexture("icons_small\\mini_budik", ref txAlarm, true, false);
         
            
            txBackShadow = Engine.Sprites.LoadTexture("ztmaveni", ref txBackShadow, Engine.ThemeType.CustomBackground);

            Screen mainMenuScreen = Container.BigScreens[Container.GetID(Container.Type.MainMenu)];
            if (mainMenuScreen != null)
            {
                if (mainMenuScreen is Big.MenuScreens.MenuScreen)
                {
                    mainMenuScreen.LoadContent(content);
                    ((Big.MenuScreens.MenuScreen)mainMenuScreen).LoadCachedTextures();
                }
            }
        }


        public override void HandleTouch(List<TouchLocation> tc)
        {
            // Only newly pressed touch points go to the notification component; moves and releases
            // are ignored here.
            foreach (TouchLocation touch in tc.Where((t) => t.State == TouchLocationState.Pressed))
            {
                notifComponent.TouchPressed(touch.Position);
            }
        }

        public override void TouchPressed(Vector2 screenTouchPosition)
        {
            // Both flags are cleared first, so a press outside the clock and date disarms any
            // earlier tap.
            pressedDownOnClock = false;
            pressedDownOnDate = false;

            // Dividing by Engine.Scale converts the touch point into the base coordinates of the
            // rectangles.
            Vector2 pos = screenTouchPosition / Engine.Scale;

            // The date is tested before the clock, so a point inside both counts as a date touch.
            if (rectDate.Contains(pos))
            {
                if (Engine.CanClickOnDate)
                {
                    pressedDownOnDate = true;
                }

                // TTS receives the text even when the element is not clickable; the second
                // argument tells it whether it is.
                TTS.TouchPressed(sDate, Engine.CanClickOnDate);
            }
            else if (rectClock.Contains(pos))
            {
                if (Engine.CanClickOnClock)
                {
                    pressedDownOnClock = true;
                }

                TTS.TouchPressed(Operations.ConvertClockForTTS(sClock), Engine.CanClickOnClock);
            }
        }

        /// <summary>
        /// A tap fires only if the press was armed on the same element, the release is inside it,
        /// and clicking is still allowed. TTS and both flags are reset on every release.
        /// </summary>
        public override void TouchConfirmed(Vector2 screenTouchPosition)
        {
            Vector2 pos = screenTouchPosition / Engine.Scale;

            if (rectDate.Contains(pos))
            {
                if (pressedDownOnDate && Engine.CanClickOnDate)
                {
                    PressedOnDate();
                }
            }
            else if (rectClock.Contains(pos))
            {
                if (pressedDownOnClock && Engine.CanClickOnClock)
                {
                    PressedOnClock();
                }
            }

            TTS.TouchDeactivated();

            pressedDownOnClock = false;
            pressedDownOnDate = false;
        }

        /// <summary>
        /// Cancels a pending tap without firing it.
        /// </summary>
        public override void DeactivateButtons()
        {
            TTS.TouchDeactivated();

            pressedDownOnClock = false;
            pressedDownOnDate = false;
        }


        // Clicked on clock or date
        private void PressedOnClock()
        {
            // ClockButton chooses the action: launch an installed app by package name, send the
            // app's task to the background, or open a fast-access screen.
            if (Engine.ClockButton == Engine.FastAccessButtonType.SystemApp)
            {
                var packageName = Engine.Clock_PackageName;
                var appInfo = Container.AppsAdapter.GetAppInfoFromPackageName(packageName);
                if (appInfo != null)
                {
                    Container.AppsAdapter.StartApplicationActivity(appInfo.PackageName);
                    return;
                }
                else
                {
                    // A package with no matching app info shows a message instead of launching.
                    Container.ShowMessageBoxAppNotExist(packageName, "tap_on_clock");
                    return;
                }
            }
            else
            if (Engine.ClockButton == Engine.FastAccessButtonType.HideApp)
            {
                ((Android.App.Activity)Game.Activity).MoveTaskToBack(true);
                return;
            }
            else
            {
                // For other choices, the button maps to a screen ID; NavigateToSystemApp gets the
                // first chance and ends the handler if it opens something.
                string screen = Container.GetFastAccessScreenID(Engine.ClockButton);

                // if its system app, open it

                bool systemAppOpened = Big.MenuScreens.MenuScreen.NavigateToSystemApp(Engine.ClockButton);
                if (systemAppOpened)
                {
                    return;
                }

                object tag = null;
                if (Engine.ClockButton == Engine.FastAccessButtonType.VRMode)
                {
                    // First throws InvalidOperationException if no settings item is titled
                    // vr_mode; the item found becomes the navigation tag.
                    var item = Container.SetAdapter.Items.First((x) => x.Title == "vr_mode");
                    tag = item;
                }

                // Assigning Tag also runs the target's TagChanged, so an empty string reaches the
                // new-message screen whether it is in the small or big screen table.
                if (Engine.ClockButton == Engine.FastAccessButtonType.NewMessage)
                {
                    if (Container.SmallScreens.ContainsKey(screen))
                        Container.SmallScreens[screen].Tag = "";

                    if (Container.BigScreens.ContainsKey(screen))
                        Container.BigScreens[screen].Tag = "";
                }

                Container.Type screenType = Container.GetTypeFromScreenID(screen);
                Container.MoveFromSmallScreen(this.ID, screenType, this.SwitchSmallEvent, this.ChangeToBigEvent, tag);

            }


        }



        /// <summary>
        /// Opens the alarm clock screen; TouchConfirmed calls it only while Engine.CanClickOnDate
        /// is true, which LoadAlarmInfo sets from alarmSet.
        /// </summary>
        private void PressedOnDate()
        {
            Container.MoveFromSmallScreen(this.ID, Container.Type.AlarmClock, null, this.ChangeToBigEvent);
        }



        private void PressedUnreadMessageEvent(DataLayer.NotifItem notifItem)
        {
            // When the inbox list is not loaded, the message list opens and the last notification
            // is removed, instead of opening the tapped message.
            if (Container.MsgAdapter.InboxList == null)
            {
                Container.MoveFromSmallScreen(this.ID, Container.Type.ReceivedMessages, null, this.ChangeToBigEvent);
                Container.NotifAdapter.RemoveLastNotification();
                return;
            }

            // Otherwise the tapped message opens, with its MessageObject passed as the tag.
            Container.MoveFromSmallScreen
                    (Container.GetID(Container.Type.SmallDefault), Container.Type.MessageDetail, null, this.ChangeToBigEvent, notifItem.MessageObject);
        }

        private void PressedMissedCallEvent(DataLayer.NotifItem notifItem)
        {
            // Missed calls always open the full call list.
            Container.MoveFromSmallScreen(Container.GetID(Container.Type.SmallDefault), Container.Type.AllCalls, null, ChangeToBigEvent);
        }
        


        public override void Update(GameTime gameTime)
        {
            // RefreshTime runs first so the clock text stays current even in other animator
            // states; everything after the state check is skipped there.
            RefreshTime();

            if (Container.anim.State != Helpers.Animator.StateType.SmallScreen)
                return;



            #region CHARGING

            // Edge detection on the charging flag: when charging starts, the timer restarts and
            // the fill begins at 0; when it ends, the timer is disabled.
            if (lastBatCharging != BroadReceivers.Battery.Charging)
            {
                if (BroadReceivers.Battery.Charging)
                {
                    asyncTimer.Stop();
                    asyncTimer.Interval = ANIM_INTERVAL;
                    asyncTimer.Start();

                    chargingValue = 0f;
                    chState = 0;
                }
                else
                {
                    if (asyncTimer != null)
                        asyncTimer.Enabled = false;
                }

                lastBatCharging = BroadReceivers.Battery.Charging;
            }

            #endregion

            #region LOW BATTERY

            // Low battery means discharging at 20% or less. The timer is started once on entry,
            // with the warning shown at once, and disabled once on exit.
            isLowBattery = (!BroadReceivers.Battery.Charging && BroadReceivers.Battery.Value <= 0.2f);

            if (isLowBattery && asyncLowbatTimer.Enabled == false)
            {
                asyncLowbatTimer.Stop();
                asyncLowbatTimer.Interval = ANIM_INTERVAL;
                asyncLowbatTimer.Start();
                showLowBattery = true;
            }

            if (!isLowBattery && asyncLowbatTimer.Enabled)
            {
                if (asyncLowbatTimer != null)
                    asyncLowbatTimer.Enabled = false;

                showLowBattery = false;
            }

            #endregion

            float notifUnit = notifComponent.GetNotifHeight();

            // Vertical layout: h is half of what remains after 480 base units. A base height of
            // 800 gives h = 160, so baseYPos = 123 + 144 + notifUnit / 2 = 267 + notifUnit / 2.
            // Both icons sit 94 units above it.
            int h = (Engine.GetBaseHeight() - 320 - 160) / 2;

            baseYPos = 123 + (int)(h * 0.9f) + notifUnit / 2;

            signal.SetBasePosition(new Vector2(18, baseYPos - 94));
            battery.SetBasePosition(new Vector2(294.1f, baseYPos - 94));




            // Calculate touch region

            rectDate = Rect.Get(dateCenter.X - dateSize.X / 2, dateCenter.Y - dateSize.Y, dateSize.X, dateSize.Y);

            // Each rectangle spans from centre.Y - size.Y down to centre.Y and uses sizes stored
            // by Draw; before the first Draw, those sizes are zero.
            rectClock = Rect.Get(clockCenter.X - clockSize.X / 2, clockCenter.Y - clockSize.Y, clockSize.X, clockSize.Y);
            // dateH is the distance from the top of the clock rectangle to the top of the date
            // rectangle.
            float dateH = (dateCenter.Y - dateSize.Y) - (clockCenter.Y - clockSize.Y);
            rectClock.Height = (int)Math.Min(rectClock.Height, dateH); // clockSizeXY.Y can be 41.852 which rounds to 42, possibly interferring with date touch



            signal.Actualize(AndroidHelpers.SignalHelper.GetSignalCoef(), false, false);
            // While charging, the icon shows the animated fill and never the low-battery warning.
            if (!BroadReceivers.Battery.Charging)
            {
                battery.Actualize((float)Math.Min(BroadReceivers.Battery.Value, 1.0f), BroadReceivers.Battery.Charging, showLowBattery); // Sometimes, value retrieved could be greater than one???
            }
            else
            {
                battery.Actualize(chargingValue, BroadReceivers.Battery.Charging, false);
            }

            notifComponent.Update(gameTime);
        }



      

        private void RefreshTime()
        {
            // Converts the current UTC time to the local time zone found by its ID.
            DateTime datetime = System.TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.Utc, TimeZoneInfo.FindSystemTimeZoneById(TimeZoneInfo.Local.Id));

            // In 12-hour mode, hour 13 becomes 1, 0 becomes 12 and 12 stays 12; the AM/PM
            // designator from "tt" goes before the date instead of after the clock.
            if (Engine.HourFormat == Engine.HourFormatType.Hour12)
            {
                int h = datetime.Hour;
                if (h > 12)
                {
                    h -= 12;
                }

                if (h == 0)
                {
                    h = 12;
                }

                sClock = h + ":" + datetime.ToString("mm");
                sDate = datetime.ToString("tt") + ", " + Operations.GetDate();
            }
            else
            {
                // The 24-hour form has no leading zero on the hour, e.g. 7:05.
                sClock = datetime.ToString("H:mm");
                sDate = Operations.GetDate();
            }
        }

        public override void ResetScreen()
        {

        }



        /// <summary>
        /// Stores clockCenter, clockSize, dateCenter and dateSize, which the next Update turns into
        /// touch rectangles, so drawing and hit-testing share geometry one frame apart.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            Color fontColor = Engine.GetFontColor();
            

            signal.Draw(spriteBatch, fontColor, alpha, xMoveCoef);
            battery.Draw(spriteBatch, fontColor, alpha, xMoveCoef);
           

            clockCenter = new Vector2(160, baseYPos - 1);

            dateCenter = new Vector2(160, baseYPos + 9);


            // A pressed element is drawn 2 units lower and at 75% alpha as press feedback.
            if (pressedDownOnClock)
            {
                clockCenter += new Vector2(0, 2);
            }

            if (pressedDownOnDate)
            {
                dateCenter += new Vector2(0, 2);
            }

            if (Engine.Theme == Engine.ThemeType.CustomBackground)
            {
                // On custom backgrounds, the shadow texture is placed 142 units above the clock
                // centre.
                Vector2 p = new Vector2(0, clockCenter.Y - 142);
                Engine.Sprites.Draw(spriteBatch, ref txBackShadow, p, alpha, xMoveCoef);
            }


            #region Draw clock

            Helpers.FontHelpers.FontParam clockFontParam = new Helpers.FontHelpers.FontParam(Helpers.FontHelpers.FontHelper.Type.Numeric_HugeClock);

            // The clock is drawn and measured at the same 0.87 scale, so its touch rectangle
            // matches what is shown.
            const float clockFontSizeCoef = 0.87f;
            clockSize = Engine.Fonts.GetBaseStringSize(clockFontParam, sClock) * clockFontSizeCoef;


            float colorCoef = pressedDownOnClock ? 0.75f : 1f;

            Engine.Fonts.DrawStringCenter(spriteBatch, clockFontParam, sClock, clockCenter, alpha * colorCoef, xMoveCoef, fontColor,
                new Vector2(clockFontSizeCoef, clockFontSizeCoef));

            #endregion


            // Large fonts move only the date and the alarm icon 6 units lower, since the clock is
            // already drawn.
            if (Engine.LargeFontActive)
            {
                dateCenter.Y += 6;
            }


            Vector2 alarmTextAdditionShift = Vector2.Zero;
            float texturesSize = 0;
            // A stored alarm reserves 48 units for the icon and shifts the date text right by half
            // of that, 24.
            if (alarmSet)
            {
                texturesSize = 24 * 2;
                alarmTextAdditionShift = new Vector2(texturesSize / 2, 0);
            }

            #region Draw date

            float dateColorCoef = pressedDownOnDate ? 0.75f : 1f;

            Helpers.FontHelpers.FontParam fp = new Helpers.FontHelpers.FontParam(Helpers.FontHelpers.FontHelper.Type.SmallItem);
            dateSize = Engine.Fonts.GetBaseStringSize(fp, sDate);
            // The date plus the reserved icon width must fit in 260 units; otherwise the tiny font
            // is used, and its smaller size replaces dateSize and so the touch rectangle.
            if (dateSize.X + texturesSize <= 260)
            {
                Engine.Fonts.DrawStringCenter(spriteBatch, fp, sDate, dateCenter + alarmTextAdditionShift, alpha * dateColorCoef, xMoveCoef, fontColor);
            }
            else  // In case the date does not fit
            {
                Helpers.FontHelpers.FontParam fpSmall = new Helpers.FontHelpers.FontParam(Helpers.FontHelpers.FontHelper.Type.TinyHelperText);
                dateSize = Engine.Fonts.GetBaseStringSize(fpSmall, sDate);

                Vector2 add = new Vector2(-1, -6);

                Engine.Fonts.DrawStringCenter(spriteBatch, fpSmall, sDate, dateCenter + alarmTextAdditionShift + add, alpha * dateColorCoef, xMoveCoef, fontColor);
            }


            // The icon's x is dateCenter.X - 24 - dateSize.X / 2, which is 48 units left of the
            // shifted text's left edge, and it is raised 44 units.
            if (alarmSet)
            {
                const int ADDYPOS = 4;
                Vector2 add = new Vector2(0, -24 * 2 + ADDYPOS);
                Engine.Sprites.Draw(spriteBatch, ref txAlarm,
                    dateCenter - alarmTextAdditionShift - new Vector2(dateSize.X / 2, 0) + add, alpha * dateColorCoef, xMoveCoef, Vector2.One, fontColor);
            }

            #endregion

            // Notifications are drawn last, over the clock and date.
            notifComponent.Draw(spriteBatch, alpha, xMoveCoef);
        }

       

    }
}
