/*
 * Contract for items that carry a settable DateTime and compare against other items of the same
 * interface.
 */
using System;

namespace RalreNor.DataLayer.ComparableItems
{
    public interface IDateSortableItem : IComparable<IDateSortableItem>
    {
        DateTime Time { get; set; }
    }
}
