/*
 * Holds one Analytics tracker in a lazily created shared instance and sends events and exceptions
 * through it.
 */
using Android.App;
using Android.Gms.Analytics;

namespace RalreNor.AndroidHelpers.Services
{
    /// <summary>
    /// Google Analytics: the app's events and exceptions, sent through one tracker.
    /// </summary>
    public class GAService
    {
        private const string TRACKING_ID = "UA-00000000-1";

        private static GAService instance;
        private Tracker tracker;

        public static GAService GetGASInstance()
        {
            if (instance == null)
                instance = new GAService();
            return instance;
        }

        /// <summary>
        /// Must run before either Track_ method, because until then tracker is null.
        /// </summary>
        public void Initialize(Activity activity)
        {
            tracker = GoogleAnalytics.GetInstance(activity).NewTracker(TRACKING_ID);
        }

        public void Track_App_Event(string category, string action, string label)
        {
            // Category, action and label in that order; e.g. AndroidPhoneUtils sends "rating", the
            // action label and the edition text.
            tracker.Send(new HitBuilders.EventBuilder().SetCategory(category).SetAction(action).SetLabel(label).Build());
        }

        public void Track_App_Exception(string description, bool fatal)
        {
            tracker.Send(new HitBuilders.ExceptionBuilder().SetDescription(description).SetFatal(fatal).Build());
        }
    }
}
