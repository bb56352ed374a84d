/*
 * Turns touch input into a vertical scroll offset for a list, with drag-to-scroll, a fling that
 * slows down frame by frame, a draggable scrollbar thumb and a timed auto-scroll. HandleTouch
 * routes each touch either to the scrollbar handlers or to TouchPressed, TouchMoved and
 * TouchReleased. Update must run every frame to advance the fling and the auto-scroll.
 * CheckMovement clamps PlanMovement between MaxPlanMovement and 0, and listeners hear when the
 * list nears its end, when a press becomes a drag and when a press is released as a click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalreNor.Screens.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using RalreNor.Screens;
using Android.Content;

namespace RalreNor.Helpers
{
    public class KineticScroll
    {
        public float ScreenHeight;
        public float ContentHeight;

        /// <summary>
        /// Most negative allowed offset, min(ScreenHeight − ContentHeight, 0). A screen of 800 with
        /// content of 2000 gives −1200, so PlanMovement runs from 0 at the top to −1200. Content
        /// that fits gives 0, and the list cannot move.
        /// </summary>
        public float MaxPlanMovement = 0;
        public bool ScrollPressed = false;
        private float scrollMinY, scrollMaxY;

        /// <summary>
        /// Per-frame fling speed. It is the average of the last few drag steps and is decayed by
        /// DoKineticScroll.
        /// </summary>
        public float ScrollingValue = 0;
        public float PlanMovement { get; private set; }

        public bool IsScrolling = false;

        public float ScrollParameter = 0.9f;
        public VoidMethodHandler TouchMovedEvent;
        public VoidMethodHandler HeightUpdatedEvent;
        public VoidMethodHandler EndOfListReachedEvent;
        public Action<Vector2> ClickedEvent;

        public bool AllowScroll = true;

        private bool dragging = false;
        /// <summary>
        /// Static, so one pending press is shared by all instances. It is cleared once the finger
        /// moves 14 units, and also by DeactivateScrolling, Reset or a release. A release that
        /// still finds it set counts as a click.
        /// </summary>
        private static TouchLocation? clickedTouchPlan;
        private float startPlanMovement = 0;
        private const int END_LIST_COEF = 320;
        /// <summary>
        /// Re-arms EndOfListReachedEvent. It is cleared after the event fires and set again by
        /// UpdateMaxPlanMovement or SetPlanMovement.
        /// </summary>
        private bool itemsUpdated = true;

        //Variables for autoscroll animation
        private float startDownAnimMovement;
        private float finalDownAnimMovement;
        private const float AUTOSCROLL_ANIM_TIME = 200f;
        private Animator autoScrollAnim = new Animator(AUTOSCROLL_ANIM_TIME);

        private List<float> lastVectors = new List<float>();
        private int maxLastValues = 5;
        private Vector2 startDragPosition = Vector2.Zero;

        //Constructor
        public KineticScroll(float screenHeight, float contentHeight)
        {
            this.PlanMovement = 0;
            this.ScreenHeight = screenHeight;
            this.ContentHeight = contentHeight;

            UpdateMaxPlanMovement();
        }

        public bool HasScrollbar()
        {
            return ContentHeight > ScreenHeight;
        }

        public bool IsDragging()
        {
            return dragging;
        }

        /// <summary>
        /// Stores the start point and offset that MovePlan measures from and stops any fling.
        /// Setting the animation type to None also halts a running auto-scroll in Update.
        /// </summary>
        public void TouchPressed(TouchLocation t)
        {
            clickedTouchPlan = t;
            startDragPosition = t.Position;
            startPlanMovement = PlanMovement;
            IsScrolling = false;
            lastVectors.Clear();
            autoScrollAnim.AnimationType = Animator.AnimType.None;
        }

        public void TouchMoved(TouchLocation t)
        {
            if (ScrollPressed)
            {
                ScrollbarMoved(t);
                return;
            }

            if (clickedTouchPlan.HasValue && t.Id == clickedTouchPlan.Value.Id)
            {
                // The 14-unit threshold is in touch units already divided by Engine.Scale in
                // HandleTouch. Crossing it turns the press into a drag, so its release no longer
                // reports a click.
                if (System.Math.Abs(t.Position.Y - clickedTouchPlan.Value.Position.Y) >= 14)
                {
                    if (TouchMovedEvent != null)
                        TouchMovedEvent();
                    clickedTouchPlan = null;
                    dragging = true;
                }
            }

            if (dragging)
                MovePlan(t);
        }

        public void DeactivateScrolling()
        {
            clickedTouchPlan = null;
        }

        /// <summary>
        /// Returns true when user pressed and released without any dragging
        /// </summary>
        public bool TouchReleased(TouchLocation t)
        {
            if (ScrollPressed)
            {
                ScrollbarReleased(t);
                return false;
            }

            // Ending a drag hands the last ScrollingValue to DoKineticScroll as a fling.
            if (dragging)
            {
                IsScrolling = true;
                dragging = false;
            }
            lastVectors.Clear();

            if (clickedTouchPlan.HasValue)
            {
                // A click still applies its small offset, under 14 units, before it is reported.
                MovePlan(t);
                clickedTouchPlan = null;
                return true;
            }
            else
            {
                return false;
            }
        }

        public void ScrollbarPressed(TouchLocation t, Vector2 scrollPos, float scrollHeight, float contentStartY, float contentEndY)
        {
            ScrollPressed = true;

            // Offset of the finger inside the thumb, which keeps the thumb under the same point of
            // the finger. With content from 100 to 900 and a thumb 200 high grabbed 50 down, the
            // touch range is 150 to 750.
            float touchOffset = t.Position.Y - scrollPos.Y;
            scrollMinY = contentStartY + touchOffset;
            scrollMaxY = contentEndY - (scrollHeight - touchOffset);
        }

        private void ScrollbarMoved(TouchLocation t)
        {
            // Clamps the touch Y into that range and maps it linearly to 0..1 of MaxPlanMovement.
            // With the range above, Y 450 gives 0.5, and the offset becomes half of
            // MaxPlanMovement.
            float touchPos = (System.Math.Min(System.Math.Max(t.Position.Y, scrollMinY), scrollMaxY) - scrollMinY) / (scrollMaxY-scrollMinY);
            PlanMovement = touchPos * this.MaxPlanMovement;
        }

        private void ScrollbarReleased(TouchLocation t)
        {
            ScrollbarMoved(t);
            ScrollPressed = false;

            FetchNewItemsIfPossible();
        }

        public void Update(float elapsedMs)
        {
            DoKineticScroll();
            autoScrollAnim.Update(elapsedMs);

            if (autoScrollAnim.AnimationType != Animator.AnimType.None)
            {
                // While the animation runs, it overrides the fling result for this frame by
                // interpolating from the start offset to the target with GetSinCoef.
                this.PlanMovement = startDownAnimMovement + autoScrollAnim.GetSinCoef() * ((finalDownAnimMovement) - (startDownAnimMovement));

                Engine.RefreshUpdate = true;
                Engine.RefreshDraw = true;
            }
        }

        public void ChangeOrientation(float screenHeight)
        {
            this.ScreenHeight = screenHeight;
            UpdateMaxPlanMovement();
        }

        /// <summary>
        /// MaxPlanMovement is recomputed only here, which runs from the constructor,
        /// ChangeOrientation and Reset. Changing ContentHeight alone leaves the limit as it was.
        /// </summary>
        private void UpdateMaxPlanMovement()
        {
            this.MaxPlanMovement = System.Math.Min(this.ScreenHeight - this.ContentHeight, 0 );
            CheckMovement();

            itemsUpdated = true;

            if (HeightUpdatedEvent != null)
                HeightUpdatedEvent();
        }

        private void CheckMovement()
        {
            // Clamps the offset into [MaxPlanMovement, 0]. With a limit of −1200, 50 becomes 0 and
            // −1300 becomes −1200.
            float num = System.Math.Min(this.PlanMovement, 0);
            num = System.Math.Max(num, this.MaxPlanMovement);
            this.PlanMovement = num;
        }

        private void MovePlan(TouchLocation t)
        {
            float prevPlanMovement = this.PlanMovement;
            this.PlanMovement = startPlanMovement + (t.Position.Y - startDragPosition.Y);
            CheckMovement();

            FetchNewItemsIfPossible();

            lastVectors.Add(PlanMovement - prevPlanMovement);
            if (lastVectors.Count > maxLastValues)
                lastVectors.RemoveAt(0);

            float sum = lastVectors.Sum();
            this.ScrollingValue = sum / lastVectors.Count;
        }

        private void FetchNewItemsIfPossible()
        {
            // The two negations cancel, so this is PlanMovement − MaxPlanMovement, the distance
            // left to the end. A limit of −1200 and an offset of −1000 leave 200, which is under
            // 320, so the event fires once.
            if ((this.MaxPlanMovement * -1) - (this.PlanMovement * -1) < END_LIST_COEF && EndOfListReachedEvent != null && itemsUpdated)
            {
                EndOfListReachedEvent();
                itemsUpdated = false;
            }
        }

        private void DoKineticScroll()
        {
            if (this.IsScrolling)
            {
                //lock at max values
                this.ScrollingValue = System.Math.Min(this.ScrollingValue, 40);
                this.ScrollingValue = System.Math.Max(this.ScrollingValue, -40);

                // The speed is capped at ±40 and then multiplied by ScrollParameter each frame.
                // Starting from 20 at 0.9, the steps are 18, 16.2 and so on, and the fling stops
                // on the 36th update, when the speed falls to 0.5 or less.
                this.ScrollingValue = this.ScrollingValue * ScrollParameter;

                this.PlanMovement = this.PlanMovement + this.ScrollingValue;

                //if plan is not moving anymore, set the bool
                if (System.Math.Abs(this.ScrollingValue) <= 0.5f)
                {
                    this.ScrollingValue = 0;
                    this.IsScrolling = false;
                }

                //make sure that the plan is not moving over of bounds
                CheckMovement();

                //if moving canvas is the most important action, update everything what is important
                Engine.RefreshUpdate = true;
                Engine.RefreshDraw = true;
            }
        }

        public void Reset()
        {
            this.PlanMovement = 0;
            dragging = false;
            clickedTouchPlan = null;
            startPlanMovement = 0;
            startDragPosition = Vector2.Zero;
            MaxPlanMovement = 0;

            this.ScrollingValue = 0;
            this.IsScrolling = false;

            UpdateMaxPlanMovement();
        }

        public void AutoScrollToPosition(float finalPlanMovement)
        {
            if (autoScrollAnim.AnimationType != Animator.AnimType.None)
                return;

            startDownAnimMovement = this.PlanMovement;
            finalDownAnimMovement = finalPlanMovement;

            autoScrollAnim.Reset();
            autoScrollAnim.AnimationType = Animator.AnimType.Showing;
            autoScrollAnim.State = Animator.StateType.Animating;
            Engine.RefreshUpdate = true;
            Engine.RefreshDraw = true;
        }

        public void SetPlanMovement(float newScroll)
        {
            PlanMovement = newScroll;
            CheckMovement();

            itemsUpdated = true;

            //Like when height updated
            if (HeightUpdatedEvent != null)
                HeightUpdatedEvent();
        }

        public void HandleTouch(List<TouchLocation> tc, float yStart, float yEnd, ref Scrollbar scrollbar, ref int? activeTouchId)
        {
            foreach (TouchLocation ts in tc)
            {
                // Positions are divided by Engine.Scale, so all thresholds and bounds here are in
                // unscaled units.
                TouchLocation t = new TouchLocation(ts.Id, ts.State, ts.Position / Engine.Scale);

                // Presses count only inside yStart..yEnd. Moves outside the band are still
                // forwarded once a touch is active, so a drag can leave the band.
                if (t.Position.Y >= yStart && t.Position.Y <= yEnd)
                {
                    if (ts.State == TouchLocationState.Pressed)
                    {
                        Vector2 scrollbarScreenStart;
                        float scrollbarHeight;
                        scrollbar.GetScrollPosition(out scrollbarScreenStart, out scrollbarHeight);
                        if (scrollbar.TestPosition(HasScrollbar(), t, scrollbarScreenStart, scrollbarHeight))
                            ScrollbarPressed(t, scrollbarScreenStart, scrollbarHeight, yStart, yEnd);
                        else
                        {
                            TouchPressed(t);
                            activeTouchId = ts.Id;
                        }
                    }

                    if (ts.State == TouchLocationState.Moved)
                        TouchMoved(t);
                }
                else if (activeTouchId != null && ts.State == TouchLocationState.Moved)
                    TouchMoved(t);

                // Releases are handled wherever they occur and for any touch id in the list.
                if (ts.State == TouchLocationState.Released)
                {
                    bool clicked = TouchReleased(t);
                    activeTouchId = null;

                    if (clicked && ClickedEvent != null)
                        ClickedEvent(t.Position);
                }
            }
        }
    }
}
