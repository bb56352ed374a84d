// Stand-in for Xamarin.Android's Android.Media, Android.Speech(.Tts) and Android.Telephony: sound,
// speech and the phone radio as RalreNor calls them. What a person would hear is written to the device log;
// the radio's state comes from device settings (sim=absent, signal=0..4, imei=...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using AndroidStandIn;

namespace Android.Media
{
    public enum Stream { VoiceCall = 0, System = 1, Ring = 2, Music = 3, Alarm = 4, Notification = 5 }

    [Flags]
    public enum VolumeNotificationFlags { ShowUi = 1, PlaySound = 4 }

    public partial class AudioManager : Java.Lang.Object
    {
        readonly Dictionary<Stream, int> volumes = new Dictionary<Stream, int>();

        /// <summary>
        /// Every stream reports a maximum of 15 here; on Android the maximum differs by stream and
        /// device.
        /// </summary>
        public int GetStreamMaxVolume(Stream stream) => 15;

        public int GetStreamVolume(Stream stream) => volumes.TryGetValue(stream, out var v) ? v : 10;

        /// <summary>
        /// The flags are ignored, so ShowUi brings up no volume panel and PlaySound plays no sound,
        /// unlike Android.
        /// </summary>
        public void SetStreamVolume(Stream stream, int index, VolumeNotificationFlags flags)
        {
            volumes[stream] = index;
            Device.Log("audio", stream + " volume " + index);
        }
    }

    public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4 }

    public static partial class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/" + type.ToString().ToLowerInvariant());
    }

    /// <summary>Plays a sound: the device log says what is playing, and on which stream.</summary>
    public partial class MediaPlayer : Java.Lang.Object
    {
        Android.Net.Uri source;
        Stream stream = Stream.Music;
        bool playing;

        public bool Looping { get; set; }
        public bool IsPlaying => playing;

        public void SetDataSource(Context context, Android.Net.Uri uri) => source = uri;
        public void SetAudioStreamType(Stream streamType) => stream = streamType;
        /// <summary>
        /// Volume is ignored in this stub; Android scales the player's output by these values.
        /// </summary>
        public void SetVolume(float left, float right) { }
        public void Prepare() { if (source == null) throw new Java.Lang.Throwable("no data source"); }
        public void Start() { playing = true; Device.Log("sound", "playing " + source + " on " + stream + (Looping ? " (looping)" : "")); }
        public void Stop() { if (playing) Device.Log("sound", "stopped " + source); playing = false; }
        public void Release() => playing = false;
    }

    /// <summary>Short sounds loaded from the app's raw resources (Resources/raw/&lt;name&gt;.wav).</summary>
    public partial class SoundPool : Java.Lang.Object
    {
        readonly List<string> sounds = new List<string>();

        public SoundPool(int maxStreams, Stream streamType, int srcQuality) { }

        public int Load(Context context, int resId, int priority)
        {
            sounds.Add(ResourceIds.NameOf(resId).Name ?? resId.ToString(CultureInfo.InvariantCulture));
            return sounds.Count;
        }

        public int Play(int soundId, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            if (soundId < 1 || soundId > sounds.Count) return 0;
            Device.Log("sound", "key sound " + sounds[soundId - 1]);
            // The sound ID is returned as the stream ID, and volume, loop and rate are ignored;
            // Android gives each play its own non-zero stream ID.
            return soundId;
        }

        public void Release() => sounds.Clear();
    }

    public enum Orientation { Undefined = 0, Normal = 1, Rotate180 = 3, Rotate90 = 6, Rotate270 = 8 }

    /// <summary>Reads the EXIF orientation tag of a JPEG file.</summary>
    public partial class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        readonly string path;

        public ExifInterface(string filename) { path = filename; }

        public int GetAttributeInt(string tag, int defaultValue)
        {
            // Any tag but Orientation gives the default here, even when the file carries it,
            // unlike Android, which reads every EXIF tag.
            if (tag != TagOrientation) return defaultValue;
            using var codec = SkiaSharp.SKCodec.Create(path);
            if (codec == null) return defaultValue;
            // Mirrored origins give the default here, whereas Android returns the tag's own value
            // 2, 4, 5 or 7 for them.
            return codec.EncodedOrigin switch
            {
                SkiaSharp.SKEncodedOrigin.TopLeft => (int)Orientation.Normal,
                SkiaSharp.SKEncodedOrigin.BottomRight => (int)Orientation.Rotate180,
                SkiaSharp.SKEncodedOrigin.RightTop => (int)Orientation.Rotate90,
                SkiaSharp.SKEncodedOrigin.LeftBottom => (int)Orientation.Rotate270,
                _ => defaultValue,
            };
        }
    }
}

