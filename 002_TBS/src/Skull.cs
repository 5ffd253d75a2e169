using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.Net;
using AngelXNA.PlacementTool;
using AngelXNA.UI;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Polenter.Serialization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.ComponentModel;
using FarseerPhysics;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;
using World = AngelXNA.Infrastructure.World;

namespace TBS
{
    [APTExport, APTCategory("Units")]
	public class Skull : SpriteActor, ITargetable, INetGameObject, IUsePhysics
	{
		protected static List<Skull> s_skulls = new List<Skull>();

		private const float SELECT_SIZE_MULT = 1.75f;
		private const float SELECT_SIZE_TIME = 0.1f;
		public const float COLLISION_RADIUS_WORLD = 2.0f;

		private static float vSortOffset = 0.05f;

		protected bool m_bFollowMoveLeft;
		public bool BehindUnit
		{
			get { return !m_bFollowMoveLeft; }
		}
		
		private bool m_bPosDirtyForCache = false;
		public bool RaycastCacheNeedsUpdate()
		{
			bool result = m_bPosDirtyForCache;
			m_bPosDirtyForCache = false;
			return result;
		}

		public enum SkullState
		{
			SKULLNONE,
			SKULLEAT,
			SKULLFOLLOW,
			SKULLDEATH,
			SKULLPURIFY,
		};

		private SkullState m_curState = SkullState.SKULLNONE;
		public SkullState NextState { get; set; }

		public delegate void StateUpdate(GameTime gameTime);
		protected StateUpdate m_UpdateStateFunc;

		protected float m_thetaOffset;
        protected Vector2 m_eatOffset;

		private bool m_bHasImpulse = false;

		public bool IsPickedUp
        {
            get { return m_curState == SkullState.SKULLFOLLOW; }
        }

		public Body Body
		{
			get { return m_physBody; }
		}

		private bool m_bNetPosDirty = false;
		private bool m_bNetMoving = false;
		private Vector2 m_netMovePos;

		public override Vector2 Position
		{
			get
			{ 
				return base.Position;
			}
			set
			{
                if (value != base.Position)
				{
					base.Position = value;
					m_bNetPosDirty = true;

					m_bPosDirtyForCache = (m_curState == SkullState.SKULLNONE || m_curState == SkullState.SKULLDEATH);
				}
			}
		}

		#region ITargetable Members

		[BrowsableAttribute(false)]
		[ExcludeFromSerialization]
        [XmlIgnore]
        public Vector2 CollisionPosition
		{
			get
			{
				if (m_physBody != null)
					return (m_physBody.Position);
				else
					return (Position);
			}
		}

        /// <summary>
        /// Create a new skull object
        /// </summary>
        /// <param name="owner">The unit the skull is spawning from, or null if it does not have a corpse unit.</param>
        /// <returns>The Skull actor</returns>
        public static Skull Create(Unit owner, int remoteNetID)
		{
			// If the owner is remote, we may have already predict spawning this skull.  If so, return that one instead
			// of spawning a new one.
			Skull skull = null;

			if (ScreenPlayLevel.IsAsyncGame && owner != null && owner.IsRemote)
			{
				for (int i = 0; i < s_skulls.Count; ++i)
				{
					if (s_skulls[i] != null && s_skulls[i].m_corpseUnit == owner)
					{
						skull = s_skulls[i];
					}
				}
			}
			
			if (skull == null)
			{
				skull = new TBS.Skull( owner );
			}
				
			Color skullColor = Color.White;

			if (owner != null)
            {
                skull.m_team = owner.GetOwner().TeamColor;
                skull.Position = owner.Position;

                bool hasAttackItem = owner.Items.Contains(UnitItem.ItemType.AttackSake);
                bool hasRecItem = owner.Items.Contains(UnitItem.ItemType.RechargeSake);

                if (hasAttackItem && hasRecItem != false)
                {
                    skullColor = Color.Yellow;
                }
                else if (hasAttackItem)
                {
                    skullColor = Color.Red;
                }
                else if (hasRecItem)
                {
                    skullColor = Color.Green;
                }

            }

            skull.Color = skullColor;
            
			skull.LayerName = "Units";

			if (owner == null && remoteNetID >= 0 || owner != null && owner.IsRemote)
			{
				skull.NetID = remoteNetID;
			}
			else if (World.Instance.NetGameManager != null)
			{
				skull.NetID = World.Instance.NetGameManager.GetNextNetID();
			}


			Map.Instance.CurrentPage.Add(skull);

			Physics.Spawn(skull);

			ScreenPlayLevel currScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
			if (currScreen != null)
				currScreen.SaveSpawnedActor(skull);

			for (int i = 0; i < UnitOwner.Players.Length; ++i)
            {
                if (UnitOwner.Players[i] != null)
                    UnitOwner.Players[i].OnSkullCreate(skull);
            }

			if (owner != null && !owner.IsRemote)
			{
				if (World.Instance.IsNetGame)
				{
					World.Instance.NetGameManager.SendMachines(NetPkt_SkullCreate.CreatePacket(owner, skull));
				}
				else if (ScreenPlayLevel.IsAsyncGame && owner.GetOwner() != null && !owner.GetOwner().Defeated)
				{
					AsyncTurnLog.Instance.RecordPacket(NetPkt_SkullCreate.CreatePacket(owner, skull));
				}
			}


            skull.UpdateCachedBB();

            return skull;
		}

