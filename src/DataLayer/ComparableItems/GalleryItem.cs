/*
 * Holds one gallery image's URI, name and thumbnail ID, plus a Time used to sort items newest
 * first.
 */
using System;
using RalreNor.Helpers;

namespace RalreNor.DataLayer.ComparableItems
{
    /// <summary>
    /// Class for holding a single gallery item
    /// </summary>
    public class GalleryItem : IDateSortableItem
    {
        public string ImageURI, Name, ThumbnailID;
        public DateTime Time { get; set; }

        public GalleryItem() { }

        public GalleryItem(string imageUri, string name, string imageID)
		{
			ImageURI = imageUri;
			Name = name;
		    // The imageID argument is stored as ThumbnailID, and Time keeps its default until a
		    // caller sets it.
		    ThumbnailID = imageID;          
		}

        public int CompareTo(IDateSortableItem other)
        {
            return -DateTime.Compare(Time, other.Time);
        }
    }
}
