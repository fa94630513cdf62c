// Stand-in for XNA Framework 3.1 gamer services and storage: no sign-in service (nobody is ever
// signed in), no marketplace, trial mode on, and one storage device under the user's home folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum GamerPresenceMode { StuckOnAHardBit, VersusComputer, WatchingCredits, PlayingLevel, GamePlayValue }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
        public int PresenceValue { get; set; }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; }
    }

    public class SignedInGamer
    {
        private SignedInGamer() { }

        public GamerPresence Presence { get; } = new GamerPresence();
        public bool IsSignedInToLive { get; }
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    public class SignedInGamerCollection : List<SignedInGamer>
    {
        public SignedInGamer this[PlayerIndex index]
        {
            get { return null; }
        }
    }

    public static class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public static class Guide
    {
        private class Completed : IAsyncResult
        {
            public object AsyncState { get; set; }
            public WaitHandle AsyncWaitHandle { get { return null; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }

        /// <summary>
        /// Unpaid: always true in the program; only a test's own call changes it.
        /// </summary>
        public static bool IsTrialMode { get; set; } = true;

        public static bool IsVisible { get { return false; } }

        public static void ShowMarketplace(PlayerIndex player) { }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            IAsyncResult result = new Completed { AsyncState = state };
            callback(result);
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return StorageDevice.TheDevice;
        }
    }
}

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        internal static readonly StorageDevice TheDevice = new StorageDevice();

        private StorageDevice() { }

        public bool IsConnected { get { return true; } }

        /// <summary>
        /// Opens, creating it, SavedGames/titleName under the user's home folder.
        /// </summary>
        public StorageContainer OpenContainer(string titleName)
        {
            string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify), "SavedGames", titleName);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Path = path;
        }

        public static string TitleLocation { get { return AppContext.BaseDirectory; } }
        public string Path { get; private set; }
        public void Dispose() { }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    /// <summary>
    /// No music is played through the media player; the game's music goes through XACT.
    /// </summary>
    public static class MediaPlayer { }
}
