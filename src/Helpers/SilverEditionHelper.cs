/*
 * Runs a time-limited Silver edition of the app. At start it works out the edition and whether
 * features are blocked, using build flags, markers kept in IsoStorage and the number of days since
 * install, and it shows the first, remaining-days and end dialogs at most once each. When the
 * trial ends or the user continues past the end dialog, BlockFeatures resets the password,
 * fast-access and alarm settings, stores a deactivated marker and rebuilds the screen container. A
 * completed purchase or licence activation reaches ProductPurchaseCompleted, which restores those
 * settings, stores the activated marker and reloads the state. LoadApplicationState must run
 * before HandleDialog, since HandleDialog reads Engine.AppEdition.
 */
namespace RalreNor.Helpers
{
    using System;
    using System.Linq;
    using AndroidHelpers;
    using RalreNor.AndroidHelpers.Alarm;
    using RalreNor.DataLayer;
    using Licence;
    using Microsoft.Xna.Framework;
    using Screens;
    using Screens.Components;
    using FontHelper = Helpers.FontHelpers.FontHelper;
    using Container = Screens.Container;
    using Engine = RalreNor.Engine;
    using Screen = Screens.Screen;

    public static class SilverEditionHelper
    {
        #region Constant declarations

        /// <summary>
        /// IsoStorage keys. The first-dialog, activated and deactivated flags are only tested for a
        /// non-empty value. YEAR, MONTH and DAY hold the first-run date as invariant-culture
        /// numbers, which GetDaysCount uses as a fallback start date.
        /// </summary>
        private const string FIRST_DIALOG_SHOWN = "SilverEdition_FirstDialogShown";
        private const string YEAR = "SilverEdition_Year";
        private const string MONTH = "SilverEdition_Month";
        private const string DAY = "SilverEdition_Day";
        /// <summary>
        /// Prefix for the remaining-days flags. HandleDialog appends the day count, so 3 days left
        /// uses the key "SilverEdition_Remaining3" and each count's dialog is shown only once.
        /// </summary>
        private const string REMAINING = "SilverEdition_Remaining";
        private const string ACTIVATED = "SilverEdition_A";
        private const string DEACTIVATED = "SilverEdition_D";
        /// <summary>
        /// SOS_FEATURE keeps the fast-access item that was active before BlockFeatures switched it
        /// to SOS. ALARM_STOPPED marks an alarm that BlockFeatures removed.
        /// ProductPurchaseCompleted reads both to put things back.
        /// </summary>
        private const string SOS_FEATURE = "SilverEdition_SOSFeature";
        private const string ALARM_STOPPED = "SILVER_ALARM_CLOCK_STOPPED";

        #endregion

        #region Application state

        /// <summary>
        /// Trial length in days, chosen by the first matching build flag. A build with both
        /// IS_JAPAN and IS_TALTETRO_PROTOTYPE set therefore gets 14, not 30.
        /// </summary>
        public static int GetMaxDays()
        {
            if (RalreNor.Activity1.IS_JALDARA || RalreNor.Activity1.IS_JAPAN || RalreNor.Activity1.IS_ORANGE) return 14;
            if (RalreNor.Activity1.IS_TALTETRO_PROTOTYPE) return 30;
            return 7;
        }

