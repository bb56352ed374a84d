/*
 * Stores string values by key in IsolatedStorageSettings.ApplicationSettings. It also turns
 * dictionaries, SOS contact lists and string lists into single delimited strings and back, so they
 * can be stored that way. In dictionaries and contact lists each entry ends with "@@@#" and a key
 * is joined to its value with "@@#"; in plain lists each item ends with "@@#". The four storage
 * methods catch every exception, log it through ExceptionLogger and then do nothing or return null
 * or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RalreNor.Helpers
{
    public static class IsoStorage
    {
        /// <summary>
        /// Overwrites an existing key or adds a new one, so saving twice under one key keeps only
        /// the last value.
        /// </summary>
        public static void Save(string key, string value)
        {
            IsolatedStorageSettings store;
            try
            {
                store = IsolatedStorageSettings.ApplicationSettings;
                if (store.Contains(key))
                {
                    store[key] = value;
                }
                else
                {
                    store.Add(key, value);
                }
            }
            catch (Exception ex)
            {
                RalreNor.AndroidHelpers.ExceptionLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Returns null both for a missing key and after any error; a stored value that is not a
        /// string makes the cast throw, which is logged and also gives null.
        /// </summary>
        public static string Load(string key)
        {
            IsolatedStorageSettings store;
            try
            {
                store = IsolatedStorageSettings.ApplicationSettings;
                if (store.Contains(key))
                {
                    return (string)store[key];
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                RalreNor.AndroidHelpers.ExceptionLogger.LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns false when the lookup itself fails, so false does not prove the key is absent.
        /// </summary>
        public static bool Contains(string key)
        {
            IsolatedStorageSettings store;
            try
            {
                store = IsolatedStorageSettings.ApplicationSettings;
                return store.Contains(key);
            }
            catch (Exception ex)
            {
                RalreNor.AndroidHelpers.ExceptionLogger.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Removing a key that is not present does nothing and raises no error.
        /// </summary>
        public static void Remove(string key)
        {
            IsolatedStorageSettings store;
            try
            {
                store = IsolatedStorageSettings.ApplicationSettings;
                if (store.Contains(key))
                {
                    store.Remove(key);
                }
            }
            catch (Exception ex)
            {
                RalreNor.AndroidHelpers.ExceptionLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Splits on the entry terminator first, then splits each piece on the key/value separator,
        /// so "a@@#1@@@#b@@#2@@@#" gives a→1 and b→2. A piece that does not split into exactly two
        /// non-empty parts, such as one with an empty value, is skipped. For duplicate keys the
        /// first one wins, and an exception keeps the pairs read so far.
        /// </summary>
        public static Dictionary<string, string> ParseStringToDictionary(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return new Dictionary<string, string>();
            }
            Dictionary<string, string> dict = new Dictionary<string, string>();
            try
            {
                string[] keyVals = data.Split(new string[] { "@@@#" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < keyVals.Length; i++)
                {
                    string[] keyValPair = keyVals[i].Split(new string[] { "@@#" }, StringSplitOptions.RemoveEmptyEntries);
                    if (keyValPair.Length == 2)
                    {
                        if (!dict.ContainsKey(keyValPair[0]))
                        {
                            dict.Add(keyValPair[0], keyValPair[1]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RalreNor.AndroidHelpers.ExceptionLogger.LogException(ex);
            }
            return dict;
        }

        /// <summary>
        /// Writes key, "@@#", value, "@@@#" for each pair, the layout ParseStringToDictionary
        /// reads; an empty dictionary gives an empty string.
        /// </summary>
        public static string SerializeDictionaryToString(Dictionary<string, string> dict)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var kv in dict)
            {
                sb.Append(kv.Key + "@@#" + kv.Value + "@@@#");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Uses the dictionary layout with the number as key and the display name as value, so the
        /// result reads back through ParseSOSContactsToList.
        /// </summary>
        public static string SerializeSOSContactsToString(List<Engine.SOSContact> list)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Engine.SOSContact sosc in list)
            {
                sb.Append(sosc.Number + "@@#" + sosc.DisplayName + "@@@#");
            }
            return sb.ToString();
        }

        public static List<Engine.SOSContact> ParseSOSContactsToList(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return new List<Engine.SOSContact>();
            }
            List<Engine.SOSContact> ret = new List<Engine.SOSContact>();
            try
            {
                string[] keyVals = data.Split(new string[] { "@@@#" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < keyVals.Length; i++)
                {
                    string[] vals = keyVals[i].Split(new string[] { "@@#" }, StringSplitOptions.RemoveEmptyEntries);
                    if (vals.Length == 2)
                    {
                        // A contact is skipped only when both number and name match one already
                        // read, so one number with two names gives two contacts.
                        if(!ret.Any(c => c.Number == vals[0] && c.DisplayName == vals[1]))
                        { 
                            ret.Add(new Engine.SOSContact(vals[0], vals[1]));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RalreNor.AndroidHelpers.ExceptionLogger.LogException(ex);
            }
            return ret;
        }

        /// <summary>
        /// Takes the items between "@@#" markers and drops empty items, so an empty string saved by
        /// SerializeListToString does not come back.
        /// </summary>
        public static List<string> ParseStringToList(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return new List<string>();
            }
            string[] ssplit= data.Split(new string[] { "@@#" }, StringSplitOptions.RemoveEmptyEntries);
            List<string> ret = new List<string>();
            ret.AddRange(ssplit);
            return ret;
        }

        /// <summary>
        /// Appends "@@#" after every item, the last one included: ["x","y"] gives "x@@#y@@#".
        /// </summary>
        public static string SerializeListToString(List<string> list)
        {
            StringBuilder sb = new StringBuilder();
            for(int i = 0; i < list.Count; i++)
            {
                sb.Append(list[i] + "@@#");
            }
            return sb.ToString();
        }
    }
}
