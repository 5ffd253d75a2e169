/*
 * Tracks one side of a battle: its alive, dead and total unit lists, buildings, general, rice, and
 * its opponents, teammates and dynamic allies. The constructor registers the owner in the static
 * Players table by team colour and creates its own spirit wall manager. Allied owners can pool
 * their units into one shared manager through the ally proxy. A game runs StartGame (which calls
 * JoinGame), then per turn StartTurn and EndTurn for the acting side, or WaitTurnStart and
 * WaitTurnEnd for the others, with UpdateDeadUnits moving dead units out and setting Defeated.
 * CloneAsPlayer and CloneAsAI hand the same lists to a new subclass instance, and IsRemote decides
 * whether spawns and turn ends are sent to other machines.
 */
namespace TBS {
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Input;
	using Microsoft.Xna.Framework.Audio;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Net;
	
	using AngelXNA;
	using AngelXNA.Actors;
	using AngelXNA.Infrastructure;
	using AngelXNA.Input;
	using AngelXNA.Level;
	using AngelXNA.Messaging;
	using AngelXNA.Net;
	using AngelXNA.UI;
	using TBS;
	using TBS.Properties;
	
	public class UnitOwner
	{
		/// <summary>
		/// Chains to the main constructor, so m_tbsPlayer is still null while that constructor runs
		/// and is only stored afterwards.
		/// </summary>
		protected UnitOwner(TBSPlayer player, int mapPlacement)
			: this(mapPlacement, (UnitArchetype.TeamColor)player.Army, player.ControllerIndex)
		{
			this.m_tbsPlayer = player;
		}
		

		/// <summary>
		/// Each read-only view is built on first use and wraps the live list, so it reflects later
		/// adds and removes; Clone copies each view together with its list.
		/// </summary>
		private ReadOnlyCollection<Unit> m_aliveUnitsReadOnly = null;
		private ReadOnlyCollection<Unit> m_deadUnitsReadOnly = null;
		private ReadOnlyCollection<Unit> m_allUnitsReadOnly = null;
		private ReadOnlyCollection<Building> m_bldgsReadOnly = null;
		/// <summary>
		/// Alive holds units that are not dead; dead holds dead units whose skull has not been
		/// consumed; all holds every unit added until RemoveUnit takes it out.
		/// </summary>
		protected List<Unit> m_aliveUnits = new List<Unit>();
		protected List<Unit> m_deadUnits = new List<Unit>();
		protected List<Unit> m_allUnits = new List<Unit>();
		protected List<Building> m_buildings = new List<Building>();
		/// <summary>
		/// Set by AddUnit for a UnitArchetype_Shogun unit; if it is dead, IsDefeated returns true
		/// even while other units live.
		/// </summary>
		protected Unit m_general = null;
		protected StatManager m_statMgr = new StatManager();
		/// <summary>
		/// Shared manager used while allied: null when not sharing, equal to m_spiritWallMgr when
		/// this owner hosts the pool, or another owner's manager when this owner's units were moved
		/// there.
		/// </summary>
		protected SpiritWallManager m_spiritWallMgrAllyProxy = null;
		protected SpiritWallManager m_spiritWallMgr = null;
		/// <summary>
		/// Returns the shared manager when one is set, otherwise the owner's own; UpdateDeadUnits
		/// removes dead units through this.
		/// </summary>
		public SpiritWallManager SpiritWallMgr
		{
			get
			{
				if (m_spiritWallMgrAllyProxy != null)
				{ return m_spiritWallMgrAllyProxy; }
				
				return m_spiritWallMgr;
			}
		}
		public SpiritWallManager SpiritWallMgrAllyProxy { get { return m_spiritWallMgrAllyProxy; } }

		protected List<UnitOwner> m_opponents = new List<UnitOwner>();
		private ReadOnlyCollection<UnitOwner> m_opponentsReadOnly = null;
		protected List<UnitOwner> m_teammates = new List<UnitOwner>();
		private ReadOnlyCollection<UnitOwner> m_teammatesReadOnly = null;
		/// <summary>
		/// Dynamic allies and teammates both count as friendly in IsFriendly and both join the
		/// spirit wall pool; only dynamic allies have a removal method here.
		/// </summary>
		protected List<UnitOwner> m_dynAllies = new List<UnitOwner>();
		private ReadOnlyCollection<UnitOwner> m_dynAlliesReadOnly = null;

		/// <summary>
		/// Set on the first AddUnit; UpdateDeadUnits marks Defeated only once this is set, so an
		/// owner whose lists are empty before any unit arrives is not defeated.
		/// </summary>
		protected bool m_bWantsEndTurn = false;
		protected bool m_bInPhase = false;
		protected bool m_bUnitAdded = false;
		protected UnitArchetype.TeamColor m_teamColor = UnitArchetype.TeamColor.Max;
		protected Color m_color = Color.White;
		public Color Color { get { return m_color; } }
		protected Color m_uiColor = Color.White;
		public Color UIColor { get { return m_uiColor; } }
		protected float m_zoomDist = 35.0f;
		public float ZoomDistance
		{
			get { return m_zoomDist; }
			set { m_zoomDist = value; }
		}
		protected PlayerIndex m_playerIndex = PlayerIndex.One;

		public bool TertiaryInputDisabled;
		public bool SecondaryInputDisabled;
		public bool EatSkullDisabled;
		public bool HauntDisabled;

		protected NetworkGamer m_netGamer = null;
		public NetworkGamer NetGamer { get { return m_netGamer; } set { m_netGamer = value; } }
		/// <summary>
		/// True when a network game's gamer for this owner is not local, or while an async game is
		/// replaying a recorded turn; EndTurn and SpawnUnit then skip sending packets and SpawnUnit
		/// takes the NetID it is given.
		/// </summary>
		public bool IsRemote 
		{
			get
			{
				if (World.Instance.IsNetGame && m_netGamer != null && !m_netGamer.IsLocal)
				{ return true; }

				if (ScreenPlayLevel.IsAsyncGame && AsyncTurnLog.Instance.HasTurnPlayback)
				{ return true; }

				return false;
			}
		}
		/// <summary>
		/// Only counts network games, and falls back to the guest parent's gamer when this owner
		/// has none; unlike IsRemote it ignores async turn playback.
		/// </summary>
		public bool IsOnlineRemote
		{
			get
			{
				if (!World.Instance.IsNetGame)
				{ return false; }

				NetworkGamer gamer = m_netGamer;

				if (gamer == null && m_tbsPlayer != null && m_tbsPlayer.GetGuestParent() != null)
				{ gamer = m_tbsPlayer.GetGuestParent().NetGamer; }

				if (gamer != null && !gamer.IsLocal)
				{ return true; }

				return false;
			}
		}
		
