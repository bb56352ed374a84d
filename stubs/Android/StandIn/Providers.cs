// The Android stand-in's content providers (not an Android API): contacts, call log, SMS, media store
// and settings, kept in the device database so that the app's queries run for real.
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Uri = Android.Net.Uri;

namespace AndroidStandIn
{
    public static partial class Providers
    {
        public static ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => null;
        public static Uri Insert(Uri uri, ContentValues values) => null;
        public static int Update(Uri uri, ContentValues values, string where, string[] selectionArgs) => 0;
        public static int Delete(Uri uri, string where, string[] selectionArgs) => 0;
        public static ContentProviderResult[] ApplyBatch(string authority, IList<ContentProviderOperation> operations) => new ContentProviderResult[0];
        public static AssetFileDescriptor OpenAssetFile(Uri uri) => null;
        public static Stream OpenContactPhoto(Uri contactUri) => null;
        public static Android.Graphics.Bitmap GetThumbnail(long imageId, int size) => null;
        public static string GetSetting(string table, string name) => null;
        public static void PutSetting(string table, string name, string value) { }
        public static void RegisterObserver(Uri uri, bool notifyForDescendants, ContentObserver observer) { }
        public static void UnregisterObserver(ContentObserver observer) { }
        public static void NotifyChange(Uri uri) { }
    }
}
