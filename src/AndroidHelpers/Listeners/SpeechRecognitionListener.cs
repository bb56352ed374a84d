/*
 * Handles Android speech recognizer callbacks. On error it stops recognition and hides the cancel
 * button when a WriteMessageScreen is selected; on results it restarts recognition, logs every
 * candidate and sends the first one to the app through Engine.Game.BroadcastTextToApp. The
 * remaining callbacks only log or do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Speech;
using Android.OS;
using Android.Runtime;
using Android.Util;
using RalreNor.Screens;
using RalreNor.Screens.Small.EditableScreens;
using RalreNor.AndroidHelpers.Receivers;

namespace RalreNor.AndroidHelpers.Listeners
{
    /// <summary>
    /// Speech Recognition Listener
    /// </summary>
    public class SpeechRecognitionListener : Java.Lang.Object, IRecognitionListener
    {
        public void OnBeginningOfSpeech()
        {
            Log.Debug("SPEECH", "onBeginingOfSpeech");
        }
        public void OnBufferReceived(byte[] buffer)
        {
        }
        public void OnEndOfSpeech()
        {
            Log.Debug("SPEECH", "onEndOfSpeech");
        }
        public void OnError([GeneratedEnum] SpeechRecognizerError error)
        {
            Log.Debug("SPEECH", "error = " + error);
            BroadReceivers.StopSpeechRecognition();

            // Only WriteMessageScreen has its cancel button hidden; other screens are left
            // unchanged.
            if (Container.SelectedSmall is WriteMessageScreen)
            {
                ((WriteMessageScreen)Container.SelectedSmall).HideCancelButton();
            }
        }
        public void OnEvent(int eventType, Bundle @params)
        {
        }
        public void OnPartialResults(Bundle partialResults)
        {
            var matches = partialResults.GetStringArrayList(SpeechRecognizer
               .ResultsRecognition);
        }
        public void OnReadyForSpeech(Bundle @params)
        {
        }
        public void OnResults(Bundle results)
        {
            // Recognition is restarted before the results are handled.
            BroadReceivers.StartSpeechRecognition();
            IList<string> matches = results.GetStringArrayList(SpeechRecognizer.ResultsRecognition);

            // matches are the return values of speech recognition engine
            Log.Debug("SPEECH", "onResults");
            foreach (string result in matches)
            {
                Log.Debug("SPEECH_RESULT", result);
            }
            // Candidates come first to last; FirstOrDefault passes null when the list is empty.
            Engine.Game.BroadcastTextToApp(matches.FirstOrDefault());
        }
        public void OnRmsChanged(float rmsdB)
        {
        }
    }
}
