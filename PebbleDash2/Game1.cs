/*
 * Runs the game's top-level state machine. It opens the main menu at startup and, once a level is
 * chosen, replaces the menu with a camera and a level. Each frame it watches the player to raise
 * the death menu or the level-complete box, or to advance to the next level. Pause, death and
 * message overlays are added as game components, and Update checks whether each is still in
 * Components to tell whether it has been dismissed. In trial mode play is capped at the trial
 * levels by a buy-now box, and dismissing that box returns to the main menu.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace PebbleDash2
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        #region Static members
        /// <summary>
        /// Every gamepad read and the vibration reset in this class use this index, and it starts
        /// as Four.
        /// </summary>
        public static PlayerIndex CurrentPlayer = PlayerIndex.Four;

        static string[] pauseMenuStrings = new string[] { "CONTINUE", "RESTART", "EXIT" };
        static string[] deathMenuStrings = new string[] { "RESTART", "EXIT" };
        static string[] completedMenuStrings = new string[] { "NEXT LEVEL" };
        /// <summary>
        /// Passed only to the pause menu, as its last constructor argument.
        /// </summary>
        private Vector2 pauseMenuBuyNowPos = new Vector2(850, 600);

        /// <summary>
        /// Update acts only in MenuScreen and InGame, and PauseGame refuses to open in MenuScreen,
        /// LoadingContent, NagScreen and Credits.
        /// </summary>
        private enum GameState
        {
            MenuScreen,
            LoadingContent,
            StartGame,
            PostStartGame,
            InGame,
            WaitingForComboStars,
            GameFinished,
            NagScreen,
            Credits,
            CompletedGame
        }

        /// <summary>
        /// StartGame refuses any level above this in trial mode, and NextLevel clamps a trial
        /// player to this value plus one.
        /// </summary>
        private const int NumTrialLevels = 7;
        /// <summary>
        /// Once NextLevel steps past this value, it shows the congratulation box instead of loading
        /// a level.
        /// </summary>
        public const UInt32 NumLevels = 30;
        public const int ScreenWidth = 1280;
        public const int ScreenHeight = 720;
        #endregion

        #region Members
        GraphicsDeviceManager graphics;

        SpriteBatch spriteBatch;
        Texture2D texPauseMenu;
        Texture2D texOverlay;
        SpriteFont fontPauseMenu;
        SpriteFont fontMenu;

        Menu menu;
        Camera camera;
        Level level;
        GenericMenu pauseMenu;
        GenericMenu deathMenu;
        GameMessageBox completedMenu;
        GameMessageBox buyNowMenu;

        MoveTimers moveTimes;

        GameState state;

        /// <summary>
        /// Makes pausing edge-triggered: Start must be seen released before another press can open
        /// the pause menu.
        /// </summary>
        bool startButtonReleased = true;
        /// <summary>
        /// While a message box is showing, Update replaces this with a default state that has no
        /// buttons pressed, so anything reading it sees no input.
        /// </summary>
        public static GamePadState gamePadState;

        uint curLevelNum;

        GamerServicesComponent gamerServices;

        double nextLevelLoadTime;
        #endregion

        #region Construction
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            Window.Title = "PebbleDash 2";

            // Kept in a field so Update can pump it directly while the pause menu has frozen the
            // other components.
            Components.Add(gamerServices = new GamerServicesComponent(this));
        }
        #endregion

        #region Initialize
        protected override void Initialize()
        {
            graphics.PreferredBackBufferWidth = ScreenWidth;
            graphics.PreferredBackBufferHeight = ScreenHeight;
            // Applies the back-buffer size before the menu and other components are created.
            graphics.ApplyChanges();

            SaveData.CreateSaveDataObject(this);

            ShowMainMenu();

            base.Initialize();
        }

        /// <summary>
        /// Components are removed before they are disposed so the game stops updating and drawing
        /// them. The fields are then nulled, so a second call does nothing and other code can test
        /// for a live level.
        /// </summary>
        void CleanupObjects()
        {
            if (camera != null)
            {
                Components.Remove(camera);
                camera.Dispose();
                camera = null;
            }
            if (level != null)
            {
                Components.Remove(level);
                level.Dispose();
                level = null;
            }
        }
        /// <summary>
        /// Returns false when trial mode blocks the level. For example, levelNum 8 in trial raises
        /// the nag box and sets NagScreen, while level 7 loads normally. The fade transition is
        /// added in both cases.
        /// </summary>
        bool StartGame(uint levelNum)
        {
            Components.Add(new Transition.FadeInOut(this));
            if (levelNum > NumTrialLevels && Guide.IsTrialMode)
            {
                Components.Add(buyNowMenu = new GameMessageBox(this, "No more levels are available in the trial version.", true, true));
                state = GameState.NagScreen;

                return false;
            }
            else
            {
                // Old objects are cleared first, so a restart of the same level builds a fresh
                // camera and level.
                CleanupObjects();

                camera = new Camera(this);
                level = new Level(this, camera);
                Components.Add(camera);
                Components.Add(level);

                curLevelNum = levelNum;
                level.LoadLevel(levelNum);
                camera.SetFollowTarget(level.Player);

                state = GameState.InGame;
                return true;
            }
        }
        /// <summary>
        /// The fade runs only when leaving a level, not at startup, because level is still null
        /// during Initialize.
        /// </summary>
        void ShowMainMenu()
        {
            if (level != null)
            {
                Components.Add(new Transition.FadeInOut(this));
            }

            CleanupObjects();

            Components.Add(menu = new Menu(this));
            state = GameState.MenuScreen;
        }
        #endregion

        #region Content Loading
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            texPauseMenu = Content.Load<Texture2D>("pausemenu");
            fontPauseMenu = Content.Load<SpriteFont>("score");

            texOverlay = Content.Load<Texture2D>("frameInternal");
            fontMenu = Content.Load<SpriteFont>("MenuFont");
        }

        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// A linear scan by type that is true while any FadeInOut is still in Components.
        /// </summary>
        bool TransitionFadeActive()
        {
            for (int i = 0; i < Components.Count; i++)
            {
                if(Components[i] as Transition.FadeInOut != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Same scan for GameMessageBox, which Update uses to blank input and tear down the pause
        /// menu.
        /// </summary>
        bool MessageBoxActive()
        {
           for (int i = 0; i < Components.Count; i++)
            {
                if(Components[i] as GameMessageBox != null)
                    return true;
            }

            return false;
       }
        #endregion

        /// <summary>
        /// Trial example: at level 7 the number becomes 8, which is not above 8, so StartGame(8)
        /// shows the nag box. At 8 it becomes 9 and is clamped back to 8. In the full game, 30
        /// becomes 31, which is above NumLevels, so the congratulation box is shown and the number
        /// is reset to 30.
        /// </summary>
        void NextLevel()
        {
            curLevelNum++;

            if (Guide.IsTrialMode && curLevelNum > NumTrialLevels + 1)
            {
                curLevelNum = NumTrialLevels + 1;
            }

            if (curLevelNum > NumLevels)
            {
                //Congrats!!
                Components.Add(buyNowMenu = new GameMessageBox(this, "Congratulations on mastering all the PebbleDash levels!",
                    true, false));

                curLevelNum = NumLevels;
                state = GameState.CompletedGame;
            }
            else
            {
                //Next level!!
                StartGame(curLevelNum);

                // Saves only when the new number exceeds the stored unlocked level, so replaying
                // an earlier level never lowers it.
                if(curLevelNum > SaveData.data.unlockedLevel)
                {
                    SaveData.data.unlockedLevel = curLevelNum;
                    SaveData.Save();
                }
            }
        }

        /// <summary>
        /// Paused means the pause menu is present and nothing has been selected yet, which is
        /// SelectedItem -1.
        /// </summary>
        public bool IsPaused()
        {
            if (Components.Contains(pauseMenu) && pauseMenu.SelectedItem == -1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Does nothing while any other overlay, fade or message box is present, so overlays never
        /// stack.
        /// </summary>
        void PauseGame()
        {
            if (Components.Contains(pauseMenu) || Components.Contains(deathMenu) ||
                Components.Contains(completedMenu) || TransitionFadeActive() || MessageBoxActive())
                return;

            switch (state)
            {
                case GameState.MenuScreen:
                case GameState.LoadingContent:
                case GameState.NagScreen:
                case GameState.Credits:
                    return;
                default:
                    // Stops rumble so the pad does not keep vibrating behind the pause menu.
                    GamePad.SetVibration(CurrentPlayer, 0, 0);

					Components.Add(pauseMenu = new GenericMenu(this, spriteBatch, texPauseMenu, fontPauseMenu,
                        GenericMenu.DefaultMenuFromStrings(pauseMenuStrings),
						new Vector2((Game1.ScreenWidth) / 4, (Game1.ScreenHeight) / 4), 100, 0, true, pauseMenuBuyNowPos));
                    break;
            }
        }

        #region Update and Draw
        protected override void Update(GameTime gameTime)
        {
            // Only the message box should react while it is up, so the pause menu is removed and
            // input is blanked.
            if (!MessageBoxActive())
            {
                gamePadState = GamePad.GetState(CurrentPlayer);
            }
            else
            {
                if (pauseMenu != null)
                {
                    Components.Remove(pauseMenu);
                    pauseMenu.Dispose();
                    pauseMenu = null;
                }
                gamePadState = new GamePadState();
            }

            switch(state)
            {
                case GameState.MenuScreen:
                    // The finished menu is removed before the level starts and disposed
                    // afterwards, using its SelectedLevel.
                    if(menu != null && menu.CurrentState == Menu.State.Finished)
                    {
                        Components.Remove(menu);
                        StartGame(menu.SelectedLevel);
                        menu.Dispose();
                        menu = null;
                    }
                    break;
                case GameState.InGame:
                    //Check for pause game
                    if (gamePadState.Buttons.Start == ButtonState.Released)
                        startButtonReleased = true;

                    // Pausing needs a fresh Start press after the moveTimes.Paused cooldown, with
                    // no death or completion overlay showing. An open Guide forces a pause
                    // regardless of these conditions.
                    if (((gamePadState.Buttons.Start == ButtonState.Pressed &&
                        startButtonReleased &&
                        moveTimes.Paused < gameTime.TotalGameTime.TotalMilliseconds &&
                        deathMenu == null && completedMenu == null))
                        || Guide.IsVisible)
                    {
                        PauseGame();
                        startButtonReleased = false;
                        // Sets the next moment a Start press may pause, MoveTimers.MoveTimeWait
                        // milliseconds from now.
                        moveTimes.Paused = gameTime.TotalGameTime.TotalMilliseconds + MoveTimers.MoveTimeWait;
                    }

                    //Check for death (load up menu)
                    if (level.Player.IsAlive == false && !level.Player.CompletedLevel)
                    {
                        if (deathMenu == null)
                        {
                            Components.Add(deathMenu = new GenericMenu(this, spriteBatch, texPauseMenu, fontPauseMenu,
                                GenericMenu.DefaultMenuFromStrings(deathMenuStrings),
                                new Vector2((Game1.ScreenWidth) / 4, (Game1.ScreenHeight) / 4), 100, 0, false, Vector2.Zero));
                        }
                        else if (deathMenu.CurrentState == GenericMenu.State.Finished)
                        {
                            // Item 0 restarts the current level and item 1 returns to the main
                            // menu.
                            if (deathMenu.SelectedItem == 0)
                                StartGame(curLevelNum);
                            else if (deathMenu.SelectedItem == 1)
                                ShowMainMenu();

                            //Disable death overlay
                            Components.Remove(deathMenu);
                            // ShowMainMenu leaves level null, which is why the completion check
                            // below tests level first.
                            deathMenu = null;
                        }
                    }
                    //Check for level completion
                    if (level != null &&
                        level.Player.CompletedLevel)
                    {
                        if (completedMenu == null)
                        {
                            // The box counts as dismissed once it leaves Components; on a later
                            // frame that triggers NextLevel.
                            Components.Add(completedMenu = new GameMessageBox(this, "Level Complete!", true, false));
                        }
                        else if (!Components.Contains(completedMenu))
                        {
                            completedMenu = null;
                            NextLevel();
                        }
                        
                    }
                    break;
            }

            //Return to the main menu once the "buy now" message is dismissed.
            if (buyNowMenu != null)
            {
                // The nag box and the congratulation box share this field, so dismissing either
                // one returns to the main menu.
                if (!Components.Contains(buyNowMenu))
                {
                    ShowMainMenu();
                    buyNowMenu = null;
                }
            }

            // While the pause menu is open, base.Update is skipped so the level and other
            // components freeze. The pause menu is updated by hand, and gamerServices is pumped so
            // the Guide keeps working.
            if (Components.Contains(pauseMenu))
            {
                pauseMenu.Update(gameTime);
                if (pauseMenu.CurrentState == GenericMenu.State.Finished)
                {
                    switch (pauseMenu.SelectedItem)
                    {
                        case 0:
                            //Continue
                            break;
                        case 1:
                            //Restart level
                            StartGame(curLevelNum);
                            break;
                        case 2:
                            //Main menu (or buy now)
                            ShowMainMenu();
                            break;
                        // Reached when the Guide opened the menu and no item was chosen.
                        case -1:
                            //Guide.IsVisible
                            break;
                    }
                    Components.Remove(pauseMenu);
                    pauseMenu = null;
                    // Normal updating resumes on the same frame the menu closes.
                    base.Update(gameTime);
                }
                else
                {
                    gamerServices.Update(gameTime);
                }
            }
            else
            {
                base.Update(gameTime);
            }

            //Update the sound manager!
            SoundManager.Get().Update();
        }

        protected override void Draw(GameTime gameTime)
        {
			// The level's optional light and fireworks passes run before the back buffer is
			// cleared and the components draw.
			if (level != null)
			{
				if (level.CavernLight != null)
				{
					level.CavernLight.DrawLight();
				}
				if (level.FireWorks != null)
				{
					level.FireWorks.DrawPreProcess();
				}
			}

            GraphicsDevice.Clear(Color.Black);

            base.Draw(gameTime);
        }
        #endregion
    }
}
