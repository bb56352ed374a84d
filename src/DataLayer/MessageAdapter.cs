/*
 * Reads received and sent SMS from the phone's SMS content provider and saved messages from files,
 * caching each list for the message screens. The inbox and sent lists are read again only when
 * their Refresh flag is set, which MessagesWereUpdated does when the SMS store changes. That
 * method also refreshes the list screen on display. Each list is replaced under its own lock, and
 * GetLastReceivedMessageByContactID fills the inbox before searching it.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Android.App;
using Android.Database;

using RalreNor.Screens.Big.MenuScreens;
using RalreNor.AndroidHelpers;
using RalreNor.Helpers;
using RalreNor.DataLayer.ComparableItems;

using Container = RalreNor.Screens.Container;

#endregion

namespace RalreNor.DataLayer
{
	public class MessageAdapter
	{
		#region Fields

		public List<SMSMessage> InboxList;
		public List<SMSMessage> SentList;
		public List<SMSMessage> SavedList;
		public object LockInbox = new object();
		public object LockSent = new object();
		public object LockSaved = new object();
		/// <summary>
		/// True until the first read and after each MessagesWereUpdated; FillInboxList clears it.
		/// </summary>
		public bool RefreshInboxAdapter = true;
		public bool RefreshSentAdapter = true;
		private Activity activity;

		#endregion

		#region CTor

		public MessageAdapter(Activity activity)
		{
			this.activity = activity;
		}

		#endregion

		#region API

		public void FillInboxList()
		{
			lock (LockInbox)
			{
				// The lock is held through the whole read, so a concurrent caller waits and then
				// finds the fresh list.
				if (RefreshInboxAdapter || InboxList == null)
				{
					RefreshInboxAdapter = false;
					InboxList = ReadMessages("content://sms/inbox", MessageListScreen.MessageType.Inbox);
				}
			}
		}

		public void FillSentList()
		{
			lock (LockSent)
			{
				if (RefreshSentAdapter || SentList == null)
				{
					RefreshSentAdapter = false;
					SentList = ReadMessages("content://sms/sent", MessageListScreen.MessageType.Sent);
				}
			}
		}

		/// <summary>
		/// Saved messages are files in the "messages" folder, read again on every call.
		/// </summary>
		public void FillSavedList()
		{
			List<SMSMessage> list = new List<SMSMessage>();
			try
			{
				// An unreadable file stops the loop; the messages read before it are still
				// published.
				foreach (string file in FileOperations.GetFilesInFolder(FileOperations.SAVED_MESSAGES_FOLDER))
				{
					list.Add(SMSMessage.DeserializeContent(file));
				}
				list.Sort();
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, false, true);
			}

			lock (LockSaved)
			{
				SavedList = list;
			}
		}

		private List<SMSMessage> ReadMessages(string uri, MessageListScreen.MessageType type)
		{
			List<SMSMessage> list = new List<SMSMessage>();
			// Without the SMS permission on Android 6+ an empty list is returned, and the Fill
			// method stores it and clears its flag.
			if (PermissionHelper.IsAndroid6AndNewer() && !PermissionHelper.HasPermission(PermissionHelper.RequestID.SMS))
			{
				return list;
			}

			ICursor cursor = null;
			try
			{
				// Only five columns are fetched, newest first.
				cursor = activity.ContentResolver.Query(Android.Net.Uri.Parse(uri), new string[] { "_id", "address", "body", "date", "read" }, null, null, "date DESC");
				if (cursor != null && cursor.MoveToFirst())
				{
					do
					{
						SMSMessage m = new SMSMessage();
						m.MessageID = cursor.GetString(cursor.GetColumnIndex("_id"));
						m.ContactNumber = cursor.GetString(cursor.GetColumnIndex("address"));
						m.Text = cursor.GetString(cursor.GetColumnIndex("body"));
						// The provider stores milliseconds; integer division drops them, e.g.
						// 12345678 becomes 12345 seconds.
						m.Time = Operations.UnixTimeStampToDateTime(cursor.GetLong(cursor.GetColumnIndex("date")) / 1000L);
						m.IsRead = cursor.GetString(cursor.GetColumnIndex("read")) == "1";
						m.Type = type;

						string name;
						long id;
						// The sender is matched to a contact by a similar number; with no name the
						// raw number is shown.
						Container.ContAdapter.LoadContactNameBySimilarNumber(m.ContactNumber, out name, out id);
						m.DisplayName = string.IsNullOrEmpty(name) ? m.ContactNumber : name;
						m.ContactID = id;

						list.Add(m);
					} while (cursor.MoveToNext());
				}
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, false, true);
			}
			finally
			{
				// The cursor is closed even after an error.
				if (cursor != null)
				{
					cursor.Close();
				}
			}

			// Re-sorted by SMSMessage's own ordering.
			list.Sort();
			return list;
		}

		/// <summary>
		/// The newest received message of the contact (of the number, when the sender is not a contact).
		/// </summary>
		public SMSMessage GetLastReceivedMessageByContactID(long contactID, string number)
		{
			FillInboxList();

			lock (LockInbox)
			{
				foreach (SMSMessage m in InboxList)
				{
					// A message matches on the contact ID. For senders outside the contacts (ID
					// -1) the number must also be similar, unless no number was given. The first
					// match in list order is returned.
					if (m.ContactID == contactID && (contactID != -1 || string.IsNullOrEmpty(number) || Operations.IsSimilarNumber(m.ContactNumber, number)))
					{
						return m;
					}
				}
			}

			// When nothing matches, a blank inbox message carrying the ID and the number is
			// returned, never null.
			return new SMSMessage()
			{
				ContactID = contactID,
				ContactNumber = number,
				DisplayName = number,
				Type = MessageListScreen.MessageType.Inbox
			};
		}

		/// <summary>
		/// Saves the message as a file in the "messages" folder, unless the same message is already there.
		/// </summary>
		public void SaveMessageToPhone(SMSMessage message, bool showErrorOnUnsuccess, bool showSuccessMessage)
		{
			bool saved = false;
			try
			{
				// Empty text is not saved and shows the "set text" error when showErrorOnUnsuccess
				// asks for it.
				if (!string.IsNullOrEmpty(message.Text))
				{
					if (!SMSMessage.SavedMessageExistsInPhone(FileOperations.SAVED_MESSAGES_FOLDER, message))
					{
						// The file is named by the current tick count.
						FileOperations.SaveToStorage(message.SerializeContent(), FileOperations.SAVED_MESSAGES_FOLDER, DateTime.Now.Ticks + ".txt");
					}
					// An identical message that was already saved also counts as success.
					saved = true;
				}
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, false, true);
			}

			if (saved && showSuccessMessage)
			{
				Operations.ShowToast(Engine.Lang.Get("saved"));
			}
			else if (!saved && showErrorOnUnsuccess)
			{
				Operations.ShowToast(Engine.Lang.Get("set_message_text"));
			}
		}

		/// <summary>
		/// Called when the SMS store changed: the lists are read again, the visible one at once.
		/// </summary>
		public void MessagesWereUpdated()
		{
			// Both lists are only marked here; they are read again on the next Fill call.
			RefreshInboxAdapter = true;
			RefreshSentAdapter = true;
			try
			{
				foreach (Container.Type type in new Container.Type[] { Container.Type.ReceivedMessages, Container.Type.SentMessages })
				{
					string ID = Container.GetID(type);
					if (Container.BigScreens.ContainsKey(ID))
					{
						MessageListScreen s = (MessageListScreen)Container.BigScreens[ID];
						s.RefreshMenuItems = true;
						// Only the screen on display is refreshed now, on the UI thread; the other
						// one is only flagged.
						if (Container.SelectedBig.ID == ID)
						{
							activity.RunOnUiThread(s.RefreshScreen);
						}
					}
				}
				// Resumes the game loop whether or not a screen was refreshed.
				Engine.Game.ResumeGameLoop();
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, false, true);
			}
		}

		#endregion
	}
}
