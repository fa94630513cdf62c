// Stand-in for XNA Framework 3.1 audio (XACT): the files are opened but no sound is made; each
// play and stop is printed as a line on standard output.
using System;
using System.IO;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions { AsAuthored }

    public class AudioEngine
    {
        public AudioEngine(string settingsFile)
        {
            Open(settingsFile);
        }

        /// <summary>
        /// Throws when the file, relative to the title location with '\' as separator, is missing.
        /// </summary>
        internal static void Open(string file)
        {
            File.OpenRead(Path.Combine(StorageContainer.TitleLocation, file.Replace('\\', Path.DirectorySeparatorChar))).Dispose();
        }

        internal static void Print(string what, string name)
        {
            Console.WriteLine("[frame {0}] sound: {1} {2}", Game.Frame, what, name);
        }

        public void Update() { }
    }

    public class WaveBank
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
            AudioEngine.Open(nonStreamingWaveBankFilename);
        }
    }

    public class SoundBank
    {
        internal int playing;

        public SoundBank(AudioEngine audioEngine, string filename)
        {
            AudioEngine.Open(filename);
        }

        public bool IsInUse { get { return playing > 0; } }

        public Cue GetCue(string name)
        {
            return new Cue(this, name);
        }

        public void PlayCue(string name)
        {
            AudioEngine.Print("play", name);
        }
    }

    public class Cue
    {
        private readonly SoundBank bank;
        private readonly string name;

        internal Cue(SoundBank bank, string name)
        {
            this.bank = bank;
            this.name = name;
        }

        public bool IsPlaying { get; private set; }

        public void Play()
        {
            AudioEngine.Print("play", name);
            IsPlaying = true;
            bank.playing++;
        }

        public void Stop(AudioStopOptions options)
        {
            if (IsPlaying)
            {
                AudioEngine.Print("stop", name);
                bank.playing--;
            }
            IsPlaying = false;
        }
    }
}
