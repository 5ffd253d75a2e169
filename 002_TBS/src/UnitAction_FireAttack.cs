/*
 * Fire variant of the attack: damage to the main target is raised by 2, and a 2-point splash
 * reaches enemies linked to the main target through spirit walls, directly or through chains of
 * walls. The nested FireSpreadFX drives the visuals and the spread damage. It starts before the
 * attack and again before the counter, flies a flame particle to the struck unit, and then every
 * half second burns its current wave and sends flames on to walled allies not yet burnt. The
 * action completes only when the base attack is done and the spread, including fading particles,
 * has finished.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;

namespace TBS
{
	public class UnitAction_FireAttack : UnitAction_Attack
	{
		private FireSpreadFX m_fx;

		/// <summary>
		/// Scratch list reused by CalcSplashDamage, cleared before and after each use.
		/// </summary>
		private List<Unit> m_walltestList = new List<Unit>();

		public UnitAction_FireAttack()
			: base()
		{
			m_fx = new FireSpreadFX();
		}

		protected override void PreAttack()
		{
			m_fx.Start(Instigator, TargetUnit);
		}

		protected override void PreCounter()
		{
			m_fx.Start(TargetUnit, Instigator);
		}

		protected override void Update(float dt)
		{
			base.Update(dt);

			if (m_fx.IsRunning())
			{
				m_fx.Update(dt);
			}
		}

		protected override void Exit()
		{
			base.Exit();

			m_fx.Stop();
		}

		public override bool IsComplete()
		{
			return (base.IsComplete() && !m_fx.IsRunning());
		}

		public override bool CalcTargetDamage(Unit instigator, Unit target, out int targetDmg, out int instigatorDmg)
		{
			bool ret = base.CalcTargetDamage(instigator, target, out targetDmg, out instigatorDmg);
			// The +2 bonus is added only when the base calculation reports that damage applies.
			if (ret)
			{
				targetDmg += 2;
			}
			
			return ret;
		}
		
		/// <summary>
		/// Collects u and, recursively, every unit reachable through spirit walls. The Contains
		/// check at the top ends cycles: with A walled to B and B to A, the walk stops when A is
		/// met again.
		/// </summary>
		private void AddWalledUnits(List<Unit> wallList, Unit u)
		{
			if (wallList == null || wallList.Contains(u))
			{
				return;
			}

			wallList.Add(u);

			// Walled allies are looked up through u's owner's wall manager, both for u's direct
			// allies and for the allies of those allies.
			List<Unit> walledAllies = u.GetOwner().SpiritWallMgr.GetWalledAllies(u);
			if (walledAllies == null)
			{
				return;
			}
			for (int i = 0; i < walledAllies.Count; i++)
			{
				if(!wallList.Contains(walledAllies[i]))
					wallList.Add(walledAllies[i]);
			}
			for (int j = 0; j < walledAllies.Count; j++)
			{
				List<Unit> childWalled = u.GetOwner().SpiritWallMgr.GetWalledAllies(walledAllies[j]);
				if (childWalled != null)
				{
					for (int k = 0; k < childWalled.Count; k++)
					{
						AddWalledUnits(wallList, childWalled[k]);
					}
				}
			}
		}

		public override bool CalcSplashDamage(Unit instigator, Unit mainTarget, Unit splashTarget, out int splashDmg)
		{
			splashDmg = 0;

			// No splash goes to the main target itself, to units friendly to the attacker, or when
			// any unit is missing.
			if (instigator == null || mainTarget == null || splashTarget == null || mainTarget == splashTarget || instigator.IsFriendly(splashTarget))
			{
				return false;
			}

			// fire can splash to a unit's walled allies
			if (mainTarget.GetOwner() != null)
			{
				m_walltestList.Clear();
				AddWalledUnits(m_walltestList, mainTarget);
				if (m_walltestList.Contains(splashTarget))
				{
					// For example, with target A walled to B and B walled to C, the list holds A,
					// B and C, so B or C takes 2 splash damage and any other enemy takes none.
					splashDmg += 2;
				}
				m_walltestList.Clear();
			}
			return (splashDmg > 0);
		}

		/// <summary>
		/// Spreads flames wave by wave. m_current is the wave about to burn, m_next the wave it
		/// spreads to, and m_damaged the units already burnt, so each unit burns at most once per
		/// Start. Flame particles are pooled in m_particles and reused.
		/// </summary>
		private class FireSpreadFX
		{
			private const float PERUNITTIME = 0.5f;

			/// <summary>
			/// Emission rate restored on every handed-out particle; when a new particle is made,
			/// the rate is taken from the FIRE_BLADE template.
			/// </summary>
			private float m_pps = 10.0f;

			private List<ParticleActor> m_particles = new List<ParticleActor>();
			
			private Unit m_attacker;
			private Unit m_target;
			private List<Unit> m_current = new List<Unit>();
			private List<Unit> m_next = new List<Unit>();
			private List<Unit> m_damaged = new List<Unit>();
			private List<Unit> m_targetWalledAllies = new List<Unit>();
			private float m_timer;

			public bool IsRunning()
			{
				// Stays running while a wave is pending or any enabled particle still emits or has
				// live particles, so flames can finish fading after the last hit.
				return (m_current.Count > 0 || HasActiveParticles());
			}

			public void Start(Unit attacker, Unit target)
			{
				m_attacker = attacker;
				m_target = target;
				m_damaged.Clear();
				m_current.Clear();
				m_next.Clear();

				m_timer = 0.0f;

				ParticleActor p = GetUnusedParticleActor();
				p.Position = attacker.Position;
				// Travel time is just under the tick period, so the flame reaches the target by
				// the time the first wave burns.
				p.MoveTo(target.Position, PERUNITTIME - 0.001f, false);
				m_current.Add(target);

				m_targetWalledAllies.Clear();
				// The target's walled allies are captured at start; later waves look up their own
				// allies when they are reached.
				List<Unit> walled = m_target.GetOwner().SpiritWallMgr.GetWalledAllies(m_target);
				if (walled != null && walled.Count > 0)
				{
					m_targetWalledAllies.AddRange(walled);
				}
			}

			public void Update(float dt)
			{
				m_timer += dt;
				// Each tick past 0.5 s processes one wave. The timer resets to zero rather than
				// subtracting the period, so leftover time is dropped.
				if (m_timer > PERUNITTIME)
				{
					m_timer = 0.0f;

					// determine next, accumulate damage for current
					m_next.Clear();
					for (int i = 0; i < m_current.Count; i++)
					{
						List<Unit> walledUnits = null;
						if (m_current[i] == m_target)
						{
							walledUnits = m_targetWalledAllies;
						}
						else
						{
							walledUnits = m_current[i].GetOwner().SpiritWallMgr.GetWalledAllies(m_current[i]);
						}

						if (walledUnits != null)
						{
							for (int j = 0; j < walledUnits.Count; j++)
							{
								// A unit joins the next wave only if it is not already burnt, not
								// in this wave and not already queued, so a ring of walls spreads
								// to each unit once.
								if (!m_damaged.Contains(walledUnits[j]) && !m_current.Contains(walledUnits[j]) && !m_next.Contains(walledUnits[j]))
								{
									m_next.Add(walledUnits[j]);
								}
							}
						}
					}
					// Every unit in the wave takes 2 damage and is marked as burnt.
					for (int k = 0; k < m_current.Count; k++)
					{
						FireDamage(m_current[k]);
						m_damaged.Add(m_current[k]);
					}

					// make fx to all next
					for (int i = 0; i < m_next.Count; i++)
					{
						// Reuses the nearest enabled particle if it has finished moving; otherwise
						// a fresh particle starts from the closest unit in the burning wave.
						ParticleActor p = GetClosestUsedParticleActor(m_next[i]);
						if (p == null || p.InMoveTo())
						{
							p = GetUnusedParticleActor();
							p.Position = GetClosestCurrentUnit(m_next[i]).Position;
						}
						p.MoveTo(m_next[i].Position, PERUNITTIME - 0.01f, false);
					}

					m_current.Clear();
					m_current.AddRange(m_next);
					m_next.Clear();

					// turn off particles that are done
					for (int i = 0; i < m_particles.Count; i++)
					{
						// Particles that have arrived stop emitting by dropping to 0.01 per
						// second, a rate HasActiveParticles treats as off, while their live
						// particles fade out.
						if (m_particles[i].Enabled && !m_particles[i].InMoveTo())
						{
							m_particles[i].ParticlesPerSecond = 0.01f;
						}
					}
				}
			}
			
			public void Stop()
			{
				m_target = null;
				m_attacker = null;
				m_damaged.Clear();
				m_current.Clear();
				m_next.Clear();
				m_targetWalledAllies.Clear();
				for (int i = 0; i < m_particles.Count; i++)
				{
					World.Instance.Remove(m_particles[i]);
					m_particles[i].Enabled = false;
				}
			}

			private ParticleActor GetClosestUsedParticleActor(Unit target)
			{
				if (target == null)
				{
					return null;
				}

				float closestDistSq = 0.0f;
				ParticleActor ret = null;
				for (int i = 0; i < m_particles.Count; i++)
				{
					if (m_particles[i].Enabled)
					{
						float distSq = (target.Position - m_particles[i].Position).LengthSquared();
						// Picks the closest enabled particle by squared distance; returns null
						// when no particle is enabled.
						if (ret == null || distSq < closestDistSq)
						{
							ret = m_particles[i];
							closestDistSq = distSq;
						}
					}
				}
				return ret;
			}

			private Unit GetClosestCurrentUnit(Unit target)
			{
				if (target == null)
				{
					return null;
				}

				float closestDistSq = 0.0f;
				Unit ret = null;
				for (int i = 0; i < m_current.Count; i++)
				{
					float distSq = (target.Position - m_current[i].Position).LengthSquared();
					if (ret == null || distSq < closestDistSq)
					{
						ret = m_current[i];
						closestDistSq = distSq;
					}
				}
				return ret;
			}

			private bool HasActiveParticles()
			{
				for (int i = 0; i < m_particles.Count; i++)
				{
					if (m_particles[i].Enabled)
					{
						if (m_particles[i].ParticlesPerSecond > 0.01f || m_particles[i].NumAlive > 0)
						{
							return true;
						}
					}
				}
				return false;
			}
			
			public FireSpreadFX()
			{
			}

			/// <summary>
			/// Takes the first disabled particle, or the first one with almost no emission and
			/// nothing alive. Otherwise it clones the named FIRE_BLADE actor as a new pooled
			/// particle, and it returns null when that template is absent.
			/// </summary>
			private ParticleActor GetUnusedParticleActor()
			{
				ParticleActor ret = null;
				for (int i = 0; i < m_particles.Count; i++)
				{
					if (!m_particles[i].Enabled)
					{
						ret = m_particles[i];
						break;
					}
					else if (m_particles[i].ParticlesPerSecond < 0.00001f && m_particles[i].NumAlive <= 0)
					{
						ret = m_particles[i];
						break;
					}
				}

				if (ret == null)
				{
					// make a new one
					ParticleActor fireBlade = Actor.GetNamed("FIRE_BLADE") as ParticleActor;
					if (fireBlade != null)
					{
						m_pps = fireBlade.ParticlesPerSecond;
						ret = new ParticleActor();
						ret.Size = fireBlade.Size;
						ret.SetSprite(fireBlade.Sprite);
						ret.ParticlesPerSecond = fireBlade.ParticlesPerSecond;
						ret.ParticleLifetime = fireBlade.ParticleLifetime;
						ret.Spread = fireBlade.Spread;
						ret.EndColor = fireBlade.EndColor;
						ret.EndScale = fireBlade.EndScale;
						ret.Gravity = fireBlade.Gravity;
						ret.MaxParticles = fireBlade.MaxParticles;
						ret.MinSpeed = fireBlade.MinSpeed;
						ret.MaxSpeed = fireBlade.MaxSpeed;
						ret.BlendMode = fireBlade.BlendMode;
						ret.InitialRotationSpread = fireBlade.InitialRotationSpread;
						ret.InitialVelocity = fireBlade.InitialVelocity;
						ret.AngularVelocity = fireBlade.AngularVelocity;
						ret.AngularVelocitySpread = fireBlade.AngularVelocitySpread;
						ret.EmitBoxRegion = fireBlade.EmitBoxRegion;
						ret = fireBlade.Clone() as ParticleActor;
						m_particles.Add(ret);
					}
				}

				if (ret != null)
				{
					// Every particle handed out is reset, set back to full emission and added to
					// the Flames layer.
					ret.ParticlesPerSecond = m_pps;
					ret.Enabled = true;
					ret.Visible = true;
					ret.Reset();
					World.Instance.Add(ret, "Flames");
				}

				return ret;
			}

			private void FireDamage(Unit target)
			{
				if (target == null || target.IsDead())
				{
					return;
				}

				// Spread damage is 2 and is credited to the attacker; units that survive play
				// their hit animation.
				target.Damage(2, m_attacker);
				if (!target.IsDead())
				{
					target.AnimSM.GoToState("hit");
				}
			}
		}
	}
}
