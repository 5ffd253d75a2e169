/*
 * Tracks which allied units stand close enough to link into spirit walls, keeps a physics ellipse
 * body and a particle emitter per unit, and answers line-of-fire queries against enemy walls.
 * StartGame registers every ally and builds the pairwise link lists from scratch. Each Update then
 * re-links only units flagged SpiritWallPosDirty and refreshes the physics bodies. A unit's
 * IsInWall flag is kept equal to "has links or has StoneForm". The static ray-cast and point-test
 * helpers share static result fields with their Farseer callbacks under a lock on the physics
 * world, and TestCollision sets s_currentPlayer before using them.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Console;
using AngelXNA.Level;
using AngelXNA.UI;
using AngelXNA.Util;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using World = AngelXNA.Infrastructure.World;

namespace TBS
{
	public class SpiritWallManager : Actor
	{
		/// <summary>
		/// Returns the live dictionary, so edits by callers change the manager's links directly.
		/// </summary>
		public Dictionary<Unit, List<Unit>> UnitWalls
		{
			get
			{
				return m_unitWalls;
			}
		}

		public override float SortOrder
		{
			get
			{
				return 1000.0f;
			}
		}

		public const float s_wallConnectSizePct = 0.7f;
		private const float s_wallCollisionPct = 0.8f;
		public const float s_stoneFormSizeMult = 1.5f;
		public static Vector2 s_ellipsePhysicsSize = new Vector2(3.6f, 3.0f);
		/// <summary>
		/// EllipseDimensions is 0.875 of s_ellipsePhysicsSize (3.6 × 0.875 = 3.15, 3.0 × 0.875 =
		/// 2.625); the range tests use twice these values.
		/// </summary>
		public static Vector2 EllipseDimensions = new Vector2(3.15f, 2.625f);
		private static Vector4 s_nonActiveColorMod = new Vector4(1f, 1f, 1f, 0.6f);
		
		protected UnitOwner m_player;
		private Dictionary<Unit, List<Unit>> m_unitWalls = new Dictionary<Unit, List<Unit>>();
		private List<Body> m_physBodies = new List<Body>(8);
		private Dictionary<Unit, Body> m_unitBodyMap = new Dictionary<Unit, Body>(8);
		private Dictionary<Unit, SpiritWallEmitter> m_unitToSpiritWall = new Dictionary<Unit, SpiritWallEmitter>(8);
		public bool WallsEnabled = true;
		/// <summary>
		/// Source shapes are built once by ForceUpdatePhysics, and every wall body gets its fixture
		/// from one of them.
		/// </summary>
		protected static Shape s_srcPhysShape;
		protected static Shape s_srcStoneFormPhysShape;
		private List<Unit> m_allies = new List<Unit>(15);
		/// <summary>
		/// A value of -1 means not yet resolved; the first constructor call fills both flags from
		/// the map's collision categories.
		/// </summary>
		private static int s_characterFlag = -1;
		private static int s_spiritWallFlag = -1;
		/// <summary>
		/// Result fields are written by the Farseer callbacks and read back by the static query
		/// methods, all while holding the lock on Physics.World.
		/// </summary>
		private static Vector2 s_rayCastCollisionPoint;
		private static Vector2 s_rayCastCollisionNormal;
		private static bool s_bTestPointCollision;
		private static object s_testPointIgnoreObj;
		private static object s_rayCastIgnoreObj;
		private static bool s_rayCastHit;
		private static Fixture s_rayCastFixture;
		/// <summary>
		/// Owner of the unit doing the test. The callbacks only treat walls from other sides as
		/// blocking, and TestCollision sets this before each query.
		/// </summary>
		private static UnitOwner s_currentPlayer;
		private static bool s_debugVisible = false;

		public SpiritWallManager(UnitOwner owner)
		{
			m_player = owner;
			if (s_characterFlag < 0)
			{
				s_characterFlag = (int)Map.Instance.CollisionCategory("Character");
			}
			if (s_spiritWallFlag < 0)
			{
				s_spiritWallFlag = (int)Map.Instance.CollisionCategory("SpiritWall");
			}
		}

		[ConsoleMethod(InFinalBuild = true)]
		public static void Debug()
		{
			s_debugVisible = !s_debugVisible;
		}

		public void ForceUpdatePhysics()
		{
			if (s_srcPhysShape == null)
			{
				// Each shape is a 16-vertex ellipse. The stone-form shape is 1.5 times larger, 5.4
				// by 4.5.
				Vertices vertices = PolygonTools.CreateEllipse(s_ellipsePhysicsSize.X, s_ellipsePhysicsSize.Y, 16);
				s_srcPhysShape = new PolygonShape(vertices, 1.0f);
			}
			if (s_srcStoneFormPhysShape == null)
			{
				Vertices vertices = PolygonTools.CreateEllipse(s_ellipsePhysicsSize.X * s_stoneFormSizeMult, s_ellipsePhysicsSize.Y * s_stoneFormSizeMult, 16);
				s_srcStoneFormPhysShape = new PolygonShape(vertices, 1.0f);
			}
			try
			{
				for (int i = 0; i < m_allies.Count; i++)
				{
					Unit unit = m_allies[i];
					Body body = null;
					// An existing body follows the unit's own physics body and is enabled only
					// while the unit is in a wall. Bodies of unlinked units stay in the world but
					// take no part in collisions.
					if (m_unitBodyMap.TryGetValue(unit, out body))
					{
						Vector2 position = unit.Body.Position;
						body.SetTransformIgnoreContacts(ref position, 0f);
						body.Enabled = unit.IsInWall;
					}
					else if (unit.IsInWall)
					{
						Body body2 = BodyFactory.CreateBody(Physics.World);
						Fixture fixture = null;
						if (UnitFX.HasFX(UnitFX.FXType.StoneForm, unit))
						{
							fixture = body2.CreateFixture(s_srcStoneFormPhysShape);
						}
						else
						{
							fixture = body2.CreateFixture(s_srcPhysShape);
						}
						// Both the body and the fixture carry the unit, so the query callbacks can
						// map a hit back to its unit.
						fixture.Body.UserData = unit;
						fixture.UserData = unit;
						fixture.Friction = 0.2f;
						// The Character category is what the callbacks check before treating a
						// fixture as a wall.
						fixture.CollisionFilter.CollisionCategories = Map.Instance.CollisionCategory("Character") | Map.Instance.CollisionCategory("SpiritWall");
						m_physBodies.Add(fixture.Body);
						m_unitBodyMap[unit] = fixture.Body;
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Replaces the first fixture of the unit's wall body and resizes its emitter region to
		/// match. A unit with no body or no emitter has that part skipped. The method relies on the
		/// shared shapes ForceUpdatePhysics builds.
		/// </summary>
		public void SetStoneForm(Unit u, bool bEnabled)
		{
			if (u == null)
			{
				return;
			}
			try
			{
				Body body = null;
				if (m_unitBodyMap.TryGetValue(u, out body))
				{
					Vector2 position = u.Body.Position;
					body.DestroyFixture(body.FixtureList[0]);
					Fixture fixture = null;
					if (bEnabled)
					{
						fixture = body.CreateFixture(s_srcStoneFormPhysShape);
					}
					else
					{
						fixture = body.CreateFixture(s_srcPhysShape);
					}
					fixture.Body.UserData = u;
					fixture.UserData = u;
					fixture.Friction = 0.2f;
					fixture.CollisionFilter.CollisionCategories = Map.Instance.CollisionCategory("Character") | Map.Instance.CollisionCategory("SpiritWall");
				}
				SpiritWallEmitter spiritWallEmitter = null;
				if (m_unitToSpiritWall.TryGetValue(u, out spiritWallEmitter))
				{
					if (bEnabled)
					{
						spiritWallEmitter.EmitBoxRegion = s_ellipsePhysicsSize * s_stoneFormSizeMult;
					}
					else
					{
						spiritWallEmitter.EmitBoxRegion = s_ellipsePhysicsSize;
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Bodies are only disabled, not removed; ForceUpdatePhysics re-enables each body according
		/// to IsInWall.
		/// </summary>
		public void DeactivatePhysics()
		{
			try
			{
				for (int i = 0; i < m_physBodies.Count; i++)
				{
					m_physBodies[i].Enabled = false;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Repeated calls for the same unit add nothing. The emitter is created once and placed in
		/// the "OrderFlames" layer.
		/// </summary>
		public void AddUnit(Unit u)
		{
			if (!m_unitToSpiritWall.ContainsKey(u))
			{
				SpiritWallEmitter spiritWallEmitter = new SpiritWallEmitter(u, s_ellipsePhysicsSize, this);
				m_unitToSpiritWall.Add(u, spiritWallEmitter);
				World.Instance.Add(spiritWallEmitter, "OrderFlames");
			}
			if (!m_unitWalls.ContainsKey(u))
			{
				m_unitWalls.Add(u, new List<Unit>());
			}
		}

		public void RemoveUnit(Unit u)
		{
			if (m_unitBodyMap.ContainsKey(u))
			{
				m_unitBodyMap[u].UserData = null;
				Physics.World.RemoveBody(m_unitBodyMap[u]);
				m_physBodies.Remove(m_unitBodyMap[u]);
				m_unitBodyMap.Remove(u);
			}
			if (m_unitToSpiritWall.ContainsKey(u))
			{
				World.Instance.Remove(m_unitToSpiritWall[u]);
				m_unitToSpiritWall.Remove(u);
			}
			// Each linked ally drops u from its own list and stays in a wall only if other links
			// remain or it has StoneForm. Example: A is linked to B and C, and C only to A.
			// Removing A leaves B and C with empty lists, so both leave the wall unless they have
			// StoneForm.
			if (m_unitWalls.ContainsKey(u))
			{
				List<Unit> list = m_unitWalls[u];
				for (int i = 0; i < list.Count; i++)
				{
					Unit unit = list[i];
					List<Unit> value;
					if (m_unitWalls.TryGetValue(unit, out value))
					{
						value.Remove(u);
						unit.IsInWall = (value.Count > 0 || UnitFX.HasFX(UnitFX.FXType.StoneForm, unit));
					}
					else if (unit != null)
					{
						unit.IsInWall = UnitFX.HasFX(UnitFX.FXType.StoneForm, unit);
					}
				}
				u.IsInWall = false;
				m_unitWalls[u].Clear();
				m_unitWalls.Remove(u);
			}
		}

		/// <summary>
		/// The ally list is rebuilt from the player's, the teammates' and the dynamic allies' alive
		/// units. When this manager is not the player's current SpiritWallMgr, the list stays empty
		/// and later loops do nothing.
		/// </summary>
		public void UpdateAllyUnits()
		{
			m_allies.Clear();
			if (m_player.SpiritWallMgr != this)
			{
				return;
			}
			AddUnits(m_player.AliveUnits, m_allies);
			for (int i = 0; i < m_player.Teammates.Count; i++)
			{
				AddUnits(m_player.Teammates[i].AliveUnits, m_allies);
			}
			for (int j = 0; j < m_player.DynamicAllies.Count; j++)
			{
				AddUnits(m_player.DynamicAllies[j].AliveUnits, m_allies);
			}
		}

		private static void AddUnits(ReadOnlyCollection<Unit> src, List<Unit> dest)
		{
			if (src == null || dest == null)
			{
				return;
			}
			for (int i = 0; i < src.Count; i++)
			{
				dest.Add(src[i]);
			}
		}

		/// <summary>
		/// StartGame updates allies, registers each one and resets wall flags. When walls are
		/// enabled it rebuilds links, refreshes emitters and then physics. When walls are disabled
		/// it returns before any link or physics work.
		/// </summary>
		public void StartGame()
		{
			UpdateAllyUnits();
			for (int i = 0; i < m_allies.Count; i++)
			{
				AddUnit(m_allies[i]);
			}
			for (int j = 0; j < m_allies.Count; j++)
			{
				m_allies[j].IsInWall = false;
			}
			if (!WallsEnabled)
			{
				return;
			}
			// Links are rebuilt from scratch. Each unordered pair whose first unit has a body and
			// no impulse is tested once and linked in both directions.
			foreach (KeyValuePair<Unit, List<Unit>> item in m_unitWalls)
			{
				item.Value.Clear();
			}
			for (int i = 0; i < m_allies.Count; i++)
			{
				Unit u = m_allies[i];
				if (u.Body != null && !u.HasImpulse)
				{
					for (int j = i + 1; j < m_allies.Count; j++)
					{
						Unit unit2 = m_allies[j];
						if (InWallConnectRange(u, unit2))
						{
							AddToUnitWallList(u, unit2);
							AddToUnitWallList(unit2, u);
						}
					}
					// StoneForm keeps a unit in a wall even with no neighbour in range.
					if (!u.IsInWall && UnitFX.HasFX(UnitFX.FXType.StoneForm, u))
					{
						u.IsInWall = true;
					}
				}
			}
			for (int i = 0; i < m_allies.Count; i++)
			{
				m_allies[i].SpiritWallPosDirty = false;
				// The indexer finds every ally because AddUnit registered each one above.
				SpiritWallEmitter spiritWallEmitter = m_unitToSpiritWall[m_allies[i]];
				if (spiritWallEmitter != null)
				{
					spiritWallEmitter.UpdateEmitPoints(true);
				}
			}
			// Physics runs last so body creation and enabling see the IsInWall values just
			// computed.
			ForceUpdatePhysics();
		}

		/// <summary>
		/// Adds a link in one direction only, so callers call it twice with the units swapped. The
		/// Contains check keeps each partner listed once.
		/// </summary>
		protected void AddToUnitWallList(Unit u1, Unit toAdd)
		{
			u1.IsInWall = true;
			List<Unit> value = null;
			if (!m_unitWalls.TryGetValue(u1, out value))
			{
				value = new List<Unit>(4);
				m_unitWalls.Add(u1, value);
			}
			if (!value.Contains(toAdd))
			{
				value.Add(toAdd);
			}
		}

		/// <summary>
		/// Returns null for an unregistered unit; otherwise it returns the manager's live list.
		/// </summary>
		public List<Unit> GetWalledAllies(Unit u)
		{
			List<Unit> value = null;
			m_unitWalls.TryGetValue(u, out value);
			return value;
		}

		/// <summary>
		/// Each ally's body, emitter and links are removed. The tracking collections are then
		/// emptied as well.
		/// </summary>
		public void EndGame()
		{
			for (int i = 0; i < m_allies.Count; i++)
			{
				RemoveUnit(m_allies[i]);
			}
			m_physBodies.Clear();
			m_unitBodyMap.Clear();
			m_unitToSpiritWall.Clear();
		}

		public void ActivateSpiritWalls(bool active)
		{
			if (active)
			{
				ForceUpdatePhysics();
			}
			else
			{
				DeactivatePhysics();
			}
		}

		public void StartTurn()
		{
		}

		public void EndTurn()
		{
		}

		public void UpdateLayer(int newLayerIdx)
		{
			World.Instance.UpdateLayer(this, newLayerIdx);
			foreach (KeyValuePair<Unit, SpiritWallEmitter> item in m_unitToSpiritWall)
			{
				World.Instance.UpdateLayer(item.Value, newLayerIdx);
			}
		}

		/// <summary>
		/// Uses physics body positions. Each StoneForm unit adds half of EllipseDimensions to the
		/// reach. With both units in StoneForm the reach is (9.45, 7.875), so two such units 9
		/// apart horizontally link (81 &lt; 89.30). An invisible unit never links.
		/// </summary>
		public bool InWallConnectRange(Unit u1, Unit u2)
		{
			if (!u1.Visible || !u2.Visible)
			{
				return false;
			}
			Vector2 vector = u2.Body.Position - u1.Body.Position;
			Vector2 vector2 = vector;
			vector2.Normalize();
			Vector2 vector3 = Vector2.One;
			vector3 *= EllipseDimensions;
			vector3 *= 2f;
			if (UnitFX.HasFX(UnitFX.FXType.StoneForm, u1))
			{
				vector3 += EllipseDimensions * 0.5f;
			}
			if (UnitFX.HasFX(UnitFX.FXType.StoneForm, u2))
			{
				vector3 += EllipseDimensions * 0.5f;
			}
			if ((vector3 * vector2).LengthSquared() > vector.LengthSquared())
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Updates are skipped while loading. Each dirty, movable unit is re-linked against every
		/// other ally. Then the dirty unit's emitter and StoneForm state are refreshed and its
		/// dirty flag is cleared.
		/// </summary>
		public override void Update(GameTime aTime)
		{
			if (LoadingDisplay.Instance.IsActive)
			{
				return;
			}
			UpdateAllyUnits();
			if (m_player.SpiritWallMgr != this)
			{
				return;
			}
			if (!WallsEnabled)
			{
				for (int i = 0; i < m_allies.Count; i++)
				{
					m_allies[i].IsInWall = false;
				}
				return;
			}
			for (int j = 0; j < m_allies.Count; j++)
			{
				Unit unit = m_allies[j];
				// Only dirty units with a body and no impulse are re-evaluated. The inner loop
				// covers the whole list because the dirty unit must be compared with every ally,
				// not just later ones.
				if (unit.Body == null || unit.HasImpulse || !unit.SpiritWallPosDirty)
				{
					continue;
				}
				for (int k = 0; k < m_allies.Count; k++)
				{
					Unit unit2 = m_allies[k];
					if (unit2 == unit)
					{
						continue;
					}
					// An ally without a body or under impulse loses its own link list and wall
					// flag.
					if (unit2.Body == null || unit2.HasImpulse)
					{
						if (unit2.IsInWall)
						{
							List<Unit> value = null;
							if (m_unitWalls.TryGetValue(unit2, out value))
							{
								value.Clear();
							}
							unit2.IsInWall = false;
						}
					}
					else if (InWallConnectRange(unit, unit2))
					{
						AddToUnitWallList(unit, unit2);
						AddToUnitWallList(unit2, unit);
					}
					else if (unit2.IsInWall && unit.IsInWall)
					{
						List<Unit> value2 = null;
						if (m_unitWalls.TryGetValue(unit, out value2))
						{
							value2.Remove(unit2);
							unit.IsInWall = (value2.Count > 0 || UnitFX.HasFX(UnitFX.FXType.StoneForm, unit));
						}
						else
						{
							unit.IsInWall = UnitFX.HasFX(UnitFX.FXType.StoneForm, unit);
						}
						if (m_unitWalls.TryGetValue(unit2, out value2))
						{
							value2.Remove(unit);
							unit2.IsInWall = (value2.Count > 0 || UnitFX.HasFX(UnitFX.FXType.StoneForm, unit2));
						}
						else
						{
							unit2.IsInWall = UnitFX.HasFX(UnitFX.FXType.StoneForm, unit2);
						}
						// The other unit's emitter is refreshed because its links changed; the
						// dirty unit's own emitter is refreshed after this loop.
						SpiritWallEmitter value3 = null;
						if (m_unitToSpiritWall.TryGetValue(unit2, out value3))
						{
							value3.UpdateEmitPoints(false);
						}
					}
				}
				SpiritWallEmitter value4 = null;
				if (m_unitToSpiritWall.TryGetValue(unit, out value4))
				{
					value4.MaybeSetupRingCache();
					value4.MaybeUpdateEmitPointCache(true);
					value4.UpdateEmitPoints(true);
				}
				if (!unit.IsInWall && UnitFX.HasFX(UnitFX.FXType.StoneForm, unit))
				{
					unit.IsInWall = true;
				}
				unit.SpiritWallPosDirty = false;
			}
			// Physics bodies are resynced only while a selected unit exists and is neither acting
			// nor falling.
			Unit selectedUnit = m_player.GetSelectedUnit();
			if ((object)selectedUnit != null && selectedUnit.GetMode() != Unit.Modes.ACTION && selectedUnit.GetMode() != Unit.Modes.FALLING)
			{
				ForceUpdatePhysics();
			}
		}

		/// <summary>
		/// Marks the linked allies dirty, but not u itself, so the next Update re-checks their
		/// links.
		/// </summary>
		public void DirtyWallUnitsConnectedTo(Unit u)
		{
			List<Unit> value;
			if (m_unitWalls.TryGetValue(u, out value))
			{
				for (int i = 0; i < value.Count; i++)
				{
					value[i].SpiritWallPosDirty = true;
				}
			}
		}

		/// <summary>
		/// Returns null for a unit that is not in a wall, even when an emitter is registered for
		/// it.
		/// </summary>
		public SpiritWallEmitter GetSpiritWallEmitter(Unit u)
		{
			if (u == null || !u.IsInWall)
			{
				return null;
			}
			SpiritWallEmitter value = null;
			m_unitToSpiritWall.TryGetValue(u, out value);
			return value;
		}

		public void GraphicsQualityChanged(Unit u)
		{
			SpiritWallEmitter value = null;
			m_unitToSpiritWall.TryGetValue(u, out value);
			if (value != null)
			{
				value.GraphicsQualityChanged();
				value.UpdateEmitPoints(true);
			}
		}

		public override void Render(Camera aCamera, GraphicsDevice aDevice)
		{
		}

		/// <summary>
		/// Returning the fraction from the callback clips the ray at that hit, so the hit stored
		/// last is the closest qualifying fixture. A nonzero normal serves as the hit flag and is
		/// cleared before the cast. The fixture is reported only when that flag is set.
		/// </summary>
		public static bool RayCastClosestPoint(Vector2 start, Vector2 end, out Vector2 collisionPt, out Fixture closestFixture)
		{
			lock (Physics.World)
			{
				s_rayCastCollisionPoint = Vector2.Zero;
				s_rayCastCollisionNormal = Vector2.Zero;
				try
				{
					Physics.World.RayCast(RayCastCallbackClosest, start, end);
				}
				catch
				{
				}
				closestFixture = ((s_rayCastCollisionNormal != Vector2.Zero) ? s_rayCastFixture : null);
				collisionPt = s_rayCastCollisionPoint;
				return s_rayCastCollisionNormal != Vector2.Zero;
			}
		}

		/// <summary>
		/// The callback returns 0 on the first qualifying fixture, which ends the cast there. The
		/// ignore object is cleared afterwards.
		/// </summary>
		public static bool RayCast(Vector2 start, Vector2 end, object ignoreUserData)
		{
			lock (Physics.World)
			{
				s_rayCastIgnoreObj = ignoreUserData;
				s_rayCastHit = false;
				try
				{
					Physics.World.RayCast(RayCastCallback, start, end);
				}
				catch
				{
				}
				s_rayCastIgnoreObj = null;
				return s_rayCastHit;
			}
		}

		public static bool TestPoint(Vector2 start, object ignoreObj)
		{
			lock (Physics.World)
			{
				// The query uses a 0.001 box around the point and matches fixtures by bounding-box
				// overlap rather than exact ellipse shape.
				AABB aabb = new AABB(0.001f, 0.001f, start);
				s_bTestPointCollision = false;
				s_testPointIgnoreObj = ignoreObj;
				try
				{
					Physics.World.QueryAABB(TestPointCallback, ref aabb);
				}
				catch
				{
				}
				s_testPointIgnoreObj = null;
				return s_bTestPointCollision;
			}
		}

		private static bool TestPointCallback(Fixture fixture)
		{
			if (fixture == null || (s_testPointIgnoreObj != null && fixture.UserData == s_testPointIgnoreObj))
			{
				return true;
			}
			// This blocking rule is shared with both ray callbacks: a Character fixture whose unit
			// is in a wall, has an owner other than the current player, and uses a different wall
			// manager. Teammates sharing a manager never block each other. Returning false stops
			// the query.
			if ((fixture.CollisionFilter.CollisionCategories & (Category)s_characterFlag) != 0 && fixture.UserData != null && fixture.UserData is Unit)
			{
				Unit obj = fixture.UserData as Unit;
				UnitOwner owner = obj.GetOwner();
				if (obj.IsInWall && owner != s_currentPlayer && s_currentPlayer.SpiritWallMgr != owner.SpiritWallMgr)
				{
					s_bTestPointCollision = true;
					return false;
				}
			}
			return true;
		}

		private static float RayCastCallbackClosest(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
		{
			// Returning -1 makes the cast ignore this fixture and continue.
			if (fixture == null || fraction > 1f)
			{
				return -1f;
			}
			if ((fixture.CollisionFilter.CollisionCategories & (Category)s_characterFlag) != 0 && fixture.UserData != null && fixture.UserData is Unit)
			{
				Unit obj = fixture.UserData as Unit;
				UnitOwner owner = obj.GetOwner();
				if (obj.IsInWall && owner != s_currentPlayer && s_currentPlayer.SpiritWallMgr != owner.SpiritWallMgr)
				{
					s_rayCastCollisionPoint = point;
					s_rayCastCollisionNormal = normal;
					s_rayCastFixture = fixture;
					return fraction;
				}
			}
			return -1f;
		}

		private static float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
		{
			if (fixture == null || fraction > 1f)
			{
				return -1f;
			}
			if ((fixture.CollisionFilter.CollisionCategories & (Category)s_characterFlag) != 0 && fixture.UserData != null && fixture.UserData is Unit && fixture.UserData != s_rayCastIgnoreObj)
			{
				Unit obj = fixture.UserData as Unit;
				UnitOwner owner = obj.GetOwner();
				if (obj.IsInWall && owner != s_currentPlayer && s_currentPlayer.SpiritWallMgr != owner.SpiritWallMgr)
				{
					s_rayCastHit = true;
					return 0.0f;
				}
			}
			return -1f;
		}

		/// <summary>
		/// Returns false at once when walls are disabled. A start point inside an enemy wall counts
		/// as a collision at the start itself. Otherwise the closest qualifying hit toward the
		/// target's collision centre is found.
		/// </summary>
		public bool TestCollision(Vector2 startPos, Unit instigator, Unit target, out Vector2 collisionPt)
		{
			if (!WallsEnabled)
			{
				collisionPt = Vector2.Zero;
				return false;
			}
			Fixture closestFixture = null;
			Vector2 end = target.Position + target.CollisionOffset;
			s_currentPlayer = ((instigator != null) ? instigator.GetOwner() : null);
			if (TestPoint(startPos, target))
			{
				collisionPt = startPos;
				return true;
			}
			if (RayCastClosestPoint(startPos, end, out collisionPt, out closestFixture))
			{
				if (s_debugVisible)
				{
					Overlay.Instance.DrawArrow(startPos, collisionPt, (closestFixture != null && closestFixture.UserData != target) ? Color.Red : Color.GreenYellow);
				}
				// If the closest hit is the target's own fixture, nothing stands in between.
				if (closestFixture == null || closestFixture.UserData == target)
				{
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Any qualifying hit other than the target blocks the shot; this overload reports no hit
		/// point.
		/// </summary>
		public bool TestCollision(Vector2 startPos, Unit instigator, Unit target)
		{
			if (!WallsEnabled)
			{
				return false;
			}
			Vector2 position = target.Position + target.CollisionOffset;
			s_currentPlayer = ((instigator != null) ? instigator.GetOwner() : null);
			if (TestPoint(startPos, target))
			{
				return true;
			}
			if (RayCast(startPos, position, target))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// A unit in a wall, including through StoneForm, gets a defense bonus of 1.
		/// </summary>
		public int GetDefenseBonus(Unit u)
		{
			if (u.IsInWall)
			{
				return 1;
			}
			return 0;
		}
	}
}
