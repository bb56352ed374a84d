using System;
using System.Linq;
using System.Threading;
using System.IO;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;
using RalreNor.Screens;
using RalreNor.Screens.Big;
using Android.Graphics;
using Android.Locations;
using RalreNor.Helpers;
using RalreNor.AndroidHelpers;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.AndroidHelpers.Services;
using RalreNor.AndroidHelpers.Receivers;
using Android.Views.Animations;
using Android.Hardware;
using Android.Content;
using Android.Content.PM;
using Java.Lang;
using Xamarin.InAppBilling;
using RalreNor.Licence;

namespace RalreNor
{
    /// <summary>
    /// SingleInstance routes relaunches of the running activity to OnNewIntent instead of OnCreate,
    /// and the listed ConfigChanges make rotation, keyboard and screen-size changes call
    /// OnConfigurationChanged without recreating the activity.
    /// </summary>
    [Activity(Label = "mobilePro", 
        AlwaysRetainTaskState = true,
        LaunchMode = LaunchMode.SingleInstance, 
        ScreenOrientation = ScreenOrientation.SensorLandscape,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.Keyboard | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden)]
    public class Activity1 : Microsoft.Xna.Framework.AndroidGameActivity
    {
        Game1 game;
        bool appIsOnBackground;
        private bool PauseWasLast;
        private bool ScreenOffWasCalled;
        bool acquireWakeLock;
        System.Timers.Timer refreshNavBarTimer;

        public static OrientListener OrientListener = new OrientListener();
        public static bool AlarmIntentReceived;
        public static Intent AlarmIntent = null;
        public static System.Diagnostics.Stopwatch LoadStopwatch;
        public static bool StopwatchLoaded = false;
        public static Activity1 Instance;

        public const string APP_VERSION = "1.22.0 (179)";

        public static bool IS_SILVER_APP = true;
        public static bool IS_ACTIVATE_LICENCE_SERVER = false;
        public static bool IS_ALIGATOR = false;
        public static bool IS_VALIDATE_IMEI = false;
        public static bool IS_SENIORTAB = false;
        public static bool IS_ORANGE = false;
        public static bool IS_JAPAN = false;
        public static bool IS_CSAS_PROTOTYPE = false;
        public static bool IS_TALTETRO_PROTOTYPE = false;
        public static bool IS_JALDARA = false;
        public static bool IS_RENDATEC = false;
        public static bool ALLOW_VR_MODE = false;

        public static bool ALLOW_BETA_LANGUAGES = false;
        public static bool ALLOW_UNFINISHED_FEATURES = false;

        protected override void OnCreate(Bundle bundle)
        {
            // Java exception logger
            ExceptionLogger.SetJavaUnhandledException(Java.Lang.Thread.CurrentThread());
            base.OnCreate(bundle);
            Engine.IsVRmode = false;
            IsoStorage.Save("VRMode_reset", "true"); // Always safely disabling the VR mode
            SilverEditionHelper.LoadApplicationState();

            Engine.Version = APP_VERSION;
            StopwatchLoaded = false;
            // The stopwatch must be started before InitializeAndroidLayout, which logs its elapsed
            // time.
            LoadStopwatch = new System.Diagnostics.Stopwatch();
            LoadStopwatch.Start();
            SMSHelper.OnCreate();
            BroadReceivers.OnCreate();
            BroadReceivers.ScreenStateReceiver.SetEvents(Action_ScreenOff, Action_ScreenOn);
            OrientListener.InitializeSensorListener(OrientationChangedMethod);
            // Instance is set before the layout and game are built, so code run during that
            // construction can already reach this activity.
            Instance = this;
            // This creates game, so it must run before game.RecalculateScreen below.
            InitializeAndroidLayout();

            NavigationBarUtils.LoadSettingsFromStorage();
            // The navigation bar is applied both before and after the screen is recalculated;
            // OnResume uses the same order.
            NavigationBarUtils.SetNavigationBar(Engine.SystemPanel);
            game.RecalculateScreen();
            NavigationBarUtils.SetNavigationBar(Engine.SystemPanel);

            AlarmIntentReceived = false;
            try
            {
                // receiveing intent from alarm notification
                AlarmIntentReceived = !string.IsNullOrEmpty(Intent.GetStringExtra("timeHour"));
                if (AlarmIntentReceived)
                {
                    AlarmIntent = Intent;
                }
                Android.Util.Log.Debug("AlarmService", "OnCreate, intent received: " + AlarmIntentReceived);
            }
            catch { }

            // volume keys control the ring stream
            this.VolumeControlStream = Android.Media.Stream.Ring;

            // initialize analytics
            GAService.GetGASInstance().Initialize(this);

            // Installing launcher shortcut
            if (IS_SENIORTAB)
            {
                // The launcher shortcut is only installed on SeniorTab builds.
                InstallShortcut();
            }
            game.Run(); // last: on Android Run() returns at once, on DesktopGL it runs the game until the window closes
        }

