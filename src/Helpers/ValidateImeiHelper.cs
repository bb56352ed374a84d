/*
 * Checks the device IMEI and returns silently if its first eight digits are in a fixed prefix list
 * or it equals one listed value. Otherwise it shows a warning box whose only button and whose
 * cancel action both kill the app's process.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using RalreNor.AndroidHelpers;
using RalreNor.Screens;
using RalreNor.Screens.Components;
using System;
using System.Collections.Generic;
using System.Linq;


namespace RalreNor.Helpers
{
    /// <summary>
    /// Undocumented feature - pokud se appka naloadi na jine zarizeni, ktere nema imei zacinajici na spravne prefixes (viz supported prefixes) tak se ukonci
    /// </summary>
    public static class ValidateImeiHelper
    {
        static string[] supportedPrefixes = new string[] { "35412210", "35766809", "35982707", "35266510", "35266610", "35378805" };

        public static void ValidateImei()
        {
            // Any exception while reading the IMEI is swallowed and leads to the warning, the same
            // as an unknown device.
            try
            {
                string imei;

                TelephonyManager tm = (TelephonyManager)Android.App.Application.Context.GetSystemService(Context.TelephonyService);
                // API level 26 and up reads Imei, and older levels read DeviceId.
                if ((int)Build.VERSION.SdkInt >= 26)
                    imei = tm.Imei;
                else
                    imei = tm.DeviceId;

                // Null, empty or values shorter than eight characters skip both checks and fall
                // through to the warning.
                if (!string.IsNullOrEmpty(imei) && imei.Length >= 8)
                {
                    string imeiPrefix = imei.Substring(0, 8);
                    if (supportedPrefixes.Contains(imeiPrefix))
                        return;

                    if (imei == "355003090726824") //glass
                        return;
                }
            }
            catch { }
        
            List<string> lines = new List<string>();
            lines.Add("notsupported");
            MessageObject m = new MessageObject("", lines, "close", "", MessageObject.ButtonType.Red, MessageObject.ButtonType.Gray, MessageObject.IconType.Warning);
            m.LeftButtonMethod = ExitAppMethod;
            m.DefaultCancelMethodHandler = ExitAppMethod;
            m.ButtonStyle = MessageObject.ButtonStyleType.OneBigButton;
            m.LeftButtonType = MessageObject.ButtonType.Red;
            m.Title = "RalreNor";

            Container.MsgBox.Show(m, true);
        }

        private static void ExitAppMethod()
        {
            // Ends the process at once, without the normal activity shutdown.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }
    }
}
