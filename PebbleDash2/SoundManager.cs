/*
 * A single shared wrapper over the XACT audio engine. The constructor opens the engine settings,
 * two wave banks and two sound banks from the Content folder. Effects and music play only while
 * the matching SaveData flags are on. Menu and level music are held as separate cues:
 * PlayMenuMusic stops both first, while PlayLevelMusic stops only the menu cue. Update pumps the
 * audio engine and is meant to be called regularly.
 */
using Microsoft.Xna.Framework.Audio;

namespace PebbleDash2
{
    public class SoundManager
    {
        private AudioEngine audio;
        private WaveBank wavInGame, wavMusic;
        private SoundBank sndInGame, sndMusic;
        private Cue menuMusic;
        private Cue curMusic;
        private bool enabled;

        /// <summary>
        /// Created by the static initializer, so the audio files are opened the first time the
        /// class is used.
        /// </summary>
        public static SoundManager instance = new SoundManager();

        public static SoundManager Get()
        {
            return instance;
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        private SoundManager ()
        {
            Enabled = true;
            audio = new AudioEngine(@"Content\PebbleDash.xgs");
            wavInGame = new WaveBank(audio, @"Content\InGame.xwb");
            wavMusic = new WaveBank(audio, @"Content\Music.xwb");
            sndInGame = new SoundBank(audio, @"Content\InGame.xsb");
            sndMusic = new SoundBank(audio, @"Content\Music.xsb");
        }

        ~SoundManager()
        {
        }

        public void PlaySound(string wave)
        {
            // Read on every call, so a change to the saved setting applies to the next cue played.
            if (SaveData.data.soundOn)
            {
                sndInGame.PlayCue(wave);
            }
        }

        public bool IsMusicPlaying()
        {
            // Reports only on the menu cue, so level music playing alone gives false.
            return menuMusic != null && menuMusic.IsPlaying;
        }

        public void PlayMenuMusic()
        {
            StopMusic();

            if (SaveData.data.musicOn)
            {
                // GetCue returns a new cue, which is kept so that it can be stopped later.
                menuMusic = sndMusic.GetCue("MenuMusic");
                menuMusic.Play();
            }
        }

        public void PlayLevelMusic()
        {
            // Stops the menu cue only if it is playing, then starts a new level cue when music is
            // on.
            if (menuMusic != null && menuMusic.IsPlaying)
            {
                menuMusic.Stop(AudioStopOptions.AsAuthored);
            }
            if (SaveData.data.musicOn)
            {
                curMusic = sndMusic.GetCue("LevelMusic");
                curMusic.Play();
            }
        }

        public void StopMusic()
        {
            // Cues are stopped and dropped only while the music bank is in use.
            if (sndMusic.IsInUse)
            {
                if (curMusic != null)
                {
                    curMusic.Stop(AudioStopOptions.AsAuthored);
                    // Clearing the reference lets later calls skip this cue.
                    curMusic = null;
                }
                if (menuMusic != null)
                {
                    menuMusic.Stop(AudioStopOptions.AsAuthored);
                    menuMusic = null;
                }
            }
        }

        public void Update()
        {
            audio.Update();
        }
    }
}