		protected int m_mapPlacement = -1;
		public int MapPlacement { get { return m_mapPlacement; } }
		
		protected TBSPlayer m_tbsPlayer;
		public TBSPlayer TBSPlayer { get { return m_tbsPlayer; } }

		private string m_teamStr = "Max";

		protected int m_rice;
		/// <summary>
		/// Rebuilds the cached strings and reports to the stat manager only when the value changes;
		/// setting rice from 10 to 7 gives "7" and UI_RICE + " 7".
		/// </summary>
		public int Rice 
		{
			get{return m_rice;}
			set 
			{
				if (m_rice != value)
				{
					m_rice = value;

					m_riceStrUnlabeled = m_rice.ToString();
					m_riceStrLabeled = AllResources.UI_RICE + " " + m_riceStrUnlabeled;

					m_statMgr.UpdateMaxRice(m_rice);
				}
			} 
		}
		public string RiceString { get { return m_riceStrLabeled; } }
		private string m_riceStrLabeled = AllResources.UI_RICE + " 0";
		public string RiceStringUnlabeled { get { return m_riceStrUnlabeled; } }
		private string m_riceStrUnlabeled = "0";
		/// <summary>
		/// Cleared to 0 in both StartTurn and WaitTurnStart.
		/// </summary>
		public int RicePromisedForAlliance { get; set; }
		
		/// <summary>
		/// Counts alive units whose X is left of the camera and compares with half the count by
		/// integer division. With 5 units and 3 on the left, 3 &gt; 2 gives true; with 4 units and
		/// 2 on the left the tie is settled by the average X. With no units the count ties at 0 and
		/// the zero vector is compared with the camera X.
		/// </summary>
		public bool IsScrollOnRight
		{
			get
			{
				if (World.Instance.Camera == null)
				{ return false; }

				int num_left = 0;
				for(int i = 0; i < m_aliveUnits.Count; i++)
				{
					if (m_aliveUnits[i].Position.X < World.Instance.Camera.Position.X)
					{ num_left++; }
				}

				if (num_left > (m_aliveUnits.Count/2))
				{ return true; }

				else if (num_left == (m_aliveUnits.Count/2))
				{
					Vector2 ave_loc = Vector2.Zero;
					if (m_aliveUnits.Count > 0)
					{
						for(int i = 0; i < m_aliveUnits.Count; i++)
						{ ave_loc += m_aliveUnits[i].Position; }

						ave_loc /= m_aliveUnits.Count;
					}
					return ave_loc.X < World.Instance.Camera.Position.X;
				}
				else
				{ return false; }
			}
		}

		// positioning for screen printouts
		protected Vector2 m_riceScreenPos;
		public Vector2 RiceScreenPos
		{ get { return m_riceScreenPos; } }

		protected Vector2 m_unitDispScreenPos;
		public Vector2 UnitDisplayScreenPos
		{ get { return m_unitDispScreenPos; } }

		/// <summary>
		/// Indexed by the team colour cast to int; each constructor writes itself in, so a later
		/// owner of the same colour replaces the earlier one.
		/// </summary>
		public static UnitOwner[] Players = new UnitOwner[8];
		/// <summary>
		/// Default 5; StartGame sets 4 in party mode, StartTurn sets MaxOrders outside party mode,
		/// and CheckPartyModeOrders sets it in party mode.
		/// </summary>
		protected int m_ordersPerTurn = 5;
		public int OrdersPerTurn { get { return m_ordersPerTurn; } set { m_ordersPerTurn = value; } }

		public bool InPhase { get { return m_bInPhase; } }

		private bool m_bDefeated = false;
		/// <summary>
		/// Writes a debug line only when the flag turns on; UpdateDeadUnits sets it once every
		/// added unit is gone.
		/// </summary>
		public bool Defeated 
		{ get { return m_bDefeated; } 
			set 
			{ 
				if(m_bDefeated != value)
				{
					m_bDefeated = value;
					if(m_bDefeated)
					{
						Debug.WriteLine(m_teamColor + " is Defeated.");
					}
				}
			} 
		}

		public UnitArchetype.TeamColor TeamColor { get { return m_teamColor; } }
		public string TeamColorString { get { return m_teamStr; } }

		/// <summary>
		/// The getter falls back to PlayerIndex.One when the stored pad is not connected. The
		/// setter needs World.Instance.Camera and places the rice and unit HUD positions for One
		/// (top right, bottom right) and Two (bottom left, top left); other indices keep earlier
		/// positions. For a 1280x720 window, One gives rice at (1130, 25) and unit display at (980,
		/// 595).
		/// </summary>
		public PlayerIndex ControlPlayerIndex
		{ 
			get 
			{ 
				if (GamePad.GetState(m_playerIndex).IsConnected)
				{ return m_playerIndex; }

				return PlayerIndex.One;
			} 
			set 
			{ 
				m_playerIndex = value; 

				int nWindowWidth = World.Instance.Camera.WindowWidth;
				int nWindowHeight = World.Instance.Camera.WindowHeight;

				if (m_playerIndex == PlayerIndex.One)
				{ 
					m_riceScreenPos = new Vector2(nWindowWidth - 150, 25);
					m_unitDispScreenPos = new Vector2(nWindowWidth - 300, nWindowHeight - 125);
				}
				else if (m_playerIndex == PlayerIndex.Two)
				{ 
					m_riceScreenPos = new Vector2(25, nWindowHeight - 50);
					m_unitDispScreenPos = new Vector2(25, 25); 
				}
			} 
		}
		
		public ReadOnlyCollection<UnitOwner> Opponents
		{
			get 
			{
				if (m_opponentsReadOnly == null)
				{ m_opponentsReadOnly = new ReadOnlyCollection<UnitOwner>(m_opponents); }
				
				return m_opponentsReadOnly; 
			}
		}
		
		public ReadOnlyCollection<UnitOwner> Teammates
		{
			get 
			{
				if (m_teammatesReadOnly == null)
				{ m_teammatesReadOnly = new ReadOnlyCollection<UnitOwner>(m_teammates); }
				
				return m_teammatesReadOnly; 
			}
		}

