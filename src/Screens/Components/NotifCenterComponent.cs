/*
 * Shows a top notification strip 48 units tall for the newest item in Container.NotifAdapter, with
 * a blinking icon background, the title and a dismiss cross. It also slides items in and out and
 * routes taps either to dismissal or to the caller's handlers. The animation state (anim,
 * yPosCoef, hidingNotifItem, blinkTimer, drawActive) and the textures are static, so every
 * instance shares them. StartNewNotifAnimation and RemoveLastNotifAnimation set this state, Update
 * turns the animator's progress into yPosCoef, and Draw and GetNotifHeight read it. LoadContent
 * must run before Draw so the textures exist.
 */
using RalreNor.DataLayer;
using RalreNor.Helpers;
using RalreNor.Helpers.FontHelpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Timers;

namespace RalreNor.Screens.Components
{
    /// <summary>
    /// Notification center handles top notifications
    /// </summary>
    public class NotifCenterComponent
    {
        #region constructors

        /// <summary>
        /// Constructor that initializes an instance of the class NotifCenterComponent
        /// </summary>
        /// <param name="screenID">Sceen identification</param>
        public NotifCenterComponent(string screenID, NotifItemMethodHandler pressedUnreadMessage, NotifItemMethodHandler pressedMissedCall)
        {
            this.screenID = screenID;
            // Either handler may be null, because TouchPressed checks each one before invoking it.
            PressedUnreadMessageEvent = pressedUnreadMessage;
            PressedMissedCallEvent = pressedMissedCall;
        }

        #endregion

        #region properties & members

        private ChangeToBigHandler changeToBigEvent;
        private static Texture2D txIconMessage;
        private static Texture2D txIconCall;
        private static Texture2D txBackIcon;
        private static Texture2D txBackIconGlow;
        private static Texture2D txBackShadow;
        private static Texture2D txDismiss;
        /// <summary>
        /// The length of each slide animation, passed to every Animator that is created here.
        /// </summary>
        private const float NEW_NOTIF_ANIM_TIME = 300;
        public NotifItemMethodHandler PressedUnreadMessageEvent;
        public NotifItemMethodHandler PressedMissedCallEvent;

        #endregion

        #region members

        private string screenID = "";

        #endregion

        #region static methods

        /// <summary>
        /// Start sliding new notification from Y position
        /// </summary>
        public static void StartNewNotifAnimation()
        {
            // A new Animator restarts the slide-in from the beginning, even if an earlier
            // animation is still running.
            anim = new Animator(NEW_NOTIF_ANIM_TIME);
            anim.AnimationType = Animator.AnimType.Showing;
            anim.State = Animator.StateType.Animating;
            // Raises both refresh flags so the next update and draw passes run. Update keeps
            // raising them for as long as the animation lasts.
            Engine.RefreshUpdate = true;
            Engine.RefreshDraw = true;
            // Clearing hidingNotifItem makes Draw and GetNotifHeight follow the new item instead
            // of an item that is sliding out.
            hidingNotifItem = null;
            drawActive = true;

            // Unhooks the handler from the previous timer before replacing it, so that timer no
            // longer toggles drawActive.
            if (blinkTimer != null)
                blinkTimer.Elapsed -= blinkTimer_Elapsed;
            // The handler flips drawActive every 500 ms, so the glow turns on and off once per
            // second.
            blinkTimer = new Timer(500);
            blinkTimer.Elapsed += new ElapsedEventHandler(blinkTimer_Elapsed);
            blinkTimer.Enabled = true;
        }

        /// <summary>
        /// Start sliding last notification from Y position
        /// </summary>
        public static void RemoveLastNotifAnimation(NotifItem notifItem)
        {
            // Reuses the shared animator, reset to its full state and switched to hiding, so the
            // item slides out from a fully shown position.
            anim.ResetToFullState();
            anim.AnimationType = Animator.AnimType.Hiding;
            anim.State = Animator.StateType.Animating;
            Engine.RefreshUpdate = true;
            Engine.RefreshDraw = true;
            drawActive = true;
            // Sets the strip to full height right away, so a draw that happens before the next
            // Update shows it fully in place.
            yPosCoef = 1;
            // Blinking continues while the adapter still holds any notification.
            if (!Container.NotifAdapter.HasAnyNotification())
                blinkTimer.Enabled = false;

            // Copies the type, title, call object and message object into a separate item, so the
            // item being removed can still be drawn while it slides out.
            hidingNotifItem = new NotifItem(notifItem.Type, notifItem.Title);
            hidingNotifItem.CallObject = notifItem.CallObject;
            hidingNotifItem.MessageObject = notifItem.MessageObject;
        }

