/*
 * Holds one call-log entry with its number, contact, type, read flag and duration, and sorts
 * newest first by reversing the date comparison of Time.
 */
using System;

namespace RalreNor.DataLayer.ComparableItems
{
    public class Call : IDateSortableItem
    {
        public enum CallItemType
        {
            Missed = 0,
            Outgoing = 1,
            Incoming = 2,
            AllCalls = 3
        }

        public string ContactNumber;
        public Contact Contact;

        public string DisplayName;
        public long ContactID;
        public CallItemType Type;
        public bool IsRead;
        public TimeSpan Duration;
        public DateTime Time { get; set; }

        //Ordering from latest on top to the oldest
        public int CompareTo(IDateSortableItem other)
        {
            // Negating the comparison puts a later Time first, so a call at 10:00 sorts ahead of
            // one at 09:00.
            return -DateTime.Compare(Time, other.Time);
        }
    }
}