		public ReadOnlyCollection<UnitOwner> DynamicAllies
		{
			get 
			{
				if (m_dynAlliesReadOnly == null)
				{ m_dynAlliesReadOnly = new ReadOnlyCollection<UnitOwner>(m_dynAllies); }
				
				return m_dynAlliesReadOnly; 
			}
		}

		public InfluenceMap InfluenceMap { get; set; }

		/// <summary>
		/// Sets the team label and colours from the team colour; colours not in the switches keep
		/// the White defaults and the label "Max". A negative controller index leaves the default
		/// index and HUD positions unset.
		/// </summary>
		protected UnitOwner(int mapPlacement, UnitArchetype.TeamColor teamColor, int controllerIndex)
		{
			m_statMgr.Owner = this;

			m_teamColor = teamColor;
			m_mapPlacement = mapPlacement;

			switch(teamColor)
			{
				case UnitArchetype.TeamColor.Red:		
					m_teamStr = AllResources.UI_ARMY_RED; 
					break;

				case UnitArchetype.TeamColor.Green:
					m_teamStr = AllResources.UI_ARMY_GREEN; 
					break;

				case UnitArchetype.TeamColor.Blue:
					m_teamStr = AllResources.UI_ARMY_BLUE; 
					break;

				case UnitArchetype.TeamColor.Yellow:
					m_teamStr = AllResources.UI_ARMY_YELLOW; 
					break;

				case UnitArchetype.TeamColor.Oni:
					m_teamStr = AllResources.UI_ARMY_ONI; 
					break;

				case UnitArchetype.TeamColor.Purple:
					m_teamStr = AllResources.UI_ARMY_PURPLE; 
					break;
				case UnitArchetype.TeamColor.Kurokawa:
					m_teamStr = AllResources.UI_ARMY_KUROKAWA; 
					break;

				case UnitArchetype.TeamColor.Shogun:
					m_teamStr = AllResources.UI_ARMY_SHOGUN; 
					break;
			}

			// The setter reads the camera size, so the world camera must exist when an owner is
			// built with a controller index.
			if (controllerIndex >= 0)
			{ ControlPlayerIndex = (PlayerIndex) controllerIndex; }


			switch(teamColor)
			{
				case UnitArchetype.TeamColor.Red:		
					m_color = new Color(154,0,0);
					m_uiColor = new Color(186,41,36); // a little lighter
					break;

				case UnitArchetype.TeamColor.Blue:
					m_color = m_uiColor = new Color(7, 82, 139);
					break;

				case UnitArchetype.TeamColor.Yellow:
					m_color = Color.Yellow;
					m_uiColor = new Color(132, 94, 0);
					break;

				case UnitArchetype.TeamColor.Green:
					m_color = new Color(0,128,0);
					m_uiColor = new Color(0,110,30); // a little lighter
					break;

				case UnitArchetype.TeamColor.Oni:
					m_color = Color.White;
					m_uiColor = Color.Black;
					break;

				case UnitArchetype.TeamColor.Purple:
					m_color = m_uiColor = new Color(125, 0, 100);
					break;

				case UnitArchetype.TeamColor.Kurokawa:
					m_color = m_uiColor = new Color(7, 82, 139);
					break;

				case UnitArchetype.TeamColor.Shogun:
					m_color = new Color(196, 196, 196);
					m_uiColor = new Color(64, 64, 64);
					break;
			}

			// The cast colour must be below 8 to fit the table; the spirit wall manager is created
			// last, after the owner is fully set up.
			UnitOwner.Players[(int)teamColor] = this;
			m_spiritWallMgr = new SpiritWallManager(this);
		}

		/// <summary>
		/// Ignores duplicates and changes only this owner's list.
		/// </summary>
		public void AddOpponent(UnitOwner o)
		{ 
			if (!m_opponents.Contains(o))
			{ m_opponents.Add(o); }
		}

		/// <summary>
		/// Joins the spirit wall pool even when the ally was already in the list.
		/// </summary>
		public void AddDynamicAlly(UnitOwner o)
		{
			if (!m_dynAllies.Contains(o))
			{ m_dynAllies.Add(o); }

			AddSpiritWallAlly(o);
		}

		/// <summary>
		/// Splits the pooled spirit walls before dropping the ally, then updates the owner's own
		/// manager with an empty GameTime so its wall is rebuilt for the units that came back.
		/// </summary>
		public void RemoveDynamicAlly(UnitOwner o)
		{
			RemoveSpiritWallAlly(o);
			m_dynAllies.Remove(o);

			m_spiritWallMgr.Update(new GameTime());
		}

		/// <summary>
		/// Same as AddDynamicAlly but for the fixed teammate list.
		/// </summary>
		public void AddTeammate(UnitOwner o)
		{
			if (!m_teammates.Contains(o))
			{ m_teammates.Add(o); }

			AddSpiritWallAlly(o);
		}

		/// <summary>
		/// Picks the pool: the added owner's proxy first, then this owner's. If neither exists,
		/// this owner hosts the pool and the added owner's units move into it. If the pool is the
		/// added owner's and is not this owner's manager, this owner's units move there. Otherwise
		/// the added owner's units move into this owner's proxy. Example: A adds B, neither pooled,
		/// so A hosts; then C adds A, and C's units move into A's manager.
		/// </summary>
		protected void AddSpiritWallAlly(UnitOwner added)
		{
			SpiritWallManager mgr = null;

			if (added.m_spiritWallMgrAllyProxy != null)
			{ mgr = added.m_spiritWallMgrAllyProxy; }
			else if (m_spiritWallMgrAllyProxy != null)
			{ mgr = m_spiritWallMgrAllyProxy; }

			if (mgr == null)
			{
				mgr = m_spiritWallMgr;
				m_spiritWallMgrAllyProxy = m_spiritWallMgr; // set the proxy to me so my teammates pass theirs to me. OR I'll pass theirs to mine

				added.SwapUnitsFromMySpiritWall ( this );
			}
			else if (mgr != m_spiritWallMgr && added.m_spiritWallMgrAllyProxy != null)
			{ 
				SwapUnitsFromMySpiritWall ( added );
			}
			else
			{
				added.SwapUnitsFromMySpiritWall ( this );
			}
		}

