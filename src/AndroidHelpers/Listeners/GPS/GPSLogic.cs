using System;
using System.Collections.Generic;
using System.Timers;
using Android.OS;
using RalreNor.AndroidHelpers.Receivers;
using RalreNor.Helpers;
using RalreNor.Helpers.FontHelpers;
using RalreNor.Screens;
using RalreNor.Screens.Components;
using static RalreNor.Screens.Container;

namespace RalreNor.AndroidHelpers.Listeners.GPS
{
    /// <summary>
    /// Handles the GPS returning signal process.
    /// <para>Its loop of steps is the following:</para>
    /// <para>1. Show the "I need your GPS" wait screen</para>
    /// <para>2. Start checking the location.</para>
    /// <para>3. After 3.5 seconds (smsHideTimer) the best location found so far (or none) is sent via SMS to the SOS contacts.</para>
    /// <para>4. After 8.5 seconds (hideTimer) the wait screen is hidden and the SOS contact is called, if there is one.</para>
    /// <para>5. A later, better GPS location is sent again; the reading stops after 10 minutes (longWaitTimer) at the latest.</para>
    /// </summary>
    public class GPSLogic
    {
        /// <summary>
        /// Perform the SMS sending operation once only at a time.
        /// </summary>
        private static object lockSendSOS = new object();
        public GPSLogic()
        {
            // LongBestPosObtained receives the locations found by the helper.
            sosHelper = new GPSLocationHelper(null, null, LongBestPosObtained);
        }
        public void OnCreate()
        {
            sosHelper.OnCreate();
        }
        public void StartReadingLocation()
        {
            bestLocation = null;

            sosHelper.StartReadingLocation();

            ShowGPSWaitDialog();
        }
        /// <summary>
        /// The timers are built once and reused. Stop then Start restarts each countdown, so
        /// calling this again resets all three.
        /// </summary>
        public void ShowGPSWaitDialog()
        {
            if (hideTimer == null)
            {
                // schedules the screen hiding
                hideTimer = new System.Timers.Timer(8500);
                hideTimer.Elapsed += new ElapsedEventHandler(hideTimer_Elapsed);
            }
            hideTimer.Stop();
            hideTimer.Start();

            if (smsHideTimer == null)
            {
                // schedules the screen hiding
                smsHideTimer = new System.Timers.Timer(3500);
                smsHideTimer.Elapsed += new ElapsedEventHandler(smsHideTimer_Elapsed);
            }
            smsHideTimer.Stop();
            smsHideTimer.Start();

            if (longWaitTimer == null)
            {
                // schedules the end of the location reading
                longWaitTimer = new System.Timers.Timer(600000); // 600 secs
                longWaitTimer.Elapsed += new ElapsedEventHandler(longWaitTimer_Elapsed);
            }
            longWaitTimer.Stop();
            longWaitTimer.Start();

            // Reloaded here, as in hideTimer_Elapsed and SendSOSMessages, so the icon and lines
            // follow the stored contacts.
            Engine.LoadSOSContactsFromStorage();

            // defining the icon that should be displayed with wait message
            MessageObject.IconType iconType = MessageObject.IconType.Message;
            // check if the emegrency call should be made
            if (Engine.SOS_CallContact != null)
                // and change the icon
                iconType = MessageObject.IconType.Call;

            MessageObject msgBoxMessage = new MessageObject(
            "sos",
            new List<string>(),
            "sos_stop_calling_for_help",
            "",
            MessageObject.ButtonType.Red, MessageObject.ButtonType.Gray, iconType)
            {
                LeftButtonMethod = CancelSOSButtonPressed,
                RightButtonMethod = null,
                DefaultCancelMethodHandler = null,
                FontType = FontHelper.Type.SmallItem,
                ButtonStyle = MessageObject.ButtonStyleType.OneBigButton,
                BackType = MessageObject.BackgroundType.Blue,
                HalfEmptyLines = true
            };
            // getting the lines to display
            msgBoxMessage.ContentLines.Clear();
            // prepare the message text depending on the need to call somebody
            // check if need to perform a call (the contact was defined while checking the rules)
            if (Engine.SOS_CallContact != null)
            {
                // Stays empty when no display name is stored, leaving only the calling text.
                string name = "";
                string sosDisplayName = IsoStorage.Load("SOSNumber_displayname");
                if (!String.IsNullOrEmpty(sosDisplayName))
                    name = sosDisplayName;
                // add the line about calling that number
                msgBoxMessage.ContentLines.Add(Engine.Lang.Get("sos_calling") + " " + name);
                // The blank separator line is added only when both the call line and the SMS line
                // appear.
                if (Engine.SOS_SMSContacts.Count > 0)
                {
                    // add an empty row between the call line and the sms line
                    msgBoxMessage.ContentLines.Add(" ");
                }
            }
            if (Engine.SOS_SMSContacts.Count > 0)
                // add the text line about sending SMS messages
                msgBoxMessage.ContentLines.Add(Engine.Lang.Get("sos_sending_message") + "...");

            // showing the screen
            MsgBox.Show(msgBoxMessage, true);
        }

