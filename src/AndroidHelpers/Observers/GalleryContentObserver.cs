/*
 * A content observer with no Handler whose OnChange tells Container.GalAdapter, when one exists,
 * that the gallery changed; the null check lets notifications arrive before the adapter is
 * created.
 */
using Android.Database;
using Android.Provider;

using RalreNor.Screens;

namespace RalreNor.AndroidHelpers.Observers
{
    public class GalleryContentObserver : ContentObserver
    {
        public GalleryContentObserver()
            : base(null)
        {
        }

        public override void OnChange(bool selfChange)
        {
            if (Container.GalAdapter != null)
                Container.GalAdapter.GalleryWasUpdated();
            base.OnChange(selfChange); 
        }
    }
}
