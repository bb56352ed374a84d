/*
 * Activates the current device against a licensing server on a background thread and reports the
 * outcome through delayed dialogs. ActivateDevice collects device info, attaches random hash data,
 * serializes the device as JSON, posts it, and checks the returned signature against that hash
 * data with RSAClass. The outcome starts one of three shared static timers. Their handlers run
 * about half a second later, show a message or raise ProductPurchaseCompleted, resume the game
 * loop and stop their own timer. In lazy mode failures stay silent, but a success still starts its
 * timer.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Timers;
using RalreNor.AndroidHelpers;
using RalreNor.Helpers;
using RalreNor.Screens;
using RalreNor.Screens.Components;
using Timer = System.Timers.Timer;

using Container = RalreNor.Screens.Container;
namespace RalreNor.Licence
{
    public class LicenceHelper
    {
        /// <summary>
        /// Each timer is created disabled with a 500 ms interval. Stop followed by Start restarts
        /// the delay, and each Elapsed handler stops its own timer, so it fires once per start.
        /// </summary>
        private static Timer timerError;
        private static Timer timerCantActivate;
        private static Timer timerSuccess;
        /// <summary>
        /// SuccessTimer_Elapsed invokes this directly after a verified activation, so it must be
        /// assigned before a success can arrive.
        /// </summary>
        public static VoidMethodHandler ProductPurchaseCompleted;

        static LicenceHelper()
        {
            timerError = new Timer(500) {Enabled = false};
            timerError.Elapsed += CannotConnectTimer_Elapsed;
            timerCantActivate = new Timer(500) { Enabled = false };
            timerCantActivate.Elapsed += CannotActivateTimer_Elapsed;
            timerSuccess = new Timer(500) { Enabled = false };
            timerSuccess.Elapsed += SuccessTimer_Elapsed;
        }

        /// <summary>
        /// Runs the lazy variant on a BackgroundWorker. Failure dialogs and the MsgBox.Hide calls
        /// are suppressed unless Activity1.IS_JALDARA forces lazy mode off.
        /// </summary>
        public static void LazyActivateDevice()
        {
            BackgroundWorker BW = new BackgroundWorker();
            BW.DoWork += (sender, e) => { ActivateDevice(true); };
            BW.RunWorkerAsync();
        }

        /// <summary>
        /// Does the same work with dialogs enabled. The caller gets control back at once, and the
        /// result arrives only through the timers.
        /// </summary>
        public static void ActivateDevice()
        {
            BackgroundWorker BW = new BackgroundWorker();
            BW.DoWork += (sender, e) => { ActivateDevice(false);};
            BW.RunWorkerAsync();
        }
        private static void ActivateDevice(bool lazyActivate)
        {
            string retString = null;
            Device device = AndroidPhoneUtils.ReturnDeviceInfoObject();
            AndroidPhoneUtils.GetSilverGoldInfo();
            
            // Without a network the method returns with no dialog and no timer, so MsgBox is not
            // hidden on this path.
            if (!AndroidPhoneUtils.IsNetworkAvailable()) return;

            try
            {
                byte[] randomBytes = new byte[4];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                    rng.GetBytes(randomBytes);
                // A random 32-bit value modulo 999999 gives 0 to 999998. For example, 1000000 %
                // 999999 = 1, which makes the data IMEI + "_registered_1".
                string hashNumberAsString = (BitConverter.ToUInt32(randomBytes, 0) % 999999).ToString(CultureInfo.InvariantCulture);
                string dataAsString = device.IMEI + "_registered_" + hashNumberAsString;

                ASCIIEncoding encoding = new ASCIIEncoding();
                // These bytes are serialized with the device and are also what VerifySignedHash
                // checks the server's signature against, so both must come from the same HashData.
                device.HashData = encoding.GetBytes(dataAsString);

                MemoryStream stream = new MemoryStream();
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(Device));
                serializer.WriteObject(stream, device);
                // Rewinds the stream so the reader reads the JSON just written from its start.
                stream.Position = 0;
                StreamReader sr = new StreamReader(stream);
                retString = sr.ReadToEnd();
            }
            catch (Exception e) { ExceptionLogger.LogException(e, false, true); }

            // A serialization failure has already been logged. Nothing is sent and no dialog is
            // shown.
            if (retString == null) return;

            try
            {
                string apiName = "null";
                string serverName = "https://licensing.example"; 
                // The IS_JALDARA check runs second, so if both flags are set it wins: its api name
                // and alternate server apply, and failures are always shown.
                if (Activity1.IS_RENDATEC)
                    apiName = "rendatec";
                if (Activity1.IS_JALDARA)
                {
                    apiName = "jaldara";
                    serverName = "https://backup-licensing.example";
                    lazyActivate = false;
                }
                // The device JSON is posted to /api/Licences/ActivateDevice, with the api name in
                // the apiID query parameter.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(serverName + "/api/Licences/ActivateDevice?apiID=" + apiName);
                webRequest.ContentType = "text/json";
                webRequest.Method = "POST";
                using (StreamWriter sw = new StreamWriter(webRequest.GetRequestStream()))
                {
                    sw.Write(retString);
                    sw.Flush();
                    sw.Close();
                }
                
                using (StreamReader responseReader = new StreamReader(((HttpWebResponse) webRequest.GetResponse()).GetResponseStream()))
                {
                    string result = responseReader.ReadToEnd();
                    // A null or empty reply, or an empty JSON string, falls through to the
                    // cannot-activate path.
                    if (!string.IsNullOrEmpty(result) && result != "\"\"")
                    {
                        byte[] res = ParseStringToBytes(result);
                        // Success needs a signature that verifies against HashData. A reply that
                        // parses but fails verification also goes to cannot-activate.
                        if (RSAClass.VerifySignedHash(device.HashData, res))
                        {
                            if (!lazyActivate)
                                Container.MsgBox.Hide();
                            timerSuccess.Stop();
                            timerSuccess.Start();
                            return;
                        }
                    }
                    if (!lazyActivate)
                    {
                        Container.MsgBox.Hide();
                        timerCantActivate.Stop();
                        timerCantActivate.Start();
                    }
                }
            }
            catch (Exception e) 
            { 
                ExceptionLogger.LogException(e, false, true);                
                // An HTTP 403 response counts as a refused activation and shows cannot-activate.
                // Any other exception, including a parse error from ParseStringToBytes, shows
                // cannot-connect.
                if (e is WebException && ((WebException)e).Response != null && ((HttpWebResponse)((WebException)e).Response).StatusCode == HttpStatusCode.Forbidden)
                {
                    if (!lazyActivate)
                    {
                        Container.MsgBox.Hide();
                        timerCantActivate.Stop();
                        timerCantActivate.Start();
                    }
                    return;
                }
                if (!lazyActivate)
                {
                    Container.MsgBox.Hide();
                    timerError.Stop();
                    timerError.Start();
                }
            }
        }

        /// <summary>
        /// Parses a reply such as "\"12,0,255\"": quotes are removed and each comma-separated
        /// decimal becomes one byte, giving {12, 0, 255}. A value above 255 or non-numeric text
        /// makes Convert.ToByte throw, which ActivateDevice handles as a connection error.
        /// </summary>
        private static byte[] ParseStringToBytes(string result)
        {
            result = result.Replace("\"", "");
            string[] list = result.Split(',');

            byte[] res = new byte[list.Length];
            for (int i = 0; i < list.Length; i++)
            {
                res[i] = Convert.ToByte(list[i]);
            }
            return res;
        }


        #region Timer Events
        /// <summary>
        /// writes fact that can't connect licence server
        /// </summary>
        private static void CannotConnectTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on the timer thread about 500 ms after the start. It shows a one-button warning
            // whose button and cancel both just hide the dialog.
            MessageObject msg = new MessageObject(
                 "",
                 new System.Collections.Generic.List<string>() { "licence_cannot_connect" },
                 "ok_big", "",
                 MessageObject.ButtonType.Blue, MessageObject.ButtonType.NoButton,
                 MessageObject.IconType.Warning)
            {
                LeftButtonMethod = MessageObject.DefaultHideDialogMethod,
                DefaultCancelMethodHandler = MessageObject.DefaultHideDialogMethod,
                FontType = Helpers.FontHelpers.FontHelper.Type.SmallItem,
                ButtonStyle = MessageObject.ButtonStyleType.OneBigButton
            };
            msg.Title = "RalreNor";
            Container.MsgBox.Show(msg, true);
            Engine.Game.ResumeGameLoop();
            timerError.Stop();
        }

        /// <summary>
        /// writes fact that can't activate licence
        /// </summary>
        private static void CannotActivateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            MessageObject msg = new MessageObject(
                 "",
                 new System.Collections.Generic.List<string>() { "licence_cannot_activate" },
                 "ok_big", "",
                 MessageObject.ButtonType.Blue, MessageObject.ButtonType.NoButton,
                 MessageObject.IconType.Warning)
            {
                LeftButtonMethod = MessageObject.DefaultHideDialogMethod,
                DefaultCancelMethodHandler = MessageObject.DefaultHideDialogMethod,
                FontType = Helpers.FontHelpers.FontHelper.Type.SmallItem,
                ButtonStyle = MessageObject.ButtonStyleType.OneBigButton
            };
            msg.Title = "RalreNor";
            Container.MsgBox.Show(msg, true);
            Engine.Game.ResumeGameLoop();
            timerCantActivate.Stop();
        }


        /// <summary>
        /// writes fact that licence is successfully activated
        /// </summary>
        static void SuccessTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A success shows no dialog. After the game loop resumes, the handler raises
            // ProductPurchaseCompleted once.
            Engine.Game.ResumeGameLoop();
            timerSuccess.Stop();
            ProductPurchaseCompleted();
        }
        #endregion

        public static void AddLicence()
        {

        }
    }
}
