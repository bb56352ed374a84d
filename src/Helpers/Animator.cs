/*
 * Runs a timed show/hide transition and reports its progress as a value from 0 to 1. A caller
 * starts one by setting AnimationType to Showing or Hiding, then calls Update every frame. Update
 * reads real time from a private Stopwatch and passes the delta to Animate. Animate moves animTime
 * toward maxAnimTime or 0, ends the transition, sets State and IsDisplayed, and calls the matching
 * callback. GetSinCoef eases the linear AnimCoef for drawing.
 */
using System;
using Microsoft.Xna.Framework;
using System.Diagnostics;

namespace RalreNor.Helpers
{
    public class Animator
    {
        public enum AnimType { None, Showing, Hiding }
        public enum StateType { SmallScreen, BigScreen, Animating }

        public AnimType AnimationType = AnimType.None;
        public StateType State = StateType.SmallScreen;
        public float AnimCoef = 0;
        public bool IsDisplayed = false;
        public bool IsActive = false;

        private float maxAnimTime = 300;
        private float animTime = 0;

        private Screens.VoidMethodHandler animMaximized;
        private Screens.VoidMethodHandler animMinimized;

        /// <summary>
        /// maxAnimTime, in milliseconds, divides animTime to give AnimCoef, so it has to be
        /// non-zero.
        /// </summary>
        public Animator(float maxAnimTime)
        {
            this.maxAnimTime = maxAnimTime;
            StartStopwatch();
        }

        private Stopwatch swPrecise;
        long lastElapsedMs = -1;
        void StartStopwatch()
        {
            this.swPrecise = new Stopwatch();
            this.swPrecise.Start();
            this.lastElapsedMs = -1;
        }

        public Animator(float maxAnimTime, Screens.VoidMethodHandler animMaximized, Screens.VoidMethodHandler animMinimized = null)
        {
            this.maxAnimTime = maxAnimTime;
            this.animMaximized = animMaximized;
            this.animMinimized = animMinimized;
            StartStopwatch();
        }

        public void Update(GameTime gameTime)
        {
            this.Update((float)gameTime.ElapsedGameTime.TotalMilliseconds);
        }

        public void Update(float wrongElapsedMs)
        {
            // Timing comes from the stopwatch, so a transition runs at wall-clock speed whatever
            // value the caller passes.
            long elapsedMs = swPrecise.ElapsedMilliseconds;
            // The first update after construction or a reset has no earlier reading, so one 60 fps
            // frame is assumed: at elapsedMs 5, lastElapsedMs becomes (long)(5 - 16.67) = -11 and
            // Animate gets 16.
            if (lastElapsedMs == -1)
                lastElapsedMs = (long)(elapsedMs - (1000f / 60f));

            if (AnimationType != AnimType.None)
                Animate(elapsedMs - lastElapsedMs);
            // Stored even while idle, so idle time is never counted into the next transition.
            lastElapsedMs = elapsedMs;
        }

        public void Reset()
        {
            animTime = 0;
            AnimationType = AnimType.None;
            State = StateType.SmallScreen;
            AnimCoef = 0;

            swPrecise.Restart();
            lastElapsedMs = -1;

            Engine.RefreshUpdate = true;
            Engine.RefreshDraw = true;
        }

        public void ResetToFullState()
        {
            animTime = maxAnimTime;
            AnimationType = AnimType.None;
            State = StateType.BigScreen;
            AnimCoef = 1;
            IsDisplayed = true;

            swPrecise.Restart();
            lastElapsedMs = -1;
        }

        public void Animate(float elapsedMs)
        {
            if (AnimationType == AnimType.Showing)
            {
                IsActive = true;

                animTime += elapsedMs;
                // With maxAnimTime 300 and 16 ms frames, animTime reaches 304 on the 19th frame,
                // is clamped to 300 and the show ends; when Engine.AnimationsActive is false, the
                // show ends on the first call.
                if (animTime > maxAnimTime || !Engine.AnimationsActive)
                {
                    animTime = maxAnimTime;
                    IsDisplayed = true;
                    AnimationType = AnimType.None;
                    State = StateType.BigScreen;

                    Engine.RefreshUpdate = true;
                    Engine.RefreshDraw = true;

                    if (animMaximized != null)
                        animMaximized();
                }

                AnimCoef = animTime / maxAnimTime;

            }
            else if (AnimationType == AnimType.Hiding)
            {
                IsActive = true;

                animTime -= elapsedMs;
                if (animTime < 0 || !Engine.AnimationsActive)
                {
                    animTime = 0;
                    IsDisplayed = false;
                    AnimationType = AnimType.None;
                    // Only a finished hide clears IsActive; a finished show leaves it true.
                    IsActive = false;
                    State = StateType.SmallScreen;

                    Engine.RefreshUpdate = true;
                    Engine.RefreshDraw = true;

                    if (animMinimized != null)
                        animMinimized();
                }

                AnimCoef = animTime / maxAnimTime;
            }
        }

        public float GetSinCoef()
        {
            float sinCoef = 0;

            // Showing uses sin(x) and hiding uses 1 - cos(x), written as sin(π/2 + x); each gives
            // 0 at AnimCoef 0 and 1 at AnimCoef 1, and slows toward the end of its transition. At
            // AnimCoef 0.5 showing gives 0.707 and hiding 0.293.
            float piCoef = AnimCoef * ((float)Math.PI / 2);

            if (AnimationType == AnimType.Showing)
                sinCoef = (float)Math.Sin(piCoef);
            else if (AnimationType == AnimType.Hiding)
                sinCoef = 1 - (float)Math.Sin(((float)Math.PI / 2) + piCoef);
            else
            {
                if (IsDisplayed)
                    sinCoef = 1;
            }

            return sinCoef;
        }
    }
}
