/*
 * Drives the device's camera flash as a torch on a full screen with a single on/off toggle button.
 * Navigating to the screen, or resuming with camera permission, opens the camera on a
 * BackgroundWorker, starts a preview and sets torch flash mode; leaving or pausing the screen
 * stops the preview and releases the camera. A lock object guards the shared camera field, so a
 * start and a stop never run their camera steps at the same time. While the worker runs, warmingUp
 * hides the button and Draw shows a loading label; taps on the button or the middle area flip
 * turnedOn and start or stop the light.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RalreNor.Helpers;
using RalreNor.Screens.Components;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.Helpers.FontHelpers;
using Microsoft.Xna.Framework.Input.Touch;
using Android.Hardware;
using System.ComponentModel;
using RalreNor.AndroidHelpers;
using RalreNor.AndroidHelpers.Listeners;

namespace RalreNor.Screens.Big
{
    public class FlashlightScreen : Screen
    {
        private List<ToggleButtonItem> items = new List<ToggleButtonItem>();
        private AbsButtonItem hoverItem;
        private static Texture2D txActive;
        private static Texture2D txInactive;
        /// <summary>
        /// Update forces this to false whenever no camera is open, so it only stays true once the
        /// background open has succeeded.
        /// </summary>
        private bool turnedOn = true;
        private object flashlightLock = new object();
        private Android.Hardware.Camera camera;
        /// <summary>
        /// True from launching the background start until its completion handler runs; Draw uses it
        /// to swap the button for a loading label.
        /// </summary>
        private bool warmingUp = false;

        public FlashlightScreen(string ID, string title = "") : base(ID, title)
        {
        }

        public override void Initialize()
        {
            items = new List<ToggleButtonItem>();

            items.Add(new ToggleButtonItem(Vector2.Zero, "light_on", null));
            turnedOn = true;

            // Top of the button bar in base coordinates; with a base height of 480, the button
            // sits at y 358.
            float barHeight = Engine.GetBaseHeight() - 76 - 46;
            float separator = 52f;
            for (int i = 0; i < items.Count; i++)
            {
                items[i].ActualizePosition(new Vector2(6f, barHeight + i * separator), false, false);
            }

            // Presses on the button's text and on its icon go to the same toggle handler.
            items[0].ContentPressedEvent += PressedOnOffButton;
            items[0].IconPressedEvent += PressedOnOffButton;
            // The button starts in the off state even though turnedOn is true; StartFlashlightBG
            // switches it on once the camera is lit.
            items[0].Title = Engine.Lang.Get("light_off");
            items[0].Checked = false;
        }

        protected override void OnNavigated(bool firstNavigation)
        {
            // On Android 6 and newer without camera permission, only the dialog is shown and the
            // light is not started.
            if(PermissionHelper.IsAndroid6AndNewer() && !PermissionHelper.HasPermission(PermissionHelper.RequestID.Camera))
            {
                PermissionHelper.ShowCameraPermissionsDialog();
            }
            else
            {
                StartFlashlight();
            }

            base.OnNavigated(firstNavigation);
        }

        private void StartFlashlight()
        {
            var bgw = new BackgroundWorker();
            bgw.DoWork += (sender, e) => { this.StartFlashlightBG(); };
            bgw.RunWorkerCompleted += StartFlashlightBG_Completed;
            bgw.RunWorkerAsync();
            // RunWorkerCompleted clears this flag again, including when the device has no flash
            // and the worker returns at once.
            this.warmingUp = true;
        }

        public void StartFlashlightBG()
        {
            if (!AndroidPhoneUtils.HasCameraFlash())
                return;
            
            try
            {
                lock (flashlightLock)
                {
                    // A camera that is already open is left alone, so repeated starts never open
                    // it twice.
                    if (camera != null)
                        return;
                    
                    camera = Android.Hardware.Camera.Open();

                    // FIX for Samsung S5 (S5 Neo) and some GALAXY SIII
                    try
                    {
						if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Honeycomb)
						{
							// Any failure while attaching the preview texture is swallowed so
							// torch setup still continues.
							this.camera.SetPreviewTexture(new Android.Graphics.SurfaceTexture(0));
						}
                    }
                    catch
                    { }

                    // The preview is started before the flash mode is set to torch.
                    camera.StartPreview();
                    Android.Hardware.Camera.Parameters p = camera.GetParameters();
                    p.FlashMode = Android.Hardware.Camera.Parameters.FlashModeTorch;
                    camera.SetParameters(p);
                    
                    // Button state is updated from the worker thread while still holding the lock.
                    this.turnedOn = true;
                    items[0].Title = Engine.Lang.Get("light_on");
                    items[0].Checked = true;
                }
            }
            catch (Exception e)
            {
                // Errors are logged, not rethrown, so the worker still completes and warmingUp is
                // cleared.
                ExceptionLogger.LogException(e, false, true);
            }

            
        }

        private void StartFlashlightBG_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Resumes the game loop and lets Draw show the button again.
            Engine.Game.ResumeGameLoop();
            this.warmingUp = false;
        }

        public override void OnNavigatedFrom_Started()
        {
            StopFlashLight();
            base.OnNavigatedFrom_Started();
        }

        public void StopFlashLight()
        {
            try
            {
                lock (flashlightLock)
                {
                    // With no open camera there is nothing to stop, so pause, leave and toggle
                    // calls can all reach here and return early.
                    if (camera == null)
                        return;
                    
                    Android.Hardware.Camera.Parameters p = camera.GetParameters();
                    p.FlashMode = Android.Hardware.Camera.Parameters.FlashModeOff;
                    camera.StopPreview();
                    camera.Release();
                    // Clearing the field lets the next start open the camera again and makes
                    // Update report the light as off.
                    this.camera = null;

                    this.turnedOn = false;
                    items[0].Title = Engine.Lang.Get("light_off");
                    items[0].Checked = false;
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, false, true);
            }
            
        }

        public override void ResetScreen()
        {
        }

        public override void LoadContent(ContentManager content)
        {
            txActive = Engine.Sprites.LoadTexture("svitilna_active", ref txActive, true);
            txInactive = Engine.Sprites.LoadTexture("svitilna_inactive", ref txInactive);

            // ONLY 1 BUTTON

            foreach (var item in items)
            {
                item.LoadContent();
            }
        }

        public override void OnPause()
        {
            StopFlashLight();
        }

        public override void OnResume()
        {
            // Restarts the light only if this screen is the big screen currently shown and camera
            // permission is held.
            if (Container.anim.State == Animator.StateType.BigScreen && Container.SelectedBig.ID == Container.GetID(Container.Type.Flashlight))
            {
                if (PermissionHelper.HasPermission(PermissionHelper.RequestID.Camera))
                {
                    StartFlashlight();
                }
            }
        }

        public override void HandleTouch(List<TouchLocation> tc)
        {
            // Only the first newly pressed touch is considered, because the loop breaks after it.
            foreach(var touchLoc in tc.Where(t => t.State == TouchLocationState.Pressed))
            {
                var touchPos = touchLoc.Position / Engine.Scale;
                // A tap between y 75 and the top of the button bar, in base coordinates, toggles
                // the light like the button does.
                if (touchPos.Y > 75f && touchPos.Y < Engine.GetBaseHeight() - 76 - 46)
                {
                    PressedOnOffButton();
                }
                break;
            }
        }

        public void PressedOnOffButton(AbsButtonItem item)
        {
            PressedOnOffButton();
        }

        public void PressedOnOffButton()
        {
            // Without permission the dialog is shown and the on/off state is left unchanged.
            if (! PermissionHelper.HasPermission(PermissionHelper.RequestID.Camera))
            {
                PermissionHelper.ShowCameraPermissionsDialog();
                return;
            }

            Container.PressKey();
            // The flag and checkbox flip first; StartFlashlightBG or StopFlashLight then set them
            // again to match the camera.
            turnedOn = !turnedOn;
            items[0].Checked = turnedOn;
            if (turnedOn)
                StartFlashlight();
            else
                StopFlashLight();
        }

        public override void TouchPressed(Vector2 screenTouchPosition)
        {
            AbsButtonItem[] arrItems = new AbsButtonItem[] {
                items[0],
            };

            // hoverItem is passed by reference so the helper can track which item the touch is
            // over between press, confirm and deactivate.
            TTS.HandleTouchPressedOnItems(screenTouchPosition, arrItems, ref this.hoverItem);
        }

        public override void TouchConfirmed(Vector2 screenTouchPosition)
        {
            AbsButtonItem[] arrItems = new AbsButtonItem[] {
                items[0],
            };

            TTS.HandleTouchConfirmedOnItems(screenTouchPosition, arrItems, ref this.hoverItem);
        }

        public override void DeactivateButtons()
        {
            TTS.HandleTouchDeactivateButtons(ref this.hoverItem);
        }

        public override void Update(GameTime gameTime)
        {
            // While the background open is still running the camera is null, so the inactive
            // picture shows until it finishes.
            if (this.camera == null)
                this.turnedOn = false;

            TTS.UpdateItems(new AbsButtonItem[] {
                items[0],
            }, gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            // Space between the 75-unit top area and the button bar; with a base height of 480 it
            // is 283, and want is 75 + 141.5 - 17.6875 = 198.8125.
            float barHeight = Engine.GetBaseHeight() - 75 - 76 - 46;
            var want = 75f + barHeight / 2f - (barHeight / 16f);
            var parchPos = new Vector2(160f, want);

            if (turnedOn)
                Engine.Sprites.DrawCenter(spriteBatch, ref txActive, parchPos, Vector2.One, alpha, xMoveCoef, SpriteEffects.None);
            else
                Engine.Sprites.DrawCenter(spriteBatch, ref txInactive, parchPos, Vector2.One, alpha, xMoveCoef, SpriteEffects.None);

            var fontParam = new FontParam(FontHelper.Type.SmallItem);
            // The status text sits 150 units below the centre of the flashlight picture.
            var posAvail = parchPos + new Vector2(0, 150);
            string info = "";
            Color col = Engine.GetGrayFontColor();
            // The label stays empty unless the camera is still warming up, but the empty string is
            // still drawn.
            if (this.warmingUp)
                info = Engine.Lang.Get("loading") + "...";
            Engine.Fonts.DrawStringCenter(spriteBatch, fontParam, info, posAvail, alpha, xMoveCoef, col);

            // The button is hidden while the background start is running, so it cannot be pressed
            // mid-start.
            if (!warmingUp)
                items[0].Draw(spriteBatch, false, alpha, xMoveCoef);
        }
    }
}
