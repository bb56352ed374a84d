using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using RalreNor.DataLayer.ComparableItems;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.Screens.Components;
using RalreNor.Screens.Small.EditableScreens;
using RalreNor.Screens.Small;
using RalreNor.AndroidHelpers.Receivers;
using RalreNor.Helpers;
using RalreNor.AndroidHelpers;
using static RalreNor.Engine;

namespace RalreNor.Screens.Big.MenuScreens
{
    /// <summary>
    /// Lists the SMS messages of one MessageType, grouped into date categories and filterable from
    /// the search button. The Inbox and Sent lists are capped in the Silver edition, but the Saved
    /// list is not.
    /// </summary>
    public class MessageListScreen : MenuScreen
    {
        public enum MessageType
        {
            Inbox,
            Sent,
            Saved,
        }
       
        private MessageType msgListType;

        public override event SwitchBigHandler SwitchBigEvent;
        public override SwitchBigHandler RememberedSwitchBigHandler { get; set; }
        public override event ChangeToSmallHandler ChangeToSmallEvent;
        public override ChangeToSmallHandler RememberedChangeToSmallHandler { get; set; }

        public MessageListScreen(string ID, MessageType msgType)
            : this(ID, "", msgType)
        {
        }

        /// <summary>
        /// The empty-list text depends on the list type. Filtering and normal refreshes both run
        /// through the same background loader and completion handler.
        /// </summary>
        public MessageListScreen(string ID, string title, MessageType msgListType)
            : base(ID, MenuScreen.ItemType.Double, title)
        {
            this.msgListType = msgListType;
            drawCategorized = true;
            
            TopButton = TopButtonType.Search;

            if (msgListType == MessageType.Inbox)
            {
                emptyMessage = Lang.Get("no_received_messages");
            }
            else if (msgListType == MessageType.Sent)
            {
                emptyMessage = Lang.Get("no_sent_messages");
            }
            else if (msgListType == MessageType.Saved)
            {
                emptyMessage = Lang.Get("no_saved_messages");
            }

            CanBeFiltered = true;
            InitializeFilterMechanism(this.LoadMessagesBG, this.LoadMessagesBG_Completed);
        }

        protected override void OnNavigated(bool firstNavigation)
        {
            // Checked again on every navigation, so a change to Engine.AllowDelete shows up the
            // next time the screen is opened.
            TopButton2 = Engine.AllowDelete ? TopButtonType.Remove : TopButtonType.NoButton;
            RefreshScreen();
            base.OnNavigated(firstNavigation);
        }

        public override void OnNavigated_Finished(string oldAnimID)
        {
            //On Kitkat, RalreNor does not need permissions, but Google asks, for it to be default SMS handler.
            //The following method asks permission if running on Kitkat.
            if ((int)Build.VERSION.SdkInt >= 19)
            {
                SMSHelper.HandleKitKatSMSDialog();
            }

            base.OnNavigated_Finished(oldAnimID);
        }

        public void RefreshScreen()
        {
            //refresh on demand
            if (RefreshMenuItems || msgListType == MessageType.Saved)
            {
                // Cleared before the load starts, so one request causes one reload. The false
                // argument reaches LoadMessagesBG as e.Argument and forces the adapter list to be
                // refilled from its source.
                RefreshMenuItems = false;
                //refresh screen in background, so the update of the Contact pictures will run simultaneously
                //and in a different, non-blocking thread
                InitializeLazyLoadMethods(LoadMessagesBG, LoadMessagesBG_Completed, false);
            }
            //or filtered
            else
            {
                ActualizeFilterScreen();
            }
        }

        private void ActualizeFilterScreen()
        {
            //refresh screen in background, so the update of the Contact pictures will run simultaneously
            //and in a different, non-blocking thread
            if (filterChanged)
            {
                // Cleared first so one filter change starts one load. The true argument reuses the
                // adapter's cached list unless it is null or empty.
                filterChanged = false;
                InitializeLazyLoadMethods(LoadMessagesBG, LoadMessagesBG_Completed, true);
            }
        }