namespace Android.Speech
{
    public enum SpeechRecognizerError { NetworkTimeout = 1, Network = 2, Audio = 3, Server = 4, Client = 5, SpeechTimeout = 6, NoMatch = 7, RecognizerBusy = 8, InsufficientPermissions = 9 }

    public interface IRecognitionListener
    {
        void OnBeginningOfSpeech();
        void OnBufferReceived(byte[] buffer);
        void OnEndOfSpeech();
        void OnError(SpeechRecognizerError error);
        void OnEvent(int eventType, Android.OS.Bundle @params);
        void OnPartialResults(Android.OS.Bundle partialResults);
        void OnReadyForSpeech(Android.OS.Bundle @params);
        void OnResults(Android.OS.Bundle results);
        void OnRmsChanged(float rmsdB);
    }

    /// <summary>Speech recognition. No microphone here: what the user "says" is typed into the host
    /// (command: say &lt;words&gt;) and delivered as a result.</summary>
    public partial class SpeechRecognizer : Java.Lang.Object
    {
        public const string ResultsRecognition = "results_recognition";

        static SpeechRecognizer listening;
        IRecognitionListener listener;

        public static bool IsRecognitionAvailable(Context context) => true;
        public static SpeechRecognizer CreateSpeechRecognizer(Context context) => new SpeechRecognizer();

        public void SetRecognitionListener(IRecognitionListener l) => listener = l;

        public void StartListening(Intent recognizerIntent)
        {
            listening = this;
            Device.Log("speech", "listening");
            UiThread.PostLater(() => listener?.OnReadyForSpeech(new Android.OS.Bundle()));
        }

        public void StopListening() { if (listening == this) listening = null; Device.Log("speech", "stopped"); }
        public void Cancel() => StopListening();
        public void Destroy() => StopListening();

        /// <summary>The host's "say" command: the words reach the listening recognizer as its result.</summary>
        public static bool Hear(string words)
        {
            var r = listening;
            if (r?.listener == null) return false;
            var b = new Android.OS.Bundle();
            b.PutStringArrayList(ResultsRecognition, new List<string> { words });
            UiThread.Post(() => { r.listener.OnBeginningOfSpeech(); r.listener.OnEndOfSpeech(); r.listener.OnResults(b); });
            return true;
        }
    }
}

namespace Android.Speech.Tts
{
    public enum OperationResult { Success = 0, Error = -1 }
    public enum QueueMode { Flush = 0, Add = 1 }

    /// <summary>Text to speech: what would be spoken is written to the device log.</summary>
    public partial class TextToSpeech : Java.Lang.Object
    {
        public interface IOnInitListener
        {
            void OnInit(OperationResult status);
        }

        public TextToSpeech(Context context, IOnInitListener listener)
        {
            UiThread.PostLater(() => listener?.OnInit(OperationResult.Success));
        }

        public OperationResult Speak(string text, QueueMode queueMode, IDictionary<string, string> @params)
        {
            Device.Log("speech", "says: " + text);
            return OperationResult.Success;
        }

        public OperationResult Stop() => OperationResult.Success;
    }
}

namespace Android.Telephony
{
    public enum SimState { Unknown = 0, Absent = 1, Ready = 5 }

    public enum NetworkType { Unknown = 0, Gprs = 1, Edge = 2, Umts = 3, Hspa = 10, Lte = 13 }

    public enum SmsResultError { GenericFailure = 1, RadioOff = 2, NullPdu = 3, NoService = 4 }

    [Flags]
    public enum PhoneStateListenerFlags { None = 0, SignalStrengths = 256 }

    public partial class SignalStrength : Java.Lang.Object
    {
        public bool IsGsm { get; set; } = true;
        public int GsmSignalStrength { get; set; } = 99;
        public int Level { get; set; }
        public int CdmaDbm { get; set; }
        public int CdmaEcio { get; set; }
        public int EvdoSnr { get; set; }
    }

    public partial class PhoneStateListener : Java.Lang.Object
    {
        public virtual void OnSignalStrengthsChanged(SignalStrength signalStrength) { }
    }

    public partial class TelephonyManager : Java.Lang.Object
    {
        public string DeviceId => Device.Setting("imei", null);
        public string Imei => Device.Setting("imei", null);
        public SimState SimState => Device.Setting("sim", "ready") == "absent" ? SimState.Absent : SimState.Ready;
        /// <summary>
        /// Always LTE in this stub; Android reports the type of the network in use.
        /// </summary>
        public NetworkType NetworkType => NetworkType.Lte;

