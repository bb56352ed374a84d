using Android.Content;
using RalreNor.DataLayer;
using RalreNor.DataLayer.ComparableItems;

namespace RalreNor.Helpers
{
    /// <summary>
    /// Places phone calls through the phone's dialer (ACTION_CALL).
    /// </summary>
    public static class CallHelper
    {
        /// <summary>
        /// Calls the number; hidden or unknown numbers ("-1", "-2", "-3" in the call log) and empty ones cannot be called.
        /// </summary>
        /// <returns>true if the call was started</returns>
        public static bool StartCall(string number)
        {
            if (string.IsNullOrEmpty(number) || number.StartsWith("-"))
                return false;

            Intent callIntent = new Intent(Intent.ActionCall, Android.Net.Uri.Parse("tel:" + number));
            Microsoft.Xna.Framework.Game.Activity.StartActivity(callIntent);
            return true;
        }

        public static bool StartCall(Contact contact)
        {
            return StartCall(contact.Number);
        }

        public static bool StartCall(SMSMessage message)
        {
            return StartCall(message.ContactNumber);
        }

        /// <summary>
        /// Calls the contact, call or message a list item carries.
        /// </summary>
        public static bool StartCall(object tag)
        {
            if (tag is Contact)
                return StartCall((Contact)tag);
            if (tag is Call)
                return StartCall(((Call)tag).ContactNumber);
            if (tag is SMSMessage)
                return StartCall((SMSMessage)tag);
            return StartCall(tag as string);
        }
    }
}