        /// <summary>
        /// Application edition state management during app start.
        /// </summary>
        public static void LoadApplicationState()
        {
            // The handlers are assigned only when empty. BlockFeatures and
            // ProductPurchaseCompleted both call this method again, and this way a handler already
            // set elsewhere is not replaced.
            if (InappHelper.ProductPurchaseCompleted == null)
                InappHelper.ProductPurchaseCompleted = ProductPurchaseCompleted;

            if (Activity1.IS_JALDARA || Activity1.IS_ACTIVATE_LICENCE_SERVER)
            {
                if (LicenceHelper.ProductPurchaseCompleted == null)
                    LicenceHelper.ProductPurchaseCompleted = ProductPurchaseCompleted;
            }

            // AppEdition records which build this is, and AppCurrentState records whether features
            // are blocked. The state starts at Gold, and only the deactivated marker or an expired
            // countdown below sets it to Silver.
            Engine.AppEdition = Activity1.IS_SILVER_APP 
                ? Engine.AppEditionType.Silver 
                : Engine.AppEditionType.Gold;

            Engine.AppCurrentState = Engine.AppEditionType.Gold;

            // Silver application edition.
            if (Engine.AppEdition == Engine.AppEditionType.Silver)
            {
                // Silver app is activated.
                if (!string.IsNullOrEmpty(IsoStorage.Load(ACTIVATED)))
                {
                    // The activated marker is checked first, so it overrides a stored deactivated
                    // marker. Once activated, the edition is treated as Gold and HandleDialog
                    // returns at once.
                    Engine.AppEdition = Engine.AppEditionType.Gold;
                    return;
                }

                // Silver app is deactivated, because its features were blocked.
                if (!string.IsNullOrEmpty(IsoStorage.Load(DEACTIVATED)))
                {
                    // Set after BlockFeatures has run, which keeps features blocked on every later
                    // launch, whatever the day count.
                    Engine.AppCurrentState = Engine.AppEditionType.Silver;
                    return;
                }

                // Silver app is deactivated, because countdown has ended.
                if (!string.IsNullOrEmpty(IsoStorage.Load(FIRST_DIALOG_SHOWN)) && GetDaysCount() >= GetMaxDays())
                {
                    // Expiry that has not yet been answered in the end dialog. Example with a
                    // 7-day limit: installed 7 days ago gives a count of 7, 7 >= 7 is true, so the
                    // state becomes Silver. The first-dialog marker is required, so a fresh
                    // install never starts blocked.
                    Engine.AppCurrentState = Engine.AppEditionType.Silver;
                }
            }
        }

        /// <summary>
        /// Check the current state of app and display the corresponding dialog.
        /// </summary>
        public static void HandleDialog()
        {
            // Returns early both for Gold builds and for activated Silver builds, because
            // LoadApplicationState switches an activated Silver edition to Gold.
            if (Engine.AppEdition == Engine.AppEditionType.Gold) return;

            // Only once check happens when launching the app.
            if (string.IsNullOrEmpty(IsoStorage.Load(FIRST_DIALOG_SHOWN)))
            {
                // First launch: today's date is stored as the fallback start date, and the method
                // returns without any countdown dialog.
                ShowFirstDialog();
                var workDate = Operations.GetCorrectNow();

                IsoStorage.Save(FIRST_DIALOG_SHOWN, "true");
                IsoStorage.Save(YEAR, workDate.Year.ToString(System.Globalization.CultureInfo.InvariantCulture));
                IsoStorage.Save(MONTH, workDate.Month.ToString(System.Globalization.CultureInfo.InvariantCulture));
                IsoStorage.Save(DAY, workDate.Day.ToString(System.Globalization.CultureInfo.InvariantCulture));
                return;
            }

            // A whole number of calendar days, returned as a double. It can be negative if the
            // device clock is earlier than the start date.
            var days = GetDaysCount();

            // Remaining time dialog and one days dialog.
            if (days >= (GetMaxDays() - 3) && days < GetMaxDays())
            {
                // With a 7-day limit, days 4, 5 and 6 give remaining values of 3, 2 and 1. Each
                // value has its own key, so each dialog appears once. A day on which the app is
                // not opened is never shown later.
                int remaining = GetMaxDays() - Convert.ToInt32(days);

                string key = REMAINING + remaining;

                if (string.IsNullOrEmpty(IsoStorage.Load(key)))
                {
                    ShowRemainingDialog(remaining);
                    IsoStorage.Save(key, "true");
                }
            }

            // If app silver has reached its limit of days.
            if (days >= GetMaxDays() || days < 0)
            {
                // A negative count is also treated as the end, for example when the clock is set
                // before the install date. This dialog appears once. Later launches depend on the
                // Silver state set by LoadApplicationState.
                string key = "SilverEdition_Remaining_End";

                if (string.IsNullOrEmpty(IsoStorage.Load(key)))
                {
                    ShowEndDialog();
                    IsoStorage.Save(key, "true");
                }
            }
        }

