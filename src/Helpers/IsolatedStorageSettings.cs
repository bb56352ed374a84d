using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace RalreNor.Helpers
{
    /// <summary>
    /// Windows Phone style key/value settings of the app, kept in a file in the app's private storage.
    /// Every change is written at once (there is no Save call).
    /// </summary>
    public class IsolatedStorageSettings
    {
        /// <summary>
        /// Created lazily on first access; the creation has no lock.
        /// </summary>
        private static IsolatedStorageSettings applicationSettings;

        private readonly string path;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                    applicationSettings = new IsolatedStorageSettings();
                return applicationSettings;
            }
        }

        private IsolatedStorageSettings()
        {
            // File format: one "item" element per key. Each value is stored as an
            // invariant-culture string together with its runtime type's full name.
            path = Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "ApplicationSettings.xml");
            if (File.Exists(path))
            {
                foreach (XElement e in XDocument.Load(path).Root.Elements())
                {
                    string type = (string)e.Attribute("type");
                    // Values are rebuilt with Convert.ChangeType, so only convertible types such
                    // as numbers, bool, string and DateTime load back with their type. An item
                    // without a type attribute loads as null.
                    values[(string)e.Attribute("key")] = type == null ? null : Convert.ChangeType(e.Value, Type.GetType(type), CultureInfo.InvariantCulture);
                }
            }
        }

        public object this[string key]
        {
            get { lock (values) return values[key]; }
            // Every set rewrites the whole file while the lock is held.
            set { lock (values) { values[key] = value; Write(); } }
        }

        public bool Contains(string key)
        {
            lock (values) return values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            lock (values) { values.Add(key, value); Write(); }
        }

        public bool Remove(string key)
        {
            lock (values)
            {
                bool removed = values.Remove(key);
                // The file is rewritten even when the key was not present.
                Write();
                return removed;
            }
        }

        private void Write()
        {
            new XDocument(new XElement("settings", values.Select(kv => new XElement("item", new XAttribute("key", kv.Key),
                kv.Value == null ? null : new XAttribute("type", kv.Value.GetType().FullName),
                Convert.ToString(kv.Value, CultureInfo.InvariantCulture))))).Save(path);
        }
    }
}
