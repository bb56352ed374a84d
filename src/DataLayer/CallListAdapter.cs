/*
 * Reads the Android call log into four lists (all, missed, outgoing, incoming) and attaches a
 * contact to each call, found by number through Screens.Container.ContAdapter. It then answers
 * queries for the first missed or first overall call. FillAllLists rebuilds the lists only while
 * RefreshAdapter is set. CallsWereUpdated sets that flag, refills, compares the first entry before
 * and after, and may show a missed-call message box whose call button dials the stored newCall.
 * Filling and the contact-id search run under LockList; GetLastMissedCall and GetLastCall read the
 * lists without it.
 */
#region Using Directives

using System;
using System.Text;
using System.Collections.Generic;
using Android.App;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Database;
using Android.Widget;
using Android.Content;

using RalreNor.Screens.Big.MenuScreens;

using RalreNor.Screens.Components;
using RalreNor.AndroidHelpers;
using RalreNor.Helpers;
using RalreNor.Licence;

using Contact = RalreNor.DataLayer.Contact;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace RalreNor.DataLayer
{
	public class CallListAdapter
	{
		#region Fields

		/// <summary>
		/// Each fully read call goes into AllCallsList and into one of the three type lists; all
		/// four are replaced with new lists, not cleared, whenever the query returns a cursor.
		/// </summary>
		public List<ComparableItems.Call> MissedList;
		public List<ComparableItems.Call> OutgoingList;
		public List<ComparableItems.Call> IncomingList;
		public List<ComparableItems.Call> AllCallsList;
		private Activity activity;
		/// <summary>
		/// First entry found by the latest CallsWereUpdated; CallContactMethod dials its number
		/// when the message box button is pressed.
		/// </summary>
		ComparableItems.Call newCall;
		public object LockList = new object(); 
		/// <summary>
		/// Starts true so the first FillAllLists loads. It is cleared before filling and set again
		/// only by CallsWereUpdated or by a missing contacts permission.
		/// </summary>
		public bool RefreshAdapter = true;
		#endregion

		#region CTor

		public CallListAdapter(Activity activity)
		{
			this.activity = activity;
		}

		#endregion

		#region API

		public void FillAllLists()
		{
			lock (LockList)
			{
				if (RefreshAdapter)
				{
					RefreshAdapter = false;
					FillList();
				}
			}
		}

		private void FillList()
		{
			Android.Net.Uri calls = Android.Net.Uri.Parse("content://call_log/calls"); 
			ICursor cursor = null; 

			// Contacts and numbers are loaded first because each call row below is matched to a
			// contact by its number.
			Screens.Container.ContAdapter.FillContactsFromPhone();
			Screens.Container.ContAdapter.FillNumbers();

			// Without the contacts permission on Android 6 or newer, the flag is restored so a
			// later FillAllLists retries, and the previous lists stay as they were.
			if (PermissionHelper.IsAndroid6AndNewer() && !PermissionHelper.HasPermission(PermissionHelper.RequestID.Contacts))
			{
				RefreshAdapter = true;
				return;
			}
			try
			{ 
				// Asks for every column of every call-log row, with no filter or sort order; a
				// null cursor returns before the lists are replaced.
				cursor = Microsoft.Xna.Framework.Game.Activity.ContentResolver.Query(calls, null, null, null, null);
				if (cursor == null)
				{
					return;
				}

				// If a row throws partway, the catch keeps the rows read so far, and because the
				// lists are non-null they are still sorted below.
				MissedList = new List<ComparableItems.Call>();
				OutgoingList = new List<ComparableItems.Call>();
				IncomingList = new List<ComparableItems.Call>();
				AllCallsList = new List<ComparableItems.Call>();

				if (cursor.MoveToFirst())
				{
					do
					{
						ComparableItems.Call c = new ComparableItems.Call();
						c.ContactNumber = cursor.GetString(cursor.GetColumnIndex(CallLog.Calls.Number));
						c.DisplayName = cursor.GetString(cursor.GetColumnIndex(CallLog.Calls.CachedName));
						string dateStr = cursor.GetString(cursor.GetColumnIndex(CallLog.Calls.Date));
						// The Date column holds milliseconds since the Unix epoch; integer
						// division drops the remainder, e.g. 12345678 ms becomes 12345 s.
						long milliseconds = long.Parse(dateStr);
						c.Time = Operations.UnixTimeStampToDateTime(milliseconds / 1000L);
						string isRead = cursor.GetString(cursor.GetColumnIndex(CallLog.Calls.New));
						c.IsRead = isRead == "1" ? true : false;

						string duration = cursor.GetString(cursor.GetColumnIndex(CallLog.Calls.Duration));
						// Convert.ToInt32 turns a null duration into zero; text that is not an
						// integer throws and ends the fill.
						c.Duration = TimeSpan.FromSeconds(Convert.ToInt32(duration));

						string name;
						long id;
						// Rows whose number is "-2" skip the contact search and are shown with the
						// hidden_number text.
						if (c.ContactNumber != "-2")
						{
							Screens.Container.ContAdapter.LoadContactNameBySimilarNumber(c.ContactNumber, out name, out id);

							RalreNor.DataLayer.Contact cont = RalreNor.Screens.Container.ContAdapter.ReturnContactByID(id);
							// For a number not in the contact list, the returned Contact object
							// itself is given the numbernotsaved text and the raw number, and the
							// call shows the number instead of a name.
							if (!cont.InContactList)
							{
								cont.DisplayName = Engine.Lang.Get("numbernotsaved");
								cont.Number = c.ContactNumber;
								c.DisplayName = c.ContactNumber;
							}
							else
							{
								c.DisplayName = name;
							}
							c.ContactID = id;
							c.Contact = cont;

							if (c.DisplayName == null)
							{
								c.DisplayName = c.ContactNumber;
							}


							if (c.DisplayName == null)
							{
								c.DisplayName = "";
								c.ContactNumber = "";
							}
						}
						else
						{
							c.ContactID = 0;
							c.DisplayName = Engine.Lang.Get("hidden_number");
						}

						SetCallType(cursor, c);

						AllCallsList.Add(c);

					} while (cursor.MoveToNext());
				}
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, false, true);
			}
			finally
			{
				if (cursor != null)
				{
					cursor.Close(); 
				}
			}

			// Ordering comes from ComparableItems.Call's own comparison; the Get methods return
			// whatever it puts at index 0.
			if (MissedList != null && OutgoingList != null && IncomingList != null && AllCallsList != null)
			{
				MissedList.Sort();
				OutgoingList.Sort();
				IncomingList.Sort();
				AllCallsList.Sort();
			}
		}

		private void SetCallType(ICursor cursor, ComparableItems.Call c)
		{
			string callType = cursor.GetString(cursor.GetColumnIndex(CallLog.Calls.Type));
			// Android call-log type codes 1 and 4 go to incoming, 2 to outgoing, and 3, 5 and 6 to
			// missed. Any other code is judged by duration: zero means missed.
			if (callType == "1")
			{
				c.Type = ComparableItems.Call.CallItemType.Incoming;
				IncomingList.Add(c);
			}
			else if (callType == "2")
			{
				c.Type = ComparableItems.Call.CallItemType.Outgoing;
				OutgoingList.Add(c);
			}
			else if (callType == "3")
			{
				c.Type = ComparableItems.Call.CallItemType.Missed;
				MissedList.Add(c);
			}
			else if (callType == "4")
			{
				c.Type = ComparableItems.Call.CallItemType.Incoming;
				IncomingList.Add(c);
			}
			else if (callType == "5")
			{
				c.Type = ComparableItems.Call.CallItemType.Missed;
				MissedList.Add(c);
			}
			else if (callType == "6")
			{
				c.Type = ComparableItems.Call.CallItemType.Missed;
				MissedList.Add(c);
			}
			else
			{
				if (c.Duration == TimeSpan.Zero)
				{
					c.Type = ComparableItems.Call.CallItemType.Missed;
					MissedList.Add(c);
				}
				else
				{
					c.Type = ComparableItems.Call.CallItemType.Incoming;
					IncomingList.Add(c);
				}
			}
		}

		public ComparableItems.Call GetLastMissedCallByContactID(long contactID, string callerNumber)
		{
			FillAllLists();

			lock (LockList)
			{
				// Returns the first match in MissedList order; the null check covers a fill that
				// never got a cursor.
				for (int i = 0; MissedList != null && i < MissedList.Count; i++)
				{
					if (MissedList[i].ContactID == contactID)
					{
						return MissedList[i];
					}
				}
			}

			// With no missed call for the id, a new Call is built from the contact for that id and
			// named by the caller number, with Time and Type left unset.
			Contact cont = RalreNor.Screens.Container.ContAdapter.ReturnContactByID(contactID);
			return new ComparableItems.Call()
			{
				Contact = cont,
				ContactID = cont.Id,
				ContactNumber = callerNumber,
				DisplayName = callerNumber
			};
		}

		public ComparableItems.Call GetLastMissedCall()
		{
			FillAllLists();
			if (MissedList == null || MissedList.Count == 0)
			{
				return null;
			}

			return MissedList[0];
		}

		public ComparableItems.Call GetLastCall()
		{
			FillAllLists();
			if (AllCallsList == null || AllCallsList.Count == 0)
			{
				return null;
			}

			return AllCallsList[0];
		}

		public void SetAllMissedCallsAsRead()
		{
			try
			{
				ContentValues values = new ContentValues();
				// Clears both the new flag and the unread state, touching only missed rows still
				// marked new; the type is passed as a query argument.
				values.Put("new", 0);
				values.Put("is_read", 1);

				String where = "new = 1 AND type = ?";
				Microsoft.Xna.Framework.Game.Activity.ContentResolver.Update(CallLog.Calls.ContentUri, values, where, new String[] { ((int)CallLog.Calls.MissedType).ToString() });
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, false, true);
			}
		}

		public void CallsWereUpdated()
		{
			// Forcing the flag makes the FillAllLists below reread the call log.
			RefreshAdapter = true;
			try
			{
				// Captures the first entry and the count before refilling; the lists are replaced,
				// so before still refers to the old object.
				ComparableItems.Call before = null;
				int beforeCount = 0;
				if (AllCallsList != null && AllCallsList.Count > 0)
				{
					before = AllCallsList[0];
					beforeCount = AllCallsList.Count;
				}

				FillAllLists();

				// Get newest call
				newCall = null;
				int newCount = 0;
				if (AllCallsList != null && AllCallsList.Count > 0)
				{
					newCall = AllCallsList[0];
					newCount = AllCallsList.Count;
				}


				// Show missed call message
				if (before != null && newCall != null && newCall.Type == ComparableItems.Call.CallItemType.Missed)
				{
					if (newCount > beforeCount || before.ContactNumber != newCall.ContactNumber || before.DisplayName != newCall.DisplayName || before.Type != ComparableItems.Call.CallItemType.Missed)
					{
						if (String.IsNullOrEmpty(newCall.ContactNumber) || newCall.ContactNumber == "-2")
						{
							ShowMissedHiddenCallMessagebox();
						}
						else
						{
							ShowMissedCallMessagebox(newCall);
						}
					}
				}
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, false, true);
			}

			// A separate try keeps a failure in the message step from stopping the screen refresh
			// and the game loop resume.
			try
			{
				string ID = Screens.Container.GetID(Screens.Container.Type.AllCalls);
				if (Screens.Container.BigScreens.ContainsKey(ID))
				{
					((CallListScreen)Screens.Container.BigScreens[ID]).RefreshMenuItems = true;
				}

				// Check missed calls
				if (Screens.Container.GetTypeFromScreenID(Screens.Container.SelectedBig.ID) == Screens.Container.Type.AllCalls)
				{
					Screens.Container.CallAdapter.SetAllMissedCallsAsRead();
					((CallListScreen)Screens.Container.SelectedBig).RefreshScreen();
				}
				else
				{
					Screens.Container.NotifAdapter.ClearAllMissedCalls();
				}
				Screens.Container.NotifAdapter.ClearAllMissedCalls();
				Engine.Game.ResumeGameLoop();
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, false, true);
			}
		}
		/// <summary>
		/// Lines are the display name, a spacer, then the call time in the current culture's short
		/// date and time pattern. The green left button dials through CallContactMethod.
		/// </summary>
		void ShowMissedCallMessagebox(ComparableItems.Call missedCall)
		{
			// Show messagebox
			MessageObject msg = new MessageObject("missed_call", new List<string>(), "call", "close", MessageObject.ButtonType.Green, MessageObject.ButtonType.Gray, MessageObject.IconType.Call)
			{
				LeftButtonMethod = CallContactMethod,
				MaxLineCount = 6,
				HalfEmptyLines = true,
				DrawFirstLineBold = true,
				ButtonStyle = MessageObject.ButtonStyleType.TwoBigButtons
			};

			msg.ContentLines.Clear();
			msg.ContentLines.Add(missedCall.DisplayName);
			msg.ContentLines.Add(" ");
			msg.ContentLines.Add(missedCall.Time.ToString("g"));
			Screens.Container.MsgBox.Show(msg, true);

		}

		/// <summary>
		/// Shows the current time rather than the call's time, and offers only a close button.
		/// </summary>
		void ShowMissedHiddenCallMessagebox()
		{
			// Show messagebox
			MessageObject msg = new MessageObject("missed_call", new List<string>(), "close", "close", MessageObject.ButtonType.Gray, MessageObject.ButtonType.Gray, MessageObject.IconType.Call)
			{
				MaxLineCount = 6,
				HalfEmptyLines = true,
				DrawFirstLineBold = true,
				ButtonStyle = MessageObject.ButtonStyleType.OneBigButton
			};

			msg.ContentLines.Clear();
			msg.ContentLines.Add(Engine.Lang.Get("hidden_number"));
			msg.ContentLines.Add(" ");
			msg.ContentLines.Add(DateTime.Now.ToString("g"));
			Screens.Container.MsgBox.Show(msg, true);
		}

		/// <summary>
		/// Reads newCall when the button is pressed, so it dials the call that the latest
		/// CallsWereUpdated stored.
		/// </summary>
		void CallContactMethod()
		{
			if (newCall != null)
			{
				CallHelper.StartCall(newCall.ContactNumber);
			}
		}

		#endregion


	}
}
