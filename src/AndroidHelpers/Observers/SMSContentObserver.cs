/*
 * A content observer with no Handler whose OnChange tells Container.MsgAdapter, when one exists,
 * that messages changed; the null check lets notifications arrive before the adapter is created.
 */
using Android.Database;
using Android.Provider;
using Android.Net;
using Android.OS;

using RalreNor.Helpers;
using RalreNor.Screens;

namespace RalreNor.AndroidHelpers.Observers
{
    public class SMSContentObserver : ContentObserver
    {

        public SMSContentObserver()
            : base(null)
        {            
        }

        public override void OnChange(bool selfChange)
        {
            if (Container.MsgAdapter != null)
                Container.MsgAdapter.MessagesWereUpdated();
            base.OnChange(selfChange); 
        }
    }
}