        /// <summary>Registers for signal reports; the current strength (device setting signal=0..4) is reported at once.</summary>
        public void Listen(PhoneStateListener listener, PhoneStateListenerFlags events)
        {
            if (listener == null || !events.HasFlag(PhoneStateListenerFlags.SignalStrengths)) return;
            int level = int.Parse(Device.Setting("signal", "4"), CultureInfo.InvariantCulture);
            // GsmSignalStrength is always 0 whatever the level; on Android it is an ASU value from
            // 0 to 31 that rises with the signal, or 99 when unknown.
            UiThread.PostLater(() => listener.OnSignalStrengthsChanged(new SignalStrength { GsmSignalStrength = 0, Level = level }));
        }
    }

    public static partial class PhoneNumberUtils
    {
        /// <summary>Same number when the last 7 digits match (Android's loose comparison), ignoring formatting.</summary>
        public static bool Compare(string a, string b)
        {
            if (a == null || b == null) return a == b;
            string da = new string(a.Where(char.IsDigit).ToArray()), db = new string(b.Where(char.IsDigit).ToArray());
            if (da.Length == 0 || db.Length == 0) return a == b;
            int n = Math.Min(7, Math.Min(da.Length, db.Length));
            return da.Substring(da.Length - n) == db.Substring(db.Length - n);
        }
    }

    /// <summary>A received SMS: the stand-in's PDU is UTF-8 text "address\nbody".</summary>
    public partial class SmsMessage : Java.Lang.Object
    {
        SmsMessage(string address, string body) { OriginatingAddress = address; MessageBody = body; }

        public string OriginatingAddress { get; }
        public string MessageBody { get; }
        public string DisplayMessageBody => MessageBody;

        public static byte[] CreatePdu(string address, string body) => Encoding.UTF8.GetBytes(address + "\n" + body);

        public static SmsMessage CreateFromPdu(byte[] pdu)
        {
            string s = Encoding.UTF8.GetString(pdu);
            int nl = s.IndexOf('\n');
            return nl < 0 ? new SmsMessage(s, "") : new SmsMessage(s.Substring(0, nl), s.Substring(nl + 1));
        }

        /// <summary>{ parts, code units used, code units remaining, encoding } for GSM 7-bit (160/153 per part)
        /// or UCS-2 (70/67) when a character is outside the GSM alphabet.</summary>
        public static int[] CalculateLength(string text, bool use7bitOnly)
        {
            bool ucs2 = !use7bitOnly && text.Any(c => c > 0x7E && "£¥èéùìòÇØøÅåÄÖÑÜ§äöñüà".IndexOf(c) < 0);
            int single = ucs2 ? 70 : 160, multi = ucs2 ? 67 : 153;
            // Each character counts as one unit here; Android counts characters of the GSM
            // extension table, such as '{' or '[', as two septets.
            int len = text.Length;
            int parts = len <= single ? 1 : (len + multi - 1) / multi;
            int remaining = (parts == 1 ? single : parts * multi) - len;
            return new[] { parts, len, remaining, ucs2 ? 3 : 1 };
        }
    }

    /// <summary>Sends SMS: the message is logged as sent by the radio, and the sent (and delivered) pending
    /// intents fire with Ok, unless the device setting sms_result names an SmsResultError.</summary>
    public partial class SmsManager : Java.Lang.Object
    {
        public static SmsManager Default { get; } = new SmsManager();

        public IList<string> DivideMessage(string text)
        {
            var info = SmsMessage.CalculateLength(text ?? "", false);
            int size = info[0] == 1 ? text.Length : (info[3] == 3 ? 67 : 153);
            var parts = new List<string>();
            for (int i = 0; i < (text ?? "").Length; i += Math.Max(1, size)) parts.Add(text.Substring(i, Math.Min(size, text.Length - i)));
            if (parts.Count == 0) parts.Add("");
            return parts;
        }

        public void SendTextMessage(string destination, string scAddress, string text, PendingIntent sentIntent, PendingIntent deliveryIntent) =>
            SendMultipartTextMessage(destination, scAddress, new List<string> { text }, sentIntent == null ? null : new List<PendingIntent> { sentIntent },
                deliveryIntent == null ? null : new List<PendingIntent> { deliveryIntent });

        public void SendMultipartTextMessage(string destination, string scAddress, IList<string> parts, IList<PendingIntent> sentIntents, IList<PendingIntent> deliveryIntents)
        {
            string error = Device.Setting("sms_result", "");
            Device.Log("sms", "to " + destination + (error.Length > 0 ? " failed (" + error + ")" : " sent") + ": " + string.Concat(parts));
            var result = Enum.TryParse<SmsResultError>(error, true, out var e) ? (Result)(int)e : Result.Ok;
            foreach (var pi in sentIntents ?? new List<PendingIntent>()) pi?.Send(result);
            // Delivery intents fire at once with Ok here; on Android they fire only when the
            // recipient's delivery report arrives.
            if (result == Result.Ok)
                foreach (var pi in deliveryIntents ?? new List<PendingIntent>()) pi?.Send(Result.Ok);
        }
    }
}
