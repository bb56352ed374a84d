/*
 * Lets the user pick one contact, with favorites listed before all phone contacts, and forwards it
 * to a screen fixed at construction. The choice type decides the helper text and the row icon.
 * Each time navigation finishes, the list is rebuilt on a background worker. The Tag, when it is a
 * string, adds an extra parameter. With that parameter, the next screen gets a contact and string
 * tuple and the engine's SOS flag is raised; without it, the next screen gets the bare contact.
 */
using Android.App;
using RalreNor.DataLayer;
using RalreNor.Helpers;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.Screens.Small.EditableScreens;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace RalreNor.Screens.Big.MenuScreens
{
    public class ChooseContactScreen : MenuScreen
    {
        public override event SwitchBigHandler SwitchBigEvent;
        public override SwitchBigHandler RememberedSwitchBigHandler { get; set; }

        public override event ChangeToSmallHandler ChangeToSmallEvent;
        public override ChangeToSmallHandler RememberedChangeToSmallHandler { get; set; }

        private Contact selectedContact;
        /// <summary>
        /// Resolved once from the screen ID passed to the constructor; every selection navigates to
        /// this type.
        /// </summary>
        private Container.Type nextScreenType;
        /// <summary>
        /// Stays null unless a string Tag arrives, and that choice decides between the two
        /// navigation payloads in SelectThisItem.
        /// </summary>
        private string nextScreenParameter;
        private ChooseScreenType chooseType;

        public enum ChooseScreenType
        {
            SMSMessage,
            SOSNumber
        }

        public ChooseContactScreen(string ID, string nextScreenID, ChooseScreenType chooseType, string title)
            : base(ID, MenuScreen.ItemType.Small, title)
        {
            GreenButton = GreenButtonType.FavoritesInactive;

            nextScreenType = Container.GetTypeFromScreenID(nextScreenID);
            Title = title;
            this.chooseType = chooseType;

            ActualizeHelperLines();
        }

        protected override void OnNavigated(bool firstNavigation)
        {
            ActualizeHelperLines();
            base.OnNavigated(firstNavigation);
        }

        protected override void TagChanged()
        {
            if (Tag != null && Tag is string)
            {
                nextScreenParameter = (string)Tag;
            }
            base.TagChanged();
        }

        /// <summary>
        /// Rebuilds the helper text on the Android UI thread. The text is tokenized under itemsLock
        /// so the item lock guards the write to helperLines, and InitializeHelperLines runs after
        /// the lock is released.
        /// </summary>
        private void ActualizeHelperLines()
        {
            ((Activity)Microsoft.Xna.Framework.Game.Activity).RunOnUiThread(() =>
            {
                lock (itemsLock)
                {
                    switch (chooseType)
                    {
                        case ChooseScreenType.SMSMessage:
                            // SMS choosing and every other type, currently only SOS, use different
                            // helper keys.
                            Operations.TokenizeHelperLines("helper_choose_message", ref helperLines, 299);
                            break;
                        default:
                            Operations.TokenizeHelperLines("helper_choose_sos", ref helperLines, 299);
                            break;
                    }
                }
                InitializeHelperLines();
            });
        }

        public override void OnNavigated_Finished(string oldAnimID)
        {
            // The list is reset and a fresh background load is registered after every navigation,
            // so contacts are re-read on each visit.
            ResetScreen();
            InitializeLazyLoadMethods(LoadItemsBG);
            base.OnNavigated_Finished(oldAnimID);
        }

        private void LoadItemsBG(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The phone contacts are re-read if either the contact list or the favorites are
            // flagged for refresh.
            if (Container.ContAdapter.RefreshContacts || Container.FavAdapter.RefreshFavorites)
            {
                Container.ContAdapter.FillContactsFromPhone();
            }

            lock (tempLock)
            {
                // Rows are built into tempItems under tempLock, so nothing is built directly into
                // the visible items.
                tempItems = new List<AbsButtonItem>();
                // Favorites are added first, so their indices run from 0 to FavContacts.Count - 1,
                // and the category heading below relies on this order.
                for (int i = 0; i < Container.FavAdapter.FavContacts.Count; i++)
                {
                    Contact contact = Container.FavAdapter.FavContacts[i];

                    SmallButtonItem.Type iconType = SmallButtonItem.Type.Message;
                    if (chooseType == ChooseScreenType.SOSNumber)
                        iconType = SmallButtonItem.Type.Contact;

                    // The Contact itself is stored as the item's tag, and SelectThisItem casts it
                    // back.
                    tempItems.Add(new SmallButtonItem(iconType, contact.DisplayName, "", "", contact, SmallButtonItem.BackgroundType.Blue));
                }

                for (int i = 0; i < Container.ContAdapter.ContactList.Count; i++)
                {
                    Contact contact = Container.ContAdapter.ContactList[i];

                    SmallButtonItem.Type iconType = SmallButtonItem.Type.Message;
                    if (chooseType == ChooseScreenType.SOSNumber)
                        iconType = SmallButtonItem.Type.Contact;

                    tempItems.Add(new SmallButtonItem(iconType, contact.DisplayName, "", "", contact, SmallButtonItem.BackgroundType.Blue));
                }
            }

            // The flag is cleared on every load, so the heading appears only while at least one
            // favorite exists.
            drawCategorized = false;
            if (Container.FavAdapter.FavContacts.Count > 0)
            {
                drawCategorized = true;

                lock (itemsLock)
                {
                    categories.Clear();
                    // The heading is keyed by the index where the full contact list begins. With 3
                    // favorites, "all contacts" sits above item 3.
                    categories.Add(Container.FavAdapter.FavContacts.Count, Engine.Lang.Get("all_contacts_small"));
                }
            }
        }

        protected override void ContentPressedItemLogic(AbsButtonItem item)
        {
            SelectThisItem(item);
        }

        protected override void IconPressedItemLogic(AbsButtonItem item)
        {
            SelectThisItem(item);
        }

        private void SelectThisItem(AbsButtonItem item)
        {
            selectedContact = (Contact)item.Tag;

            // Rows may carry a contact without a number, so the number is fetched by ID on demand.
            if (string.IsNullOrEmpty(selectedContact.Number))
            {
                selectedContact.Number = Container.ContAdapter.GetNumberByID(selectedContact.Id);
            }

            selectedContact.ShowContinueMessageDialog = false;

            // The top stack entry is removed before moving on, and the next screen receives the
            // contact through its tag.
            Container.RemoveLastScreenFromStack();
            if (nextScreenParameter != null)
            {
                Engine.SOSContactSelected = true;
                Container.MoveFromBigScreen(ID, nextScreenType, SwitchBigEvent, ChangeToSmallEvent, new Tuple<Contact, string>(selectedContact, nextScreenParameter));
            }
            else
            {
                Container.MoveFromBigScreen(ID, nextScreenType, SwitchBigEvent, ChangeToSmallEvent, selectedContact);
            }
        }
    }
}
