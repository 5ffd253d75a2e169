/*
 * Runs a hauntable rice paddy that holds MAX_TURNS turns of rice and shows one still Idle_N frame
 * per remaining turn. At each turn start, when GetPlayer() owns it and it hasn't burned this turn,
 * it schedules DecrementTurnsLeft and then the rice text. DecrementTurnsLeft pays RICE_PER_TURN to
 * the owner and plays a burn effect; EndTurn clears Burned. When turns reach zero, haunting is
 * torn down and ownership reset to TeamColor.Max. Two helper effect actors follow the paddy in and
 * out of the "Flames" layer, and the paddy registers with RicePaddyOutliner between StartGame and
 * EndGame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.PlacementTool;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.Util;
using AngelXNA.UI;

using Microsoft.Xna.Framework.Input;
using TBS.Properties;


namespace TBS
{
  [APTCategoryAttribute("HauntBuildings")]
  [APTExportAttribute()]
  [APTSizeConstrainProportionAttribute(false)]
  public class RicePaddy : BuildingHauntable
  {
    // ----------------------------------------
    // STATICS

    public static readonly int RICE_PER_TURN = 25;
    public static readonly int MAX_TURNS = 6;

    public static readonly float RICE_UPDATE_START_DELAY = .2f;
    public static readonly float RICE_UPDATE_DELAY = .6f;
    public static readonly float RICE_MESSAGE_DELAY = .3f;

    // ----------------------------------------
    // MEMBERS

    public bool Burned { get; set; }
    /// <summary>
    /// While true, Size writes are ignored. The constructor unlocks it only around the first sprite
    /// load, and StartGame unlocks it again.
    /// </summary>
    private bool m_bSizeLocked = true;

    protected SpritePart m_basePaddyPart;
    protected float m_startEffectTime;
    private SpriteActor m_fxActor;
    /// <summary>
    /// Plays the burn animation at the sprite part of the turn being consumed. Like m_fxActor, it
    /// is created only outside the editor.
    /// </summary>
    private SpriteActor m_burnAnimActor;

    public int TurnsLeft
    {
      get
      {
        return m_turnsLeft;
      }
      set
      {
        m_turnsLeft = value;

        // Values of 6 or more show Idle_6 and values of 0 or less show Idle_0. Each animation is
        // stopped so the paddy shows a fixed frame.
        if (m_turnsLeft >= 6)
        {
          PlayAnim("Idle_6", true);
          SpriteObject.Stop();
        }
        else if (m_turnsLeft == 5)
        {
          PlayAnim("Idle_5", true);
          SpriteObject.Stop();
        }
        else if (m_turnsLeft == 4)
        {
          PlayAnim("Idle_4", true);
          SpriteObject.Stop();
        }
        else if (m_turnsLeft == 3)
        {
          PlayAnim("Idle_3", true);
          SpriteObject.Stop();
        }
        else if (m_turnsLeft == 2)
        {
          PlayAnim("Idle_2", true);
          SpriteObject.Stop();
        }
        else if (m_turnsLeft == 1)
        {
          PlayAnim("Idle_1", true);
          SpriteObject.Stop();
        }
        else if (m_turnsLeft <= 0)
        {
          PlayAnim("Idle_0", true);
          SpriteObject.Stop();
        }
      }
    }
    private int m_turnsLeft = MAX_TURNS;

    public void DecrementTurnsLeft()
    {
      // Captured before decrementing so the burn effect plays only if rice was left.
      bool playEffect = TurnsLeft > 0;

      TurnsLeft--;

      if (m_owningTeam != UnitArchetype.TeamColor.Max && UnitOwner.Players[(int)m_owningTeam] != null)
      {
        // The owner is paid before ownership is reset below, so the last turn of rice still
        // reaches the previous owner.
        UnitOwner.Players[(int)m_owningTeam].Rice += RICE_PER_TURN;
        World.Instance.SoundManager.PlayInGameSound("2D_GainCashRice", UnitOwner.Players[(int)m_owningTeam]);
      }

      if (m_turnsLeft == 0)
      {
        DisableHaunting();
      }

      // Example: going from 6 to 5 turns places the burn effect at part 6's offset, but only if
      // the sprite has at least 7 parts.
      if (playEffect && (m_turnsLeft + 1) < SpriteObject.Parts.Count)
      {
        m_burnAnimActor.Position = Position + SpriteObject.Parts[m_turnsLeft + 1].PositionOffset;
        m_burnAnimActor.Size = Size;
        m_burnAnimActor.PlayAnim("Rice_Burn", false);
      }

      if (TurnsLeft == 0)
      {
        m_owningTeam = UnitArchetype.TeamColor.Max;
      }
      // Stops StartTurn from scheduling another burn until EndTurn resets this.
      Burned = true;
    }

    /// <summary>
    /// Removes up to numTurns turns at once and returns the rice amount without crediting anyone.
    /// Example: with 2 turns left, a request for 3 takes 2, empties the paddy and returns 50.
    /// </summary>
    public int StealRice(int numTurns)
    {
      if ( numTurns > TurnsLeft )
	      numTurns = TurnsLeft;

      TurnsLeft -= numTurns;

      if (m_turnsLeft == 0)
      {
        DisableHaunting();
        m_owningTeam = UnitArchetype.TeamColor.Max;
      }

      return numTurns * RICE_PER_TURN;
    }

    public void ShowRiceGained()
    {
      DamageNumber.Rice(RICE_PER_TURN, m_burnAnimActor.Position);
    }

    public override Vector2 Size
    {
      get
      {
        return base.Size;
      }
      set
      {
        // Writes are dropped while locked, so only the initial sprite load and post-StartGame code
        // can resize the paddy.
        if (!m_bSizeLocked)
        {
          base.Size = value;
        }
      }
    }

    public override string GetInfoString()
    {
      return "";
    }

    public RicePaddy()
      : base()
    {
      m_terType = Terrain.Types.RICE_PADDY;

      // The first time we load the ASE we actually want a size change
      m_bSizeLocked = false;

      LoadASEFile("Anims\\Buildings\\rice_paddy.ase", true);

      m_bSizeLocked = true;

      // Goes through the property setter so the Idle_6 frame is shown from the start.
      TurnsLeft = MAX_TURNS;

      m_flameOffset = new Vector2(0, 1.25f);

      // The effect actors exist only outside the editor; AddedToWorld, RemovedFromWorld, Update
      // and EndGame check them for null.
      if (!World.Instance.IsEditor)
      {
        m_fxActor = new SpriteActor();
        m_fxActor.LoadASEFile("Anims/EFX/new_poof.ase", true);

        m_burnAnimActor = new SpriteActor();
        m_burnAnimActor.LoadASEFile("Anims\\EFX\\rice_paddy_BURN.ase", true);
      }
    }

    public override void StartGame()
    {
      base.StartGame();

      m_bSizeLocked = false;

      if (m_basePaddyPart == null)
      {
        m_basePaddyPart = SpriteObject.FindPart("Buildings\\rice_paddy");
      }

      m_selectOffset = new Vector2(0, .5f);

      ApplyEffectsTints();
      RicePaddyOutliner.Instance.Register(this);
    }

    public override void StartTurn()
    {
      base.StartTurn();
      // Only the paddy's own team collects, and only once per turn because of Burned.
      if (!Burned && ScreenPlayLevel.GetPlayer() != null &&
          ScreenPlayLevel.GetPlayer().TeamColor == m_owningTeam)
      {
        if (m_turnsLeft > 0)
        {
          // The burn runs at 0.3 and the rice text at 0.35, so the number appears just after the
          // burn starts.
          DelegateSequencer.AddStartTurn(DelegateSequencer.StartTurnDelegateCategory.RiceBurn,
                                         this, StartTurnRiceBurnFX, .3f);
          DelegateSequencer.AddStartTurn(DelegateSequencer.StartTurnDelegateCategory.RiceText,
                                         this, StartTurnRiceText, .35f);
        }
        else
        {
          // An owned but empty paddy gives up its haunting and its owner here instead of paying
          // out.
          DisableHaunting();
          m_owningTeam = UnitArchetype.TeamColor.Max;
        }
      }
    }

    private void StartTurnRiceBurnFX(Actor source)
    {
      DecrementTurnsLeft();
    }

    private void StartTurnRiceText(Actor source)
    {
      ShowRiceGained();
    }

    public override void EndGame()
    {
      base.EndGame();

      if (m_fxActor != null && m_fxActor.SpriteObject != null)
      {
        // Clears the sprite's back-reference to its actor for both helper effects.
        m_fxActor.SpriteObject.Actor = null;
      }
      if (m_burnAnimActor != null && m_burnAnimActor.SpriteObject != null)
      {
        m_burnAnimActor.SpriteObject.Actor = null;
      }

      RicePaddyOutliner.Instance.Unregister(this);
    }

    public override void EndTurn()
    {
      base.EndTurn();
      Burned = false;
    }

    public override void OnHaunted()
    {
      base.OnHaunted();

      // The poof and flame appear later through a start-turn callback in the Haunt category, after
      // a 0.75 delay.
      DelegateSequencer.AddStartTurn(DelegateSequencer.StartTurnDelegateCategory.Haunt, this,
                                     StartTurnHauntFX, .75f);

      ApplyEffectsTints();
    }

    private void StartTurnHauntFX(Actor source)
    {
      // Centres the poof half the paddy's height above its position.
      m_fxActor.Position = new Vector2(Position.X, Position.Y + (Size.Y * .5f));
      m_fxActor.PlayAnim("POOF", false);

      AddFlameActor(true);
    }

    protected void ApplyEffectsTints()
    {
      if (m_owningTeam != UnitArchetype.TeamColor.Max)
      {
        // The whole paddy gets the team tint in Overlay mode, and the burn actor tints only its
        // "flameball_grey" parts.
        TintColorBlendMode(UnitArchetype.s_effectsTints[(int)m_owningTeam],
                           SpritePart.ColorBlendMode.Overlay);
        m_burnAnimActor.TintPartsMatching(UnitArchetype.s_effectsTints[(int)m_owningTeam], "flameball_grey");
        // for flame actors
        Shrine.TintPoof(m_fxActor, m_owningTeam);

      }
    }

    public override void AddedToWorld()
    {
      base.AddedToWorld();

      if (m_fxActor != null)
      {
        World.Instance.Add(m_fxActor, "Flames");
      }
      if (m_burnAnimActor != null)
      {
        World.Instance.Add(m_burnAnimActor, "Flames");
      }
    }

    public override void RemovedFromWorld()
    {
      base.RemovedFromWorld();

      if (m_fxActor != null)
      {
        World.Instance.Remove(m_fxActor);
      }
      if (m_burnAnimActor != null)
      {
        World.Instance.Remove(m_burnAnimActor);
      }
    }

    public override void  Update(Microsoft.Xna.Framework.GameTime aTime)
    {
 	    base.Update(aTime);

      if  (m_fxActor != null)
      {
        // The helper actors are shown only while their one-shot animation plays, so finished
        // effects disappear.
        m_fxActor.Visible = m_fxActor.SpriteObject.IsPlaying;
      }
      if (m_burnAnimActor != null)
      {
        m_burnAnimActor.Visible = m_burnAnimActor.SpriteObject.IsPlaying;
      }
    }

    public override void Render(Camera aCamera, Microsoft.Xna.Framework.Graphics.GraphicsDevice aDevice)
    {
      // Don't render if we're culled.
      BoundingBox2D bb = BoundingBox;
      // Skips all drawing, gleam included, when the bounding box is outside the camera.
      if (aCamera.ShouldCull(ref bb))
      {
        return;
      }

      if (SpriteObject == null)
      {
        base.Render(aCamera, aDevice);
      }
      else
      {
        // Draws the sprite directly at the paddy's position with unit scale.
        SpriteObject.Render(aCamera, aDevice, Position, Vector2.One);
      }

      if (m_targetingState == TargetingState.GLEAM)
      {
        UnitGleamUtil.Instance.RenderGleamFor(this, false, aCamera, aDevice);
      }
    }

    public override bool StartBatchRender(Camera aCamera)
    {
      // Returns false when there is no current animation to batch.
      SpriteAnim anim = m_sprite.GetCurrentAnim();
      if (null != anim)
      {
        anim.StartBatch(aCamera);
        return true;
      }
      else
      {
        return false;
      }
    }

    public override bool IsPossibleTarget(UnitAction.Types actionType, Unit targeter)
    {
      if (targeter == null)
      {
        return false;
      }
      else if (actionType == UnitAction.Types.STEAL_RICE && TurnsLeft > 0)
      {
        return true;
      }
      else
      {
        return base.IsPossibleTarget(actionType, targeter);
      }
    }

    public override bool IsHauntable()
    {
      return TurnsLeft > 0;
    }

    public override void CreatePhysics()
    {
      // Does not call the base. Haunt collision exists only while rice remains, matching
      // IsHauntable.
      if (TurnsLeft > 0)
      {
        CreateHauntCollision();
      }
    }

    public override void DestroyPhysics()
    {
      DestroyHauntCollision();
    }

    private void DisableHaunting()
    {
      // Captures the occupier first, because the haunting state is about to be torn down.
      Unit unit = Occupier;
      FadeOutFlameActors();
      DestroyHauntCollision();
      // Only a unit still haunting this paddy is released: its link is cleared, its HAUNT action
      // stopped and its animation reset to its default state.
      if (unit != null && unit.HauntingBuilding == this)
      {
        CancelHaunting();
        unit.HauntingBuilding = null;
        unit.ActionStop(UnitAction.Types.HAUNT);
        if (unit.AnimSM != null)
        {
          unit.AnimSM.GoToState(unit.AnimSM.GetDefaultState().Name);
        }
      }
    }
  }
}
