// The Android stand-in's device database (not an Android API): the tables of Android's contacts, call-log,
// SMS, media and settings providers with the columns RalreNor uses, and the import of prepared device state.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Provider;
using Uri = Android.Net.Uri;

namespace AndroidStandIn
{
    public static partial class Providers
    {
        const string NameType = "vnd.android.cursor.item/name", PhoneType = "vnd.android.cursor.item/phone_v2", PhotoType = "vnd.android.cursor.item/photo";
        const string NowMillis = "(CAST((julianday('now') - 2440587.5) * 86400000 AS INTEGER))";

        // A contact's display name, has_phone_number and photo_id follow its data rows, as on Android.
        static string RefreshContacts(string ids) =>
            "UPDATE contacts SET display_name = (SELECT data1 FROM data WHERE contact_id = contacts._id AND mimetype = '" + NameType + "' ORDER BY _id DESC LIMIT 1), "
            + "has_phone_number = EXISTS (SELECT 1 FROM data WHERE contact_id = contacts._id AND mimetype = '" + PhoneType + "'), "
            + "photo_id = (SELECT _id FROM data WHERE contact_id = contacts._id AND mimetype = '" + PhotoType + "' ORDER BY is_super_primary DESC, _id DESC LIMIT 1) "
            + "WHERE _id IN (" + ids + ");";

        static readonly string Schema = @"
CREATE TABLE contacts (_id INTEGER PRIMARY KEY AUTOINCREMENT, display_name TEXT, has_phone_number INTEGER NOT NULL DEFAULT 0, lookup TEXT, photo_id INTEGER);
CREATE TABLE raw_contacts (_id INTEGER PRIMARY KEY AUTOINCREMENT, contact_id INTEGER, account_type TEXT, account_name TEXT);
CREATE TABLE data (_id INTEGER PRIMARY KEY AUTOINCREMENT, raw_contact_id INTEGER NOT NULL, contact_id INTEGER, mimetype TEXT,
  is_super_primary INTEGER NOT NULL DEFAULT 0, data1 TEXT, data2 TEXT, data15 BLOB);
CREATE VIEW phones AS SELECT data.*, contacts.display_name FROM data JOIN contacts ON contacts._id = data.contact_id
  WHERE mimetype = '" + PhoneType + @"';
CREATE TRIGGER raw_contact_inserted AFTER INSERT ON raw_contacts WHEN NEW.contact_id IS NULL BEGIN
  INSERT INTO contacts (lookup) VALUES ('0r' || NEW._id);
  UPDATE raw_contacts SET contact_id = last_insert_rowid() WHERE _id = NEW._id;
END;
CREATE TRIGGER raw_contact_deleted AFTER DELETE ON raw_contacts BEGIN DELETE FROM data WHERE raw_contact_id = OLD._id; END;
CREATE TRIGGER contact_deleted AFTER DELETE ON contacts BEGIN DELETE FROM raw_contacts WHERE contact_id = OLD._id; END;
CREATE TRIGGER data_inserted AFTER INSERT ON data BEGIN
  UPDATE data SET contact_id = (SELECT contact_id FROM raw_contacts WHERE _id = NEW.raw_contact_id) WHERE _id = NEW._id;
END;
CREATE TRIGGER data_updated AFTER UPDATE ON data BEGIN " + RefreshContacts("OLD.contact_id, NEW.contact_id") + @" END;
CREATE TRIGGER data_deleted AFTER DELETE ON data BEGIN " + RefreshContacts("OLD.contact_id") + @" END;
CREATE TABLE calls (_id INTEGER PRIMARY KEY AUTOINCREMENT, number TEXT, name TEXT, date INTEGER NOT NULL DEFAULT " + NowMillis + @",
  duration INTEGER NOT NULL DEFAULT 0, type INTEGER, new INTEGER NOT NULL DEFAULT 1, is_read INTEGER NOT NULL DEFAULT 0);
CREATE TABLE sms (_id INTEGER PRIMARY KEY AUTOINCREMENT, thread_id INTEGER, address TEXT, person INTEGER, date INTEGER NOT NULL DEFAULT " + NowMillis + @",
  read INTEGER NOT NULL DEFAULT 0, type INTEGER NOT NULL DEFAULT 1, body TEXT);
CREATE TRIGGER sms_thread AFTER INSERT ON sms WHEN NEW.thread_id IS NULL BEGIN
  UPDATE sms SET thread_id = COALESCE((SELECT thread_id FROM sms WHERE address = NEW.address AND thread_id IS NOT NULL),
    (SELECT IFNULL(MAX(thread_id), 0) + 1 FROM sms)) WHERE _id = NEW._id;
END;
CREATE TABLE images (_id INTEGER PRIMARY KEY AUTOINCREMENT, _data TEXT, date_added INTEGER NOT NULL DEFAULT (unixepoch()),
  datetaken INTEGER NOT NULL DEFAULT " + NowMillis + @", volume TEXT NOT NULL DEFAULT 'external');
CREATE TABLE system (name TEXT PRIMARY KEY, value TEXT);
CREATE TABLE secure (name TEXT PRIMARY KEY, value TEXT);";

