// Stand-in for Google Play services' Android.Gms.Analytics (Xamarin binding): a tracker whose hits, built with
// HitBuilders, are only written to the device log; nothing is sent anywhere.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using AndroidStandIn;

namespace Android.Gms.Analytics
{
    public partial class GoogleAnalytics : Java.Lang.Object
    {
        /// <summary>
        /// Returns a new instance on each call, whereas the real GetInstance gives one shared
        /// singleton.
        /// </summary>
        public static GoogleAnalytics GetInstance(Context context) => new GoogleAnalytics();

        public Tracker NewTracker(string trackingId) => new Tracker(trackingId);
    }

    public partial class Tracker : Java.Lang.Object
    {
        readonly string trackingId;
        internal Tracker(string trackingId) { this.trackingId = trackingId; }

        public void Send(IDictionary<string, string> hit) =>
            Device.Log("analytics", trackingId + " " + string.Join(", ", hit.Select(p => p.Key + "=" + p.Value)));
    }

    public static partial class HitBuilders
    {
        public partial class HitBuilder<T> : Java.Lang.Object where T : HitBuilder<T>
        {
            readonly Dictionary<string, string> hit = new Dictionary<string, string>();
            protected T Set(string name, string value) { hit[name] = value; return (T)this; }
            public IDictionary<string, string> Build() => new Dictionary<string, string>(hit);
        }

        public partial class EventBuilder : HitBuilder<EventBuilder>
        {
            /// <summary>
            /// Keys here are plain words, not the &amp;-prefixed parameter names the real builders
            /// put in the map.
            /// </summary>
            public EventBuilder() { Set("type", "event"); }
            public EventBuilder SetCategory(string category) => Set("category", category);
            public EventBuilder SetAction(string action) => Set("action", action);
            public EventBuilder SetLabel(string label) => Set("label", label);
        }

        public partial class ExceptionBuilder : HitBuilder<ExceptionBuilder>
        {
            public ExceptionBuilder() { Set("type", "exception"); }
            public ExceptionBuilder SetDescription(string description) => Set("description", description);
            public ExceptionBuilder SetFatal(bool fatal) => Set("fatal", fatal ? "1" : "0");
        }
    }
}
