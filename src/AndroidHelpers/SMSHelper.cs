using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Telephony;
using RalreNor.DataLayer.ComparableItems;
using RalreNor.Helpers;
using RalreNor.Screens;
using RalreNor.Screens.Big;
using RalreNor.Screens.Components;
using static RalreNor.Screens.Container;
using RalreNor.Screens.Big.MenuScreens;
using Android.Net;
using RalreNor.Helpers.FontHelpers;

namespace RalreNor.AndroidHelpers
{
    public static class SMSHelper
    {
        static SmsManager smsManager;
        static BroadcastReceiver smsSentReceiver;
        static BroadcastReceiver smsDeliveredReceiver;

        /// <summary>
        /// These action names are shared by the pending intents in SendMessage and the filters in
        /// RegisterReceivers; changing one side without the other silences the sent and delivered
        /// toasts.
        /// </summary>
        const string SENT_ACTION = "SMS_SENT";
        const string DELIVERED_ACTION = "SMS_DELIVERED";

        // Static IoS

        const string STATE_MESSAGE = "WrittenSMSstate_message";
        /// <summary>
        /// IsoStorage keys for the unsent text on the write screen; STATE_SAVED holds "true" only
        /// while a draft is stored.
        /// </summary>
        const string STATE_NUMBER = "WrittenSMSstate_smsNumber";
        const string STATE_CONTACT = "WrittenSMSstate_contactName";
        const string STATE_SAVED = "WrittenSMSstate_saved";

        // Initialization

        public static void OnCreate()
        {
            // GetMessagePartCount and SendMessage dereference smsManager, so they fail until this
            // has run.
            smsManager = SmsManager.Default;
        }

        // Sending

        public static int GetMessagePartCount(string message)
        {
            // Counts the parts the platform would split the text into; for example, 161 plain
            // 7-bit characters give two parts.
            return smsManager.DivideMessage(message).Count;
        }

        public static int GetMaxMessageLength(string message)
        {
            // CalculateLength returns parts, code units used, code units left in the last part and
            // encoding, so used plus remaining is the capacity of the parts so far. For example,
            // 10 plain characters give 10 + 150 = 160, and 161 characters give 161 + 145 = 306.
            int[] charsAndDivision = SmsMessage.CalculateLength(message, false);
            return charsAndDivision[1] + charsAndDivision[2];
        }

        /// <summary>
        /// A failure while dividing or sending is logged and returns early, so the text is neither
        /// copied to the sent folder nor removed from the saved drafts.
        /// </summary>
        public static void SendMessage(SMSMessageToSend msg)
        {
            try
            {
                var parts = smsManager.DivideMessage(msg.Message);

                // Request code 0 and no flags; the broadcast goes to whatever receiver
                // RegisterReceivers attached to SENT_ACTION.
                var sentSend = PendingIntent.GetBroadcast(Microsoft.Xna.Framework.Game.Activity, 0, new Intent(SENT_ACTION), 0);
                var sentList = new List<PendingIntent>();

                if (Engine.SMSDeliveryActive)
                {
                    // With confirmation
                    var deliveredSend = PendingIntent.GetBroadcast(Microsoft.Xna.Framework.Game.Activity, 0, new Intent(DELIVERED_ACTION), 0);
                    var deliveredList = new List<PendingIntent>();

                    // Math.Min(1, count) adds at most one intent, so only the first part can
                    // report sent and delivered; three parts give lists of one entry each, and an
                    // empty text gives empty lists.
                    for (int i = 0; i < Math.Min(1, parts.Count); i++) { sentList.Add(sentSend); deliveredList.Add(deliveredSend); }

                    SendMessage(msg, parts, sentList, deliveredList);
                }
                else
                {
                    // Without confirmation

                    for (int i = 0; i < Math.Min(1, parts.Count); i++) { sentList.Add(sentSend); }

                    SendMessage(msg, parts, sentList, null);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex);
                return;
            }

            // Reached only when the send call returned without throwing; actual delivery is
            // reported separately through the broadcasts.
            SaveMessageToFolder(msg.Phone, msg.Message, "sent");
            if (msg.RemoveFromSavedWhenSent)
            {
                // A temporary SMSMessage carries only the file path, and false suppresses the
                // toasts.
                DeleteSavedMessage(new SMSMessage() { SavedFilePath = msg.SavedFilePath }, false);
            }
        }