		/// <summary>
		/// Needs toOwner's proxy to be set. Moves every alive unit from this owner's manager into
		/// that pool, marks each wall position dirty, turns off this manager's physics, adopts the
		/// pool as proxy and refreshes it.
		/// </summary>
		private void SwapUnitsFromMySpiritWall ( UnitOwner toOwner )
		{
			for(int i = 0; i < AliveUnits.Count; i++)
			{
				m_spiritWallMgr.RemoveUnit(AliveUnits[i]);
				toOwner.m_spiritWallMgrAllyProxy.AddUnit(AliveUnits[i]);
				AliveUnits[i].SpiritWallPosDirty = true;
			}

			m_spiritWallMgr.DeactivatePhysics();

			m_spiritWallMgrAllyProxy = toOwner.m_spiritWallMgrAllyProxy;

			m_spiritWallMgrAllyProxy.Update(new GameTime());
		}

		/// <summary>
		/// For each side whose proxy is not its own manager, alive units move from the pool back to
		/// the own manager with dirty wall positions; both proxies are then cleared, ending sharing
		/// for this pair.
		/// </summary>
		protected void RemoveSpiritWallAlly(UnitOwner removed)
		{
			if(removed.m_spiritWallMgrAllyProxy != null && removed.m_spiritWallMgrAllyProxy != removed.m_spiritWallMgr)
			{
				for(int i = 0; i < removed.AliveUnits.Count; i++)
				{
					removed.m_spiritWallMgrAllyProxy.RemoveUnit(removed.AliveUnits[i]);
					removed.m_spiritWallMgr.AddUnit(removed.AliveUnits[i]);
					removed.AliveUnits[i].SpiritWallPosDirty = true;
				}
			}

			if(m_spiritWallMgrAllyProxy != null && m_spiritWallMgrAllyProxy != m_spiritWallMgr)
			{
				for(int i = 0; i < AliveUnits.Count; i++)
				{
					m_spiritWallMgrAllyProxy.RemoveUnit(AliveUnits[i]);
					m_spiritWallMgr.AddUnit(AliveUnits[i]);
					AliveUnits[i].SpiritWallPosDirty = true;
				}
			}

			removed.m_spiritWallMgrAllyProxy = null;
			m_spiritWallMgrAllyProxy = null;
		}
		
		/// <summary>
		/// Duplicates are ignored.
		/// </summary>
		public void AddBuilding(Building b)
		{ 
			if (!m_buildings.Contains(b))
			{ m_buildings.Add(b); }
		}
		
		public void RemoveBuilding(Building b)
		{ m_buildings.Remove(b); }

		public ReadOnlyCollection<Unit> AliveUnits
		{
			get 
			{
				if (m_aliveUnitsReadOnly == null)
				{ m_aliveUnitsReadOnly = new ReadOnlyCollection<Unit>(m_aliveUnits); }
				
				return m_aliveUnitsReadOnly; 
			}
		}

		public ReadOnlyCollection<Unit> DeadUnits
		{
			get 
			{
				if (m_deadUnitsReadOnly == null)
				{ m_deadUnitsReadOnly = new ReadOnlyCollection<Unit>(m_deadUnits); }
				
				return m_deadUnitsReadOnly; 
			}
		}

		public ReadOnlyCollection<Unit> AllUnits
		{
			get 
			{
				if (m_allUnitsReadOnly == null)
				{ m_allUnitsReadOnly = new ReadOnlyCollection<Unit>(m_allUnits); }
				
				return m_allUnitsReadOnly; 
			}
		}

		public Unit General { get { return m_general; } }

		public ReadOnlyCollection<Building> Buildings
		{
			get 
			{
				if (m_bldgsReadOnly == null)
				{ m_bldgsReadOnly = new ReadOnlyCollection<Building>(m_buildings); }
				
				return m_bldgsReadOnly; 
			}
		}

		public StatManager StatManager { get { return m_statMgr; } }
		
		public virtual void UpdateCapture() 
		{ 
			for (int i=0; i < m_aliveUnits.Count; i++) 
			{ 
				if (m_aliveUnits[i] != null) 
				{ m_aliveUnits[i].UpdateCapture(); } 
			} 
		}

		/// <summary>
		/// Party mode starts with 4 orders. JoinGame runs before the units' StartGame, and units
		/// come from the all list, so dead ones are started too.
		/// </summary>
		public virtual void StartGame()
		{
			if(ScreenPlayLevel.Game == ScreenPlayLevel.GameType.PartyMode)
			{
				m_ordersPerTurn = 4;
			}

			JoinGame();

			for(int i = 0; i < m_allUnits.Count; i++)
			{
				if(m_allUnits[i] != null)
				{ m_allUnits[i].StartGame(); }
			}
		}

		/// <summary>
		/// Puts the owner's own spirit wall manager on the "OrderFlames" layer, starts it and loads
		/// saved stats; clones call this for their new manager.
		/// </summary>
		public virtual void JoinGame()
		{
			RenderLayer flamelayer = World.Instance.GetLayer("OrderFlames");
			World.Instance.Add(m_spiritWallMgr, flamelayer.Name);
			m_spiritWallMgr.StartGame();

			m_statMgr.LoadStatsFromSaveGame();
		}

		public virtual void PreStartTurn()
		{ }

		public void UpdateNavReservations(bool bForceReReserve)
		{
			for(int i = 0; i < m_aliveUnits.Count; i++)
			{
				m_aliveUnits[i].UpdateNavReservation(bForceReReserve);
			}
		}

		/// <summary>
		/// Sets the order count and pushes it to the HUD before units start. An owner with no alive
		/// units asks to end its turn at once. Clearing the selection before selecting makes the
		/// reselect take effect; GetSelectedUnit gives null when the selected unit belongs to
		/// someone else.
		/// </summary>
		public virtual void StartTurn()
		{
			RicePromisedForAlliance = 0;

			if(ScreenPlayLevel.Game != ScreenPlayLevel.GameType.PartyMode)
			{
				m_ordersPerTurn = ScreenPlayLevel.MaxOrders;
			}

			OrdersHUD.Instance.MaxOrders = m_ordersPerTurn;

			for(int i = 0; i < m_aliveUnits.Count; i++)
			{
				if(m_aliveUnits[i] != null)
				{ m_aliveUnits[i].StartTurn(); }
			}
			
			m_bInPhase = true;

			if(m_aliveUnits.Count <= 0)
			{ m_bWantsEndTurn = true; }

			m_spiritWallMgr.StartTurn();

			// if the player is local, he may be controlling a unit, so revert his 
			// selection to the controlled unit if the game stopped on the other one
			SelectedActor.Instance.SetSelection(null);
			SelectedActor.Instance.SetSelection(GetSelectedUnit(), true);
		}

