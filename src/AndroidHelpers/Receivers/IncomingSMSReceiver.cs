/*
 * Turns incoming text messages into an in-app prompt. OnReceive accepts only the SMS-received
 * action and brings the main activity forward. It takes a wake lock, decodes the PDUs in the
 * intent extras into one text and one sender, looks the sender up among contacts and keeps the
 * result in the smsMessage field. On Android 4.4 and later it also plays the notification sound
 * and inserts the message into the inbox itself. A message box then offers two outcomes that read
 * smsMessage later: reading opens the detail screen and marks the message read in the background,
 * while dismissing stores it as unread.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Telephony;
using Android.Util;
using RalreNor.DataLayer;
using RalreNor.DataLayer.ComparableItems;
using RalreNor.Helpers;
using RalreNor.Screens;
using RalreNor.Screens.Big.MenuScreens;
using RalreNor.Screens.Components;
using static RalreNor.Screens.Container;

namespace RalreNor.AndroidHelpers.Receivers
{
    /// <summary>
    /// Its handler only writes a debug line and does nothing else with the intent.
    /// </summary>
    [BroadcastReceiver(Label = "SMS Deliver KitKat", Enabled = true)]
    public class KitKat_SMSReceiver : BroadcastReceiver
    {
        // ReSharper disable UnassignedReadonlyField
        const string IntentAction = "android.provider.Telephony.SMS_DELIVER";
        // ReSharper restore UnassignedReadonlyField
        public override void OnReceive(Context context, Intent intent) {
            Log.Debug("SMSService", "KitKat_SMSReceiver OnReceive called");
        }
    }

    [BroadcastReceiver(Label = "SMS Receiver", Enabled = true, Exported = true, Permission = "android.permission.BROADCAST_SMS")]
    public class IncomingSMSReceiver : BroadcastReceiver
    {
        // ReSharper disable UnassignedReadonlyField
        const string IntentAction = "android.provider.Telephony.SMS_RECEIVED";
        // ReSharper restore UnassignedReadonlyField
        MediaPlayer mPlayer = new MediaPlayer();

        /// <summary>
        /// Set by OnReceive and read later by the message box button handlers, so it holds the last
        /// message this instance decoded; it stays null until a message has been decoded.
        /// </summary>
        SMSMessage smsMessage = null;

        public override void OnReceive(Context context, Intent intent) {
            // Any other broadcast action is ignored before any logging or side effect.
            if (intent.Action != IntentAction)
            {
                return;
            }

            Log.Debug("SMSService", "IncomingSMSReceiver OnReceive called");

            Bundle intentExtras = intent.Extras;
            if (intentExtras == null)
            {
                return;
            }

            // When the game activity is not on screen it is started or reordered to the front;
            // NewTask is needed because a receiver's context is not an activity.
            if (!Engine.IsActivityShown)
            {
                Intent intent_newActivity = new Intent(context, typeof(Activity1));
                intent_newActivity.AddFlags(ActivityFlags.ReorderToFront);
                intent_newActivity.AddFlags(ActivityFlags.NewTask);
                context.StartActivity(intent_newActivity);
            }

            string WakeLockTag = typeof(IncomingSMSReceiver).Name;
            // The wake lock is acquired only when the game activity exists, but the timed release
            // is requested in either case.
            if (Microsoft.Xna.Framework.Game.Activity != null)
            {
                RalreNor.AndroidHelpers.Alarm.WakeLock.Acquire(Microsoft.Xna.Framework.Game.Activity, WakeLockTag);
            }
            RalreNor.AndroidHelpers.Alarm.WakeLock.ReleaseIn10Seconds();

            // Offers the default-SMS-app prompt on 4.4 and later; any failure here is swallowed so
            // message handling still continues.
            try { if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat) { SMSHelper.HandleKitKatSMSDialog(); } }
            catch { }

            SmsMessage[] msgs = null;
            try
            {
                // The "pdus" extra is a Java array of byte arrays, one per message segment, read
                // through JNI by its handle; a missing extra makes Handle throw, which is handled
                // by the catch below.
                Java.Lang.Object pdus = intentExtras.Get("pdus");
                int count = Android.Runtime.JNIEnv.GetArrayLength(pdus.Handle);
                // An empty PDU array ends handling with nothing shown.
                if (count < 1) { return; }

                msgs = new SmsMessage[count];
                for (int i = 0; i < count; i++)
                {
                    byte[] pdu = Android.Runtime.JNIEnv.GetArrayItem<byte[]>(pdus.Handle, i);
                    msgs[i] = SmsMessage.CreateFromPdu(pdu);
                }
            }
            catch (Exception ex)
            {
                // On any decode failure the user gets a toast, the error is logged and msgs is
                // cleared so the block below is skipped.
                Operations.ShowToast(Engine.Lang.Get("msg_pdu"));
                ExceptionLogger.LogException(ex);
                msgs = null;
            }

            if (msgs != null && msgs.Length > 0)
            {
                string messageBody = "";
                // Segments are joined in array order; for example, a long text delivered as two
                // PDUs yields part one followed by part two.
                for (int i = 0; i < msgs.Length; i++)
                {
                    messageBody += msgs[i].MessageBody;
                }
                // Falls back to the display bodies only when all plain bodies together were empty,
                // rebuilding the text from every segment.
                if (string.IsNullOrEmpty(messageBody))
                {
                    for (int i = 0; i < msgs.Length; i++)
                    {
                        messageBody += msgs[i].DisplayMessageBody;
                    }
                }

                string displayName = "";
                long contactID = -1;
                // The first segment's sender stands for the whole message; both out values are
                // overwritten by the call, so their initial "" and -1 are not what ends up stored.
                ContAdapter.LoadContactNameBySimilarNumber(msgs[0].OriginatingAddress, out displayName, out contactID);

                smsMessage = new SMSMessage();
                smsMessage.ContactID = contactID;
                smsMessage.ContactNumber = msgs[0].OriginatingAddress;
                smsMessage.DisplayName = displayName;
                // No provider ID is known here; SetKitKatMessageReadBG later finds the row through
                // the contact ID instead.
                smsMessage.MessageID = null;
                smsMessage.Type = MessageListScreen.MessageType.Inbox;
                smsMessage.Text = messageBody;
                smsMessage.IsRead = false;
                smsMessage.Time = Operations.GetCorrectNow();

                // Both flags are raised so the game loop redraws and updates with the new message.
                Engine.RefreshDraw = true;
                Engine.RefreshUpdate = true;

                // Only on 4.4 and later does this receiver play the sound and insert the message
                // into the inbox provider.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                {
                    PlayNotification();
                    // SAVE MANUALLY
                    SMSHelper.SaveMessageToFolder(msgs[0].OriginatingAddress, messageBody, "inbox");
                }

                // Show message
                const MessageObject.ButtonType leftButton = MessageObject.ButtonType.Blue;
                const MessageObject.ButtonType rightButton = MessageObject.ButtonType.Gray;
                // The left (blue) button reads the message; the right (gray) button and cancel
                // both dismiss it into the unread list.
                var msgObject = new MessageObject("msg_received", new List<string>(), "read_message", "close", leftButton, rightButton, MessageObject.IconType.Message)
                {
                    LeftButtonMethod = ReadMessageMethod,
                    RightButtonMethod = DismissMessageMethod,
                    DefaultCancelMethodHandler = DismissMessageMethod,
                    MaxLineCount = 6,
                    HalfEmptyLines = true,
                    DrawFirstLineBold = true,
                    ButtonStyle = MessageObject.ButtonStyleType.TwoBigButtons
                };
                // The content is replaced with three lines: the sender name, a spacer and the full
                // text; DrawFirstLineBold makes the name bold.
                msgObject.ContentLines.Clear();
                msgObject.ContentLines.Add(displayName);
                msgObject.ContentLines.Add(" ");
                msgObject.ContentLines.Add(messageBody);

                MsgBox.Show(msgObject, true);
            }
        }

        /// <summary>
        /// Runs on a BackgroundWorker thread, and e.Argument is the boxed long contact ID passed by
        /// ReadMessageMethod. Because smsMessage has no message ID, the newest received message
        /// from that contact is the one marked read. Any failure, including finding no message, is
        /// swallowed.
        /// </summary>
        private void SetKitKatMessageReadBG(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                long contactId = (long)e.Argument;
                var lastMessage = MsgAdapter.GetLastReceivedMessageByContactID(contactId, "");
                SMSHelper.SetMessageAsRead(lastMessage.MessageID);
            } catch { }
        }

        private void PlayNotification()
        {
            // Uses the default notification sound, falling back to the default ringtone when no
            // notification sound is set.
            Android.Net.Uri notificPath = RingtoneManager.GetDefaultUri(RingtoneType.Notification) ?? RingtoneManager.GetDefaultUri(RingtoneType.Ringtone);
            if (notificPath != null)
            {
                try
                {
                    // A new player is created for each sound and kept in mPlayer so that OnPause
                    // can stop and release it.
                    mPlayer = new MediaPlayer();
                    mPlayer.SetDataSource(Android.App.Application.Context, notificPath);
                    mPlayer.SetAudioStreamType(Stream.Ring);
                    mPlayer.Looping = false;
                    mPlayer.Prepare();
                    mPlayer.Start();
                }
                catch
                {
                    // PressKey is called instead when the sound cannot be set up or started, and
                    // also when no sound URI exists.
                    PressKey();
                }
            }
            else
            {
                PressKey();
            }
        }

        /// <summary>
        /// Stops and releases the current player; any error thrown by the player is ignored.
        /// </summary>
        public void OnPause()
        {
            try
            {
                mPlayer.Stop();
                mPlayer.Release();
            }
            catch
            {
            }
        }

        private void ReadMessageMethod()
        {
            // Show message detail
            if (smsMessage == null) { return; }
            // The detail screen is opened first, then the read flag is written on a background
            // thread so the provider lookup does not run on this call path.
            RalreNor.Screens.Container.NavigateToScreenDirect(Container.Type.MessageDetail, smsMessage);

            // Set as read
            var bg = new System.ComponentModel.BackgroundWorker();
            bg.DoWork += SetKitKatMessageReadBG;
            bg.RunWorkerAsync(smsMessage.ContactID);
        }

        private void DismissMessageMethod()
        {
            // Save to Missing messages
            if (smsMessage == null) { return; }
            // Dismissing or cancelling hands the message to NotifAdapter as unread; nothing
            // happens if no message was decoded.
            NotifAdapter.AddUnreadMessage(smsMessage);
        }
    }
}