        private static void SendMessage(SMSMessageToSend msg, IList<string> parts, List<PendingIntent> sentList, List<PendingIntent> deliveredList)
        {
            // With multipart support the whole list goes out in one call. Otherwise each part is
            // sent alone and gets the intent at its own index if one exists, so with three parts
            // only part 0 gets callbacks.
            if (AndroidPhoneUtils.IsMultipartSMSSupported())
            {
                smsManager.SendMultipartTextMessage(msg.Phone, null, parts, sentList, deliveredList);
            }
            else
            {
                for (int i = 0; i < parts.Count; i++)
                {
                    // deliveredList is null when delivery reports are off, and the condition then
                    // passes null for every part.
                    smsManager.SendTextMessage(msg.Phone, null, parts[i], i < sentList.Count ? sentList[i] : null, deliveredList == null || i >= deliveredList.Count ? null : deliveredList[i]);
                }
            }
        }

        // Static

        public static void SaveMessageToFolder(string phone, string message, string folder)
        {
            // folder = inbox, sent, draft?
            try
            {
                var values = new Android.Content.ContentValues();
                values.Put("address", phone);
                values.Put("body", message);
                Microsoft.Xna.Framework.Game.Activity.ContentResolver.Insert(Android.Net.Uri.Parse("content://sms/" + folder), values);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e);
            }
        }