		Vector2 m_bbMin;
		Vector2 m_bbMax;

		void UpdateCachedBB()
		{
			m_bUsesCachedBoundingBox = true;
			if (m_sprite != null)
			{
				var bb = m_sprite.GetBB();
				if (bb.HasValue)
				{
					m_bbMin = bb.Value.Min - new Vector2(0.5f, 0.0f);
					m_bbMax = bb.Value.Max + new Vector2(0.5f, 1.0f);
				}
			}
		}

		/// <summary>
		/// Find a skull by its corpse unit
		/// </summary>
		/// <param name="u">Unit to find the owning skull of</param>
		/// <returns>The skull with the passed unit for corpse, or null</returns>
		public static Skull Find(Unit u)
		{
			for (int i = 0; i < s_skulls.Count; i++)
			{
				Skull s = s_skulls[i];
				if (s.m_corpseUnit == u)
				{
					return s;
				}
			}
			return null;
		}
		/// <summary>
		/// Attempt to find a Skull by its save name
		/// </summary>
		/// <param name="skullName">The skull's name to find</param>
		/// <returns>a skull with a matching name or null</returns>
		public static Skull Find(string skullName)
        {
            for (int i = 0; i < s_skulls.Count; i++)
            {
                Skull s = s_skulls[i];
                if (s.Name == skullName)
                {
                    return s;
                }
            }
            return null;
        }
        /// <summary>
        /// Cause a skull to purify
        /// </summary>
        /// <param name="s">Skull to purify</param>
        public static void Purify(Skull s)
		{
			for (int i = 0; i < UnitOwner.Players.Length; ++i)
			{
				if ( UnitOwner.Players[i] != null )
					UnitOwner.Players[i].OnSkullDestroy( s );
			}

			s_skulls.Remove(s);

			if ( s.m_corpseUnit != null )
			{
				s.m_corpseUnit.SkullConsumed = true;
				s.m_corpseUnit.AnimSM.GoToState( s.m_corpseUnit.AnimSM.GetDefaultState().Name );
			}
			
			ScreenPlayLevel currScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
			if (currScreen != null)
			{
				currScreen.RemoveSpawnedActor(s);

				if (s.m_corpseUnit != null)
				{
					currScreen.RemoveSpawnedActor(s.m_corpseUnit);
				}
			}

			s.NextState = SkullState.SKULLPURIFY;
			
		}

		public static void Destroy(Unit u)
		{
			if ( u == null )
				return;

			for ( int i = 0; i < s_skulls.Count; i++ )
			{
				Skull s = s_skulls[i];
				if ( s.m_corpseUnit == u )
				{
					for (int j = 0; j < UnitOwner.Players.Length; ++j)
					{
						if ( UnitOwner.Players[j] != null )
							UnitOwner.Players[j].OnSkullDestroy( s );
					}

					ScreenPlayLevel currScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
					currScreen.RemoveActor(s);

					s.m_corpseUnit = null;
					s.m_corpseUnitSaveName = "";
					s.m_followUnit = null;
					s_skulls.RemoveAt(i--);
				}
			}

		}

		private static ReadOnlyCollection<Skull> s_skullsReadOnly;
		[ExcludeFromSerialization]
		[XmlIgnore]
		[BrowsableAttribute(false)]
		public static ReadOnlyCollection<Skull> Skulls
		{
			get
			{
				if ( s_skullsReadOnly == null )
				{
					s_skullsReadOnly = new ReadOnlyCollection<Skull>(s_skulls);
				}

				return ( s_skullsReadOnly );
			}
		}

		const int vBrightnessLow = 64;
		const int vBrightnessMid = 160;
		
		static Color s_brightnessLow = new Color(vBrightnessLow, vBrightnessLow, vBrightnessLow, 255);
		static Color s_brightnessMid = new Color(vBrightnessMid, vBrightnessMid, vBrightnessMid, 255);
		static Color s_brightnessFull = Color.White;

        public static void StartGame()
        {
            for (int i = 0; i < s_skulls.Count; i++)
            {
                Skull s = s_skulls[i];
                if (!string.IsNullOrEmpty(s.CorpseUnitSaveName))
                {
                    Unit u = Map.Instance.FindActorByName(s.CorpseUnitSaveName) as Unit;
                    if (u != null)
                    {
                        s.m_corpseUnit = u;
                        s.Visible = false;
                    }
                }

                s.UpdateCachedBB();
            }
        }

