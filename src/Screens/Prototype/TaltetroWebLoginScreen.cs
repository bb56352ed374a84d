/*
 * Treats any touch that ends on the page as a login. The flag TALTETRO_loggedin is saved to
 * storage, and the screen moves to the TALTETRO menu screen, passing on its own switch events.
 */
using System.Collections.Generic;
using System.Linq;
using RalreNor.Helpers;
using RalreNor.Screens.Big;
using Microsoft.Xna.Framework.Input.Touch;

namespace RalreNor.Screens.Prototype
{
    /// <summary>
    /// Login page of the TALTETRO bank prototype: a tap on the page logs in and opens the bank menu.
    /// </summary>
    public class TaltetroWebLoginScreen : BigPrototypeScreen
    {
        public override event SwitchBigHandler SwitchBigEvent;
        public override SwitchBigHandler RememberedSwitchBigHandler { get; set; }
        public override event ChangeToSmallHandler ChangeToSmallEvent;
        public override ChangeToSmallHandler RememberedChangeToSmallHandler { get; set; }

        public TaltetroWebLoginScreen(string ID, PrototypeObject obj, string title = "")
            : base(ID, obj, title)
        {
        }

        public override void HandleTouch(List<TouchLocation> tc)
        {
            // Any released touch in the batch triggers this, wherever it lands. Press and move
            // states do nothing.
            if (tc.Any(x => x.State == TouchLocationState.Released))
            {
                IsoStorage.Save("TALTETRO_loggedin", "true");
                Container.MoveFromBigScreen(ID, Container.Type.TALTETRO_Menu, SwitchBigEvent, ChangeToSmallEvent, null);
            }
        }
    }
}