        void LogExceptionFromMonoGame(System.Exception ex)
        {
            ExceptionLogger.LogException(ex, false, true);
        }

        void InstallShortcut()
        {
            // install shortcut on desktop
            try
            {
                Context arg = Microsoft.Xna.Framework.Game.Activity.ApplicationContext;

                Intent shortcutIntent = new Intent("com.android.launcher3.action.INSTALL_SHORTCUT");
                ApplicationInfo appInfo = arg.ApplicationInfo;

                shortcutIntent.PutExtra(Intent.ExtraShortcutName, appInfo.Name);
                // Asks the launcher not to add a second shortcut if one already exists; every
                // failure in this method is swallowed.
                shortcutIntent.PutExtra("duplicate", false);

                ComponentName comp = new ComponentName(appInfo.PackageName, appInfo.ClassName);
                shortcutIntent.PutExtra(Intent.ExtraShortcutIntent, new Intent(Intent.ActionMain).SetComponent(comp));
                Intent.ShortcutIconResource icon = Intent.ShortcutIconResource.FromContext(arg, appInfo.Icon);
                shortcutIntent.PutExtra(Intent.ExtraShortcutIconResource, icon);
                arg.SendBroadcast(shortcutIntent);
            }
            catch { }
        }

        public void TrackScreen(string screenName)
        {
        }

        protected override void OnStart() {
            base.OnStart();

            Engine.IsActivityShown = true;

            // Set firstStarted flag
            var firstStartedFlag = "RalreNor_FirstStarted";
            // FirstStart is true only on the start that first writes the flag, so the install
            // event is tracked once per stored state.
            Engine.FirstStart = false;
            if (!IsoStorage.Contains(firstStartedFlag))
            {
                // Spaces in the edition label are replaced with underscores before it is sent as
                // the event label.
                string silverGold = AndroidPhoneUtils.GetSilverGoldInfo().Replace(" ", "_");
                GAService.GetGASInstance().Track_App_Event("statistics", "Installed", silverGold);
                IsoStorage.Save(firstStartedFlag, "true");
                Engine.FirstStart = true;
            }
        }

        protected override void OnStop()
        {
            // The game is notified before base.OnStop; OnPause follows the same order.
            game.OnStop();
            base.OnStop();
        }

        public void OnTouchPressedOverActivity(Vector2 touchPos)
        {
            game.OnTouchPressedOverActivity(touchPos);
        }

        private bool firstRunOfApp = true;

        #region Called by Android OS
        public override void OnWindowFocusChanged(bool hasFocus)
        {
            appIsOnBackground = !hasFocus; // possible val: false -> app started,   true -> another program was started
            // The first focus gain after launch does not call AppGotFocus; firstRunOfApp is
            // cleared on any focus change, including a loss.
            if (!appIsOnBackground && !firstRunOfApp)
            {
                game.AppGotFocus();
            }

            // Notify Pause
            if (appIsOnBackground)
            {
                game.AppDeactivationStarted();
            }

            firstRunOfApp = false;
            base.OnWindowFocusChanged(hasFocus);
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            game.OnConfigurationChanged();

            base.OnConfigurationChanged(newConfig);
        }

        protected override void OnNewIntent(Intent intent)
        {
        	try
        	{
	        	// An intent carrying a non-empty "timeHour" extra comes from the alarm
	        	// notification. The wake lock is acquired before the game handles it.
	        	if(!string.IsNullOrEmpty(intent.GetStringExtra("timeHour")))
	        	{
	            	game.AcquireWakeLock();
	            	// coming from notification of Alarm
	            	game.OnAlarmStartIntent(intent);
	        	}
	        	else
		        {
		        	// A relaunch without alarm data is treated as a home button press only while
		        	// the window has focus.
		        	if (!appIsOnBackground) 
		            {
		            	game.HomeButtonPressed();
		            }
		        }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex,false,true);
            }
        }
        #endregion