		public static void EndGame()
		{
            for (int i = 0; i < s_skulls.Count; i++)
            {
                if (s_skulls[i].SpriteObject != null)
                {
                    s_skulls[i].SpriteObject.Actor = null;
                    s_skulls[i].SpriteObject.Size = s_skulls[i].SpriteObject.OriginalSize;
                    s_skulls[i].SpriteObject.Color = Color.White;
                }
            }

            s_skulls.Clear();
		}

		[ExcludeFromSerialization]
		[XmlIgnore]
		[BrowsableAttribute(false)]
		public override float SortOrder
		{
			get
			{
				// Draw on top of unit
				if (m_curState == SkullState.SKULLFOLLOW && m_followUnit != null)
				{
					if (m_bFollowMoveLeft)
					{
						return ( m_followUnit.SortOrder - vSortOffset );
					}
					else
					{
						return ( m_followUnit.SortOrder + vSortOffset );
					}
				}
				// Draw behind corpse unit after burp
				else if (m_curState == SkullState.SKULLEAT && AnimSM.IsInState("skull_burp") && m_sprite.GetCurrentAnim().GetTime() > 0.25f)
				{
					return ( m_followUnit.SortOrder - vSortOffset );
				}
				else if (m_targetingState == TargetingState.SELECTED)
				{
					return Position.Y - 10.0f;
				}

				else
				{
					return Position.Y;
				}
			}
		}

        public Unit CorpseUnit
        {
            get
            {
                return m_corpseUnit;
            }
        }

		protected Unit m_corpseUnit;
		protected Unit m_followUnit;

		[BrowsableAttribute(false)]
		public string CorpseUnitSaveName
		{
			get { return m_corpseUnitSaveName; }
			set { m_corpseUnitSaveName = value; }
		}
		protected string m_corpseUnitSaveName;
        
        public void SetFollowUnit(Unit follow)
        {
            m_followUnit = follow;
        }


        #endregion

		// This is the team color.
		protected UnitArchetype.TeamColor m_team = UnitArchetype.TeamColor.Max;
		public UnitArchetype.TeamColor Team
		{
			get { return m_team; }
		}

		protected TargetingState m_targetingState;

		public Skull()
			: base(new AnimStateMachine())
		{
            ContentSlot = 0;

			if (!ForceUniqueNames)
			{
				Name = GetUniqueName(GetType().Name + "1");
			}

			s_skulls.Add(this);

			// Load up our model
			LoadASEFile("Anims/Units/Skull.ase", true);

			// Create the anim states (name as seen in maya)
			// NOTE: Any state names with capital letters will need to be 
			// updated to use the sprite part after they're renamed
			AnimState idleState = new AnimState_PlayCustom("SKULL_idle");
			m_animSM.AddDefaultState("skull_idle", idleState);

			idleState = new AnimState_PlayStagedLoop("SKULL_selected_entry", "SKULL_selected_loop", "SKULL_selected_drop");
			m_animSM.AddState("skull_selected", idleState);

		    idleState = new AnimState_PlayCustom("SKULL_selected_drop");
			m_animSM.AddState("skull_death", idleState);

			idleState = new AnimState_PlayCustom("SKULL_eat");
			m_animSM.AddState("skull_eat", idleState);

            idleState = new AnimState_PlayCustom("SKULL_burp");
            m_animSM.AddState("skull_burp", idleState);

			idleState = new AnimState_PlayCustom("Purify");
			m_animSM.AddState("purify", idleState);

			AnimState_Idle idle_state = new AnimState_Idle("SKULL_floating");
			idle_state.BlendEnable = false;
            m_animSM.AddState("skull_follow", idle_state);

			idleState = new AnimState_PlayCustom("SKULL_jumpy");
			((AnimState_PlayCustom)idleState).Looping = true;
			m_animSM.AddState("skull_jumpy", idleState);


			m_UpdateStateFunc = stateAnimate;

			if (!World.Instance.IsEditor)
			{
				InitState(SkullState.SKULLNONE);
			}
			else
			{
				m_animSM.GoToState(m_animSM.GetDefaultState().Name);
			}

			if (!World.Instance.IsEditor)
			{
				Physics.RegisterPhysicsObject(this);
			}
		}
		public Skull(Unit owner)
			: this()
		{
			m_corpseUnit = owner;

			// If we start with a corpse unit, hide the skull
            if (m_corpseUnit != null)
            {
                Visible = false;

                Position = m_corpseUnit.Position;
				m_corpseUnitSaveName = owner.Name;
            }
        }

        protected static float s_hackDestroyDelay = 0.0f;