        /// <summary>
        /// Runs on the background worker. Every branch takes tempLock before the list's own adapter
        /// lock; keep that order in all three branches. e.Result holds the full source count, not
        /// the count shown, so the completion handler can tell whether the Silver cap hid messages.
        /// </summary>
        private void LoadMessagesBG(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            List<SMSMessage> filteredList = new List<SMSMessage>();

            if (msgListType == MessageType.Inbox)
            {
                // Refills when the list is missing, empty, or a full refresh was requested
                // (argument false).
                if (Container.MsgAdapter.InboxList == null || Container.MsgAdapter.InboxList.Count == 0 || !GetBoolValue(e.Argument))
                {
                    Container.MsgAdapter.FillInboxList();
                }

                lock (tempLock)
                {
                    lock (Container.MsgAdapter.LockInbox)
                    {
                        FillMessagesList(filteredList, Container.MsgAdapter.InboxList, true);
                        e.Result = Container.MsgAdapter.InboxList.Count;
                    }
                }

                // Runs outside tempLock because FillCategories takes itemsLock. filteredList gains
                // one entry per item added to tempItems, so the category start indexes line up
                // with the shown items.
                if (drawCategorized)
                {
                    FillCategories(CanBeFiltered ? filteredList : Container.MsgAdapter.InboxList);
                }
            }
            else if (msgListType == MessageType.Sent)
            {
                if (Container.MsgAdapter.SentList == null || Container.MsgAdapter.SentList.Count == 0 || !GetBoolValue(e.Argument))
                {
                    Container.MsgAdapter.FillSentList();
                }

                lock (tempLock)
                {
                    lock (Container.MsgAdapter.LockSent)
                    {
                        FillMessagesList(filteredList, Container.MsgAdapter.SentList, true);
                        e.Result = Container.MsgAdapter.SentList.Count;
                    }
                }

                if (drawCategorized)
                {
                    FillCategories(CanBeFiltered ? filteredList : Container.MsgAdapter.SentList);
                }
            }
            else if (msgListType == MessageType.Saved)
            {
                if (Container.MsgAdapter.SavedList == null || Container.MsgAdapter.SavedList.Count == 0 || !GetBoolValue(e.Argument))
                {
                    Container.MsgAdapter.FillSavedList();
                }

                lock (tempLock)
                {
                    lock (Container.MsgAdapter.LockSaved)
                    {
                        FillMessagesList(filteredList, Container.MsgAdapter.SavedList, false);
                        e.Result = Container.MsgAdapter.SavedList.Count;
                    }
                }

                if (drawCategorized)
                {
                    FillCategories(CanBeFiltered ? filteredList : Container.MsgAdapter.SavedList);
                }
            }
        }

        /// <summary>
        /// Replaces tempItems. In Silver, capped lists consider only the first 3 messages. Every
        /// considered message is marked read, even one the filter hides. For example, with 10 inbox
        /// messages in Silver, count is 3 and AllItemsCount is 3, while e.Result is 10.
        /// </summary>
        private void FillMessagesList(List<SMSMessage> filteredList, List<SMSMessage> msgList, bool limitCountBySilver = true)
        {
            tempItems = new List<AbsButtonItem>(); //initialize temp list with correct order
            int count = msgList.Count;

            if (limitCountBySilver && Engine.AppCurrentState == Engine.AppEditionType.Silver)
            {
                count = Math.Min(count, 3);
            }

            for (int i = 0; i < count; i++)
            {
                msgList[i].IsRead = true; //opening the messages list means, that the user has seen the incoming list
                AddMessageByCurrentFilter(msgList[i], filteredList);
            }

            FilteredCount = tempItems.Count;
            AllItemsCount = count;
        }

        private void AddMessageByCurrentFilter(SMSMessage m, List<SMSMessage> filteredList)
        {
            //to avoid type cast at the toucheventitem and draw:
            DoubleButtonItem.BackgroundType tempBackgroundType = DoubleButtonItem.BackgroundType.Blue;
            if (m.IsRead == false)
            {
                tempBackgroundType = DoubleButtonItem.BackgroundType.Red;
            }

            //check filter, except for the Filter == "" case. Always make a ToLowerInvariant() at the right hand side too.
            string filter = Operations.RemoveDiacritics(Filter.ToLowerInvariant());
            if (Filter == "" || Operations.ContainsPureFilter(m.DisplayName, filter) || Operations.ContainsPureFilter(m.Text, filter))
            {
                DoubleButtonItem tempMessageItem = new DoubleButtonItem(DoubleButtonItem.Type.Message, Operations.TrimLines(m.DisplayName), Operations.TrimLines(m.Text), Container.GetID(Container.Type.MessageDetail), Container.GetID(Container.Type.MessageDetail), m, tempBackgroundType);
                tempItems.Add(tempMessageItem);
                // Added together with its button item, which keeps filteredList and tempItems
                // parallel.
                filteredList.Add(m);
            }
        }