        public bool IsLocationEnabled()
        {
            return sosHelper.IsLocationEnabled();
        }

        /// <summary>
        /// The user canceled the SOS action
        /// </summary>
        private void CancelSOSButtonPressed()
        {
            // Stops reading and all three timers. The toast names what was canceled, and none is
            // shown when there are no contacts.
            sosHelper.StopReading();
            hideTimer.Stop();
            longWaitTimer.Stop();
            smsHideTimer.Stop();
            bestLocation = null;

            if (Engine.SOS_CallContact != null && Engine.SOS_SMSContacts.Count > 0)
                Operations.ShowToast(Engine.Lang.Get("sos_call_sms_canceled"));
            else if (Engine.SOS_CallContact != null && Engine.SOS_SMSContacts.Count == 0)
                Operations.ShowToast(Engine.Lang.Get("sos_call_canceled"));
            else if (Engine.SOS_CallContact == null && Engine.SOS_SMSContacts.Count > 0)
                Operations.ShowToast(Engine.Lang.Get("sos_sms_canceled"));
        }

        /// <summary>
        /// The time has passed and the SOS SMS messages should be sent (if it hasn't been sent yet)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void smsHideTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread 3.5 s after the dialog appears. Without SMS contacts it does
            // nothing further.
            smsHideTimer.Stop();
            if (Engine.SOS_SMSContacts.Count > 0)
            {
                bestLocation = sosHelper.GetBestLocation();
                if (bestLocation == null) // if no location was found
                {
                    string resultText = Engine.Lang.Get("sos_sending_message") + ". " + Engine.Lang.Get("sos_position_unknown") + ".";
                    if (IsLocationEnabled())
                        resultText += " " + Engine.Lang.Get("sos_gps_waiting") + ".";
                    Operations.ShowToast(resultText);
                }
                else if (bestLocation.Provider == "gps")
                {
                    Operations.ShowToast(Engine.Lang.Get("sos_sending_with_gps"));
                }
                else
                {
                    string resultText = Engine.Lang.Get("sos_sending_message");
                    if (IsLocationEnabled())
                        resultText += ". " + Engine.Lang.Get("sos_gps_waiting") + ".";
                    Operations.ShowToast(resultText);
                }
                // lockSendSOS is static and shared by all instances. The UI-thread send queued by
                // SendSOSMessages takes the same lock, so it cannot start until this block and its
                // 500 ms pause end.
                lock (lockSendSOS)
                {
                    SendSOSMessages();
                    Java.Lang.Thread.Sleep(500);
                }
                // if the location was obtained from GPS, then we don't have to wait any more
                if (bestLocation != null && bestLocation.Provider == "gps")
                {
                    // A GPS fix ends the search. Any other fix keeps reading, so
                    // LongBestPosObtained can still send a better GPS position.
                    sosHelper.StopReading();
                    smsHideTimer.Stop();
                    bestLocation = null;
                }
            }
        }

        /// <summary>
        /// Runs 8.5 s after the dialog appears. The call starts on the UI thread under the shared
        /// lock, so it waits for an SMS batch in progress.
        /// </summary>
        private void hideTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            hideTimer.Stop();
            MsgBox.Hide();

