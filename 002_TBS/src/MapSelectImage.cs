/*
 * Draws one map thumbnail cut from a single sprite sheet, with a frame behind it, scaled to the
 * widget's size and any bounce. The thumbnail and frame textures are loaded on a thread-pool
 * worker the first time the widget is added to the world. Until then, or while MapIndex is
 * negative, Render draws nothing. MapIndex picks the sheet cell, counting left to right in rows of
 * NUM_COLS.
 */
#define ENABLE_TRIAL_FEATURES
using System;
using Microsoft.Xna.Framework.GamerServices;	
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Storage;
using AngelXNA.UI;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using TBS.Properties;
namespace TBS {
	public class MapSelectImage : UIWidget {
		/// <summary>
		/// Size in pixels of one sheet cell; the constructor halves both values at the lowest
		/// texture resolution.
		/// </summary>
		int MAPIMG_WIDTH =									204;
		float MAPIMG_HEIGHT =								153f;
		const int MAPIMG_TOP =								1;
		const int MAPIMG_LEFT =								1;

		const int MAPFRAME_OFFSETX =						6;
		const int MAPFRAME_OFFSETY =						5;

		const int NUM_ROWS = 6;
		const int NUM_COLS = 5;

		Texture2D s_mapImages = null;
		Texture2D s_mapFrame = null;
		bool s_bLoading = false;

		public int MapIndex {
			get { return m_mapIndex; }
			set { m_mapIndex = value; }
		}
		int m_mapIndex;

		public MapSelectImage() {
			this.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
			this.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
			if (World.Instance.TextureResolution == TextureResolution.Lowest) {
				MAPIMG_WIDTH = 102;
				MAPIMG_HEIGHT = 76.5f;
			}
		}

		public override void AddedToWorld() {
			base.AddedToWorld();

			// s_bLoading stops a second load from being queued while one is running; it is cleared
			// only after both textures have loaded.
			if (s_mapImages == null && !s_bLoading) {
				s_bLoading = true;
				System.Threading.ThreadPool.QueueUserWorkItem(LoadImage);
			}
		}

		private void LoadImage(object state) {
			s_mapImages = World.Instance.LoadContent<Texture2D>("UI\\MP_mapselection");
			s_mapFrame = World.Instance.LoadContent<Texture2D>("UI\\MP_map_frame");
			s_bLoading = false;
		}

		public override void Render(Camera aCamera, GraphicsDevice aDevice) {
			if (s_mapImages == null || m_mapIndex < 0) return;

			Vector2 screenPosition = m_screenPosAdjustRes;
			// Moves the draw origin left and up by half of the extra size that the bounce adds, so
			// the image grows around its center; e.g. bounce 1.1 on a width of 252 shifts X by
			// 12.6.
			screenPosition.X -= ((m_bounceScale.X - 1) * m_screenSizeAdjustRes.X * 0.5f);
			screenPosition.Y -= ((m_bounceScale.Y - 1) * m_screenSizeAdjustRes.Y * 0.5f);

			// Maps one sheet cell onto the widget's size; e.g. 252 / 204 ≈ 1.235 horizontally.
			Vector2 screenScale = new Vector2(Math.Abs(m_screenSizeAdjustRes.X / MAPIMG_WIDTH), Math.Abs(m_screenSizeAdjustRes.Y / MAPIMG_HEIGHT));
			screenScale.X = screenScale.X  * m_bounceScale.X;
			screenScale.Y = screenScale.Y  * m_bounceScale.Y;

			// Index 7 gives column 2 and row 1, so the source rectangle starts at x = 2*204+1 =
			// 409 and y = 153+1 = 154.
			int imgCol = m_mapIndex % NUM_COLS;
			int imgRow = m_mapIndex / NUM_COLS;
			Rectangle mapRect = new Rectangle(imgCol * MAPIMG_WIDTH + MAPIMG_LEFT, MathUtil.Round(imgRow * MAPIMG_HEIGHT) + MAPIMG_TOP, MAPIMG_WIDTH, MathUtil.Round(MAPIMG_HEIGHT));

			World.Instance.RenderStateManager.Begin(ObjectSpace.SCREEN_SPACE);
			if (s_mapFrame != null) {
				// The frame starts offset up and left and is stretched by twice each offset, so it
				// reaches past the image on all four sides; it is drawn before the map image.
				Vector2 framePos = m_screenPosAdjustRes - new Vector2(MAPFRAME_OFFSETX, MAPFRAME_OFFSETY);
				Vector2 frameScale = new Vector2((ResolutionAdjustedScreenSize.X + MAPFRAME_OFFSETX * 2) / s_mapFrame.Width, (ResolutionAdjustedScreenSize.Y + MAPFRAME_OFFSETY * 2) / s_mapFrame.Height);
				World.Instance.RenderStateManager.Draw(s_mapFrame, framePos, null, this.Color , MathHelper.ToRadians(this.Rotation), Vector2.Zero, frameScale, SpriteEffects.None, 0);
			}
			World.Instance.RenderStateManager.Draw(s_mapImages, screenPosition, mapRect, this.Color, MathHelper.ToRadians(this.Rotation), Vector2.Zero, screenScale, SpriteEffects.None, 0);
		}
	}
}