		// special start used to be able to jump into an ongoing battle
		public virtual void StartLoadSaveMidTurn()
		{
			m_bInPhase = true;
			for(int i = 0; i < m_aliveUnits.Count; i++)
			{
				if(m_aliveUnits[i] != null)
				{ m_aliveUnits[i].StartLoadSaveMidTurn(); }
			}
		}

		/// <summary>
		/// Wait effects are skipped while a save is loading mid-turn. In async games every unit
		/// releases its nav reservation before any re-reserves, so re-reservation runs against a
		/// graph cleared of this owner's old reservations.
		/// </summary>
		public virtual void WaitTurnStart()
		{
			RicePromisedForAlliance = 0;

			if(!ScreenPlayLevel.IsLoadingSaveMidTurn())
			{
				for(int i = 0; i < m_aliveUnits.Count; i++)
				{
					if(m_aliveUnits[i] != null)
					{ UnitFX.WaitTurnStart(m_aliveUnits[i]); }
				}
			}

			if(ScreenPlayLevel.IsAsyncGame)
			{
				for(int i = 0; i < m_aliveUnits.Count; i++)
				{
					if(m_aliveUnits[i] != null)
					{ m_aliveUnits[i].UnreserveNavGraph(); }
				}
				for(int i = 0; i < m_aliveUnits.Count; i++)
				{
					if(m_aliveUnits[i] != null)
					{ m_aliveUnits[i].UpdateNavReservation(false); }
				}
			}
		}

		/// <summary>
		/// A local owner in a network game sends an end-turn packet unless the game is being
		/// exited; remote owners never send. AI owners in party mode recompute their next order
		/// count here, players in SetWantsEndTurn.
		/// </summary>
		public virtual void EndTurn(bool bExiting)
		{
			m_bWantsEndTurn = false;

			if(!IsRemote)
			{
				if(World.Instance.IsNetGame && !bExiting)
				{ World.Instance.NetGameManager.SendMachines(NetPkt_EndTurn.CreatePacket(this)); }
			}

			for(int i = 0; i < m_aliveUnits.Count; i++)
			{
				if(m_aliveUnits[i] != null)
				{ m_aliveUnits[i].EndTurn(); }
			}

			m_bInPhase = false;

			m_spiritWallMgr.EndTurn();

			if(this is UnitOwner_AI)
			{ CheckPartyModeOrders(); }
		}

		public virtual void WaitTurnEnd()
		{
			for(int i = 0; i < m_aliveUnits.Count; i++)
			{
				if(m_aliveUnits[i] != null)
				{ m_aliveUnits[i].WaitTurnEnd(); }
			}

			m_bWantsEndTurn = false;
		}

		public virtual void StartRound()
		{ 
			for (int i=0; i<m_aliveUnits.Count; i++)
			{
				if (m_aliveUnits[i] != null)
				{ m_aliveUnits[i].StartRound(); }
			}
		}

		public virtual void EndRound()
		{ 
			for (int i=0; i<m_aliveUnits.Count; i++)
			{
				if (m_aliveUnits[i] != null)
				{ m_aliveUnits[i].EndRound(); }
			}
		}

		/// <summary>
		/// Ends every unit, dead ones included, then stops the owner's own manager and takes it out
		/// of the world.
		/// </summary>
		public virtual void EndGame()
		{
			for(int i = 0; i < m_allUnits.Count; i++)
			{
				if(m_allUnits[i] != null)
				{ m_allUnits[i].EndGame(); }
			}

			m_spiritWallMgr.EndGame();
			World.Instance.Remove(m_spiritWallMgr);
		}

		/// <summary>
		/// Returns false while a speech scroll is active and whenever the owner is not defeated; a
		/// defeated owner still waits until the general's death animation stops playing.
		/// </summary>
		public virtual bool UpdatePhase(GameTime aTime)
		{
			if (ScriptCommands.SpeechScroll.IsActive)
			{ return false; }

			if(IsDefeated())
			{ 
				if(m_general != null && ((UnitAnimSM)m_general.AnimSM).IsGeneralDeathAnim() && m_general.SpriteObject.IsPlaying)
				{ return false; }
				else
				{ return true; }
			}
			else
			{ return false; }
		}

