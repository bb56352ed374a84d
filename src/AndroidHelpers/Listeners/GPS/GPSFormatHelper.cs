using System;
using System.Linq;
using System.Text;

namespace RalreNor.AndroidHelpers.Listeners.GPS
{
    public delegate void LocationMethodHandler(Android.Locations.Location loc);

    public static class GPSFormatHelper
    {
        /// <summary>
        /// Shared buffer, so concurrent calls to Convert would mix their output.
        /// </summary>
        static StringBuilder sb = new StringBuilder(20);

        public static string LatitudeRef(double latitude)
        {
            if (latitude < 0) // should return S if the value is below zero
                return "S";
            return "N"; // otherwise return N, on zero included (tested)
        }
        public static string LongitudeRef(double longitude)
        {
            if (longitude < 0) // should return W if the value is below zero
                return "W";
            return "E"; // otherwise return E, on zero included (tested)
        }
        /// <summary>
        /// The sign is dropped; the hemisphere comes from LatitudeRef or LongitudeRef. Example:
        /// 12.5 gives "12/1,30/1,0/1000,", with seconds in thousandths.
        /// </summary>
        public static string Convert(double latitude)
        {
            latitude = System.Math.Abs(latitude);
            int degrees = (int)latitude;
            latitude *= 60;
            latitude -= (degrees * 60.0);
            int minutes = (int)latitude;
            latitude *= 60;
            latitude -= (minutes * 60.0);
            int seconds = (int)(latitude * 1000.0);

            sb.Clear();
            sb.Append(degrees);
            sb.Append("/1,");
            sb.Append(minutes);
            sb.Append("/1,");
            sb.Append(seconds);
            sb.Append("/1000,");
            return sb.ToString();
        }
    }
}
