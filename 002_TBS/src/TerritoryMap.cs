/*
 * Holds one level's play area. It indexes the units, buildings and items added to it, and keeps
 * per-player and per-turn counters that are saved with the game. It also answers terrain and
 * collision queries. When a physics world exists, terrain lookups use the body that CreatePhysics
 * builds from CollisionShapes; otherwise they read the collision color grid, mapping world
 * positions to grid cells. Collision tests put the query box and its corners in shared fields,
 * lock the physics world, and let the query callback set a hit flag. FindSafePosition and
 * FindSafePositionSkull use IsOccupied to search rings of points around a blocked spot.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.UI;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.PlacementTool;
using AngelXNA.Messaging;
using AngelXNA.Infrastructure.Console;
using AngelXNA.Util;

using Polenter.Serialization;

using FarseerPhysics.Collision;

namespace TBS
{
	/// <summary>
	/// Level Page
	/// </summary>
	[APTExport]
	public class TerritoryMap : Map.Page, IUsePhysics
	{
		private List<Terrain.Types> m_testTerrainList = new List<Terrain.Types>();

		public WeatherManager.WeatherType Weather
		{
			get;
			set;
		}

		public ScreenWorldMap.GoldSkullProgress GoldSkullProgress
		{
			get;
			set;
		}

		public TutorialData TutorialProgress
		{
			get;
			set;
		}


		/// <summary>
		/// Filled by Add and emptied by Remove, so code that needs units can walk this list instead
		/// of the whole layer.
		/// </summary>
		private List<Unit> m_allUnits = new List<Unit>();
		private ReadOnlyCollection<Unit> m_allUnitsReadOnly;
		[BrowsableAttribute(false)]
		[XmlIgnore]
		[ExcludeFromSerialization]
		public ReadOnlyCollection<Unit> AllUnits
		{
			get
			{
				// Created on first use around the live list, so later Add and Remove calls show
				// through this view without rebuilding it.
				if(m_allUnitsReadOnly == null)
				{
					m_allUnitsReadOnly = new ReadOnlyCollection<Unit>(m_allUnits);
				}
				return m_allUnitsReadOnly;
			}
		}

		/// <summary>
		/// Buildings, including Thorns, are scanned first by the terrain and damage tests below.
		/// </summary>
		private List<Building> m_allBldgs = new List<Building>();
		private ReadOnlyCollection<Building> m_allBldgsReadOnly;
		[BrowsableAttribute(false)]
		[XmlIgnore]
		[ExcludeFromSerialization]
		public ReadOnlyCollection<Building> AllBuildings
		{
			get
			{
				if(m_allBldgsReadOnly == null)
				{
					m_allBldgsReadOnly = new ReadOnlyCollection<Building>(m_allBldgs);
				}
				return m_allBldgsReadOnly;
			}
		}

		private List<UnitItem> m_allItems = new List<UnitItem>();
		private ReadOnlyCollection<UnitItem> m_allItemsReadOnly;
		[BrowsableAttribute(false)]
		[XmlIgnore]
		[ExcludeFromSerialization]
		public ReadOnlyCollection<UnitItem> AllItems
		{
			get
			{
				if(m_allItemsReadOnly == null)
				{
					m_allItemsReadOnly = new ReadOnlyCollection<UnitItem>(m_allItems);
				}
				return m_allItemsReadOnly;
			}
		}

		public bool SaveProgress
		{
			get;
			set;
		}

		public int RoundNumber
		{
			get;
			set;
		}

		/// <summary>
		/// Each per-player array holds 4 slots, one per player index. A setter replaces the whole
		/// array, so callers must supply 4 entries.
		/// </summary>
		/// <summary>
		/// Armies a map holds; the per-player arrays below have one slot each.
		/// </summary>
		public static readonly int s_MaxPlayers = 4;

		/// <summary>
		/// Indexed by player slot 0 to 3. The setter swaps in the whole array, so a replacement
		/// needs four entries for code that indexes every slot.
		/// </summary>
		private int[] m_playerRiceCounts = new int[4] { 0, 0, 0, 0 };
		public int[] PlayerRiceCounts
		{
			get { return m_playerRiceCounts; }
			set { m_playerRiceCounts = value; }
		}

		private bool[] m_playerShogunActive = new bool[4] {false, false, false, false};
		public bool[] PlayerShogunActive
		{
			get { return m_playerShogunActive; }
			set { m_playerShogunActive = value; }
		}


		/////////////////////////////////////////////////////////////
		//
		// Save Game Stuff
		//  Accessors used by saveregsitered properties
		private List<string> m_actedUnitNames = new List<string>();
		public List<string> ActedUnitNames
		{
			get { return m_actedUnitNames; }
			set { m_actedUnitNames = value; }
		}

		public UnitArchetype.TeamColor ActingPlayer
		{
			get;
			set;
		}

		private int m_curTurnPlacement;
		public int CurrentTurnPlacement
		{
			get { return m_curTurnPlacement; }
			set { m_curTurnPlacement = value; }
		}

		/// <summary>
		/// Bit flags that combine in TurnStatus, e.g. TurnStarted together with WeatherLightning is
		/// 1 | 4 = 5.
		/// </summary>
		public enum TurnStatusFlags
		{
			None				= 0,
			TurnStarted			= 1 << 0,
			WeatherAvalanche	= 1 << 1,
			WeatherLightning	= 1 << 2,
			WinterGoddessSpell	= 1 << 3
		};

		private TurnStatusFlags m_turnStatus;
		public TurnStatusFlags TurnStatus
		{
			get { return m_turnStatus; }
			set { m_turnStatus = value; }
		}

		/// <summary>
		/// Starts at -1, so it differs from round 0.
		/// </summary>
		protected int m_lastSpacingRoundNum = -1;
		private List<string> m_profileNames = new List<string>();
		public List<string> ProfileNames
		{
			get { return m_profileNames; }
			set { m_profileNames = value; }
		}

		public int SPNumLedgeKills
		{
			get;
			set;
		}
		public int SPNumKills
		{
			get;
			set;
		}
		public int SPNumSummons
		{
			get;
			set;
		}

		private int[] m_playerKills = new int[4]{0,0,0,0};
		public int[] NumKills
		{
			get { return m_playerKills; }
			set { m_playerKills = value; }
		}

		private int[] m_playerSummons = new int[4]{0,0,0,0};
		public int[] NumSummons
		{
			get { return m_playerSummons; }
			set { m_playerSummons = value; }
		}

		private int[] m_playerAttacks = new int[4] { 0, 0, 0, 0 };
		public int[] NumAttacks
		{
			get { return m_playerAttacks; }
			set { m_playerAttacks = value; }
		}

		private int[] m_playerHaunts = new int[4] { 0, 0, 0, 0 };
		public int[] NumHaunts
		{
			get { return m_playerHaunts; }
			set { m_playerHaunts = value; }
		}

		private int[] m_playerSkullsEaten = new int[4] { 0, 0, 0, 0 };
		public int[] NumSkullsEaten
		{
			get { return m_playerSkullsEaten; }
			set { m_playerSkullsEaten = value; }
		}

		private int[] m_playerHeals = new int[4] { 0, 0, 0, 0 };
		public int[] NumHeals
		{
			get { return m_playerHeals; }
			set { m_playerHeals = value; }
		}

		private int[] m_playerDeaths = new int[4] { 0, 0, 0, 0 };

		private int[] m_playerSummonSteals = new int[4] { 0, 0, 0, 0 };
		public int[] NumSummonSteals
		{
			get { return m_playerSummonSteals; }
			set { m_playerSummonSteals = value; }
		}

		private int[] m_playerGeneralKills = new int[4] { 0, 0, 0, 0 };
		public int[] NumGeneralKills
		{
			get { return m_playerGeneralKills; }
			set { m_playerGeneralKills = value; }
		}

		private int[] m_maxRice = new int[4] { 0, 0, 0, 0 };
		public int[] MaxRice
		{
			get { return m_maxRice; }
			set { m_maxRice = value; }
		}

		private int[] m_numDeaths = new int[4] { 0, 0, 0, 0 };
		public int[] NumDeaths
		{
			get { return m_numDeaths; }
			set { m_numDeaths = value; }
		}

		private UnitArchetype.TeamColor[] m_teamColors = new UnitArchetype.TeamColor[4];
		public UnitArchetype.TeamColor[] TeamColors
		{
			get { return m_teamColors; }
			set { m_teamColors = value; }
		}

		private int[] m_allyPositions = new int[4];
		public int[] AllyMapPositions
		{
			get { return m_allyPositions; }
			set { m_allyPositions = value; }
		}

		public float PlayTime
		{
			get;
			set;
		}

		public bool UsedCasual
		{
			get;
			set;
		}

		//Level script info
		[BrowsableAttribute(false)]
		public int ScriptCommand
		{
			get;
			set;
		}
		[BrowsableAttribute(false)]
		public string ScriptFileName
		{
			get;
			set;
		}


		[BrowsableAttribute(false)]
		public int LastSpacingRoundNum
		{
			get { return m_lastSpacingRoundNum; }
			set { m_lastSpacingRoundNum = value; }
		}

		/// <summary>
		/// Physics Collision Shape
		/// </summary>
		[XmlIgnore]
		[BrowsableAttribute(false)]
		[ExcludeFromSerialization]
		public List<FarseerPhysics.Common.Vertices> CollisionShapes
		{
			get;
			set;
		}

		/// <summary>
		/// Physics Collision Flags
		/// </summary>
		[XmlIgnore]
		[BrowsableAttribute(false)]
		[ExcludeFromSerialization]
		public List<int> CollisionFlags
		{
			get;
			set;
		}


		public TerritoryMap()
			: base()
		{
			ContentSlot = TBSGameManager.LevelContentSlot;

			// Every ally slot starts at -1, meaning no map position is assigned.
			for(int kIter = 0; kIter < m_allyPositions.Length; ++kIter)
			{
				m_allyPositions[kIter] = -1;
			}

			// Maps built in the editor are not handed to Physics; only maps created outside the
			// editor are registered.
			if(!World.Instance.IsEditor)
			{
				Physics.RegisterPhysicsObject(this);
			}
		}

		public TerritoryMap(string mapName)
			: this() // default important stuff
		{
		}
		#region Level Manipulation

		/// <summary>
		/// Checks sources in priority order: a building containing the point wins, then an ice
		/// puddle, then any Ice-layer fixture of this map's body. The first match gives the type
		/// and color; a point matching none is NORMAL with the first terrain entry's color.
		/// </summary>
		public Terrain.Types PhysicsTestTerrain(Vector2 pos, out Color resultColor)
		{
			//Scan for flexible terrain (destructible buildings);
			for(int i = 0; i < m_allBldgs.Count; ++i)
			{
				Building flexibleTerrain = m_allBldgs[i];
				if(flexibleTerrain == null) { continue; }
				if(flexibleTerrain.IsPointInside(ref pos))
				{
					// The building's own terrain type picks the color from the terrain table by
					// that type's index.
					resultColor = Terrain.AllTypes[(int)flexibleTerrain.GetTerrainType()].m_color;
					return flexibleTerrain.GetTerrainType();
				}
			}

			//Scan for flexible terrain (ice puddles);
			for(int i = 0; i < IcePuddle.Puddles.Count; ++i)
			{
				IcePuddle flexibleTerrain = IcePuddle.Puddles[i];
				if(flexibleTerrain == null) { continue; }
				if(flexibleTerrain.IsPointInside(ref pos))
				{
					resultColor = Terrain.AllTypes[(int)Terrain.Types.ICE].m_color;
					return Terrain.Types.ICE;
				}
			}

			// m_physBody stays null until CreatePhysics builds it from collision shapes, so a map
			// without shapes reports only buildings and puddles here.
			if(m_physBody != null)
			{
				for(int fixIter = 0; fixIter < m_physBody.FixtureList.Count; ++fixIter)
				{
					var fixture = m_physBody.FixtureList[fixIter];
					int collCats = (int)fixture.CollisionFilter.CollisionCategories;
					//test for ice
					if(0 < (collCats & (int)Physics.CollisionLayer.Ice))
					{
						if(fixture.TestPoint(ref pos))
						{
							resultColor = Terrain.AllTypes[(int)Terrain.Types.ICE].m_color;
							return Terrain.Types.ICE;
						}
					}
				}
			}

			resultColor = Terrain.AllTypes[0].m_color;
			return Terrain.Types.NORMAL;
		}

		/// <summary>
		/// Considers only Thorns buildings and fixtures on the Lethal or Ice layers. The return
		/// says whether the point takes damage; bLethalDmg and bIsIce describe the fixture that was
		/// hit.
		/// </summary>
		public bool TestTerrainDamage( ref Vector2 pos, out bool bLethalDmg, out bool bIsIce)
		{
			bool bDamages = false;
			bIsIce = false;
			bLethalDmg = false;
			//Scan for flexible terrain (destructible buildings);
			for(int i = 0; i < m_allBldgs.Count; ++i)
			{
				Building flexibleTerrain = m_allBldgs[i];
				// The 'as' cast yields null for a null entry too, so a null slot is skipped
				// without a separate check.
				if(flexibleTerrain as Thorns != null && flexibleTerrain.IsPointInside(ref pos))
				{
					bDamages = true;
					break;
				}
			}

			if(m_physBody != null)
			{
				for(int fixIter = 0; fixIter < m_physBody.FixtureList.Count; ++fixIter)
				{
					var fixture = m_physBody.FixtureList[fixIter];
					int collCats = (int)fixture.CollisionFilter.CollisionCategories;
					bool bTestLethal = (0 < (collCats & (int)Physics.CollisionLayer.Lethal));
					bool bTestDamage = (0 < (collCats & (int)Physics.CollisionLayer.Ice));
					if(bTestLethal || bTestDamage)
					{
						// The first fixture containing the point sets all three outputs and
						// replaces a Thorns result. A point on an Ice-only fixture returns false
						// with bIsIce true; one on a Lethal fixture returns true with bLethalDmg
						// true.
						if(fixture.TestPoint(ref pos))
						{
							bDamages = bTestLethal;
							bLethalDmg = bTestLethal;
							bIsIce = bTestDamage;
							break;
						}
					}
				}
			}

			return bDamages;
		}

		/// <summary>
		/// Looks only at this map's Ice-layer fixtures, not at puddles or buildings, and returns
		/// false when no body exists.
		/// </summary>
		public bool TestIce(ref Vector2 pos)
		{
			if(m_physBody != null)
			{
				for(int fixIter = 0; fixIter < m_physBody.FixtureList.Count; ++fixIter)
				{
					var fixture = m_physBody.FixtureList[fixIter];
					int collCats = (int)fixture.CollisionFilter.CollisionCategories;
					
					//skip everything that isn't ice
					if((collCats & (int)Physics.CollisionLayer.Ice) == 0) { continue; }

					if(fixture.TestPoint(ref pos))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Without a physics world, defers to the base test. Otherwise it queries fixtures whose
		/// bounds overlap the box and counts a hit only when one of the box's four corners lies
		/// inside a fixture.
		/// </summary>
		public override bool TestPathCollision(BoundingBox2D bb)
		{
			if(Physics.World == null)
			{
				return base.TestPathCollision(bb);
			}
			var center = bb.Centroid();
			float halfWidth = (bb.Max.X - bb.Min.X) * 0.5f;
			float halfHeight = (bb.Max.Y - bb.Min.Y) * 0.5f;
			// The callback reads the corner fields and writes the hit flag instead of taking
			// arguments, so the lock keeps one query at a time on these shared fields.
			lock(Physics.World)
			{
				m_bAABBQuery = false;
				// Corners run min-min, max-min, max-max, min-max; e.g. a box from (0,0) to (2,4)
				// has centroid (1,2) and gives (0,0), (2,0), (2,4), (0,4).
				m_aabbVert0 = new Vector2(center.X - halfWidth, center.Y - halfHeight);
				m_aabbVert1 = new Vector2(center.X + halfWidth, center.Y - halfHeight);
				m_aabbVert2 = new Vector2(center.X + halfWidth, center.Y + halfHeight);
				m_aabbVert3 = new Vector2(center.X - halfWidth, center.Y + halfHeight);
				// The path callback already skips every unit fixture, so no unit needs ignoring.
				m_AABBQueryIgnoreUnit = null;
				m_AABB = new AABB(bb.Min, bb.Max);
				Physics.World.QueryAABB(TestPathAABBCallbackInternal, ref m_AABB);
				return m_bAABBQuery;
			}
		}

		/// <summary>
		/// Uses the same corner test as TestPathCollision, but unit fixtures also count through box
		/// overlap, and one unit can be excluded. IsOccupied calls this to place units and skulls.
		/// </summary>
		public bool TestCollision(BoundingBox2D bb, Unit ignoreUnit)
		{
			var center = bb.Centroid();
			float halfWidth = (bb.Max.X - bb.Min.X) * 0.5f;
			float halfHeight = (bb.Max.Y - bb.Min.Y) * 0.5f;
			lock(Physics.World)
			{
				m_bAABBQuery = false;
				m_aabbVert0 = new Vector2(center.X - halfWidth, center.Y - halfHeight);
				m_aabbVert1 = new Vector2(center.X + halfWidth, center.Y - halfHeight);
				m_aabbVert2 = new Vector2(center.X + halfWidth, center.Y + halfHeight);
				m_aabbVert3 = new Vector2(center.X - halfWidth, center.Y + halfHeight);
				m_AABBQueryIgnoreUnit = ignoreUnit;
				m_AABB = new AABB(bb.Min, bb.Max);
				Physics.World.QueryAABB(TestAABBCallbackSpawnUnitInternal, ref m_AABB);
				// Cleared right after the query so the field does not keep holding the unit.
				m_AABBQueryIgnoreUnit = null;
				return m_bAABBQuery;
			}
		}

		/// <summary>
		/// Shared by both query methods and their callbacks; meaningful only inside the lock while
		/// QueryAABB runs.
		/// </summary>
		private bool m_bAABBQuery = false;
		private AABB m_AABB;
		private Unit m_AABBQueryIgnoreUnit;
		private Vector2 m_aabbVert0;
		private Vector2 m_aabbVert1;
		private Vector2 m_aabbVert2;
		private Vector2 m_aabbVert3;
		/// <summary>
		/// Built by CreatePhysics and removed by DestroyPhysics; while it is null, every
		/// fixture-based test finds no terrain fixtures.
		/// </summary>
		protected FarseerPhysics.Dynamics.Body m_physBody;

		/// <summary>
		/// Internal callback for TestPathCollision
		/// </summary>
		/// <param name="f">Physics fixture</param>
		/// <returns>true to continue searching, false to break early</returns>
		public bool TestPathAABBCallbackInternal(FarseerPhysics.Dynamics.Fixture f)
		{
			if(f == null) { return true; }
			// Units never block paths. Sensors are skipped unless they are on the IntTral layer,
			// so terrain and ice sensors do not count, while IntTral sensors do.
			if(f.UserData as Unit != null) { return true; }
			var collisionCategories = (int)f.CollisionFilter.CollisionCategories;
			if(f.IsSensor && (collisionCategories & (int)Physics.CollisionLayer.IntTral) == 0)
			{
				return true;
			}

			// Returning false stops the world query at the first corner hit.
			if(f.TestPoint(ref m_aabbVert0)
				|| f.TestPoint(ref m_aabbVert1)
				|| f.TestPoint(ref m_aabbVert2)
				|| f.TestPoint(ref m_aabbVert3)
				)
			{
				m_bAABBQuery = true;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Internal callback for TestCollision
		/// </summary>
		/// <param name="f">Physics fixture</param>
		/// <returns>true to continue searching, false to break early</returns>
		public bool TestAABBCallbackSpawnUnitInternal(FarseerPhysics.Dynamics.Fixture f)
		{
			if(f == null) { return true; }
			// Sensors, which include terrain and ice fixtures, never count as occupying space.
			if(f.IsSensor) { return true; }
			var fixUnit = (f.UserData as Unit);
			if(m_AABBQueryIgnoreUnit != null)
			{
				if(fixUnit == m_AABBQueryIgnoreUnit) { return true; }
			}

			//test other unit collisions
			AABB aabb = default(AABB);
			// A unit fixture is tested with a box sized like its own bounds and placed from its
			// body's position. A unit overlapping the query box therefore counts even when no
			// query corner falls inside its shape.
			if(fixUnit != null && f.Body != null)
			{
				f.GetAABB(ref aabb, 0);
				var dims = aabb.UpperBound - aabb.LowerBound;
				aabb = new AABB(dims.X, dims.Y, f.Body.Position - (dims * 0.5f));
				if(AABB.TestOverlap(ref aabb, ref m_AABB))
				{
					m_bAABBQuery = true;
					return false;
				}
			}
			if(f.TestPoint(ref m_aabbVert0)
				|| f.TestPoint(ref m_aabbVert1)
				|| f.TestPoint(ref m_aabbVert2)
				|| f.TestPoint(ref m_aabbVert3)
				)
			{
				m_bAABBQuery = true;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Uses physics when a world exists. Otherwise it maps the position into the collision
		/// grid, with the map center at the grid's middle and Y flipped. Example: Size.X 100 and
		/// grid width 200 turn pos.X 10 into column 10*2+100 = 120.
		/// </summary>
		public Terrain.Types TestTerrain(Vector2 pos, out Color resultColor)
		{
			if(Physics.World != null)
			{
				return PhysicsTestTerrain(pos, out resultColor);
			}
			int testX = (int)(pos.X * m_collWidth / Size.X + (m_collWidth * 0.5f));
			int testY = m_collHeight - (int)(pos.Y * m_collHeight / Size.Y + (m_collHeight * 0.5f));
			if(testY >= 0 && testY < m_collHeight
				&& testX >= 0 && testX < m_collWidth)
			{
				resultColor = m_collData[testY * m_collWidth + testX];
				return Terrain.GetTypeFromColor(resultColor);
			}
			
			// Positions off the grid read as NORMAL terrain.
			resultColor = Terrain.AllTypes[0].m_color;
			return Terrain.Types.NORMAL;
		}

		/// <summary>
		/// Fills 'retList' with the TerrainTypes contained within 'pos' +- width/2 ,height/2
		/// </summary>
		/// <param name="pos">center of region to test</param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <param name="retList">outparam, don't reset this list!</param>
		/// <returns>true if anything was added to 'retList'</returns>
		public bool GetTerrainTypes(Vector2 pos, float width, float height, List<Terrain.Types> retList)
		{
			// Always reads the collision grid, even when a physics world exists. The region spans
			// center minus extent to center plus extent inclusive: width 4 at 2 cells per unit
			// gives extent 4, so 9 columns.
			int numTypesAdded = 0;
			int centerX = (int)(pos.X * m_collWidth / Size.X + (m_collWidth * 0.5f));
			int centerY = m_collHeight - (int)(pos.Y * m_collHeight / Size.Y + (m_collHeight * 0.5f));
			int extentsX = (int)(width * 0.5f * m_collWidth / Size.X);
			int extentsY = (int)(height * 0.5f * m_collHeight / Size.Y);
			for(int updateY = centerY - extentsY; updateY <= centerY + extentsY; ++updateY)
			{
				if(updateY < 0 || updateY >= m_collHeight)
				{
					continue;
				}
				for(int updateX = centerX - extentsX; updateX <= centerX + extentsX; ++updateX)
				{
					if(updateX < 0 || updateX >= m_collWidth)
					{
						continue;
					}

					// Only types not already in retList are added and counted, so the result is
					// false when every type found was listed before the call.
					Terrain.Types curType = Terrain.GetTypeFromColor(m_collData[updateY * m_collWidth + updateX]);
					bool bHasType = false;
					for(int i = 0; i < retList.Count; ++i)
					{
						if(retList[i] == curType)
						{
							bHasType = true;
							break;
						}
					}

					if(bHasType == false)
					{
						retList.Add(curType);
						++numTypesAdded;
					}
				}
			}

			return numTypesAdded > 0;
		}


		/// <summary>
		/// Returns true with pos unchanged when the spot is free. Otherwise it tries 6 rings of 12
		/// points and moves pos to the first free one. The first ring sits at radius + 0.1 and each
		/// ring is one radius further, so radius 1 tries 1.1, 2.1 up to 6.1.
		/// </summary>
		public bool FindSafePositionSkull(ref Vector2 pos, Skull s, float radius)
		{
			if(IsOccupied(pos, s) == false) { return true; }

			float curge = radius + 0.1f;
			float startAngle = -MathHelper.PiOver2 / 3.0f;
			float stepAngle = MathHelper.PiOver4 / 2.0f;


			for(int i = 0; i < 6; ++i) //number of rings
			{
				for(int j = 0; j < 12; ++j) //degrees
				{
					// The angle is startAngle*j + stepAngle: j = 0 gives 22.5 degrees, and each
					// later j turns 30 degrees back, covering the full circle in 12 steps.
					var tryPos = new Vector2(pos.X + curge * (float)Math.Sin(startAngle * j + stepAngle),
						pos.Y + curge * (float)Math.Cos(startAngle * j + stepAngle));

					if(IsOccupied(tryPos, s) == false)
					{
						pos = tryPos;
						return true;
					}
				}
				curge += radius;
			}
			return false;
		}
		/// <summary>
		/// Runs the same ring search with 10 rings of 16 points spaced 22.5 degrees apart. When the
		/// camera reports extents, a free point outside them is passed over and the search goes on.
		/// </summary>
		public bool FindSafePosition( ref Vector2 pos, Unit u, float radius)
		{
			if(IsOccupied(pos, u) == false) { return true; }

			float curge = radius + 0.1f;
			float startAngle = -MathHelper.PiOver4 / 2.0f;
			float stepAngle = MathHelper.PiOver4 / 2.0f;

			var cameraExtents = World.Instance.Camera.GetExtents();
			for(int i = 0; i < 10; ++i)
			{
				for(int j = 0; j < 16; ++j)
				{
					Vector2 tryPos = new Vector2(pos.X + curge * (float)Math.Sin(startAngle * j + stepAngle),
						pos.Y + curge * (float)Math.Cos(startAngle * j + stepAngle));

					if(IsOccupied(tryPos, u) == false)
					{
						if(cameraExtents.HasValue)
						{
							if(cameraExtents.Value.Contains(tryPos) == false) { continue; } // outside of camera extents
						}
						pos = tryPos;
						return true;
					}
				}
				curge += radius;
			}
			return false;
		}

		public bool IsOccupied( Vector2 pos, Unit u)
		{
			// The box matches the unit collision size centered on pos, and the unit itself is
			// ignored so it does not block its own spot.
			var bb = new BoundingBox2D(
					(pos) - ((Unit.COLLISION_ELLIPSE_SIZE / 2f)),
					(pos) + (Unit.COLLISION_ELLIPSE_SIZE / 2f)
				);
			return TestCollision(bb, u);
		}

		public bool IsOccupied(Vector2 pos, Skull s)
		{
			// A skull uses a smaller box, 0.7 times the unit collision size, and no unit is
			// ignored.
			var bb = new BoundingBox2D(
					(pos) - ((Unit.COLLISION_ELLIPSE_SIZE * 0.35f)),
					(pos) + (Unit.COLLISION_ELLIPSE_SIZE * 0.35f)
				);
			return TestCollision(bb, null);
		}

		public bool GetUnitCollision(Vector2 start, Vector2 end, Unit tester, UnitOwner owner, out Vector2 collisionNormal)
		{
			collisionNormal = Vector2.Zero;
			var allUnits = m_allUnits;
			foreach(Unit u in allUnits)
			{
				if(u == null) { continue; }
				if(u == tester) { continue; }
				if(owner == null) { continue; }

				var curOwner = u.GetOwner();
				UnitOwner otherOwner = tester.GetOwner();
			}
			return false;
		}


		#endregion

		#region Render Layer
    //Keep track of units and buildings so that we don't have to sort through just to find these types
    //Will be used in unit collision stuff and will make computer opponent AI easier to write
    public override void Add(Actor a)
    {
      // Calls base first, then puts the actor into at most one typed list, checked as unit,
      // building, then item. Other actors stay only in the base collection.
      base.Add(a);
      Unit u = a as Unit;
      if (u != null)
      {
        m_allUnits.Add(u);
        return;
      }
      Building b = a as Building;
      if (b != null)
      {
        m_allBldgs.Add(b);
        return;
      }
      UnitItem i = a as UnitItem;
      if (i != null)
      {
        m_allItems.Add(i);
        return;
      }
    }

    //match the add
    public override void Remove(Actor a)
    {
      // Mirrors Add so the typed lists drop any actor that leaves the page.
      base.Remove(a);
      Unit u = a as Unit;
      if (u != null)
      {
        m_allUnits.Remove(u);
        return;
      }
      Building b = a as Building;
      if (b != null)
      {
        m_allBldgs.Remove(b);
        return;
      }
      UnitItem i = a as UnitItem;
      if (i != null)
      {
        m_allItems.Remove(i);
        return;
      }
    }
		#endregion

		#region Physics

    /// <summary>
    /// Create a body from the collision shapes.
    /// </summary>
    public void CreatePhysics()
    {
      // With no collision shapes, nothing happens and m_physBody keeps its value. Shapes are
      // cleaned and split into convex pieces, with the flags partitioned alongside, before one
      // body is generated.
      if(CollisionShapes != null && CollisionShapes.Count > 0)
      {
        var shapeCopy = CollisionShapes;
        var flagCopy = CollisionFlags;
        PhysicsUtil.CleanupShapes(ref shapeCopy);
        PhysicsUtil.ConvexPartition(ref shapeCopy, ref flagCopy);
        m_physBody = PhysicsUtil.GenerateBody(ref shapeCopy, flagCopy);
        for(int i = 0; i < m_physBody.FixtureList.Count; ++i)
        {
          // Every fixture gets friction 0.2 and no bounce.
          m_physBody.FixtureList[i].Friction = 0.2f;
          m_physBody.FixtureList[i].Restitution = 0.0f;
          //terrain is a sensor, and ice is a sensor
          int collCats = (int)m_physBody.FixtureList[i].CollisionFilter.CollisionCategories;
          // Terrain and Ice fixtures become sensors: they still report overlap to the point tests
          // but give no physical push.
          if(0 < (collCats & (int)Physics.CollisionLayer.Terrain) ||
            0 < (collCats & (int)Physics.CollisionLayer.Ice))
          {
            m_physBody.FixtureList[i].IsSensor = true;
          }
        }
      }
    }

    /// <summary>
    /// Destroy the physics object attached.
    /// </summary>
    public void DestroyPhysics()
    {
      // With no body this returns at once, so RegenCollision can call it on maps that never built
      // one.
      if(m_physBody == null) { return; }
      Physics.World.RemoveBody(m_physBody);
      m_physBody = null;
    }
		#endregion

		#region Draw
		/// <summary>
    /// Draw the current level (and units within it)
    /// </summary>
    /// <param name="aCamera"></param>
		/// <param name="aDevice"></param>
		public override void Render(Camera aCamera, GraphicsDevice aDevice)
		{
			// The page draws only when a sprite name is set.
			if(string.IsNullOrEmpty(Sprite) == false)
			{
				base.Render(aCamera, aDevice);
			}
		}

		#region Collision Regen
		/// <summary>
		/// Console command that rebuilds the body of every TerritoryMap on layer 0. The old body is
		/// removed before the new one is made, so a map never has two bodies in the world.
		/// </summary>
		[ConsoleMethod]
		public static void RegenCollision()
		{
			RenderLayer layer = World.Instance.GetLayer(0);
			foreach (Renderable r in layer.Renderables)
			{
				if (r is TerritoryMap)
				{
					(r as TerritoryMap).DestroyPhysics();
                    (r as TerritoryMap).CreatePhysics();
				}
			}
		}
		#endregion
		#endregion
	}
}