		// returns true if a unit died
		public bool UpdateDeadUnits()
		{
			int unitsDied = 0;
			bool bGenDying = m_general != null && m_general.IsDead() && ((UnitAnimSM)m_general.AnimSM).IsGeneralDeathAnim() && m_general.SpriteObject.IsPlaying;
			// Once defeated, remaining units get zero health so the loop below kills them.
			if(Defeated && !bGenDying)
			{
				for(int i = 0; i < m_aliveUnits.Count; i++)
				{
					m_aliveUnits[i].Health = 0;
				}
			}

			// check alive units for death
			for(int i = 0; i < m_aliveUnits.Count; i++)
			{
				Unit unit = m_aliveUnits[i];

				bool bDied = unit.IsDead();

				if(bDied && !bGenDying)
				{
					unit.Die(true);
					// The index steps back so the unit that slides into this slot is still
					// checked.
					m_aliveUnits.RemoveAt(i--);
					unitsDied++;

					SpiritWallMgr.RemoveUnit(unit);

					// Units whose skull was already consumed are not kept as dead or passed to
					// OnUnitDeath.
					if(!unit.SkullConsumed)
					{
						OnUnitDeath(unit);
						m_deadUnits.Add(unit);
					}

					ScriptCommands.MessageUnitsLeft msg = new ScriptCommands.MessageUnitsLeft(m_aliveUnits.Count, this);
					Switchboard.Instance.Broadcast(msg);
					
					m_statMgr.Add("Deaths");
				}
			}

			// Recomputed after the loop, since the general may have died in it.
			bGenDying = m_general != null && m_general.IsDead() && ((UnitAnimSM)m_general.AnimSM).IsGeneralDeathAnim() && m_general.SpriteObject.IsPlaying;
			
			// Defeated is only set at the end of this method, so this clean-up runs on the call
			// after the one that empties the alive list.
			if(Defeated && !bGenDying && TeamColor != UnitArchetype.TeamColor.Oni)
			{	
				// Plays one sound per death up to 3, only while more than one non-Oni opponent is
				// undefeated; 5 deaths give 3 sounds.
				if (GetNumUndefeatedOpponents(false) > 1)  // if there are more than 1 standing opponents
				{
					// uses the number of Death sounds up to a max of 3.
					for(int i = 0; i < unitsDied && i < 3; i++)
					{
						World.Instance.SoundManager.PlayInGameSound("Death_PileOfBonesFalling", this);
					}
				}

				// A defeated AI in campaign mode keeps its corpses and buildings.
				bool bCampaignRiddle = (ScreenPlayLevel.InCampaignMode && this is UnitOwner_AI);
				if (!bCampaignRiddle)
				{
					// replace corpses with bones
					for(int i = 0; i < m_deadUnits.Count; i++)
					{
						Unit dead = m_deadUnits[i];
						if(dead.SkullConsumed)
						{ continue; }
					
						dead.SkullConsumed = true;

						// Shogun corpses stay on their layer and the general keeps its current
						// animation state.
						if((dead.GetArchetype() is UnitArchetype_Shogun) == false)
						{ World.Instance.UpdateLayer(dead, "Skulls"); }

						if(dead != m_general)
						{ dead.AnimSM.GoToState("skull_eaten"); }

						Skull.Destroy(dead);
					}

					// when all deaths have been proccessed
					m_deadUnits.Clear();

					// convert buildings
					TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
					// Every building whose owning team is this colour is lost.
					if (map != null)
					{
						for (int i = 0; i < map.AllBuildings.Count; i++)
						{
							Building b = map.AllBuildings[i];
							if (b != null && b.OwningTeam == this.TeamColor)
							{ b.OnLost(); }
						}
					}
				}
			}
			// Sets the flag only after units were added, so a fresh owner is not defeated.
			if (m_bUnitAdded && m_aliveUnits.Count <= 0)
            {
                Defeated = true;
            }

            return unitsDied > 0;
		}

		/// <summary>
		/// Local spawn: NetID -1 and no name override.
		/// </summary>
		public Unit SpawnUnit(UnitArchetype archetype, Vector2 pos, Shrine shrine)
		{ return SpawnUnit(archetype, pos, shrine, -1, null); }

		public Unit SpawnUnit(UnitArchetype archetype, Vector2 pos, Shrine shrine, int remoteNetID)
		{ return SpawnUnit(archetype, pos, shrine, remoteNetID, null); }

		/// <summary>
		/// Adds physics and ownership before the unit is placed on the map and in spirit walls. A
		/// remote owner uses the given NetID; a local one takes the next from the net manager when
		/// one exists.
		/// </summary>
		public Unit SpawnUnit(UnitArchetype archetype, Vector2 pos, Shrine shrine, int remoteNetID, string overrideName)
		{
			Unit unit = new Unit();
			unit.ArchetypeName = archetype.Name;
			unit.Position = pos;
			unit.LayerName = "Units";

			if(overrideName != null)
			{ unit.Name = overrideName; }

			// add physics
			AngelXNA.Physics.Spawn(unit);
			
			AddUnit(unit);

			if(IsRemote) // by someone else
			{
				unit.NetID = remoteNetID;
			}
			else if(World.Instance.NetGameManager != null)
			{ unit.NetID = World.Instance.NetGameManager.GetNextNetID(); }

			// add to map
			Map.Instance.CurrentPage.Add(unit);

			m_spiritWallMgr.AddUnit(unit);
			// When the pool is hosted by another owner, the unit goes into both the own manager
			// and the pool.
			if(m_spiritWallMgrAllyProxy != null && m_spiritWallMgr != m_spiritWallMgrAllyProxy)
			{ m_spiritWallMgrAllyProxy.AddUnit(unit); }

			unit.AINavGridInit();

			// Call start game, because the unit is being spawned after that function would have been called
			unit.StartGame();
			
			ScreenPlayLevel level = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
			if (level.GetCurrentPlayer() == this)
			{
				unit.StartTurn(); // don't know what the true cause is, but if this unit is being created by someone on this machine,
								  // then save units will save out the proper state for this unit
			}

			if (level != null)
			{ level.SaveSpawnedActor(unit); }

			OnUnitSpawned(unit);

			if (ScreenPlayLevel.InCampaignMode)
			{
				// Sender is set only for the immediate broadcast and cleared after.
				Messages.UnitSummoned.Sender = unit;
				Switchboard.Instance.BroadcastImmediate(Messages.UnitSummoned);
				Messages.UnitSummoned.Sender = null;
			}

			// Only the spawning machine sends the packet, and async games record it for replay.
			if(!IsRemote) // spawned by me
			{
				if(World.Instance.IsNetGame || ScreenPlayLevel.IsAsyncGame)
				{
					NetPkt_UnitSpawn pkt = NetPkt_UnitSpawn.CreatePacket(unit, shrine);
					if(World.Instance.IsNetGame)
					{ World.Instance.NetGameManager.SendMachines(pkt); }

					if(ScreenPlayLevel.IsAsyncGame)
					{ AsyncTurnLog.Instance.RecordPacket(pkt); }
				}
			}

			// if the oni is spawning this unit
			if (archetype is UnitArchetype_Oni && level.GetCurrentPlayer() != this)
			{
				unit.IsOniWaitingForTurn = true;
				unit.AnimSM.GoToState("summoned_phantom");
			}
			else 
			{
				unit.AnimSM.GoToState("cheer");
			}
				

				return unit;
		}

		/// <summary>
		/// Spends rice only when it covers the cost, through the Rice setter so strings and stats
		/// update; rice 10 and cost 4 leave 6. Returns null with no rice spent when short.
		/// </summary>
		public Unit BuyUnit(UnitArchetype archetype, Vector2 pos, Shrine shrine)
		{
			if(m_rice >= archetype.m_purchaseCost)
			{
				Rice -= archetype.m_purchaseCost;
				Unit hatched = SpawnUnit(archetype, pos, shrine);
				
				if(hatched != null)
				{ this.StatManager.Add("Summons"); }
				
				return hatched;
			}
			return null;
		}
		
