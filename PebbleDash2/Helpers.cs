/*
 * Static helpers shared across screens. They set the presence on every signed-in gamer, open the
 * marketplace only in trial mode after Live and purchase checks, note which pad pressed A or Start
 * as Game1.CurrentPlayer, and hand out in-game music tracks. The music state (random, trackOrder,
 * nextTrack) is static and persists across calls; the order is shuffled once, on the first
 * request.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace PebbleDash2
{
	class Helpers
	{
		public static string[] InGameMusicTracks = { "GettingSafer", "InSearchOfTreasures" };
		static Random random = new Random();
		static int nextTrack = 0;
		static int[] trackOrder;

		public static void SetPresenceMode(GamerPresenceMode mode)
		{
			foreach (SignedInGamer gamer in Gamer.SignedInGamers)
			{
				if (gamer != null)
				{
					gamer.Presence.PresenceMode = mode;
				}
			}
		}

		public static void SetPresenceModeValue(GamerPresenceMode mode, int value)
		{
			foreach (SignedInGamer gamer in Gamer.SignedInGamers)
			{
				if (gamer != null)
				{
					gamer.Presence.PresenceMode = GamerPresenceMode.GamePlayValue;
					gamer.Presence.PresenceValue = value;
				}
			}
		}

		/// <summary>
		/// Returns false if a message box was queued or any exception was thrown, otherwise true,
		/// including outside trial mode where nothing is shown.
		/// </summary>
		public static bool ShowBuyMenu(Game game, PlayerIndex player)
		{
			try
			{
				if (Guide.IsTrialMode)
				{
					SignedInGamer gamer = Gamer.SignedInGamers[player];

					if (gamer == null || !gamer.IsSignedInToLive)
					{
						game.Components.Add(new GameMessageBox(game, "Please sign in with a Live Enabled account to purchase.",
																		true, false));
						return false;
					}

					if (!gamer.Privileges.AllowPurchaseContent)
					{
						game.Components.Add(new GameMessageBox(game, "This Live account is not allowed to purchase content.",
																		true, false));
						return false;
					}

					Guide.ShowMarketplace(player);
				}
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// check if menus should activate ie has user pressed down buttons
		/// </summary>
		/// <returns>true if buttons pressed</returns>
		public static bool CheckButtonStarted()
		{

			// Pads are checked from One to Four, so if several are pressed the lowest index
			// becomes CurrentPlayer.
			GamePadState[] pads = { GamePad.GetState(PlayerIndex.One), GamePad.GetState(PlayerIndex.Two), GamePad.GetState(PlayerIndex.Three), GamePad.GetState(PlayerIndex.Four) };

			for (int c = 0; c < 4; c++)
			{
				if (pads[c].IsConnected && (pads[c].Buttons.A == ButtonState.Pressed || pads[c].Buttons.Start == ButtonState.Pressed))
				{
					switch (c)
					{
						case 0:
							Game1.CurrentPlayer = PlayerIndex.One;
							break;
						case 1:
							Game1.CurrentPlayer = PlayerIndex.Two;
							break;
						case 2:
							Game1.CurrentPlayer = PlayerIndex.Three;
							break;
						case 3:
							Game1.CurrentPlayer = PlayerIndex.Four;
							break;
					}
					return true;
				}
			}
			return false;
		}

		public static string GetNextMusicTrack()
		{
			/// randomize music track list if not done before
			if (null == trackOrder)
			{
				// Starts as the identity order 0..n-1 before the shuffle below.
				trackOrder = new int[InGameMusicTracks.Length];
				for (int c = 0; c < InGameMusicTracks.Length; c++)
				{
					trackOrder[c] = c;
				}

				// random.Next(c + 1) returns 0..c, so an element may also stay where it is and
				// every order is equally likely.
				for (int c = InGameMusicTracks.Length - 1; c >= 0; c--)
				{
					int temp = trackOrder[c];
					// swapWith is between 0 and c inclusive.
					int swapWith = random.Next(c + 1);
					trackOrder[c] = trackOrder[swapWith];
					trackOrder[swapWith] = temp;
				}
			}

			// nextTrack is incremented before use, so the first call returns trackOrder[1]. With
			// two tracks this goes 1, 0, 1, … through the shuffled order.
			nextTrack++;
			if (nextTrack >= InGameMusicTracks.Length)
			{
				nextTrack = 0;
			}

			return InGameMusicTracks[trackOrder[nextTrack]];
		}
	}
}
