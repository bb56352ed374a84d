/*
 * Runs a live camera preview in native Android views layered over the game screen. Navigating to
 * the screen or resuming it starts the camera when permission allows: a background worker opens
 * the preview, then the UI thread sizes the surface view to the preview's aspect ratio, positions
 * the shutter and flash layouts by padding, and starts the preview. Leaving or pausing stops the
 * preview and hides the buttons, and hideCameraButtons lets a start that is still running stop
 * itself once it finishes. The game-side Draw shows only a loading or inactive message, and
 * touches over the native views are matched against rectangles computed during layout.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RalreNor.Helpers;
using RalreNor.AndroidHelpers.Callbacks;
using RalreNor.AndroidHelpers;
using RalreNor.Helpers.FontHelpers;
using Android.App;
using Android.Widget;
using Android.Views;
using System.Timers;
using RalreNor.AndroidHelpers.Listeners;

namespace RalreNor.Screens.Big
{
    public class CameraScreen : Screen
    {
        GraphicsDevice device;

        int width;
        int height;

        CamSurfaceHolder camSurfaceHolder = new CamSurfaceHolder();
        bool startedLoadingItems;

        Rectangle rectCamButton;
        Rectangle rectFocusButton;

        Timer asyncTimer;

        bool hideCameraButtons;
        bool hasCameraPermission;

        public CameraScreen(string ID, GraphicsDevice device, string title = "")
            : base(ID, title)
        {
            this.device = device;

            // Preview area in device pixels: 320 base units wide and the base height minus 151
            // units tall.
            width = (int)(320 * Engine.Scale);
            height = (int)((Engine.GetBaseHeight() - 75 - 76) * Engine.Scale);
        }

        protected override void OnNavigated(bool firstNavigation)
        {

            // On Android 6 and newer, this records whether permission is held and shows the
            // permission dialog, without starting the camera here. Older versions start the camera
            // at once.
            if (PermissionHelper.IsAndroid6AndNewer())
            {
                hasCameraPermission = PermissionHelper.HasPermission(PermissionHelper.RequestID.Camera);
                PermissionHelper.ShowCameraPermissionsDialog();
            }
            else
            {
                hasCameraPermission = true;
                StartCamera();
            }
        }

        public override void OnNavigatedFrom_Started()
        {
            // Stops at once and marks the buttons hidden, so a start still in progress will stop
            // again when it completes.
            StopCameraReading();
            hideCameraButtons = true;
        }

        public override void OrientationChanged(OrientListener.OrientType orient)
        { }

        public void StartCamera()
        {
            // Clears the hide flag, opens the camera off the UI thread and starts orientation
            // reading; StopCameraReading undoes these steps.
            hideCameraButtons = false;

            BackgroundWorker bw = new BackgroundWorker();

            bw.DoWork += StartCameraBG;
            bw.RunWorkerCompleted += StartCameraBG_Completed;

            bw.RunWorkerAsync();

            Activity1.OrientListener.StartSensorReading();
        }
        private void StartCameraBG(object sender, DoWorkEventArgs e)
        {
            // Set on the worker thread; Draw shows the loading text until StartPreview succeeds.
            startedLoadingItems = true;

            Android.Hardware.Camera.Size size = camSurfaceHolder.InitializeCameraPreview(width, height);

            e.Result = size;
        }

        private void StartCameraBG_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            var activity = (Activity)Microsoft.Xna.Framework.Game.Activity;
            activity.RunOnUiThread(() =>
            {

                int realHeight = height;
                try
                {
                    Android.Hardware.Camera.Size size = (Android.Hardware.Camera.Size)e.Result;

                    // Fits the preview ratio to the fixed width: a 640 × 480 preview size on a 480
                    // px wide view gives 480 × 640 / 480 = 640 px of height. If the size cannot be
                    // read, realHeight keeps the default height.
                    realHeight = (int)(width * ((float)size.Width / (float)size.Height));

                    RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(width, realHeight);
                    Activity1.CamSurfaceView.LayoutParameters = lp;
                }
                catch (Exception ex)
                {
                    ExceptionLogger.LogException(ex, false, true);
                }

                // Every value here is in device pixels. excessHeight is half of the height left
                // after a 63-unit bottom strip, so placing realHeight / 2 above and below it
                // centers the preview there; freeSpaceUnderPhoto is the space left below that
                // centered preview.
                try
                {
                    int camButtonSize = (int)(68 * Engine.Scale);
                    int leftPadding = (int)(320 * Engine.Scale - camButtonSize) / 2;
                    float bottomPadding = 13 * Engine.Scale;

                    int flashPadding = (int)(106 * Engine.Scale);
                    int relFlashPadding = (int)(7 * Engine.Scale);

                    float yDistance = 76 * Engine.Scale;
                    float bottomWhite = 63 * Engine.Scale;
                    float excessHeight = (Engine.GetBaseHeight() * Engine.Scale - bottomWhite) / 2;

                    float relLayoutBottomPos = excessHeight + realHeight / 2f;
                    float freeSpaceUnderPhoto = Engine.GetBaseHeight() * Engine.Scale - relLayoutBottomPos;
                    // The centered layout is kept only when more than 76 units remain below the
                    // preview.
                    if (freeSpaceUnderPhoto > yDistance)
                    {
                        float topPadding = excessHeight - (realHeight / 2f);

                        Activity1.CamRelLayout.SetPadding(0, (int)topPadding, 0, (int)freeSpaceUnderPhoto);
                        // rectFocusButton covers the whole preview and rectCamButton covers the
                        // shutter; OnTouchPressedOverActivity tests touches against both.
                        rectFocusButton = Rect.Get(0, topPadding, width, realHeight);

                        // The shutter is centered horizontally, and its bottom edge sits 13 units
                        // above the preview's bottom edge.
                        int bottomPosButton = (int)freeSpaceUnderPhoto + (int)bottomPadding;
                        int relLayoutTopPos = (int)(Engine.GetBaseHeight() * Engine.Scale - bottomPosButton - camButtonSize);
                        Activity1.CamButtonLayout.SetPadding(leftPadding, relLayoutTopPos, leftPadding, bottomPosButton);
                        rectCamButton = Rect.Get(leftPadding, relLayoutTopPos, camButtonSize, camButtonSize);

                        // Compared with the shutter, the flash layout gets 113 more units of left
                        // padding (106 + 7) and 14 more of top padding.
                        Activity1.CamFlashLayout.SetPadding(leftPadding + flashPadding + relFlashPadding, relLayoutTopPos + 2 * relFlashPadding, leftPadding - flashPadding + relFlashPadding, bottomPosButton);
                    }
                    else
                    {
                        // Otherwise, a negative top padding moves the preview up so that its
                        // bottom ends 76 units above the screen bottom, and the button row is
                        // anchored to that gap.
                        int topPadding = realHeight - ((int)(Engine.GetBaseHeight() * Engine.Scale) - (int)yDistance);

                        Activity1.CamRelLayout.SetPadding(0, -topPadding, 0, (int)yDistance);
                        rectFocusButton = Rect.Get(0, -topPadding, width, realHeight);

                        int bottomPosButton = (int)yDistance + (int)bottomPadding;
                        int relLayoutTopPos = (int)(Engine.GetBaseHeight() * Engine.Scale - bottomPosButton - camButtonSize);
                        Activity1.CamButtonLayout.SetPadding(leftPadding, relLayoutTopPos, leftPadding, bottomPosButton);
                        rectCamButton = Rect.Get(leftPadding, relLayoutTopPos, camButtonSize, camButtonSize);

                        Activity1.CamFlashLayout.SetPadding(leftPadding + flashPadding + relFlashPadding, relLayoutTopPos + 2 * relFlashPadding, leftPadding - flashPadding + relFlashPadding, bottomPosButton);
                    }

                    Activity1.CamSurfaceView.Visibility = ViewStates.Visible;
                    Activity1.CamButtonLayout.Visibility = ViewStates.Visible;

                    // The flash control is shown only on devices that report a flash.
                    if (AndroidPhoneUtils.HasCameraFlash())
                        Activity1.CamFlashLayout.Visibility = ViewStates.Visible;
                }
                catch (Exception ex)
                {
                    ExceptionLogger.LogException(ex, false, true);
                }

                // Each stage has its own try, so a failure in sizing or layout is logged and the
                // preview is still attempted.
                try
                {
                    camSurfaceHolder.StartPreview();
                    // The loading text stays on screen if StartPreview throws.
                    startedLoadingItems = false;
                }
                catch (Exception ex)
                {
                    ExceptionLogger.LogException(ex, false, true);
                }

                // Handles a leave or pause that happened while the worker was still running.
                if (hideCameraButtons)
                    StopCameraReading();
            });
        }

        private void asyncTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Turns the timer off on its first tick, so it fires once each time it is enabled.
            asyncTimer.Enabled = false;
        }

        public override void OnPause()
        {
            StopCameraReading();
            hideCameraButtons = true;
        }

        private void StopCameraReading()
        {
            // The shutter layout becomes visible only after a completed start, so its visibility
            // marks a running preview; otherwise the stop call is skipped.
            if (Activity1.CamButtonLayout.Visibility == ViewStates.Visible)
                camSurfaceHolder.StopCameraPreview();

            Activity1.OrientListener.StopReading();

            // The surface view's visibility is left unchanged; only the shutter and flash controls
            // are hidden.
            Activity1.CamButtonLayout.Visibility = ViewStates.Invisible;

            Activity1.CamFlashLayout.Visibility = ViewStates.Invisible;

        }

        public override void OnResume()
        {
            // Restarts only when the animator shows a big screen, that screen is this camera
            // screen, and permission is held now.
            if (Container.anim.State == Animator.StateType.BigScreen && Container.SelectedBig.ID == Container.GetID(Container.Type.Camera))
            {
                hasCameraPermission = PermissionHelper.HasPermission(PermissionHelper.RequestID.Camera);
                if (hasCameraPermission)
                {
                    StartCamera();
                }
            }
        }




        public void SetFlashMode(bool flashActive)
        {
            camSurfaceHolder.SetFlashMode(flashActive);
        }
        public override void OnTouchPressedOverActivity(Vector2 touchPos)
        {
            // touchPos is compared with rectangles in device pixels. A press on the shutter dims
            // CamBlackView to half alpha; a press elsewhere on the preview requests focus, and any
            // focus error is ignored.
            if (rectCamButton.Contains(touchPos))
                Activity1.CamBlackView.Alpha = 0.5f;
            else if (rectFocusButton.Contains(touchPos))
            {
                try { camSurfaceHolder.Focus(); }
                catch { }

            }

            base.OnTouchPressedOverActivity(touchPos);
        }

        public void TakeAndSavePhoto()
        {
            // Marks the gallery adapter for refresh before the capture starts.
            Container.GalAdapter.RefreshAdapter = true;
            camSurfaceHolder.TakeAndSavePhoto();
        }

        public override void Initialize()
        { }

        public override void LoadContent(ContentManager content)
        {
        }
        public override void HandleTouch(List<TouchLocation> tc)
        { }

        public override void Update(GameTime gameTime)
        { }

        public override void ResetScreen()
        { }



        public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            // Messages are centered at x 160, halfway down the base height minus 76.
            Vector2 posCenter = new Vector2(160, (Engine.GetBaseHeight() - 76) / 2f);
            if (startedLoadingItems)
                Engine.Fonts.DrawStringCenter(spriteBatch, new FontParam(FontHelper.Type.SmallItem), Engine.Lang.Get("loading") + "...", posCenter, alpha, xMoveCoef, Engine.GetGrayFontColor());


            // "Inactive" appears only when permission is missing, the shutter is not visible and
            // nothing is loading.
            if (!hasCameraPermission && Activity1.CamButtonLayout.Visibility != ViewStates.Visible && !startedLoadingItems)
                Engine.Fonts.DrawStringCenter(spriteBatch, new FontParam(FontHelper.Type.SmallItem),
                    Engine.Lang.Get("inactive"),
                    posCenter, alpha, xMoveCoef, Engine.GetGrayFontColor());
        }
    }
}
