/*
 * Loads and saves configuration objects of any type as XML files, with access to each file path
 * serialized. Each distinct path string gets its own lock object from a shared dictionary. A load
 * and a save on the same path therefore wait for each other, while different paths proceed at
 * once.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ALVITIA.Common
{
    public static class ConfigManager
    {
        private static Dictionary<string, object> _syncDictionary = new Dictionary<string, object>(3);

        private static object GetSyncObject(string inKey)
        {
            lock (_syncDictionary)
            {
                // Finding or creating the lock object under one dictionary lock means two threads
                // asking for a new path receive the same object. Keys match by exact string, so
                // different spellings of a path get separate locks.
                if (!_syncDictionary.ContainsKey(inKey))
                {
                    _syncDictionary.Add(inKey, new object());
                }
                return _syncDictionary[inKey];
            }
        }

        public static void Load<T>(string inPath, out T outConfig)
        {
            if (string.IsNullOrEmpty(inPath))
            {
                throw new ArgumentException("inPath");
            }
            lock (GetSyncObject(inPath))
            {
                // FileMode.Open throws if the file does not exist.
                using (FileStream fs = new FileStream(inPath, FileMode.Open))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(T));
                    outConfig = (T)xs.Deserialize(fs);
                }
            }
        }

        public static void Save<T>(string inPath, T inConfig)
        {
            if (string.IsNullOrEmpty(inPath))
            {
                throw new ArgumentException("inPath");
            }
            lock (GetSyncObject(inPath))
            {
                // FileMode.Create truncates an existing file before writing the new content.
                using (FileStream fs = new FileStream(inPath, FileMode.Create))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(T));
                    xs.Serialize(fs, inConfig);
                }
            }
        }
    }
}
