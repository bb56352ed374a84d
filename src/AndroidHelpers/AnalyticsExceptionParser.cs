/*
 * Declares a class whose only member is an empty constructor, so it holds no state.
 */
using Android.Gms.Analytics;
using Android.App;
using Java.Util;
using Java.IO;
using RalreNor;

namespace RalreNor.AndroidHelpers
{
    public class AnalyticsExceptionParser
    {
        public AnalyticsExceptionParser()
        {
            
        }
    }
}
