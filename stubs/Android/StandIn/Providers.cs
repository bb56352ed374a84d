// The Android stand-in's content providers (not an Android API): contacts, call log, SMS, media store
// and settings, kept in the device database (<device folder>/providers.db, SQLite) so that the app's
// projections, selections and sort orders run for real. Schema and prepared-data import: ProviderSchema.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Microsoft.Data.Sqlite;
using SkiaSharp;
using Uri = Android.Net.Uri;

namespace AndroidStandIn
{
    public static partial class Providers
    {
        static readonly object gate = new object();
        static SqliteConnection db;
        static SqliteTransaction tx;
        static string dbPath;
        static readonly List<(string Uri, bool Descendants, ContentObserver Observer)> observers = new List<(string, bool, ContentObserver)>();

        public static ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            // A URI whose authority Route does not know throws ArgumentException here, unlike
            // Android, whose ContentResolver.query returns null when it finds no provider for the
            // authority.
            var r = Route(uri);
            string where = Where(r.Where, selection);
            lock (gate)
                using (var cmd = Command("SELECT " + (projection == null ? "*" : string.Join(", ", projection)) + " FROM " + r.Read
                    + (where == null ? "" : " WHERE " + where) + (string.IsNullOrEmpty(sortOrder) ? "" : " ORDER BY " + sortOrder), selectionArgs))
                using (var reader = cmd.ExecuteReader())
                    return new Cursor(reader);
        }

        public static Uri Insert(Uri uri, ContentValues values)
        {
            Uri row;
            lock (gate) row = InsertRow(uri, values);
            NotifyChanged(row);
            return row;
        }

        public static int Update(Uri uri, ContentValues values, string where, string[] selectionArgs)
        {
            int n;
            lock (gate) n = UpdateRows(uri, values, where, selectionArgs);
            if (n > 0) NotifyChanged(uri); // Android's providers tell only of rows that changed
            return n;
        }

        public static int Delete(Uri uri, string where, string[] selectionArgs)
        {
            int n;
            lock (gate) n = DeleteRows(uri, where, selectionArgs);
            if (n > 0) NotifyChanged(uri);
            return n;
        }

        /// <summary>Runs the operations in one transaction; a back reference takes the id (or count) of an earlier result.</summary>
        public static ContentProviderResult[] ApplyBatch(string authority, IList<ContentProviderOperation> operations)
        {
            // The authority argument is ignored in this stub: each operation is routed by its own
            // URI, whereas Android hands the whole batch to the provider of that authority.
            var results = new ContentProviderResult[operations.Count];
            lock (gate)
            {
                tx = Db.BeginTransaction();
                try
                {
                    for (int i = 0; i < operations.Count; i++)
                    {
                        var op = operations[i];
                        var values = new ContentValues();
                        foreach (var key in op.Values.Keys) values.PutObject(key, op.Values.Get(key));
                        foreach (var b in op.BackReferences)
                            values.PutObject(b.Key, results[b.Value].Uri != null ? ContentUris.ParseId(results[b.Value].Uri) : results[b.Value].Count);
                        results[i] = op.Type == ContentProviderOperation.OperationType.Insert ? new ContentProviderResult(InsertRow(op.Uri, values))
                            : new ContentProviderResult(op.Type == ContentProviderOperation.OperationType.Update
                                ? UpdateRows(op.Uri, values, op.Selection, op.SelectionArgs) : DeleteRows(op.Uri, op.Selection, op.SelectionArgs));
                    }
                    tx.Commit();
                }
                finally
                {
                    tx.Dispose();
                    tx = null;
                }
            }
            foreach (var uri in operations.Select(o => o.Uri).Distinct()) NotifyChanged(uri);
            return results;
        }

        /// <summary>.../contacts/&lt;id&gt;/display_photo: the contact's photo.</summary>
        public static AssetFileDescriptor OpenAssetFile(Uri uri)
        {
            var photo = PhotoOf(uri);
            return photo == null ? throw new FileNotFoundException("No photo: " + uri) : new AssetFileDescriptor(() => new MemoryStream(photo));
        }

        public static Stream OpenContactPhoto(Uri contactUri)
        {
            var photo = PhotoOf(contactUri);
            return photo == null ? null : new MemoryStream(photo);
        }

