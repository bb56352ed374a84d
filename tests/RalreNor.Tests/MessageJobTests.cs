// The SMS jobs (read, delete, write and send, dictate, drafts, default SMS app, typing, incoming SMS, sent/delivered
// reports, the SMS store's observer) on the started phone, driven as a person drives them: taps, keys, typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using AndroidStandIn;
using Microsoft.Xna.Framework;
using RalreNor.AndroidHelpers;
using RalreNor.DataLayer;
using RalreNor.DataLayer.ComparableItems;
using RalreNor.Helpers;
using RalreNor.Screens;
using RalreNor.Screens.Big.MenuScreens;
using RalreNor.Screens.Components;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.Screens.Small.Generic;
using Xunit;
using Uri = Android.Net.Uri;

namespace RalreNor.Tests
{
    /// <summary>
    /// Shares the started phone with the other job tests but holds it itself.
    /// </summary>
    [Collection("Started phone")]
    public class MessageJobTests
    {
        readonly StartedPhone phone;
        /// <summary>
        /// Seeded from the clock so numbers differ from run to run. It is static, so all tests of
        /// the class draw from it.
        /// </summary>
        static int unique = (int)(DateTime.Now.Ticks % 100000);

        public MessageJobTests(StartedPhone started)
        {
            phone = started;
            phone.WaitFor(() => Container.MsgBox != null && Engine.IsActivityShown, 60000); // the app has started
        }

        /// <summary>
        /// Zero-padded to six digits: unique 1234 gives 0944001235.
        /// </summary>
        static string NewNumber() => "0944" + (++unique).ToString("D6");

        /// <summary>
        /// Both the animator state and the screen ID must match, so a screen still animating in
        /// does not count.
        /// </summary>
        static bool AtBig(Container.Type t) => Container.anim.State == Animator.StateType.BigScreen && Container.SelectedBig.ID == Container.GetID(t);
        static bool AtSmall(Container.Type t) => Container.anim.State == Animator.StateType.SmallScreen && Container.SelectedSmall.ID == Container.GetID(t);

