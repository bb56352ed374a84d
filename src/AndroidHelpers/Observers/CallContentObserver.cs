/*
 * A content observer with no Handler whose OnChange tells Container.CallAdapter, when one exists,
 * that call data changed; the null check lets notifications arrive before the adapter is created.
 */
using Android.Database;
using Android.Net;

using RalreNor.Screens;

namespace RalreNor.AndroidHelpers.Observers
{
    public class CallContentObserver : ContentObserver
    {
        public CallContentObserver()
            : base(null)
        {
        }
          

        public override void OnChange(bool selfChange)
        {
            if (Container.CallAdapter != null)
                Container.CallAdapter.CallsWereUpdated();
            base.OnChange(selfChange); 
        }
    }
}
