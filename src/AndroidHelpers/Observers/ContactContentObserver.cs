/*
 * A content observer with no Handler whose OnChange tells Container.ContAdapter, when one exists,
 * that contacts changed; the null check lets notifications arrive before the adapter is created.
 */
using Android.Database;
using Android.Net;

using RalreNor.Screens;
using RalreNor.Helpers;
using Android.Provider;

namespace RalreNor.AndroidHelpers.Observers
{
    public class ContactContentObserver : ContentObserver
    {
        public ContactContentObserver()
            : base(null)
        {
        }

        public override void OnChange(bool selfChange)
        {
            if (Container.ContAdapter != null)
                Container.ContAdapter.ContactWasUpdated();
            base.OnChange(selfChange); 
        }
    }
}