        #region Acquire WakeLock methods

        void Action_ScreenOff()
        {
            // ScreenOffWasCalled becomes true only when the screen turns off after a pause with no
            // resume in between, because OnResume clears PauseWasLast.
            if (PauseWasLast)
            {
                PauseWasLast = false;
                ScreenOffWasCalled = true;
            }
        }

        void Action_ScreenOn()
        {
        }
        #endregion

        protected override void OnPause() {

            // The paused flag is set first in OnPause and cleared first in OnResume, so the game
            // view sees it before any other pause or resume work.
            MonoGameAndroidGameView.AppIsPaused = true;

            PauseWasLast = true;
            ScreenOffWasCalled = false;
            Engine.IsActivityShown = false;
            // stop speaking on pause
            TTS.StopSpeaking();
            game.OnPause();
            base.OnPause();
        }

        protected override void OnResume()
        {
            MonoGameAndroidGameView.AppIsPaused = false;

            // initial navigation bar
            NavigationBarUtils.SetNavigationBar(Engine.SystemPanel);
            game.RecalculateScreen();

            NavigationBarUtils.SetNavigationBar(Engine.SystemPanel);

            Engine.IsActivityShown = true;
            // The rate counter, edition dialog, licence activation and IMEI check run only once a
            // language is loaded.
            if (Engine.Lang != null)
            {
                UpdateRateHelper.IncrementCounter();
                if (Activity1.IS_SILVER_APP)
                    SilverEditionHelper.HandleDialog();

                // Licence activation is skipped on SeniorTab builds even when the licence server
                // is enabled.
                if (Activity1.IS_ACTIVATE_LICENCE_SERVER && !Activity1.IS_SENIORTAB)
                {
                    LicenceHelper.LazyActivateDevice();
                }

                if (Activity1.IS_VALIDATE_IMEI)
                {
                    ValidateImeiHelper.ValidateImei();
                }
            }
            
            
            PauseWasLast = false;
            if (Engine.Lang != null)
            {
                Engine.Lang.UpdateSpecialCharactersSettings(Engine.Lang.GetLoadedLanguage());
            }

            if (Activity1.IS_SILVER_APP)
            {
                InappHelper.OnResume();
            }

            game.OnResume();
            base.OnResume();
            // The system notification panel is set only after base.OnResume has run.
            NavigationBarUtils.SetSystemNotificationPanel();
        }


        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (Activity1.IS_SILVER_APP)
            {
                InappHelper.HandleActivityResult(requestCode, resultCode, data);
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            try
            {
                // Results are forwarded only on Android 6 and newer, and only with a non-empty
                // grant array; an interrupted request returns an empty one. Exceptions are logged
                // so base is always called.
                if (PermissionHelper.IsAndroid6AndNewer() && grantResults.Length > 0)
                {
                    PermissionHelper.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex,false,true);
            }
            
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnDestroy()
        {
            BroadReceivers.OnDestroy();

            // In-app billing is used only in the silver edition; its resume, activity-result and
            // teardown calls are all gated by the same flag.
            if(Activity1.IS_SILVER_APP)
                InappHelper.DestroyServiceConnection();

            base.OnDestroy();
        }

        private void InitializeAndroidLayout()
        {
            game = new Game1();
            
            // The game exposes its drawing surface through its service container as a View.
            View gameView = (View)(game.Services.GetService(typeof(View)));

            System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
            timer.Start();
            InitializeCameraLayout();
            // FrameLayout draws later children on top: the game view is at the bottom, then the
            // camera preview, the photo and flash buttons, and the transparent black overlay is
            // topmost.
            LayoutBack = new FrameLayout(Android.App.Application.Context);
            LayoutBack.RemoveAllViews();
            LayoutBack.AddView(gameView);
            LayoutBack.AddView(CamRelLayout);
            LayoutBack.AddView(CamButtonLayout);
            LayoutBack.AddView(CamFlashLayout);
            LayoutBack.AddView(CamBlackLayout);
            SetContentView(LayoutBack);
            Android.Util.Log.Debug("LOAD", "Activity1: setting FrameLayout (ms): " + timer.ElapsedMilliseconds.ToString() + ", Activity1 time: " + LoadStopwatch.ElapsedMilliseconds);
            timer.Stop();
        }

        public static Android.Views.SurfaceView CamSurfaceView;
        public static RelativeLayout CamRelLayout;
        public static RelativeLayout CamBlackView;
        public static RelativeLayout CamBlackLayout;
        public static RelativeLayout CamButtonLayout;
        ImageButton btnPhoto;
        private bool flashActive = true;
        private RelativeLayout rotateCam;
        private int lastAngle = 0;
        public static RelativeLayout CamFlashLayout;
        ImageButton btnFlash;
        private RelativeLayout rotateFlash;
        public bool CamLayoutInitialized;
        public FrameLayout LayoutBack;

        public void InitializeCameraLayout()
        {
            CamSurfaceView = new Android.Views.SurfaceView(Android.App.Application.Context);
            // The media-overlay Z order composites the preview surface above a regular SurfaceView
            // in the same window but below the window's own views.
            CamSurfaceView.SetZOrderMediaOverlay(true);
            CamSurfaceView.Visibility = Android.Views.ViewStates.Invisible;
            
            CamRelLayout = new RelativeLayout(Android.App.Application.Context);
            // The bottom padding leaves a strip uncovered by the preview, scaled by Engine.Scale;
            // for example, Scale 1.5 gives 114 px.
            CamRelLayout.SetPadding(0, 0, 0, (int)(76 * Engine.Scale));
            
            CamRelLayout.AddView(CamSurfaceView);

            CamBlackLayout = new RelativeLayout(Android.App.Application.Context);
            CamBlackLayout.SetPadding(0, 0, 0, (int)(76 * Engine.Scale));

            CamBlackView = new RelativeLayout(Android.App.Application.Context);
            RelativeLayout.LayoutParams paramsBlack = new RelativeLayout.LayoutParams(
                ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.FillParent);
            CamBlackView.LayoutParameters = paramsBlack;
            CamBlackView.SetPadding(0, 0, 0, 0);
            CamBlackView.SetBackgroundColor(Android.Graphics.Color.Black);
            // Alpha 0 hides the black view, but the layout stays Visible and keeps its touch
            // listener, so it still receives touches.
            CamBlackView.Alpha = 0; // totally transparent

            CamBlackLayout.AddView(CamBlackView);

            CamBlackLayout.Visibility = Android.Views.ViewStates.Visible;
            CamBlackLayout.SetOnTouchListener(new MyOnTouchListener());

            //Take photo button
            CamButtonLayout = new RelativeLayout(Android.App.Application.Context);
            btnPhoto = new ImageButton(Android.App.Application.Context);
            Android.Graphics.Drawables.StateListDrawable states = new Android.Graphics.Drawables.StateListDrawable();
            // StateListDrawable uses the first matching state, so the pressed state comes first
            // and the empty state set must stay last as the fallback.
            states.AddState(new int[] { Android.Resource.Attribute.StatePressed },
                Resources.GetDrawable(Resource.Drawable.camera_btn_black));
            states.AddState(new int[] { Android.Resource.Attribute.StateFocused },
                Resources.GetDrawable(Resource.Drawable.camera_btn));
            states.AddState(new int[] { },
                Resources.GetDrawable(Resource.Drawable.camera_btn));
            btnPhoto.SetImageDrawable(states);
            btnPhoto.SetBackgroundColor(Android.Graphics.Color.Transparent);
            paramsBlack = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.FillParent);
            btnPhoto.LayoutParameters = paramsBlack;
            btnPhoto.SetPadding(0, 0, 0, 0);
            btnPhoto.SetScaleType(Android.Widget.ImageView.ScaleType.FitXy);
            btnPhoto.Click += PhotoButtonClicked;

            rotateCam = new RelativeLayout(Android.App.Application.Context);
            rotateCam.AddView(btnPhoto);

            // This padding is fixed at 100 px on every side and is not scaled by Engine.Scale.
            CamButtonLayout.SetPadding(100, 100, 100, 100);
            CamButtonLayout.AddView(rotateCam);

            CamButtonLayout.Visibility = Android.Views.ViewStates.Invisible;

            //Use/remove flash button
            CamFlashLayout = new RelativeLayout(Android.App.Application.Context);
            

            flashActive = true;
            string camFlashSetting = IsoStorage.Load("camera_flash_on");
            // Flash defaults to on; only a stored "false" turns it off, and a missing or other
            // value keeps it on.
            if (camFlashSetting != null && camFlashSetting == "false")
            {
                flashActive = false;
            }
            
            btnFlash = new ImageButton(Android.App.Application.Context);
            // btnFlash must exist before this call, which sets its image from flashActive.
            SetFlashButtonTexture();
            paramsBlack = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.FillParent);
            btnFlash.SetBackgroundColor(Android.Graphics.Color.Transparent);
            btnFlash.LayoutParameters = paramsBlack;
            btnFlash.SetPadding(0, 0, 0, 0);
            btnFlash.SetScaleType(Android.Widget.ImageView.ScaleType.FitXy);
            btnFlash.Click += FlashButtonClicked;

