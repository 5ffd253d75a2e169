/*
 * Draws one lightning flash between two actors. The constructor adds the bolt to the world, sets
 * random offsets at both ends and builds a small state machine: an optional wait, then attack1,
 * then done. While in attack1, Update stretches and turns the sprite each frame so it spans the
 * two actors. Once done, the bolt removes itself and drops both references, so creating the object
 * is all a caller needs to do.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.Util;


namespace TBS
{
	// ----------------------------------------------------------------------------------------
	// Lightning Bolt
	// ----------------------------------------------------------------------------------------
	public class LightningBolt : SpriteActor
	{
		private int				m_randomRot = 90;
		private Vector2			m_randomPos;
		private Vector2			m_fromOffset;
		private Vector2			m_toOffset;
		Actor					m_from;
		Actor					m_to;
		bool					m_bBehind=false;


		public LightningBolt( Actor from, Actor to)
			: this( from, to, -1.0f, true )
		{
			ContentSlot = 0;
		}

		/// <summary>
		/// When drawn behind, the order follows the source actor, 0.1 above its value, so the bolt
		/// stays placed relative to it as it moves.
		/// </summary>
		public override float SortOrder
		{
			get
			{
				if( m_bBehind && m_from != null )
				{
					return m_from.SortOrder + 0.1f;
				}
				return base.SortOrder;
			}
		}

		/// <summary>
		/// A delay above zero puts the wait state first, and behindFromActor picks both the layer
		/// and the sort order.
		/// </summary>
		public LightningBolt( Actor from, Actor to, float delay, bool behindFromActor ) : base( new AnimStateMachine() )
		{
			m_from = from;
			m_to = to;
			m_bBehind = behindFromActor;
			LoadASEFile( "Anims\\EFX\\lightning.ase" );	// Rescales size
			if( SpriteObject != null )
			{
				SpriteObject.BlendEnable = false;
			}

			m_fromOffset = Vector2.Zero;
			m_toOffset = Vector2.Zero;

			Unit unitFrom = from as Unit;
			if( unitFrom != null )
			{
				// For Unit endpoints the bolt is raised by 20% of the sprite's bounding-box
				// height, e.g. a box spanning Y 0 to 5 gives 1.0; other actors start at zero.
				AngelXNA.Infrastructure.BoundingBox2D? possibleBB = unitFrom.SpriteObject.GetBB();
				if( possibleBB != null )
				{
					AngelXNA.Infrastructure.BoundingBox2D bb = (AngelXNA.Infrastructure.BoundingBox2D)(possibleBB);
					m_fromOffset.Y = 0.2f *( (float)(bb.Max.Y) - (float)(bb.Min.Y) );
				}
			}

			Unit unitTo = to as Unit;
			if( unitTo != null )
			{
				AngelXNA.Infrastructure.BoundingBox2D? possibleBB = unitTo.SpriteObject.GetBB();
				if( possibleBB != null )
				{
					AngelXNA.Infrastructure.BoundingBox2D bb = (AngelXNA.Infrastructure.BoundingBox2D)(possibleBB);
					m_toOffset.Y = 0.2f *( (float)(bb.Max.Y) - (float)(bb.Min.Y) );
				}
			}
			// Each endpoint then gets its own jitter of up to one unit per axis, so bolts fired in
			// a row land differently.
			m_fromOffset.X += MathUtil.RandomFloatInRange( -1.0f, 1.0f );
			m_fromOffset.Y += MathUtil.RandomFloatInRange( -1.0f, 1.0f );
			m_toOffset.X += MathUtil.RandomFloatInRange( -1.0f, 1.0f );
			m_toOffset.Y += MathUtil.RandomFloatInRange( -1.0f, 1.0f );

			m_randomPos = MathUtil.RandomFloatWithError( 0.0f, 1.0f ) * Vector2.One;
			m_randomRot =  90 + MathUtil.RandomInt( -3, 3 );

			if( m_bBehind )
			{
				World.Instance.Add( this, m_from.LayerName );
			}
			else
			{
				World.Instance.Add( this, "Flames" );	// force it on top.
			}
			
			AnimState state;

			// ----------------- DONE
			state = new AnimState_Idle();
			m_animSM.AddState( "done", state );

			// ----------------- ATTACK 1
			state = new AnimState_PlayCustom( "Attack1" );
			state.NextStateName = "done";
			m_animSM.AddState( "attack1", state );
	
			// ----------------- SET INITIAL ANIM
			if( delay > 0.0f )
			{
				state = new AnimState_Delay( delay );
				state.NextStateName = "attack1";
				m_animSM.AddState( "wait", state );
				m_animSM.GoToState( "wait" );
			}
			else
			{
				m_animSM.GoToState( "attack1" );
			}
		}

		public override void Update( GameTime aTime )
		{
			base.Update( aTime );
			if( m_animSM.IsInState( "attack1" ) )
			{
				// Example with zero offsets: source at (0,0) and target at (6,8) give v (6,8),
				// length 10, position (3,4), rotation about 143 degrees and size (2.5,10), with
				// the length on Y and the width a quarter of it.
				Vector2 v = m_to.Position + m_toOffset - ( m_from.Position + m_fromOffset );
				float orgLength = v.Length();

				Position = m_from.Position + v / 2.0f;	// this is now the center point

				v /= orgLength;
				Rotation = MathHelper.ToDegrees((float)Math.Atan2( v.Y, v.X ) ) +90.0f;
				Size = new Vector2( orgLength/4f, orgLength );
			}
			else if( m_animSM.IsInState( "done" ) )
			{
				World.Instance.Remove( this );
				m_from = null;
				m_to = null;
			}
		}
	}

}