            Engine.LoadSOSContactsFromStorage();
            
            // check if it's a SOS call, then call
            if (Engine.SOS_CallContact != null)
            {
                (Microsoft.Xna.Framework.Game.Activity as Android.App.Activity).RunOnUiThread(() =>
                {
                    lock (lockSendSOS)
                    {
                        CallHelper.StartCall(Engine.SOS_CallContact.Number);
                    }
                });
            }
        }

        /// <summary>
        /// Ends reading after 10 minutes even without a fix.
        /// </summary>
        private void longWaitTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            longWaitTimer.Stop();
            sosHelper.StopReading();
        }

        public void OnDestroy()
        {
            sosHelper.StopReading();
        }
        GPSLocationHelper sosHelper;
        Android.Locations.Location bestLocation;
        private System.Timers.Timer hideTimer;
        private System.Timers.Timer smsHideTimer;
        private System.Timers.Timer longWaitTimer;

        public void EvaluateNewLocation(Android.Locations.Location location)
        {
            sosHelper.EvaluateNewLocation(location);
        }
        public Android.Locations.Location GetBestLocation()
        {
            return sosHelper.GetBestLocation();
        }

        /// <summary>
        /// Accepts the first location while bestLocation is null, or a GPS location more than 10 m
        /// more accurate. Example: with best at 50 m, a GPS fix of 35 m gives 45 &lt; 50 and is
        /// sent, but 45 m gives 55 and is ignored. Before the 3.5 s timer sets bestLocation, any
        /// location arriving here is sent and stops reading.
        /// </summary>
        private void LongBestPosObtained(Android.Locations.Location loc)
        {
            if (loc == null)
                return;

            // stop it only if it's the first location or it's a better location/provider
            if ((bestLocation != null && loc.Provider == "gps" && loc.Accuracy + 10 < bestLocation.Accuracy) || bestLocation == null)
            {
                longWaitTimer.Stop();
                sosHelper.StopReading();
                // send the SOS messages
                bestLocation = loc;
                // bestLocation is set only for SendSOSMessages, which copies it at once, and is
                // cleared afterwards.
                SendSOSMessages();
                bestLocation = null;
            }
        }

        private void SendSOSMessages()
        {
            Engine.Game.ResumeGameLoop();
            // Copied before posting to the UI thread, because callers clear bestLocation before
            // the posted work runs.
            Android.Locations.Location location = bestLocation;

            (Microsoft.Xna.Framework.Game.Activity as Android.App.Activity).RunOnUiThread(() =>
            {
                lock (lockSendSOS)
                {
                    string loc = "";
                    try
                    {
                        // On failure, the message falls back to the plain help text without a
                        // position.
                        if (Activity1.IS_RENDATEC)
                            loc = AndroidPhoneUtils.GetRendatecSosSmsString(location);
                        else
                            loc = AndroidPhoneUtils.GetGoogleSosSmsString(location);
                    }
                    catch (Exception exc)
                    {
                        loc = Engine.Lang.Get("sos_help_me");
                        ExceptionLogger.LogException(exc);
                    }

                    // here we should handle the KitKat bug, where only the default SMS application
                    // can send messages without opening dialog screen
                    if ((int)Build.VERSION.SdkInt >= 19)
                        SMSHelper.HandleKitKatSMSDialog(); // will check the setting

                    // Also dont forget to load the SOS contacts again. The .SOSContacts will be depleted
                    Engine.LoadSOSContactsFromStorage();
                    foreach (Engine.SOSContact sosC in Engine.SOS_SMSContacts)
                    {
                        try
                        {
                            SMSHelper.SendMessage(new SMSHelper.SMSMessageToSend(loc, sosC.Number, false, ""));
                        }
                        catch (Exception exc)
                        {
                            ExceptionLogger.LogException(exc);
                            Operations.ShowToast(Engine.Lang.Get("msg_cannotbesent"));
                        }
                        // Pauses 100 ms between messages on the UI thread while holding the lock.
                        Java.Lang.Thread.Sleep(100);
                    }
                    // hide the "please wait" screen
                    MsgBox.Hide();

                    Engine.Game.ResumeGameLoop();
                }
            });
        }
    }
}