		public override void Update(GameTime gameTime)
		{
            if (LoadingDisplay.Instance.IsActive)
                return;

			if (m_physBody != null && m_bHasImpulse)
			{
                // HACK: This can result in really small amounts of velocity (3e-6 or so) and no update to the position,
                // so we need to zero that out.
                if (m_physBody.LinearVelocity.Length() <= 0.01f || m_physBody.BodyType != BodyType.Dynamic || !m_physBody.Enabled)
				{
					m_physBody.LinearVelocity = Vector2.Zero;
					m_bHasImpulse = false;
				}
			}

			// Update bounding box to reflect our coordinates in the world
			m_bb.Min.X = Position.X + m_bbMin.X;
			m_bb.Min.Y = Position.Y + m_bbMin.Y;
            m_bb.Max.X = Position.X + m_bbMax.X;
			m_bb.Max.Y = Position.Y + m_bbMax.Y;

			var camera = World.Instance.Camera;
			var shouldCull = camera.ShouldCull(ref m_bb);

			if (!shouldCull)
			{
				base.Update(gameTime);
			}

			if (NextState != m_curState)
				InitState(NextState);

			m_UpdateStateFunc(gameTime);

			if (World.Instance.IsNetGame || ScreenPlayLevel.IsAsyncGame)
			{
				if (IsRemote)
				{
					if (m_curState != SkullState.SKULLFOLLOW)
						UpdateRemoteMovement((float)gameTime.ElapsedGameTime.TotalSeconds);
				}
				else
				{	
					if (m_curState != SkullState.SKULLFOLLOW && m_bNetPosDirty)
					{
						if (World.Instance.IsNetGame)
						{
							World.Instance.NetGameManager.SendMachines(NetPkt_UnitMove.Create(this));
						}
						m_bNetPosDirty = false;
					}
				}
			}
		}

		public void ResetDynamics()
		{
			m_bHasImpulse = false;

			if (m_physBody != null)
			{
				m_physBody.LinearVelocity = Vector2.Zero;
				m_physBody.ResetDynamics();
				m_physBody.BodyType = BodyType.Static;
				m_physBody.Enabled = false;
			}

			if (m_bNetMoving)
			{
				m_bNetMoving = false;
				Position = m_netMovePos;
				if (m_physBody != null)
					m_physBody.Position = Position;
			}
		}

		private void UpdateRemoteMovement(float dt)
		{
			if (m_bNetMoving)
			{
				Vector2 delta = m_netMovePos - Position;
				float dist = delta.Length();
				float unitsPerSec = 50.0f;
				float distToMove = unitsPerSec * dt;
				if (dist > 0)
				{
					if (dist < distToMove)
					{
						distToMove = dist;
					}
					Position += delta * (distToMove / dist);

					if (m_physBody != null)
						m_physBody.Position = Position;

					if (m_corpseUnit != null)
					{
						m_corpseUnit.Position = Position;

						if (m_corpseUnit.Body != null)
						{
							m_corpseUnit.Body.Position = m_corpseUnit.Position + m_corpseUnit.CollisionOffset;
						}
					}
				}
				else
				{
					m_bNetMoving = false;
				}
			}
		}

		protected FarseerPhysics.Collision.Shapes.Shape s_srcPhysShape;
		protected Body m_physBody;

		public void CreatePhysics()
		{
			if (s_srcPhysShape == null)
			{
				Vertices verts = PolygonTools.CreateEllipse(0.35f * Unit.COLLISION_ELLIPSE_SIZE.X, 0.35f * Unit.COLLISION_ELLIPSE_SIZE.Y, 8);
				s_srcPhysShape = new PolygonShape(verts, 1.0f);
			}

			m_physBody = BodyFactory.CreateBody(Physics.World);

			Fixture fix = m_physBody.CreateFixture(s_srcPhysShape);
			m_physBody = fix.Body;

			m_physBody.Position = Position;
			m_physBody.IgnoreGravity = true;
			m_physBody.LinearDamping = 5f;
			m_physBody.UserData = this;
			m_physBody.FixedRotation = true;
			m_physBody.Enabled = false;
			m_physBody.Position = Position;
			fix.UserData = this;

			fix.Friction = 0.0f;
		}

		public void DestroyPhysics()
		{
			if (m_physBody != null)
			{
				Physics.World.RemoveBody(m_physBody);
				m_physBody = null;
			}
		}

