/*
 * Edits the SOS phone number kept in isolated storage under SOSNumber_help. Each navigation loads
 * the stored number into the input. OK saves the typed number, looks up a matching contact name in
 * the background and moves to the screen named by the last string tag, or to the default small
 * screen if there was none.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

using RalreNor.Screens.Components;
using RalreNor.Screens.Small.Generic;
using RalreNor.Helpers;
using System.ComponentModel;

namespace RalreNor.Screens.Small.EditableScreens
{
    public class SetSOSButtonScreen : GenericNumberContactSelection
    {
        public override event SwitchSmallHandler SwitchSmallEvent;
        public override SwitchSmallHandler RememberedSwitchSmallHandler { get; set; }
        public override event ChangeToBigHandler ChangeToBigEvent;
        public override ChangeToBigHandler RememberedChangeToBigHandler { get; set; }
        /// <summary>
        /// Screen to go to after saving; a string tag holding a screen ID replaces it.
        /// </summary>
        private Container.Type nextScreenType;

        public SetSOSButtonScreen(string ID, string chooseContactScreenID, string title = "")
            : base(ID, chooseContactScreenID, title)
        {
            this.nextScreenType = Container.Type.SmallDefault;
            OKButtonLabel = Engine.Lang.Get("save_btn");
        }

        protected override void TagChanged()
        {
            if (Tag != null)
            {
                if (Tag is string)
                {
                    this.nextScreenType = Container.GetTypeFromScreenID((string)Tag);
                }
            }

            base.TagChanged();
        }

        protected override void OnNavigated(bool firstNavigation)
        {
            string phone = IsoStorage.Load("SOSNumber_help");
            // A missing stored number counts as empty, so the input simply starts cleared.
            if (string.IsNullOrEmpty(phone))
                phone = "";

            Input_ClearAllChars();
            // The stored number is typed in one character at a time through Input_AddChar.
            for (int i = 0; i < phone.Length; i++)
            {
                Input_AddChar(phone.Substring(i, 1));
            }

            base.OnNavigated(firstNavigation);
        }

        public override void PressedChooseContact(Components.ButtonItems.AbsButtonItem item)
        {
            Container.MoveFromSmallScreen(ID, this.chooseContactScreenType, null, this.ChangeToBigEvent, null, true);
        }

        public override void PressedKeypadOKButton()
        {
            string phone = GetInputString();
            // There is no empty check, so an empty input is stored as the SOS number too.
            IsoStorage.Save("SOSNumber_help", phone);

            // The contact lookup runs on a BackgroundWorker, so the screen switch and the toast do
            // not wait for it.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(StartLoadDisplayNameBG);
            bw.RunWorkerAsync(phone);

            Container.RemoveLastScreenFromStack();
            Container.MoveFromSmallScreen(ID, this.nextScreenType, SwitchSmallEvent, ChangeToBigEvent, null, true);

            Operations.ShowToast(Engine.Lang.Get("sos_set"));
        }

        /// <summary>
        /// Background work: finds a contact whose number is similar to the saved one and stores its
        /// name under SOSNumber_displayname. When no name is found, the previously stored name
        /// stays.
        /// </summary>
        private void StartLoadDisplayNameBG(object sender, DoWorkEventArgs e)
        {
            string displayName;
            long thumbId;
            Container.ContAdapter.LoadContactNameBySimilarNumber((string)e.Argument, out displayName, out thumbId);

            if (!string.IsNullOrEmpty(displayName))
            {
                IsoStorage.Save("SOSNumber_displayname", displayName);
            }
        }
    }
}
