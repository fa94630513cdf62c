/*
 * Runs the title screen as a state machine: the logo drops and bounces into place, a pulsing
 * "press A" prompt shows over fireworks, the screen fades in, and then the main menu, options menu
 * and credits are swapped in as separate game components. Update advances the current state, reads
 * the shoulder buttons to step the chosen level, then checks whether a menu has finished. SaveData
 * supplies the highest unlocked level and the music and sound settings. When a level is picked,
 * CurrentState becomes Finished and SelectedLevel holds the choice for the owning code.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Fireworks;

namespace PebbleDash2
{
  public class Menu : Microsoft.Xna.Framework.DrawableGameComponent
  {
    /// <summary>
    /// ManageState moves through these in this order: Begin, LogoFalling, PressAToStart (skipped
    /// when save data is already loaded), FadeFromBlack, MenuSelectShow, MenuSelect; Update sets
    /// Finished.
    /// </summary>
    public enum State
    {
      Begin,
      LogoFalling,
      PressAToStart,
      FadeFromBlack,
      MenuSelectShow,
      MenuSelect,
      Finished
    }

    #region Constants

    /// <summary>
    /// Screen Y where the top of the logo comes to rest; each bounce clamps the logo back to it.
    /// </summary>
    const float LogoDestination = 110;

    private const int LogoLeft = 150;
    private const int LogoWidth = 816;
    const int LogoHeight = 103;

    /// <summary>
    /// Bound on the logo's wobble angle in radians, about 0.0245; UpdateLogoRotation reverses
    /// direction once the angle passes it.
    /// </summary>
    private const float MaxAngle = MathHelper.Pi / 128.0f;
		#endregion Constants

		#region Fields

		Rectangle screenRect = new Rectangle(0, 0, Game1.ScreenWidth, Game1.ScreenHeight);

    Microsoft.Xna.Framework.Content.ContentManager content;
    SpriteBatch spriteBatch;
    Texture2D texLogo, texBackground, texFade, texLevelSelect, texLevelThumb, texLB, texRB;
    /// <summary>
    /// The shoulder-button icons are drawn here, and the particles that fly off when the level
    /// changes start here too.
    /// </summary>
    Vector2 leftButtonPos = new Vector2(730, 270);
	  Vector2 rightButtonPos = new Vector2(1100, 270);
    Particles particleLB, particleRB;

    Effect fadeEffect;
    SpriteFont menuFont, levelSelectFont;

    Vector2 logoPos;
    Vector2 logoAcceleration;
    Vector2 logoVelocity;
    float alpha;
    Color alphaColour;
    /// <summary>
    /// Stores, per direction, the earliest game time in milliseconds at which a held shoulder
    /// button may step the level again.
    /// </summary>
    private MoveTimers moveTimers = new MoveTimers();
    /// <summary>
    /// The run of spaces leaves a gap in the text where the pulsing A button graphic is placed.
    /// </summary>
    private string pressAToStartString = "Press        to start.";
    Particles particles;
    Fireworks.Fireworks fireworks;
    PulseButton button;
    Color pressAColour;
    /// <summary>
    /// The order of these entries matches the cases in CheckMenus: 0 plays, 1 opens options, 2
    /// exits.
    /// </summary>
    string[] menuStrings = { "PLAY LEVEL", "OPTIONS", "EXIT GAME" };
    GenericMenu mainMenu, optionsMenu;
    Credits credits;

    float menuCentreOffset;
    /// <summary>
    /// angle is the current logo tilt in radians; angleDir is the amount added to it on each
    /// update.
    /// </summary>
    float angle, angleDir, menuScale;

    State state;
    uint selectedLevel;
    string levelString;

    GenericMenu.MenuOption[] menuOptions;
    
    private Random random = new Random();

    #endregion

    #region Properties
    public State CurrentState
    {
      get { return state; }
    }

    public uint SelectedLevel
    {
      get { return selectedLevel; }
    }
    
		#endregion

		#region Constructor
		public Menu(Game game) : base(game)
    {
      //so the HUD can draw on top of it
      DrawOrder = ZOrder.Menu;      
    }
		#endregion Constructor

		#region Public Functions

    /// <summary>
    /// Besides loading content, this sets the logo 150 pixels above the screen with a downward
    /// acceleration of 100 pixels per second squared. It also adds three particle systems to the
    /// game: boulder dust and the two shoulder-button icons.
    /// </summary>
    public override void Initialize()
    {
      content = new ContentManager(Game.Content.ServiceProvider, Game.Content.RootDirectory);
      spriteBatch = new SpriteBatch(Game.GraphicsDevice);

      texLogo = content.Load<Texture2D>("PebbleDashLogo");
      texBackground = content.Load<Texture2D>("menuBackground");
			texLevelSelect = content.Load<Texture2D>("levelSelect");
			texFade = content.Load<Texture2D>("frameInternal");
      texLB = content.Load<Texture2D>("XboxController\\leftshoulder");
      texRB = content.Load<Texture2D>("XboxController\\rightshoulder");
      
      fadeEffect = content.Load<Effect>("fade");
      menuFont = content.Load<SpriteFont>("MenuFont");
			levelSelectFont = content.Load<SpriteFont>("score");

      logoVelocity = new Vector2(0, 0);
      logoAcceleration = new Vector2(0, 100);
      logoPos = new Vector2(LogoLeft, -150);

      Camera camera = new Camera(Game);
      Texture2D particleTexture = content.Load<Texture2D>("boulderParticle");
      Game.Components.Add(particles = new Particles(Game, camera, particleTexture, 0.5f, 1.0f));
      Game.Components.Add(particleLB = new Particles(Game, camera, texLB, 0.5f, 0.5f));
      Game.Components.Add(particleRB = new Particles(Game, camera, texRB, 0.5f, 0.5f));
      pressAColour = Color.WhiteSmoke;
      pressAColour.A = 0;
      SoundManager.Get().PlayMenuMusic();

      // With save data already loaded and not cancelled, the logo starts at its resting place and
      // the menu begins at the fade, skipping the drop and the prompt.
      if (SaveData.IsLoaded && SaveData.WasCancelled == false)
      {
        logoPos.Y = LogoDestination;
        state = State.FadeFromBlack;
      }
      else
      {
        state = State.Begin;
      }

      base.Initialize();
    }

		/// <summary>
		/// Takes the particle systems and the main menu out of the game's component list so they
		/// stop updating and drawing after the menu is gone.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			Game.Components.Remove(particles);
			Game.Components.Remove(particleLB);
			Game.Components.Remove(particleRB);
			Game.Components.Remove(mainMenu);
			base.Dispose(disposing);
		}

		/// <summary>
		/// Accepts only levels from 1 up to both the unlocked level and Game1.NumLevels. Because
		/// the argument is unsigned, stepping left from 0 wraps to a huge value and fails the upper
		/// checks. For level 3 it loads the thumbnail "LevelImages\3" and sets the label "LEVEL:
		/// 3".
		/// </summary>
		private bool ChangeLevel(uint level)
		{
			if (level == 0 || level > SaveData.data.unlockedLevel || level > Game1.NumLevels)
			{
				return false;
			}
			selectedLevel = level;
			levelString = level.ToString();
			string posterString = String.Format("LevelImages\\{0}", levelString);
			levelString = "LEVEL: " + levelString;
			texLevelThumb = content.Load<Texture2D>(posterString);

			return true;          
		}

    private void ManageState(GameTime gameTime)
    {
      float deltaTime = (float)(gameTime.ElapsedGameTime.TotalSeconds);
      int x, y;

      switch (state)
      {
        case State.Begin:
          alpha = 0;
          alphaColour = new Color(0, 0, 0, 255);
          state = State.LogoFalling;
          break;
        case State.LogoFalling:
          // Simple Euler step in seconds: velocity is updated first, then position uses the new
          // velocity.
          logoVelocity += logoAcceleration * deltaTime;
          logoPos += logoVelocity * deltaTime;

          // On contact the velocity is reversed and halved, so a landing at 80 bounces up at 40,
          // then 20, and so on. The logo settles once its speed falls below 0.6.
          if (logoPos.Y > LogoDestination)
          {
            // Only hard impacts throw dust. Row 213 is the logo's bottom edge (110 + 103), and the
            // x position advances by a random 0 to 15 pixels across the logo's width.
            if (logoVelocity.Y > 30)
            {
              y = 213;
              for(x=LogoLeft; x<LogoLeft + LogoWidth; x+=random.Next(16))
              {
                particles.AddParticle(new Vector2(x, y), new Vector2(0, random.Next(20)), new Vector2(0, 20 + random.Next(20)), gameTime, 500);
              }
            }

            logoVelocity.Y = -0.5f * logoVelocity.Y;
            logoPos.Y = LogoDestination;

            if (logoVelocity.Y < 0.6f && logoVelocity.Y > -0.6f)
            {
              logoVelocity.Y = 0;
              menuScale = 0;
              angleDir = 0.001f;

              if (SaveData.IsLoaded && SaveData.WasCancelled == false)
              {
                state = State.FadeFromBlack;
              }
              else
              {
                state = State.PressAToStart;
              }
            }
          }
          break;
        case State.PressAToStart:
          // The fireworks and the A prompt are created on the first update in this state; later
          // updates advance the fireworks and add a new one with a chance of about 1 in 100.
          if (fireworks == null)
          {
            //create fireworks
            fireworks = new Fireworks.Fireworks(Game, fadeEffect);
            fireworks.Initialize();

            //create the button prompt
            Game.Components.Add(button = new PulseButton(Game, PulseButton.Button.A, PulseButton.StandardActions, new Vector2(750, 525)));
          }
          else
          {
            //update fireworks
            fireworks.Update(gameTime);

            if (random.Next(100) == 1)
            {
              fireworks.AddFirework();
            }
          }

          UpdateLogoRotation();

          // The prompt text fades in by one alpha step per update, so it takes 255 updates to
          // become fully opaque.
          if (pressAColour.A < 255)
          {
            pressAColour.A++;
          }

          // Pressing start removes the prompt, loads save data and drops the fireworks, which also
          // stops Draw from rendering them.
          if (Helpers.CheckButtonStarted() == true)
          {
            //destroy the button prompt
            if (button != null)
            {
              Game.Components.Remove(button);
              button.Dispose();
              button = null;
            }

            SaveData.Load();
            state = State.FadeFromBlack;
            fireworks = null;
          }
          break;
        case State.FadeFromBlack:
          // alpha climbs by 1 every 3000 ms and the black overlay uses 1 - alpha, so the scene
          // fades in over three seconds. The menu only appears once SaveData reports it is loaded
          // or cancelled.
          alpha += (float)gameTime.ElapsedGameTime.TotalMilliseconds / 3000.0f;
          if (alpha > 1.0f)
          {
            if (SaveData.IsLoaded || SaveData.WasCancelled)
            {
              // The highest unlocked level is selected by default.
              ChangeLevel(SaveData.data.unlockedLevel);
              alpha = 1.0f;
              state = State.MenuSelectShow;
              menuScale = 0;
            }            
          }
          alphaColour = new Color(0.0f, 0.0f, 0.0f, 1.0f-alpha);
          angleDir = 0.001f;
          break;
        case State.MenuSelectShow:
          // The main menu component is built here and the state moves straight on to MenuSelect.
          SwitchToMainMenu();
          state = State.MenuSelect;
          UpdateLogoRotation();

          menuScale += 0.001f * (float)gameTime.ElapsedGameTime.TotalMilliseconds;

          if(menuScale >= 1.0f)
          {
            menuScale = 1.0f;
            state = State.MenuSelect;
          }
          break;
        case State.MenuSelect:
          UpdateLogoRotation();

          // Advances at 0.05 pixels per millisecond and wraps at 550, so 548 plus a 100 ms step
          // gives 553, which wraps to 3.
          menuCentreOffset += 0.05f * (float)gameTime.ElapsedGameTime.TotalMilliseconds;

          if (menuCentreOffset >= 550.0f)
          {
            menuCentreOffset -= 550.0f;
          }
          break;
      }
    }

    /// <summary>
    /// Holding a shoulder button steps the level once and then repeats only after
    /// MoveTimers.MoveTimeWait milliseconds. A particle burst plays only when the step is accepted.
    /// </summary>
    private void CheckInput(GameTime gameTime)
    {
      if (Game1.gamePadState.Buttons.LeftShoulder == ButtonState.Pressed)
      {
        if (moveTimers.MoveLeft < gameTime.TotalGameTime.TotalMilliseconds)
        {
					moveTimers.MoveLeft = gameTime.TotalGameTime.TotalMilliseconds + MoveTimers.MoveTimeWait;

					// At level 1 this asks for 0, which ChangeLevel rejects, so no particle is
					// spawned.
					if(ChangeLevel(selectedLevel-1))
					{
						particleLB.AddParticle(leftButtonPos, new Vector2(-10, -10), new Vector2(0,-10), gameTime, leftButtonPos.Y  + 30);
					}
        }
      }

      if (Game1.gamePadState.Buttons.RightShoulder == ButtonState.Pressed)
      {
        if (moveTimers.MoveRight < gameTime.TotalGameTime.TotalMilliseconds)
        {
					moveTimers.MoveRight = gameTime.TotalGameTime.TotalMilliseconds + MoveTimers.MoveTimeWait;

					if(!ChangeLevel(selectedLevel+1))
						return;

					particleRB.AddParticle(rightButtonPos, new Vector2(10, -10), new Vector2(0,-10), gameTime, rightButtonPos.Y + 30);
        }
      }
    }

    /// <summary>
    /// Makes the angle swing back and forth within ±MaxAngle: at 0.001 per update it takes about 25
    /// updates to cross from zero to the limit.
    /// </summary>
    private void UpdateLogoRotation()
    {
      angle += angleDir;
      if (angle > MaxAngle || angle < -MaxAngle)
      {
        angleDir = -angleDir;
      }
    }

    /// <summary>
    /// State advances before input and menus are checked, so a menu finishing in this frame still
    /// sets Finished in the same update.
    /// </summary>
    public override void Update(GameTime gameTime)
    {
      ManageState(gameTime);
      CheckInput(gameTime);
      
      if (CheckMenus())
      {
        state = State.Finished;
      }

      base.Update(gameTime);
    }

    /// <summary>
    /// Called before any menu switch so that only one of the main menu, options menu or credits is
    /// active at a time.
    /// </summary>
    private void RemoveAllMenus()
    {
      Game.Components.Remove(optionsMenu);
      optionsMenu = null;
      Game.Components.Remove(mainMenu);
      mainMenu = null;
      Game.Components.Remove(credits);
      credits = null;
    }

    private void SwitchToMainMenu()
    {
      RemoveAllMenus();

      Game.Components.Add(mainMenu = new GenericMenu(Game, 
        spriteBatch, null, 
        menuFont, GenericMenu.DefaultMenuFromStrings(menuStrings),
        new Vector2(440, 120), 
        120, -1, true, 
        new Vector2(800, 620)));

      Helpers.SetPresenceMode(GamerPresenceMode.StuckOnAHardBit);
    }

    private void SwitchToOptionsMenu()
    {
      RemoveAllMenus();

      //menu options
      menuOptions = new GenericMenu.MenuOption[4];

      menuOptions[0] = new GenericMenu.ToggleMenuOption("MUSIC", "ON", "OFF", SaveData.data.musicOn);
      menuOptions[1] = new GenericMenu.ToggleMenuOption("SOUND", "ON", "OFF", SaveData.data.soundOn);
      menuOptions[2] = new GenericMenu.MenuOption("CREDITS");
      menuOptions[3] = new GenericMenu.MenuOption("OK");

      Game.Components.Add(
          optionsMenu = new GenericMenu(Game, spriteBatch, null,
              menuFont, menuOptions, new Vector2(440, 120), 80, 4, true, new Vector2(800, 620)));

      Helpers.SetPresenceMode(GamerPresenceMode.VersusComputer);
    }   

    private void SwitchToCredits()
    {
      // A fade transition is added first so it covers the swap to the credits.
      Game.Components.Add(new Transition.FadeInOut(Game));

      RemoveAllMenus();

      Game.Components.Add(credits = new Credits(Game));

      Helpers.SetPresenceMode(GamerPresenceMode.WatchingCredits);
    }

    /// <summary>
    /// Returns true when the main menu finishes with "play" (or -1) or "exit", which makes Update
    /// set Finished. Finished options and credits only switch menus and return false.
    /// </summary>
    private bool CheckMenus()
    {
      bool oldMusic, oldSound;

      if (mainMenu != null && mainMenu.CurrentState == GenericMenu.State.Finished)
      {
        int item = mainMenu.SelectedItem;

        switch (item)
        {
          case -1:
          case 0: //play level
            return true;
          case 1: //options
            SwitchToOptionsMenu();
            return false;
          case 2: //game exit
            Game.Exit();
            return true;
        }
      }
			if (optionsMenu != null && optionsMenu.CurrentState == GenericMenu.State.Finished)
			{
				switch (optionsMenu.SelectedItem)
				{
					// The music and sound toggles change in place, so finishing on them needs no
					// action here.
					case 0:
						break;
					case 1:
						break;
					case 2:
						SwitchToCredits();
						break;
					case 3:
						// The settings are saved only when something changed. A change to music
						// also starts or stops the menu music to match, while a change to sound
						// alone just saves.
						oldMusic = SaveData.data.musicOn;
						oldSound = SaveData.data.soundOn;
						SaveData.data.musicOn = (menuOptions[0] as GenericMenu.ToggleMenuOption).IsOn;
						SaveData.data.soundOn = (menuOptions[1] as GenericMenu.ToggleMenuOption).IsOn;

						if (oldMusic != SaveData.data.musicOn)
						{
						  if (SaveData.data.musicOn == false && SoundManager.Get().IsMusicPlaying())
							{
								SoundManager.Get().StopMusic();
							}
						  if (SaveData.data.musicOn && SoundManager.Get().IsMusicPlaying() == false)
						  {
						    SoundManager.Get().PlayMenuMusic();
						  }

						  SaveData.Save();

						}
						else if (oldSound != SaveData.data.soundOn)
						{
							SaveData.Save();
						}

						SwitchToMainMenu();

						break;
					case 4:
						SwitchToMainMenu();
						break;
				}
			}
			// When the credits end, the options menu is shown again.
			if (credits != null && credits.CurrentState == Credits.State.Finished)
			{
        SwitchToOptionsMenu();        
			}

      return false;
    }

    /// <summary>
    /// The fireworks render before the sprite batch, and the device is cleared to black between
    /// their pre-pass and their draw.
    /// </summary>
    public override void Draw(GameTime gameTime)
    {

      if (fireworks != null)
      {
        fireworks.DrawPreProcess();

        // Has to be black, otherwise for some reason everything turns red!
        GraphicsDevice.Clear(Color.Black);

        fireworks.Draw(gameTime);
      }

      spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.SaveState);
      
      // The logo rotates about (270, 57), is scaled by 1 + |angle| so it grows slightly while
      // tilting, and its Y position is nudged by the angle.
      spriteBatch.Draw(texLogo, new Vector2(logoPos.X + 270, logoPos.Y + 57 + angle), null, Color.White, angle, new Vector2(270, 57), 1 + Math.Abs(angle), SpriteEffects.None, 1.0f);

      // The Begin and LogoFalling states draw only the logo. The default branch covers
      // MenuSelectShow, MenuSelect and Finished, drawing the background with the logo again, the
      // level picker and its label.
      switch (state)
      {
        case State.FadeFromBlack:
          spriteBatch.Draw(texBackground, Vector2.Zero, Color.White);
          spriteBatch.Draw(texFade, Vector2.Zero, new Rectangle(0, 0, Game1.ScreenWidth, Game1.ScreenHeight), alphaColour);
          break;
        case State.PressAToStart:
				  spriteBatch.DrawString(levelSelectFont, pressAToStartString, new Vector2(550, 500), pressAColour);
          break;
        case State.Begin:
        case State.LogoFalling:
          break;
        default:
          spriteBatch.Draw(texBackground, Vector2.Zero, Color.White);
          spriteBatch.Draw(texLogo, new Vector2(logoPos.X + 270, logoPos.Y + 57 + angle), null, Color.White, angle, new Vector2(270, 57), 1 + Math.Abs(angle), SpriteEffects.None, 1.0f);
          
          // Each shoulder icon appears only when stepping that way could succeed: LB above level
          // 1, RB below the unlocked level.
          if (selectedLevel > 1)
            spriteBatch.Draw(texLB, leftButtonPos, Color.White);
          if (selectedLevel < SaveData.data.unlockedLevel)
            spriteBatch.Draw(texRB, rightButtonPos, Color.White);

          spriteBatch.Draw(this.texLevelThumb, new Vector2(715, 340), Color.White);
			    spriteBatch.Draw(this.texLevelSelect, new Vector2(690, 320), Color.White);
          TextDrawer.TextDrawer.DrawText(spriteBatch, this.levelSelectFont, this.levelString, new Rectangle(690, 260, 540, 40), TextDrawer.TextHorizontalAlignment.Center, TextDrawer.TextVerticalAlignment.Top, Color.WhiteSmoke);
          break;
      }

      spriteBatch.End();

      base.Draw(gameTime);
    }
    #endregion
  }
}
