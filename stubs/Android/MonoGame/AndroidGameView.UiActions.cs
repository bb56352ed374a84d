// Stand-in for the fork's game view as the partner of Android's UI thread: what the app runs there
// (Activity.RunOnUiThread) runs while the game loop holds, as the view's events do, so GL work it makes is done meanwhile.
namespace Microsoft.Xna.Framework
{
    public partial class MonoGameAndroidGameView
    {
        internal static void RunWhileGameHolds(System.Action action) => WhileGameHolds(action);
    }
}
