/*
 * Holds a bit mask of render requirements and reloads the sprite pixel shader whenever the mask
 * changes.
 */
using AngelXNA.Actors;
using Microsoft.Xna.Framework.Graphics;

namespace AngelXNA.Infrastructure {
	public class PerformanceManager {
		public static PerformanceManager Instance = new PerformanceManager();

		private static bool s_bNeedsAssessment = true;
		private int Requirements				= 2048;
		private int m_assessedRequirements;

		/// <summary>
		/// Returns true when any bit of flags is set in the current mask.
		/// </summary>
		public bool Requires( RenderReqs flags ) { return (Requirements & (int)flags) > 0; }

		public bool NeedsAssessment() { return s_bNeedsAssessment; }

		public void Assess( Camera aCamera, GraphicsDevice aDevice ) {
			s_bNeedsAssessment = false;
		}

		public void UpdateSystems( RenderReqs reqs ) {
			// Reloading only on a change avoids reinitializing the shader for repeated identical
			// requests.
			if( (int)reqs != Requirements ) {
				Requirements = (int)reqs;

				// reload WorldSimulator resources
				Sprite.InitPixelShader();
			}
		}		

		public void UpdateSystemsFromAssessment() {
			UpdateSystems( (RenderReqs)m_assessedRequirements );
		}
	}
}