            rotateFlash = new RelativeLayout(Android.App.Application.Context);
            rotateFlash.AddView(btnFlash);

            CamFlashLayout.SetPadding(100, 100, 100, 100);
            CamFlashLayout.AddView(rotateFlash);

            CamFlashLayout.Visibility = Android.Views.ViewStates.Invisible;
        }

        void PhotoButtonClicked(object sender, System.EventArgs e)
        {
            CameraScreen phot = GetPhotoScreen();
            phot.TakeAndSavePhoto();
        }

        void FlashButtonClicked(object sender, System.EventArgs e)
        {
            flashActive = !flashActive;
            SetFlashButtonTexture();
            Screens.Container.PressKey();

            CameraScreen phot = GetPhotoScreen();
            phot.SetFlashMode(flashActive);
        }

        private void SetFlashButtonTexture()
        {
            if (flashActive)
                btnFlash.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.flash));
            else
                btnFlash.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.flash_disabled));

        }

        private RalreNor.Screens.Big.CameraScreen GetPhotoScreen()
        {
            // If no camera screen matches the ID, FirstOrDefault yields a default pair whose Value
            // is null, so null is returned.
            return (RalreNor.Screens.Big.CameraScreen)(RalreNor.Screens.Container.BigScreens.Where(s => s.Key == RalreNor.Screens.Container.GetID(RalreNor.Screens.Container.Type.Camera)).FirstOrDefault().Value);
        }

        private void OrientationChangedMethod(OrientListener.OrientType orient)
        {
            // Portrait gives 0, LeftLandscape 90, UpsideDown 180 and RightLandscape 270; any other
            // value leaves 0.
            int angle = 0;

            if (orient == OrientListener.OrientType.Portrait)
                angle = 0;
            else if (orient == OrientListener.OrientType.LeftLandscape)
                angle = 90;
            else if (orient == OrientListener.OrientType.UpsideDown)
                angle = 180;
            else if (orient == OrientListener.OrientType.RightLandscape)
                angle = 270;

            // Keeps the rotation span at 90 degrees across the 0/270 boundary. For example, 270 to
            // 0 becomes 270 to 360, and 0 to 270 becomes 360 to 270, rather than a 270-degree turn
            // the other way.
            if (lastAngle == 270 && angle == 0)
                angle = 360;
            if (lastAngle == 0 && angle == 270)
                lastAngle = 360;

            RotateAnimation animationLay = new RotateAnimation(
                lastAngle, angle, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f);
            // A zero duration with FillAfter applies the new angle at once and keeps it after the
            // animation ends, so the buttons stay turned.
            animationLay.Duration = 0;
            animationLay.FillAfter = true;
            RotateAnimation animationSText = new RotateAnimation(
                lastAngle, angle, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f);
            animationSText.Duration = 0;
            animationSText.FillAfter = true;

            // 360 is folded back to 0 only after both animations are built, so lastAngle is always
            // 0, 90, 180 or 270 for the next call.
            if (angle == 360)
                angle = 0;
            lastAngle = angle;
            rotateCam.StartAnimation(animationLay);
            rotateFlash.StartAnimation(animationSText);
            game.OrientationChanged(orient);
            Engine.Game.ResumeGameLoop();
        }
    }
}