		/// <summary>
		/// Ignores null. Every unit enters the all list; it also joins alive, or dead if its skull
		/// is intact. The animation is reset to its default state and updated once so the pose
		/// shows at once; a later Shogun replaces the earlier general.
		/// </summary>
		public void AddUnit(Unit u)
		{
			if (u == null)
			{ return; }

			m_allUnits.Add(u);
			m_bUnitAdded = true;

			if (!u.IsDead())
			{ m_aliveUnits.Add(u); }
			else
			{
				if(!u.SkullConsumed)
				{ m_deadUnits.Add(u); }
			}
			
			u.SetOwner(this);
			TintUnit(u);
			u.AnimSM.GoToState(u.AnimSM.GetDefaultState().Name);
			u.AnimSM.Update(0);
			
			if (u.GetArchetype() is UnitArchetype_Shogun)
			{ m_general = u; }
				
			OnUnitAdded(u);
		}
		
		/// <summary>
		/// Ignores null. Undoes AddUnit and also removes physics, map entry and the own manager's
		/// entry; the pool manager is not touched.
		/// </summary>
		public void RemoveUnit(Unit u)
		{
			if (u == null)
			{ return; }

			u.DestroyPhysics();
			AngelXNA.Physics.UnregisterPhysicsObject(u);

			m_allUnits.Remove(u);

			if (!u.IsDead())
			{ m_aliveUnits.Remove(u); }
			else
			{
				if(!u.SkullConsumed)
				{ m_deadUnits.Remove(u); }
			}

			u.SetOwner(null);
			
			if (u.GetArchetype() is UnitArchetype_Shogun)
			{ m_general = null; }

			OnUnitRemoved(u);

			if(Map.Instance.CurrentPage != null)
			{ Map.Instance.CurrentPage.Remove(u); }

			if (m_spiritWallMgr != null)
			{ m_spiritWallMgr.RemoveUnit(u); }
		}
		
		/// <summary>
		/// Ignores null. The unit stays in the all list and joins only the owner's own spirit wall
		/// manager.
		/// </summary>
		public void ResurrectUnit(Unit u)
		{
			if (u == null)
			{ return; }
			
			m_deadUnits.Remove(u);
			m_aliveUnits.Add(u);

			m_spiritWallMgr.AddUnit(u);
		}
		
		/// <summary>
		/// Checked live each call, unlike the Defeated flag set in UpdateDeadUnits.
		/// </summary>
		public bool IsDefeated()
		{ return m_aliveUnits.Count <= 0 || (m_general != null && m_general.IsDead()); }
		
		public bool WantsEndTurn()
		{ return m_bWantsEndTurn; }
		
		/// <summary>
		/// Human players recompute party-mode orders here; AI owners do it in EndTurn.
		/// </summary>
		public void SetWantsEndTurn()
		{
			m_bWantsEndTurn = true;

			if(this is UnitOwner_Player)
			{
				CheckPartyModeOrders();
			}
		}

		/// <summary>
		/// Only in party mode: a run-out round timer gives MaxOrders - 1 (5 becomes 4), otherwise
		/// MaxOrders plus an unlock action queued on the first alive unit. StartTurn keeps this
		/// value in party mode.
		/// </summary>
		private void CheckPartyModeOrders()
		{
			if(ScreenPlayLevel.Game == ScreenPlayLevel.GameType.PartyMode)
			{
				if(RoundTimer.Instance.HasRunOut)
				{
					m_ordersPerTurn = ScreenPlayLevel.MaxOrders - 1;
				}
				else
				{
					m_ordersPerTurn = ScreenPlayLevel.MaxOrders;

					if(m_aliveUnits.Count > 0)
					{ UnitActionManager.Instance.Add(UnitAction_OrderUnlock.Instance, m_aliveUnits[0], null); }
				}
			}
		}

		public virtual bool ShouldUseFastSpeed()
		{ return false; }

		/// <summary>
		/// Returns the level's selected unit only when this owner owns it.
		/// </summary>
		public virtual Unit GetSelectedUnit()
		{
			ScreenPlayLevel level = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
			if(level != null && level.GetSelectedUnit() != null && level.GetSelectedUnit().GetOwner() == this)
			{ return level.GetSelectedUnit(); }

			return null;
		}

		public virtual void DebugDisplay()
		{ }

		/// <summary>
		/// Units without a sprite are left untinted.
		/// </summary>
		private void TintUnit(Unit u)
		{
			if(u == null || u.SpriteObject == null)
			{ return; }

			u.GetArchetype().TintUnit(u.SpriteObject, TeamColor);
		}
		
		public int GetArchetypeAliveCount(UnitArchetype archetype)
		{
			int retval = 0;
			for (int i=0; i<m_aliveUnits.Count; i++)
			{ if (m_aliveUnits[i].GetArchetype() == archetype) { retval++; } }

			return retval;
		}

		/// <summary>
		/// Uses the Defeated flags; true when there are no opponents.
		/// </summary>
		public bool AreAllOpponentsDefeated()
		{
			for(int i = 0; i < m_opponents.Count; i++)
			{
				if(!m_opponents[i].Defeated)
				{ return false; }
			}

			return true;
		}

		/// <summary>
		/// Counts opponents whose Defeated flag is off, leaving out UnitOwner_Oni unless asked.
		/// </summary>
		public int GetNumUndefeatedOpponents(bool bIncludeOni)
		{
			int retval = 0;
			for(int i = 0; i < m_opponents.Count; i++)
			{
				if(bIncludeOni || !(m_opponents[i] is UnitOwner_Oni))
				{
					if(!m_opponents[i].Defeated)
					{ retval++; }
				}
			}

			return retval;
		}

		public bool AreAllOpponentsDefeatedExceptOni()
		{
			for(int i = 0; i < m_opponents.Count; i++)
			{
				if(!(m_opponents[i] is UnitOwner_Oni) && !m_opponents[i].Defeated)
				{ return false; }
			}

			return true;
		}

		/// <summary>
		/// Only UnitOwner_Player opponents count; true when there are none.
		/// </summary>
		public bool AreAllHumanOpponentsDefeated()
		{
			for(int i = 0; i < m_opponents.Count; i++)
			{
				if(m_opponents[i] is UnitOwner_Player && !m_opponents[i].Defeated)
				{ return false; }
			}

			return true;
		}

		/// <summary>
		/// -1 when the owner has no TBSPlayer.
		/// </summary>
		public virtual int GetTeamNumber()
		{
			if (m_tbsPlayer != null) { return m_tbsPlayer.Team; }
			return -1;
		}

