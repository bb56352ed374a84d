/*
 * Samples the VR cursor on a fixed 50 ms step, however often SampleValue is called. Each step
 * keeps the position in a 15-slot ring buffer and asks the game to select the button under the
 * cursor in screen pixels. Stop needs the stopwatch, so StartStopwatch or SampleValue must have
 * run before it.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

using System.Diagnostics;

namespace RalreNor.Helpers
{
    /// <summary>
    /// Class that samples VRInput at fixed frame rate
    /// </summary>
    public class VRInputSampler
    {
        Stopwatch swPrecise;
        long lastElapsedMs = -1;
        long samplerTimeMs;
        const long SAMPLE_TIME = 50;

        const int MAX_COUNT = 15;
        List<Vector2> positions = new List<Vector2>(MAX_COUNT);
        int index = 0;

        public void StartStopwatch()
        {
            swPrecise = new Stopwatch();
            swPrecise.Start();
            lastElapsedMs = -1;
        }

        public void Stop()
        {
            swPrecise.Stop();
            lastElapsedMs = -1;
            positions.Clear();
        }

        public void SampleValue()
        {
            if (swPrecise == null)
                StartStopwatch();

            long elapsedMs = swPrecise.ElapsedMilliseconds;

            if (lastElapsedMs == -1)
                lastElapsedMs = (long)(elapsedMs - 1000f / 60f);
            long timeSpan = elapsedMs - lastElapsedMs;
            lastElapsedMs = elapsedMs;

            samplerTimeMs += timeSpan;

            // The test is strictly greater than 50, so 120 ms of calls yields two samples with 20
            // ms carried over, while exactly 50 waits for the next call.
            while (samplerTimeMs > SAMPLE_TIME)
            {
                AddToMemory(Engine.Game.VRListener.CursorPosCoef);
                samplerTimeMs -= SAMPLE_TIME;

                // Halving and adding 0.5 maps −1..1 to 0..1, which is then scaled to pixels, so
                // (0,0) hits the screen centre.
                Vector2 cursorPos = (Engine.Game.VRListener.CursorPosCoef / 2f) + new Vector2(0.5f);
                Vector2 screenPos = new Vector2(Engine.ScreenSize.X, Engine.ScreenSize.Y) * cursorPos;

                Engine.Game.SelectButtonFromVR(screenPos);
            }
        }

        private void AddToMemory(Vector2 cursorPos)
        {
            // Once the buffer is full, the slot at index is overwritten and index wraps from 14
            // back to 0.
            if (positions.Count == MAX_COUNT)
            {
                positions[index] = cursorPos;

                index++;
                if (index == MAX_COUNT)
                    index = 0;
            }

            if (positions.Count < MAX_COUNT)
                positions.Add(cursorPos);
        }
    }
}
