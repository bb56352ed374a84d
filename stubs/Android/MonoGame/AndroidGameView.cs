// Stand-in for the members of the customised MonoGame-for-Android that RalreNor was written against
// (AndroidGameActivity, MonoGameAndroidGameView, Game.Activity, Game.GameView, UpdateAndroidGameView,
// _gameTimer, _accumulatedElapsedTime, TouchPanel.AppInitialized), over the real MonoGame DesktopGL.
// The game view turns the window's mouse into touches and the keyboard into Android's keys.
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.Content;
using AndroidStandIn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Microsoft.Xna.Framework
{
    /// <summary>The activity that hosts a MonoGame game (the fork's AndroidGameActivity).</summary>
    public partial class AndroidGameActivity : Android.App.Activity
    {
        /// <summary>The activity of the running game (what Game.Activity returns).</summary>
        public static AndroidGameActivity Current { get; set; }

        public AndroidGameActivity() { Current = this; }

        /// <summary>The game this activity runs (MonoGame's current game instance).</summary>
        public Game Game => (Game)typeof(Game).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>The thread that created the activity and runs the game loop.</summary>
        public static int GameThreadId { get; private set; }

        protected internal override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            Current = this;
            GameThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            base.OnCreate(savedInstanceState);
        }
    }

    /// <summary>The view a game draws into. Its static events are how the fork told the game about the
    /// Android side: back and volume keys, a lost GL context, a resized surface, and new touches.</summary>
    public partial class MonoGameAndroidGameView : Android.Views.SurfaceView
    {
        static readonly ConditionalWeakTable<Game, MonoGameAndroidGameView> views = new ConditionalWeakTable<Game, MonoGameAndroidGameView>();
        static readonly MethodInfo addTouchEvent = typeof(TouchPanel).GetMethods(BindingFlags.NonPublic | BindingFlags.Static)
            .FirstOrDefault(m => m.Name == "AddEvent");

        public static event Action BackButtonChanged;
        public static event Action VolumeButtonPressed;
        public static event Action ReloadMyGraphicsContent;
        public static event Action<int, int> WindowSurfaceChanged;
        /// <summary>Raised on the UI thread after new touches were added to the TouchPanel.</summary>
        public static event Action TouchChanged;

        /// <summary>Set by the activity while it is paused.</summary>
        public static bool AppIsPaused;

        readonly Game game;
        bool mouseDown;
        Vector2 lastPosition;
        int touchId;
        KeyboardState lastKeys;

        /// <summary>The fork's platform makes the view of a game as the game is constructed (when the game first
        /// touches this class), registered as the game's View service. The phone's screen is this window: the app's
        /// full-screen request hides Android's status bar there, so here it must not take over the desktop.</summary>
        static MonoGameAndroidGameView()
        {
            var game = (Game)typeof(Game).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (game != null) For(game);
        }

        MonoGameAndroidGameView(Game game) : base(Android.App.Application.Context)
        {
            this.game = game;
            if (game.Services.GetService(typeof(IGraphicsDeviceManager)) is GraphicsDeviceManager graphics)
                graphics.PreparingDeviceSettings += (s, e) => e.GraphicsDeviceInformation.PresentationParameters.IsFullScreen = false;
            game.Services.AddService(typeof(Android.Views.View), this);
        }

        public static MonoGameAndroidGameView For(Game game) => views.GetValue(game, g => new MonoGameAndroidGameView(g));

        /// <summary>False while the game asked the view to stop rendering until something changes.</summary>
        public bool IsRunning { get; private set; } = true;

        public bool UpdateGameView { get; set; } = true;

        public void Pause() => IsRunning = false;

        public void Resume() => IsRunning = true;

        public static void RaiseBackButton() => UiThread.Post(() => WhileGameHolds(() => BackButtonChanged?.Invoke()));
        public static void RaiseVolumeButton() => UiThread.Post(() => VolumeButtonPressed?.Invoke());
        public static void RaiseReloadGraphicsContent() => ReloadMyGraphicsContent?.Invoke();
        public static void RaiseWindowSurfaceChanged(int width, int height) => WindowSurfaceChanged?.Invoke(width, height);

        /// <summary>Adds one touch to the TouchPanel and tells the game, on the UI thread (as Android's touch events come).</summary>
        public static void Touch(int id, TouchLocationState state, Vector2 position) => UiThread.Post(() =>
        {
            if (TakenByOverlay(state, position)) return;
            var args = addTouchEvent.GetParameters().Length == 4
                ? new object[] { id, state, position, false } : new object[] { id, state, position };
            addTouchEvent.Invoke(null, args);
            WhileGameHolds(() => TouchChanged?.Invoke());
        });

        /// <summary>Called once a frame on the game thread: reads the mouse and keys of the window.</summary>
        internal void OnFrame()
        {
            var mouse = Mouse.GetState(game.Window);
            var pos = new Vector2(mouse.X, mouse.Y);
            bool down = mouse.LeftButton == ButtonState.Pressed;
            if (down && !mouseDown)
                Touch(++touchId, TouchLocationState.Pressed, pos);
            else if (down && pos != lastPosition)
                Touch(touchId, TouchLocationState.Moved, pos);
            else if (!down && mouseDown)
                Touch(touchId, TouchLocationState.Released, pos);
            mouseDown = down;
            lastPosition = pos;

            var keys = Keyboard.GetState();
            if (Pressed(keys, Keys.Escape) || Pressed(keys, Keys.Back)) RaiseBackButton();
            if (Pressed(keys, Keys.Home)) Activities.Start(Android.App.Application.Context, new Intent(Intent.ActionMain).AddCategory(Intent.CategoryHome));
            if (Pressed(keys, Keys.PageUp) || Pressed(keys, Keys.PageDown) || Pressed(keys, Keys.VolumeUp) || Pressed(keys, Keys.VolumeDown)) RaiseVolumeButton();
            lastKeys = keys;
        }

        bool Pressed(KeyboardState keys, Keys key) => keys.IsKeyDown(key) && !lastKeys.IsKeyDown(key);
    }
}