        /// <summary>
        /// Both dates are cut to midnight, so the result counts calendar days. Installed at 23:50
        /// and checked at 00:10 the next day gives 1. The package install time is preferred. If
        /// reading it throws and no first-run date is stored, the start stays today and the result
        /// is 0.
        /// </summary>
        public static double GetDaysCount()
        {
            DateTime now = Operations.GetCorrectNow();
            DateTime firstAppOpenDate = new DateTime(now.Year, now.Month, now.Day);

            // Use AndroidUtils method, if exception, launch old storage method.
            try
            {
                var installTime = AndroidPhoneUtils.GetInstallTime();
                firstAppOpenDate = new DateTime(installTime.Year, installTime.Month, installTime.Day);
            }
            catch
            {
                // Fallback: date stored when the first dialog was shown.
                if (!string.IsNullOrEmpty(IsoStorage.Load(FIRST_DIALOG_SHOWN)))
                {
                    int year = Convert.ToInt32(IsoStorage.Load(YEAR));
                    int month = Convert.ToInt32(IsoStorage.Load(MONTH));
                    int day = Convert.ToInt32(IsoStorage.Load(DAY));

                    firstAppOpenDate = new DateTime(year, month, day);
                }
            }

            // Subtracting the start date from today's midnight gives a whole number of days, and a
            // negative one if today is before the start date.
            var span = new DateTime(now.Year, now.Month, now.Day) - firstAppOpenDate;
            return span.TotalDays;
        }

        #endregion

        #region App dialogs

        private static void ShowFirstDialog()
        {
            if (RalreNor.Activity1.IS_JALDARA)
            {
                return;
            }
        }

        /// <summary>
        /// Licence prompt. The left button starts activation through ActivateGold, and the right
        /// button opens the Upgrade screen. The placeholder content line from the constructor is
        /// cleared and replaced with localized text.
        /// </summary>
        public static void ShowJaldaraDialog()
        {
            var msg = new MessageObject("",
                new System.Collections.Generic.List<string> { "" },
                "activate", "silver_moreinfo",
                MessageObject.ButtonType.Blue,
                MessageObject.ButtonType.Gray,
                MessageObject.IconType.Favorite)
            {
                LeftButtonMethod = ActivateGold,
                RightButtonMethod = MoreInfoButtonPressed,
                FontType = FontHelper.Type.SmallItem,
                ButtonStyle = MessageObject.ButtonStyleType.TwoBigButtons
            };

            msg.ContentLines.Clear();
            msg.ContentLines.Add(Engine.Lang.Get("licence_1_short"));

            msg.Title = "RalreNor";
            Container.MsgBox.Show(msg, true);
        }

        /// <summary>
        /// The content reads as the localized "silver_5" text, then ": ", the remaining count, ". "
        /// and the info text, for example "...: 2. ...". Only the right button has a handler here,
        /// and it opens the Upgrade screen.
        /// </summary>
        private static void ShowRemainingDialog(int remaining)
        {
            var msg = new MessageObject("",
                new System.Collections.Generic.List<string> { "" },
                "continue", "silver_moreinfo",
                MessageObject.ButtonType.Blue,
                MessageObject.ButtonType.Gray,
                MessageObject.IconType.Favorite)
            {
                RightButtonMethod = MoreInfoButtonPressed,
                FontType = FontHelper.Type.TinyHelperText,
                ButtonStyle = MessageObject.ButtonStyleType.TwoBigButtons
            };

            msg.ContentLines.Clear();

            string info = Engine.Lang.Get("silver_text6");
            if (Activity1.IS_JALDARA) info = Engine.Lang.Get("licence_2");

            string resultContentLine = Engine.Lang.Get("silver_5") + ": " + remaining + ". " + info;

            msg.ContentLines.Add(resultContentLine);

            msg.Title = "RalreNor";
            Container.MsgBox.Show(msg, true);
        }

