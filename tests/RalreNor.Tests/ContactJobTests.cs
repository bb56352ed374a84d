// The calls, contacts and SOS group of jobs (5, 6, 13-19, 29, 30, 53, 54) as a user does them on the started phone:
// taps, keys and typed commands; contacts and calls that other apps or the radio add go through the providers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Provider;
using AndroidStandIn;
using Microsoft.Xna.Framework;
using RalreNor.DataLayer;
using RalreNor.Helpers;
using RalreNor.Screens;
using RalreNor.Screens.Big;
using RalreNor.Screens.Big.MenuScreens;
using RalreNor.Screens.Components;
using RalreNor.Screens.Components.ButtonItems;
using Xunit;

namespace RalreNor.Tests
{
    [Collection("Started phone")]
    public class ContactJobTests : PhoneJobTests
    {
        static readonly ContentResolver Resolver = ContentResolver.Instance;
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        public ContactJobTests(StartedPhone started) : base(started)
        {
            Assert.True(phone.WaitFor(() => Engine.IsActivityShown, 60000), "the app did not start; " + phone.Phone.Crash);
        }

        static List<AbsButtonItem> Items() => ((List<AbsButtonItem>)typeof(MenuScreen).GetField("items", Private).GetValue(Container.SelectedBig)).ToList();

        // the green key, and a key of the keypad under it (column 0-2, row 0-3)
        void Green() => phone.Tap(55, KeyPad.keyPos + 30);
        void Key(int col, int row) => phone.Tap(55 + col * 106, KeyPad.keyPos + 94 + row * 63, 100);
        void Digits(string number) { foreach (char c in number) Key(c == '0' ? 1 : (c - '1') % 3, c == '0' ? 3 : (c - '1') / 3); }

        MessageObject Dialog() => Container.MsgBox.IsActive() ? (MessageObject)typeof(MessageBox).GetField("item", Private).GetValue(Container.MsgBox) : null;

        void TapDialog(string button)
        {
            var shown = typeof(MessageBox).GetField("yPosCoef", Private);
            phone.WaitFor(() => (float)shown.GetValue(Container.MsgBox) >= 1, 3000);
            phone.WaitFor(() => false, 200);
            var at = (Vector2)typeof(MessageBox).GetField(button, Private).GetValue(Container.MsgBox);
            phone.Tap(at.X + 40, at.Y + 20);
        }

        static ContentValues Values(params (string Key, object Value)[] pairs)
        {
            var v = new ContentValues();
            foreach (var (key, value) in pairs)
                if (value is long l) v.Put(key, l); else if (value is int i) v.Put(key, i); else v.Put(key, (string)value);
            return v;
        }