        #endregion

        #region methods

        /// <summary>
        /// Returns height of notification area
        /// </summary>
        public float GetNotifHeight()
        {
            // Returns zero when nothing is shown and nothing is sliding out.
            if (Container.NotifAdapter.GetLastNotification() == null && hidingNotifItem == null)
                return 0;

            float notifHeight = 48;

            // With no item hiding, two or more notifications keep the height at 48, because the
            // strip is already shown underneath. A single new item gives yPosCoef × 48, for
            // example 0.5 gives 24.
            if (hidingNotifItem == null)
            {
                if (Container.NotifAdapter.Notifications.Count >= 2)
                    return notifHeight;
                return yPosCoef * notifHeight;
            }
            else
            {
                // While an item slides out, any item still in the adapter keeps the full height.
                // When none remain, the height follows yPosCoef.
                if (Container.NotifAdapter.Notifications.Count >= 1)
                    return notifHeight;
                return yPosCoef * notifHeight;
            }
        }

        /// <summary>
        /// Re-enables blinking only if a timer has already been created. StopAnimations is the
        /// matching call.
        /// </summary>
        public void ResumeAnimations()
        {
            if (blinkTimer != null)
                blinkTimer.Enabled = true;
        }

        public void StopAnimations()
        {
            if (blinkTimer != null)
                blinkTimer.Enabled = false;
        }

        /// <summary>
        /// System.Timers raises this on a thread-pool thread. It flips the shared blink flag and
        /// resumes the game loop so the change gets drawn.
        /// </summary>
        static void blinkTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            drawActive = !drawActive;
            Engine.Game.ResumeGameLoop();
        }

        /// <summary>
        /// Loads all textures for notification center
        /// </summary>
        /// <param name="content">Content manager instance</param>
        public void LoadContent(ContentManager content)
        {
            // Each texture goes into a static field, so loading through any instance serves all of
            // them.
            txIconMessage = Engine.Sprites.LoadTexture("icons_small\\mini_zprava", ref txIconMessage, true, false);
            txIconCall = Engine.Sprites.LoadTexture("icons_small\\mini_neprijaty_hovor", ref txIconCall, true, false);
            txBackIcon = Engine.Sprites.LoadTexture("icons_small\\mini_pozadi", ref txBackIcon, true, false);
            txBackIconGlow = Engine.Sprites.LoadTexture("icons_small\\mini-pozadi3.2", ref txBackIconGlow, true, false);
            txBackShadow = Engine.Sprites.LoadTexture("top_banner_notification", ref txBackShadow, false, false);
            txDismiss = Engine.Sprites.LoadTexture("icons_top\\xko", ref txDismiss, false, false);
        }

        /// <summary>
        /// Handles a touch in the notification area
        /// </summary>
        public void TouchPressed(Vector2 screenTouchPos)
        {
            NotificationAdapter notifAdap = Container.NotifAdapter;
            if (!notifAdap.HasAnyNotification())
                return;

            // Handlers receive the item at index 0.
            NotifItem notif = notifAdap.Notifications[0];
            // Dividing by Engine.Scale converts the touch into the unscaled 320-wide layout that
            // DrawNotification uses.
            Vector2 relativeTouchPos = screenTouchPos / Engine.Scale;
            // Only the top 54 units respond. For example, an unscaled touch at (300, 20) hits the
            // cross area (X ≥ 272) and removes the last notification. A touch at (100, 20) goes to
            // a handler chosen by the item's type.
            if (relativeTouchPos.Y <= 54)
            {
                if (relativeTouchPos.X >= 272)
                {    // X cross button
                    Container.NotifAdapter.RemoveLastNotification();
                }
                else
                {
                    // Any type other than UnreadMessage goes to the missed-call handler.
                    if (notif.Type == NotifItem.NotifType.UnreadMessage)
                    {
                        if (PressedUnreadMessageEvent != null)
                            PressedUnreadMessageEvent(notif);
                    }
                    else
                    {
                        if (PressedMissedCallEvent != null)
                            PressedMissedCallEvent(notif);
                    }
                }
            }
        }

        /// <summary>
        /// Change animation parameters if it's time to do
        /// </summary>
        /// <param name="gameTime">Gametime object</param>
        public void Update(GameTime gameTime)
        {
            // Advances the shared animator and copies its sine coefficient into yPosCoef, which
            // Draw and GetNotifHeight then read.
            anim.Update(gameTime);

            yPosCoef = anim.GetSinCoef();
            // Refresh is requested only while animating, so redraws stop once the slide finishes.
            if (anim.State == Animator.StateType.Animating)
            {
                Engine.RefreshUpdate = true;
                Engine.RefreshDraw = true;
            }
        }

