using System;

namespace RalreNor.DataLayer.ComparableItems
{
    public interface IDateSortableItem
    {
        DateTime Time { get; set; }
    }
}