        /// <summary>A contact another app (or a sync) writes into the contacts provider, in one batch, once the phone rests; the contact
        /// list shown then takes it in before one leaves the list (its load ending out of sight is not shown when the list comes back).</summary>
        void AddContact(string name, string number)
        {
            Rest();
            Resolver.ApplyBatch("com.android.contacts", new List<ContentProviderOperation>
            {
                ContentProviderOperation.NewInsert(ContactsContract.RawContacts.ContentUri).Build(),
                ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri).WithValueBackReference("raw_contact_id", 0)
                    .WithValue("mimetype", "vnd.android.cursor.item/name").WithValue("data1", name).Build(),
                ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri).WithValueBackReference("raw_contact_id", 0)
                    .WithValue("mimetype", "vnd.android.cursor.item/phone_v2").WithValue("data1", number).WithValue("data2", 2).Build(),
            });
            if (Shows(Container.Type.AllContactsList))
                Assert.True(phone.WaitFor(() => Items().Any(i => i.Title == name)), name + " not listed");
        }

        /// <summary>Waits until the phone has rested a second: no refresh queued, and the contact list shown neither loading nor holding
        /// loaded items to show (a load that read the contacts before a change clears the list's reload flags when it ends).</summary>
        void Rest()
        {
            var loading = typeof(MenuScreen).GetField("startedLoadingItems", Private);
            var loaded = typeof(MenuScreen).GetField("contentLoad", Private);
            var rest = Stopwatch.StartNew();
            bool rested = false;
            Assert.True(phone.WaitFor(() =>
            {
                if (ThreadPool.PendingWorkItemCount > 0 || Shows(Container.Type.AllContactsList)
                    && ((bool)loading.GetValue(Container.SelectedBig) || (bool)loaded.GetValue(Container.SelectedBig)))
                    rest.Restart();
                return rested |= rest.ElapsedMilliseconds > 1000;
            }, 20000), "phone not at rest");
        }

        static List<string> Rows(Android.Net.Uri uri, string column, string selection, params string[] args)
        {
            var rows = new List<string>();
            var c = Resolver.Query(uri, null, selection, args, null);
            while (c.MoveToNext()) rows.Add(c.GetString(c.GetColumnIndexOrThrow(column)));
            c.Close();
            return rows;
        }

        /// <summary>Waits until the app has read a contact added to the provider (as a contact saved before a call).</summary>
        void WaitKnown(string name) => Assert.True(phone.WaitFor(() => { lock (Container.ContAdapter.LockContactNames) return Container.ContAdapter.ContactList?.Any(c => c.DisplayName == name) == true; }), name + " not read");

        static string ContactNumber(string name) => Rows(ContactsContract.CommonDataKinds.Phone.ContentUri, "data1", "display_name = ?", name).SingleOrDefault();

        void Home() => phone.Home();

        void OpenContacts()
        {
            Home();
            Green();
            WaitShows(Container.Type.AllContactsList);
        }

        void OpenCard(string name)
        {
            OpenContacts();
            TapItem(name);
            WaitShows(Container.Type.ContactDetail);
            Assert.Equal(name, ((Contact)Container.SelectedBig.Tag).DisplayName);
        }

        static void SetSOS(Engine.SOSContact call, params Engine.SOSContact[] sms)
        {
            Engine.SOS_CallContact = call;
            Engine.SOS_SMSContacts = sms.ToList();
            Engine.SaveToStorage_CallContact();
            Engine.SaveToStorage_SMSContacts();
        }

        void PressSOS()
        {
            Home();
            Key(0, 3);
        }

        [Fact]
        public void DialledNumberIsCalledLoggedAndTheDialerGoesHome()
        {
            Home();
            Digits("5305");
            WaitShows(Container.Type.SmallDialNumber);
            Green();
            WaitLogs("[phone] calling 5305");
            Assert.Contains("2", Rows(CallLog.Calls.ContentUri, "type", "number = ?", "5305"));
            Assert.True(phone.WaitFor(StartedPhone.AtHome), "not back home");
        }

        [Fact]
        public void CallHistoryMarksMissedCallsReadAndOpensTheCallersCard()
        {
            AddContact("Callum Six", "0906060606");
            WaitKnown("Callum Six");
            Providers.AddCallLogEntry("0906060606", CallLog.Calls.MissedType, DateTimeOffset.UtcNow.AddDays(-1).ToUnixTimeMilliseconds(), 0, true);
            Home();
            phone.Tap(160, KeyPad.keyPos + 30);
            WaitShows(Container.Type.MainMenu);
            TapItem(Engine.Lang.Get("calls"));
            WaitShows(Container.Type.AllCalls);
            Assert.True(phone.WaitFor(() => Rows(CallLog.Calls.ContentUri, "new", "number = ?", "0906060606").SequenceEqual(new[] { "0" })), "missed call not marked read");
            TapItem("Callum Six");
            WaitShows(Container.Type.ContactDetail);
            Assert.Equal("0906060606", ((Contact)Container.SelectedBig.Tag).Number);
        }

        [Fact]
        public void ContactListOpensTheContactCard()
        {
            AddContact("Lukas Thirteen", "0907131313");
            OpenCard("Lukas Thirteen");
            Assert.Equal("0907131313", ((Contact)Container.SelectedBig.Tag).Number);
        }

        [Fact]
        public void SearchFindsNamesWithoutTheirDiacritics()
        {
            AddContact("Ďumbier Fourteen", "0907141414");
            AddContact("Lukas Fourteen", "0907141415");
            OpenContacts();
            phone.Tap(287, 33);
            WaitShows(Container.Type.SmallFilter);
            Key(2, 0); // D
            Key(1, 2); Key(1, 2); // u
            Green();
            WaitShows(Container.Type.FilterContacts);
            Assert.True(phone.WaitFor(() => Items().Any(i => i.Title == "Ďumbier Fourteen")), "not found");
            Assert.DoesNotContain(Items(), i => i.Title == "Lukas Fourteen");
        }

        [Fact]
        public void AddedContactIsSavedAndItsCardShown()
        {
            OpenContacts();
            phone.Tap(160, 98); // add_contact_new
            WaitShows(Container.Type.SmallAddName);
            Key(1, 1); Key(2, 1); Key(2, 2); // J m w
            Green();
            WaitShows(Container.Type.SmallAddNumber);
            Digits("7315");
            Green();
            WaitShows(Container.Type.ContactDetail);
            WaitLogs("[toast] " + Engine.Lang.Get("new_contact_added") + ": Jmw");
            Assert.Equal("7315", ContactNumber("Jmw"));
        }

        [Fact]
        public void EditedContactIsSavedInTheProvider()
        {
            AddContact("Edita Sixteen", "0907161616");
            OpenCard("Edita Sixteen");
            TapItem(Engine.Lang.Get("edit_contact"));
            WaitShows(Container.Type.SmallEditName);
            Key(2, 0); // D (the editor starts a word in capitals)
            Green();
            WaitShows(Container.Type.SmallEditNumber);
            Digits("9");
            Green();
            WaitShows(Container.Type.ContactDetail);
            WaitLogs("[toast] " + Engine.Lang.Get("new_contact_edited") + ": Edita SixteenD");
            Assert.Equal("09071616169", ContactNumber("Edita SixteenD"));
        }

        [Fact]
        public void DeletedContactLeavesTheProviderAndTheList()
        {
            AddContact("Dora Seventeen", "0907171717");
            OpenCard("Dora Seventeen");
            TapItem(Engine.Lang.Get("remove_contact"));
            Assert.True(phone.WaitFor(() => Dialog()?.Title == Engine.Lang.Get("contact_remove")), "no confirm dialog");
            TapDialog("btnPosLeft");
            WaitLogs("[toast] " + Engine.Lang.Get("contact_deleted") + ": Dora Seventeen");
            WaitShows(Container.Type.AllContactsList);
            Assert.Null(ContactNumber("Dora Seventeen"));
            Assert.True(phone.WaitFor(() => Items().Count > 0 && Items().All(i => i.Title != "Dora Seventeen")), "still listed");
        }

        [Fact]
        public void FavouriteIsAddedToAndRemovedFromTheGrid()
        {
            AddContact("Fabia Eighteen", "0907181818");
            OpenCard("Fabia Eighteen");
            long id = ((Contact)Container.SelectedBig.Tag).Id;
            TapItem(Engine.Lang.Get("fav_add"));
            WaitShows(Container.Type.AllContactsList);
            Assert.True(phone.WaitFor(() => Container.FavAdapter.FavContacts.Any(c => c?.Id == id)), "not in the grid");
            OpenCard("Fabia Eighteen");
            TapItem(Engine.Lang.Get("fav_remove"));
            WaitShows(Container.Type.AllContactsList);
            Assert.True(phone.WaitFor(() => !Container.FavAdapter.FavIDs.Contains(id)), "still a favourite");
        }

        [Fact]
        public void PhotoChosenInTheGalleryBecomesTheContactsPhoto()
        {
            string file = Path.Combine(Device.Folder("sdcard/DCIM/Camera"), "IMG_19.png");
            using (var bitmap = new SkiaSharp.SKBitmap(64, 48))
            using (var stream = File.Create(file))
            {
                bitmap.Erase(SkiaSharp.SKColors.Orange);
                bitmap.Encode(stream, SkiaSharp.SKEncodedImageFormat.Png, 100);
            }
            Resolver.Insert(MediaStore.Images.Media.ExternalContentUri, Values(("_data", file)));
            AddContact("Fotis Nineteen", "0907191919");
            try
            {
                OpenCard("Fotis Nineteen");
                var photo = (Rectangle)typeof(ContactDetailScreen).GetMethod("GetBasePhotoRect", Private).Invoke(Container.SelectedBig, new object[] { 0f });
                phone.Tap(photo.Center.X, photo.Center.Y);
                WaitShows(Container.Type.Gallery);
                var rects = (List<Rectangle>)typeof(GalleryScreen).GetField("photoRectangles", Private).GetValue(Container.SelectedBig);
                Assert.True(phone.WaitFor(() => rects.Count > 0), "no photos");
                phone.Tap(rects[0].Center.X, rects[0].Center.Y);
                WaitShows(Container.Type.ContactDetail);
                Assert.Single(Rows(ContactsContract.Contacts.ContentUri, "photo_id", "display_name = ? AND photo_id IS NOT NULL", "Fotis Nineteen"));
            }
            finally
            {
                // a favourite's photo is made into a texture on the UI thread, which here waits for the drawing game thread (see report)
                Resolver.Delete(ContactsContract.Contacts.ContentUri, "display_name = ?", new[] { "Fotis Nineteen" });
            }
        }

        [Fact]
        public void SOSTextsTheSMSContactsThenCallsTheCallContact()
        {
            try
            {
                SetSOS(new Engine.SOSContact("0907292929", "Sam"), new Engine.SOSContact("0907292930", "Sue"));
                PressSOS();
                Assert.True(phone.WaitFor(() => Dialog()?.Title == Engine.Lang.Get("sos")), "no SOS dialog");
                WaitLogs("[sms] to 0907292930 sent:", 8000);
                Assert.False(Logs("[phone] calling 0907292929"));
                WaitLogs("[phone] calling 0907292929", 10000);
            }
            finally { SetSOS(null); }
        }

        [Fact]
        public void StoppedSOSNeitherTextsNorCalls()
        {
            try
            {
                SetSOS(new Engine.SOSContact("0907292939", "Sid"), new Engine.SOSContact("0907292940", "Sal"));
                PressSOS();
                Assert.True(phone.WaitFor(() => Dialog()?.Title == Engine.Lang.Get("sos")), "no SOS dialog");
                TapDialog("btnPosLeft");
                WaitLogs("[toast] " + Engine.Lang.Get("sos_call_sms_canceled"));
                phone.WaitFor(() => false, 9000);
                Assert.False(Logs("[sms] to 0907292940"));
                Assert.False(Logs("[phone] calling 0907292939"));
            }
            finally { SetSOS(null); }
        }

        [Fact]
        public void SOSKeyWithoutContactsLetsTheUserChooseTheCallContact()
        {
            try
            {
                SetSOS(null);
                AddContact("Sofia Thirty", "0907303030");
                PressSOS();
                WaitShows(Container.Type.SOSSettingsScreen);
                Assert.True(phone.WaitFor(() => Dialog()?.Title == Engine.Lang.Get("sos_button_settings")), "no explanation");
                TapDialog("btnPosLeft");
                TapItem(Engine.Lang.Get("add_contact_set"));
                WaitShows(Container.Type.ChooseContactSOS);
                TapItem("Sofia Thirty");
                WaitShows(Container.Type.SOSSettingsScreen);
                Assert.Equal("0907303030", IsoStorage.Load("SOSNumber_help"));
                Assert.True(phone.WaitFor(() => Items().Any(i => i.Title == "Sofia Thirty")), "not listed");
            }
            finally { SetSOS(null); }
        }

        [Fact]
        public void MissedCallAlertCallsBack()
        {
            AddContact("Mira FiftyThree", "0907535353");
            Home();
            WaitKnown("Mira FiftyThree");
            Providers.AddCallLogEntry("0907535350", CallLog.Calls.IncomingType, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 60000, 30, false);
            Assert.True(phone.WaitFor(() => Container.CallAdapter.AllCallsList?.Any(c => c.ContactNumber == "0907535350") == true), "call log not read");
            phone.Phone.Command("missed 0907535353");
            Assert.True(phone.WaitFor(() => Dialog()?.Title == Engine.Lang.Get("missed_call") && Dialog().ContentLines.Contains("Mira FiftyThree")), "no missed-call alert");
            phone.WaitFor(() => false, 1000); // read it (the call log counts whole seconds)
            TapDialog("btnPosLeft");
            WaitLogs("[phone] calling 0907535353");
            Assert.True(phone.WaitFor(() => !Container.MsgBox.IsActive(), 2000), "alert stays");
        }

        [Fact]
        public void ListsFollowProviderChangesWhileShown()
        {
            OpenContacts();
            AddContact("Sync FiftyFour", "0907545454");
            Assert.True(phone.WaitFor(() => Items().Any(i => i.Title == "Sync FiftyFour")), "contact list not updated");
            Home();
            phone.Tap(160, KeyPad.keyPos + 30);
            WaitShows(Container.Type.MainMenu);
            TapItem(Engine.Lang.Get("calls"));
            WaitShows(Container.Type.AllCalls);
            Providers.AddCallLogEntry("0907545455", CallLog.Calls.IncomingType, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), 60, false);
            Assert.True(phone.WaitFor(() => Items().Any(i => i.Title == "0907545455")), "call list not updated");
        }
    }
}