        /// <summary>The image file of that media row, decoded at about size px on its long side.</summary>
        public static Android.Graphics.Bitmap GetThumbnail(long imageId, int size)
        {
            string file;
            lock (gate) file = Scalar("SELECT _data FROM images WHERE _id = " + imageId, null) as string;
            using var codec = file != null && File.Exists(file) ? SKCodec.Create(file) : null;
            if (codec == null) return null;
            float scale = Math.Min(1f, (float)size / Math.Max(codec.Info.Width, codec.Info.Height));
            var decoded = SKBitmap.Decode(codec, codec.Info.WithSize(codec.GetScaledDimensions(scale)));
            var info = new SKImageInfo(Math.Max(1, (int)(codec.Info.Width * scale)), Math.Max(1, (int)(codec.Info.Height * scale)));
            if (decoded == null || decoded.Width == info.Width) return decoded == null ? null : new Android.Graphics.Bitmap(decoded);
            var small = decoded.Resize(info, new SKSamplingOptions(SKFilterMode.Linear));
            decoded.Dispose();
            return new Android.Graphics.Bitmap(small);
        }

        /// <summary>A "system" or "secure" setting; until the app writes one, device.ini's "&lt;table&gt;.&lt;name&gt;" (e.g. secure.location_mode=3).</summary>
        public static string GetSetting(string table, string name)
        {
            lock (gate)
                return Scalar("SELECT value FROM " + table + " WHERE name = ?", new[] { name }) as string
                    ?? Device.Setting(table + "." + name, null);
        }

        public static void PutSetting(string table, string name, string value)
        {
            lock (gate) Execute("INSERT OR REPLACE INTO " + table + " (name, value) VALUES (?, ?)", new[] { name, value });
        }

        /// <summary>A call in the call log (placed by the app, or a call the host simulates).</summary>
        public static void AddCallLogEntry(string number, int type, long dateMillis, int durationSeconds, bool isNew)
        {
            var values = new ContentValues();
            values.Put(Android.Provider.CallLog.Calls.Number, number);
            values.Put(Android.Provider.CallLog.Calls.Type, type);
            values.Put(Android.Provider.CallLog.Calls.Date, dateMillis);
            values.Put(Android.Provider.CallLog.Calls.Duration, durationSeconds);
            values.Put(Android.Provider.CallLog.Calls.New, isNew);
            values.Put(Android.Provider.CallLog.Calls.IsRead, !isNew);
            Insert(Android.Provider.CallLog.Calls.ContentUri, values);
        }

        public static void RegisterObserver(Uri uri, bool notifyForDescendants, ContentObserver observer)
        {
            lock (observers) observers.Add((uri.ToString().TrimEnd('/'), notifyForDescendants, observer));
        }

        public static void UnregisterObserver(ContentObserver observer)
        {
            lock (observers) observers.RemoveAll(o => o.Observer == observer);
        }

        /// <summary>Tells the observers of the URI, of its ancestors (those registered for descendants) and of its descendants.</summary>
        public static void NotifyChange(Uri uri)
        {
            string u = uri.ToString().TrimEnd('/');
            List<ContentObserver> targets;
            lock (observers)
                targets = observers.Where(o => o.Uri == u || u.StartsWith(o.Uri + "/", StringComparison.Ordinal) && o.Descendants
                    || o.Uri.StartsWith(u + "/", StringComparison.Ordinal)).Select(o => o.Observer).Distinct().ToList();
            foreach (var observer in targets) UiThread.OnBinderThread(() => observer.OnChange(false, uri));
        }

        // The contacts provider tells of every change under its authority, as Android's does.
        static void NotifyChanged(Uri uri) =>
            NotifyChange(uri.Authority == Android.Provider.ContactsContract.Authority ? Uri.Parse("content://" + uri.Authority) : uri);

        static Uri InsertRow(Uri uri, ContentValues values)
        {
            var r = Route(uri);
            var all = r.Defaults.Where(d => values.Get(d.Key) == null).Concat(values.Keys.Select(k => new KeyValuePair<string, object>(k, values.Get(k)))).ToList();
            Execute(all.Count == 0 ? "INSERT INTO " + r.Write + " DEFAULT VALUES" : "INSERT INTO " + r.Write + " (" + string.Join(", ", all.Select(v => v.Key))
                + ") VALUES (" + string.Join(", ", all.Select(v => "?")) + ")", all.Select(v => v.Value));
            return ContentUris.WithAppendedId(uri, (long)Scalar("SELECT last_insert_rowid()", null));
        }

        static int UpdateRows(Uri uri, ContentValues values, string selection, string[] selectionArgs)
        {
            var r = Route(uri);
            string where = Where(r.Where, selection);
            return Execute("UPDATE " + r.Write + " SET " + string.Join(", ", values.Keys.Select(k => k + " = ?")) + (where == null ? "" : " WHERE " + where),
                values.Keys.Select(values.Get).Concat(selectionArgs ?? new string[0]));
        }