		protected void InitState(SkullState newState )
		{
			if (newState == SkullState.SKULLFOLLOW && m_followUnit == null)
			{
				// WORKAROUND: In Multiplayer we can get executions in the wrong order
				// which might result in this being called when we have no unit to follow (and we want to follow one).
				return;
			}

			m_curState = newState;

			if (m_corpseUnit != null)
			{
				Position = m_corpseUnit.Position;
				if (m_physBody != null)
					m_physBody.Position = m_corpseUnit.Position;
			}
			else if (m_physBody != null)
			{
				m_physBody.Position = Position;
			}

		    if ( m_curState == SkullState.SKULLFOLLOW )
			{
				if (m_corpseUnit != null)
				{
					m_corpseUnit.SkullConsumed = true;
					m_corpseUnit = null;
				}
			
				m_corpseUnitSaveName = "";

				m_bFollowMoveLeft = true;
				Size = Vector2.One;

				// Make us visible
				Visible = true;

				m_UpdateStateFunc = stateFollow;
                Position += m_eatOffset;

                m_animSM.GoToState("skull_follow");

				// NOTE: Edge condition for loading saved games.
				if (m_followUnit == null || m_followUnit.NumSkulls < 1 || m_followUnit.ConsumedSkulls == null || m_followUnit.ConsumedSkulls.Count <= 0)
				{
					m_thetaOffset = MathUtil.RandomFloatInRange(0.0f, 2 * (float)Math.PI);
				}
				else
				{
					lock (m_followUnit.ConsumedSkulls)
					{
						float deltaTheta = (2 * (float)Math.PI) / (m_followUnit.NumSkulls + 1.0f);

						for (int i = 1; i < m_followUnit.ConsumedSkulls.Count; ++i)
						{
							m_followUnit.ConsumedSkulls[i].m_thetaOffset = m_followUnit.ConsumedSkulls[0].m_thetaOffset + deltaTheta * i;
						}

						m_thetaOffset = m_followUnit.ConsumedSkulls[0].m_thetaOffset + deltaTheta * m_followUnit.ConsumedSkulls.Count;
					}
				}
			}
			else if ( m_curState == SkullState.SKULLEAT )
			{
				if (m_corpseUnit != null)
				{
					// Bring the corpseUnit up front
					World.Instance.UpdateLayer(m_corpseUnit, "Skulls");

					// Play get up and skull eat animation
					m_corpseUnit.AnimSM.GoToState("skull_eaten");

					m_corpseUnit.ChangeSizeTo(m_corpseUnit.GetArchetype().DefaultScale, SELECT_SIZE_TIME, true);
				}

				// Interesting.  Size.X gets split into scale and flip.  If X is negative, the
				// character gets drawn flipped in X.

				if (m_followUnit != null)
				{
					Size = new Vector2(m_followUnit.Size.X < 0 ? -1 : 1, 1);
				}
				else
				{
					Size = Vector2.One;
				}

				m_eatOffset = Vector2.Zero;
				// Make us visible
				Visible = true;

				m_UpdateStateFunc = stateEat;
				
				// Play skull eat animation
				m_animSM.GoToState("skull_eat");
            }
			else if ( m_curState == SkullState.SKULLPURIFY)
			{
				m_animSM.GoToState("purify");
 				m_UpdateStateFunc = statePurify;
			}
			else
			{
				if (m_corpseUnit != null)
				{
					Visible = false;
				}
				else
				{
				// Keep us visible
				Visible = true;
				}

				m_UpdateStateFunc = stateAnimate;

				if (m_curState == SkullState.SKULLDEATH)
				{
					m_animSM.GoToState("skull_death");
				}
				else
				{
					m_animSM.GoToState("skull_idle");
				}

				if ( SpriteObject != null )
					SpriteObject.Size = SpriteObject.OriginalSize;
			}
		}

		public void stateAnimate(GameTime gameTime)
		{
			if (m_physBody != null)
			{
				if (!m_physBody.Enabled)
				{
					Vector2 pos = Position;
					m_physBody.SetTransformIgnoreContacts(ref pos, 0.0f);
				}
				else
				{
					Position = m_physBody.Position;
				}
			}

			if (m_corpseUnit != null && m_physBody != null && m_physBody.Enabled)
			{
				m_corpseUnit.Position = Position;
			}
		}

		public void statePurify(GameTime gameTime)
		{
			if (m_animSM.IsInState("purify"))
			{
				Visible = true;
			Enabled = true;
			}
			else
			{
				Map.Instance.CurrentPage.Remove(this);
			}
		}

		public void stateEat(GameTime gameTime)
		{
			Vector2 cur = Position;

			Vector2 dest = m_followUnit.Position;

			Vector2 toDest = dest - cur;

			float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

			Position = Position + 10.0f * dt * toDest;

            if (AnimSM.IsInState("skull_eat"))
            {
                SpritePart part = SpriteObject.FindPart("Units\\ARMY_parts\\army_SKULL_EXPOSED");

                if (part != null)
                    m_eatOffset = part.Position;
            }
        }

