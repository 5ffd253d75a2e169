/*
 * Draws a row of skull icons as a level meter, with active levels lit white and the rest black.
 * The constructor lays the icons out 48 units apart, starting at x 20, and sets level 0. SetLevel
 * then recolours them, fading in once when FadeIn is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.UI;
using Microsoft.Xna.Framework.Content;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace TBS
{
	public class SkullMeter : UIWidget
	{
		public bool FadeIn { get; set; }
		UISpriteWidget[] m_icons;
 
		public SkullMeter(int numIcons)
		{
			m_icons = new UISpriteWidget[numIcons];
			for (int i = 0; i < m_icons.Length; ++i)
			{
				m_icons[i] = new UISpriteWidget();
				m_icons[i].LoadASEFile("Anims\\UI\\Skull_Cursor_menu.ase", true);
				m_icons[i].SpriteObject.BlendEnable = false;
				AddChild(m_icons[i]);
				m_icons[i].BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
				m_icons[i].BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.None;
				m_icons[i].PlayAnim("SkullMeter", false);
				m_icons[i].ClientPosition = new Vector2(i * 48 + 20, 24);
				m_icons[i].ScreenSize = new Vector2(-40, 40);
			}

			SetLevel(0);
		}

		/// <summary>
		/// Both loops clamp numActive, so 5 on a 3-icon meter lights all three and -2 blacks out
		/// all of them. FadeIn is cleared at the end, so only the next call after setting it fades.
		/// </summary>
		public void SetLevel(int numActive)
		{
			for (int i = 0; i < m_icons.Length && i < numActive; ++i)
			{
				m_icons[i].Visible = true;
				if (FadeIn)
				{
					m_icons[i].Color = new Color(0, 0, 0, 0);
					m_icons[i].ChangeColorTo(Color.White, .3f, true);
				}
				else
					m_icons[i].Color = Color.White;
			}

			for (int i = System.Math.Max(numActive, 0); i < m_icons.Length; ++i)
			{
				m_icons[i].Visible = true;
				if (FadeIn)
				{
					m_icons[i].Color = new Color(0, 0, 0, 0);
					m_icons[i].ChangeColorTo(Color.Black, .3f, true);
				}
				else
					m_icons[i].Color = Color.Black;
			}
			FadeIn = false;
		}
	}
}
