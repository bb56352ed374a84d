/*
 * Lists the call log as two-line buttons grouped under date headers, with an optional name filter
 * set on the small filter screen. On navigation, RefreshScreen runs a full reload when
 * RefreshMenuItems is set, also marking missed calls read and clearing their notifications.
 * Otherwise it reloads only if the filter has changed. LoadCallsBG builds the buttons on a worker
 * thread along with a parallel list of matching calls, which FillCategories turns into header
 * positions. In the Silver edition only three calls are listed, and the completion handler appends
 * an upgrade button that counts the rest.
 */
using System;
using System.Collections.Generic;
using RalreNor.AndroidHelpers;
using RalreNor.DataLayer;
using RalreNor.DataLayer.ComparableItems;
using RalreNor.Helpers;
using RalreNor.Screens.Components;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.Screens.Small.EditableScreens;
using Microsoft.Xna.Framework;

namespace RalreNor.Screens.Big.MenuScreens
{
    public class CallListScreen : MenuScreen
    {
        public override event SwitchBigHandler SwitchBigEvent;

        Call.CallItemType callType = Call.CallItemType.Incoming;

        public override SwitchBigHandler RememberedSwitchBigHandler { get; set; }

        #region constructor

        public CallListScreen(string ID, Call.CallItemType callType)
            : this(ID, "", callType)
        {
        }

        public CallListScreen(string ID, string title, Call.CallItemType callType)
            : base(ID, ItemType.Double, title)
        {
            this.callType = callType;
            drawCategorized = true;
            this.TopButton = TopButtonType.Search;
            this.emptyMessage = Engine.Lang.Get("no_previous_calls");
            this.CanBeFiltered = true;
            // The filter mechanism reuses the same background loader as normal loads.
            this.InitializeFilterMechanism(LoadCallsBG);
        }

        protected override void OnNavigated(bool firstNavigation)
        {
            RefreshScreen();
            base.OnNavigated(firstNavigation);
        }
        #endregion

        //logic
        #region initializations and actualization

        public void RefreshScreen()
        {
            if (RefreshMenuItems)
            {
                // The flag is cleared before loading, so later navigations take the filter path
                // until something sets it again.
                RefreshMenuItems = false;
                Container.CallAdapter.SetAllMissedCallsAsRead();
                InitializeLazyLoadMethods(LoadCallsBG, LoadCallsBG_Completed, false);
                Container.NotifAdapter.ClearAllMissedCalls();
            }
            else
            {
                ActualizeFilterScreen();
            }
        }

        private void ActualizeFilterScreen()
        {
            if (filterChanged)
            {
                filterChanged = false;
                // A filter change restarts the load with true as its last argument, where a full
                // refresh passes false.
                this.InitializeLazyLoadMethods(LoadCallsBG, LoadCallsBG_Completed, true);
            }
        }

        #endregion

        #region lazy load

        // ASYNC THREAD

        private void LoadCallsBG(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            List<Call> tempCallList = new List<Call>();
            bool shouldRefill = Container.CallAdapter.AllCallsList == null || Container.CallAdapter.AllCallsList.Count == 0;
            // The adapter lists are refilled when the argument does not read as true or when no
            // calls are held; otherwise the held list is reused.
            if (!GetBoolValue(e.Argument) || shouldRefill)
            {
                Container.CallAdapter.FillAllLists();
            }
            lock (tempLock)
            {
                lock (Container.CallAdapter.LockList)
                {
                    tempItems = new List<AbsButtonItem>();
                    // The filter is lower-cased and stripped of diacritics once, outside the loop.
                    string lowerFilter = Filter.ToLowerInvariant().RemoveDiacritics();
                    if (Container.CallAdapter.AllCallsList == null) // not filled without the contacts permission
                    {
                        e.Result = 0;
                        return;
                    }

                    int allCallCount = Container.CallAdapter.AllCallsList.Count;
                    if (Engine.AppCurrentState == Engine.AppEditionType.Silver)
                    {
                        // Example: with 10 calls held, the Silver edition lists calls 0 to 2,
                        // AllItemsCount becomes 3 and the result stays 10.
                        allCallCount = Math.Min(allCallCount, 3);
                    }

                    for (int i = 0; i < allCallCount; i++)
                    {
                        Call call = Container.CallAdapter.AllCallsList[i];

                        // Missed calls show date and time; other calls show the date with the
                        // duration in minutes.
                        string label = "";
                        if (call.Type == Call.CallItemType.Missed)
                        {
                            label = call.Time.FormatDateTime(true);
                        }
                        else
                        {
                            label = call.Time.FormatDate(true) + " (" + call.Duration.FormatMinutes() + ")";
                        }

                        // Types other than Missed and Outgoing fall back to the incoming-call
                        // style.
                        DoubleButtonItem.Type typeOfButtonItem = DoubleButtonItem.Type.IncomingCall;
                        if (call.Type == Call.CallItemType.Missed)
                        {
                            typeOfButtonItem = DoubleButtonItem.Type.MissedCall;
                        }
                        else
                            if (call.Type == Call.CallItemType.Outgoing)
                            {
                                typeOfButtonItem = DoubleButtonItem.Type.OutcomingCall;
                            }

                        String name = call.DisplayName;
                        // The display names "-1" and "-2" are replaced by the localized unknown
                        // and hidden texts; an empty name with an empty number also counts as
                        // unknown.
                        if (name == "-1")
                        {
                            name = Engine.Lang.Get("unknown_number");
                        }
                        if (name == "-2")
                        {
                            name = Engine.Lang.Get("hidden_number");
                        }
                        if (name == "" && call.ContactNumber == "")
                        {
                            name = Engine.Lang.Get("unknown_number");
                        }

                        // Matching uses the call's own DisplayName, not the localized replacement.
                        if (Filter == "" || call.DisplayName.ContainsPureFilter(lowerFilter))
                        {
                            Contact callContactExtract = call.Contact;
                            // A hidden number without a contact gets a new Contact holding the
                            // localized name and the call's number, the pair
                            // ContentPressedItemLogic checks before calling.
                            if (name == Engine.Lang.Get("hidden_number") && call.Contact == null)
                            {
                                callContactExtract = new Contact { DisplayName = name, Number = call.ContactNumber };
                            }

                            DoubleButtonItem item = new DoubleButtonItem(typeOfButtonItem,
                                name, label, "", "",
                                callContactExtract,
                                DoubleButtonItem.BackgroundType.Blue);

                            tempItems.Add(item);
                            // Calls are added in step with tempItems, so index i here matches
                            // button i, which FillCategories relies on for header positions.
                            tempCallList.Add(call);
                        }
                    }
                    FilteredCount = tempItems.Count;
                    this.AllItemsCount = allCallCount;
                    // The result is the full call count, not the capped one, so the completion
                    // handler can compare it with AllItemsCount.
                    e.Result = Container.CallAdapter.AllCallsList.Count;
                }
            }
            if (this.drawCategorized)
            {
                // FillCategories takes itemsLock itself after tempLock is released; CanBeFiltered
                // is set in the constructor, so the filtered list is used.
                FillCategories(CanBeFiltered ? tempCallList : Container.CallAdapter.AllCallsList);
            }
        }

