using System;
using Android.Content.PM;
using RalreNor.AndroidHelpers;
using RalreNor.Helpers;
using RalreNor.Screens.Components;
using RalreNor.Screens.Components.ButtonItems;
using Microsoft.Xna.Framework;
using System.ComponentModel;

namespace RalreNor.Screens.Big.MenuScreens.SpecialScreens
{
    /// <summary>
    /// osnovna klasa za screen-ove za dodavanje novih app-ova
    /// </summary>
    public class AppAddNew_MenuScreen : MenuScreen
    {
        /// <summary>
        /// Set by subclasses through SetMethods. OnNavigated and the OK/Back handlers use whatever
        /// is set at that moment.
        /// </summary>
        private DoWorkEventHandler backgroundMethod;
        private RunWorkerCompletedEventHandler completedMethod;
        private VoidMethodHandler actualizeMethod;
        private string confirmScreenID;
        private string helperLineID;
        
        /// <summary>
        /// handler za promenu stanja big screen-a
        /// </summary>
        public override event SwitchBigHandler SwitchBigEvent;
        public override SwitchBigHandler RememberedSwitchBigHandler { get; set; }    

        #region konstruktor
        /// <summary>
        /// osnovni konstruktor
        /// </summary>
        public AppAddNew_MenuScreen(string ID, string title, string confirmScreenID, string emptyMessage, string helperLineID)
            : base(ID, ItemType.Small, title)
        {
            this.helperLineID = helperLineID;
            ActualizeHelperLines(helperLineID);
            TopButton = TopButtonType.OK;
        }

        /// <summary>
        /// metoda koja actualizuje help line
        /// </summary>
        private void ActualizeHelperLines(string helperLineID)
        {
            // Posted to the UI thread, so the helper lines are rebuilt after this method returns.
            // itemsLock guards them against concurrent use of the item lists.
            Microsoft.Xna.Framework.Game.Activity.RunOnUiThread(() =>
                {
                    lock (itemsLock)
                    {
                        Operations.TokenizeHelperLines(helperLineID, ref helperLines, 299);
                        InitializeHelperLines();
                    }
                });
        }

        protected void SetMethods(DoWorkEventHandler backgroundMethod, RunWorkerCompletedEventHandler completedMethod, VoidMethodHandler actualizeMethod)
        {
            this.backgroundMethod = backgroundMethod;
            this.completedMethod = completedMethod;
            this.actualizeMethod = actualizeMethod;
        }
        #endregion

        #region UpdateContent i dalje
        /// <summary>
        /// metoda koja se poziva kao screen koji se izabere
        /// </summary>
        protected override void OnNavigated(bool firstNavigation)
        {
            // Forcing RefreshMenuItems makes every navigation reload the items. The filter branch
            // in RefreshScreen applies only to later calls.
            RefreshMenuItems = true;
            ActualizeHelperLines(helperLineID);
            ResetScreen();
            RefreshScreen();
            base.OnNavigated(firstNavigation);
        }        

        /// <summary>
        /// refresh-uje screen state
        /// </summary>
        public void RefreshScreen()
        {
            // Reloads when flagged. Otherwise it reloads only if the filter changed, clearing each
            // flag before the load starts.
            if (RefreshMenuItems)
            {
                RefreshMenuItems = false;
                InitializeLazyLoadMethods(backgroundMethod, completedMethod, false);
            }
            else
                ActualizeFilterScreen();
        }

        /// <summary>
        /// metoda koja ponovo ucitava item-e ako se filter promenio
        /// </summary>
        private void ActualizeFilterScreen()
        {
            if (filterChanged)
            {
                filterChanged = false;
                InitializeLazyLoadMethods(backgroundMethod, completedMethod, false);
            }
        }

        /// <summary>
        /// metoda koja se pokrece kada se pritisne OK button
        /// </summary>
        public override void PressedOKButton()
        {
            // actualizeMethod runs before any screen change, so edits are applied first.
            if (actualizeMethod != null)
                actualizeMethod();
            Container.RemoveLastScreenFromStack();
            // Also pops AppsEdit when it sits below this screen, so OK lands on Apps instead of
            // returning through the edit screen.
            if (Container.PeekLastScreenID() == Container.GetID(Container.Type.AppsEdit))
                Container.RemoveLastScreenFromStack();
            Container.Type type = Container.GetTypeFromScreenID(Container.GetID(Container.Type.Apps));
            MoveToScreen(type, "");
            base.PressedOKButton();
        }

        /// <summary>
        /// Passes this screen's ID and SwitchBigEvent, so the move switches away from this big
        /// screen.
        /// </summary>
        protected override void MoveToScreen(Container.Type nextScreenType, object tag)
        {
            Container.MoveFromBigScreen(ID, nextScreenType, SwitchBigEvent, null, tag);
        }

        /// <summary>
        /// metoda koja se pokrece kada se pritisne Back button
        /// </summary>
        public override void PressedBackButton()
        {
            if (actualizeMethod != null)
                actualizeMethod();
            base.PressedBackButton();
        }

        #endregion

        #region PressedItemLogic

        /// <summary>
        /// reaguje na pritisak dugmeta u icon-i
        /// </summary>
        protected override void IconPressedItemLogic(AbsButtonItem item)
        {
            CheckItem(item);
        }

        /// <summary>
        /// reaguje na pritisak dugmeta u content-u
        /// </summary>
        protected override void ContentPressedItemLogic(AbsButtonItem item)
        {
            CheckItem(item);
        }

        #endregion
    }
}
