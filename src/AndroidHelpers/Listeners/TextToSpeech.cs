/*
 * Speaks button titles and menu words aloud for touch navigation, using one static Android
 * TextToSpeech engine that OnCreate must create before anything is spoken. Two timed paths share
 * it: TouchPressed arms a 300 ms long-press timer and a 900 ms touch-confirmed window that Update
 * counts down, while StartWaitingToSpeakWord and UpdateWaitingToSpeakWord speak a menu word after
 * a delay. Engine.TextToSpeechInterval chooses immediate or long-press speech, and
 * Engine.AllowTextToSpeech gates all speaking. The item helpers connect hovering over
 * AbsButtonItem lists to this state.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Android.Speech.Tts;
using Android.OS;
using Android.Runtime;
using RalreNor.Screens.Components.ButtonItems;
using Microsoft.Xna.Framework;
using Android.Content;

namespace RalreNor.AndroidHelpers.Listeners
{
    /// <summary>
    /// The init result is ignored.
    /// </summary>
    public class TextToSpeechListener : Java.Lang.Object, TextToSpeech.IOnInitListener
    {
        public void OnInit([GeneratedEnum] OperationResult status)
        {
        }
    }

    public static class TTS {
        private static TextToSpeech ttsComponent;
        private static TextToSpeechListener ttsListener;

        /// <summary>
        /// textToSpeech is the pending hover text, lastWord the last word SpeakOneWord spoke,
        /// lastWordToSpeak the last word queued, used to decide vibration.
        /// </summary>
        private static string
            textToSpeech = "",
            lastWord,
            lastWordToSpeak;

        /// <summary>
        /// Milliseconds left before long-press speech.
        /// </summary>
        private static float
            waitTTS = 0;

        public static float
            WaitTTSmax = 300;

        /// <summary>
        /// TouchPressed resets the maximum to 900, so 1000 applies only before the first touch.
        /// </summary>
        private static float
            waitTouchConfirmed = 0,
            waitTouchConfirmedMax = 1000;

        public static bool TalkStartedThisLoop = false;

        public static void OnCreate()
        {
            ttsListener = new TextToSpeechListener();
            ttsComponent = new TextToSpeech(Microsoft.Xna.Framework.Game.Activity.ApplicationContext, ttsListener);
        }


        /// <summary>
        /// Counts both timers down by elapsed milliseconds. Pending text is spoken once waitTTS
        /// drops below zero in LongPress mode; at 16.7 ms frames 300 ms ends after 18 frames.
        /// Landing exactly on 0 does not speak. Refresh flags stay set while either timer runs.
        /// </summary>
        public static void Update(GameTime gameTime)
        {
            if (Math.Max(waitTTS, waitTouchConfirmed) > 0)
            {
                if (waitTTS > 0)
                {
                    waitTTS -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                }
                if (waitTTS < 0)
                {
                    waitTTS = 0;
                    if (textToSpeech != "" && Engine.TextToSpeechInterval == Engine.TTSType.LongPress)
                    {
                        SpeakNow(textToSpeech);
                    }

                }
                waitTouchConfirmed -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (waitTouchConfirmed < 0)
                {
                    waitTouchConfirmed = 0;
                }
                Engine.RefreshDraw = true;
                Engine.RefreshUpdate = true;
            }
        }

        /// <summary>
        /// True for up to 900 ms after a touch with new text.
        /// </summary>
        public static bool WasTouchConfirmed()
        {
            return waitTouchConfirmed > 0;
        }

        /// <summary>
        /// Repeating the same non-empty text does not restart the timers, so holding on one item
        /// speaks it once; empty text always restarts them. TalkStartedThisLoop is set in every
        /// case and is not cleared here.
        /// </summary>
        public static void TouchPressed(string text = "", bool startVibration = true)
        {
            if (startVibration)
            {
                VibrateController.Default.StartHalfVibration();
            }
            if (textToSpeech != text || text == "")
            {
                textToSpeech = text;
                waitTTS = WaitTTSmax;
                waitTouchConfirmedMax = 900;
                waitTouchConfirmed = waitTouchConfirmedMax;
                if (Engine.TextToSpeechInterval == Engine.TTSType.Immediately)
                {
                    SpeakNow(textToSpeech);
                }
            }
            TalkStartedThisLoop = true;
        }
        /// <summary>
        /// Clears the pending text and timer so a running long press speaks nothing.
        /// </summary>
        public static void TouchDeactivated()
        {
            textToSpeech = "";
            waitTTS = 0;
        }

        public static void StopSpeaking()
        {
            ttsComponent.Stop();
        }

        /// <summary>
        /// Flush cuts off any speech in progress.
        /// </summary>
        public static void SpeakNow(string text)
        {
            if (Engine.AllowTextToSpeech)
            {
                ttsComponent.Speak(text, QueueMode.Flush, null);
            }
        }

        /// <summary>
        /// A word equal to the last spoken one is skipped; lastWord changes only while speech is
        /// allowed.
        /// </summary>
        public static void SpeakOneWord(string text)
        {

            if (Engine.AllowTextToSpeech)
            {
                if (lastWord != text)
                {

                    ttsComponent.Speak(text, QueueMode.Flush, null);
                }
                lastWord = text;
            }
        }





        /// <summary>
        /// Only the first colliding item gets hover; the previous hover item is deselected first.
        /// </summary>
        public static void HandleTouchPressedOnItems(Vector2 screenTouchPosition, IList<AbsButtonItem> items, ref AbsButtonItem hoverItem)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Collides(screenTouchPosition))
                {
                    if (hoverItem != null) { hoverItem.HoverTouchDeselect(); }
                    hoverItem = items[i];
                    items[i].HoverTouchStart();
                    TTS.TouchPressed(items[i].Title);
                    return;
                }
            }
        }
        /// <summary>
        /// Activates the hovered item only if the release point is still on it, then clears hover.
        /// </summary>
        public static void HandleTouchConfirmedOnItems(Vector2 screenTouchPosition, IList<AbsButtonItem> items, ref AbsButtonItem hoverItem)
        {

            if (hoverItem != null && hoverItem.Collides(screenTouchPosition))
            {
                hoverItem.TouchPressed(screenTouchPosition);
                HandleTouchDeactivateButtons(ref hoverItem);
            }
        }
        public static void HandleTouchDeactivateButtons(ref AbsButtonItem hoverItem)
        {
            if (hoverItem != null)
            {
                hoverItem.HoverTouchDeselect();
                TTS.TouchDeactivated();
            }
        }

        public static void UpdateItems(IList<AbsButtonItem> items, GameTime gameTime)
        {
            for (int i = 0; i < items.Count; i++)
            {
                items[i].Update(gameTime);
            }
        }

        //speak word without touch (menu items)
        private static string wordToSpeak = null;
        /// <summary>
        /// Asking again for the same word keeps the running delay; a new word restarts it.
        /// Vibration happens only when the word differs from the last queued one, until
        /// ResetLastSpeakWord clears that.
        /// </summary>
        public static void StartWaitingToSpeakWord(string str, int waitTime)
        {
            if (str != wordToSpeak)
            {
                wordToSpeak = str;
                ttsWaitTime = 0;
                ttsMaxWaitTime = waitTime;
                if (lastWordToSpeak != str)
                {
                    VibrateController.Default.StartHalfVibration();
                }
                lastWordToSpeak = str;
            }
        }

        public static void ResetLastSpeakWord()
        {
            lastWordToSpeak = "";
        }
        /// <summary>
        /// Time keeps accumulating while speakPressedWord is false, so the word is spoken on the
        /// first update after the delay where it is true; it is then cleared so it speaks once.
        /// </summary>
        public static void UpdateWaitingToSpeakWord(GameTime gameTime, bool speakPressedWord)
        {
            if (!string.IsNullOrEmpty(wordToSpeak))
            {
                ttsWaitTime +=  gameTime.ElapsedGameTime.TotalMilliseconds;
                if (((ttsWaitTime > ttsMaxWaitTime)) & (speakPressedWord))
                {
                    SpeakOneWord(wordToSpeak);
                    wordToSpeak = null;
                }
            }
        }
        public static void CancelWaitingToSpeakWord()
        {
            wordToSpeak = null;
        }
        /// <summary>
        /// Milliseconds, accumulated since StartWaitingToSpeakWord and compared with
        /// ttsMaxWaitTime.
        /// </summary>
        private static double ttsWaitTime = 0;
        private static int ttsMaxWaitTime = 350;
    }
}
