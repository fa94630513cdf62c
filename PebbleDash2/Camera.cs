#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
#endregion

namespace PebbleDash2
{
  /// <summary>
  /// <para>Implements a basic camera for the 2D game.</para>
  /// <para>The camera is used to implement a window through which the game world is viewed. To draw the
  /// world correctly, with the correct offset etc., sprites must take the camera's coordinates into
  /// account and subtract them from their draw coordinates.</para>
  /// </summary>
  public class Camera : GameComponent
  {
    /// <summary>
    /// Anything the camera follows supplies its world position and how far from the screen centre
    /// it may drift before the camera re-targets it.
    /// </summary>
    public interface ICameraTarget
    {
      float GetLocationX();
      float GetLocationY();
      /// <summary>
      /// Fraction of half the screen size; 0.5 lets the target move 320 pixels horizontally or 180
      /// vertically from centre before the camera moves.
      /// </summary>
      float PercentageToleranceFromCentre();
    }

    #region Constants
    /// <summary>
    /// Half of a 1280x720 screen; x and y are the top-left corner, so adding these gives the view
    /// centre.
    /// </summary>
    private const int HalfScreenWidth = 640;
    private const int HalfScreenHeight = 360;
    /// <summary>
    /// Fraction of the remaining distance covered per millisecond, so the camera eases out: at 16
    /// ms a frame it closes about 2% of the gap.
    /// </summary>
    private const float Speed = 0.0013f;
    #endregion

    #region Fields
    private float xDest, yDest;
    private ICameraTarget target = null;
    private float targetTolerance;
    #endregion

    #region Properties
    private float x, y;
    #endregion

    #region Public Functions
    public int GetX()
    {
      return (int)(x);
    }

    public int GetY()
    {
      return (int)(y);
    }

    /// <summary>
    /// Position within a 64-pixel tile, e.g. x = 200 gives 8; negative x gives a negative offset.
    /// </summary>
    public float GetXOffset()
    {
      return (int)(x % Level.TileSize);
    }

    public float GetYOffset()
    {
      return (int)(y % Level.TileSize);
    }

    #endregion

    #region Xna Functions
    #region Constructor
    /// <summary>
    /// Creates a new Camera.
    /// </summary>
    /// <param name="game">Reference to the game that will own the camera.</param>
    public Camera(Game game)
      : base(game)
    {
    }
    #endregion

    public void SetFollowTarget(ICameraTarget followTarget)
    {
      target = followTarget;
      // The tolerance is read once here, so a target that changes it later is not picked up until
      // it is set again.
      targetTolerance = target.PercentageToleranceFromCentre();
    }

    public override void Initialize()
    {
      base.Initialize();
    }

    private void SetDestination(int xLoc, int yLoc)
    {
      xDest = xLoc;
      yDest = yLoc;
    }

    public override void Update(GameTime gameTime)
    {
      Microsoft.Xna.Framework.Input.GamePadState gamePadState = Game1.gamePadState;
      // The right thumbstick pans the destination by up to 10 pixels a frame, with Y inverted
      // because screen Y grows downward.
      this.xDest += gamePadState.ThumbSticks.Right.X * 10.0f;
      this.yDest -= gamePadState.ThumbSticks.Right.Y * 10.0f;

      float xDif, yDif, xSpeed, ySpeed;
      xDif = xDest - x;
      yDif = yDest - y;

      xSpeed = xDif * Speed;
      ySpeed = yDif * Speed;

      // Milliseconds is the whole-millisecond part of the frame time, so a frame of a second or
      // more moves by the remainder only.
      float xFrameMove = xSpeed * gameTime.ElapsedGameTime.Milliseconds;
      float yFrameMove = ySpeed * gameTime.ElapsedGameTime.Milliseconds;

      if (x != xDest)
        x += xFrameMove;

      if (y != yDest)
        y += yFrameMove;

      float targetX, targetY;
      float cameraCentreX, cameraCentreY;
      float xRatio, yRatio;

      if (target != null)
      {
        targetX = target.GetLocationX();
        targetY = target.GetLocationY();
        cameraCentreX = x + HalfScreenWidth;
        cameraCentreY = y + HalfScreenHeight;

        // Distance from centre as a fraction of half the screen: 0 at centre, 1 at the edge.
        xRatio = Math.Abs(targetX - cameraCentreX) / HalfScreenWidth;
        yRatio = Math.Abs(targetY - cameraCentreY) / HalfScreenHeight;

        if (xRatio > targetTolerance)
        {
          // Destination becomes the corner that puts the target dead centre, and easing then
          // carries the camera there.
          this.xDest = targetX - HalfScreenWidth;
        }

        if (yRatio > targetTolerance)
        {
          this.yDest = targetY - HalfScreenHeight;          
        }

      }

      base.Update(gameTime);
    }
    #endregion    
  }
}
