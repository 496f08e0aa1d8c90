// Stands in for the Windows Phone runtime: the application settings, a dictionary that Save()
// writes to a file in the application's isolated storage, where a new process reads it back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FILE_NAME = "__ApplicationSettings";
        private static readonly Lazy<IsolatedStorageSettings> s_applicationSettings = new Lazy<IsolatedStorageSettings>(Load);

        private readonly Dictionary<string, object> m_settings = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return s_applicationSettings.Value; }
        }

        public int Count
        {
            get { return m_settings.Count; }
        }

        public ICollection Keys
        {
            get { return m_settings.Keys; }
        }

        public object this[string key]
        {
            get { return m_settings[key]; }
            set { m_settings[key] = value; }
        }

        public bool Contains(string key)
        {
            return m_settings.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            m_settings.Add(key, value);
        }

        public bool Remove(string key)
        {
            return m_settings.Remove(key);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            if (m_settings.TryGetValue(key, out stored) && stored is T)
            {
                value = (T)stored;
                return true;
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Writes every key with its value's type name and the value as JSON.
        /// </summary>
        public void Save()
        {
            Dictionary<string, string[]> entries = new Dictionary<string, string[]>();
            foreach (KeyValuePair<string, object> setting in m_settings)
            {
                Type type = setting.Value.GetType();
                entries[setting.Key] = new string[] { type.AssemblyQualifiedName, JsonSerializer.Serialize(setting.Value, type) };
            }
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter writer = new StreamWriter(storage.CreateFile(FILE_NAME)))
            {
                writer.Write(JsonSerializer.Serialize(entries));
            }
        }

        private static IsolatedStorageSettings Load()
        {
            IsolatedStorageSettings settings = new IsolatedStorageSettings();
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (storage.FileExists(FILE_NAME))
                {
                    using (StreamReader reader = new StreamReader(storage.OpenFile(FILE_NAME, FileMode.Open, FileAccess.Read)))
                    {
                        foreach (KeyValuePair<string, string[]> entry in JsonSerializer.Deserialize<Dictionary<string, string[]>>(reader.ReadToEnd()))
                        {
                            settings.m_settings[entry.Key] = JsonSerializer.Deserialize(entry.Value[1], Type.GetType(entry.Value[0]));
                        }
                    }
                }
            }
            return settings;
        }
    }
}
