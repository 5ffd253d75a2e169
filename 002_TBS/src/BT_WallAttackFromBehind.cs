/*
 * Speech tip that warns when at least two of the player's living units inside the wall are neither
 * ranged nor the shogun, but only while some archer is alive. The bubble target is picked at
 * Start: the named GenericArcher while it lives, otherwise the player's archer. The tip counts as
 * performed once a selected archer is in action mode with attack chosen.
 */
using Microsoft.Xna.Framework;
using AngelXNA.Actors;

namespace TBS
{
	public class BT_WallAttackFromBehind : BubbleTip
	{
		public BT_WallAttackFromBehind()
		{
			m_text = Properties.AllResources.BEACH_2_X_ARCHER_BEHINDWALL;
			m_category = ScriptCommands.SpeechBubbleActor.Category.SPEECH;

			DisplayDuration = 4.0f;
			m_hasRequirementsDuration = 1.0f;
		}

		public override void Start()
		{
			Unit genericArcher = Actor.GetNamed( "GenericArcher" ) as Unit;
			if( genericArcher != null && !genericArcher.IsDead() )
			{
				m_targetActor = genericArcher;
			}
			else
			{
				m_targetActor = ScriptCommands.Util.FindPlayerArcher();
			}
			base.Start();
		}

		public override bool HasRequirements()
		{
			if( !Script_Beach2_Remix.IsAnyArcherAlive() )
			{
				// Don't show this warning if no archers exist in the scenario
				return false;
			}

			UnitOwner player = ScreenPlayLevel.GetPlayer();
			if( player != null )
			{
				int inWallCount = 0;
				for( int i = 0; i < player.AliveUnits.Count; ++i )
				{
					Unit aUnit = player.AliveUnits[i];
	
					if( aUnit.IsInWall
						&& !aUnit.GetArchetype().m_bRangedAttack
						&& !(aUnit.GetArchetype() is UnitArchetype_Shogun) )
					{
						++inWallCount;
						// Returns on the second match, so the remaining units are not checked.
						if( inWallCount >= 2 )
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public override bool HasPerformed()
		{
			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();

			if ( selectedUnit != null
				&& selectedUnit.GetArchetype() is UnitArchetype_Archer
				&& selectedUnit.GetMode() == Unit.Modes.ACTION
				&& selectedUnit.GetAction() == UnitAction.Types.ATTACK )
			{
				// Player is committed to an archer attack!
				return true;
			}

			return false;
		}
	}
}
