/*
 * Lets the user choose the SOS contacts: one contact to call and a list of contacts to message. On
 * navigation the contacts are loaded through Engine, the item list is rebuilt, and an info dialog
 * followed by a location permission prompt may be shown. The add items open the contact chooser
 * with an action string, and the chosen contact comes back in Tag and is stored at once. Tapping a
 * contact only flags it for removal. Flagged contacts are removed and saved when SaveScreenState
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RalreNor.AndroidHelpers;
using RalreNor.AndroidHelpers.Receivers;
using RalreNor.Helpers;
using RalreNor.Helpers.FontHelpers;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.Screens.Components;

namespace RalreNor.Screens.Big.MenuScreens
{
	/// <summary>
	/// drzi prvi put unete kontakte za slanje sms-a prilikom pritiska na sos dugme
	/// </summary>
	public class SOSSettingsScreen : MenuScreen
	{
        const string CALL_KEY = "SOSSettingsScreen_call_key";
        const string MESSAGE_KEY = "SOSSettingsScreen_message_key";
        public const string CONTACTS_DICT_KEY = "SOSSettingsScreen_contacts_dict_key";
        public const string OLD_LOADED_KEY = "SOSSettingsScreen_old_loaded_key";
        /// <summary>
        /// SETSOS_CONTACT and SETSOS_MESSAGE serve both as the add items' tags and as the action
        /// passed to the contact chooser. TagChanged reads the action back as Item2 of the tag
        /// tuple.
        /// </summary>
        public const string SETSOS_CONTACT = "open_add_contact_screen";
        public const string SETSOS_MESSAGE = "open_add_SMS_screen";

        /// <summary>
        /// osnovni konstruktor screen-a
        /// </summary>
        public SOSSettingsScreen(string ID, string title = "")
            : base(ID, MenuScreen.ItemType.Small, title)
        {
            TopButton = TopButtonType.OK;
        }

        /// <summary>
        /// metoda koja se poziva kad se screen navigira
        /// </summary>
        protected override void OnNavigated(bool firstNavigation)
        {
            // Loading comes first because GenerateScreenLayout and ShowInfoMessageBox both read
            // Engine's SOS contacts.
            Engine.LoadSOSContactsFromStorage();
            GenerateScreenLayout();            
            ShowInfoMessageBox();
            base.OnNavigated(firstNavigation);
        }

        #region GenerateScreenLayout
        /// <summary>
        /// generise layout screen-a
        /// </summary>
        private void GenerateScreenLayout()
        {
            // Items, categories and helper lines are cleared and rebuilt together under itemsLock,
            // so the list is never seen half built.
            lock (itemsLock)
            {
                yTopItemIncrement = 0;
                items.Clear();
                categories.Clear();
                drawCategorized = true;
                // Category keys are the item indices where each header starts. With a call contact
                // and two SMS contacts: header at 0 (call contact 0, add 1), header at 2 (SMS
                // contacts 2 and 3, add 4). With no contacts the headers sit at 0 and 1.
                categories.Add(items.Count, Engine.Lang.Get("sos_contact_call_item"));
                if (Engine.SOS_CallContact != null)
                    items.Add(new SmallButtonItem(RalreNor.Screens.Components.ButtonItems.SmallButtonItem.Type.Checked, Engine.SOS_CallContact.DisplayName, "", "", Engine.SOS_CallContact, SmallButtonItem.BackgroundType.Blue));
                items.Add(new SmallButtonItem(RalreNor.Screens.Components.ButtonItems.SmallButtonItem.Type.AddContact, Engine.Lang.Get("add_contact_set"), "", "", SETSOS_CONTACT, SmallButtonItem.BackgroundType.Blue));
                categories.Add(items.Count, Engine.Lang.Get("sos_contact_message_item"));
                foreach (Engine.SOSContact contact in Engine.SOS_SMSContacts)
                    items.Add(new SmallButtonItem(RalreNor.Screens.Components.ButtonItems.SmallButtonItem.Type.Checked, contact.DisplayName, "", "", contact, SmallButtonItem.BackgroundType.Blue));                
                items.Add(new SmallButtonItem(RalreNor.Screens.Components.ButtonItems.SmallButtonItem.Type.AddContact, Engine.Lang.Get("add_contact_new"), "", "", SETSOS_MESSAGE, SmallButtonItem.BackgroundType.Blue));
                helperLines.Clear();
                string s = Engine.Lang.Get("sos_settings_info") + ":";
                TokenizeHelperString(s);
                InitializeHelperLines();
                // yTopItemIncrement was reset to 0 at the start, so the extra 14 is added afresh
                // on each rebuild instead of accumulating.
                yTopItemIncrement += 14;
                base.Initialize();
            }
        }
        #endregion

        /// <summary>
        /// prikazuje dialog sa info porukom kod prvog pokretanja app-e
        /// </summary>
        private void ShowInfoMessageBox()
        {
            // The info dialog appears only when there is no call contact, no SMS contact and no
            // contact was just selected. Both its button and cancel continue to the location
            // permission prompt, so the prompt follows the dialog instead of overlapping it.
            if (Engine.SOS_CallContact == null && Engine.SOS_SMSContacts.Count == 0 && !Engine.SOSContactSelected)
            {
                MessageObject msg = new MessageObject("sos_button_settings", new List<string>() { "sos_message_screen" }, "ok_big", "", MessageObject.ButtonType.Blue, MessageObject.ButtonType.Gray, MessageObject.IconType.Settings)
                {
                    DefaultCancelMethodHandler = ShowAndroid6LocationDialog,
                    LeftButtonMethod = ShowAndroid6LocationDialog,
                    ButtonStyle = MessageObject.ButtonStyleType.OneBigButton,
                };
                Container.MsgBox.Show(msg, true);
            }
            else
                ShowAndroid6LocationDialog();
        }

        private void ShowAndroid6LocationDialog()
        {
            // Prompts only on Android 6 or newer, and only while location permission is missing.
            if (PermissionHelper.IsAndroid6AndNewer() && (!PermissionHelper.HasPermission(PermissionHelper.RequestID.Location)))
                PermissionHelper.ShowLocationPermissionsDialog();
        }

        /// <summary>
        /// uzima tag od screen-a na koji smo se vratili i u skladu sa tagom dodaje kontakt
        /// </summary>
        protected override void TagChanged()
        {
            // A tag that is not a contact/action tuple is ignored, but SOSContactSelected is still
            // cleared below.
            if (Tag != null && Tag is Tuple<DataLayer.Contact, string>)
            {
                Tuple<DataLayer.Contact, string> tg = (Tuple<DataLayer.Contact, string>)Tag;                
                DataLayer.Contact contact = tg.Item1;
                string action = tg.Item2;
                if (action == SETSOS_CONTACT)
                {
                    // Replaces any previous call contact and stores it immediately.
                    Engine.SOS_CallContact = new Engine.SOSContact(contact.Number, contact.DisplayName);
                    Engine.SaveToStorage_CallContact();
                }
                else if (action == SETSOS_MESSAGE)
                {
                    // Duplicates are matched on number and display name together. The same number
                    // under another name is added as a separate contact.
                    if (!Engine.SOS_SMSContacts.Any(c => c.Number == contact.Number && c.DisplayName == contact.DisplayName))
                    {
                        Engine.SOS_SMSContacts.Add(new Engine.SOSContact(contact.Number, contact.DisplayName));
                        Engine.SaveToStorage_SMSContacts();
                    }
                }
                // Rebuilds the list so the newly stored contact appears.
                GenerateScreenLayout();
            }
            Engine.SOSContactSelected = false;
            base.TagChanged();
        }

        /// <summary>
        /// remove-uje odcekirane kontakte i cuva screen state
        /// </summary>
        public override void SaveScreenState()
        {
            #region remove odcekiranih kontakata
            // Unchecked contacts are removed only here, so they stay in storage until the screen
            // state is saved.
            if (Engine.SOS_CallContact != null && Engine.SOS_CallContact.RemoveFromScreen)
            {
                Engine.SOS_CallContact = null;
                Engine.SaveToStorage_CallContact();
            }
            bool bListHasChanged = false;
            for (int i = 0; i < Engine.SOS_SMSContacts.Count; i++)
            {
                if (Engine.SOS_SMSContacts[i].RemoveFromScreen)
                {
                    // RemoveAt(i--) steps back so the element shifted into slot i is checked next.
                    // For example, [A*, B*, C] removes A, then B, and keeps C.
                    Engine.SOS_SMSContacts.RemoveAt(i--);
                    bListHasChanged = true;
                }
            }
            // Storage is written only when at least one SMS contact was removed.
            if (bListHasChanged)
                Engine.SaveToStorage_SMSContacts();
            #endregion
            base.SaveScreenState();
        }

        /// <summary>
        /// metoda koja se pokrece kada se pritisne OK button
        /// </summary>
        public override void PressedOKButton()
        {
            // Pops this screen, then moves to the screen now on top, or to the default screen type
            // when that lookup gives Empty.
            Container.RemoveLastScreenFromStack();
            Container.Type type = Container.GetTypeFromScreenID(Container.PeekLastScreenID());
            MoveToScreen(type == Container.Type.Empty ? Container.GetDefaultScreenType() : type, null);
            base.PressedOKButton();
        }

        /// <summary>
        /// reaguje na pritisak dugmeta u content-u
        /// </summary>
        protected override void ContentPressedItemLogic(AbsButtonItem item)
        {
            SelectItem(item);
            base.ContentPressedItemLogic(item);
        }

        /// <summary>
        /// reaguje na pritisak dugmeta u icon-i
        /// </summary>
        protected override void IconPressedItemLogic(AbsButtonItem item)
        {
            SelectItem(item);
            base.IconPressedItemLogic(item);
        }

        #region SelectItem i dalje logika
        /// <summary>
        /// metoda koja reaguje na selektovanje nekog od item-a
        /// </summary>
        private void SelectItem(AbsButtonItem item)
        {
            // Items without a tag are ignored. String tags belong to the two add actions, and
            // SOSContact tags belong to the contact rows.
            if (item.Tag == null) return;            
            if (item.Tag is string)
            {
                string action = (string)item.Tag;
                if (action == SETSOS_CONTACT)            
                    MoveToScreen(Container.Type.ChooseContactSOS, SETSOS_CONTACT);
                else if (action == SETSOS_MESSAGE)
                {
                    // Adding an SMS contact first checks location. If it is off, the dialog's left
                    // button opens location settings without opening the chooser, while the right
                    // button and cancel go on to the chooser.
                    if (!BroadReceivers.SosGPS.IsLocationEnabled())
                    {
                        MessageObject msg = new MessageObject(
                            "sos",
                            new List<string>() { "sos_location_disabled" },
                            "ok_big", "close",
                            MessageObject.ButtonType.Blue, MessageObject.ButtonType.Gray,
                            MessageObject.IconType.Settings)
                        {
                            LeftButtonMethod = OpenLocationSettings,
                            RightButtonMethod = MoveToChooseContact_SMS,
                            DefaultCancelMethodHandler = MoveToChooseContact_SMS,
                            FontType = FontHelper.Type.SmallItem,
                            ButtonStyle = MessageObject.ButtonStyleType.TwoBigButtons,
                        };
                        Container.MsgBox.Show(msg, true);
                    }
                    else
                        MoveToScreen(Container.Type.ChooseContactSOS, SETSOS_MESSAGE);                    
                }
            }
            else if (item.Tag is Engine.SOSContact)
                SwitchCheckBox((SmallButtonItem)item);
        }

        /// <summary>
        /// otvara screen za izbor kontakta za slanje SMS-a
        /// </summary>
        private void MoveToChooseContact_SMS()
        {
            MoveToScreen(Container.Type.ChooseContactSOS, SETSOS_MESSAGE);
        }

        /// <summary>
        /// metoda koja otvara podesavanja lokacije
        /// </summary>
        public void OpenLocationSettings()
        {
            try
            {
                // The NewTask flag is needed because the activity is started from the application
                // context rather than from an activity.
                Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                intent.AddFlags(ActivityFlags.NewTask);
                Microsoft.Xna.Framework.Game.Activity.ApplicationContext.StartActivity(intent);
            }
            catch (Exception ex) { RalreNor.AndroidHelpers.ExceptionLogger.LogException(ex, false, false); }
        }
        #endregion

        /// <summary>
        /// menja status check box-a i oznacava da je dugme obrisano
        /// </summary>
        private void SwitchCheckBox(SmallButtonItem item)
        {
            // Toggling only flips the icon and RemoveFromScreen. SaveScreenState acts on the flag,
            // so re-checking a contact before leaving keeps it.
            if (item.ItemType == RalreNor.Screens.Components.ButtonItems.SmallButtonItem.Type.Checked)
            {
                item.ItemType = RalreNor.Screens.Components.ButtonItems.SmallButtonItem.Type.UnChecked;
                ((Engine.SOSContact)(item.Tag)).RemoveFromScreen = true;
            }
            else
            {
                item.ItemType = RalreNor.Screens.Components.ButtonItems.SmallButtonItem.Type.Checked;
                ((Engine.SOSContact)(item.Tag)).RemoveFromScreen = false;
            }
        }
	}        
}
