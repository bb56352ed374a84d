using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using RalreNor.AndroidHelpers;
using RalreNor.Screens;
using RalreNor.Screens.Components;
using System;
using System.Collections.Generic;
using System.Globalization;


namespace RalreNor.Helpers
{
    /// <summary>
    /// Pokud uzivatel pouziva appku po dlouhou dobu a vsak ji jeste neohodnotil, zobrazi se mu dialog, ktery ho k ohodnoceni vyzve
    /// </summary>
    public static class UpdateRateHelper
    {
        const string COUNTER_KEY = "RateCounter_Count";
        const string COUNTER_STOP_KEY = "RateCounter_Stop";

        /// <summary>
        /// A persistent call counter. The dialog shows on the 10th call and again on the 20th
        /// unless the stop key is set. Past 20 nothing is written.
        /// </summary>
        public static void IncrementCounter()
        {
            if (Activity1.IS_RENDATEC || Activity1.IS_JALDARA || Activity1.IS_ORANGE)
                return;

            int newVal = 0;
            string oldVal = IsoStorage.Load(COUNTER_KEY);
            if (string.IsNullOrEmpty(oldVal))
                newVal = 1;
            else
                newVal = Convert.ToInt32(oldVal) + 1;

            // The stored value stays at 20, so neither threshold is reached again.
            if (newVal > 20)
                return;

            IsoStorage.Save(COUNTER_KEY, newVal.ToString(CultureInfo.InvariantCulture));

            if (newVal == 10)
                ShowRateMessageDialog();

            // Any dialog button or cancel sets the stop key. An answer at the 10th call therefore
            // suppresses the 20th.
            if (string.IsNullOrEmpty(IsoStorage.Load(COUNTER_STOP_KEY)) && newVal >= 20)
            {
                ShowRateMessageDialog();
                IsoStorage.Save(COUNTER_STOP_KEY, "true");
            }
        }

        private static void ShowRateMessageDialog()
        {
            // With no network the dialog is skipped and the count is not rolled back, so that
            // threshold passes silently.
            if (!AndroidPhoneUtils.IsNetworkAvailable() || Activity1.IS_RENDATEC || Activity1.IS_JALDARA || Activity1.IS_ORANGE)
                return;

            if (Screens.Container.anim.State == Animator.StateType.BigScreen && Screens.Container.SelectedBig.ID == Screens.Container.GetID(Screens.Container.Type.Camera))
            {
                //Counter vrat zpet, protoze uzivatel kamerou nebude moci videt zobrazeni
                int newVal = 0;
                // Undoes the increment. Example: 10 goes back to 9, so the next call reaches 10
                // again.
                string oldVal = IsoStorage.Load(COUNTER_KEY);
                if (string.IsNullOrEmpty(oldVal))
                    newVal = 1;
                else
                    newVal = Convert.ToInt32(oldVal) - 1;
                IsoStorage.Save(COUNTER_KEY, newVal.ToString(CultureInfo.InvariantCulture));
                return;
            }

            MessageObject m = new MessageObject("feedback", new List<string>(),
                "like", "report_bug",
                MessageObject.ButtonType.Blue, MessageObject.ButtonType.Gray, MessageObject.IconType.CheckboxOK);
            m.LeftButtonMethod = RateOnGPlayButtonPressed;
            m.RightButtonMethod = DislikeButtonPressed;
            m.ThirdButtonMethod = PostponeButtonPressed;
            // Cancelling counts as closing, so it also sets the stop key.
            m.DefaultCancelMethodHandler = PostponeButtonPressed;
            m.FontType = FontHelpers.FontHelper.Type.TinyHelperText;
            m.ButtonStyle = MessageObject.ButtonStyleType.ThreeBigButtons;
            m.ThirdLabel = Engine.Lang.Get("close");
            m.ThirdButtonType = MessageObject.ButtonType.Gray;
            m.ContentLines.Add(Engine.Lang.Get("rate_dialog"));
            Container.MsgBox.Show(m, true);
        }

        private static void RateOnGPlayButtonPressed()
        {
			AndroidPhoneUtils.RateAppOnMarketplace("RateDialog");
            IsoStorage.Save(COUNTER_STOP_KEY, "true");
        }

        private static void DislikeButtonPressed()
        {
            AndroidPhoneUtils.PressedDislike("RateDialog");
            IsoStorage.Save(COUNTER_STOP_KEY, "true");
        }

        private static void PostponeButtonPressed()
        {
            IsoStorage.Save(COUNTER_STOP_KEY, "true");
            AndroidPhoneUtils.TrackRateOnMarketplace("Dismissed_RateDialog");
        }
    }
}
