// Stand-in for XNA Framework 3.1 input: pad One is read from standard input, one line a frame;
// pads Two to Four are not connected.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Flags = Microsoft.Xna.Framework.Input.Buttons;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState { Released, Pressed }

    [Flags]
    public enum Buttons
    {
        DPadUp = 1, DPadDown = 2, DPadLeft = 4, DPadRight = 8,
        Start = 16, Back = 32, LeftShoulder = 256, RightShoulder = 512,
        A = 4096, B = 8192, X = 16384,
        LeftThumbstickLeft = 1 << 21, LeftThumbstickUp = 1 << 22, LeftThumbstickDown = 1 << 23, LeftThumbstickRight = 1 << 24,
        RightThumbstickUp = 1 << 25, RightThumbstickDown = 1 << 26, RightThumbstickRight = 1 << 27, RightThumbstickLeft = 1 << 28
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get; internal set; }
        public Vector2 Right { get; internal set; }
    }

    public struct GamePadButtons
    {
        private readonly Buttons held;

        internal GamePadButtons(Buttons held)
        {
            this.held = held;
        }

        private ButtonState Get(Buttons button)
        {
            return (held & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }

        public ButtonState A { get { return Get(Buttons.A); } }
        public ButtonState B { get { return Get(Buttons.B); } }
        public ButtonState X { get { return Get(Buttons.X); } }
        public ButtonState Back { get { return Get(Buttons.Back); } }
        public ButtonState Start { get { return Get(Buttons.Start); } }
        public ButtonState LeftShoulder { get { return Get(Buttons.LeftShoulder); } }
        public ButtonState RightShoulder { get { return Get(Buttons.RightShoulder); } }
    }

    public struct GamePadState
    {
        private readonly Buttons held;

        /// <summary>
        /// A connected pad holding the given buttons; a thumbstick direction also moves that stick
        /// fully.
        /// </summary>
        public GamePadState(Vector2 leftThumbStick, Vector2 rightThumbStick, float leftTrigger, float rightTrigger,
            params Buttons[] buttons)
        {
            held = 0;
            foreach (Buttons button in buttons)
                held |= button;
            leftThumbStick += Stick(Flags.LeftThumbstickLeft, Flags.LeftThumbstickRight, Flags.LeftThumbstickUp, Flags.LeftThumbstickDown);
            rightThumbStick += Stick(Flags.RightThumbstickLeft, Flags.RightThumbstickRight, Flags.RightThumbstickUp, Flags.RightThumbstickDown);
            ThumbSticks = new GamePadThumbSticks { Left = leftThumbStick, Right = rightThumbStick };
            IsConnected = true;
        }

        private Vector2 Stick(Buttons left, Buttons right, Buttons up, Buttons down)
        {
            return new Vector2(IsButtonDown(right) ? 1 : IsButtonDown(left) ? -1 : 0,
                IsButtonDown(up) ? 1 : IsButtonDown(down) ? -1 : 0);
        }

        public bool IsConnected { get; private set; }
        public GamePadButtons Buttons { get { return new GamePadButtons(held); } }
        public GamePadThumbSticks ThumbSticks { get; private set; }

        public bool IsButtonDown(Buttons button)
        {
            return (held & button) == button;
        }
    }

    public static class GamePad
    {
        private static readonly GamePadState[] states = new GamePadState[4];
        private static readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        private static bool reading;
        private static int idleFrames;

        static GamePad()
        {
            states[0] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0);
        }

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return states[(int)playerIndex];
        }

        /// <summary>
        /// Sets a pad's state until it is set again (stand-in only, for tests).
        /// </summary>
        public static void SetState(PlayerIndex playerIndex, GamePadState state)
        {
            states[(int)playerIndex] = state;
        }

        /// <summary>
        /// playerIndex is ignored and the two values are only stored for LeftMotor and RightMotor,
        /// so every pad shares one pair; XNA's SetVibration drives the given pad's motors and
        /// returns a bool saying whether that worked.
        /// </summary>
        public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            LeftMotor = leftMotor;
            RightMotor = rightMotor;
        }

        /// <summary>
        /// The last vibration asked for (stand-in only).
        /// </summary>
        public static float LeftMotor { get; private set; }
        public static float RightMotor { get; private set; }

        internal static void StartReadingInput()
        {
            reading = true;
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    lines.Add(line);
            });
            reader.IsBackground = true;
            reader.Start();
        }

        /// <summary>
        /// Takes pad One's state for this frame from the next input line: button names held for one
        /// frame, an empty line for one frame of nothing, or a number N for N frames of nothing.
        /// </summary>
        internal static void NextFrame()
        {
            if (!reading)
                return;
            Buttons held = 0;
            string line;
            if (idleFrames > 0)
                idleFrames--;
            else if (lines.TryTake(out line))
            {
                int count;
                if (int.TryParse(line.Trim(), out count))
                    idleFrames = count - 1;
                else
                {
                    foreach (string name in line.Split(new[] { ' ', ',', '+' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        Buttons button;
                        if (Enum.TryParse(name, true, out button))
                            held |= button;
                        else
                            Console.Error.WriteLine("unknown button: " + name);
                    }
                }
            }
            // While reading is on, pad One is rebuilt here on every call, so a state given to
            // SetState for pad One is replaced at the next frame; triggers stay 0 and the sticks
            // move only through thumbstick direction names.
            states[0] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, held);
        }
    }
}
