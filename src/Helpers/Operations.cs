/*
 * Formatting and lookup helpers: a clock derived from UTC, localized date, time, count and
 * duration strings, and phone number comparison and cleanup. They also cover Unix time conversion,
 * history date labels, a large toast, animation and hover alpha values, letter lists,
 * accent-insensitive search filtering, and wrapping of localized helper text through
 * MessageParser. Most strings come from Engine.Lang; when GetSystemUICulture reports Czech, plural
 * forms are chosen inline as one, two to four, or anything else, zero included. GetCorrectNow
 * serves as the current time for the date methods; GetDateLabel instead takes now and today from
 * the caller.
 */
using Android.Telephony;
using RalreNor.AndroidHelpers;
using RalreNor.Screens.Components.Keyboards;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace RalreNor.Helpers
{
    public static class Operations
    {
        /// <summary>
        /// Converts the current UTC time into the zone found by the local zone's own id, so local
        /// wall-clock time is computed from UtcNow.
        /// </summary>
        public static DateTime GetCorrectNow()
        {
            return TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.Utc, TimeZoneInfo.FindSystemTimeZoneById(TimeZoneInfo.Local.Id));
        }

        /// <summary>
        /// Midnight at the start of the GetCorrectNow date; the yesterday checks subtract dates
        /// from it.
        /// </summary>
        public static DateTime GetCorrectToday()
        {
            var now = GetCorrectNow();
            return new DateTime(now.Year, now.Month, now.Day);
        }

        /// <summary>
        /// Extension method. It shows "today" or "yesterday" with the short time ("t") when d falls
        /// on the current date or exactly one calendar day earlier, and otherwise the culture's
        /// short date and time ("g"). Example: d of yesterday at 23:50 gives the yesterday word and
        /// 23:50 in culture format. With showTodayYesterday false, and for future dates other than
        /// today, the "g" form is used.
        /// </summary>
        public static string FormatDateTime(this DateTime d, bool showTodayYesterday = true)
        {
            var now = GetCorrectNow();
            if (showTodayYesterday)
            {
                if (now.Day == d.Day && now.Month == d.Month && now.Year == d.Year)
                {
                    return Engine.Lang.Get("today") + " " + d.ToString("t");
                }
                else if (GetCorrectToday() - d.Date ==  TimeSpan.FromDays(1))
                {
                    return Engine.Lang.Get("yesterday") + " " + d.ToString("t");
                }
            }
            return d.ToString("g");
        }

        /// <summary>
        /// Same rules as FormatDateTime, but the fallback is the short date alone ("d"), while the
        /// today and yesterday forms still carry the time.
        /// </summary>
        public static string FormatDate(this DateTime d, bool showTodayYesterday = true)
        {
            var now = GetCorrectNow();
            if (showTodayYesterday)
            {
                if (now.Day == d.Day && now.Month == d.Month && now.Year == d.Year)
                {
                    return String.Format("{0} {1}", Engine.Lang.Get("today"), d.ToString("t"));
                }
                else if (GetCorrectToday() - d.Date == TimeSpan.FromDays(1))
                {
                    return String.Format("{0} {1}", Engine.Lang.Get("yesterday"), d.ToString("t"));
                }
            }
            return d.ToString("d");
        }

        /// <summary>
        /// Shows whole minutes and two-digit seconds: 125 seconds give TotalMinutes 2.08, floored
        /// to 2, and Seconds 5, padded to "05", so "2:05" plus the localized minute word. Minutes
        /// are not capped at 59, so 75 minutes give "75:00".
        /// </summary>
        public static string FormatMinutes(this TimeSpan t)
        {
            string minuteString = Engine.Lang.Get("min");
            string sub = t.Seconds.ToString(CultureInfo.InvariantCulture);
            if (sub.Length == 1)
            {
                sub = "0" + sub;
            }
            // An exact zero drops the seconds and shows only 0 and the minute word.
            if (t == TimeSpan.Zero)
            {
                return "0" + " " + minuteString;
            }
            return Math.Floor(t.TotalMinutes) + ":" + sub + " " + minuteString;
        }

        /// <summary>
        /// Pads only the minute: minute 5 and hour 9 give "9:05".
        /// </summary>
        public static string FormatClockString(int minute, int hour)
        {
            string sMinute = minute.ToString(CultureInfo.InvariantCulture);
            if (sMinute.Length == 1)
            {
                sMinute = "0" + sMinute;
            }

            return hour + ":" + sMinute;
        }

        /// <summary>
        /// Builds the localized "show" word, the count, then a noun. In Czech the noun is hardcoded
        /// with one form for 1, one for 2 to 4 and a third for everything else, so 0 and 5 share a
        /// form. Other languages use the singular key only for exactly 1.
        /// </summary>
        public static string FormatMessageCount(int count)
        {
            string toReturn = Engine.Lang.Get("show") + " " + count + " ";
            if (Engine.Lang.GetSystemUICulture() == LanguageHelper.LanguageName.Czech)
            {
                if (count == 1)
                {
                    toReturn += "další zprávu";
                }
                else if ((count == 2 || count == 3) || count == 4)
                {
                    toReturn += "další zprávy";
                }
                else
                {
                    toReturn += "dalších zpráv";
                }
            }
            else if (count == 1)
            {
                toReturn += Engine.Lang.Get("other_message");
            }
            else
            {
                toReturn += Engine.Lang.Get("other_messages");
            }
            return toReturn;
        }

        /// <summary>
        /// Extension on int that follows FormatMessageCount's pattern with call nouns.
        /// </summary>
        public static string FormatCallCount(this int count)
        {
            string toReturn = Engine.Lang.Get("show") + " " + count + " ";
            if (Engine.Lang.GetSystemUICulture() == LanguageHelper.LanguageName.Czech)
            {
                if (count == 1)
                {
                    toReturn += "další hovor";
                }
                else if ((count == 2 || count == 3) || count == 4)
                {
                    toReturn += "další hovory";
                }
                else
                {
                    toReturn += "dalších hovorů";
                }
            }
            else if (count == 1)
            {
                toReturn += Engine.Lang.Get("other_call");
            }
            else
            {
                toReturn += Engine.Lang.Get("other_calls");
            }
            return toReturn;
        }

        /// <summary>
        /// Truncates toward zero first, so 2.9 days count as 2. Czech adds the day word and a
        /// period, chosen by the 1, 2 to 4, other rule, so 3.7 gives "3 dny."; other languages get
        /// only the number.
        /// </summary>
        public static string FormatRemainingDays(double remainingDays)
        {
            int rdays = (int)remainingDays;
            string RemainingDays = "";
            if (Engine.Lang.GetSystemUICulture() == LanguageHelper.LanguageName.Czech)
            {
                if (rdays == 1)
                {
                    RemainingDays += "1 den.";
                }
                else if ((rdays == 2 || rdays == 3) || rdays == 4)
                {
                    RemainingDays += rdays + " dny.";
                }
                else
                {
                    RemainingDays += rdays + " dní.";
                }
            }
            else if (rdays == 1)
            {
                RemainingDays += rdays;
            }
            else
            {
                RemainingDays += rdays;
            }
            return RemainingDays;
        }

        //Parses alarm values and returns TTS form (hrs is wrongly read by TTS)
        public static string ConvertClockForTTS(string sClock)
        {
            // A string without a colon is returned as given.
            if (!sClock.Contains(":"))
            {
                return sClock;
            }
            else
            {
                // Splits at the first colon and parses both parts as integers, which drops leading
                // zeros: "07:05" becomes "7 5". A part that is not an integer makes
                // Convert.ToInt32 throw, and nothing here catches it.
                string sHour = sClock.Substring(0, sClock.IndexOf(":", StringComparison.Ordinal));
                string sMinute = sClock.Substring(sClock.IndexOf(":", StringComparison.Ordinal) + 1);
                return Convert.ToInt32(sHour) + " " + Convert.ToInt32(sMinute);
            }
        }

        /// <summary>
        /// Czech builds "day. month" with the name from GetCzechMonthName, so 5 May gives "5.
        /// května"; other cultures use their month-day pattern "M".
        /// </summary>
        public static string GetDate()
        {
            var now = GetCorrectNow();
            if (Engine.Lang.GetSystemUICulture() == LanguageHelper.LanguageName.Czech)
            {
                return now.Day.ToString(new CultureInfo("cs")) + ". " + GetCzechMonthName(now.Month);
            }
            return now.ToString("M");
        }

        /// <summary>
        /// Maps month numbers 1 to 12 to the hardcoded Czech names in the form used after a day
        /// number; any other number gives an empty string.
        /// </summary>
        private static string GetCzechMonthName(int m)
        {
            switch (m)
            {
                case 1:
                    return "ledna";
                case 2:
                    return "února";
                case 3:
                    return "března";
                case 4:
                    return "dubna";
                case 5:
                    return "května";
                case 6:
                    return "června";
                case 7:
                    return "července";
                case 8:
                    return "srpna";
                case 9:
                    return "září";
                case 10:
                    return "října";
                case 11:
                    return "listopadu";
                case 12:
                    return "prosince";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Describes how long until an alarm at hourClock:minuteClock rings. The target is set on
        /// today's date and moved a day ahead if it has already passed, so for an hour below 24 the
        /// wait is under a day and t.Hours stays 0 to 23. Example: at 22:30:15 an alarm at 7:00
        /// gives a wait of 8:29:45, shown as 8 hours and 29 minutes. Seconds appear only when hours
        /// and minutes are both zero.
        /// </summary>
        public static string FormatAlarmInfoString(int hourClock, int minuteClock)
        {
            DateTime dateTimeNow = GetCorrectNow();
            DateTime dateTimeSelected = dateTimeNow.Date;
            dateTimeSelected = dateTimeSelected.AddHours(hourClock);
            dateTimeSelected = dateTimeSelected.AddMinutes(minuteClock);

            //if now is later then selected time, we are on the next day
            if (dateTimeNow > dateTimeSelected)
            {
                dateTimeSelected = dateTimeSelected.AddDays(1);
            }

            TimeSpan t = dateTimeSelected - dateTimeNow;

            int hours = t.Hours;
            int minutes = t.Minutes;
            int seconds = t.Seconds;

            string remainTime = Engine.Lang.Get("alarm_will_ring");

            string remainHours = hours.ToString() + " " + GetHourLocalizedString(hours);
            string remainMinutes = minutes.ToString() + " " + GetMinuteLocalizedString(minutes);
            string remainSeconds = seconds.ToString() + " " + GetSecondsLocalizedString(seconds);

            // A zero hours or minutes part is left out; when both are present, the localized "and"
            // joins them.
            if (hours == 0 && minutes == 0)
            {
                remainTime += " " + remainSeconds;
            }
            else if (hours == 0 && minutes != 0)
            {
                remainTime += " " + remainMinutes;
            }
            else if (hours != 0 && minutes == 0)
            {
                remainTime += " " + remainHours;
            }
            else
            {
                remainTime += " " + remainHours + " " + Engine.Lang.Get("and") + " " + remainMinutes;
            }
            return remainTime;
        }

        /// <summary>
        /// Hour word for the alarm text: in Czech "hodinu" for 1, "hodiny" for 2 to 4 and "hodin"
        /// for 0 or 5 and more; elsewhere the singular key is used only for exactly 1.
        /// </summary>
        private static string GetHourLocalizedString(int hour)
        {
            if (Engine.Lang.GetSystemUICulture() == LanguageHelper.LanguageName.Czech)
            {
                string h = "hodin";
                if (hour == 1)
                {
                    h = "hodinu";
                }
                else if ((hour == 2 || hour == 3) || hour == 4)
                {
                    h = "hodiny";
                }
                return h;
            }
            else
            {
                if (hour == 1)
                {
                    return Engine.Lang.Get("hour");
                }
                else
                {
                    return Engine.Lang.Get("hours");
                }
            }
        }

        /// <summary>
        /// Same choice as GetHourLocalizedString, for minutes.
        /// </summary>
        private static string GetMinuteLocalizedString(int minute)
        {
            if (Engine.Lang.GetSystemUICulture() == LanguageHelper.LanguageName.Czech)
            {
                string m = "minut";
                if (minute == 1)
                {
                    m = "minutu";
                }
                else if ((minute == 2 || minute == 3) || minute == 4)
                {
                    m = "minuty";
                }
                return m;
            }
            else
            {
                if (minute == 1)
                {
                    return Engine.Lang.Get("minute");
                }
                else
                {
                    return Engine.Lang.Get("minutes");
                }
            }
        }

        /// <summary>
        /// Same choice as GetHourLocalizedString, for seconds.
        /// </summary>
        private static string GetSecondsLocalizedString(int seconds)
        {
            if (Engine.Lang.GetSystemUICulture() == LanguageHelper.LanguageName.Czech)
            {
                string s = "sekund";
                if (seconds == 1)
                {
                    s = "sekundu";
                }
                else if ((seconds == 2 || seconds == 3) || seconds == 4)
                {
                    s = "sekundy";
                }
                return s;
            }
            else
            {
                if (seconds == 1)
                {
                    return Engine.Lang.Get("second");
                }
                else
                {
                    return Engine.Lang.Get("seconds");
                }
            }
        }

        /// <summary>
        /// Delegates to Android's PhoneNumberUtils.Compare, which matches numbers loosely rather
        /// than as exact strings, so the same number written in different formats can compare
        /// equal.
        /// </summary>
        public static bool IsSimilarNumber(string number1, string number2)
        {
            return PhoneNumberUtils.Compare(number1, number2);
        }

        private static bool ContainsPrefix(string num1, string num2)
        {
            return PhoneNumberUtils.Compare(num1, num2);
        }

        /// <summary>
        /// Strips spaces, brackets, dots, dashes, underscores, colons, semicolons, slashes,
        /// backslashes, "@" and lowercase "x". A plus sign and digits stay, so "+420 (123) 456-789"
        /// gives "+420123456789"; uppercase "X" is kept.
        /// </summary>
        public static string TrimNum(string num)
        {
            return num.Replace(" ", "").Replace("(", "").Replace(")", "").Replace(".", "").Replace("-", "").Replace("_", "").Replace(":", "").Replace(";", "").Replace("/", "").Replace("\\", "").Replace("@", "").Replace("x", "");
        }

        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // ToLocalTime treats this unspecified-kind value as UTC, so the result is the stamp in
            // device-local time.
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();

            // Shifts the result by the gap between GetCorrectNow and DateTime.Now, so it lines up
            // with the clock the other methods use; when the two clocks agree the shift is close
            // to zero.
            TimeSpan emulDiff = GetCorrectNow() - DateTime.Now;
            dtDateTime = dtDateTime + emulDiff;
            return dtDateTime;
        }

        /// <summary>
        /// Groups a time into labels by the days between today and its date. More than 27 days
        /// gives month and year ("y"); the same date as now gives today, 1 day gives yesterday and
        /// 2 to 6 days gives last_week. 7 to 13 days gives week_before, 14 to 20 gives
        /// weeks_before2 and 21 to 27 gives weeks_before3. So 10 days back gives week_before, and
        /// dates after today fall through to the month and year form.
        /// </summary>
        public static string GetDateLabel(DateTime time, DateTime now, DateTime today)
        {
            if (today - time.Date > TimeSpan.FromDays(27))
            {
                return time.Date.ToString("y");
            }

            if (time.Year == now.Year && time.Month == now.Month && time.Day == now.Day)
            {
                return Engine.Lang.Get("today");
            }
            else if (today - time.Date == TimeSpan.FromDays(1))
            {
                return Engine.Lang.Get("yesterday");
            }
            else if (today - time.Date > TimeSpan.FromDays(1) && today - time.Date <= TimeSpan.FromDays(6))
            {
                return Engine.Lang.Get("last_week");
            }
            else if (today - time.Date >= TimeSpan.FromDays(7) && today - time.Date <= TimeSpan.FromDays(13))
            {
                return Engine.Lang.Get("week_before");
            }
            else if (today - time.Date >= TimeSpan.FromDays(14) && today - time.Date <= TimeSpan.FromDays(20))
            {
                return Engine.Lang.Get("weeks_before2");
            }
            else if (today - time.Date >= TimeSpan.FromDays(21) && today - time.Date <= TimeSpan.FromDays(27))
            {
                return Engine.Lang.Get("weeks_before3");
            }

            return time.Date.ToString("y");
        }

        /// <summary>
        /// Replaces each newline, carriage return and tab with one space, so "\r\n" becomes two
        /// spaces and the length stays the same.
        /// </summary>
        public static string TrimLines(string s)
        {
            s = s.Replace("\n", " ");
            s = s.Replace("\r", " ");
            s = s.Replace("\t", " ");
            return s;
        }

        /// <summary>
        /// Posts the work to the UI thread and returns before the toast appears. The toast's view
        /// is cast to a LinearLayout whose first child is the TextView, which gets 30 dip text; if
        /// that cast fails, the exception is logged and no toast is shown. The toast is centered
        /// horizontally with a y offset of -100.
        /// </summary>
        public static void ShowToast(string text)
        {
            Microsoft.Xna.Framework.Game.Activity.RunOnUiThread(() =>
            {
                try
                {
                    var toast = Android.Widget.Toast.MakeText(Android.App.Application.Context, text, Android.Widget.ToastLength.Long);
                    var toastTextView = (Android.Widget.TextView)((Android.Widget.LinearLayout)toast.View).GetChildAt(0);
                    toastTextView.SetTextSize(Android.Util.ComplexUnitType.Dip, 30);
                    toast.SetGravity(Android.Views.GravityFlags.CenterHorizontal, 0, -100);
                    toast.Show();
                }
                catch (Exception ex)
                {
                    RalreNor.AndroidHelpers.ExceptionLogger.LogException(ex);
                }
            });
        }

        public static void GetAlphaValues(Animator sideAnim, bool animateBack, out float lastAlpha, out float newAlpha, out float lastXmove, out float newXmove)
        {
            // With c from GetSinCoef, the outgoing alpha is (1 - c)^4 and the incoming alpha is
            // its complement. As c goes from 0 to 1, the outgoing item moves from 0 to -1 and the
            // incoming one from 1 to 0. Example: c = 0.5 gives alphas 0.0625 and 0.9375 and moves
            // -0.9375 and 0.0625.
            lastAlpha = (float)Math.Pow((1f - sideAnim.GetSinCoef()), 4);
            newAlpha = 1f - (float)Math.Pow((1f - sideAnim.GetSinCoef()), 4);

            lastXmove = lastAlpha - 1;
            newXmove = -newAlpha + 1;

            //invert animationBacks
            if (animateBack)
            {
                // 1 - x - 1 is simply -x, so a backward animation flips both moves: the example
                // becomes 0.9375 and -0.0625.
                lastXmove = 1 - lastXmove - 1;
                newXmove = 1 - newXmove - 1;
            }
        }

        /// <summary>
        /// Flattens the accented letters of every group, in list order.
        /// </summary>
        public static List<string> GetDiaLetters(List<CharsetHelper.LetterGroup> list)
        {
            List<string> toRet = new List<string>();
            foreach (CharsetHelper.LetterGroup lgr in list)
            {
                toRet.AddRange(lgr.Accented);
            }
            return toRet;
        }

        public static List<string> GetLetters(List<ABCLetterGroup> list)
        {
            List<string> toRet = new List<string>();
            for (int j = 2; j < list.Count; j++) //starts at 2 = capitals
            {
                // A list of two groups or fewer gives an empty result.
                toRet.AddRange(list[j].GroupOfLetters);
            }
            return toRet;
        }

        /// <summary>
        /// Normalizes the filter the same way ContainsPureFilter normalizes the string: lowercase
        /// invariant, without diacritics. Example: "Černý Petr" with "PE" becomes "cerny petr" and
        /// "pe"; the word "petr" starts with it, so the result is true.
        /// </summary>
        public static bool ContainsFilter(string str, string filter)
        {
            var f = filter.ToLowerInvariant();
            f = RemoveDiacritics(f);
            return ContainsPureFilter(str, f);
        }

        /// <summary>
        /// Only str is normalized here, so pureFilter must already be lowercase and free of
        /// diacritics.
        /// </summary>
        public static bool ContainsPureFilter(this string str, string pureFilter)
        {
            var s = str.ToLowerInvariant();
            s = RemoveDiacritics(s);

            // With IS_JAPAN the filter may match anywhere in the string; otherwise it must match
            // the start of a word.
            if (Activity1.IS_JAPAN)
            {
                return s.Contains(pureFilter);
            }

            return WordStartsWith(s, pureFilter);
        }

        /// <summary>
        /// Words are split only at spaces and newlines, so "a-b" is one word; an empty filter
        /// matches whenever the string has at least one word.
        /// </summary>
        private static bool WordStartsWith(string pureStr, string pureFilter)
        {
            return pureStr.Split(new char[] { '\n', ' ' }, StringSplitOptions.RemoveEmptyEntries).Any(x => x.StartsWith(pureFilter));
        }

        /// <summary>
        /// Removes the diacritics.
        /// </summary>
        public static string RemoveDiacritics(this string s)
        {
            // FormD splits an accented letter into its base letter and combining marks, and the
            // loop drops the non-spacing marks, so "č" becomes "c"; letters with no canonical
            // decomposition stay as they are.
            var normalizedString = s.Normalize(NormalizationForm.FormD);
            var stringBuilder = new StringBuilder();

            for (int i = 0; i < normalizedString.Length; i++)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(normalizedString[i]) != UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(normalizedString[i]);
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Full opacity by default; while hovered, the item drops to 0.3 and its text to 0.75.
        /// While the hover animation runs, both rise linearly toward 1 with hoverAnimCoef, so 0.5
        /// gives 0.65 and 0.875. hoverActive takes precedence over the animation state.
        /// </summary>
        public static void GetItemAlphaCoef(bool hoverActive, Animator.StateType hoverState, float hoverAnimCoef, out float alphaCoef, out float textAlphaCoef)
        {
            alphaCoef = 1f;
            textAlphaCoef = 1f;

            if (hoverActive)
            {
                alphaCoef = 0.3f;
                textAlphaCoef = 0.75f;
            }
            else if (hoverState == Animator.StateType.Animating)
            {
                alphaCoef = 0.3f + 0.7f * hoverAnimCoef;
                textAlphaCoef = 0.75f + 0.25f * hoverAnimCoef;
            }
        }

        public static void TokenizeHelperLines(string line, ref List<string> helperLines, int width = 299)
        {
            // Clears the list first, so a null or empty localized text leaves it empty; otherwise
            // it fills the list with that text wrapped to width in the tiny helper text font.
            helperLines.Clear();
            string text = Engine.Lang.Get(line);
            if (!string.IsNullOrEmpty(text))
            {
                var parser = new MessageParser();
                parser.TokenizeMessage(text, new Helpers.FontHelpers.FontParam(FontHelpers.FontHelper.Type.TinyHelperText, false, false), width);
                helperLines.AddRange(parser.Tokens);
            }
        }
    }
}
