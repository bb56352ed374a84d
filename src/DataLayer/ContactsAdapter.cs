/*
 * Loads the device's contacts through the Android content resolver into a shared list, attaches
 * phone numbers to them, and adds, edits, deletes and sets photos for contacts on the phone.
 * Loading is lazy and driven by flags: RefreshContacts gates a reload in FillContactsFromPhone,
 * and that reload clears NumbersFilled so FillNumbers must run next to fill each Contact's Number.
 * Numbers come from a persisted Id-to-number cache or from a per-contact query. Lookups by Id or
 * by a similar number trigger both steps on demand, and number-to-name results are memoized in a
 * dictionary that edits and deletes prune. Contact photos are decoded into textures and held in a
 * small fixed-size ring cache keyed by contact Id. After edits, a background worker flags and
 * refreshes the call, message and favorites screens held by Container.
 */
using Android.App;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Net;
using Android.Provider;
using Android.Telephony;
using RalreNor.AndroidHelpers;
using RalreNor.DataLayer.ComparableItems;
using RalreNor.Helpers;
using RalreNor.Screens;
using RalreNor.Screens.Big.MenuScreens;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Timers;

using Container = RalreNor.Screens.Container;
namespace RalreNor.DataLayer
{
    /// <summary>
    /// Holds mutable state shared across threads. Separate lock objects guard the contact list, the
    /// number cache, the name memo, on-disk storage and the photo cache. Monitor locks are
    /// reentrant, so a method holding storageLock may call another that takes it again on the same
    /// thread.
    /// </summary>
    public class ContactsAdapter
    {
        /// <summary>
        /// Replaced wholesale on each load rather than cleared. It stays null until the first load
        /// succeeds, which is why callers check it before use.
        /// </summary>
        public List<Contact> ContactList;
        /// <summary>
        /// True once every contact in ContactList has had Number assigned; volatile so threads that
        /// test it without a lock see the latest value. Reset to false after each contact reload.
        /// </summary>
        public volatile bool NumbersFilled;
        /// <summary>
        /// Guards reloads of ContactList and the scans in ReturnContactByID and
        /// GetContactByNameAndNumber.
        /// </summary>
        public object LockContactNames = new object();

        Activity activity;
        Timer asyncRefreshTimer;
        const int REFRESH_TIME = 3000;
        bool refreshingNow;

        const int CACHE_SIZE = 12;
        /// <summary>
        /// Memo of number lookups: the caller-supplied number string maps to the display name and
        /// contact Id found for it; guarded by cachedNumbersLock.
        /// </summary>
        Dictionary<string, Tuple<string, long>> cachedNamesByNumber = new Dictionary<string, Tuple<string, long>>();
        object cachedNumbersLock = new object();
        object refreshLock = new object();

        /// <summary>
        /// Contact Id to phone number, mirrored to isolated storage under the key IDcontacts;
        /// guarded by storageLock.
        /// </summary>
        Dictionary<long, string> cachedNumbers = new Dictionary<long, string>();

        object lockFillNumbers = new object();
        object lockGetNumberByID = new object();
        object lockLoadContactName = new object();
        object lockGetFullPhoto = new object();

        /// <summary>
        /// Starts true so the first FillContactsFromPhone loads. FillContacts_Locked clears it, so
        /// a later reload happens only after something sets it true again.
        /// </summary>
        public bool RefreshContacts = true;

        object storageLock = new object();
        /// <summary>
        /// Up to CACHE_SIZE decoded photo textures. Once the list is full, cacheIndex walks the
        /// slots as a ring and each newly loaded photo overwrites the next slot.
        /// </summary>
        List<TextureCache> photosCache = new List<TextureCache>(CACHE_SIZE);
        /// <summary>
        /// Set of contact-Id keys currently in photosCache, used for a quick membership test before
        /// scanning the list.
        /// </summary>
        Dictionary<string, bool> cachedURLs = new Dictionary<string, bool>();
        /// <summary>
        /// Slot last overwritten in the full ring; -1 means none has been overwritten yet, so the
        /// first eviction lands on slot 0.
        /// </summary>
        int cacheIndex = -1;
        object photosCacheLock = new object();

        public ContactsAdapter(Activity activity)
        {
            this.activity = activity;
        }

        public void FillContactsFromPhone()
        {
            // Without the runtime contacts permission on Android 6 and newer, nothing is loaded
            // and ContactList keeps whatever it held, possibly null.
            if (PermissionHelper.IsAndroid6AndNewer()
                && !PermissionHelper.HasPermission(PermissionHelper.RequestID.Contacts))
            {
                return;
            }

            lock (LockContactNames)
            {
                try
                {
                    // Any failure during the load is logged and swallowed, leaving the list as far
                    // as it got.
                    FillContacts_Locked();
                }
                catch (Exception e)
                {
                    ExceptionLogger.LogException(e);
                }
            }
        }