        /// <summary>
        /// Draws all elements from notification center to screen
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            NotifItem notif = Container.NotifAdapter.GetLastNotification();
            if (notif == null && hidingNotifItem == null)
                return;

            // During a slide, the item drawn underneath fades with alpha (1 − AnimCoef)², for
            // example an AnimCoef of 0.5 gives 0.25.
            if (anim.State == Animator.StateType.Animating)
            {
                if (hidingNotifItem == null)
                {
                    // When a new item arrives, the item at index 1 is drawn fully in place
                    // underneath, without the glow, while the newest item slides.
                    if (Container.NotifAdapter.Notifications.Count >= 2)
                    {
                        float alpha2 = (float)Math.Pow(1 - anim.AnimCoef, 2);
                        DrawNotification(spriteBatch, Container.NotifAdapter.Notifications[1], 1f, alpha2, false);
                    }
                    DrawNotification(spriteBatch, notif, yPosCoef, 1, drawActive);
                }
                else
                {
                    // While an item is removed, the item at index 0 stays drawn underneath as the
                    // copied item slides.
                    if (Container.NotifAdapter.Notifications.Count >= 1)
                    {
                        float alpha2 = (float)Math.Pow(1 - anim.AnimCoef, 2);
                        DrawNotification(spriteBatch, Container.NotifAdapter.Notifications[0], 1f, alpha2, false);
                    }
                    DrawNotification(spriteBatch, hidingNotifItem, yPosCoef, 1, drawActive);
                }
            }
            else
            {
                // When not animating, only the newest item is drawn, fully in place, and
                // hidingNotifItem is ignored.
                if (notif != null)
                    DrawNotification(spriteBatch, notif, 1, 1, drawActive);
            }
        }

        private void DrawNotification(SpriteBatch spriteBatch, NotifItem item, float yCoef, float alpha, bool drawActive)
        {
            float notifHeight = 48;
            // A yCoef of 0 puts the strip at −48, fully above the screen. A yCoef of 1 puts it at
            // 0, and 0.5 puts it at −24.
            float yPos = -notifHeight + yCoef * notifHeight;
            Vector2 iconPos = new Vector2(2, yPos + 2);
            // The blink flag chooses the glow background. Draw passes false for the item
            // underneath, so only the top item blinks.
            if (!drawActive)
            {
                Engine.Sprites.Draw(spriteBatch, ref txBackIcon, iconPos, alpha, 0);
            }
            else
            {
                Engine.Sprites.Draw(spriteBatch, ref txBackIconGlow, iconPos, alpha, 0);
            }
            if (item.Type == NotifItem.NotifType.UnreadMessage)
                Engine.Sprites.Draw(spriteBatch, ref txIconMessage, iconPos, alpha, 0);
            else
                Engine.Sprites.Draw(spriteBatch, ref txIconCall, iconPos, alpha, 0);

            // The banner starts at iconPos.X + 48, which is X = 50 for an icon at X = 2.
            Vector2 shadowPos = new Vector2(iconPos.X + 2 + 46, iconPos.Y);
            Engine.Sprites.Draw(spriteBatch, ref txBackShadow, shadowPos, alpha, 0);

            // With a = 17, the cross sits at X = 289 and Y = yPos + 17, and the title's maximum
            // width is 237.
            float a = 17;
            Vector2 txPos = new Vector2(320 - a - 14, yPos + a);
            Engine.Sprites.Draw(spriteBatch, ref txDismiss, txPos, alpha, 0);

            Color fontColor = Engine.GetFontColor();
            Vector2 textOffset = new Vector2(8, 5);
            // The title starts at X = 2 + 52 + 8 = 62 and Y = yPos + 7.
            Vector2 textPos = iconPos + new Vector2(52, 0) + textOffset;
            float maxWidth = 254 - a;
            Engine.Fonts.DrawString(spriteBatch, new FontParam(FontHelper.Type.SmallItem, false, false, 0), item.Title,
                textPos, alpha, 0, fontColor, maxWidth);
        }

        #endregion

        #region static members

        /// <summary>
        /// Notifcation sliding in/out animator
        /// </summary>
        private static Animator anim = new Animator(NEW_NOTIF_ANIM_TIME);
        /// <summary>
        /// The visible fraction of the strip's height, taken from the animator in Update.
        /// </summary>
        private static float yPosCoef = 0;
        private static NotifItem hidingNotifItem = null;

        private static Timer blinkTimer = null;
        /// <summary>
        /// The blink phase, toggled by the timer and passed to the top item's draw.
        /// </summary>
        private static bool drawActive = false;

        #endregion
    }
}