        private void LoadCallsBG_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            lock (tempLock)
            {
                // Continuing the example, 3 < 10, so an upgrade button is added whose second line
                // formats 10 - 3 = 7 further calls.
                if (Engine.AppCurrentState == Engine.AppEditionType.Silver && AllItemsCount < (int)e.Result)
                {
                    int index = tempItems.Count;
                    // The "other" header is keyed at the index the upgrade button is about to
                    // take, so it sits directly above it.
                    this.categories.Add(index, Engine.Lang.Get("other"));

                    DoubleButtonItem upgradeItem = new DoubleButtonItem(
                        DoubleButtonItem.Type.Settings,
                        Engine.Lang.Get("gold_activate"),
                        ((int)e.Result - AllItemsCount).FormatCallCount(),
                        "",
                        "",
                        null,
                        DoubleButtonItem.BackgroundType.Blue);

                    // This flag is how ContentPressedItemLogic tells the upgrade button apart from
                    // a call.
                    upgradeItem.DrawExtraWideShadow = true;
                    tempItems.Add(upgradeItem);
                }
            }
            DefaultLoadBG_Completed(sender, e);
        }
        #endregion

        #region Control Methods

        public override void PressedSearchButton()
        {
            SmallFilterScreen.InputFilterObject obj = new SmallFilterScreen.InputFilterObject(this.ID, Engine.Lang.Get("filter_name"));
            MoveToScreen(Container.Type.SmallFilter, obj);
        }

        #endregion

        #region Item Logic

        protected override void IconPressedItemLogic(AbsButtonItem item)
        {
            ContentPressedItemLogic(item);
        }

        protected override void ContentPressedItemLogic(AbsButtonItem item)
        {
            // The upgrade button leads to the upgrade screen; for other buttons, presses on a
            // hidden number return without any action.
            if (Engine.AppCurrentState == Engine.AppEditionType.Silver && item.DrawExtraWideShadow)
            {
                Container.MoveFromBigScreen(this.ID, Container.Type.Upgrade, SwitchBigEvent, null, null);
            }
            else
            {
                // disable calling on hidden numbers
                if (item.Tag is Contact
                    && (((Contact)item.Tag).Number == "-2")
                    && (((Contact)item.Tag).DisplayName == Engine.Lang.Get("hidden_number")))
                {
                    return;
                }
                if (item.Tag is Call
                    && (((Call)item.Tag).ContactNumber == "-2")
                    && (((Call)item.Tag).DisplayName == Engine.Lang.Get("hidden_number")))
                {
                    return;
                }

                if (Engine.TapOnContact_OpenDetail)
                {
                    // A null Tag, from a call without a contact, casts to a null contact here.
                    Contact cont = (Contact)item.Tag;
                    Container.MoveFromBigScreen(this.ID, Container.Type.ContactDetail, SwitchBigEvent, null, cont);
                }
                else
                {
                    // START CALL
                    RalreNor.Helpers.CallHelper.StartCall(item.Tag);

                    // After the call starts, both next-screen types of the item are set to Empty.
                    item.NextScreenType = Container.Type.Empty;
                    item.NextIconScreenType = Container.Type.Empty;
                }
            }
        }

        #endregion

        #region Help Methods

        private void FillCategories(List<Call> callList)
        {
            lock (itemsLock)
            {
                // Example: labels A, A, "", B for calls 0 to 3 give headers at 0 (A) and 3 (B);
                // the empty label inherits the current category and adds no header.
                DateTime now = Operations.GetCorrectNow();
                DateTime today = Operations.GetCorrectToday();

                this.categories.Clear();
                string currentCategory = "";
                for (int i = 0; i < callList.Count; i++)
                {
                    String itemLabel = Operations.GetDateLabel(callList[i].Time, now, today);
                    if (itemLabel == "")
                    {
                        itemLabel = currentCategory;
                    }
                    if (itemLabel != currentCategory)
                    {
                        categories.Add(i, itemLabel);
                        currentCategory = itemLabel;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Clears RefreshMenuItems, so the next RefreshScreen only reloads on a filter change.
        /// </summary>
        public void Test()
        {
            RefreshMenuItems = false;
        }
    }
}