        /// <summary>
        /// Both the "continue" button and closing the dialog call BlockFeatures, so dismissing it
        /// in any way blocks the features. The right button starts activation, and its label
        /// depends on the licence build flags.
        /// </summary>
        private static void ShowEndDialog()
        {
            string btnText = Engine.Lang.Get("gold_activate");
            if (Activity1.IS_JALDARA || Activity1.IS_ACTIVATE_LICENCE_SERVER) btnText = Engine.Lang.Get("activate");

            var msg = new MessageObject("",
                new System.Collections.Generic.List<string> { "" },
                "continue", btnText,
                MessageObject.ButtonType.Blue,
                MessageObject.ButtonType.Gray,
                MessageObject.IconType.Favorite)
            {
                LeftButtonMethod = BlockFeatures,
                RightButtonMethod = ActivateGold,
                DefaultCancelMethodHandler = BlockFeatures,
                FontType = FontHelper.Type.TinyHelperText,
                ButtonStyle = MessageObject.ButtonStyleType.TwoBigButtons
            };

            msg.Title = "RalreNor";
            msg.ContentLines.Clear();

            if (!RalreNor.Activity1.IS_JALDARA)
            {
                msg.ContentLines.Add(Engine.Lang.Get("silver_text3") + " " + Engine.Lang.Get("silver_text6"));
            }
            else
            {
                msg.ContentLines.Add(Engine.Lang.Get("licence_end") + " " + Engine.Lang.Get("licence_2"));
            }
            
            Container.MsgBox.Show(msg, true);
        }

        private static void MoreInfoButtonPressed()
        {
            Container.NavigateToScreenDirect(Container.Type.Upgrade, null);
        }

        #endregion

        #region Methods for managing app state

        /// <summary>
        /// This method is called only, when trial period is ended.
        /// </summary>
        private static void BlockFeatures()
        {
            // Parameterless overload so it can be used as a dialog callback. Passing true shows
            // the deactivation toast and returns to the last screen, unless that screen was
            // Upgrade.
            BlockFeatures(true);
        }

