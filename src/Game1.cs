/*
 * Runs the MonoGame loop for an Android app whose screens live in a Container, and makes that loop
 * event-driven: touch, back, volume, timer, focus and device-reset handlers set
 * Engine.RefreshUpdate or Engine.RefreshDraw and call ResumeGameLoop, and Update pauses the game
 * view again once nothing is pending. Update also retries graphics changes that failed and, after
 * a device reset, reloads sprites and refreshes container graphics before normal updating
 * continues. Draw renders the container straight to the screen, or in VR mode through DrawVR's
 * chain of render targets that ends in a distortion shader. A one-second timer on a worker thread
 * wakes the loop when the shown minute or the battery state changes.
 */
using Android.Media;
using Android.OS;
using Android.Telephony;
using RalreNor.AndroidHelpers;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.Helpers;
using RalreNor.Helpers.FontHelpers;
using RalreNor.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Database;

namespace RalreNor
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class Game1 : Game
    {
        /// <summary>
        /// Distortion shader for the final VR pass, loaded on first use by InitializeVR; the
        /// EffectParameter fields below are looked up from it and stay null if the shader lacks
        /// that parameter, which DrawVR checks before each SetValue.
        /// </summary>
        private Effect vrEffect;
        /// <summary>
        /// The three render targets of the VR chain: container output at VR viewport size, the same
        /// plus pointer, and a display-sized target the shader reads; all three are recreated
        /// together whenever either size changes.
        /// </summary>
        RenderTarget2D containerRenderTarget = null;
        RenderTarget2D vrRenderTarget = null;
        RenderTarget2D zoomedRenderTarget = null;
        EffectParameter chromaParamR, chromaParamG, chromaParamB, warpParams, lensCenter, scaleIn, scale;
        private static Texture2D txVRPointer;

        /// <summary>
        /// Set once InitializeVR has run, so DrawVR loads the shader and builds targets only on its
        /// first VR frame.
        /// </summary>
        private bool vrInitialized = false;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        private bool contentLoaded = false;

        private System.Timers.Timer asyncTimer;
        public AndroidHelpers.Listeners.VROrientListener VRListener = new AndroidHelpers.Listeners.VROrientListener();
        public Helpers.VRInputSampler VRSampler = new RalreNor.Helpers.VRInputSampler();

        /// <summary>
        /// True until the container has been drawn into containerRenderTarget once, so the first VR
        /// frame draws it even when no redraw was requested.
        /// </summary>
        private bool isEmptyContainerTarget = true;
        
        private RalreNor.Screens.Container container = new RalreNor.Screens.Container();

        private bool LanguageReset = false;
        private string lastClock = "";
        /// <summary>
        /// Counts milliseconds since a device reset; the DeviceReset setter puts it at
        /// resetTimerMax and Update compares it against that limit.
        /// </summary>
        private float resetTimer = 0;
        /// <summary>
        /// False between a device reset and the sprite reload in Update, so the reload runs once
        /// per reset even if Update takes several frames to finish the reset.
        /// </summary>
        private bool spritesReseted = true;
        private float resetTimerMax = 50;

        private bool deviceReset = false;
        public bool DeviceReset
        {
            get { return deviceReset; }
            // Setting true arms the reset sequence that Update carries out; setting false only
            // clears the flag and leaves the timer and sprite state alone.
            set { 
                deviceReset = value;
                if (deviceReset){
                    resetTimer = resetTimerMax;
                    spritesReseted = false;
                }
            }
        }

        /// <summary>
        /// One-shot timer started by the first touch press after a volume key, which reapplies the
        /// navigation bar mode 500 ms later; its handler disables it again.
        /// </summary>
        private System.Timers.Timer volumeAsyncTimer;
        private int volumeAsyncTime = 500;
        private bool volumePressed = false;

        /// <summary>
        /// Last cursor position passed to SelectButtonFromVR, reused by ConfirmButtonFromVR so a
        /// confirm acts on the button that was selected.
        /// </summary>
        private Vector2 lastVRTouchPos;
        /// <summary>
        /// Height in pixels of the system status bar, used to shift touches up and drawing down
        /// when the notification panel is shown.
        /// </summary>
        private int statusBarHeight;

        public Game1()
        {
            System.Diagnostics.Stopwatch sw = new Stopwatch();
            sw.Start();

            graphics = new GraphicsDeviceManager(this);

            Content.RootDirectory = "Content";

            // Publishes this instance through Engine.Game, which DrawVR uses to reach VRListener
            // and which other code can use to reach these methods.
            Engine.Game = this;

            container = new RalreNor.Screens.Container();
            Android.Util.Log.Debug("LOAD", "Game1, Container constructor (ms): " + sw.ElapsedMilliseconds.ToString(CultureInfo.InvariantCulture) + ", Activity1 time: " + Activity1.LoadStopwatch.ElapsedMilliseconds.ToString(CultureInfo.InvariantCulture));
            sw.Restart();

            // These are static events on the game view, so the handlers stay attached for the life
            // of the process and each one ends by resuming the paused loop.
            MonoGameAndroidGameView.TouchChanged += TouchPanel_TouchChanged;
            MonoGameAndroidGameView.BackButtonChanged += AndroidGameWindow_BackButtonChanged;
            MonoGameAndroidGameView.VolumeButtonPressed += AndroidGameWindow_VolumeButtonPressed;
            MonoGameAndroidGameView.ReloadMyGraphicsContent += MonoGameAndroidGameView_ReloadMyGraphicsContent;
            MonoGameAndroidGameView.WindowSurfaceChanged += MonoGameAndroidGameView_WindowSurfaceChanged;

            asyncTimer = new System.Timers.Timer(1000);
            asyncTimer.Elapsed += asyncTimer_Elapsed;
            asyncTimer.Start();
            
            // 166666 ticks of 100 ns is about 16.7 ms, a target of roughly 60 frames per second;
            // ResumeGameLoop seeds the accumulated time with the same value.
            this.TargetElapsedTime = TimeSpan.FromTicks(166666);

            graphics.IsFullScreen = true;
            // Placeholder size only; RecalculateScreen on the next line replaces it with the real
            // display size.
            graphics.PreferredBackBufferWidth = 320;
            graphics.PreferredBackBufferHeight = 480;
            graphics.SupportedOrientations = Microsoft.Xna.Framework.DisplayOrientation.Portrait;
            
            RecalculateScreen();

            // The volume timer is created disabled; AndroidGameWindow_VolumeButtonPressed arms it
            // through volumePressed and a touch press starts it.
            volumeAsyncTimer = new System.Timers.Timer(volumeAsyncTime);
            volumeAsyncTimer.Elapsed += volumeAsyncTimer_Elapsed;
            volumeAsyncTimer.Enabled = false;

            Android.Util.Log.Debug("LOAD", "Game1, 2nd part of constructor (ms): " + sw.ElapsedMilliseconds.ToString(CultureInfo.InvariantCulture) + ", Activity1 time: " + Activity1.LoadStopwatch.ElapsedMilliseconds.ToString(CultureInfo.InvariantCulture));
            sw.Restart();
        }

        /// <summary>
        /// Sprites are reloaded on the calling thread, while disposing screens is posted to the UI
        /// thread, so screens are rebuilt from freshly reloaded sprites.
        /// </summary>
        void MonoGameAndroidGameView_ReloadMyGraphicsContent()
        {
            Engine.Sprites.ReloadMyGraphicsContent();
            Microsoft.Xna.Framework.Game.Activity.RunOnUiThread(() =>
            {
                Screens.Container.DisposeAllScreens();
            });
        }

        /// <summary>
        /// Stops the clock and battery polling and, in VR mode, the orientation sensor; OnResume
        /// restarts both.
        /// </summary>
        public void OnPause()
        {
            asyncTimer.Stop();
            container.OnPause();
            AndroidHelpers.Listeners.TTS.TouchDeactivated();
            if(Engine.IsVRmode)
                VRListener.StopReading();
        }

        public void RestartContainer()
        {
            LanguageReset = true;
            // Going through the property arms the Update reset sequence, so the container's
            // graphics are refreshed on the next frames.
            DeviceReset = true;
            ResumeGameLoop();
        }

        /// <summary>
        /// Runs on a timer thread every second; it touches no game state directly and posts to the
        /// UI thread only when something visible changed: a new minute, a charging change, or a
        /// battery change of at least 0.1 (for example 0.55 to 0.44).
        /// </summary>
        void asyncTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Compared with lastClock, which only AsyncTimer_Tick updates, so a minute that
            // changed keeps triggering until the posted tick has run.
            string clock = Helpers.Operations.GetCorrectNow().ToString("H:mm");

            float oldBatteryValue = AndroidHelpers.Receivers.BroadReceivers.Battery.Value;
            bool oldCharging = AndroidHelpers.Receivers.BroadReceivers.Battery.Charging;

            AndroidHelpers.Receivers.BroadReceivers.Battery.LoadBatteryValues();
            if (clock != lastClock || oldCharging != AndroidHelpers.Receivers.BroadReceivers.Battery.Charging
                || Math.Abs(oldBatteryValue - AndroidHelpers.Receivers.BroadReceivers.Battery.Value) >= 0.1f) {
                Microsoft.Xna.Framework.Game.Activity.RunOnUiThread(() =>
                {
                    AsyncTimer_Tick(clock);
                });
            }
        }

        /// <summary>
        /// Records the displayed minute and wakes the loop so the clock and battery shown on screen
        /// are redrawn.
        /// </summary>
        void AsyncTimer_Tick(string clock)
        {
            lastClock = clock;
            ResumeGameLoop();
        }

        public void StopAsyncTimer()
        {
            if (asyncTimer != null)
                asyncTimer.Stop();
        }

        public void StartAsyncTimer()
        {
            if (asyncTimer != null)
                asyncTimer.Start();
        }

        void TouchPanel_TouchChanged()
        {
            // Copied into a list because the notification-panel branch replaces entries in place
            // before handing them to the container.
            List<TouchLocation> touches = TouchPanel.GetState().ToList();
            if (touches.Count > 0)
            {
                if (touches.Any(t => t.State == TouchLocationState.Pressed))
                {
                    // Any new press reapplies the navigation bar mode, since a system bar shown
                    // after a touch may need to be hidden again.
                    AndroidHelpers.NavigationBarUtils.SetNavigationBar(Engine.SystemPanel);
                    // A volume key pressed earlier delays a second reapply by volumeAsyncTime,
                    // after the volume UI has had time to appear.
                    if (volumePressed)
                    {
                        volumeAsyncTimer.Start();
                        volumePressed = false;
                    }
                }
            }

            if (Engine.IsVRmode)
            {
                // In VR, touches are gestures and never reach the container: a single tap
                // recentres the view, while a two-finger tap or a tap during a drag restarts VR
                // mode through the settings adapter.
                int pressCount = touches.Count(t => t.State == TouchLocationState.Pressed);
                int movingCount = touches.Count(t => t.State == TouchLocationState.Moved);
                if (pressCount == 1 && movingCount == 0)
                {
                    VRListener.CalibrateToCenter();
                }
                else if ((pressCount == 1 && movingCount == 1) || pressCount == 2)
                {
                    Screens.Container.SetAdapter.StopVRMode();
                    Screens.Container.SetAdapter.ChangeVRMode(true, true);
                }
            }
            else
            {
                if (Engine.NotifPanel == Engine.NotifPanelType.Shown)
                {
                    //measure touchPos from notification panel, so that it is independent from notification everywhere on screen
                    //so that it works when pressing notification minimize/maximize button
                    for (int i = 0; i < touches.Count; i++)
                    {
                        // Draw translates the scene down by statusBarHeight when the panel is
                        // shown, so subtracting the same amount puts touches in the container's
                        // coordinates; a touch at Y 100 with a 72 px bar arrives as 28.
                        Vector2 touchPos = new Vector2(touches[i].Position.X, touches[i].Position.Y - statusBarHeight);
                        touches[i] = new TouchLocation(touches[i].Id, touches[i].State, touchPos);
                    }
                }
                container.HandleTouch(touches);
            }

            ResumeGameLoop();
        }

        public void SelectButtonFromVR(Vector2 touchPos)
        {
            lastVRTouchPos = touchPos;
            container.SelectButtonFromVR(touchPos);
        }

        public void ConfirmButtonFromVR()
        {
            container.ConfirmButtonFromVR(lastVRTouchPos);
        }

        /// <summary>
        /// Fires once, on a timer thread, after a touch that followed a volume key; disabling the
        /// timer first makes it one-shot.
        /// </summary>
        void volumeAsyncTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            volumeAsyncTimer.Enabled = false;
            AndroidHelpers.NavigationBarUtils.SetNavigationBar(Engine.SystemPanel);
            ResumeGameLoop();
        }

        void AndroidGameWindow_BackButtonChanged()
        {
            // When Engine.BackButtonActive is false, the back event is ignored and the loop stays
            // paused.
            if (Engine.BackButtonActive)
            {
                container.BackButtonPressed();
                ResumeGameLoop();
            }
        }

        /// <summary>
        /// Sizes the back buffer to the real display and derives Engine.Scale, Engine.ScreenSize
        /// and the fonts from it, so it must run again whenever the display size or system panel
        /// mode changes.
        /// </summary>
        public void RecalculateScreen()
        {
            graphics.IsFullScreen = true;

            Point displaySize = GetRealDisplaySize();

            graphics.PreferredBackBufferWidth = displaySize.X;
            graphics.PreferredBackBufferHeight = displaySize.Y;

            try
            {
                graphics.ApplyChanges();
            }catch {
                ExceptionLogger.LogException(new Exception("graphics.ApplyChanges exception in RecalculateScreen"), false, true);
                applyGraphicsChangesInUpdate = true;
            }

            // Layout is authored for a 320-pixel-wide screen; a 1080-wide display gives a scale of
            // 3.375.
            Engine.Scale = (float)displaySize.X / 320.0f;

            Engine.ScreenSize = new Point(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
            Engine.Fonts = new Helpers.FontHelpers.FontHelper(Content, "Fonts\\");

            statusBarHeight = GetStatusBarHeight();
            if (Engine.NotifPanel == Engine.NotifPanelType.Shown)
            {
                // The usable height shrinks by the status bar, matching the downward translation
                // in Draw.
                Engine.ScreenSize.Y -= statusBarHeight;
            }
            
            if (Engine.IsVRmode)
            {
                // VR uses a viewport 1.5 times as tall as the display is wide, for example 1080 x
                // 1620, and ScreenSize takes that size so screens lay out for it.
                Engine.VRViewportSize = new Point(displaySize.X, (int)((float)displaySize.X*1.5f));
                Engine.ScreenSize = Engine.VRViewportSize;
            }
        }

        public Point GetRealDisplaySize()
        {
            Android.Views.Display d = Microsoft.Xna.Framework.Game.Activity.WindowManager.DefaultDisplay;

            // On API level 19 and above in full-screen mode, GetRealSize includes the area of the
            // system bars; otherwise the older Width and Height of the display are used.
            if ((int)Build.VERSION.SdkInt >= 19 && Engine.SystemPanel == Engine.SystemPanelType.FullScreen)
            {
                Android.Graphics.Point point = new Android.Graphics.Point();
                d.GetRealSize(point);
                return new Point(point.X, point.Y);
            }
            else
                return new Point(d.Width, d.Height);
        }

        /// <summary>
        /// Reads the platform's status_bar_height dimension resource, returning 0 when the
        /// identifier is not found.
        /// </summary>
        public int GetStatusBarHeight()
        {
            int result = 0;
            int resourceId = Microsoft.Xna.Framework.Game.Activity.Resources.GetIdentifier("status_bar_height", "dimen", "android");
            if (resourceId > 0)
            {
                result = Microsoft.Xna.Framework.Game.Activity.Resources.GetDimensionPixelSize(resourceId);
            }
            return result;
        }

        /// <summary>
        /// Follows a resized window surface, deferring to Update on failure as RecalculateScreen
        /// does.
        /// </summary>
        void MonoGameAndroidGameView_WindowSurfaceChanged(int width, int height)
        {
            graphics.PreferredBackBufferWidth = width;
            graphics.PreferredBackBufferHeight = height;
            try
            {
                graphics.ApplyChanges();
            }
            catch
            {
                ExceptionLogger.LogException(new Exception("graphics.ApplyChanges exception in MonoGameAndroidGameView_WindowSurfaceChanged"), false, true);
                applyGraphicsChangesInUpdate = true;
            }
        }

        void AndroidGameWindow_VolumeButtonPressed()
        {
            // Reapplies the navigation bar mode at once and flags the press so the next touch
            // schedules a delayed reapply.
            AndroidHelpers.NavigationBarUtils.SetNavigationBar(Engine.SystemPanel);
            volumePressed = true;
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            Engine.Fonts = new Helpers.FontHelpers.FontHelper(Content, "Fonts\\");

            Engine.Lang = new Helpers.LanguageHelper();

            Engine.Charset = new RalreNor.Helpers.CharsetHelper();
            Engine.IsTablet = AndroidPhoneUtils.IsTabletDevice(Microsoft.Xna.Framework.Game.Activity, Android.App.Application.Context);

            Engine.SelectedTextKeyboard = Engine.TextKeyboardType.MultitapABC;
            Engine.TextKeyboardObject = new Screens.Components.Keyboards.ABCMultitapKeyboard();
            Engine.NumKeyboardObject = new Screens.Components.Keyboards.NumericKeyboard();
            
            // The device reset handler and container setup are skipped when no graphics device
            // exists yet; InitializeContainer can run the same container setup later.
            if (GraphicsDevice != null)
            {
                GraphicsDevice.DeviceReset += GraphicsDevice_DeviceReset;
                container.Initialize(GraphicsDevice, Content);
            }
            

            base.Initialize();
        }

        public void OnResume()
        {
            asyncTimer.Start();

            // If the UI language changed while paused, the charset is rebuilt for the new
            // two-letter code and the text keyboard layout is reset to use it.
            if (Engine.Charset != null)
            {
                String currentLanguageSymbol = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                if (Engine.Charset.LoadedCulture != currentLanguageSymbol)
                {
                    Engine.Charset = new RalreNor.Helpers.CharsetHelper();
                    Engine.TextKeyboardObject.ResetLayout();
                }
            }

            container.OnResume();

            if (Engine.IsVRmode)
                VRListener.StartSensorReading();
        }

        public void OnConfigurationChanged()
        {
        }

        public void HomeButtonPressed()
        {
            ResumeGameLoop();
            container.HomeButtonPressed();
        }

        /// <summary>
        /// Wakes the paused loop: both refresh flags are set so the next Update and Draw do work,
        /// the game timer restarts and one frame's worth of time is seeded as accumulated so an
        /// update runs without waiting, then the view resumes taking frame callbacks.
        /// </summary>
        public void ResumeGameLoop()
        {
            Engine.RefreshUpdate = true;
            Engine.RefreshDraw = true;
            this.UpdateAndroidGameView = true;
            this._gameTimer.Reset();
            this._gameTimer.Start();
            this._accumulatedElapsedTime = TimeSpan.FromTicks(166666);

            // Resume accepting OnDrawFrame and OnUpdateFrame
            this.GameView.Resume();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            spriteBatch = new SpriteBatch(GraphicsDevice);
            
            // The true argument differs from the false passed by LoadAllAssetsAgain; LoadContentVR
            // follows so the VR pointer texture is ready before any VR frame.
            container.LoadContent(Content, true);

            LoadContentVR();
            contentLoaded = true;

            Android.Util.Log.Debug("LOAD", "Container LoadContent (ms): " + sw.ElapsedMilliseconds.ToString(CultureInfo.InvariantCulture) + ", Activity1 time: " + Activity1.LoadStopwatch.ElapsedMilliseconds.ToString(CultureInfo.InvariantCulture));
            sw.Stop();
        }

        /// <summary>
        /// A lost and reset device keeps the loop running until Update has reloaded sprites and
        /// refreshed the container's graphics.
        /// </summary>
        void GraphicsDevice_DeviceReset(object sender, EventArgs e)
        {
            DeviceReset = true;
            ResumeGameLoop();
        }

        public void AppGotFocus()
        {
            // Forces the clock update that the timer would otherwise wait for, then arms the
            // device reset sequence.
            AsyncTimer_Tick(Helpers.Operations.GetCorrectNow().ToString("H:mm"));
            DeviceReset = true;
            ResumeGameLoop();
        }

        public void AppDeactivationStarted()
        {
            ResumeGameLoop();
        }

        /// <summary>
        /// Set when ApplyChanges throws in RecalculateScreen or the surface-change handler; cleared
        /// only after a retry in Update succeeds.
        /// </summary>
        private bool applyGraphicsChangesInUpdate = false;

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // While a reset is pending, sprites are reloaded once and the container's graphics are
            // refreshed once resetTimer reaches resetTimerMax; because the setter starts the timer
            // at that limit, the first pass already qualifies, and the waiting branch runs only
            // when the timer is below it.
            if (DeviceReset)
            {
                try
                {
                    if (!spritesReseted)
                    {
                        Engine.Sprites.ReloadMyGraphicsContent();
                        spritesReseted = true;
                    }
                    resetTimer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (resetTimer >= resetTimerMax)
                    {
                        container.RefreshGraphics(Content);
                        DeviceReset = false;
                    }
                    else
                    {
                        // While waiting, both refresh flags are forced so the loop is not paused,
                        // and the rest of Update is skipped; an exception in the reset also skips
                        // the frame and leaves DeviceReset set for a retry.
                        Engine.RefreshUpdate = true;
                        Engine.RefreshDraw = true;
                        return;
                    }
                }
                catch { return; }
            }

            if (applyGraphicsChangesInUpdate)
            {
                try
                {
                    graphics.ApplyChanges();
                    applyGraphicsChangesInUpdate = false;
                    ExceptionLogger.LogException(new Exception("graphics.ApplyChanges exception FIXED in Update"), false, true);
                }
                catch
                {
                    // On another failure the thread sleeps 200 ms before the next frame tries
                    // again, limiting how often ApplyChanges is retried.
                    Thread.Sleep(200);
                }
            }

            // Cleared each loop so the VR branch below can tell whether text-to-speech started
            // during this update.
            AndroidHelpers.Listeners.TTS.TalkStartedThisLoop = false;
            
            if (Engine.RefreshUpdate)
            {
                // The flag is cleared before the container updates, so the container can set it
                // again to request another update.
                Engine.RefreshUpdate = false;
                container.Update(gameTime);
            }

            if (Engine.IsVRmode)
            {
                // In VR, drawing depends on Engine.RefreshVRDraw rather than Engine.RefreshDraw,
                // and text-to-speech is updated only on frames that will draw.
                if (!Engine.RefreshVRDraw)
                {
                    SuppressDraw();
                }
                else
                {
                    AndroidHelpers.Listeners.TTS.Update(gameTime);
                }
                // The view keeps running while any refresh is pending; otherwise it is paused
                // below until a handler calls ResumeGameLoop.
                this.UpdateAndroidGameView = (Engine.RefreshUpdate || Engine.RefreshDraw || Engine.RefreshVRDraw);
                if (!AndroidHelpers.Listeners.TTS.TalkStartedThisLoop)
                {
                    AndroidHelpers.Listeners.TTS.TouchDeactivated();
                }
            }
            else
            {
                if (!Engine.RefreshDraw)
                {
                    SuppressDraw();
                }
                this.UpdateAndroidGameView = (Engine.RefreshUpdate || Engine.RefreshDraw);
            }

            if (!this.UpdateAndroidGameView)
            {
                // Pause accepting OnDrawFrame and OnUpdateFrame
                this.GameView.Pause();
            }

            
        }

        /// <summary>
        /// Empty hook kept for callers; it does nothing.
        /// </summary>
        public void ResetLocalisation()
        {
        }

        public void LoadAllAssetsAgain()
        {
            // Does nothing before LoadContent has completed, since the container has no content to
            // reload yet.
            if (contentLoaded)
            {
                Engine.Lang.UpdateSpecialCharactersSettings(Engine.Lang.GetLoadedLanguage());
                ResumeGameLoop();

                container.LoadContent(Content, false);
                // Every big and small screen is marked unloaded so the following call reloads each
                // one's content on the UI thread.
                foreach (KeyValuePair<string, Screen> pair in Screens.Container.BigScreens){
                    pair.Value.IsContentLoaded = false;
                }
                foreach (KeyValuePair<string, Screen> pair in Screens.Container.SmallScreens)
                {
                    pair.Value.IsContentLoaded = false;
                }
                container.LoadScreenContentOnUIThread();
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // The clear colour is the inverse of the font colour, so the background follows the
            // current colour theme.
            graphics.GraphicsDevice.Clear(Engine.GetInverseFontColor());
            Engine.Fonts.StartFrame_HybridFontHelper();

            if (Engine.IsVRmode)
            {
                DrawVR(gameTime);
                Engine.RefreshVRDraw = false;
            }
            else
            {
                Matrix matrix = Matrix.Identity;
                if (Engine.NotifPanel == Engine.NotifPanelType.Shown)
                {
                    // Moves all drawing down by the status bar height, the same amount
                    // TouchPanel_TouchChanged subtracts from touches.
                    matrix = Matrix.CreateTranslation(0, (float)statusBarHeight, 0);
                }
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, matrix);
                container.Draw(spriteBatch);
                spriteBatch.End();
            }

            base.Draw(gameTime);

            // Cleared only after drawing, so a redraw requested during Draw itself is not kept.
            Engine.RefreshDraw = false;

            Engine.Fonts.EndFrame_HybridFontHelper();
        }

        void InitializeVR()
        {
            if (vrEffect == null)
            {
                vrEffect = Content.Load<Effect>("Shaders\\Distortion");
            }

            chromaParamR = vrEffect.Parameters["ChromaParamR"];
            chromaParamG = vrEffect.Parameters["ChromaParamG"];
            chromaParamB = vrEffect.Parameters["ChromaParamB"];
            warpParams = vrEffect.Parameters["WarpParams"];
            lensCenter = vrEffect.Parameters["LensCenter"];
            scaleIn = vrEffect.Parameters["ScaleIn"];
            scale = vrEffect.Parameters["Scale"];

            Point viewPort = Engine.VRViewportSize;
            Point displaySize = GetRealDisplaySize();

            // zoomedRenderTarget is only read when vrRenderTarget exists, because the three
            // targets are always created together.
            if (vrRenderTarget == null || vrRenderTarget.Width != viewPort.X || vrRenderTarget.Height != viewPort.Y
                || zoomedRenderTarget.Width != displaySize.X || zoomedRenderTarget.Height != displaySize.Y)
            {
                containerRenderTarget = new RenderTarget2D(GraphicsDevice, viewPort.X, viewPort.Y);
                vrRenderTarget = new RenderTarget2D(GraphicsDevice, viewPort.X, viewPort.Y);
                zoomedRenderTarget = new RenderTarget2D(GraphicsDevice, displaySize.X, displaySize.Y);
            }

            vrInitialized = true;
        }

        /// <summary>
        /// The sprite helper both fills the ref argument and returns the texture, and both land in
        /// txVRPointer.
        /// </summary>
        void LoadContentVR()
        {
            txVRPointer = Engine.Sprites.LoadTexture("vr_pointer", ref txVRPointer, false, false);
        }

        /// <summary>
        /// Renders VR in four passes: container to containerRenderTarget, container plus pointer to
        /// vrRenderTarget, a scaled and camera-shifted copy to zoomedRenderTarget, and finally that
        /// copy through the distortion shader to the back buffer.
        /// </summary>
        void DrawVR(GameTime gameTime)
        {
            if (!vrInitialized)
                InitializeVR();

            GraphicsDevice.SetRenderTarget(containerRenderTarget);
            GraphicsDevice.Clear(Color.Black);
            // The container is redrawn only when a draw was requested or the target has never been
            // filled.
            if (Engine.RefreshDraw || isEmptyContainerTarget)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null);
                container.Draw(spriteBatch);
                spriteBatch.End();
                isEmptyContainerTarget = false;
            }

            GraphicsDevice.SetRenderTarget(vrRenderTarget);
            GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null);

            spriteBatch.Draw(containerRenderTarget, Vector2.Zero, Color.White);

            // Maps CursorPosCoef from -1..1 to 0..1: a coefficient of (0, 0) gives the centre
            // (0.5, 0.5) and (1, -1) gives (1, 0).
            Vector2 cursorPos = Engine.Game.VRListener.CursorPosCoef / 2
                    + new Vector2(0.5f);
            // Multiplies by the VR screen size and divides by Engine.Scale: on a 1080 x 1620
            // viewport the centre (540, 810) becomes (160, 240).
            Vector2 vrPointerPos = new Vector2(Engine.ScreenSize.X, Engine.ScreenSize.Y) * cursorPos;
            vrPointerPos /= Engine.Scale;
            Engine.Sprites.DrawCenter(spriteBatch, ref txVRPointer, vrPointerPos, Vector2.One, 1.0f, 0.0f, SpriteEffects.None, 0);

            spriteBatch.End();

            GraphicsDevice.SetRenderTarget(zoomedRenderTarget);
            GraphicsDevice.Clear(Color.Black);
            Vector2 vrCameraPos = new Vector2(vrRenderTarget.Width, vrRenderTarget.Height) / 2;
            Vector2 origo = vrCameraPos;
            // Centres the VR image vertically in the display-sized target: a 1920-high display and
            // a 1620-high viewport give an offset of 150, so the camera sits at (540, 960).
            int nextOffset = (zoomedRenderTarget.Height - vrRenderTarget.Height) / 2;
            vrCameraPos.Y += nextOffset;
            // The image moves opposite to the cursor: a coefficient of (0.5, 0) with
            // VRViewMovement 20 shifts it 0.5 x 0.2 x 1080 = 108 px left.
            Vector2 vrCamMovementV = -Engine.Game.VRListener.CursorPosCoef * (float)Engine.VRViewMovement / 100 * new Vector2(vrRenderTarget.Width, vrRenderTarget.Height);
            vrCameraPos += vrCamMovementV;

            float distortedEyeResizeValue = Engine.VREyeScale / 100;
            float screenProportions = ((float)Engine.ScreenSize.X / (float)Engine.ScreenSize.Y);
            // X is also multiplied by the screen's width-to-height ratio; with the quotient at 1
            // and a 1080 x 1620 screen the image is scaled by (0.667, 1).
            Vector2 distortedEyeResize = new Vector2(distortedEyeResizeValue * screenProportions, distortedEyeResizeValue);
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null);
            spriteBatch.Draw(vrRenderTarget, vrCameraPos, null, Color.White, 0, origo, distortedEyeResize, SpriteEffects.None, 0);

            spriteBatch.End();

            GraphicsDevice.SetRenderTarget(null);
            GraphicsDevice.Clear(Color.Black);

            // Red and blue use slightly different factors that grow with the eye scale, while
            // green stays at (1, 0).
            if (chromaParamR != null)
                chromaParamR.SetValue(new Vector2(1 - 0.004f * distortedEyeResizeValue, -0.004f * distortedEyeResizeValue));
            if (chromaParamG != null)
                chromaParamG.SetValue(new Vector2(1, 0));
            if (chromaParamB != null)
                chromaParamB.SetValue(new Vector2(1 + 0.014f * distortedEyeResizeValue, 0));
            if (warpParams != null)
                warpParams.SetValue(new Vector4(1, Engine.VRDistortion1 / 100, Engine.VRDistortion2 / 100, 0));

            float separationSpace = 0.15f;
            // With VREyeDistance / 100 at 0.5 the offset is 0 and the lens centre stays at x 0.25;
            // at 0.7 it becomes 0.85 x 0.2 / 2 = 0.085, moving the centre to 0.335.
            float eyeDistanceOffset = (1 - separationSpace) * (Engine.VREyeDistance / 100 - 0.5f) / 2;
            float scaleInValue = 1;
            float scaleValue = 1;
            if (lensCenter != null)
                lensCenter.SetValue(new Vector2(0.25f + eyeDistanceOffset, 0.5f));
            if (scaleIn != null)
                scaleIn.SetValue(new Vector2(4, 2 * scaleInValue));
            if (scale != null)
                scale.SetValue(new Vector2(0.25f, 0.5f * scaleValue));
            // Opaque blending with the distortion effect draws the zoomed image straight over the
            // cleared back buffer.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, vrEffect);
            spriteBatch.Draw(zoomedRenderTarget, Vector2.Zero, Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Each method from here to the end of the class hands its call and arguments to the
        /// container unchanged, so the behaviour lives in the container.
        /// </summary>
        public void OnStop()
        {
            container.OnStop();
        }

        public void BroadcastTextToApp(string text)
        {
            container.BroadcastTextToApp(text);
        }

        public void OrientationChanged(AndroidHelpers.Listeners.OrientListener.OrientType orient)
        {
            container.OrientationChanged(orient);
        }

        public void OnTouchPressedOverActivity(Vector2 touchPos)
        {
            container.OnTouchPressedOverActivity(touchPos);
        }

        public void OnAlarmStartIntent(Android.Content.Intent intent)
        {
            container.OnAlarmStartIntent(intent);
        }

        public void OnAlarmSetIntent()
        {
            container.OnAlarmSetIntent();
        }

        public void AcquireWakeLock()
        {
            container.AcquireWakeLock();
        }

        public void InitializeContainer()
        {
            // Runs the same container setup as the Initialize branch that needs a graphics device,
            // for callers that need it run later.
            container.Initialize(GraphicsDevice, Content);
        }

        public void NavigateToSystemBarSettings(string settingsID)
        {
            container.NavigateToSystemBarSettings(settingsID);
        }

        public void ContainerSwitchBig(string screenID, bool animBack = false)
        {
            container.SwitchBig(screenID, animBack);
        }

        public void LazyInitialize_Contacts()
        {
            container.LazyInitialize_Contacts();
        }

        public void LazyInitialize_SMS()
        {
            container.LazyInitialize_SMS();
        }

        public void LazyInitialize_Storage(){
            container.LazyInitialize_Storage();
        }

        public void StartCameraReading()
        {
            container.StartCameraReading();
        }

        public void StartMicrophoneReading()
        {
            container.StartMicrophoneReading();
        }
    }
}
