/*
 * Keeps the permission groups the app needs, asks Android for the missing ones and starts the
 * Engine work that each granted group unlocks once Android answers through
 * OnRequestPermissionsResult. The request code tells the answers apart: INITIAL_REQUEST for the
 * intro set, a RequestID value for a single group. The result handler checks the real grant state
 * again instead of reading grantResults.
 */
using System.Linq;
using Android.Content.PM;
using Android.OS;

namespace RalreNor.AndroidHelpers
{
    /// <summary>
    /// Android 6+ runtime permissions: checks them, asks Android for them and, after a grant,
    /// resumes the work that waited for them (data loading, camera, dictation).
    /// </summary>
    public static class PermissionHelper
    {
        /// <summary>
        /// Each value is both the index of its row in permissions and the request code sent to
        /// Android (0 to 4). INITIAL_REQUEST (100) cannot collide with these.
        /// </summary>
        public enum RequestID { Contacts, SMS, Location, Camera, Microphone }

        /// <summary>Taken by the data loading started after a grant.</summary>
        public static readonly object ConcurrentLoadingLock = new object();

        // request code of the initial dialog (contacts, SMS and photos at once)
        private const int INITIAL_REQUEST = 100;
        /// <summary>
        /// Storage is asked only as part of the intro set and has no RequestID.
        /// </summary>
        private const string STORAGE = "android.permission.WRITE_EXTERNAL_STORAGE";

        // permissions of each RequestID
        private static readonly string[][] permissions =
        {
            new[] { "android.permission.READ_CONTACTS", "android.permission.WRITE_CONTACTS", "android.permission.READ_CALL_LOG" },
            new[] { "android.permission.READ_SMS", "android.permission.SEND_SMS", "android.permission.RECEIVE_SMS" },
            new[] { "android.permission.ACCESS_FINE_LOCATION" },
            new[] { "android.permission.CAMERA" },
            new[] { "android.permission.RECORD_AUDIO" },
        };

        private static string[] IntroPermissions
        {
            // Contacts, SMS and storage together: seven permissions.
            get { return permissions[(int)RequestID.Contacts].Concat(permissions[(int)RequestID.SMS]).Concat(new[] { STORAGE }).ToArray(); }
        }

        public static bool IsAndroid6AndNewer()
        {
            return Build.VERSION.SdkInt >= BuildVersionCodes.M;
        }

        public static bool HasPermission(RequestID id)
        {
            // A group counts as granted only when every one of its permissions is; e.g. contacts
            // without READ_CALL_LOG gives false.
            return permissions[(int)id].All(IsGranted);
        }

        public static bool HasAllIntroPermissions()
        {
            return IntroPermissions.All(IsGranted);
        }

        public static void ShowInitialPermissionsDialog()
        {
            RequestMissing(IntroPermissions, INITIAL_REQUEST);
        }

        public static void RequestContactsPermission()
        {
            RequestMissing(permissions[(int)RequestID.Contacts], (int)RequestID.Contacts);
        }

        public static void RequestSMSPermission()
        {
            RequestMissing(permissions[(int)RequestID.SMS], (int)RequestID.SMS);
        }

        // The camera screen asks on every visit: the answer (at once when already granted) starts the camera.
        public static void ShowCameraPermissionsDialog()
        {
            Microsoft.Xna.Framework.Game.Activity.RequestPermissions(permissions[(int)RequestID.Camera], (int)RequestID.Camera);
        }

        public static void ShowLocationPermissionsDialog()
        {
            // No branch of OnRequestPermissionsResult handles the location code, so this answer
            // starts nothing there.
            Microsoft.Xna.Framework.Game.Activity.RequestPermissions(permissions[(int)RequestID.Location], (int)RequestID.Location);
        }

        public static void ShowMicrophonePermissionsDialog()
        {
            Microsoft.Xna.Framework.Game.Activity.RequestPermissions(permissions[(int)RequestID.Microphone], (int)RequestID.Microphone);
        }

        /// <summary>
        /// Android's answer (forwarded by Activity1): starts what waited for the granted permissions.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] requested, Permission[] grantResults)
        {
            // Checking HasPermission instead of grantResults means a partly refused intro dialog
            // still starts each group that is complete.
            bool initial = requestCode == INITIAL_REQUEST;

            if ((initial || requestCode == (int)RequestID.Contacts) && HasPermission(RequestID.Contacts))
                Engine.Game.LazyInitialize_Contacts();
            if ((initial || requestCode == (int)RequestID.SMS) && HasPermission(RequestID.SMS))
                Engine.Game.LazyInitialize_SMS();
            // Storage is only started after the intro dialog.
            if (initial && IsGranted(STORAGE))
                Engine.Game.LazyInitialize_Storage();
            if (requestCode == (int)RequestID.Camera && HasPermission(RequestID.Camera))
                Engine.Game.StartCameraReading();
            if (requestCode == (int)RequestID.Microphone && HasPermission(RequestID.Microphone))
                Engine.Game.StartMicrophoneReading();
        }

        private static bool IsGranted(string permission)
        {
            // CheckSelfPermission exists from Android 6 on.
            return Microsoft.Xna.Framework.Game.Activity.CheckSelfPermission(permission) == Permission.Granted;
        }

        private static void RequestMissing(string[] wanted, int requestCode)
        {
            // Only missing permissions are asked. When none is missing no dialog opens, so no
            // answer arrives and OnRequestPermissionsResult starts nothing for this call.
            string[] missing = wanted.Where(p => !IsGranted(p)).ToArray();
            if (missing.Length > 0)
                Microsoft.Xna.Framework.Game.Activity.RequestPermissions(missing, requestCode);
        }
    }
}
