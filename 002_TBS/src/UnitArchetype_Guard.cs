/*
 * Defines the guard unit: free to buy, with its movement, attack range, speeds, combat stats and
 * impulse range, and a tint step that also stretches the sprite.
 */
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA;
using Microsoft.Xna.Framework;
using TBS.Properties;

namespace TBS
{
public class UnitArchetype_Guard : UnitArchetype
{
    public UnitArchetype_Guard(string name)	: base( name )	{
        m_purchaseCost = 0;
        m_moveRange = 27;
        m_attackRangeMax = 15;
        m_playerMoveSpeed = 130;
        m_aiMoveSpeed = 130;
        m_offense = 3;
        m_defense = 3;
        m_attackImpulseMin = 50;
        m_attackImpulseMax = 300;
        m_obscuringBB = new BoundingBox2D(new Vector2(-2.5f, 1), new Vector2( 2.5f, 6f));
    }

    public override void TintUnit(Sprite s, UnitArchetype.TeamColor teamColor) { 
        base.TintUnit( s, teamColor );
        if( s != null ) {
            // Sets the sprite to width 1 and height 1.25, keeping only the sign of X so that a
            // flipped sprite stays flipped.
            s.Size = new Vector2( s.Size.X < 0 ? -1 : 1, 1.25f );
        }
    }
}
} // TBS