        /// <summary>
        /// Runs after the background load. For the Inbox, the items already on screen are
        /// recoloured from each message's current IsRead state.
        /// </summary>
        private void LoadMessagesBG_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            lock (itemsLock)
            {                
                if (msgListType == MessageType.Inbox)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        SMSMessage tempMessage = (SMSMessage)items[i].Tag;
                        //refresh item background and shadow
                        ((DoubleButtonItem)items[i]).SetBackgroundType(tempMessage.IsRead ? DoubleButtonItem.BackgroundType.Blue : DoubleButtonItem.BackgroundType.Red);
                    }
                }
            }

            lock (tempLock)
            {
                //add "get more" button if not all messages displayed
                if (Engine.AppCurrentState == Engine.AppEditionType.Silver && AllItemsCount < (int)e.Result)
                {
                    // Keyed at tempItems.Count so the "other" category starts exactly at the
                    // button added next. Continuing the example, 10 - 3 gives a count of 7. The
                    // button and its category go into tempItems before DefaultLoadBG_Completed is
                    // called.
                    categories.Add(tempItems.Count, Lang.Get("other"));
                    DoubleButtonItem getMore = new DoubleButtonItem(DoubleButtonItem.Type.Settings, Lang.Get("gold_activate"), Operations.FormatMessageCount((int)e.Result - AllItemsCount), "", "", null, DoubleButtonItem.BackgroundType.Blue);
                    getMore.DrawExtraWideShadow = true; //just to draw creha around
                    tempItems.Add(getMore);
                }
            }

            DefaultLoadBG_Completed(sender, e);

            //Make the screen in every state able to request permissions, in case they are not given already.
            if (PermissionHelper.IsAndroid6AndNewer() && !PermissionHelper.HasPermission(PermissionHelper.RequestID.SMS))
            {
                // These loading flags are cleared whenever the SMS permission is missing on
                // Android 6 or newer, so the screen is not left marked as loading.
                startedLoadingItems = false;
                waitingToStartLoad = false;
                loadingFilterItems = false;
            }
        }

        public override void PressedSearchButton()
        {
            SmallFilterScreen.InputFilterObject inputFilter = new SmallFilterScreen.InputFilterObject(ID, Lang.Get("filter_sms") + ":");
            MoveToScreen(Container.Type.SmallFilter, inputFilter);
            return;
        }

        public override void PressedRemoveButton()
        {
            MessageObject mo = new MessageObject("messages_remove", new string[] { "msg_remove_all" }, "yes_big", "no_big",
                                                  MessageObject.ButtonType.Red, MessageObject.ButtonType.Gray, MessageObject.IconType.Delete);
            // The red "yes" button deletes everything. The "no" button and cancel only close the
            // dialog.
            mo.LeftButtonMethod = DeleteAllMessagesButtonPressed;
            mo.RightButtonMethod = MessageObject.DefaultHideDialogMethod;
            mo.DefaultCancelMethodHandler = MessageObject.DefaultHideDialogMethod;
            Container.MsgBox.Show(mo, true);
            Container.PressKey();
            base.PressedRemoveButton();
        }

        /// <summary>
        /// Saved messages are files in the "messages" folder. Inbox and Sent are deleted through
        /// SMSHelper under the matching list lock.
        /// </summary>
        private void DeleteAllMessagesButtonPressed()
        {
            try
            {
                if (msgListType == MessageType.Saved)
                {
                    // Delete all media files in the "messages" folder
                    FileOperations.DeleteAllFilesInFolder("messages");
                }
                else if (msgListType == MessageType.Inbox)
                {
                    //Android does not want to delete from database by its own (inserted perhaps)
                    //that is the reason for starting the SMSHelper and not the on-board java helper library.
                    SMSHelper.DeleteAllMessages(Container.MsgAdapter.InboxList, Container.MsgAdapter.LockInbox);
                }
                else if (msgListType == MessageType.Sent)
                {
                    SMSHelper.DeleteAllMessages(Container.MsgAdapter.SentList, Container.MsgAdapter.LockSent);
                }
               
                Operations.ShowToast(Lang.Get("messages_all_deleted")); //allways display this message, despite the exit from screen.
            }
            catch(Exception ex)
            {
                //KitKat delete method sometimes does not work, but we have no influence, since it is Google's method call:
                ExceptionLogger.LogException(ex, false, true);
                Operations.ShowToast(Lang.Get("messages_not_deleted"));
            }
            // Set on both success and failure, so the list is always reread from source and shows
            // whatever actually remains.
            RefreshMenuItems = true;
            RefreshScreen();
        }

        // For us, TEXT messages should also be opened as a big screen. So we have to override this method, and change the default behaviour.
        protected override void MoveToScreen(Container.Type nextScreenType, object tag)
        {
            Container.MoveFromBigScreen(ID, nextScreenType, SwitchBigEvent, ChangeToSmallEvent, tag);
        }

        /// <summary>
        /// Maps the index where each run starts to its date label. An empty label continues the
        /// previous label; if the first message's label is empty, no category is added for it. For
        /// example, labels "Today", "", "Yesterday" give {0: "Today", 2: "Yesterday"}. The current
        /// time is read once, so every message is compared against the same moment.
        /// </summary>
        private void FillCategories(List<SMSMessage> list)
        {
            lock (itemsLock)
            {
                categories.Clear();
                DateTime currentTime = Operations.GetCorrectNow();
                DateTime today = Operations.GetCorrectToday();

                string lastLabel = "";
                for (int i = 0; i < list.Count; i++)
                {
                    string newLabel = Operations.GetDateLabel(list[i].Time, currentTime, today);

                    //if no date label at this time, then date, add it to list
                    if (newLabel == "")
                    {
                        newLabel = lastLabel;
                    }

                    //if no date or date label difference, add label to list
                    if (newLabel != lastLabel)
                    {
                        categories.Add(i, newLabel);
                        lastLabel = newLabel;
                    }
                }
            }
        }
    }
}
