// Stand-in for UnityModManager, the mod loader, a host: the mod entry with its logger and
// callbacks, and settings written to and read from Settings.xml in the mod's folder.
using System;
using System.IO;
using System.Xml.Serialization;

namespace UnityModManagerNet
{
    public class UnityModManager
    {
        public class ModInfo
        {
            public string Id;
        }

        public class ModEntry
        {
            public ModInfo Info;

            public string Path;

            public ModLogger Logger;

            public Func<ModEntry, bool, bool> OnToggle;

            public Action<ModEntry> OnGUI;

            public Action<ModEntry> OnSaveGUI;

            public ModEntry(ModInfo info, string path)
            {
                Info = info;
                Path = path;
                Logger = new ModLogger(info.Id);
            }

            public class ModLogger
            {
                private readonly string id;

                public ModLogger(string id)
                {
                    this.id = id;
                }

                public void Log(string text)
                {
                    Console.WriteLine("[" + id + "] " + text);
                }
            }
        }

        public class ModSettings
        {
            public virtual void Save(ModEntry modEntry)
            {
                Save(this, modEntry);
            }

            public static void Save<T>(T data, ModEntry modEntry) where T : ModSettings, new()
            {
                using (StreamWriter writer = new StreamWriter(FileName(modEntry)))
                {
                    new XmlSerializer(data.GetType()).Serialize(writer, data);
                }
            }

            public static T Load<T>(ModEntry modEntry) where T : ModSettings, new()
            {
                if (!File.Exists(FileName(modEntry)))
                {
                    return new T();
                }
                using (StreamReader reader = new StreamReader(FileName(modEntry)))
                {
                    // A file that does not deserialize throws here, while UnityModManager catches
                    // the error, logs it and returns new T().
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }

            private static string FileName(ModEntry modEntry)
            {
                return System.IO.Path.Combine(modEntry.Path, "Settings.xml");
            }
        }
    }
}
