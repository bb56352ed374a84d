// The Android stand-in's machinery for the host program (not an Android API): ending a run inside a test process.
namespace AndroidStandIn
{
    public static partial class UiThread
    {
        /// <summary>Forgets the UI thread once the host has stopped: posted actions run at once again.</summary>
        public static void Unbind() => thread = null;
    }
}