/// <summary>The fork's members of Game and TouchPanel, as C# 14 extension members (global, so visible everywhere).</summary>
public static partial class MonoGameAndroidExtensions
{
    static readonly FieldInfo gameTimer = typeof(Game).GetField("_gameTimer", BindingFlags.NonPublic | BindingFlags.Instance);
    static readonly ConditionalWeakTable<Game, Stopwatch> loopTimers = new ConditionalWeakTable<Game, Stopwatch>();
    static bool appInitialized;
    static readonly FieldInfo accumulated = typeof(Game).GetField("_accumulatedElapsedTime", BindingFlags.NonPublic | BindingFlags.Instance);
    static readonly FieldInfo previousTicks = typeof(Game).GetField("_previousTicks", BindingFlags.NonPublic | BindingFlags.Instance);

    extension(Game)
    {
        /// <summary>The activity that runs the game.</summary>
        public static AndroidGameActivity Activity => AndroidGameActivity.Current;
    }

    extension(Game game)
    {
        public MonoGameAndroidGameView GameView => MonoGameAndroidGameView.For(game);

        /// <summary>Whether the view keeps updating; the game sets it at the end of every Update.</summary>
        public bool UpdateAndroidGameView
        {
            get
            {
                MonoGameAndroidGameView.HoldIfAsked(); // read once, at the end of the game's Update
                return MonoGameAndroidGameView.For(game).UpdateGameView;
            }
            set
            {
                var view = MonoGameAndroidGameView.For(game);
                view.UpdateGameView = value;
                if (System.Threading.Thread.CurrentThread.ManagedThreadId == AndroidGameActivity.GameThreadId)
                    view.OnFrame();
            }
        }

        /// <summary>The fork's timer of a paused loop, which the app restarts from any thread. Not MonoGame's own: reset
        /// under a running Tick, that one gives Tick a negative elapsed time, which holds the loop for as long.</summary>
        public Stopwatch _gameTimer => loopTimers.GetValue(game, g => new Stopwatch());

        public TimeSpan _accumulatedElapsedTime
        {
            get => (TimeSpan)accumulated.GetValue(game);
            set
            {
                // MonoGame 3.8.3 measures elapsed time from _previousTicks: count from now.
                accumulated.SetValue(game, value);
                if (gameTimer.GetValue(game) is Stopwatch timer) // null until Game.Run has left Initialize
                    previousTicks.SetValue(game, timer.Elapsed.Ticks);
            }
        }
    }

    extension(TouchPanel)
    {
        /// <summary>Set by the app once its screens accept touches.</summary>
        public static bool AppInitialized { get => appInitialized; set => appInitialized = value; }
    }
}
