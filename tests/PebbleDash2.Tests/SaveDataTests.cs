/*
 * Sets four save fields, saves and checks the file's bytes, then resets to default settings and
 * loads, checking each field comes back from the file.
 */
using System.IO;
using Xunit;

namespace PebbleDash2.Tests
{
    public class SaveDataTests
    {
        [Fact]
        public void SaveWritesAllFourFieldsAndLoadReadsThemBack()
        {
            Game1 game = Driver.NewGame();
            game.Tick();
            SaveData.data.unlockedLevel = 17;
            SaveData.data.musicOn = false;
            SaveData.data.soundOn = true;
            SaveData.data.rumbleOn = false;
            SaveData.Save();
            // The level takes four bytes with the low byte first (17,0,0,0), then one byte per
            // flag, 1 for true: music 0, sound 1, rumble 0.
            Assert.Equal(new byte[] { 17, 0, 0, 0, 0, 1, 0 }, File.ReadAllBytes(Driver.SavePath));

            SaveData.data.SetDefaultSettings();
            SaveData.Load();
            Assert.True(SaveData.IsLoaded);
            Assert.Equal(17u, SaveData.data.unlockedLevel);
            Assert.False(SaveData.data.musicOn);
            Assert.True(SaveData.data.soundOn);
            Assert.False(SaveData.data.rumbleOn);
        }
    }
}
