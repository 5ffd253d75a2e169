/*
 * Keeps one countdown per gamepad slot so that vibration started through SetRumble is switched off
 * after its duration. SetRumble stores the duration and starts the motors. Update is called each
 * frame with the game time; it subtracts the elapsed seconds and zeroes the motors once a timer
 * reaches zero. Clear stops all four pads at once. A shared instance is created lazily through
 * Instance, though the public constructor also allows separate ones. Disconnected pads have their
 * timers reset, and any exception from a gamepad call is swallowed for that pad alone.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace AngelXNA.Infrastructure
{
    /// <summary>
    /// Singleton component that wraps the Gamepad rumble, so it turns off...
    /// </summary>
    public class Rumble
    {
        private static Rumble s_instance;

        /// <summary>
        /// Seconds left per PlayerIndex value 0 to 3; a timer at or below -0.25 is no longer
        /// decremented.
        /// </summary>
        private float[] m_rumbleTimers = new float[4];
        private bool m_bEnabled = true;

        public static Rumble Instance
        {
            get { return s_instance == null ? s_instance = new Rumble() : s_instance; }
        }

        public Rumble()
        {
        }

        public bool Enabled
        {
            get { return m_bEnabled; }
            set { m_bEnabled = value; }
        }

        public void Update(GameTime aTime)
        {
            float timeStep = (float)aTime.ElapsedGameTime.TotalSeconds;
            int i;
            for (i = 0; i < 4; i++)
            {
                try
                {
                    if (!GamePad.GetState((PlayerIndex)i).IsConnected)
                    {
                        m_rumbleTimers[i] = 0;
                        continue;
                    }
                    // Timers keep falling past zero until -0.25, so the stop call is resent on
                    // each frame in between; e.g. duration 0.5 with 0.25 s steps gives 0.25, then
                    // 0.0 (stop), then -0.25 (stop again), then no further change.
                    if (m_rumbleTimers[i] > -0.25f)
                    {
                        m_rumbleTimers[i] -= timeStep;
                        if (m_rumbleTimers[i] <= 0)
                        {
                            GamePad.SetVibration((PlayerIndex)i, 0, 0);
                        }
                    }
                }
                catch
                {
                }
            }
        }

        public void SetRumble(PlayerIndex playerIndex, float leftMotor, float rightMotor, float duration)
        {
            int i = (int)playerIndex;
            // Player indices outside the four slots are ignored without error.
            if (i < 0 || i >= m_rumbleTimers.Length)
                return;
            // -0.25f MEANS INFINITE

            // GUARANTEED MINIMUM DURATION OF ALMOST ZERO
            m_rumbleTimers[i] = Math.Max(duration, 0.0001f);

            // When disabled the timer is still set, so Update will later send stop commands even
            // though no vibration was started.
            if (Enabled)
            {
                GamePad.SetVibration(playerIndex, leftMotor, rightMotor);                     
            }
        }

        public void Clear()
        {
            // Zeroed timers remain above -0.25, so later Update calls on connected pads still send
            // stop commands for about a quarter second.
            for (int i = 0; i < 4; i++)
            {
                try
                {
                    m_rumbleTimers[i] = 0;
                    if (GamePad.GetState((PlayerIndex)i).IsConnected)
                    {
                        GamePad.SetVibration((PlayerIndex)i, 0, 0);
                    }
                }
                catch
                {
                }                                
            }
        }
    }
}