		public void stateFollow(GameTime gameTime)
		{
			
			float oldStyle = 1.5f * (float)Math.Cos( m_thetaOffset + 1.15f*gameTime.TotalGameTime.TotalSeconds );

			Vector2 curPos = Position;

			Vector2 bobOffset = new Vector2(0, 0.2f * Unit.DEFAULT_SIZE.Y + oldStyle);

            float xScale = Math.Abs(m_followUnit.Size.X);

			Vector2 dest = m_followUnit.Position + bobOffset
				+ new Vector2(xScale * 5f * (float)Math.Sin( m_thetaOffset + 1.15f*gameTime.TotalGameTime.TotalSeconds ), m_followUnit.Size.Y*(float)Math.Sin( m_thetaOffset + 7.1f*gameTime.TotalGameTime.TotalSeconds ));

			Vector2 toDest = dest - Position;

			float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

			Position = Position + 9f * dt * toDest;


			// Check to flip the skull
			if (m_bFollowMoveLeft && Position.X > curPos.X)
			{
				m_bFollowMoveLeft = false;
			}
			else if (!m_bFollowMoveLeft && Position.X < curPos.X)
			{
				m_bFollowMoveLeft = true;
			}

            if (m_bFollowMoveLeft)
            {
                Size = new Vector2( 1.2f * xScale, 1.2f * m_followUnit.Size.Y);
            }
            else
            {
                Size = new Vector2(-1.2f * xScale, 1.2f * m_followUnit.Size.Y);
            }
		}

		public override void Render(Camera aCamera, GraphicsDevice aDevice)
		{
			if ( Visible )
			{
				if ( !PlayerScroll.Instance.IsRendering )
				{
					if ( (m_targetingState == TargetingState.NOTSELECTED) || (m_targetingState == TargetingState.SELECTED) )
					{
						if ( CorpseUnit != null )
						{
							// Hack, draw the outline with the corpse unit (the skull is hidden)
							Unit.RenderOutline( CorpseUnit, m_targetingState == TargetingState.SELECTED, aCamera, aDevice );
						}
						else
						{
							// Render the unit outline
							Unit.RenderOutline( this, m_targetingState == TargetingState.SELECTED, aCamera, aDevice );
						}
					}
				}

				base.Render( aCamera, aDevice );

				if ( !PlayerScroll.Instance.IsRendering )
				{
					if ( m_targetingState == TargetingState.GLEAM )
					{
						if ( CorpseUnit != null )
						{
							// Hack, draw the gleam with the corpse unit (the skull is hidden)
							UnitGleamUtil.Instance.RenderGleamFor( CorpseUnit, false, aCamera, aDevice );
						}
						else
						{
							UnitGleamUtil.Instance.RenderGleamFor( this, false, aCamera, aDevice );
						}
					}
				}
			}
			else if ( CorpseUnit != null )
			{
				CorpseUnit.Render( aCamera, aDevice );

				if ( !PlayerScroll.Instance.IsRendering )
				{
					if ( m_targetingState == TargetingState.GLEAM )
					{
						UnitGleamUtil.Instance.RenderGleamFor(CorpseUnit, false, aCamera, aDevice);
					}
				}
			}
		}

		#region ITargetable Members

		public TargetingState GetTargetingState()
		{
			return m_targetingState;
		}

