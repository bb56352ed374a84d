// Stand-in for Xamarin.Android's Java.IO and Java.Util bindings: the members RalreNor calls.
using System;

namespace Java.IO
{
    public partial class File : Java.Lang.Object
    {
        readonly string path;

        public File(string path) { this.path = path; }
        public File(File dir, string name) { path = System.IO.Path.Combine(dir.AbsolutePath, name); }

        /// <summary>
        /// GetFullPath also resolves . and .. segments, which Java's getAbsolutePath leaves in
        /// place.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(path);

        public bool Exists() => System.IO.File.Exists(path) || System.IO.Directory.Exists(path);

        public bool Delete()
        {
            if (System.IO.File.Exists(path)) { System.IO.File.Delete(path); return true; }
            // A non-empty directory makes Directory.Delete throw here, whereas Java's delete
            // returns false.
            if (System.IO.Directory.Exists(path)) { System.IO.Directory.Delete(path); return true; }
            return false;
        }

        public bool SetReadable(bool readable, bool ownerOnly)
        {
            if (!Exists() || OperatingSystem.IsWindows()) return false;
            var mode = System.IO.File.GetUnixFileMode(path);
            var bits = ownerOnly ? System.IO.UnixFileMode.UserRead
                : System.IO.UnixFileMode.UserRead | System.IO.UnixFileMode.GroupRead | System.IO.UnixFileMode.OtherRead;
            System.IO.File.SetUnixFileMode(path, readable ? mode | bits : mode & ~bits);
            return true;
        }

        public override string ToString() => path;
    }
}

namespace Java.Util
{
    public enum CalendarField { Millisecond = 14 }

    public partial class TimeZone : Java.Lang.Object
    {
        public static TimeZone Default => new TimeZone();
    }

    public partial class Locale : Java.Lang.Object
    {
        readonly System.Globalization.CultureInfo culture;
        Locale(System.Globalization.CultureInfo culture) { this.culture = culture; }

        /// <summary>The phone's locale: the device setting locale (default en-US).</summary>
        public static Locale Default => new Locale(System.Globalization.CultureInfo.GetCultureInfo(AndroidStandIn.Device.Setting("locale", "en-US")));

        public string ISO3Language => culture.ThreeLetterISOLanguageName;
    }

    /// <summary>A calendar in the local time zone, counted in milliseconds since 1970 (UTC).</summary>
    public partial class Calendar : Java.Lang.Object
    {
        DateTimeOffset time = DateTimeOffset.Now;

        /// <summary>
        /// The zone argument is ignored; the calendar always starts at the current local time.
        /// </summary>
        public static Calendar GetInstance(TimeZone zone) => new Calendar();

        public long TimeInMillis => time.ToUnixTimeMilliseconds();

        public void Set(CalendarField field, int value)
        {
            if (field == CalendarField.Millisecond)
                time = time.AddMilliseconds(value - time.Millisecond);
        }

        public void Add(CalendarField field, int amount)
        {
            if (field == CalendarField.Millisecond)
                time = time.AddMilliseconds(amount);
        }
    }
}
