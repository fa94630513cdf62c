// Stand-in for XNA Framework 3.1: the game loop and its components. Nothing is rendered; each
// frame's texts are printed as one line on standard output.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One, Two, Three, Four }

    public class GameTime
    {
        public GameTime(TimeSpan total, TimeSpan elapsed)
        {
            TotalGameTime = total;
            ElapsedGameTime = elapsed;
        }

        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
    }

    public class GameWindow
    {
        public string Title { get; set; }
    }

    public interface IGameComponent
    {
        void Initialize();
    }

    public class GameComponentCollection : Collection<IGameComponent>
    {
        internal Action<IGameComponent> Added;

        protected override void InsertItem(int index, IGameComponent item)
        {
            base.InsertItem(index, item);
            Added?.Invoke(item);
        }
    }

    public class GameComponent : IGameComponent, IDisposable
    {
        public GameComponent(Game game)
        {
            Game = game;
            Enabled = true;
        }

        public Game Game { get; private set; }
        public bool Enabled { get; set; }
        public int UpdateOrder { get; set; }
        public event EventHandler Disposed;

        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Game.Components.Remove(this);
                Disposed?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game) : base(game)
        {
            Visible = true;
        }

        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }
        public int DrawOrder { get; set; }
        public bool Visible { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        public virtual void Draw(GameTime gameTime) { }
    }

    public class GraphicsDeviceManager
    {
        private readonly Game game;

        public GraphicsDeviceManager(Game game)
        {
            this.game = game;
            game.graphicsManager = this;
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }

        internal GraphicsDevice CreateDevice()
        {
            GraphicsDevice device = new GraphicsDevice();
            device.Resize(PreferredBackBufferWidth, PreferredBackBufferHeight);
            return device;
        }

        public void ApplyChanges()
        {
            game.GraphicsDevice.Resize(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }
    }

    public class Game : IDisposable
    {
        /// <summary>
        /// Fixed step of 60 frames a second.
        /// </summary>
        private static readonly TimeSpan Step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        internal static long Frame;
        internal GraphicsDeviceManager graphicsManager;
        private readonly List<IGameComponent> notYetInitialized = new List<IGameComponent>();
        private bool initialized, exiting;
        private long frames;
        private string lastScreen;

        public Game()
        {
            Components = new GameComponentCollection();
            Components.Added = component =>
            {
                if (initialized)
                    component.Initialize();
                else
                    notYetInitialized.Add(component);
            };
            Content = new ContentManager(null, "");
            Window = new GameWindow();
        }

        public GameComponentCollection Components { get; private set; }
        public ContentManager Content { get; private set; }
        public GameWindow Window { get; private set; }
        public GraphicsDevice GraphicsDevice { get; private set; }

        /// <summary>
        /// Starts the game and runs it in real time at 60 frames a second until Exit, reading the
        /// pad from standard input.
        /// </summary>
        public void Run()
        {
            GamePad.StartReadingInput();
            Stopwatch clock = Stopwatch.StartNew();
            while (!exiting)
            {
                Tick();
                TimeSpan wait = TimeSpan.FromTicks(Step.Ticks * frames) - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
            }
        }

        /// <summary>
        /// Runs one frame, starting the game on the first call.
        /// </summary>
        public void Tick()
        {
            if (GraphicsDevice == null)
            {
                Frame = frames;
                GraphicsDevice = graphicsManager.CreateDevice();
                Initialize();
            }
            Frame = ++frames;
            GamePad.NextFrame();
            // This stub clears the screen before every Update, which also empties the recorded
            // frame draws and texts; XNA's Game clears nothing on its own.
            GraphicsDevice.Clear(Color.Black);
            // Total time is the frame count times the fixed step, however late a frame runs; no
            // extra Updates are made to catch up, unlike XNA's fixed-step loop.
            GameTime gameTime = new GameTime(TimeSpan.FromTicks(Step.Ticks * frames), Step);
            Update(gameTime);
            Draw(gameTime);

            string screen = string.Join(" | ", GraphicsDevice.FrameTexts.Select(t => t.Text)).Replace('\n', ' ');
            if (screen != lastScreen)
            {
                Console.WriteLine("[frame {0}] screen: {1}", frames, screen);
                lastScreen = screen;
            }
        }

        public void Exit()
        {
            exiting = true;
        }

        protected virtual void Initialize()
        {
            while (notYetInitialized.Count > 0)
            {
                IGameComponent component = notYetInitialized[0];
                notYetInitialized.RemoveAt(0);
                component.Initialize();
            }
            initialized = true;
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in Components.OfType<GameComponent>().Where(c => c.Enabled)
                         .OrderBy(c => c.UpdateOrder).ToList())
                component.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (DrawableGameComponent component in Components.OfType<DrawableGameComponent>().Where(c => c.Visible)
                         .OrderBy(c => c.DrawOrder).ToList())
                component.Draw(gameTime);
        }

        /// <summary>
        /// Only UnloadContent runs here and the components are not disposed, whereas XNA's
        /// Game.Dispose disposes the disposable components it holds.
        /// </summary>
        public void Dispose()
        {
            UnloadContent();
        }
    }
}
