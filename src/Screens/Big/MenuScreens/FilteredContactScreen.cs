/*
 * Lists the phone contacts whose display names match the current filter text, under one "all
 * contacts" heading. The constructor wires LoadNamesBG into the filter mechanism, and each
 * navigation registers it as the lazy loader with a completion step that repositions the filter
 * item. Tapping a row's icon starts a call, and tapping its content does nothing. Search opens the
 * small filter screen, and removing the filter replaces this screen with the full contact list.
 */
using RalreNor.DataLayer;
using RalreNor.Helpers;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.Screens.Small.EditableScreens;
using System;
using System.Collections.Generic;

namespace RalreNor.Screens.Big.MenuScreens
{
    public class FilteredContactScreen : MenuScreen
    {
        public override event SwitchBigHandler SwitchBigEvent;
        public override SwitchBigHandler RememberedSwitchBigHandler { get; set; }

        public override event ChangeToSmallHandler ChangeToSmallEvent;
        public override ChangeToSmallHandler RememberedChangeToSmallHandler { get; set; }

        public FilteredContactScreen(string ID, string title = "")
            : base(ID, MenuScreen.ItemType.Small, title)
        {
            emptyMessage = Engine.Lang.Get("no_contacts");
            Title = Engine.Lang.Get("contacts");

            TopButton = TopButtonType.Search;

            drawCategorized = true;
            categories.Clear();
            // The heading is keyed at index 0, so it sits above the first row.
            categories.Add(0, Engine.Lang.Get("all_contacts_small"));

            CanBeFiltered = true;
            InitializeFilterMechanism(LoadNamesBG);
        }

        protected override void OnNavigated(bool firstNavigation)
        {
            InitializeLazyLoadMethods(LoadNamesBG, LoadItemsBG_Completed, false);
            base.OnNavigated(firstNavigation);
        }

        private void LoadNamesBG(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The filter is lower-cased and stripped of diacritics once, before the loop, and then
            // compared with each name.
            string filter = Operations.RemoveDiacritics(Filter.ToLowerInvariant());

            lock (tempLock)
            {
                tempItems = new List<AbsButtonItem>();

                for (int i = 0; i < Container.ContAdapter.ContactList.Count; i++)
                {
                    Contact contact = Container.ContAdapter.ContactList[i];

                    // An empty filter includes every contact. Otherwise the name must contain the
                    // filter, as ContainsPureFilter decides.
                    if (Filter == "" || Operations.ContainsPureFilter(contact.DisplayName, filter))
                    {
                        SmallButtonItem item = new SmallButtonItem(SmallButtonItem.Type.Contact,
                            contact.DisplayName,
                            "",
                            Container.GetID(Container.Type.ContactDetail),
                            contact, SmallButtonItem.BackgroundType.Blue);
                        
                        tempItems.Add(item);
                    }
                }

                // Both counts are recorded together, for example 4 matches out of 120 contacts.
                FilteredCount = tempItems.Count;
                AllItemsCount = Container.ContAdapter.ContactList.Count;
            }
        }

        private void LoadItemsBG_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            DefaultLoadBG_Completed(sender, e);
            ActualizeFilterItemPosition();
        }

        public override void PressedRemoveFilter(AbsButtonItem item)
        {
            // The top stack entry is removed before moving, and AllContactsList gets a null tag.
            Container.RemoveLastScreenFromStack();
            MoveToScreen(Container.Type.AllContactsList, null);
        }

        public override void PressedSearchButton()
        {
            // The filter screen receives this screen's ID, which it presumably uses to return the
            // entered text here.
            SmallFilterScreen.InputFilterObject inputFilter = new SmallFilterScreen.InputFilterObject(ID, Engine.Lang.Get("filter_name"));
            MoveToScreen(Container.Type.SmallFilter, inputFilter);
        }

        protected override void IconPressedItemLogic(AbsButtonItem item)
        {
            // The row's tag holds the Contact, and it is passed unchanged to StartCall.
            CallHelper.StartCall(item.Tag);
            base.IconPressedItemLogic(item);
        }

        protected override void ContentPressedItemLogic(AbsButtonItem item)
        {
        }

        /// <summary>
        /// Routes navigation through this screen's own switch and change-to-small events.
        /// </summary>
        protected override void MoveToScreen(Container.Type nextScreenType, object tag)
        {
            Container.MoveFromBigScreen(ID, nextScreenType, SwitchBigEvent, ChangeToSmallEvent, tag);
        }
    }
}