		public 
		#if XBOX
		new
		#endif
			void SetTargetingState(TargetingState value, Unit targeter, UnitAction.Types actionType, bool allowOutline)
		{
			SpriteActor sAnimSmProvider;
			// NOTE: "this" if we don't have a corpse unit, otherwise the corpse unit
			if ( m_corpseUnit == null )
			{
				sAnimSmProvider = this;
			}
			else
			{
				sAnimSmProvider = m_corpseUnit;
			}

			// Choose our Animation journey Here.
			if (value == TargetingState.GLEAM || m_targetingState == TargetingState.GLEAM)
			{
				bool possibleTarget = false;

				if (
					targeter != null
					&& targeter.IsExecutingOrder == true
					&& targeter.ActionCount < targeter.ActionsPerRound
					&& actionType == UnitAction.Types.NONE
					)
				{
					UnitAction gust_action = targeter.GetAction(UnitAction.Types.GUST);
					possibleTarget = gust_action != null && gust_action.ValidTargets.Contains(this);
				}

				if (possibleTarget)
				{
					sAnimSmProvider.AnimSM.GoToState("skull_jumpy");
				}
				else
				{
					sAnimSmProvider.AnimSM.GoToState(m_animSM.GetDefaultState().Name);
				}
			}

			if ( m_targetingState != value )
			{
				// Outline size here.
				if ( value == TargetingState.SELECTED )
				{
					ChangeSizeTo( DefaultSize * (float)SELECT_SIZE_MULT, SELECT_SIZE_TIME, true );
				}
				else if ( m_targetingState == TargetingState.SELECTED )
				{
					ChangeSizeTo( DefaultSize, SELECT_SIZE_TIME, true );
				}

				// If we still have a corpse unit (not using it for eating, etc), set its targeting
				// state as well.
				if ( m_corpseUnit != null )
				{
					// HACK, resurrect requires true targets, so only propagate targetting
					// to the skull corpse if we're not doing that.
					if ( actionType != UnitAction.Types.RESURRECT )
						m_corpseUnit.SetTargetingState(value, targeter, actionType, allowOutline);
				}

				if (m_targetingState == TargetingState.SELECTED)
				{
					Layer.DirtySortOrder();

					if (m_corpseUnit != null)
					{
						m_corpseUnit.IsSkullTargeted = false;
					}

					AnimState_PlayStagedLoop currState = null;
					if (m_corpseUnit != null)
					{
						currState = m_corpseUnit.AnimSM.GetCurrentState() as AnimState_PlayStagedLoop;
					}
					else
					{
						currState = m_animSM.GetCurrentState() as AnimState_PlayStagedLoop;
					}

					sAnimSmProvider.ChangeColorTo(s_brightnessMid, 0.3f, true);

					if (currState != null && currState.Name == "skull_selected")
					{
						currState.IsStopping = true;
						currState.NextStateName = "skull_idle";
					}
				}

				// Save our re-set targetting state.
				m_targetingState = value;

				// Set Size and Color of Unit Here
				// Take a selected unit and set it to be large.
				if ( m_targetingState == TargetingState.SELECTED )
				{
					Layer.DirtySortOrder();

					if (m_corpseUnit != null)
					{
						m_corpseUnit.IsSkullTargeted = true;
					}

					sAnimSmProvider.AnimSM.GoToState("skull_selected", true);
					sAnimSmProvider.ChangeColorTo(s_brightnessFull, 0.3f, true);
				}
				// Take a valid target and set it to be normalish.
				else if ( m_targetingState == TargetingState.NOTVALID )
				{
                    // If the target is too far away, we want it to be dim
					if ( actionType == UnitAction.Types.RESURRECT || actionType == UnitAction.Types.GUST )
					{
						Color targetColor = s_brightnessLow;
						UnitAction resAction = targeter.GetAction( UnitAction.Types.RESURRECT );
						if ( resAction != null && m_corpseUnit != null && resAction.ValidTargets.Contains(m_corpseUnit) )
						{
							if ( m_corpseUnit == targeter.GetRawTarget() )
							{
								targetColor = s_brightnessFull;
							}
							else
							{
								targetColor = s_brightnessMid;
							}
						}
						sAnimSmProvider.ChangeColorTo( targetColor, 0.3f, true );
                    }
                    // If I'm ME and I'm an invalid target, I'm special.
					else if ( targeter != m_followUnit )
					{
						Color targetColor = s_brightnessLow;
						if ( actionType == UnitAction.Types.PICKUP_SKULL || actionType == UnitAction.Types.HAUNT )
						{
							targetColor = s_brightnessMid;
						}
						// Set it to be NotSelected Color here
						sAnimSmProvider.ChangeColorTo( targetColor, 0.3f, true );
					}
                }
				// Take a NotSelected target and set it to be normalish.
				// Take a NotActing unit and set it to be normalish.
				else if ( ( m_targetingState == TargetingState.NOTSELECTED ) || ( m_targetingState == TargetingState.NOTACTING ) )
				{
					// Set it to be NotSelected Color here
					sAnimSmProvider.ChangeColorTo( s_brightnessMid, 0.3f, true );

				}
				// Take a normal unit and set it to be normal.
				else if ( m_targetingState == TargetingState.NONE )
				{
					// Set it to be Normal Color here
					sAnimSmProvider.ChangeColorTo( s_brightnessFull, 0.3f, true );
				}
				// Take an Acting unit and set it to be large.
				else if ( m_targetingState == TargetingState.ACTING )
				{
					if (actionType == UnitAction.Types.GUST)
					{
						ChangeColorTo(s_brightnessFull, 0.3f, true);
					}
                }
				// IsTakingDamage, IsHealing
			}
		}

		
		[ExcludeFromSerialization]
		[XmlIgnore]
		[BrowsableAttribute(false)]
		public Vector2 DefaultSize
		{
			get { return new Vector2(Size.X < 0 ? -1 : 1, 1); }
		}

		public bool IsPossibleTarget(UnitAction.Types actionType, Unit targeter)
		{
			if (targeter == null)
				return false;

			// NOTE: Both dying/dead and skeleton (being eaten) skulls are non-targetable
			if (m_curState != SkullState.SKULLNONE && SkullState.SKULLDEATH != m_curState)
				return false;

			if (actionType == UnitAction.Types.PICKUP_SKULL )
			{
				// A skull can't be eaten by its own owner's team
				if ( m_corpseUnit == null || ( targeter.GetOwner() != m_corpseUnit.GetOwner() && !m_corpseUnit.ScriptSkullNoEat ) )
				{
					return true;
				}
			}
			else if (actionType == UnitAction.Types.PURIFYSKULL )
			{
				return true;
			}
            else if (actionType == UnitAction.Types.GUST)
            {
                return (m_followUnit == null);
            }

			return false;
        }

