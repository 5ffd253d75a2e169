using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.UI;
using AngelXNA.Infrastructure;

namespace TBS
{
	/// <summary>
	/// Keeps its list anchored to a 16:9 area of the window, adding offsets for the black bars when
	/// the device is taller or wider than 16:9.
	/// </summary>
	public class LetterBoxedListBox : UIListBox
	{
		bool m_bLetterBox = false;
		Vector2 m_letterBoxBasePos;

		public void LetterBox(float baseResX, float baseResY)
		{
			m_bLetterBox = true;
			m_letterBoxBasePos = new Vector2(baseResX, baseResY);
			// stupid base resolution adjustments...
			BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
			ClientDock = UIWidget.ClientDockType.TopLeft;
		}

		void UpdateLetterBoxPosition()
		{
			if (!m_bLetterBox)
				return;

			// convert native elements to base 
			float hRatio = m_letterBoxBasePos.X / UIWidget.BaseWindowWidth;
			// Computed but not used below; the position is built from scaleX and scaleY instead.
			float vRatio = m_letterBoxBasePos.Y / UIWidget.BaseWindowHeight;

			// Always use a 16:9 ratio
			float ratio = (float)World.Instance.Camera.WindowHeight / (float)World.Instance.Camera.WindowWidth;
			float letterBoxRatio = 9.0f / 16.0f;
			float pillarOffset = 0f;
			float barOffset = 0f;

			if (ratio > letterBoxRatio)
			{
				// Taller than 16:9: for example, a 1080x1920 portrait window gives ratio 1.778, so
				// the offset is (1.778 - 0.5625) / 2 * 1080, about 656 pixels.
				barOffset = (ratio - letterBoxRatio) / 2.0f * World.Instance.Camera.WindowWidth;
			}
			else if (ratio < letterBoxRatio)
			{
				// Wider than 16:9: a 2400x1080 window gives ratio 0.45, so the offset is (0.5625 -
				// 0.45) / 2 * 2400 / 0.5625, 240 pixels.
				pillarOffset = (letterBoxRatio - ratio) / 2.0f * World.Instance.Camera.WindowWidth / letterBoxRatio;
			}

			// since the ScreenPosition is universal, we need to convert our base resolution position
			//	ratio to the actual aspect ratio based on the device
			float scaleX = (float)World.Instance.Camera.WindowWidth / UIWidget.BaseWindowWidth;
			float scaleY = (float)World.Instance.Camera.WindowHeight / UIWidget.BaseWindowHeight;

			// OK in either case, pillarbox has black bars on the sides dudes. The 16:9 area is
			// scaled by the smaller ratio: by width when taller, by height when wider.
			ScreenPosition = new Vector2(m_letterBoxBasePos.X * MathHelper.Min(scaleX, scaleY) + pillarOffset,
										 m_letterBoxBasePos.Y * MathHelper.Min(scaleX, scaleY) + barOffset);
		}

		public override void AddedToWorld()
		{
			base.AddedToWorld();
			// Position depends on the window size, so it is recomputed each time the list enters
			// the world.
			UpdateLetterBoxPosition();
		}

		public override void OnGraphicsDeviceReset()
		{
			base.OnGraphicsDeviceReset();
			// A device reset can change the window size, so the letterbox position is recomputed.
			UpdateLetterBoxPosition();
		}
	}
}