        void FillContacts_Locked()
        {
            if (!RefreshContacts)
            {
                return;
            }

            // Cleared before loading, so a load that throws is not retried until RefreshContacts
            // is set again.
            RefreshContacts = false;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            // load contacts with some phone number
            string selection = ContactsContract.Contacts.InterfaceConsts.HasPhoneNumber + "=1";
            // Prefers contacts that have a phone number; only if that yields an empty list are all
            // contacts loaded, replacing the empty list.
            LoadContactsBySelection(selection);

            if (ContactList.Count == 0)
            {
                // load contacts instead
                LoadContactsBySelection(null);
            }

            // sort
            ContactList.Sort();

            // remove duplicates
            for (int i = 0; i < ContactList.Count - 1; i++)
            {
                // Adjacent-pair check, so it relies on the sort placing entries with equal name
                // and number next to each other. FillNumbers has not run on these new objects yet,
                // so Number holds its initial value from Contact.
                if (ContactList[i].DisplayName == ContactList[i + 1].DisplayName
                   && ContactList[i].Number == ContactList[i + 1].Number)
                {
                    // return preferably contact with at least one picture
                    if (string.IsNullOrEmpty(ContactList[i].PhotoId))
                    {
                        // Drops the photo-less entry of the pair; if both lack photos, the first
                        // one goes.
                        ContactList.RemoveAt(i);
                    }
                    else
                    {
                        // The first entry has a photo, so the second is dropped whether or not it
                        // has one too.
                        ContactList.RemoveAt(i + 1);
                    }

                    // Steps back so the entry that slid into position i is compared again. Three
                    // equal entries at 0..2 collapse to one: after each removal i becomes -1 and
                    // the loop's i++ returns it to 0.
                    i--;
                }
            }

            // continue with loading numbers
            NumbersFilled = false;

            sw.Stop();
        }

        /// <summary>
        /// Queries the Contacts table with the given selection (null for all rows) and builds a
        /// fresh ContactList from the Id, display name and photo Id of every row.
        /// </summary>
        void LoadContactsBySelection(string selection)
        {
            Android.Net.Uri uri = ContactsContract.Contacts.ContentUri;

            // null for filter->le ne fungguje na niektorych telefonoch, preto vsetky stlpce

            if (PermissionHelper.IsAndroid6AndNewer()
                && !PermissionHelper.HasPermission(PermissionHelper.RequestID.Contacts))
            {
                return;
            }

            // Only the first three names are read below.
            string[] cols = new String[] {
                   "_id",
                  "display_name",
                  "photo_id",
                  "has_phone_number"
              };

            ICursor cursor = null;
            try
            {
                 cursor = Microsoft.Xna.Framework.Game.Activity.ContentResolver.Query(uri, null, selection, null, null);

                // A null cursor leaves ContactList as it was, which may still be null.
                if (cursor == null)
                {
                    return;
                }

                ContactList = new List<Contact>();

                // encapsulate to call MoveToNext once (no while(cursor.MoveToNext) in 1 line)
                if (cursor.MoveToFirst())
                {
                    do
                    {
                        ContactList.Add(new Contact
                            {
                                Id = cursor.GetLong(cursor.GetColumnIndex(cols[0])),
                                DisplayName = cursor.GetString(cursor.GetColumnIndex(cols[1])),
                                PhotoId = cursor.GetString(cursor.GetColumnIndex(cols[2])),
                            });
                    } while (cursor.MoveToNext());
                }
            }
            catch(Exception e)
            {
                ExceptionLogger.LogException(e);
            }
            finally
            {
                // The cursor is closed on every path; after an exception mid-iteration,
                // ContactList keeps the rows read so far.
                if (cursor != null)
                {
                    cursor.Close();
                }
            }
        }