        /// <summary>
        /// Read from BigScreens by ID, so the list can be checked for any big screen. "items" is
        /// private to MenuScreen.
        /// </summary>
        static List<AbsButtonItem> Items(Container.Type t) =>
            (List<AbsButtonItem>)typeof(MenuScreen).GetField("items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Container.BigScreens[Container.GetID(t)]);

        /// <summary>
        /// Throws when the small screen is not a text-writing screen.
        /// </summary>
        static string Typed() => ((GenericWriteTextScreen)Container.SelectedSmall).ScrollText.GetText();

        /// <summary>
        /// A null where returns every row.
        /// </summary>
        static Android.Database.ICursor Sms(string where) => Android.App.Application.Context.ContentResolver.Query(Uri.Parse("content://sms"), new[] { "_id", "type", "read", "body" }, where, null, null);

        // a key of the keypad under its top row (column 0-2, row 0-3); the top row: green, middle (menu/back), red
        void Key(int col, int row) => phone.Tap(2 + col * 106 + 53, KeyPad.keyPos + 63 + row * 63 + 31, 100);
        void Green() => phone.Tap(55, KeyPad.keyPos + 30);
        void Middle() => phone.Tap(160, KeyPad.keyPos + 30);

        static MessageObject Shown() => (MessageObject)typeof(MessageBox).GetField("item", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Container.MsgBox);

        /// <summary>Waits for the dialog with that title (answering the default-SMS-app dialog on the way).</summary>
        MessageObject Dialog(string titleKey)
        {
            for (int i = 0; i < 3; i++)
            {
                Assert.True(phone.WaitFor(() => Container.MsgBox.IsActive()), "no dialog " + titleKey);
                // A fixed 700 ms pause before the title is read.
                phone.WaitFor(() => false, 700);
                if (Shown().Title != Engine.Lang.Get("default_sms_app_short") || titleKey == "default_sms_app_short") break;
                // Answer calls Dialog with this same key, which breaks at once, so the recursion
                // ends.
                Answer("default_sms_app_short");
            }
            Assert.Equal(Engine.Lang.Get(titleKey), Shown().Title);
            return Shown();
        }

        /// <summary>Taps a button of the dialog with that title.</summary>
        void Answer(string titleKey, string button = "btnPosLeft")
        {
            var shown = Dialog(titleKey);
            var at = (Vector2)typeof(MessageBox).GetField(button, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Container.MsgBox);
            phone.Tap(at.X + 40, at.Y + 20);
            // Done when the box closes or shows another message. Up to 3 s.
            phone.WaitFor(() => !Container.MsgBox.IsActive() || Shown() != shown, 3000);
        }

        void Home() => phone.Home();

        void OpenMenu()
        {
            Home();
            Middle();
            if (!phone.WaitFor(() => AtBig(Container.Type.MainMenu), 2000)) Middle(); // right after Home the first tap is sometimes not seen
            Assert.True(phone.WaitFor(() => AtBig(Container.Type.MainMenu)));
        }

        void OpenMessages()
        {
            OpenMenu();
            phone.Tap(173, 107);
            Assert.True(phone.WaitFor(() => AtBig(Container.Type.MessagesList)));
            // Opening the messages can bring up the default-SMS-app question. It is answered with
            // the left button.
            if (phone.WaitFor(() => Container.MsgBox.IsActive(), 1500)) Answer("default_sms_app_short");
        }

        /// <summary>Messages → Received / Sent / Saved; waits for the list item of that message and returns it.</summary>
        AbsButtonItem OpenList(Container.Type list, Func<SMSMessage, bool> which)
        {
            OpenMessages();
            // The three lists are 67 apart below the first entry, in the order received, sent,
            // saved.
            phone.Tap(173, list == Container.Type.ReceivedMessages ? 173 : list == Container.Type.SentMessages ? 240 : 307);
            Assert.True(phone.WaitFor(() => AtBig(list)));
            AbsButtonItem item = null;
            // The list fills after the screen shows, so the wait is for the item itself.
            Assert.True(phone.WaitFor(() => (item = Items(list).FirstOrDefault(i => i.Tag is SMSMessage m && which(m))) != null), "not in the list");
            return item;
        }

        void Tap(AbsButtonItem item) => phone.Tap(160, item.GetPosition().Y + 25);

        void OpenWriteMessage()
        {
            OpenMessages();
            phone.Tap(173, 107);
            Assert.True(phone.WaitFor(() => AtSmall(Container.Type.SmallWriteMessage)));
            phone.WaitFor(() => false, 500);
        }

        void LeaveWriteMessage()
        {
            // Clearing the text first leaves nothing to keep as a draft.
            Container.SelectedSmall.Input_ClearAllChars();
            Home();
        }

        static Uri Receive(string number, string text)
        {
            var values = new ContentValues();
            values.Put("address", number);
            values.Put("body", text);
            values.Put("read", 0);
            // Stored unread in the inbox. The returned URI carries the row ID.
            return Android.App.Application.Context.ContentResolver.Insert(Uri.Parse("content://sms/inbox"), values);
        }

        List<string> toasts = new List<string>();
        /// <summary>
        /// Only "toast" lines are kept. The list is locked because the Logged event fills it.
        /// </summary>
        void Toast(string tag, string message) { if (tag == "toast") lock (toasts) toasts.Add(message); }

        [Fact]
        public void ReceivedSmsOpensFromTheReceivedList()
        {
            string text = "Lunch at noon " + NewNumber();
            Receive(NewNumber(), text);

            var item = OpenList(Container.Type.ReceivedMessages, m => m.Text == text);
            Tap(item);

            Assert.True(phone.WaitFor(() => AtBig(Container.Type.MessageDetail) && (Container.SelectedBig.Tag as SMSMessage)?.Text == text));
            Assert.Equal(Engine.Lang.Get("received"), Container.SelectedBig.Title);
        }

        [Fact]
        public void SmsDeletedFromItsDetailLeavesThePhone()
        {
            string text = "Delete me " + NewNumber();
            var uri = Receive(NewNumber(), text);
            // Unsubscribed in finally so later tests do not collect toasts.
            Device.Logged += Toast;
            try
            {
                Tap(OpenList(Container.Type.ReceivedMessages, m => m.Text == text));
                Assert.True(phone.WaitFor(() => AtBig(Container.Type.MessageDetail)));
                phone.Tap(160, Engine.GetBaseHeight() - 76 - 46 + 23); // remove_message

                Answer("msg_remove");

                Assert.True(phone.WaitFor(() => AtBig(Container.Type.ReceivedMessages)));
                // Zero rows with the message's ID means the message is gone.
                Assert.Equal(0, Sms("_id = " + ContentUris.ParseId(uri)).Count);
                Assert.Contains(Engine.Lang.Get("msg_deleted"), toasts);
            }
            finally { Device.Logged -= Toast; }
        }

        [Fact]
        public void SmsWrittenWithTheKeypadIsSentAndShownInTheSentList()
        {
            string number = NewNumber();
            Device.Logged += Toast;
            try
            {
                // Draft files before writing, to prove that sending leaves no draft.
                int drafts = Directory.GetFiles(Android.App.Application.Context.GetExternalFilesDir("messages").AbsolutePath).Length;
                OpenWriteMessage();
                Key(0, 1); Key(0, 1);                           // ghi ghi: "H"
                // The pause commits "H", so the next taps on the same key start a new letter.
                phone.WaitFor(() => false, 1200);
                Key(0, 1); Key(0, 1); Key(0, 1);                // ghi x3: "i"
                Assert.Equal("Hi", Typed());
                Green();                                        // recipient
                Assert.True(phone.WaitFor(() => AtSmall(Container.Type.SmallSetMessageNumber)));
                // The same digit-to-key mapping as for the alarm keypad.
                foreach (char d in number) Key(d == '0' ? 1 : (d - '1') % 3, d == '0' ? 3 : (d - '1') / 3);
                Green();                                        // send

                Assert.True(phone.WaitFor(() => AtBig(Container.Type.SentMessages)));
                Assert.True(phone.WaitFor(() => Items(Container.Type.SentMessages).Any(i => i.Tag is SMSMessage m && m.ContactNumber == number && m.Text == "Hi")));
                // Type 2 is the SMS store's sent box.
                Assert.Equal(1, Sms("type = 2 AND body = 'Hi' AND address = '" + number + "'").Count);
                // The delivery report comes after the sent report, so only it needs a wait.
                Assert.True(phone.WaitFor(() => toasts.Contains(Engine.Lang.Get("msg_delivered"))));
                Assert.Contains(Engine.Lang.Get("msg_sent"), toasts);

                OpenWriteMessage();                             // the next new message: empty, and the sent one is no draft
                Assert.Equal("", Typed());
                Assert.Equal(drafts, Directory.GetFiles(Android.App.Application.Context.GetExternalFilesDir("messages").AbsolutePath).Length);
                LeaveWriteMessage();
            }
            finally { Device.Logged -= Toast; }
        }

        [Fact]
        public void SmsFailsWhenTheRadioHasNoService()
        {
            string ini = Path.Combine(Device.DataDir, "device.ini");
            // A null means the file did not exist and is deleted afterwards.
            string before = File.Exists(ini) ? File.ReadAllText(ini) : null;
            Device.Logged += Toast;
            try
            {
                File.AppendAllText(ini, "\nsms_result=NoService\n");
                Device.DataDir = Device.DataDir; // read device.ini again

                SMSHelper.SendMessage(new SMSHelper.SMSMessageToSend("Are you there?", NewNumber()));

                Assert.True(phone.WaitFor(() => toasts.Any()));
                // Exactly one toast, the reason joined to the failure text.
                Assert.Equal(new[] { Engine.Lang.Get("msg_cannotbesent") + ": " + Engine.Lang.Get("msg_noservice") + "." }, toasts);
            }
            finally
            {
                Device.Logged -= Toast;
                if (before == null) File.Delete(ini); else File.WriteAllText(ini, before);
                Device.DataDir = Device.DataDir;
            }
        }

        [Fact]
        public void MultitapKeyCyclesItsLettersAndCommitsAfterAPause()
        {
            OpenWriteMessage();
            Key(1, 0); Key(1, 0);                               // abc abc: the first letter of a text is a capital
            Assert.Equal("B", Typed());
            Key(1, 0);
            Assert.Equal("C", Typed());
            phone.WaitFor(() => false, 1300);                   // committed
            Key(1, 0);
            Assert.Equal("Ca", Typed());
            Middle();                                           // the middle key deletes the last letter
            Assert.Equal("C", Typed());
            LeaveWriteMessage();
        }

        [Fact]
        public void KeyboardSettingsChooseTheKeyboardAndItsLayout()
        {
            var type = Container.SetAdapter.Items.First(i => i.Title == "keyboard_type");
            var layout = Container.SetAdapter.Items.First(i => i.Title == "keyboard_layout_type");
            void Set(SettingsAdapter.SetItem si, string value)
            {
                // Settings are matched by their untranslated keys.
                si.SelectedItem = si.Items.FindIndex(i => i.Item == value);
                Container.SetAdapter.SetSystemParam(si, true); // as the settings detail screen does
            }
            try
            {
                Home();
                Set(type, "qwerty_standard");
                Set(layout, "layout_azerty");
                OpenWriteMessage();
                phone.Tap(16, KeyPad.keyPos + 63 + 20);         // the first key of the top row

                // On AZERTY the first key of the top row is A, where QWERTY has Q.
                Assert.Equal("A", Typed());
                LeaveWriteMessage();
            }
            finally
            {
                // The multitap and QWERTY defaults are restored for the other tests.
                Set(layout, "layout_qwerty");
                Set(type, "multitap");
            }
        }

        [Fact]
        public void DictatedWordsAreAddedToTheMessage()
        {
            OpenWriteMessage();
            phone.Tap(293, 25);                                 // mic
            Answer("speech_recognition");                       // start
            phone.WaitFor(() => false, 500);

            // The dictated words come in with the first letter capitalised.
            phone.Phone.Command("say see you soon");

            Assert.True(phone.WaitFor(() => Typed() == "See you soon"), Typed());
            phone.Tap(160, Engine.GetBaseHeight() - 317 - 3 - 52 - 2 + 23); // stop_recording
            LeaveWriteMessage();
        }

        [Fact]
        public void DraftSavedOnLeavingIsEditedFromTheSavedList()
        {
            OpenWriteMessage();
            Key(0, 2); Key(0, 2); Key(0, 2);                    // pqrs x3: "R"
            phone.WaitFor(() => false, 1200);
            Key(2, 0); Key(2, 0);                               // def x2: "e"
            phone.WaitFor(() => false, 1200);
            // The text is read back and not assumed, since the letters depend on the multitap
            // state.
            string text = Typed();

            // Back with text in the message asks whether to save it.
            MonoGameAndroidGameView.RaiseBackButton();
            Answer("return_to_homescreen");                    // save

            var item = OpenList(Container.Type.SavedMessages, m => m.Text == text);
            Tap(item);
            Assert.True(phone.WaitFor(() => AtBig(Container.Type.MessageDetail)));
            phone.Tap(160, Engine.GetBaseHeight() - 76 - 46 - 52 + 23); // edit

            Assert.True(phone.WaitFor(() => AtSmall(Container.Type.SmallWriteMessage) && Typed() == text), text);
            // The draft file is removed so the saved list does not grow from run to run.
            File.Delete(((SMSMessage)item.Tag).SavedFilePath);
            LeaveWriteMessage();
        }

        [Fact]
        public void SettingMakesRalreNorTheDefaultSmsApp()
        {
            // Another app is the default first, so the setting has something to change.
            Providers.PutSetting("secure", "sms_default_application", "com.android.messaging");
            OpenMenu();
            var settings = Items(Container.Type.MainMenu).First(i => i.NextScreenType == Container.Type.Settings);
            settings.ContentPressedEvent(settings);             // below the fold: as a tap on it
            Assert.True(phone.WaitFor(() => AtBig(Container.Type.Settings)));
            Assert.True(phone.WaitFor(() => Items(Container.Type.Settings).Any(i => (i.Tag as SettingsAdapter.SetItem)?.Title == "default_sms_app")));
            var item = Items(Container.Type.Settings).First(i => (i.Tag as SettingsAdapter.SetItem)?.Title == "default_sms_app");
            item.ContentPressedEvent(item);

            Answer("default_sms_app_short");                    // OK: Android's dialog follows, the person says yes

            Assert.True(phone.WaitFor(() => SMSHelper.IsKitKatSMSAppSetCorrectly()));
        }

        [Fact]
        public void IncomingSmsPopUpOpensTheMessageAndMarksItRead()
        {
            string number = NewNumber(), text = "Are you home " + number;
            Home();

            // The phone command delivers an incoming SMS to the running app.
            phone.Phone.Command("sms " + number + " " + text);

            Assert.Contains(number, string.Concat(Dialog("msg_received").ContentLines));
            // Stored unread in the inbox (type 1) before the message is opened.
            Assert.Equal(1, Sms("type = 1 AND read = 0 AND body = '" + text + "'").Count);
            Answer("msg_received");                             // read_message
            Assert.True(phone.WaitFor(() => AtBig(Container.Type.MessageDetail) && (Container.SelectedBig.Tag as SMSMessage)?.Text == text));
            Assert.True(phone.WaitFor(() => Sms("read = 1 AND body = '" + text + "'").Count == 1));
        }

        [Fact]
        public void ClosedSmsPopUpLeavesABannerThatOpensTheMessage()
        {
            string number = NewNumber(), text = "Call me " + number;
            Home();
            phone.Phone.Command("sms " + number + " " + text);
            Answer("msg_received", "btnPosRight");              // close
            // Closing the pop-up turns the message into the last notification.
            Assert.True(phone.WaitFor(() => Container.NotifAdapter.GetLastNotification()?.MessageObject?.Text == text));
            phone.WaitFor(() => false, 500);
            phone.Tap(120, 25);                                 // the banner

            Assert.True(phone.WaitFor(() => AtBig(Container.Type.MessageDetail) && (Container.SelectedBig.Tag as SMSMessage)?.Text == text));
            Assert.True(phone.WaitFor(() => Sms("read = 1 AND body = '" + text + "'").Count == 1));
            // Opening the message from the banner removes its notification.
            Assert.DoesNotContain(Container.NotifAdapter.Notifications, n => n.MessageObject?.Text == text);
        }

        [Fact]
        public void SmsDeliverBroadcastIsOnlyLogged()
        {
            Home();
            int before = Sms(null).Count;
            var intent = new Intent("android.provider.Telephony.SMS_DELIVER");
            intent.PutExtra("pdus", Java.Lang.Object.Wrap(new[] { Android.Telephony.SmsMessage.CreatePdu(NewNumber(), "Twice?") }));

            Broadcasts.Send(intent);

            // No pop-up may show within 1.5 s, and no row may be added: SMS_DELIVER is only
            // logged.
            Assert.False(phone.WaitFor(() => Container.MsgBox.IsActive() && Shown().Title == Engine.Lang.Get("msg_received"), 1500));
            Assert.Equal(before, Sms(null).Count);
        }

        [Fact]
        public void OpenReceivedListShowsANewSmsByItself()
        {
            string first = "First " + NewNumber(), text = "Later " + NewNumber();
            Receive(NewNumber(), first);
            OpenList(Container.Type.ReceivedMessages, m => m.Text == first);

            // A message arriving while the list is open must appear without reopening the list.
            Receive(NewNumber(), text);

            Assert.True(phone.WaitFor(() => AtBig(Container.Type.ReceivedMessages) && Items(Container.Type.ReceivedMessages).Any(i => (i.Tag as SMSMessage)?.Text == text)));
        }
    }
}
