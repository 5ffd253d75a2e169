/*
 * Lookup helpers that script commands use to find actors on the current play screen.
 * GetPlayerByMapPos picks a player by map placement; the helpers use 0 for the player and 1 for
 * the AI. It returns null when the screen is not a play screen or no player has that placement.
 * Most searches scan a player's AliveUnits or DeadUnits and return the first match or null, so
 * callers must handle null. The closest-unit searches measure distance from a reference actor
 * found by name or by a FindActor delegate.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Util;
using FarseerPhysics.Dynamics;
using World = AngelXNA.Infrastructure.World;

namespace TBS.ScriptCommands
{
    /// <summary>
    /// Utility class containing general-purpose functions
    /// </summary>
    public class Util
    {
        /// <summary>
        /// Callback with the shape of the parameterless finders below, so a search can start from
        /// whatever actor one of them returns.
        /// </summary>
        public delegate Actor FindActor();

        public static UnitOwner GetPlayerByMapPos(int mapPos)
        {
            ScreenPlayLevel screen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (screen == null)
                return null;

            UnitOwner player = null;
            // The first player with the placement wins; later duplicates are never returned.
            for (int i = 0; i < screen.Players.Count; i++)
            {
                if (screen.Players[i].MapPlacement == mapPos)
                {
                    player = screen.Players[i];
                    break;
                }
            }

            if (player == null)
                return null;

            return player;
        }

        public static Actor FindPlayerGeneral()
        {
            UnitOwner player = GetPlayerByMapPos(0);
            if (player != null)
                return player.General;
            return null;
        }

        /// <summary>
        /// Returns the first alive unit in AliveUnits order whose archetype is T; because the test
        /// uses is, subclasses of T also match.
        /// </summary>
        public static Actor FindUnitByArchetype<T>(int mapPos)
        {
            UnitOwner player = GetPlayerByMapPos(mapPos);
            if (player == null)
                return null;

            for (int i = 0; i < player.AliveUnits.Count; ++i)
            {
                if (player.AliveUnits[i].GetArchetype() is T)
                {
                    return player.AliveUnits[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Same test scanned from the end of the list, so it returns the last match.
        /// </summary>
        public static Actor FindLastUnitByArchetype<T>(int mapPos)
        {
            UnitOwner player = GetPlayerByMapPos(mapPos);
            if (player == null)
                return null;

            for (int i = player.AliveUnits.Count - 1; i >= 0; --i)
            {
                if (player.AliveUnits[i].GetArchetype() is T)
                {
                    return player.AliveUnits[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the player's first alive unit that is not the general and has no
        /// HauntingBuilding.
        /// </summary>
        public static Actor FindAnyUnitButGeneral()
        {
            UnitOwner player = GetPlayerByMapPos(0);
            if (player == null)
                return null;

            for (int i = 0; i < player.AliveUnits.Count; ++i)
            {
                if (player.AliveUnits[i] != player.General && player.AliveUnits[i].HauntingBuilding == null)
                    return player.AliveUnits[i];
            }

            return null;
        }

        /// <summary>
        /// Prefers an infantry unit and otherwise falls back to any unit that is not the general.
        /// </summary>
        public static Actor FindPlayerInfantryFallback()
        {
            Actor toReturn = Util.FindPlayerInfantry();
            if (toReturn != null)
                return toReturn;

            return Util.FindAnyUnitButGeneral();
        }

        public static Actor FindPlayerArcherFallback()
        {
            Actor toReturn = Util.FindPlayerArcher();
            if (toReturn != null)
                return toReturn;

            return Util.FindAnyUnitButGeneral();
        }

        public static Actor FindPlayerCavalryFallback()
        {
            Actor toReturn = Util.FindPlayerCavalry();
            if (toReturn != null)
                return toReturn;

            return Util.FindAnyUnitButGeneral();
        }

        /// <summary>
        /// Unlike the player version, units haunting a building are not excluded.
        /// </summary>
        public static Actor FindAnyAIUnitButGeneral()
        {
            UnitOwner player = GetPlayerByMapPos(1);
            if (player == null)
                return null;

            for (int i = 0; i < player.AliveUnits.Count; ++i)
            {
                if (player.AliveUnits[i] != player.General)
                    return player.AliveUnits[i];
            }

            return null;
        }

        /// <summary>
        /// Returns the first alive player unit whose Shrine is set.
        /// </summary>
        public static Unit FindAnyPlayerMonk()
        {
            UnitOwner player = GetPlayerByMapPos(0);
            if (player == null)
                return null;

            for (int i = 0; i < player.AliveUnits.Count; ++i)
            {
                if (player.AliveUnits[i].Shrine != null)
                {
                    return player.AliveUnits[i];
                }
            }

            return null;
        }

        public static Actor FindPlayerInfantry()
        {
            return FindUnitByArchetype<UnitArchetype_Infantry>(0);
        }

        public static Actor FindPlayerArcher()
        {
            return FindUnitByArchetype<UnitArchetype_Archer>(0);
        }

        public static Actor FindPlayerCavalry()
        {
            return FindUnitByArchetype<UnitArchetype_Cavalry>(0);
        }

        public static Actor FindPlayerFox()
        {
            return FindUnitByArchetype<UnitArchetype_FoxMonk>(0);
        }

        public static Actor FindPlayerSalamander() 
        {
            return FindUnitByArchetype<UnitArchetype_SalamanderMonk>(0);
        }

        public static Actor FindPlayerCrow()
        {
            return FindUnitByArchetype<UnitArchetype_CrowMonk>(0);
        }

        public static Actor FindPlayerTanuki()
        {
            return FindUnitByArchetype<UnitArchetype_TanukiMonk>(0);
        }

        public static Actor FindAIInfantry()
        {
            return FindUnitByArchetype<UnitArchetype_Infantry>(1);
        }

        public static Actor FindAIArcher()
        {
            return FindUnitByArchetype<UnitArchetype_Archer>(1);
        }

        public static Actor FindAICavalry()
        {
            return FindUnitByArchetype<UnitArchetype_Cavalry>(1);
        }

        public static Actor FindAIFox()
        {
            return FindUnitByArchetype<UnitArchetype_FoxMonk>(1);
        }

        public static Actor FindLastPlayerInfantry()
        {
            return FindLastUnitByArchetype<UnitArchetype_Infantry>(0);
        }

        public static Actor FindLastPlayerArcher()
        {
            return FindLastUnitByArchetype<UnitArchetype_Archer>(0);
        }

        public static Actor FindLastPlayerCavalry()
        {
            return FindLastUnitByArchetype<UnitArchetype_Cavalry>(0);
        }

        public static Actor FindLastPlayerFox()
        {
            return FindLastUnitByArchetype<UnitArchetype_FoxMonk>(0);
        }

        /// <summary>
        /// Returns the first alive player unit whose IsDemon returns true.
        /// </summary>
        public static Actor FindPlayerDemon()
        {
            UnitOwner player = GetPlayerByMapPos(0);
            if (player == null)
                return null;

            for (int i = 0; i < player.AliveUnits.Count; ++i)
            {
                if (player.AliveUnits[i].IsDemon())
                    return player.AliveUnits[i];
            }

            return null;
        }

        public static Actor FindLastAIInfantry()
        {
            return FindLastUnitByArchetype<UnitArchetype_Infantry>(1);
        }

        public static Actor FindLastAIArcher()
        {
            return FindLastUnitByArchetype<UnitArchetype_Archer>(1);
        }

        public static Actor FindLastAICavalry()
        {
            return FindLastUnitByArchetype<UnitArchetype_Cavalry>(1);
        }

        public static Actor FindLastAIFox()
        {
            return FindLastUnitByArchetype<UnitArchetype_FoxMonk>(1);
        }

        /// <summary>
        /// Searches placement -1 for the last Oni unit.
        /// </summary>
        public static Actor FindLastOni()
        {
            return FindLastUnitByArchetype<UnitArchetype_Oni>(-1);
        }

        /// <summary>
        /// Returns the unit last given an order on the play screen, or null when LastOrdered is not
        /// an Actor.
        /// </summary>
        public static Actor GetOrderedUnit()
        {
            ScreenPlayLevel screen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (screen != null)
            {
                return screen.LastOrdered as Actor;
            }
            return null;
        }

        /// <summary>
        /// Scans AI dead units from the end of the list and returns the attacker recorded on the
        /// first one that has one.
        /// </summary>
        public static Actor GetKiller()
        {
            UnitOwner player = GetPlayerByMapPos(1);
            if (player == null)
                return null;

            for (int i = player.DeadUnits.Count - 1; i >= 0; --i)
            {
                if (player.DeadUnits[i].LastAttackedByUnit != null)
                    return player.DeadUnits[i].LastAttackedByUnit;
            }

            return null;
        }


        public static Actor FindClosestUnit(string relativeToActorName, int onTeam)
        {
            Actor relativeToActor = Actor.GetNamed(relativeToActorName);
            if (relativeToActor == null)
                return null;

            return FindClosestUnit(relativeToActor, onTeam);
        }

        public static Actor FindClosestUnit(FindActor func, int onTeam)
        {
            if (func == null)
                return null;

            Actor relativeToActor = func();
            if (relativeToActor == null)
                return null;

            return FindClosestUnit(relativeToActor, onTeam);
        }

        /// <summary>
        /// Scratch list shared by every call. It is cleared before returning, so each search starts
        /// empty.
        /// </summary>
        static List<DistanceUnitPair> s_distSortedUnits = new List<DistanceUnitPair>(10);
        private static Actor FindClosestUnit(Actor a, int onTeam)
        {
            if (a == null)
                return null;

            Actor closestUnit = null;
            UnitOwner enemies = GetPlayerByMapPos(onTeam);
            if (enemies == null)
                return null;

            for (int i = 0; i < enemies.AliveUnits.Count; i++)
            {
                // Skips the reference actor itself and crow monks.
                if (a != enemies.AliveUnits[i] &&
                    !(enemies.AliveUnits[i].GetArchetype() is UnitArchetype_CrowMonk))
                {
                    float distToA = (enemies.AliveUnits[i].Position - a.Position).Length();
                    s_distSortedUnits.Add(new DistanceUnitPair(distToA, enemies.AliveUnits[i]));
                }
            }

            // Sorted with DistUnitComparer and the first element taken; with no candidates the
            // result stays null.
            SortUtil.InsertionSort(s_distSortedUnits, DistUnitComparer.Instance);
            if (s_distSortedUnits.Count > 0)
                closestUnit = s_distSortedUnits.ElementAt(0).m_unit;

            s_distSortedUnits.Clear();

            return closestUnit;
        }

        /// <summary>
        /// Searches placement 1 around the actor named Hero, and returns null if no actor has that
        /// name.
        /// </summary>
        public static Actor FindClosestEnemyToHero()
        {
            return FindClosestUnit("Hero", 1);
        }

        public static Actor FindClosestAllyToHero()
        {
            return FindClosestUnit("Hero", 0);
        }

        /// <summary>
        /// Records the current round for WaitForRoundSpacing, except when the screen is not a play
        /// screen or a save game is being restored.
        /// </summary>
        public static void UpdateRoundForSpacing()
        {
            ScreenPlayLevel screen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (screen == null)
                return;

            if (ScreenPlayLevel.MapScript != null && ScreenPlayLevel.MapScript.RestoringFromSaveGame)
                return; // do not update round num for spacing when restoring

            WaitForRoundSpacing.SetLastValidRound(screen.RoundNum);
        }

        public static bool HeroAllyExists()
        {
            // True when the player has a unit other than the general that is not haunting a
            // building.
            Actor ally = FindAnyUnitButGeneral();
            return (ally != null);
        }

        public static Actor FindClosestNonCrowAlly(string actorName, UnitOwner player)
        {
            Actor targetActor = Actor.GetNamed(actorName);
            if (targetActor != null)
                return FindClosestNonCrowAlly(targetActor.Position, player);
            return null;
        }

        /// <summary>
        /// Unlike FindClosestUnit, this keeps the nearest unit in one pass without sorting.
        /// </summary>
        public static Actor FindClosestNonCrowAlly(Microsoft.Xna.Framework.Vector2 pos, UnitOwner player)
        {
            Unit closestUnit = null;
            float closestDist = float.MaxValue;

            ReadOnlyCollection<Unit> validUnits = player.AliveUnits;
            for (int i = 0; i < validUnits.Count; ++i)
            {
                // Excludes the general, crow monks and units haunting a building.
                if (player.General != validUnits[i] &&
                    !(validUnits[i].GetArchetype() is UnitArchetype_CrowMonk) &&
                    validUnits[i].HauntingBuilding == null)
                {
                    // Squared length keeps the same order as true distance without a square root.
                    // With equal distances the earlier unit wins, because the test is strict.
                    float dist = (pos - validUnits[i].Position).LengthSquared();
                    if (dist < closestDist)
                    {
                        closestDist = dist;
                        closestUnit = validUnits[i];
                    }
                }
            }

            return closestUnit;
        }

        public static Actor FindEatableSkull()
        {
            return FindPlayerTalkSkull(1);
        }

        public static Actor FindAllySkull()
        {
            return FindPlayerTalkSkull(0);
        }

        /// <summary>
        /// Returns the first dead unit of that placement whose skull is not consumed and whose
        /// bounding box the camera would not cull.
        /// </summary>
        public static Actor FindPlayerTalkSkull(int mapPos)
        {
            UnitOwner player = GetPlayerByMapPos(mapPos);

            if( player != null )
            {
                for( int i = 0; i < player.DeadUnits.Count; ++i )
                {
                    Unit u = player.DeadUnits[i];
                    if (!u.SkullConsumed )
                    {
                        BoundingBox2D bb = u.BoundingBox;
                        if (!World.Instance.Camera.ShouldCull(ref bb))
                            return u;
                    }
                }
            }

            return null;
        }

		public static Actor FindPlayerUnitWithOneSkull()
		{
			return FindPlayerUnitWithSkulls(1);
		}

		public static Actor FindPlayerUnitWithTwoSkulls()
		{
			return FindPlayerUnitWithSkulls(2);
		}

		/// <summary>
		/// Matches any count of at least numSkulls, so FindPlayerUnitWithOneSkull can also return a
		/// unit with two.
		/// </summary>
		public static Actor FindPlayerUnitWithSkulls( int numSkulls )
        {
            UnitOwner player = GetPlayerByMapPos(0);
			if( player != null )
			{
				for( int i = 0; i < player.AliveUnits.Count; ++i )
				{
                    Unit u = player.AliveUnits[i];
					if( u.NumSkulls >= numSkulls )
					{
						return u;
					}
				}
			}

			return null;
		}

        /// <summary>
        /// Counts alive units in a wall that lack a ranged attack and are not the Shogun; a null
        /// player gives 0.
        /// </summary>
        public static int GetNumUnitsInWall(UnitOwner player)
        {
            int numUnits = 0;
            if(player != null)
            {
                for (int i = 0; i < player.AliveUnits.Count; ++i)
                {
                    Unit u = player.AliveUnits[i];
                    if (u.IsInWall && 
                        !u.GetArchetype().m_bRangedAttack &&
                        !(u.GetArchetype() is UnitArchetype_Shogun))
                    {
                        ++numUnits;
                    }
                }
            }
            return numUnits;
        }

        /// <summary>
        /// Does nothing when no actor has that name or the actor is not a Unit.
        /// </summary>
        public static void SetGeneralTalksAfterDeath( string generalName )
        {
            Unit general = Actor.GetNamed(generalName) as Unit;
            if( general != null )
            {
                general.IsGeneralAndTalksAfterDeath = true;
            }
        }

        /// <summary>
        /// Plays the death effect on the named general and switches its animation to helmet_idle.
        /// </summary>
        public static void PoofGeneralSkull( string generalName )
        {
            Unit general = Actor.GetNamed(generalName) as Unit;
            if( general != null )
            {
                DeathFX.Play(general, false, false);
                general.AnimSM.GoToState("helmet_idle");
            }
        }
    }

    /// <summary>
    /// Pairs a distance with its unit so FindClosestUnit can sort candidates.
    /// </summary>
    public class DistanceUnitPair
    {
        public float m_dist;
        public Unit m_unit;

        public DistanceUnitPair(float dist, Unit u)
        {
            m_dist = dist;
            m_unit = u;
        }
    }
}