		/// <summary>
		/// Stops AI on each alive unit and unassigns objectives until the list empties. The new
		/// owner's constructor takes this colour's Players slot, Clone hands over the lists, and
		/// this owner's manager is ended and removed before the new one joins the game.
		/// </summary>
		public UnitOwner CloneAsPlayer(TBSPlayer player)
		{
			// This is done because when statemanaged switch games, unit.end turn is called by the owner before returning to battle screen
			// Because the autogame AI now attacks rocks, there's a chance it can target a unit that's ordered back for its next turn
			for(int i = 0; i < m_aliveUnits.Count; i++)
			{
				Unit unit = m_aliveUnits[i];
				unit.AIStop();
				while(unit.AIObjectives.Count > 0)
				{ unit.AIObjectives[0].Unassign(unit); }
			}

			player.Army = (int)this.TeamColor;

			UnitOwner_Player player1 = new UnitOwner_Player(player, this.MapPlacement);

			Clone(player1);

			m_spiritWallMgr.EndGame();
			World.Instance.Remove(m_spiritWallMgr);

			player1.NetGamer = player.NetGamer;
			player1.JoinGame();

			return player1;
		}

		/// <summary>
		/// Same hand-over as CloneAsPlayer; the new AI is also flagged when the player's emblems
		/// include the special icon.
		/// </summary>
		public UnitOwner CloneAsAI()
		{
			UnitOwner ai = new UnitOwner_AI(this.MapPlacement, this.TeamColor);

			Clone(ai);
			
			m_spiritWallMgr.EndGame();
			World.Instance.Remove(m_spiritWallMgr);

			ai.JoinGame();

			if (this is UnitOwner_Player && this.TBSPlayer != null && this.TBSPlayer.EmblemIndices != null)
			{
				for(int i = 0; i < this.TBSPlayer.EmblemIndices.Length; i++)
				{
					if(this.TBSPlayer.EmblemIndices[i] == EmblemIcon.SPECIAL_ICON_NUM)
					{
						(ai as UnitOwner_AI).WasConvertedSpecialEmblemPlayer = true;
						break;
					}
				}
			}

			return ai;
		}

		/// <summary>
		/// The new owner receives the same list and view instances, not copies, then every unit is
		/// re-owned by it. Its dynamic allies, spirit wall managers, colours and player index come
		/// from its own constructor.
		/// </summary>
		protected void Clone(UnitOwner uo)
		{
			uo.m_aliveUnits = m_aliveUnits;
			uo.m_aliveUnitsReadOnly = m_aliveUnitsReadOnly;
			uo.m_deadUnits = m_deadUnits;
			uo.m_deadUnitsReadOnly = m_deadUnitsReadOnly;
			uo.m_allUnits = m_allUnits;
			uo.m_allUnitsReadOnly = m_allUnitsReadOnly;
			uo.m_buildings = m_buildings;
			uo.m_bldgsReadOnly = m_bldgsReadOnly;
			uo.m_buildings = m_buildings;
			uo.m_bldgsReadOnly = m_bldgsReadOnly;
			uo.m_general = m_general;
			
			uo.m_opponents = m_opponents;
			uo.m_opponentsReadOnly = m_opponentsReadOnly;
			uo.m_teammates = m_teammates;
			uo.m_teammatesReadOnly = m_teammatesReadOnly;

			uo.m_bWantsEndTurn = m_bWantsEndTurn;
			uo.m_bInPhase = m_bInPhase;
			uo.m_riceScreenPos = m_riceScreenPos;
			uo.m_unitDispScreenPos = m_unitDispScreenPos;

            uo.m_teamStr = m_teamStr;
            uo.m_riceStrLabeled = m_riceStrLabeled;
            uo.m_riceStrUnlabeled = m_riceStrUnlabeled;

			uo.m_rice = m_rice;

			for(int i = 0; i < m_allUnits.Count; i++)
			{
				m_allUnits[i].SetOwner(uo);
			}
		}

		/// <summary>
		/// Removes each dead unit's actor from the current level and destroys its skull, then
		/// empties the dead list.
		/// </summary>
		public void RemoveAllSkulls()
		{
			ScreenPlayLevel level = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;

			for(int i = 0; i < m_deadUnits.Count; i++)
			{
				Unit dead = m_deadUnits[i];
				level.RemoveActor(dead);
				Skull.Destroy(dead);
			}

			m_deadUnits.Clear();
		}

		/// <summary>
		/// Empty hooks for subclasses to override.
		/// </summary>
		public virtual void OnActionExit(Unit u, UnitAction.Types actionType)
		{ }

		protected virtual void OnUnitAdded(Unit u)
		{ }

		protected virtual void OnUnitRemoved(Unit u)
		{ }

		protected virtual void OnUnitSpawned(Unit u)
		{ }

		protected virtual void OnUnitDeath(Unit u)
		{}

		public virtual void OnUnitDamaged(Unit u)
		{}

		public virtual void OnSkullCreate(Skull s)
		{ }

		public virtual void OnSkullDestroy(Skull s)
		{ }
		
		/// <summary>
		/// Replaces every occurrence of the old opponent.
		/// </summary>
		public void SwapOpponents(UnitOwner oldOpp, UnitOwner newOpp)
		{
			for(int i = 0; i < m_opponents.Count; i++)
			{
				if(m_opponents[i] == oldOpp)
				{ m_opponents[i] = newOpp; }
			}
		}

		/// <summary>
		/// When this owner hosts the spirit wall pool, the new teammate's units move into it.
		/// </summary>
		public void SwapTeammates(UnitOwner oldTeammate, UnitOwner newTeammate)
		{
			for(int i = 0; i < m_teammates.Count; i++)
			{
				if(m_teammates[i] == oldTeammate)
				{ 
					m_teammates[i] = newTeammate;
					if(m_spiritWallMgr == m_spiritWallMgrAllyProxy)
					{
						newTeammate.SwapUnitsFromMySpiritWall(this);
					}
				}
			}
		}
		
		/// <summary>
		/// True for this owner, a teammate or a dynamic ally; false for null.
		/// </summary>
		public bool IsFriendly(UnitOwner uo)
		{
			if (uo == null)
			{ return false; }
			
			if (uo == this)
			{ return true; }
			
			return m_teammates.Contains(uo) || m_dynAllies.Contains(uo);
		}
	}
}