        /// <summary>
        /// Set password protect and fast access feature to default states.
        /// </summary>
        public static void BlockFeatures(bool showDeactivatedDialog)
        {
            // Saved before LoadApplicationState runs at the end, so that call sets the state to
            // Silver unless the activated marker also exists.
            IsoStorage.Save(DEACTIVATED, "true");
            
            // 1. Password protect
            var pswSetting = Container.SetAdapter.Items.FirstOrDefault(it => it.Title == "password_protect");
            // Acts only when "yes" is selected, switching to the index of the "no" item. If there
            // is no "no" item, the selection is left as it was.
            if (pswSetting != null && pswSetting.Items[pswSetting.SelectedItem].Item == "yes")
            {
                for (int k = 0; k < pswSetting.Items.Count; k++)
                {
                    if (pswSetting.Items[k].Item == "no") pswSetting.SelectedItem = k;
                }
                Container.SetAdapter.SetSystemParam(pswSetting, true);
                Container.SetAdapter.SaveItemsToStorage();
                Engine.PasswordProtect = false;
            }

            // 2. Fast access feature - SOS button if SilverFeature is selected.
            var favSetting = Container.SetAdapter.Items.FirstOrDefault(it => it.Title == "fast_access_feature");
            // The current item is saved before switching to SOS, so a later purchase can restore
            // it. If SOS is already selected, nothing is saved, and any value stored earlier stays
            // in place.
            if (favSetting != null && favSetting.Items[favSetting.SelectedItem].Item != "sos_button")
            {
                // Save current FAF state
                IsoStorage.Save(SOS_FEATURE, favSetting.Items[favSetting.SelectedItem].Item);

                // Select SOS state
                for (int k = 0; k < favSetting.Items.Count; k++)
                {
                    if (favSetting.Items[k].Item == "sos_button") favSetting.SelectedItem = k;
                }
                Container.SetAdapter.SetSystemParam(favSetting, true);
                Container.SetAdapter.SaveItemsToStorage();
                Engine.FastAccessButton = Engine.FastAccessButtonType.SOSButton;
                Operations.ShowToast(Engine.Lang.Get("sos_set_default"));
            }

            // 3. Alarm Clock.
            bool alarmClockState = false;
            // A failure while reading the alarm flag is treated as the alarm being off.
            try
            {
                alarmClockState = IsoStorage.Load("alarmclock_turnedon") == "true";
            }
            catch
            {
                // ignored
            }
            
            // The alarm is removed, and the stopped marker lets ProductPurchaseCompleted restart
            // it from the stored hour and minute.
            if (alarmClockState)
            {
                AlarmManagerHelper.RemoveAlarmFromStorage();
                IsoStorage.Save(ALARM_STOPPED, "true");
            }
            
            // Load app state again.
            LoadApplicationState();

            if (showDeactivatedDialog)
                Operations.ShowToast(Engine.Lang.Get("features_deactivated"));

            // The argument is inverted. From the end dialog (true), the container returns to the
            // last screen unless that screen was Upgrade. With false, it returns to the last
            // screen even if it was Upgrade.
            RestartContainer(!showDeactivatedDialog);
        }

        /// <summary>
        /// The method is called only from information dialog, which has trial period left or end.
        /// </summary>
        public static void ActivateGold()
        {
            // Licence builds activate the device directly. Other builds fall through to the in-app
            // purchase at the end.
            if(Activity1.IS_JALDARA)
            {
                LicenceHelper.ActivateDevice();
                return;
            }

            if (Activity1.IS_ACTIVATE_LICENCE_SERVER)
            {
                // Features are blocked before the asynchronous activation starts. A successful
                // activation later calls ProductPurchaseCompleted through the LicenceHelper
                // handler, which restores them. With no network, the user is sent to the Upgrade
                // screen instead.
                if (AndroidPhoneUtils.IsNetworkAvailable())
                {
                    // Block features also here, because activation is async task.
                    BlockFeatures();
                    LicenceHelper.ActivateDevice();
                }
                else
                {
                    Container.NavigateToScreenDirect(Container.Type.Upgrade, true);
                }

                return;
            }

            if (Activity1.IS_JALDARA)
            {
                LicenceHelper.ActivateDevice();
            }
            else
            {
                // The purchase result comes back through InappHelper.ProductPurchaseCompleted,
                // which LoadApplicationState wires to this class.
                InappHelper.MakeInappPurchase();
            }
        }