        static int DeleteRows(Uri uri, string selection, string[] selectionArgs)
        {
            var r = Route(uri);
            string where = Where(r.Where, selection);
            return Execute("DELETE FROM " + r.Write + (where == null ? "" : " WHERE " + where), selectionArgs);
        }

        static string Where(string fixedPart, string selection) =>
            string.IsNullOrEmpty(selection) ? fixedPart : fixedPart == null ? selection : fixedPart + " AND (" + selection + ")";

        /// <summary>The table a URI reads and writes, the rows it addresses, and the values an insert into it takes by default.</summary>
        static (string Read, string Write, string Where, Dictionary<string, object> Defaults) Route(Uri uri)
        {
            var s = uri.PathSegments;
            string Id(int i) => s.Count > i && long.TryParse(s[i], out var id) ? "_id = " + id : null;
            var defaults = new Dictionary<string, object>();
            switch (uri.Authority + "/" + s.FirstOrDefault())
            {
                case "com.android.contacts/contacts":
                    if (s.Count > 2 && s[1] == "lookup")
                        return ("contacts", "contacts", Where(Id(3), "lookup = '" + s[2].Replace("'", "''") + "'"), defaults);
                    return ("contacts", "contacts", Id(1), defaults);
                case "com.android.contacts/raw_contacts":
                    return ("raw_contacts", "raw_contacts", Id(1), defaults);
                case "com.android.contacts/data":
                    if (s.Count > 1 && s[1] == "phones")
                    {
                        defaults["mimetype"] = Android.Provider.ContactsContract.CommonDataKinds.Phone.ContentItemType;
                        return ("phones", "data", Where(Id(2), "mimetype = '" + defaults["mimetype"] + "'"), defaults);
                    }
                    return ("data", "data", Id(1), defaults);
                case "call_log/calls":
                    return ("calls", "calls", Id(1), defaults);
                case "sms/":
                    return ("sms", "sms", null, defaults);
                case "sms/inbox":
                case "sms/sent":
                    int type = s[0] == "inbox" ? 1 : 2;
                    defaults["type"] = type;
                    defaults["read"] = type == 2 ? 1 : 0;
                    return ("sms", "sms", Where(Id(1), "type = " + type), defaults);
                case "media/external":
                case "media/internal":
                    if (s.Count > 2 && s[1] == "images" && s[2] == "media")
                    {
                        defaults["volume"] = s[0];
                        return ("images", "images", Where(Id(3), "volume = '" + s[0] + "'"), defaults);
                    }
                    break;
            }
            if (uri.Authority == "sms" && Id(0) != null) return ("sms", "sms", Id(0), defaults);
            throw new ArgumentException("Unknown URI " + uri);
        }

        static byte[] PhotoOf(Uri contactUri)
        {
            lock (gate)
                return Scalar("SELECT data15 FROM data JOIN contacts ON data._id = contacts.photo_id WHERE contacts._id = ?",
                    new[] { contactUri.PathSegments[1] }) as byte[];
        }

        /// <summary>The device database, created (with the prepared data imported) on first use in each device folder.</summary>
        static SqliteConnection Db
        {
            get
            {
                string path = Path.Combine(Device.Folder(""), "providers.db");
                if (db != null && dbPath == path) return db;
                db?.Dispose();
                bool fresh = !File.Exists(path);
                db = new SqliteConnection("Data Source=" + path + ";Pooling=False");
                db.Open();
                dbPath = path;
                if (fresh) CreateAndImport();
                return db;
            }
        }

        /// <summary>A command on the device database; each ? outside quotes takes the next argument.</summary>
        static SqliteCommand Command(string sql, IEnumerable<object> args)
        {
            var cmd = Db.CreateCommand();
            cmd.Transaction = tx;
            var text = new StringBuilder();
            bool quoted = false;
            int n = 0;
            foreach (char ch in sql)
            {
                if (ch == '\'') quoted = !quoted;
                if (ch == '?' && !quoted) text.Append("@a").Append(n++);
                else text.Append(ch);
            }
            cmd.CommandText = text.ToString();
            n = 0;
            foreach (var a in args ?? Enumerable.Empty<object>()) cmd.Parameters.AddWithValue("@a" + n++, a ?? DBNull.Value);
            return cmd;
        }

        static int Execute(string sql, IEnumerable<object> args)
        {
            using var cmd = Command(sql, args);
            return cmd.ExecuteNonQuery();
        }

        static object Scalar(string sql, IEnumerable<object> args)
        {
            using var cmd = Command(sql, args);
            return cmd.ExecuteScalar();
        }
    }
}
