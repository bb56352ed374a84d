// Stand-in for Xamarin.Android's Android.Provider: the contract classes (URIs and column names) of the
// contacts, call-log, SMS, media and settings providers RalreNor reads. The providers themselves are
// in StandIn/Providers.cs.
using System.IO;
using Android.Content;
using Android.Graphics;
using AndroidStandIn;
using Uri = Android.Net.Uri;

namespace Android.Provider
{
    public static partial class ContactsContract
    {
        public const string Authority = "com.android.contacts";

        public static partial class Contacts
        {
            public static readonly Uri ContentUri = Uri.Parse("content://com.android.contacts/contacts");
            public static readonly Uri ContentLookupUri = Uri.Parse("content://com.android.contacts/contacts/lookup");

            public static partial class InterfaceConsts
            {
                public const string Id = "_id";
                public const string DisplayName = "display_name";
                public const string HasPhoneNumber = "has_phone_number";
                public const string LookupKey = "lookup";
                public const string PhotoId = "photo_id";
            }

            /// <summary>The contact's photo (the data row of photo type, super-primary first), or null.</summary>
            public static Stream OpenContactPhotoInputStream(ContentResolver resolver, Uri contactUri, bool preferHighres) =>
                Providers.OpenContactPhoto(contactUri);
        }

        public static partial class RawContacts
        {
            public static readonly Uri ContentUri = Uri.Parse("content://com.android.contacts/raw_contacts");

            public static partial class InterfaceConsts
            {
                public const string Id = "_id";
                public const string ContactId = "contact_id";
                public const string AccountType = "account_type";
                public const string AccountName = "account_name";
            }
        }

        public static partial class Data
        {
            public static readonly Uri ContentUri = Uri.Parse("content://com.android.contacts/data");

            public static partial class InterfaceConsts
            {
                public const string Id = "_id";
                public const string ContactId = "contact_id";
                public const string RawContactId = "raw_contact_id";
                public const string Mimetype = "mimetype";
                public const string IsSuperPrimary = "is_super_primary";
                public const string Data1 = "data1";
                public const string Data2 = "data2";
                public const string Data15 = "data15";
            }
        }

        public static partial class CommonDataKinds
        {
            public static partial class Phone
            {
                public const string ContentItemType = "vnd.android.cursor.item/phone_v2";
                public static readonly Uri ContentUri = Uri.Parse("content://com.android.contacts/data/phones");

                public static partial class InterfaceConsts
                {
                    public const string ContactId = "contact_id";
                    public const string Data1 = "data1";
                    public const string DisplayName = "display_name";
                }
            }

            public static partial class StructuredName
            {
                public const string ContentItemType = "vnd.android.cursor.item/name";
            }

            public static partial class Photo
            {
                public const string ContentItemType = "vnd.android.cursor.item/photo";
            }
        }
    }

    public static partial class CallLog
    {
        public static partial class Calls
        {
            public static readonly Uri ContentUri = Uri.Parse("content://call_log/calls");
            public const string Number = "number";
            public const string CachedName = "name";
            public const string Date = "date";
            public const string Duration = "duration";
            public const string Type = "type";
            public const string New = "new";
            public const string IsRead = "is_read";
            public const int IncomingType = 1;
            public const int OutgoingType = 2;
            public const int MissedType = 3;
        }
    }

    public static partial class Telephony
    {
        public static partial class Sms
        {
            /// <summary>The package of the default SMS app (the one the user chose, else device setting "default_sms_app").</summary>
            public static string GetDefaultSmsPackage(Context context) =>
                Providers.GetSetting("secure", "sms_default_application") ?? Device.Setting("default_sms_app", "com.android.messaging");

            public static partial class Intents
            {
                public const string ActionChangeDefault = "android.provider.Telephony.ACTION_CHANGE_DEFAULT";
                public const string ExtraPackageName = "package";
                public const string SmsReceivedAction = "android.provider.Telephony.SMS_RECEIVED";
            }
        }
    }

    public enum ThumbnailKind { MiniKind = 1, FullScreenKind = 2, MicroKind = 3 }

    public static partial class MediaStore
    {
        public static partial class Images
        {
            public static partial class Media
            {
                public static readonly Uri ExternalContentUri = Uri.Parse("content://media/external/images/media");
                public static readonly Uri InternalContentUri = Uri.Parse("content://media/internal/images/media");

                public static partial class InterfaceConsts
                {
                    public const string Id = "_id";
                    public const string Data = "_data";
                    public const string DateAdded = "date_added";
                    public const string DateTaken = "datetaken";
                }
            }

            public static partial class Thumbnails
            {
                /// <summary>A small (512 px) version of the image with that media id, or null.</summary>
                public static Bitmap GetThumbnail(ContentResolver resolver, long imageId, ThumbnailKind kind, BitmapFactory.Options options) =>
                    Providers.GetThumbnail(imageId, kind == ThumbnailKind.MicroKind ? 96 : 512);
            }
        }
    }

    /// <summary>The device's settings, kept in the settings table of the device database.</summary>
    public static partial class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

        public static partial class System
        {
            public const string AirplaneModeOn = "airplane_mode_on";
            public const string ScreenOffTimeout = "screen_off_timeout";

            /// <summary>
            /// The resolver argument is ignored here and the value comes from Providers.GetSetting;
            /// a missing or non-numeric value gives def, as on Android.
            /// </summary>
            public static int GetInt(ContentResolver resolver, string name, int def) =>
                int.TryParse(Providers.GetSetting("system", name), out var v) ? v : def;

            /// <summary>
            /// Always returns true, whereas Android returns false when the value could not be
            /// stored.
            /// </summary>
            public static bool PutInt(ContentResolver resolver, string name, int value)
            {
                Providers.PutSetting("system", name, value.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
                return true;
            }
        }

        public static partial class Secure
        {
            public const string LocationMode = "location_mode";
            public const string LocationProvidersAllowed = "location_providers_allowed";

            public static int GetInt(ContentResolver resolver, string name) =>
                int.TryParse(Providers.GetSetting("secure", name), out var v) ? v : throw new SettingNotFoundException(name);

            public static string GetString(ContentResolver resolver, string name) => Providers.GetSetting("secure", name);
        }

        public partial class SettingNotFoundException : global::System.Exception
        {
            public SettingNotFoundException(string name) : base(name) { }
        }
    }
}
