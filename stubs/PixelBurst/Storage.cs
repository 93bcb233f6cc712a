// Stand-in for the game's engine (PixelBurst_Core), headless: save storage as real files, one folder per container under RootFolder.
using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace PixelBurst_Core
{
    public static class StorageManager
    {
        public enum StorageSelectStatus { Success, Cancelled }
        public enum DeviceDisconnectedResolution { AUTO_PICK_DEVICE_0 }
        public delegate void DeviceChanged(PlayerIndex? player);

        /// <summary>Folder that holds one sub-folder per container. Tests point it at a temp folder.</summary>
        public static string RootFolder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CardGame", "Storage");

        public static event DeviceChanged DeviceChangedEvent;
        public static bool ForceHideStorageMessages { get; set; }
        static bool inited;
        static readonly object fileLock = new object();

        public static bool IsStorageInited() { return inited; }

        /// <summary>Storage is ready on the next world update: DeviceChangedEvent is raised, then the callback gets Success.</summary>
        public static void CreateStorage(PlayerIndex? player, DeviceDisconnectedResolution resolution, Action<PlayerIndex?, StorageSelectStatus> callback)
        {
            World.GetWorld.Post(() =>
            {
                inited = true;
                DeviceChangedEvent?.Invoke(player);
                callback?.Invoke(player, StorageSelectStatus.Success);
            });
        }

        public static void BeginBulkOperation(PlayerIndex? player, string container) { }
        public static void EndBulkOperation() { }

        static string PathOf(string container, string file)
        {
            return Path.Combine(Path.Combine(RootFolder, container), file);
        }

        /// <summary>Strings are written as text, anything else through XmlSerializer.</summary>
        public static void SaveFile(PlayerIndex? player, object data, string container, string file)
        {
            string path = PathOf(container, file);
            lock (fileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (data is string)
                {
                    File.WriteAllText(path, (string)data);
                    return;
                }
                using (FileStream stream = File.Create(path))
                    new XmlSerializer(data.GetType()).Serialize(stream, data);
            }
        }

        /// <summary>Reads an object of the template's type; null when the file is missing or unreadable.</summary>
        public static object LoadFile(PlayerIndex? player, object template, string container, string file)
        {
            string path = PathOf(container, file);
            lock (fileLock)
            {
                if (!File.Exists(path))
                    return null;
                try
                {
                    using (FileStream stream = File.OpenRead(path))
                        return new XmlSerializer(template.GetType()).Deserialize(stream);
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
            }
        }

        /// <summary>Reads a text file; null when it is missing.</summary>
        public static string LoadFile(PlayerIndex? player, string container, string file)
        {
            string path = PathOf(container, file);
            lock (fileLock)
                return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        /// <summary>Reads a text file shipped with the game, relative to the game's folder.</summary>
        public static string LoadFromTitle(string path)
        {
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
        }
    }
}
