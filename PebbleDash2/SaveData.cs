/*
 * Keeps the game's options and level progress in a static Data record and reads or writes them as
 * a small binary file in a storage container. CreateSaveDataObject must run first: it sets the
 * game used for message boxes and fills data with defaults. Load and Save need a connected storage
 * device. Without one they open the Guide's device selector and return, and its callback continues
 * the work once a device is chosen. Callers poll IsLoading, IsLoaded and WasCancelled to learn how
 * a load went.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;

namespace PebbleDash2
{
    class SaveData
    {
        public struct Data
        {
            public uint unlockedLevel;
            public bool soundOn;
            public bool musicOn;
            public bool rumbleOn;

            public void SetDefaultSettings()
            {
                unlockedLevel = 1;
                soundOn = true;
                musicOn = true;
                rumbleOn = true;
            }
        }

        private const string OptionsSave = "options.sav";

        private static SaveData Instance;
        private static Game Game;
        private static bool loaded = false;
        private static bool cancelled = false;
        private static bool loading = false;
        private static StorageDevice storage;
        private static IAsyncResult result;
        private static GameMessageBox saveDataInfobox;
        /// <summary>
        /// Public and static, so any code reads and changes settings; Save writes whatever it holds
        /// at that moment.
        /// </summary>
        public static Data data;

        public static void CreateSaveDataObject(Game game)
        {
            Instance = new SaveData();
            Game = game;
        }

        public static bool IsLoaded
        {
            get
            {
                return loaded;
            }
        }

        public static bool WasCancelled
        {
            get
            {
                return cancelled;
            }
        }

        public static bool IsLoading
        {
            get
            {
                return loading;
            }
        }

        /// <summary>
        /// Private, so the object only comes from CreateSaveDataObject, which resets data to
        /// defaults each time it is called.
        /// </summary>
        private SaveData()
        {
            data = new Data();
            data.SetDefaultSettings();
        }

        private static bool IsStorageValid()
        {
            // A device chosen earlier can be unplugged, so IsConnected is checked as well as null.
            return storage != null && storage.IsConnected;
        }


        public static void Load() {
            if (!IsStorageValid()) {
                // A request made while the Guide is showing is dropped, and the caller has to call
                // again later.
                if (Guide.IsVisible) {
                    return;
                }

                const string message = "Getting load device";

                try
                {
                    loading = true;
                    // loading stays true until InternalLoad finishes or fails; if showing the
                    // selector throws, the flag is cleared here.
                    result = Guide.BeginShowStorageDeviceSelector(LoadResult, message);
                }
                catch
                {
                    loading = false;
                }

                return;
            }

            InternalLoad();
        }

        public static void Save()
        {
            if (!IsStorageValid())
            {
                if (Guide.IsVisible)
                {
                    return;
                }

                const string message = "Getting save device";
                // Unlike Load, Save sets no flag and doesn't catch errors from showing the
                // selector.
                result = Guide.BeginShowStorageDeviceSelector(SaveResult, message);
                return;
            }
            InternalSave();
        }
        

        private static void SaveResult(IAsyncResult result)
        {
            storage = Guide.EndShowStorageDeviceSelector(result);
            // A null device means no device was chosen; callers see this through WasCancelled.
            cancelled = storage == null;

            if (IsStorageValid())
            {
                InternalSave();
            }
        }

        private static void LoadResult(IAsyncResult result)
        {
            storage = Guide.EndShowStorageDeviceSelector(result);
            cancelled = storage == null;

            if (IsStorageValid())
            {
                InternalLoad();
            }
        }

        private static void InternalLoad()
        {
            // A message box stays on screen while the file is read; a box already shown is reused.
            if (saveDataInfobox == null)
            {
                Game.Components.Add(saveDataInfobox = new GameMessageBox(Game, "loading - please wait", false, false));
            }

            // The container and file names fix where the data lives; InternalSave uses the same
            // pair.
            using (StorageContainer container = storage.OpenContainer("PebbleDash"))
            {
                try
                {
                    string path = Path.Combine(container.Path, OptionsSave);
                    // With no file yet, data keeps its defaults and the load still counts as done.
                    if (File.Exists(path))
                    {
                        using (FileStream stream = File.Open(path, FileMode.Open))
                        {
                            using (BinaryReader reader = new BinaryReader(stream))
                            {
                                // Read in the order InternalSave writes them: a 4-byte level
                                // number, then the music, sound and rumble flags at one byte each.
                                data.unlockedLevel = reader.ReadUInt32();
                                data.musicOn = reader.ReadBoolean();
                                data.soundOn = reader.ReadBoolean();
                                data.rumbleOn = reader.ReadBoolean();
                                reader.Close();
                            }
                            stream.Close();

                            // A level beyond the game's count resets progress, for example 12 read
                            // while NumLevels is 10 becomes 1.
                            if (data.unlockedLevel > Game1.NumLevels) {
                                data.unlockedLevel = 1;
                            }
                        }
                    }

                    loading = false;
                    loaded = true;
                }
                catch (Exception)
                {
                    // A save that can't be read ends the load as cancelled, so the caller goes on
                    // without it.
                    loading = false;
                    cancelled = true;
                }
            }

            // Closing the box and clearing the field lets the next load or save show a new one.
            if (Game.Components.Contains(saveDataInfobox))
            {
                saveDataInfobox.FinishDisplaying();
                saveDataInfobox = null;
            }
        }

        private static void InternalSave()
        {
            if (saveDataInfobox == null)
            {
                Game.Components.Add(saveDataInfobox = new GameMessageBox(Game, "saving - please wait", false, false));
            }

            try
            {
                using (StorageContainer container = storage.OpenContainer("PebbleDash"))
                {
                    string path = Path.Combine(container.Path, OptionsSave);
                    // Create overwrites any earlier file, so each save replaces the whole record.
                    using (FileStream stream = File.Open(path, FileMode.Create))
                    {
                        using (BinaryWriter writer = new BinaryWriter(stream))
                        {
                            writer.Write(data.unlockedLevel);
                            writer.Write(data.musicOn);
                            writer.Write(data.soundOn);
                            writer.Write(data.rumbleOn);
                            writer.Close();
                        }
                        stream.Close();
                    }
                }
            }
            catch (Exception)
            {

            }

            if (Game.Components.Contains(saveDataInfobox))
            {
                saveDataInfobox.FinishDisplaying();
                saveDataInfobox = null;
            }
        }
    }
}