		public Vector2 GetPos()
        {
            return Position;
        }

		public virtual void RenderShapeForHint(Camera aCamera, GraphicsDevice aDevice)
		{
			// Draw the skull
			base.Render( aCamera, aDevice );
		}
		public string GetHUDText(UnitAction.Types actionType, Unit instigator)
		{
			switch (actionType)
			{
				case UnitAction.Types.PICKUP_SKULL:
				case UnitAction.Types.HAUNT:
					{
						return TBS.Properties.AllResources.HUD_TARGET_EATSKULL;
					}
				case UnitAction.Types.GUST:
					{
						return TBS.Properties.AllResources.HUD_TARGET_GUST;
					}
				case UnitAction.Types.PURIFYSKULL:
					{
						return TBS.Properties.AllResources.HUD_TARGET_PURIFYSKULL;
					}
			}

			return "";
		}

        public bool TargetPick(Vector2 worldPos)
        {
            // DO NOT TARGET OUR FOLLOWER!
            if (m_curState == SkullState.SKULLFOLLOW || m_curState == SkullState.SKULLEAT)
            {
                return false;
            }
            else
            {
                float halfWidthWorld = 1.6f;
                float eatHeightBelow = 2.0f;
                float eatHeightAbove = 1.0f;

                if (!m_animSM.IsInState("skull_idle"))
                {
                    eatHeightAbove = 2.8f;
                }
                BoundingBox2D eatBB = new BoundingBox2D(Position -
                    new Vector2(halfWidthWorld, eatHeightBelow), Position +
                    new Vector2(halfWidthWorld, eatHeightAbove));

                if (eatBB.Contains(worldPos))
                {
                    return true;
                }
            }

            return false;
        }

		#endregion

		#region INetGameObject Members

		[ExcludeFromSerialization]
		[XmlIgnore]
		[BrowsableAttribute(false)]
		public int NetID
		{
			get;
			set;
		}

		[ExcludeFromSerialization]
		[XmlIgnore]
		[BrowsableAttribute(false)]
		public bool IsRemote
		{
			get
			{
				return ScreenPlayLevel.IsAsyncGame && AsyncTurnLog.Instance.IsPlaying;
			}
		}

		[ExcludeFromSerialization]
		[XmlIgnore]
		[BrowsableAttribute(false)]
		public NetworkGamer NetworkOwner
		{
			get
			{
				// No owner of skull, so just use the host
				return World.Instance.NetGameManager.GetHost();
			}
		}

		public string GetInfoString()
		{
			return "";
		}

		public void HandleNetMove(Vector2 pos)
		{
			m_bNetMoving = true;
			m_netMovePos = pos;
		}

		public void AddImpulse(Vector2 impulse)
		{
			if ( m_physBody == null )
				return;

			if ( ScreenPlayLevel.IsAsyncGame && AsyncTurnLog.Instance.IsPlaying == true )
			{
				Vector2 pos = AsyncTurnLog.Instance.GetRecordedActionEndPos( this );
				HandleNetMove( pos );
			}
			else if ( IsRemote == false )
			{
				m_physBody.Enabled = true;
				m_physBody.BodyType = BodyType.Dynamic;
				Color color;
				Terrain.Types terrain = ((TerritoryMap)Map.Instance.CurrentPage).TestTerrain( Position, out color );
				impulse *= Terrain.GetImpulseMultiplier( terrain );
				m_physBody.ApplyLinearImpulse(impulse, m_physBody.Position);

				m_bHasImpulse = true;
			}
		}

		public void ApplyForce(Vector2 force)
		{
			if ( m_physBody == null )
				return;

			if ( ScreenPlayLevel.IsAsyncGame && AsyncTurnLog.Instance.IsPlaying == true )
			{
				Vector2 pos = AsyncTurnLog.Instance.GetRecordedActionEndPos( this );
				HandleNetMove( pos );
			}
			else if ( IsRemote == false )
			{
				m_physBody.Enabled = true;
				m_physBody.BodyType = BodyType.Dynamic;
				Color color;
				Terrain.Types terrain = ((TerritoryMap)Map.Instance.CurrentPage).TestTerrain( Position, out color );
				force *= Terrain.GetForceMultiplier( terrain );
				m_physBody.ApplyForce(force);

				m_bHasImpulse = true;
			}
		}

		#endregion

		public void StartTalk()
		{
			if (m_animSM != null)
			{
				PlayAnim("SKULL_selected_entry", false);
			}
		}
		public void StopTalk()
		{
			if (m_animSM != null && m_animSM.GetDefaultState() != null)
			{
				m_animSM.GoToState(m_animSM.GetDefaultState().Name);
			}
		}

	}
}