        public static void SetMessageAsRead(string messageID)
        {
            // A null or empty ID leaves every row untouched.
            if (string.IsNullOrEmpty(messageID)) { return; }

            try
            {
                Android.Content.ContentValues values = new ContentValues();
                values.Put("read", true);
                // The "_id=?" selection, bound to messageID, limits the update to one row.
                Microsoft.Xna.Framework.Game.Activity.ContentResolver.Update(Android.Net.Uri.Parse("content://sms/"), values, "_id=?", new[] { messageID });
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e);
            }
        }

        public static bool DeleteMessageFromPhone(string messageID, long? contactID = null)
        {
            try
            {
                // Without a message ID but with a contact, the newest received message from that
                // contact becomes the target; a null lookup result throws and is reported as not
                // deleted.
                if (string.IsNullOrEmpty(messageID) && contactID.HasValue)
                {
                    var lastMessage = MsgAdapter.GetLastReceivedMessageByContactID(contactID.Value, "");
                    messageID = lastMessage.MessageID;
                }

                if (string.IsNullOrEmpty(messageID))
                {
                    return false;
                }

                // The default-app prompt comes first, because on 4.4 and later only the default
                // SMS app can delete provider rows.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat) { HandleKitKatSMSDialog(); }
                Microsoft.Xna.Framework.Game.Activity.ContentResolver.Delete(Android.Net.Uri.Parse("content://sms/" + messageID), null, null);
                Operations.ShowToast(Engine.Lang.Get("msg_deleted"));
                return true;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex);
                Operations.ShowToast(Engine.Lang.Get("msg_not_deleted"));
            }

            return false;
        }

        /// <summary>
        /// Holds the caller's lock for the whole delete loop. A failing row is logged and the
        /// remaining rows are still deleted, and MessagesWereUpdated runs after the lock is
        /// released.
        /// </summary>
        public static void DeleteAllMessages(List<SMSMessage> messageList, object lockObject)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat) { HandleKitKatSMSDialog(); }

            lock (lockObject)
            {
                foreach (SMSMessage message in messageList)
                {
                    try { Microsoft.Xna.Framework.Game.Activity.ContentResolver.Delete(Android.Net.Uri.Parse("content://sms/" + message.MessageID), null, null); }
                    catch (Exception ex)
                    {
                        ExceptionLogger.LogException(ex);
                    }
                }
            }

            MsgAdapter.MessagesWereUpdated();
        }

        /// <summary>
        /// Deletes the draft file at SavedFilePath and returns true only when the file existed and
        /// was deleted. A missing file or an error returns false, with a not-deleted toast when
        /// showInfoMessages is set.
        /// </summary>
        public static bool DeleteSavedMessage(SMSMessage smsMessage, bool showInfoMessages = true)
        {
            try
            {
                if (System.IO.File.Exists(smsMessage.SavedFilePath))
                {
                    System.IO.File.Delete(smsMessage.SavedFilePath);

                    if (showInfoMessages)
                    {
                        Operations.ShowToast(Engine.Lang.Get("msg_deleted"));
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex);
            }

            if (showInfoMessages)
            {
                Operations.ShowToast(Engine.Lang.Get("msg_not_deleted"));
            }

            return false;
        }

        // Receivers

        public static void RegisterReceivers()
        {
            // New receiver instances replace the stored ones, and UnregisterReceivers needs these
            // same instances.
            smsSentReceiver = new SMSSentReceiver();
            smsDeliveredReceiver = new SMSDeliveredReceiver();
            Microsoft.Xna.Framework.Game.Activity.RegisterReceiver(smsSentReceiver, new IntentFilter(SENT_ACTION));
            Microsoft.Xna.Framework.Game.Activity.RegisterReceiver(smsDeliveredReceiver, new IntentFilter(DELIVERED_ACTION));
        }

        public static void UnregisterReceivers()
        {
            try
            {
                // Errors, such as unregistering a receiver that was never registered, are ignored;
                // if the first call throws, the second is skipped.
                Microsoft.Xna.Framework.Game.Activity.UnregisterReceiver(smsSentReceiver);
                Microsoft.Xna.Framework.Game.Activity.UnregisterReceiver(smsDeliveredReceiver);
            }
            catch
            {
            }
        }

        // KitKat SMS

        public static void HandleKitKatSMSDialog()
        {
            try
            {
                // Runs the default-app check only once. The flag is saved after the check, so if
                // the check throws it is retried on the next call.
                if (string.IsNullOrEmpty(IsoStorage.Load("HandleKitKatSMSDialog_shown")))
                {
                    // false means no box appears when this app is already the default.
                    HandleKitKatSMSDialog_Force(false);
                    IsoStorage.Save("HandleKitKatSMSDialog_shown", "true");
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex);
            }
        }

        // Force display kitkat dialog
        public static void HandleKitKatSMSDialog_Force(bool showSmsIsSet = true)
        {
            // GetDefaultSmsPackage returns null when no default SMS app is set, which leads
            // straight to the system prompt.
            string defaultSmsApp = Android.Provider.Telephony.Sms.GetDefaultSmsPackage(Microsoft.Xna.Framework.Game.Activity);
            if (defaultSmsApp == null) // SMS is not set, set it
            {
                ShowDefaultSMSDialog();
            }
            else
            {
                // Comparing with this app's package name tells "set to us" apart from "set to
                // another app".
                if (defaultSmsApp == Microsoft.Xna.Framework.Game.Activity.PackageName) // Is set
                {
                    MessageObject msgObject = new MessageObject("default_sms_app_short", new List<string>() { "default_sms_app_set" }, "ok_big", "close", MessageObject.ButtonType.Blue, MessageObject.ButtonType.Gray, MessageObject.IconType.Settings)
                    {
                        LeftButtonMethod = MessageObject.DefaultHideDialogMethod,
                        RightButtonMethod = MessageObject.DefaultHideDialogMethod,
                        DefaultCancelMethodHandler = MessageObject.DefaultHideDialogMethod,
                        FontType = FontHelper.Type.TinyHelperText,
                        ButtonStyle = MessageObject.ButtonStyleType.OneBigButton
                    };
                    // The confirmation box is built in either case but shown only when
                    // showSmsIsSet is true.
                    if (showSmsIsSet)
                    {
                        MsgBox.Show(msgObject, true);
                    }
                }
                else // Is set to another app
                {
                    ShowForceKitKatSMSDialog(false);
                }
            }
        }

        /// <summary>
        /// Without the hide button, every action including cancel opens the system prompt; with it,
        /// the right button only stores the don't-show key.
        /// </summary>
        public static void ShowForceKitKatSMSDialog(bool showHideButton = false)
        {
            List<string> topLines = new List<string>() { "default_sms_select" };
            // When this flag is set the top line is dropped, and a fixed content line is added
            // further down instead.
            if (Activity1.IS_ORANGE) { topLines = new List<string>(); }

            MessageObject msgObject;
            if (!showHideButton)
            {
                msgObject = new MessageObject("default_sms_app_short", topLines, "ok_big", "close", MessageObject.ButtonType.Blue, MessageObject.ButtonType.Gray, MessageObject.IconType.Settings)
                {
                    LeftButtonMethod = ShowDefaultSMSDialog,
                    RightButtonMethod = ShowDefaultSMSDialog,
                    DefaultCancelMethodHandler = ShowDefaultSMSDialog,
                    FontType = FontHelper.Type.TinyHelperText,
                    ButtonStyle = MessageObject.ButtonStyleType.OneBigButton
                };
            }
            else
            {
                msgObject = new MessageObject("default_sms_app_short", topLines, "ok_big", "dont_show_again", MessageObject.ButtonType.Blue, MessageObject.ButtonType.Gray, MessageObject.IconType.Settings)
                {
                    LeftButtonMethod = ShowDefaultSMSDialog,
                    RightButtonMethod = DontShowAgain,
                    DefaultCancelMethodHandler = ShowDefaultSMSDialog,
                    FontType = FontHelper.Type.TinyHelperText,
                    ButtonStyle = MessageObject.ButtonStyleType.TwoBigButtons
                };
            }

            if (Activity1.IS_ORANGE)
            {
                msgObject.ContentLines.Add("Musíte vybrať Mobilko jednoduchšie ako predvolenú aplikáciu pre SMS. Kliknite na tlačidlo Áno v ďalšom dialógovom okne.");
            }

            MsgBox.Show(msgObject, true);
        }

        private static void DontShowAgain()
        {
            IsoStorage.Save("HandleKitKatSMSDialog_dontshownagain", "true");
        }

        public static bool IsKitKatSMSAppSetCorrectly()
        {
            // Returns false when no default app is set or when another package holds the role.
            string defaultSmsApp = Android.Provider.Telephony.Sms.GetDefaultSmsPackage(Microsoft.Xna.Framework.Game.Activity);
            if (defaultSmsApp == null) { return false; }
            return defaultSmsApp == Microsoft.Xna.Framework.Game.Activity.PackageName;
        }

        private static void ShowDefaultSMSDialog()
        {
            // The system change-default prompt is launched on the UI thread. NewTask is required
            // because it starts from the application context rather than an activity, and the
            // package extra names this app as the candidate.
            Microsoft.Xna.Framework.Game.Activity.RunOnUiThread(() =>
            {
                Intent intent = new Intent(Android.Provider.Telephony.Sms.Intents.ActionChangeDefault);
                intent.SetFlags(ActivityFlags.NewTask);
                intent.PutExtra(Android.Provider.Telephony.Sms.Intents.ExtraPackageName, Microsoft.Xna.Framework.Game.Activity.PackageName);
                Microsoft.Xna.Framework.Game.Activity.ApplicationContext.StartActivity(intent);
            });
        }

        public static void SaveSMSScreenState(string message, string smsNumber, string contactName)
        {
            // An empty text saves nothing and leaves any earlier draft in place.
            if (!string.IsNullOrEmpty(message))
            {
                IsoStorage.Save(STATE_MESSAGE, message);
                IsoStorage.Save(STATE_NUMBER, smsNumber);
                IsoStorage.Save(STATE_CONTACT, contactName);
                IsoStorage.Save(STATE_SAVED, "true");
            }
        }

        public static bool LoadSMSScreenState(out string message, out string smsNumber, out string contactName)
        {
            string writingSMSstate_saved = IsoStorage.Load(STATE_SAVED);
            // Only the exact string "true" counts as a stored draft; otherwise all outputs are ""
            // and the result is false.
            if (!string.IsNullOrEmpty(writingSMSstate_saved) && writingSMSstate_saved == "true")
            {
                message = IsoStorage.Load(STATE_MESSAGE);
                smsNumber = IsoStorage.Load(STATE_NUMBER);
                contactName = IsoStorage.Load(STATE_CONTACT);
                return true;
            }
            else
            {
                message = "";
                smsNumber = "";
                contactName = "";
                return false;
            }
        }

        public static void CleanSMSScreenState()
        {
            // Overwrites the keys rather than removing them; with STATE_SAVED at "false",
            // LoadSMSScreenState reports no draft.
            IsoStorage.Save(STATE_MESSAGE, "");
            IsoStorage.Save(STATE_NUMBER, "");
            IsoStorage.Save(STATE_CONTACT, "");
            IsoStorage.Save(STATE_SAVED, "false");
        }

        public static void CleanSMSScreenWrittenText()
        {
            // The write screen's ID picks the collection: IDs ending in "_Landscape" are looked up
            // in BigScreens, all others in SmallScreens.
            if (Container.GetID(Container.Type.SmallWriteMessage).EndsWith("_Landscape"))
            {
                Container.BigScreens[Container.GetID(Container.Type.SmallWriteMessage)].Input_ClearAllChars();
            }
            else
            {
                Container.SmallScreens[Container.GetID(Container.Type.SmallWriteMessage)].Input_ClearAllChars();
            }
        }

        /// <summary>
        /// Input to SendMessage; SavedFilePath is used only when RemoveFromSavedWhenSent is true.
        /// </summary>
        public class SMSMessageToSend
        {
            public string Message = "";
            public string Phone = "";
            public bool RemoveFromSavedWhenSent;
            public string SavedFilePath = "";

            public SMSMessageToSend(string message, string phone, bool removeFromSavedWhenSent = false, string savedFilePath = "")
            {
                this.Message = message;
                this.Phone = phone;
                this.RemoveFromSavedWhenSent = removeFromSavedWhenSent;
                this.SavedFilePath = savedFilePath;
            }
        }
    }

    [BroadcastReceiver(Permission = "android.permission.SEND_SMS", Exported = true)]
    public class SMSSentReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent) {
            // Maps the result code of the sent broadcast to a toast; codes not listed here show
            // nothing.
            switch ((int)ResultCode)
            {
                case (int)Result.Ok: Operations.ShowToast(Engine.Lang.Get("msg_sent")); break;
                case (int)Android.Telephony.SmsResultError.GenericFailure: Operations.ShowToast(Engine.Lang.Get("msg_cannotbesent") + ". " + Engine.Lang.Get("msg_failure") + "."); break;
                case (int)Android.Telephony.SmsResultError.NoService: Operations.ShowToast(Engine.Lang.Get("msg_cannotbesent") + ": " + Engine.Lang.Get("msg_noservice") + "."); break;
                case (int)Android.Telephony.SmsResultError.NullPdu: Operations.ShowToast(Engine.Lang.Get("msg_cannotbesent") + ": " + Engine.Lang.Get("msg_pdu") + "."); break;
                case (int)Android.Telephony.SmsResultError.RadioOff: Operations.ShowToast(Engine.Lang.Get("msg_cannotbesent") + ": " + Engine.Lang.Get("msg_radio") + "."); break;
            }
        }
    }

    [BroadcastReceiver(Permission = "android.permission.SEND_SMS", Exported = true)]
    public class SMSDeliveredReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent) {
            // Ok shows delivered and Canceled shows not delivered; any other code is silent.
            switch ((int)ResultCode)
            {
                case (int)Result.Ok: Operations.ShowToast(Engine.Lang.Get("msg_delivered")); break;
                case (int)Result.Canceled: Operations.ShowToast(Engine.Lang.Get("msg_notdelivered")); break;
            }
        }
    }
}
