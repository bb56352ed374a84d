// The content-provider rules the contacts, calls, messages and gallery jobs rest on, through ContentResolver
// as the app calls it. Each test gets its own device folder (and so its own device database).
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Database;
using Android.Provider;
using AndroidStandIn;
using SkiaSharp;
using Xunit;
using Uri = Android.Net.Uri;

namespace RalreNor.Tests
{
    /// <summary>
    /// Runs in the same collection as PhoneTests, since both set the static Device.DataDir.
    /// </summary>
    [Collection("Device")]
    public class ProviderTests
    {
        readonly ContentResolver resolver = ContentResolver.Instance;
        /// <summary>
        /// xUnit builds a new instance for each test, so this initializer gives every test its own
        /// folder and database.
        /// </summary>
        readonly string dir = Device.DataDir = Directory.CreateTempSubdirectory("ralrenor-providers").FullName;

        static ContentValues Values(params (string Key, object Value)[] pairs)
        {
            var v = new ContentValues();
            foreach (var (key, value) in pairs)
                if (value is long l) v.Put(key, l); else if (value is int i) v.Put(key, i); else v.Put(key, (string)value);
            return v;
        }

        static List<string> Column(ICursor c, string column)
        {
            var list = new List<string>();
            while (c.MoveToNext()) list.Add(c.GetString(c.GetColumnIndexOrThrow(column)));
            c.Close();
            return list;
        }

        [Fact]
        public void MarkingMissedCallsReadTouchesOnlyNewMissedCalls()
        {
            resolver.Insert(CallLog.Calls.ContentUri, Values(("number", "111"), ("type", 3), ("new", 1)));
            resolver.Insert(CallLog.Calls.ContentUri, Values(("number", "222"), ("type", 1), ("new", 1)));
            resolver.Insert(CallLog.Calls.ContentUri, Values(("number", "333"), ("type", 3), ("new", 0), ("is_read", 1)));

            var values = new ContentValues();
            values.Put("new", 0);
            values.Put("is_read", 1);
            // MissedType is 3. Only "111" is both missed and new: "222" is incoming (type 1) and
            // "333" is already read. So one row changes, and "222" is the only row still new.
            int n = resolver.Update(CallLog.Calls.ContentUri, values, "new = 1 AND type = ?", new[] { CallLog.Calls.MissedType.ToString() });

            Assert.Equal(1, n);
            Assert.Equal(new[] { "222" }, Column(resolver.Query(CallLog.Calls.ContentUri, null, "new = 1", null, null), "number"));
        }

        [Fact]
        public void GalleryQueryListsExternalImagesNewestFirst()
        {
            var external = MediaStore.Images.Media.ExternalContentUri;
            resolver.Insert(external, Values(("_data", "/sdcard/DCIM/old.jpg"), ("date_added", 1000L), ("datetaken", 1000000L)));
            resolver.Insert(external, Values(("_data", "/sdcard/DCIM/new.jpg"), ("date_added", 3000L), ("datetaken", 3000000L)));
            resolver.Insert(external, Values(("_data", "/sdcard/DCIM/mid.jpg"), ("date_added", 2000L), ("datetaken", 2000000L)));
            // An internal image, which a query on the external uri must not list.
            resolver.Insert(MediaStore.Images.Media.InternalContentUri, Values(("_data", "/system/media/internal.jpg"), ("date_added", 4000L)));

            var projection = new[] { "_id", "datetaken", "_data" };
            // The sort column need not be in the projection; it orders the rows but is not
            // returned.
            var cursor = resolver.Query(external, projection, null, null, "date_added DESC");

            Assert.Equal(-1, cursor.GetColumnIndex("date_added"));
            Assert.Equal(new[] { "/sdcard/DCIM/new.jpg", "/sdcard/DCIM/mid.jpg", "/sdcard/DCIM/old.jpg" }, Column(cursor, "_data"));
        }

