/*
 * Builds the main keypad menu: contact buttons first, then the feature items that Container adds,
 * then category headers placed by item position, which depend on region, edition, camera flash and
 * a prototype flag. A two-second System.Timers.Timer reloads the signal value while the screen is
 * shown. Navigation and pause events stop the timer, and arriving on the screen or resuming starts
 * it again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RalreNor.Helpers;

namespace RalreNor.Screens.Big.MenuScreens
{
    public class MenuDirectScreen : MenuScreen
    {
        /// <summary>
        /// Milliseconds between signal reloads.
        /// </summary>
        private const int ANIM_SIGNAL_INTERVAL = 2000;

        /// <summary>
        /// Created disabled in the constructor and turned on only by ResumeAnimations.
        /// </summary>
        private System.Timers.Timer asyncSignalTimer;

        public MenuDirectScreen(string ID, string title = "")
            : base(ID, ItemType.Big, title)
        {
            MenuButton = MenuButtonType.Keypad;

            // contact funcs
            int addBonus = 0;
            // The Japan layout has three contact buttons instead of two, so addBonus shifts every
            // category position below by one.
            if (Activity1.IS_JAPAN)
            { 
                AddItem(new Components.ButtonItems.ButtonItem(Components.ButtonItems.ButtonItem.Type.Message, Engine.Lang.Get("messages"), Container.GetID(Container.Type.MessagesList)));
                AddItem(new Components.ButtonItems.ButtonItem(Components.ButtonItems.ButtonItem.Type.Favorite, Engine.Lang.Get("contacts"), Container.GetID(Container.Type.AllContactsList)));
                AddItem(new Components.ButtonItems.ButtonItem(Components.ButtonItems.ButtonItem.Type.BlankPhone, Engine.Lang.Get("calls"), Container.GetID(Container.Type.AllCalls)));
                addBonus = 1;
            }
            else
            {
                AddItem(new Components.ButtonItems.ButtonItem(Components.ButtonItems.ButtonItem.Type.Call, Engine.Lang.Get("call"), Container.GetID(Container.Type.AllContactsList)));
                AddItem(new Components.ButtonItems.ButtonItem(Components.ButtonItems.ButtonItem.Type.Message, Engine.Lang.Get("messages"), Container.GetID(Container.Type.MessagesList)));
            }
            // features
            Container.AddMenuFeaturesItems(this);

            drawCategorized = true;
            categories.Clear();
            // Category keys are item positions. Traced for Gold with the Japan layout (addBonus 1)
            // and no flash: 5 + 1 = 6, then 6 + 1 gives "other" at 7, or 8 with the prototype
            // flag. With a flash and the Japan layout it is 6 + 1 = 7. Outside Japan with no flash
            // it is 5.
            if (Engine.AppCurrentState == Engine.AppEditionType.Gold)
            {
                categories.Add(2 + addBonus, Engine.Lang.Get("features"));
                int crossSiteScripting;
                if (AndroidHelpers.AndroidPhoneUtils.HasCameraFlash())
                {
                    crossSiteScripting = 6;
                }
                else
                {
                    crossSiteScripting = 5 + addBonus;
                }
                if (Activity1.IS_TALTETRO_PROTOTYPE)
                    crossSiteScripting++;
                categories.Add(crossSiteScripting + addBonus, Engine.Lang.Get("other"));
            }
            else
            {
                categories.Add(2 + addBonus, Engine.Lang.Get("other"));
                categories.Add(4 + addBonus, Engine.Lang.Get("features"));
            }

            // Reads the signal once at construction only when this menu is the configured main
            // screen.
            if (Engine.MainScreen == Engine.MainScreenType.MenuDirect)
                AndroidHelpers.SignalHelper.LoadSignalValue();

            asyncSignalTimer = new System.Timers.Timer(ANIM_SIGNAL_INTERVAL);
            asyncSignalTimer.Elapsed += new System.Timers.ElapsedEventHandler(asyncSignalTimer_Elapsed);
            // The timer stays off until the screen is navigated to or resumed.
            asyncSignalTimer.Enabled = false;
        }

        public override void OnNavigated_Finished(string oldAnimID)
        {
            // Restarts the timer and takes an immediate reading, so the signal is current without
            // waiting two seconds.
            ResumeAnimations();

            AndroidHelpers.SignalHelper.LoadSignalValue();
            base.OnNavigated_Finished(oldAnimID);
        }

        public override void OnNavigatedFrom_Started()
        {
            StopAnimations();

            base.OnNavigatedFrom_Started();
        }

        /// <summary>
        /// Also loads the small dial-number screen's content, if it is registered, before this
        /// screen's own content.
        /// </summary>
        public override void LoadContent(ContentManager content)
        {
            // load related screen selectedID dial
            Screen s = Container.SmallScreens[Container.GetID(Container.Type.SmallDialNumber)];
            if(s != null)
                s.LoadContent(content);

            base.LoadContent(content);
        }

        public override void OnPause()
        {
            StopAnimations();

            base.OnPause();
        }

        public override void OnResume()
        {
            // Resumes only when the animator is on a big screen, the selected big screen is this
            // menu and this menu is the main screen. Otherwise a hidden menu would keep polling.
            if (Container.anim.State == Helpers.Animator.StateType.BigScreen && Container.SelectedBig.ID == Container.GetID(Container.Type.MenuDirect) && Engine.MainScreen == Engine.MainScreenType.MenuDirect)
            {
                ResumeAnimations();
                AndroidHelpers.SignalHelper.LoadSignalValue();
                Engine.Game.ResumeGameLoop();
            }
            base.OnResume();
        }
        
        // END EVENT CALLERS ==============

        public void ResumeAnimations()
        {
            // Setting Enabled to true starts the interval again from the beginning.
            if(asyncSignalTimer != null)
                asyncSignalTimer.Enabled = true;
            
            Engine.Game.ResumeGameLoop();
        }

        public void StopAnimations()
        {
            if(asyncSignalTimer != null)
                asyncSignalTimer.Stop();
             
            Engine.Game.ResumeGameLoop();
        }


        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the game loop thread.
        /// </summary>
        private void asyncSignalTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            AndroidHelpers.SignalHelper.LoadSignalValue();
        }
        
    }
}
