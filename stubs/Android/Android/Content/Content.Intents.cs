// Stand-in for the Xamarin.Android intent members RalreNor's phone helpers use to start other apps (call, mail,
// market, system camera/gallery/alarm): action and extra names, array and list extras, file URIs.
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    public partial class Intent
    {
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string CategoryAppGallery = "android.intent.category.APP_GALLERY";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";

        public string Type { get; private set; }

        /// <summary>
        /// Unlike Android's Intent.setType, which also clears any data URI set before, this stub
        /// only stores the type and leaves Data as it was.
        /// </summary>
        public Intent SetType(string type) { Type = type; return this; }
        public Intent PutExtra(string name, string[] value) { Ext.Put(name, value); return this; }
        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) { Ext.Put(name, new List<IParcelable>(value)); return this; }
    }
}

namespace Android.OS
{
    public interface IParcelable { }
}

namespace Android.Net
{
    public sealed partial class Uri : Android.OS.IParcelable
    {
        public static Uri FromFile(Java.IO.File file) => Parse("file://" + file.AbsolutePath);
    }
}

namespace Android.Provider
{
    public static partial class MediaStore
    {
        public const string IntentActionStillImageCamera = "android.media.action.STILL_IMAGE_CAMERA";
    }

    public static partial class AlarmClock
    {
        public const string ActionShowAlarms = "android.intent.action.SHOW_ALARMS";
    }
}
