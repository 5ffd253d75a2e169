using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Intervals;
using AngelXNA.UI;

namespace TBS
{
  /// <summary>
  /// Utility class for transitions from one camera to another
  /// </summary>
  public class TransitionCamera : Camera
  {
    #region Instance
    /// <summary>
    /// A single shared instance is reused for every transition. The constructor values are
    /// placeholders until Transition copies the source camera's state.
    /// </summary>
    private static TransitionCamera m_instance = new TransitionCamera(10, 10, Vector3.One * 10.0f, Vector3.One * -10.0f);
    public static TransitionCamera Instance { get { return m_instance; } }
    #endregion

    /// <summary>
    /// Not null when a transition should happen (while updating)
    /// </summary>
    private Vector3Interval m_pos;

    public delegate void TransitionFinished(TransitionCamera camera);
    /// <summary>
    /// Function to call when the transition has finished happening
    /// </summary>
    protected TransitionFinished m_finishedFunc;

    public override Actor FollowActor
    {
      get { return null; }
    }
    public override Vector2 FollowOffset
    {
      get { return Vector2.Zero; }
    }

    protected TransitionCamera(int aiWindowWidth, int aiWindowHeight, Vector3 aPosition, Vector3 aViewCenter)
      : base(aiWindowWidth, aiWindowHeight, aPosition, aViewCenter) { }

    /// <summary>
    /// Start a camera transition between two cameras.
    /// </summary>
    /// <param name="from">Beginning camera</param>
    /// <param name="to">Ending camera</param>
    /// <param name="duration">in seconds</param>
    /// <param name="finishedFunc">Function to call when the camera transition finishes</param>
    public void Transition(Camera from, Camera to, float duration, TransitionFinished finishedFunc)
    {
      // The source camera's view is copied first, so the first frame matches the camera being
      // replaced.
      _windowWidth = from.WindowWidth;
      _windowHeight = from.WindowHeight;
      _position = from.Position;
      _viewCenter = from.ViewCenter;

      ZoomEnabled = false;
      // Only position is interpolated. The view center stays at the source value.
      m_pos = new Vector3Interval(from.Position, to.Position, duration, true);
      m_finishedFunc = finishedFunc;

      RecalculateMatrices();
      World.Instance.Camera = this;
      // Cleared so this camera does not track an actor during the move.
      m_followActor = null;
    }

    /// <summary>
    /// The transition camera does not update the world's camera extents
    /// </summary>
    public override bool UpdateCameraExtents()
    {
      return false;
    }

    /// <summary>
    /// Update the stuff
    /// </summary>
    /// <param name="aTime"></param>
    public override void Update(GameTime aTime)
    {
      //Don't update while paused
      if (World.Instance.GameManager != null)
      {
        Screen cur = World.Instance.GameManager.GetCurrentScreen();
        if (cur != null && cur.IsPaused()) { return; }
      }

      float dt = (float)aTime.ElapsedGameTime.TotalSeconds;
      Position = m_pos.Step(dt);
      // The callback fires once when the interval stops. It is cleared before the call, so it does
      // not fire again on later frames.
      if (m_finishedFunc != null && m_pos.ShouldStep == false)
      {
        TransitionFinished finished = m_finishedFunc;
        m_finishedFunc = null;
        finished(this);
      }
      base.Update(aTime);
    }
  }
}
