/*
 * Keeps the ordered list of favourite contact IDs, stored in IsoStorage under "FAVcontacts" as
 * each ID followed by '@', and builds the matching Contact objects and their photos. Adding,
 * removing and pruning against the current contacts all end by writing the whole list back through
 * SaveIDsToStorage. The add, remove and lookup paths first reload from storage when the in-memory
 * list is empty. SelectFavoritesFromCallList fills the list from the most-called contacts and then
 * from other contacts. LoadObjectsOfContacts must run before LoadContentOfPhotos, because photos
 * are only fetched for the FavContacts it fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using RalreNor.AndroidHelpers;
using RalreNor.DataLayer.ComparableItems;
using RalreNor.Helpers;
using RalreNor.Screens;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Call = RalreNor.DataLayer.ComparableItems.Call;

namespace RalreNor.DataLayer
{
	public class FavoritesAdapter
	{
		/// <summary>
		/// Order matters: LoadObjectsOfContacts builds FavContacts in this order.
		/// </summary>
		public List<long> FavIDs = new List<long>();
		public object FavIDLock = new object();

		public List<Contact> FavContacts = new List<Contact>();
		public object FavContactsLock = new object();

		public bool RefreshFavorites = true;
		/// <summary>
		/// Becomes true once storage holds the edited flag or any ID has been stored, and is not
		/// reset when the list later empties.
		/// </summary>
		public bool FavContactsEdited = false;

		public void LoadFavoritesFromStorage()
		{
			// A missing key becomes an empty string. Splitting "12@34@" gives "12", "34" and "",
			// and the empty pieces are skipped below. Convert.ToInt64 throws on a non-numeric
			// piece.
			string contactsString = IsoStorage.Load("FAVcontacts") ?? string.Empty;
			string[] ids = contactsString.Split('@');

			lock (FavIDLock)
			{
				FavIDs.Clear();
				for (int i = 0; i < ids.Length; i++)
				{
					if (ids[i] != string.Empty)
						FavIDs.Add(Convert.ToInt64(ids[i]));
				}
			}

			FavContactsEdited = IsoStorage.Contains("FAVcontacts_edited") || FavIDs.Count > 0;
			if (FavIDs.Count > 0)
				IsoStorage.Save("FAVcontacts_edited", "true");
		}

		public void SynchronizeFavoritesWithContacts(List<Contact> contacts)
		{
			lock(FavIDLock)
			for (int i = 0; i < FavIDs.Count; i++)
			{
				// RemoveAt(i--) re-checks index i, which now holds the element that shifted down.
				// For example, with [5, 7, 9] and 5 unknown, the loop removes 5 and then tests 7
				// at index 0.
				if (contacts.All(c => c.Id != FavIDs[i]))
				{
					FavIDs.RemoveAt(i--);
				}
			}
			SaveIDsToStorage();
		}

		public void SelectFavoritesFromCallList(List<Contact> contacts, List<Call> calls, int maxNumber)
		{
			Dictionary<long, int> dictionary = new Dictionary<long, int>();

			if (contacts == null)
				contacts = new List<Contact>();

			if (calls == null)
				calls = new List<Call>();

			// The calls are read while holding Container.CallAdapter.LockList. Only calls whose
			// ContactID matches a supplied contact are counted.
			lock (Container.CallAdapter.LockList)
			{
				for (int i = 0; i < calls.Count; i++)
				{
					if (contacts.Any(c=>c.Id == calls[i].ContactID))
					{
						if (dictionary.ContainsKey(calls[i].ContactID))
							dictionary[calls[i].ContactID]++;
						else
							dictionary.Add(calls[i].ContactID, 1);
					}
				}
			}
			
			//make a sorted list
			List<IDCount> list = new List<IDCount>();
			foreach (KeyValuePair<long, int> pair in dictionary)
			{
				list.Add(new IDCount(pair.Key, pair.Value));
			}
			// IDCount sorts the highest count first, so counts {5: 3, 9: 7} give 9 then 5. Ties
			// come out in no defined order.
			list.Sort();

			for (int i = 0; i < Math.Min(list.Count, maxNumber); i++)
			{
				AddContactID(list[i].ContactID);
			}

			if (FavIDs == null) FavIDs = new List<long>();

			// These are the slots left after the call pass. FavIDs may also hold favourites loaded
			// from storage. For example, maxNumber 6 with 4 IDs already present adds the first 2
			// new contacts in list order. A value of 0 or less adds none.
			int maxFromContacts = maxNumber - FavIDs.Count;
			for (int i = 0; i < contacts.Count; i++)
			{
				if (maxFromContacts <= 0) 
					break;
				if (!FavIDs.Contains(contacts[i].Id))
				{
					AddContactID(contacts[i].Id);
					maxFromContacts--;
				}
			}
		}

		private void SaveIDsToStorage()
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			lock (FavIDLock)
			{
				for (int i = 0; i < FavIDs.Count; i++)
				{
					// Invariant culture keeps IDs parseable by Convert.ToInt64 on reload. The
					// trailing '@' leaves an empty last piece, which the loader skips.
					builder.Append(FavIDs[i].ToString(System.Globalization.CultureInfo.InvariantCulture) + "@");
				}
			}
			IsoStorage.Save("FAVcontacts", builder.ToString());

			// An empty list leaves the stored "edited" flag untouched.
			if (FavIDs.Count > 0)
			{
				IsoStorage.Save("FAVcontacts_edited", "true");
				FavContactsEdited = true;
			}
		}

		public void AddContactID(long id)
		{
			// The flags are raised on Container.FavAdapter and Container.ContAdapter rather than
			// through this instance's fields directly.
			Container.FavAdapter.RefreshFavorites = true;
			Container.ContAdapter.RefreshContacts = true;
			// An empty list is taken to mean "not loaded yet", so storage is read before the
			// change.
			if (FavIDs.Count == 0)
				LoadFavoritesFromStorage();

			if (!FavIDs.Contains(id))
				FavIDs.Add(id);
			
			SaveIDsToStorage();
		}

		public void RemoveContactID(long id)
		{
			try
			{
				Container.FavAdapter.RefreshFavorites = true;
				Container.ContAdapter.RefreshContacts = true;
				if (FavIDs.Count == 0)
					LoadFavoritesFromStorage();

				lock (FavIDLock)
				{
					if (FavIDs.Contains(id))
						FavIDs.Remove(id);
				}

				SaveIDsToStorage();
			}
			catch (Exception e)
			{
				// The exception is logged and swallowed, so storage may not be rewritten.
				ExceptionLogger.LogException(e, false, true);
			}
		}

		public bool ContainsID(long id)
		{
			if (FavIDs.Count == 0)
				LoadFavoritesFromStorage();

			return FavIDs.Contains(id);
		}

		/// <summary>
		/// The outer loop runs over FavIDs so FavContacts keeps favourite order. IDs with no
		/// matching contact are skipped, and break keeps only the first match.
		/// </summary>
		public void LoadObjectsOfContacts(List<Contact> list)
		{
			lock (FavContactsLock)
			{
				FavContacts.Clear();
				for (int i = 0; i < FavIDs.Count; i++)
				{
					for (int t = 0; t < list.Count; t++)
					{
						if (list[t].Id == FavIDs[i])
						{
							FavContacts.Add(list[t]);
							break;
						}
					}
				}
			}
		}

		public void LoadContentOfPhotos(ContentManager content, GraphicsDevice device, bool onlyCopyExistingPhotos = false)
		{
			// The work is posted to the UI thread, so this returns before any photo is set.
			// Exceptions are logged there.
			Microsoft.Xna.Framework.Game.Activity.RunOnUiThread(() =>
			{
				try
				{
					lock (FavContactsLock)
					{
						for (int i = 0; i < FavContacts.Count; i++)
						{
							FavContacts[i].Photo = Container.ContAdapter.GetContactPhoto(FavContacts[i], device, content, onlyCopyExistingPhotos);
						}
					}

				}
				catch (Exception e)
				{
					ExceptionLogger.LogException(e, false, true);
				}
			});
		}

		private class IDCount : IComparable<IDCount>
		{
			public long ContactID;
			public int Count;

			public IDCount(long contactId, int count)
			{
				ContactID = contactId;
				Count = count;
			}

			/// <summary>
			/// The comparison is inverted so that List.Sort's ascending order puts the largest
			/// Count first.
			/// </summary>
			public int CompareTo(IDCount other)
			{
				//List orders the biggest first
				if (Count > other.Count)
					return -1;

				if (Count < other.Count)
					return 1;

				return 0;
			}
		}
	}
}