        [Fact]
        public void BatchWithBackReferenceCreatesContactWithNameAndNumber()
        {
            // ContactsAdapter.AddNewContact's batch
            var ops = new List<ContentProviderOperation>
            {
                ContentProviderOperation.NewInsert(ContactsContract.RawContacts.ContentUri)
                    .WithValue("account_type", null).WithValue("account_name", null).Build(),
                ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri).WithValueBackReference("raw_contact_id", 0)
                    .WithValue("mimetype", "vnd.android.cursor.item/name").WithValue("data1", "Anna").Build(),
                ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri).WithValueBackReference("raw_contact_id", 0)
                    .WithValue("mimetype", "vnd.android.cursor.item/phone_v2").WithValue("data1", "+421900111222").WithValue("data2", 2).Build(),
            };
            var results = resolver.ApplyBatch(ContactsContract.Authority, ops);

            // The contact counts as having a number only because of the phone_v2 row in the same
            // batch.
            var c = resolver.Query(ContactsContract.Contacts.ContentUri, null, "has_phone_number=1", null, null);
            Assert.Equal(1, c.Count);
            Assert.True(c.MoveToFirst());
            Assert.Equal("Anna", c.GetString(c.GetColumnIndex("display_name")));
            var raw = resolver.Query(ContactsContract.RawContacts.ContentUri, new[] { "_id" }, "contact_id=?", new[] { c.GetString(c.GetColumnIndex("_id")) }, null);
            Assert.True(raw.MoveToFirst());
            // The raw contact behind the listed contact is the one the batch made, matched through
            // the first result's uri.
            Assert.Equal(ContentUris.ParseId(results[0].Uri), raw.GetLong(0));
        }

        [Fact]
        public void PhoneLookupByContactIdGivesNumberAndName()
        {
            File.WriteAllLines(Path.Combine(dir, "contacts.txt"), new[] { "Mama|0905 123 456", "Jozef|0911 222 333" });
            // A raw contact with no phone row, which has_phone_number=1 leaves out, so only the
            // two file contacts are counted.
            resolver.Insert(ContactsContract.RawContacts.ContentUri, new ContentValues()); // a contact without a number

            var contacts = resolver.Query(ContactsContract.Contacts.ContentUri, null, "has_phone_number=1", null, null);
            Assert.Equal(2, contacts.Count);
            // Position 1 is Jozef, the second line of the file.
            contacts.MoveToPosition(1);
            string id = contacts.GetLong(contacts.GetColumnIndex("_id")).ToString();

            // Rows from the phone uri carry the contact's display_name next to its number in
            // data1.
            var phone = resolver.Query(ContactsContract.CommonDataKinds.Phone.ContentUri, null, "contact_id = ?", new[] { id }, null);
            Assert.True(phone.MoveToFirst());
            Assert.Equal("0911 222 333", phone.GetString(phone.GetColumnIndex("data1")));
            Assert.Equal("Jozef", phone.GetString(phone.GetColumnIndex("display_name")));
        }

        [Fact]
        public void EditedContactIsRenamedAndDeletingItsLookupUriRemovesIt()
        {
            File.WriteAllLines(Path.Combine(dir, "contacts.txt"), new[] { "Mama|0905 123 456" });
            var c = resolver.Query(ContactsContract.Contacts.ContentUri, null, null, null, null);
            c.MoveToFirst();
            string id = c.GetString(c.GetColumnIndex("_id"));

            // ContactsAdapter.UpdateContact's batch, then RemoveContact's delete
            const string sel = "contact_id = ? AND mimetype = ?";
            resolver.ApplyBatch(ContactsContract.Authority, new List<ContentProviderOperation>
            {
                ContentProviderOperation.NewUpdate(ContactsContract.Data.ContentUri).WithSelection(sel, new[] { id, "vnd.android.cursor.item/name" }).WithValue("data1", "Mom").Build(),
                ContentProviderOperation.NewUpdate(ContactsContract.Data.ContentUri).WithSelection(sel, new[] { id, "vnd.android.cursor.item/phone_v2" }).WithValue("data1", "0905 000 000").Build(),
            });
            Assert.Equal(new[] { "Mom" }, Column(resolver.Query(ContactsContract.Contacts.ContentUri, null, "_id=" + id, null, null), "display_name"));
            Assert.Equal(new[] { "0905 000 000" }, Column(resolver.Query(ContactsContract.CommonDataKinds.Phone.ContentUri, null, "contact_id = ?", new[] { id }, null), "data1"));

            c = resolver.Query(ContactsContract.Contacts.ContentUri, null, "_id=" + id, null, null);
            c.MoveToNext();
            var lookup = Uri.WithAppendedPath(ContactsContract.Contacts.ContentLookupUri, c.GetString(c.GetColumnIndex("lookup")));
            // Deleting through the lookup uri removes the contact and all of its data rows, as the
            // two counts below show.
            Assert.Equal(1, resolver.Delete(lookup, "_id=" + id, null));
            Assert.Equal(0, resolver.Query(ContactsContract.Contacts.ContentUri, null, null, null, null).Count);
            Assert.Equal(0, resolver.Query(ContactsContract.Data.ContentUri, null, null, null, null).Count);
        }

        [Fact]
        public void ContactPhotoInsertedAsDataRowIsTheContactsPhoto()
        {
            File.WriteAllLines(Path.Combine(dir, "contacts.txt"), new[] { "Mama|0905 123 456" });
            var raw = resolver.Query(ContactsContract.RawContacts.ContentUri, null, null, null, null);
            raw.MoveToFirst();
            // The bytes are only stored and then compared with what is read back.
            var photo = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
            var values = new ContentValues();
            values.Put("raw_contact_id", raw.GetInt(raw.GetColumnIndex("_id")));
            // Marked super primary; the contact's photo_id then points at this row.
            values.Put("is_super_primary", 1);
            values.Put("data15", photo);
            values.Put("mimetype", "vnd.android.cursor.item/photo");
            resolver.Insert(ContactsContract.Data.ContentUri, values);

            var c = resolver.Query(ContactsContract.Contacts.ContentUri, null, null, null, null);
            c.MoveToFirst();
            Assert.False(string.IsNullOrEmpty(c.GetString(c.GetColumnIndex("photo_id"))));
            var uri = Uri.WithAppendedPath(ContactsContract.Contacts.ContentUri, c.GetString(c.GetColumnIndex("_id")));
            using var stream = ContactsContract.Contacts.OpenContactPhotoInputStream(resolver, uri, true);
            var read = new MemoryStream();
            stream.CopyTo(read);
            Assert.Equal(photo, read.ToArray());
        }

        sealed class Observer : ContentObserver
        {
            public readonly List<Uri> Changes = new List<Uri>();
            /// <summary>
            /// No handler is given; changes are only collected into the list.
            /// </summary>
            public Observer() : base(null) { }
            public override void OnChange(bool selfChange, Uri uri) => Changes.Add(uri);
        }

        [Fact]
        public void ReceivedSmsIsInTheInboxAndSeenByTheSmsObserver()
        {
            var sms = new Observer();
            var calls = new Observer();
            resolver.RegisterContentObserver(Uri.Parse("content://sms"), true, sms);
            resolver.RegisterContentObserver(CallLog.Calls.ContentUri, true, calls);
            try
            {
                // SMSHelper.SaveMessageToFolder(address, body, "inbox")
                var uri = resolver.Insert(Uri.Parse("content://sms/inbox"), Values(("address", "+421900111222"), ("body", "Ahoj")));

                Assert.Equal(new[] { uri }, sms.Changes);
                Assert.Empty(calls.Changes);
                // A newly inserted inbox message is unread, and its date is set to the insert
                // time, within a minute.
                var c = resolver.Query(Uri.Parse("content://sms/inbox"), null, "read = 0", null, "date DESC");
                Assert.True(c.MoveToFirst());
                Assert.Equal("Ahoj", c.GetString(c.GetColumnIndex("body")));
                Assert.Equal(ContentUris.ParseId(uri), c.GetLong(c.GetColumnIndex("_id")));
                Assert.True(Math.Abs(c.GetLong(c.GetColumnIndex("date")) - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) < 60000);
                Assert.Equal(0, resolver.Query(Uri.Parse("content://sms/sent"), null, null, null, null).Count);
            }
            finally
            {
                resolver.UnregisterContentObserver(sms);
                resolver.UnregisterContentObserver(calls);
            }
        }

        [Fact]
        public void PreparedDeviceFolderIsImportedOnFirstUse()
        {
            // Lines starting with "#" are skipped, so only Mama is imported.
            File.WriteAllLines(Path.Combine(dir, "contacts.txt"), new[] { "# name|number", "Mama|0905 123 456" });
            // The body is the last field and keeps any '|' inside it, so "Pride|s vnukmi?" stays
            // whole.
            File.WriteAllLines(Path.Combine(dir, "sms.txt"), new[] { "inbox|0905 123 456|2024-05-01 09:30|0|Pride|s vnukmi?", "sent|0905 123 456|2024-05-01 09:35|1|Ano" });
            // "missed" is imported as type 3 and "out" as type 2. Sorted by date, that gives "3"
            // then "2".
            File.WriteAllLines(Path.Combine(dir, "calls.txt"), new[] { "missed|0905 123 456|2024-05-02 18:00|0|1", "out|112|2024-05-02 18:05|65|0" });
            string dcim = Directory.CreateDirectory(Path.Combine(dir, "sdcard", "DCIM", "Camera")).FullName;
            string jpg = Path.Combine(dcim, "IMG_1.jpg");
            // A 1200x900 picture, which is 4:3. Its thumbnail keeps the ratio with the longer side
            // at 512, which gives 512x384.
            using (var bmp = new SKBitmap(1200, 900))
            using (var data = bmp.Encode(SKEncodedImageFormat.Jpeg, 80))
            using (var f = File.Create(jpg))
                data.SaveTo(f);

            // Nothing has been queried before this, so the files written above are imported now,
            // on first use.
            Assert.Equal(new[] { "Mama" }, Column(resolver.Query(ContactsContract.Contacts.ContentUri, null, "has_phone_number=1", null, null), "display_name"));
            var inbox = resolver.Query(Uri.Parse("content://sms/inbox"), null, null, null, null);
            inbox.MoveToFirst();
            Assert.Equal("Pride|s vnukmi?", inbox.GetString(inbox.GetColumnIndex("body")));
            // The file's time is read as local time and stored as Unix milliseconds.
            Assert.Equal(new DateTimeOffset(new DateTime(2024, 5, 1, 9, 30, 0, DateTimeKind.Local)).ToUnixTimeMilliseconds(), inbox.GetLong(inbox.GetColumnIndex("date")));
            Assert.Equal(new[] { "1" }, Column(resolver.Query(Uri.Parse("content://sms/sent"), null, null, null, null), "read"));
            Assert.Equal(new[] { "3", "2" }, Column(resolver.Query(CallLog.Calls.ContentUri, null, null, null, "date"), "type"));

            var image = resolver.Query(MediaStore.Images.Media.ExternalContentUri, null, null, null, null);
            Assert.True(image.MoveToFirst());
            Assert.Equal(jpg, image.GetString(image.GetColumnIndex("_data")));
            var thumb = MediaStore.Images.Thumbnails.GetThumbnail(resolver, image.GetLong(image.GetColumnIndex("_id")), ThumbnailKind.MiniKind, null);
            Assert.Equal((512, 384), (thumb.Width, thumb.Height));
        }
    }
}