        /* Prepared device state, imported once when the database is created (files in the device folder, UTF-8,
           one entry a line, fields separated by |, times local yyyy-MM-dd HH:mm, blank lines and #-lines skipped):
             contacts.txt  name|number
             sms.txt       inbox or sent|address|time|read 0/1|body
             calls.txt     in, out or missed|number|time|duration in s|new 0/1
             sdcard/DCIM/  every image file (any depth) enters the media store, dated by its file time. */
        static void CreateAndImport()
        {
            Execute(Schema, null);
            foreach (var f in Lines("contacts.txt", 2))
            {
                var raw = InsertRow(ContactsContract.RawContacts.ContentUri, new ContentValues());
                long id = ContentUris.ParseId(raw);
                InsertRow(ContactsContract.Data.ContentUri, Values(("raw_contact_id", id), ("mimetype", NameType), ("data1", f[0])));
                InsertRow(ContactsContract.Data.ContentUri, Values(("raw_contact_id", id), ("mimetype", PhoneType), ("data1", f[1]), ("data2", 2)));
            }
            foreach (var f in Lines("sms.txt", 5))
                InsertRow(Uri.Parse("content://sms/" + f[0]), Values(("address", f[1]), ("date", Millis(f[2])), ("read", int.Parse(f[3])), ("body", f[4])));
            foreach (var f in Lines("calls.txt", 5))
                InsertRow(CallLog.Calls.ContentUri, Values(("type", f[0] == "in" ? 1 : f[0] == "out" ? 2 : 3), ("number", f[1]), ("date", Millis(f[2])),
                    ("duration", int.Parse(f[3])), ("new", int.Parse(f[4])), ("is_read", 1 - int.Parse(f[4]))));
            string dcim = Path.Combine(Device.DataDir, "sdcard", "DCIM");
            if (Directory.Exists(dcim))
                foreach (var file in Directory.GetFiles(dcim, "*", SearchOption.AllDirectories)
                    .Where(p => new[] { ".jpg", ".jpeg", ".png", ".gif", ".webp", ".bmp" }.Contains(Path.GetExtension(p).ToLowerInvariant())))
                {
                    long ms = new DateTimeOffset(File.GetLastWriteTime(file)).ToUnixTimeMilliseconds();
                    InsertRow(MediaStore.Images.Media.ExternalContentUri, Values(("_data", Path.GetFullPath(file)), ("date_added", ms / 1000), ("datetaken", ms)));
                }
        }

        static string[][] Lines(string name, int fields)
        {
            string path = Path.Combine(Device.DataDir, name);
            return !File.Exists(path) ? new string[0][] : File.ReadAllLines(path).Where(l => l.Trim().Length > 0 && !l.StartsWith("#", StringComparison.Ordinal))
                .Select(l => l.Split('|', fields).Select(p => p.Trim()).ToArray()).ToArray();
        }

        static long Millis(string localTime) =>
            new DateTimeOffset(DateTime.ParseExact(localTime, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)).ToUnixTimeMilliseconds();

        static ContentValues Values(params (string Key, object Value)[] pairs)
        {
            var v = new ContentValues();
            foreach (var (key, value) in pairs) v.PutObject(key, value);
            return v;
        }
    }
}