        // refreshes also cached contacts in storage
        public void FillNumbers()
        {
            // Lock order here is lockFillNumbers, then storageLock. FillNumbers_Locked then calls
            // GetNumberByID, which takes lockGetNumberByID and re-enters storageLock on the same
            // thread.
            lock (lockFillNumbers)
            {
                lock (storageLock) // reading from isolated storage
                {
                    try
                    {
                        FillNumbers_Locked();
                    }
                    catch (Exception e)
                    {
                        ExceptionLogger.LogException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Assigns Number to every contact, taking it from cachedNumbers when the Id is known and
        /// querying the phone data table otherwise. Newly found non-empty numbers are added to the
        /// in-memory cache. Storage is written only when the cache was empty at the start. Example:
        /// with 50 cached Ids and 3 new contacts, the 3 are queried and cached in memory but
        /// storage is not rewritten.
        /// </summary>
        void FillNumbers_Locked()
        {
            bool save = false;
            if (cachedNumbers.Count == 0)
            {
                LoadNumbersFromStorage();

                save = true;
            }

            // to remove null check warning
            if (ContactList == null)
            {
                // An empty list lets the loop run zero times and still mark numbers as filled.
                ContactList = new List<Contact>();
            }

            for (int i = 0; i < ContactList.Count; i++)
            {
                try
                {
                    Contact c = ContactList[i];

                    if (cachedNumbers.ContainsKey(c.Id))
                    {
                        c.Number = cachedNumbers[c.Id];
                    }
                    else
                    {
                        try
                        {
                            // Errors here are ignored; GetNumberByID itself already logs them and
                            // returns an empty string on failure.
                            c.Number = GetNumberByID(c.Id);
                        }
                        catch
                        {

                        }

                        if (c.Number == null)
                        {
                            c.Number = "";
                        }

                        // Contacts without a number are not cached, so they are queried again on
                        // every fill.
                        if (c.Number != "")
                        {
                            cachedNumbers.Add(c.Id, c.Number);
                        }
                    }
                }
                catch(Exception e)
                {
                    ExceptionLogger.LogException(e);
                }
            }

            if (save)
            {
                SaveNumbersToStorage();
            }

            // Set even if individual contacts failed, since per-contact exceptions are caught
            // inside the loop.
            NumbersFilled = true;
        }

        // thread-safe
        public string GetNumberByID(long Id)
        {
            lock (lockGetNumberByID)
            {
                lock (storageLock) // reading from isolated storage
                {
                    try
                    {
                        return GetNumberByID_Locked(Id);
                    }
                    catch (Exception e)
                    {
                        ExceptionLogger.LogException(e);
                        return "";
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first phone row's number for the contact. It falls back to the cached number
        /// when the cursor or the number column is null. It returns an empty string for Id -1, for
        /// no rows, or after an exception.
        /// </summary>
        string GetNumberByID_Locked(long Id)
        {
            if (Id == -1)
            {
                return "";
            }

            Android.Net.Uri contentUri = ContactsContract.CommonDataKinds.Phone.ContentUri;
            string selection = ContactsContract.CommonDataKinds.Phone.InterfaceConsts.ContactId + " = ?";
            // The Id is passed as a selection argument rather than spliced into the selection;
            // invariant culture keeps it as plain digits.
            string[] selectionArgs = { Id.ToString(CultureInfo.InvariantCulture) };
            ICursor cursor = null;

            string result = "";
            try
            {
                cursor = Microsoft.Xna.Framework.Game.Activity.ContentResolver.Query(contentUri, null, selection, selectionArgs, null);

                if (cursor == null)
                {
                    return cachedNumbers.ContainsKey(Id) ? cachedNumbers[Id] : "";
                }

                // Only the first matching phone row is read. No sort order is given, so a contact
                // with several numbers yields whichever row the provider returns first.
                if (cursor.MoveToFirst())
                {
                    var data1Index = ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Data1;
                    result = cursor.GetString(cursor.GetColumnIndex(data1Index)) ?? (cachedNumbers.ContainsKey(Id) ? cachedNumbers[Id] : "");
                }
            }
            catch(Exception e)
            {
                ExceptionLogger.LogException(e);
            }
            finally
            {
                if (cursor != null)
                {
                    cursor.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the loaded Contact with this Id, filling contacts and numbers first if needed.
        /// An unknown Id gets a new placeholder Contact with InContactList false rather than null.
        /// </summary>
        public Contact ReturnContactByID(long contactID)
        {
            // prevent from nullreference errors (if e.g. app is uninstalled from background during contact calling)
            if (ContactList == null)
            {
                FillContactsFromPhone();
            }

            if (!NumbersFilled)
            {
                FillNumbers();
            }

            lock (LockContactNames)
            {
                if (ContactList == null)
                {
                    // should not reach here normally
                    return new Contact
                    {
                        Id = contactID,
                        InContactList = false
                    };
                }

                for (int i = 0; i < ContactList.Count; i++)
                {
                    if (ContactList[i].Id == contactID)
                    {
                        return ContactList[i];
                    }
                }
            }

            return new Contact
            {
                Id = contactID,
                InContactList = false
            };
        }

        // thread-safe
        public void LoadContactNameBySimilarNumber(string contactNumber, out string displayName, out long contactID)
        {
            // Three outcomes: empty input gives "" and 0, no match gives the input number and -1,
            // and a failure gives "" and 0.
            if (string.IsNullOrEmpty(contactNumber))
            {
                displayName = "";
                contactID = 0;
                return;
            }

            lock (cachedNumbersLock)
            {
                // A cache hit returns without touching ContactList. The key is the exact string
                // given, so differently formatted forms of one number are cached separately.
                if (cachedNamesByNumber.ContainsKey(contactNumber))
                {
                    Tuple<string, long> pair = cachedNamesByNumber[contactNumber];
                    displayName = pair.Item1;
                    contactID = pair.Item2;
                    return;
                }
            }

            // may take some time so make computation out of lock
            if (ContactList == null)
            {
                FillContactsFromPhone();
            }

            if (!NumbersFilled)
            {
                FillNumbers();
            }

            // lock from accessing ContactList
            lock (lockLoadContactName)
            {
                // Runs under lockLoadContactName, so only one scan of ContactList happens at a
                // time through this method.
                try
                {
                    LoadContactNameBySimilarNumber_Locked(contactNumber, out displayName, out contactID);

                    lock (cachedNumbersLock)
                    {
                        Tuple<string, long> pair = new Tuple<string, long>(displayName, contactID);
                        // Don't cache someone's number with Id == -1
                        if (contactID != -1)
                        {
                            if (!cachedNamesByNumber.ContainsKey(contactNumber))
                            {
                                cachedNamesByNumber.Add(contactNumber, pair);
                            }
                            else
                            {
                                cachedNamesByNumber[contactNumber] = pair;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    ExceptionLogger.LogException(e);
                    displayName = "";
                    contactID = 0;
                }
            }
        }

        /// <summary>
        /// Scans ContactList in order and takes the first contact whose Number IsSimilarNumber
        /// accepts. Without a match, the number itself is returned as the name, with Id -1.
        /// </summary>
        void LoadContactNameBySimilarNumber_Locked(string contactNumber, out string displayName, out long contactID)
        {
            displayName = "";
            contactID = -1;

            if (ContactList == null)
            {
                return;
            }

            for (int i = 0; i < ContactList.Count; i++)
            {
                Contact c = ContactList[i];

                if (RalreNor.Helpers.Operations.IsSimilarNumber(c.Number, contactNumber))
                {
                    displayName = c.DisplayName;
                    contactID = c.Id;
                    break;
                }
            }

            // Also applies when the matched contact's display name is empty: the number stands in
            // for the name and the Id is reset to -1, so that result is not cached either.
            if (displayName == "")
            {
                displayName = contactNumber;
                contactID = -1;
            }
        }

        /// <summary>
        /// Inserts a new raw contact with a name and one phone number in a single batch. It then
        /// reloads and looks the contact up by exact name and number, returning null when no match
        /// is found.
        /// </summary>
        public Contact AddNewContact(string number, string displayName)
        {
            // http://stackoverflow.com/questions/2481643/inserting-a-contact-on-android-using-contentprovider

            string prefix = "vnd.android.cursor.item/";
            string phoneKey = "phone_v2";
            string nameKey = "name";
            int homeSubKey = 2;

            try
            {
                var ops = new List<ContentProviderOperation>();
                // Index of the raw-contact insert within ops. The following inserts refer back to
                // it so they receive the Id the provider assigns to the new raw contact.
                int backRef = ops.Count; // first entry in batch
                // A null account type and name leave the raw contact unattached to any sync
                // account.
                ops.Add(ContentProviderOperation.NewInsert(ContactsContract.RawContacts.ContentUri)
                        .WithValue(ContactsContract.RawContacts.InterfaceConsts.AccountType, null)
                        .WithValue(ContactsContract.RawContacts.InterfaceConsts.AccountName, null)
                        .Build());

                ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
                         .WithValueBackReference(ContactsContract.Data.InterfaceConsts.RawContactId, backRef)
                         .WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, prefix + nameKey)
                         .WithValue(ContactsContract.Data.InterfaceConsts.Data1, displayName)
                         .Build());

                // Phone row; homeSubKey goes into Data2, the phone type column.
                ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
                        .WithValueBackReference(ContactsContract.Data.InterfaceConsts.RawContactId, backRef)
                        .WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, prefix + phoneKey)
                        .WithValue(ContactsContract.Data.InterfaceConsts.Data1, number)
                        .WithValue(ContactsContract.Data.InterfaceConsts.Data2, homeSubKey)
                        .Build());

                string accountType = "com.android.contacts";
                // The batch is applied as a whole. On an exception the failure toast is shown, and
                // the reload and lookup below still run.
                Microsoft.Xna.Framework.Game.Activity.ContentResolver.ApplyBatch(accountType, ops);

                Operations.ShowToast(Engine.Lang.Get("new_contact_added") + ": " + displayName);
            }
            catch(Exception e)
            {
                Operations.ShowToast(Engine.Lang.Get("cannot_add_contact"));
                ExceptionLogger.LogException(e);
            }

            // get contact
            FillContactsFromPhone();
            // FillContactsFromPhone reloads only while RefreshContacts is true; FillNumbers then
            // assigns numbers to whatever ContactList holds.
            FillNumbers();

            try
            {
                // Matches by exact DisplayName and Number against the current list. The result
                // depends on the list having been reloaded and on the provider keeping the number
                // as given.
                Contact c = GetContactByNameAndNumber(displayName, number);
                if (c != null)
                {
                    // Stores the number under the found Id in the persisted cache so later fills
                    // need no query for it.
                    AddCacheValue(c.Id, number);
                }
                return c;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e);
            }
           
            Container.FavAdapter.RefreshFavorites = true;
            return null;
        }

        // thread-safe
        public Contact GetContactByNameAndNumber(string displayName, string number)
        {
            lock (LockContactNames)
            {
                for (int i = 0; i < ContactList.Count; i++)
                {
                    if (ContactList[i].DisplayName == displayName && ContactList[i].Number == number)
                    {
                        return ContactList[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Overwrites the contact's name row and every phone row in one batch, unless no raw
        /// contact is found. It then updates the in-memory Contact, the persisted number cache and
        /// the name memo even if the batch threw. Returns the same Contact instance.
        /// </summary>
        public Contact UpdateContact(Contact contact, string number, string displayName, byte[] photoByteArray = null)
        {
            // http://stackoverflow.com/questions/7868540/editing-a-specific-contact-name-with-android-contentproviderapi

            try
            {
                var ops = new List<ContentProviderOperation>();
                // Used only to confirm that a raw contact exists; the updates themselves select by
                // contact Id.
                int backRef = GetRawContactID(contact);

                if (backRef == -1)
                {
                    Operations.ShowToast(Engine.Lang.Get("cannot_update_contact"));
                    return contact;
                }

                ContentResolver resolver = Microsoft.Xna.Framework.Game.Activity.ContentResolver;
                string selectionName = ContactsContract.Data.InterfaceConsts.ContactId + " = ? AND "
                                       + ContactsContract.Data.InterfaceConsts.Mimetype + " = ?";
                string[] selectionNameArgs = { Convert.ToString(contact.Id), ContactsContract.CommonDataKinds.StructuredName.ContentItemType };

                string[] selectionNumberArgs = { Convert.ToString(contact.Id), ContactsContract.CommonDataKinds.Phone.ContentItemType };

                // Data rows of the contact with the structured-name mimetype get Data1 replaced,
                // which holds the display name.
                ops.Add(ContentProviderOperation.NewUpdate(ContactsContract.Data.ContentUri)
                        .WithSelection(selectionName, selectionNameArgs)
                        .WithValue(ContactsContract.Data.InterfaceConsts.Data1, displayName)
                        .Build());
                // Same selection string with the phone mimetype, so every phone row of the contact
                // receives the new number.
                ops.Add(ContentProviderOperation.NewUpdate(ContactsContract.Data.ContentUri)
                        .WithSelection(selectionName, selectionNumberArgs)
                        .WithValue(ContactsContract.Data.InterfaceConsts.Data1, number)
                        .Build());

                resolver.ApplyBatch(ContactsContract.Authority, ops);

                Operations.ShowToast(Engine.Lang.Get("new_contact_edited") + ": " + displayName);
            }
            catch(Exception e)
            {
                Operations.ShowToast(Engine.Lang.Get("cannot_update_contact"));
                ExceptionLogger.LogException(e);
            }

            // Runs even when the batch failed, so the local Contact and the cache take the new
            // values either way.
            ActualizeCacheValue(contact.Id, number);
            contact.Number = number;
            contact.DisplayName = displayName;

            // and contact number/name cache
            lock (cachedNumbersLock)
            {
                // Removes the memo entry for the new number so the next lookup for it rescans
                // ContactList.
                if (cachedNamesByNumber.ContainsKey(number))
                {
                    cachedNamesByNumber.Remove(number);
                }
            }

            Container.FavAdapter.RefreshFavorites = true;
            return contact;
        }

        /// <summary>
        /// Returns the Id of the first raw contact belonging to the contact, or -1 when none is
        /// found or the query fails. A value beyond int range makes Convert.ToInt32 throw, which is
        /// logged and also gives -1.
        /// </summary>
        int GetRawContactID(Contact contact)
        {
            // http://stackoverflow.com/questions/4946223/android-contacts-update
            // fungovalo na vsetkych zariadeniach
            int rawContactID = -1;

            ICursor raw = null;
            try
            {
                raw = Microsoft.Xna.Framework.Game.Activity.ContentResolver.Query
                    (
                        ContactsContract.RawContacts.ContentUri,
                        new String[] { ContactsContract.RawContacts.InterfaceConsts.Id },
                        ContactsContract.RawContacts.InterfaceConsts.ContactId + "=?",
                        new string[] { Convert.ToString(contact.Id) },
                        null
                    );

                if (raw != null && raw.MoveToFirst())
                {
                    rawContactID = Convert.ToInt32(raw.GetLong(0));
                }
            }
            catch(Exception e)
            {
                ExceptionLogger.LogException(e);
            }
            finally
            {
                if (raw != null)
                {
                    raw.Close();
                }
            }

            return rawContactID;
        }

        /// <summary>
        /// Deletes the contact through its lookup-key URI. It then drops the contact from the name
        /// memo and the persisted number cache, whatever the outcome of the delete.
        /// </summary>
        public void RemoveContact(Contact contact)
        {
            ICursor c = null;
            try
            {
                ContentResolver contentResolver = Microsoft.Xna.Framework.Game.Activity.ContentResolver;
                // The cursor row supplies the lookup key needed to build the delete URI.
                c = contentResolver.Query(ContactsContract.Contacts.ContentUri, null, ContactsContract.Contacts.InterfaceConsts.Id + "=" + contact.Id, null, null);

                if (c == null)
                {
                    Operations.ShowToast(Engine.Lang.Get("cannot_delete_contact"));
                    return;
                }

                // With no row found, nothing is deleted and no toast is shown.
                if (c.MoveToNext())
                {
                    string lookKey = c.GetString(c.GetColumnIndex(ContactsContract.Contacts.InterfaceConsts.LookupKey));
                    var uri = Android.Net.Uri.WithAppendedPath(ContactsContract.Contacts.ContentLookupUri, lookKey);
                    contentResolver.Delete(uri, ContactsContract.Contacts.InterfaceConsts.Id + "=" + contact.Id, null);

                    Operations.ShowToast(Engine.Lang.Get("contact_deleted") + ": " + contact.DisplayName);
                }
            }
            catch(Exception e)
            {
                Operations.ShowToast(Engine.Lang.Get("cannot_delete_contact"));
                ExceptionLogger.LogException(e);
            }
            finally
            {
                if (c != null)
                {
                    c.Close();
                }
            }

            lock(cachedNumbersLock)
            {
                if (cachedNamesByNumber.ContainsKey(contact.Number))
                {
                    cachedNamesByNumber.Remove(contact.Number);
                }
            }

            RemoveCacheValue(contact.Id);

            Container.FavAdapter.RefreshFavorites = true;
        }

        void asyncRefreshTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
        }

        // from a galleryItem with uri, not from bitmap, because gallery works with uri
        public void SavePhotoOfContact(Contact contact, int width, int height, ref Texture2D contactPhoto, GalleryItem photoItem)
        {
            // Stays null if loading or conversion fails; the catch returns before
            // UpdateContactPhoto, so no photo is written.
            byte[] bitmapData = null;

            try
            {
                // scale
                Android.Graphics.Bitmap bitmap = Container.GalAdapter.LoadFullImageFromGallery(photoItem.ImageURI, width, height);

                // use simple recycled case only if rotation is necessary
                int rotation = Container.GalAdapter.GetImageOrientation(photoItem.ImageURI);
                // An orientation above zero is applied as degrees of rotation to a copy. The
                // source bitmap is recycled once the rotated copy exists.
                if (rotation > 0)
                {
                    // rotation matrix
                    Android.Graphics.Matrix mtx = new Android.Graphics.Matrix();
                    mtx.PostRotate(rotation);

                    // rotate
                    Android.Graphics.Bitmap rotatedBitmap = Android.Graphics.Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, mtx, true);
                    bitmap.Recycle();

                    // convert
                    GetByteBitmapData(ref contactPhoto, ref rotatedBitmap, ref bitmapData);
                    // Recycled only after GetByteBitmapData, which needs the pixels for both the
                    // texture and the PNG bytes.
                    rotatedBitmap.Recycle();
                }
                else
                {
                    // convert
                    GetByteBitmapData(ref contactPhoto, ref bitmap, ref bitmapData);
                    bitmap.Recycle();
                }
            }
            catch(Exception e)
            {
                ExceptionLogger.LogException(e);
                Operations.ShowToast(Engine.Lang.Get("cannot_set_photo"));
                return;
            }

            UpdateContactPhoto(contact, bitmapData);
        }

        /// <summary>
        /// Replaces contactPhoto with a texture built from the bitmap's pixels, disposing the
        /// previous texture first. It fills bitmapData with the PNG encoding of the same bitmap, so
        /// the bitmap must not be recycled before this returns.
        /// </summary>
        void GetByteBitmapData(ref Texture2D contactPhoto, ref Android.Graphics.Bitmap bitmap, ref byte[] bitmapData)
        {
            // dispose photo
            GraphicsOperations.DisposeTexture(ref contactPhoto);
            int[] imageRawData = GraphicsOperations.GetIntArrayValuesFromBitmap(bitmap);
            int width = bitmap.Width, height = bitmap.Height;

            contactPhoto = GraphicsOperations.ConvertIntDataToTexture2D(Engine.Game.GraphicsDevice, imageRawData, width, height);

            // convert
            ConvertToBitmapData(bitmap, ref bitmapData);
        }

        /// <summary>
        /// Encodes losslessly as PNG; Android ignores the quality argument for PNG.
        /// </summary>
        void ConvertToBitmapData(Android.Graphics.Bitmap bitmap, ref byte[] bitmapData)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, stream);
                bitmapData = stream.ToArray();
            }
        }

        /// <summary>
        /// Drops the contact's cached texture so GetContactPhoto loads the new photo. It then
        /// inserts a new photo data row, marked super-primary, on the contact's raw contact with
        /// the encoded bytes in Data15.
        /// </summary>
        void UpdateContactPhoto(Contact contact, byte[] bitmapData)
        {
            RemoveLastPhotoFromCache(contact);
            int rawContactID = GetRawContactID(contact);

            if (rawContactID == -1)
            {
                Operations.ShowToast(Engine.Lang.Get("cannot_update_contact"));
            }

            try
            {
                ContentValues values = new ContentValues();
                values.Put(ContactsContract.Data.InterfaceConsts.RawContactId, rawContactID);
                values.Put(ContactsContract.Data.InterfaceConsts.IsSuperPrimary, 1);
                values.Put(ContactsContract.Data.InterfaceConsts.Data15, bitmapData);
                values.Put(ContactsContract.Data.InterfaceConsts.Mimetype, ContactsContract.CommonDataKinds.Photo.ContentItemType);
                Microsoft.Xna.Framework.Game.Activity.ContentResolver.Insert(ContactsContract.Data.ContentUri, values);
            }
            catch(Exception e)
            {
                ExceptionLogger.LogException(e);
                Operations.ShowToast(Engine.Lang.Get("cannot_update_contact"));
            }
        }


        /// <summary>
        /// Refreshes the open contact-detail screen directly, then hands the refresh of the list
        /// screens to a background worker; any exception is swallowed.
        /// </summary>
        public void ContactWasUpdated()
        {
            try
            {
                if (Container.SelectedBig.ID == Container.GetID(Container.Type.ContactDetail))
                {
                    ((ContactDetailScreen)Container.SelectedBig).RefreshContactID();
                }

                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += RefreshContainerContacts_BG;
                bw.RunWorkerAsync();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on a BackgroundWorker thread; refreshLock keeps overlapping refreshes from running
        /// at the same time.
        /// </summary>
        void RefreshContainerContacts_BG(object sender, DoWorkEventArgs e)
        {
            // To make refreshes thread-safe we can't allow changes that may cause thread unsafety of Contacts list.
            // E-g. change of selected screen etc.

            lock (refreshLock)
            {
                // The all-contacts screen is refreshed only when it is the selected screen.
                if (Container.SelectedBig.ID == Container.GetID(Container.Type.AllContactsList))
                {
                    Container.FavAdapter.RefreshFavorites = true;
                    ((AllContactsList)Container.SelectedBig).RefreshContacts();
                }

                if (Container.BigScreens.ContainsKey(Container.GetID(Container.Type.AllCalls)))
                {
                    // For each list screen that exists, its menu items and adapter are flagged for
                    // refresh. A screen that is showing is redrawn on the UI thread; otherwise its
                    // lists are refilled here on the worker thread.
                    Screen s = Container.BigScreens[Container.GetID(Container.Type.AllCalls)];
                    ((CallListScreen)s).RefreshMenuItems = true;
                    Container.CallAdapter.RefreshAdapter = true;
                    // Flags a contact reload for the next FillContactsFromPhone on that adapter.
                    Container.ContAdapter.RefreshContacts = true;

                    if (Container.SelectedBig.ID == Container.GetID(Container.Type.AllCalls))
                    {
                        Microsoft.Xna.Framework.Game.Activity.RunOnUiThread(((CallListScreen)s).RefreshScreen);
                    }
                    else
                    {
                        Container.CallAdapter.FillAllLists();
                    }
                }

                if (Container.BigScreens.ContainsKey(Container.GetID(Container.Type.SentMessages)))
                {
                    Screen s = Container.BigScreens[Container.GetID(Container.Type.SentMessages)];
                    ((MessageListScreen)s).RefreshMenuItems = true;
                    Container.MsgAdapter.RefreshSentAdapter = true;

                    if (Container.GetTypeFromScreenID(Container.SelectedBig.ID) == Container.Type.SentMessages)
                    {
                        Microsoft.Xna.Framework.Game.Activity.RunOnUiThread(((MessageListScreen)s).RefreshScreen);
                    }
                    else
                    {
                        Container.MsgAdapter.FillSentList();
                    }
                }

                if (Container.BigScreens.ContainsKey(Container.GetID(Container.Type.ReceivedMessages)))
                {
                    Screen s = Container.BigScreens[Container.GetID(Container.Type.ReceivedMessages)];
                    ((MessageListScreen)s).RefreshMenuItems = true;
                    Container.MsgAdapter.RefreshInboxAdapter = true;

                    if (Container.GetTypeFromScreenID(Container.SelectedBig.ID) == Container.Type.ReceivedMessages)
                    {
                        Microsoft.Xna.Framework.Game.Activity.RunOnUiThread(((MessageListScreen)s).RefreshScreen);
                    }
                    else
                    {
                        Container.MsgAdapter.FillInboxList();
                    }
                }

                Container.FavAdapter.RefreshFavorites = true; // when contact changed
                // Wakes the game loop so the flagged changes get drawn.
                Engine.Game.ResumeGameLoop();
            }

            refreshingNow = false;
        }

        /// <summary>
        /// Sets or overwrites the cached number and rewrites the whole cache to storage on every
        /// call.
        /// </summary>
        public void ActualizeCacheValue(long Id, string phone)
        {
            lock (storageLock)
            {
                if (cachedNumbers.ContainsKey(Id))
                {
                    cachedNumbers[Id] = phone;
                }
                else
                {
                    cachedNumbers.Add(Id, phone);
                }

                SaveNumbersToStorage();
            }
        }

        public void AddCacheValue(long Id, string phone)
        {
            lock (storageLock)
            {
                if (cachedNumbers.ContainsKey(Id))
                {
                    // ActualizeCacheValue re-enters storageLock on the same thread, which Monitor
                    // allows.
                    ActualizeCacheValue(Id, phone);
                }
                else
                {
                    cachedNumbers.Add(Id, phone);
                    SaveNumbersToStorage();
                }
            }
        }

        public void RemoveCacheValue(long Id)
        {
            lock (storageLock)
            {
                // Persists only if an entry was actually removed.
                if (cachedNumbers.ContainsKey(Id))
                {
                    cachedNumbers.Remove(Id);
                    SaveNumbersToStorage();
                }
            }
        }

        
        /// <summary>
        /// Rebuilds cachedNumbers from the IDcontacts entry; a null result from Load is replaced by
        /// an empty string before parsing. Keys are parsed as long, so a non-numeric key throws,
        /// which FillNumbers catches. Keys such as "01" and "1" parse to the same Id, and only the
        /// first value read is kept.
        /// </summary>
        void LoadNumbersFromStorage()
        {
            cachedNumbers.Clear();

            Dictionary<string, string> idToPhone = Helpers.IsoStorage.ParseStringToDictionary(Helpers.IsoStorage.Load("IDcontacts") ?? "");
            foreach (KeyValuePair<string, string> pair in idToPhone)
            {
                long id = Convert.ToInt64(pair.Key);
                if (!cachedNumbers.ContainsKey(id))
                {
                    cachedNumbers.Add(id, pair.Value);
                }
            }
        }

        /// <summary>
        /// Serializes the whole Id-to-number map each time; long keys become distinct decimal
        /// strings, so no entry is lost in idToNumber.
        /// </summary>
        void SaveNumbersToStorage()
        {
            Dictionary<string, string> idToNumber = new Dictionary<string, string>();

            foreach (KeyValuePair<long, string> pair in cachedNumbers)
            {
                string index = Convert.ToString(pair.Key);
                if (!idToNumber.ContainsKey(index))
                {
                    idToNumber.Add(index, pair.Value);
                }
            }

            string serializedToString = Helpers.IsoStorage.SerializeDictionaryToString(idToNumber);
            Helpers.IsoStorage.Save("IDcontacts", serializedToString);
        }

        /// <summary>
        /// Returns the contact's photo texture from the ring cache, loading and caching it on a
        /// miss. With onlyCopyExistingPhotos, a miss returns null without loading. A contact
        /// without a photo returns null and is not cached, so it is loaded again on the next call.
        /// Cached textures are disposed on eviction, so callers should not hold them past that.
        /// </summary>
        public Texture2D GetContactPhoto(Contact contact, GraphicsDevice device, ContentManager content, bool onlyCopyExistingPhotos = false)
        {
            // The contact Id in invariant digits is the cache key.
            string url = contact.Id.ToString(CultureInfo.InvariantCulture);

            bool isCached;

            lock (photosCacheLock)
            {
                isCached = cachedURLs.ContainsKey(url);
            }

            if (!isCached)
            {
                if (onlyCopyExistingPhotos)
                {
                    return null;
                }

                Texture2D photo = GetFullPhotoOfContact(contact, device, content);

                if (photo != null)
                {
                    lock (photosCacheLock)
                    {
                        // Fill phase: the first CACHE_SIZE photos are appended.
                        if (photosCache.Count < CACHE_SIZE)
                        {
                            photosCache.Add(new TextureCache(url, photo));
                        }
                        else
                        {
                            // Ring phase: with CACHE_SIZE 12, cacheIndex goes from -1 to 0 on the
                            // first eviction, runs through 11, then wraps to 0, so slots are
                            // overwritten in order 0 to 11 repeatedly.
                            cacheIndex++;

                            if (cacheIndex == CACHE_SIZE)
                            {
                                cacheIndex = 0;
                            }

                            // A slot nulled by RemoveLastPhotoFromCache is reused without
                            // disposing anything.
                            if (photosCache[cacheIndex] != null)
                            {
                                cachedURLs.Remove(photosCache[cacheIndex].Url);
                                GraphicsOperations.DisposeTexture(ref photosCache[cacheIndex].Texture);
                            }

                            photosCache[cacheIndex] = new TextureCache(url, photo);
                        }

                        cachedURLs.Add(url, true);
                    }
                }

                // Set on every miss, even when no photo was found.
                Engine.RefreshDraw = true;
                Engine.RefreshUpdate = true;
                return photo;
            }

            // Hit path: a linear search over at most CACHE_SIZE slots; returns null if no slot
            // holds the key by the time this lock is taken.
            lock (photosCacheLock)
            {
                // contact ID for photo is stored and replaced in case of rewrite
                for (int i = 0; i < photosCache.Count; i++)
                {
                    if (photosCache[i] != null && photosCache[i].Url == url)
                    {
                        return photosCache[i].Texture;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Disposes and nulls the contact's cached texture so the next GetContactPhoto reloads it.
        /// The slot stays in the list, so the list count and the ring position are unchanged.
        /// </summary>
        public void RemoveLastPhotoFromCache(Contact contact)
        {
            string url = contact.Id.ToString(CultureInfo.InvariantCulture);

            lock (photosCacheLock)
            {
                for (int i = 0; i < photosCache.Count; i++)
                {
                    if (photosCache[i] != null && photosCache[i].Url == url)
                    {
                        cachedURLs.Remove(photosCache[i].Url);
                        GraphicsOperations.DisposeTexture(ref photosCache[i].Texture);
                        photosCache[i] = null;
                        return;
                    }
                }
            }
        }

        // called when changed orientation or quitting gallery screen
        public void DisposeContactPhotoCache()
        {
            lock (photosCacheLock)
            {
                if (photosCache == null || photosCache.Count == 0)
                {
                    return;
                }

                for (int i = 0; i < photosCache.Count; i++)
                {
                    if (photosCache[i] != null)
                    {
                        GraphicsOperations.DisposeTexture(ref photosCache[i].Texture);
                    }
                }

                photosCache.Clear();
                cachedURLs.Clear();
                // Back to the fill phase, so the next photos are appended to an empty list.
                cacheIndex = -1;
            }

            GC.Collect();
        }

        /// <summary>
        /// lockGetFullPhoto lets only one thread at a time read and decode a photo from the
        /// provider.
        /// </summary>
        Texture2D GetFullPhotoOfContact(Contact contact, GraphicsDevice device, ContentManager content)
        {
            lock (lockGetFullPhoto)
            {
                return GetFullPhotoOfContact_Locked(contact, device, content);
            }
        }

        /// <summary>
        /// Returns null without a device, a content manager or a PhotoId, and on any read failure.
        /// </summary>
        Texture2D GetFullPhotoOfContact_Locked(Contact contact, GraphicsDevice device, ContentManager content)
        {
            if (device == null || content == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(contact.PhotoId))
            {
                return null;
            }

            // API level 14 and newer uses OpenContactPhotoInputStream with preferHighres true,
            // which can return the full-size display photo.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 14)
            {
                try
                {
                    var i = Android.Net.Uri.WithAppendedPath(ContactsContract.Contacts.ContentUri, Convert.ToString(contact.Id));

                    // open photo input stream
                    using (var stream = ContactsContract.Contacts.OpenContactPhotoInputStream(Microsoft.Xna.Framework.Game.Activity.ContentResolver, i, true))
                    {
                        return Texture2D.FromStream(device, stream);
                    }
                }
                catch (Exception e)
                {
                    ExceptionLogger.LogException(e);
                }

                return null;
            }
            else // API < 14
            {
                // http://stackoverflow.com/questions/4185597/android-how-to-get-contact-image
                Android.Net.Uri contactUri = Android.Net.Uri.WithAppendedPath
                    (
                        ContentUris.WithAppendedId(ContactsContract.Contacts.ContentUri, contact.Id),
                        "display_photo"
                    );

                Android.Content.Res.AssetFileDescriptor fd = null;

                try
                {
                    // Opens the display_photo sub-path of the contact URI as a file. The
                    // descriptor is closed in finally, after the stream has been disposed.
                    fd = Microsoft.Xna.Framework.Game.Activity.ContentResolver.OpenAssetFileDescriptor(contactUri, "r");

                    using (var stream = fd.CreateInputStream())
                    {
                        return Texture2D.FromStream(device, stream);
                    }
                }
                catch (Exception e)
                {
                    ExceptionLogger.LogException(e);
                }
                finally
                {
                    if (fd != null)
                    {
                        fd.Close();
                    }
                }
            }

            return null;
        }
    }
}