        /// <summary>
        /// Each restore step has its own try block, so a failure in one is logged without skipping
        /// the later steps or the activation.
        /// </summary>
        public static void ProductPurchaseCompleted()
        {
            // SOS button
            try
            {
                var alarmClockSetting = Container.SetAdapter.Items.FirstOrDefault(
                    it => it.Title == "fast_access_feature");

                if (alarmClockSetting != null)
                {
                    string savedId = IsoStorage.Load(SOS_FEATURE);
                    // Restores only a saved choice other than SOS, picking the item with the same
                    // value. The saved key is not cleared.
                    if (!string.IsNullOrEmpty(savedId) && savedId != "sos_button")
                    {
                        // Get original state of fav button
                        for (int k = 0; k < alarmClockSetting.Items.Count; k++)
                        {
                            if (alarmClockSetting.Items[k].Item == savedId) alarmClockSetting.SelectedItem = k;
                        }
                        Container.SetAdapter.SetSystemParam(alarmClockSetting, true);
                        Container.SetAdapter.SaveItemsToStorage();
                        Operations.ShowToast(Engine.Lang.Get("sos_set_back"));
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionLogger.LogException(ex, false, true);
            }

            // Alarm clock
            try
            {
                // The stopped marker is removed only after the alarm has been restarted. If the
                // stored hour or minute is missing, the marker stays.
                var stoppedAlarm = IsoStorage.Load(ALARM_STOPPED);
                if (stoppedAlarm == "true")
                {
                    string alarmHour = IsoStorage.Load("alarmclock_hour");
                    string alarmMinute = IsoStorage.Load("alarmclock_minute");
                    if (!string.IsNullOrEmpty(alarmHour) && !string.IsNullOrEmpty(alarmMinute))
                    {
                        int hour = Convert.ToInt32(alarmHour);
                        int minute = Convert.ToInt32(alarmMinute);

                        AlarmManagerHelper.SetAlarmParamsToStorage(hour, minute);
                        AlarmManagerHelper.StartAlarm(global::Android.App.Application.Context);
                        Operations.ShowToast(Operations.FormatAlarmInfoString(hour, minute));
                        IsoStorage.Remove(ALARM_STOPPED);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, false, true);
            }

            // Captured before LoadApplicationState switches to Gold. Only users who were blocked
            // get the dialog that restarts the app.
            var currentState = Engine.AppCurrentState;
            
            // Set edition to Gold
            try
            {
                // With the activated marker stored, every later LoadApplicationState treats the
                // edition as Gold.
                IsoStorage.Save(ACTIVATED, "true");
                LoadApplicationState();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, false, true);
            }
            
            if (currentState == Engine.AppEditionType.Silver)
            {
                var msg = new MessageObject("",
                    new System.Collections.Generic.List<string> { "silver_text7" },
                    "ok_big", "",
                    MessageObject.ButtonType.Blue,
                    MessageObject.ButtonType.Gray,
                    MessageObject.IconType.Favorite)
                {
                    LeftButtonMethod = RecreateActivity,
                    DefaultCancelMethodHandler = RecreateActivity,
                    FontType = FontHelper.Type.TinyHelperText,
                    ButtonStyle = MessageObject.ButtonStyleType.OneBigButton
                };

                msg.Title = "RalreNor";
                Container.MsgBox.Show(msg, true);
            }

            // Resumes the game loop whether or not the restart dialog was shown.
            Engine.Game.ResumeGameLoop();
        }

        private static void RecreateActivity()
        {
            AndroidPhoneUtils.RestartApplication(Game.Activity);
        }

        /// <summary>
        /// Recalculates the screen boundaries and sets visible screen to current. This method is used when gold actication is made.
        /// </summary>
        /// <param name="navigateToUpgradeAgain">Screen setting criteria. If true, always navigates to upgrade at start. If false,
        /// the last screen before anything happened is selected.</param>
        private static void RestartContainer(bool navigateToUpgradeAgain)
        {
            // In big-screen mode, the big screen's ID is used instead of the small one.
            string lastScreenID = Container.SelectedSmall.ID;
            if (Container.anim.State == Animator.StateType.BigScreen) lastScreenID = Container.SelectedBig.ID;

            // The old screens are disposed and the layout, container and assets rebuilt in this
            // order, before navigating to a screen in the new container.
            Container.DisposeAllScreens();
            Engine.Game.RecalculateScreen();
            Engine.Game.InitializeContainer();
            Engine.Game.LoadAllAssetsAgain();

            // Example: the last screen was Upgrade and the argument is false, so no navigation
            // happens. Any other last screen is opened again.
            if (lastScreenID != Container.GetID(Container.Type.Upgrade) || navigateToUpgradeAgain)
            {
                Container.NavigateToScreenDirect(Container.GetTypeFromScreenID(lastScreenID), null);
            }
        }

        #endregion
    }
}
