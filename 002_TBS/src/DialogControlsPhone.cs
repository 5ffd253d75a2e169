/*
 * Phone version of the controls help dialog. A single shared instance swaps in a phone layout
 * sprite and a touch continue prompt, then builds four gesture caption labels. Start places these
 * labels on the UI layer and Stop removes them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using AngelXNA;
using System.Collections.Generic;
using AngelXNA.UI;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Messaging;


namespace TBS
{			
	public class DialogControlsPhone : DialogControls
	{	
		/// <summary>
		/// Returns the one shared instance and creates it only on the first call. Later calls just
		/// rebind PlayerIndex, so the labels built in the constructor are reused rather than
		/// rebuilt.
		/// </summary>
		public static new DialogControlsPhone Create(PlayerIndex player)
		{
			if(s_instance == null){ s_instance = new DialogControlsPhone(); }
			s_instance.PlayerIndex = player;
			return s_instance;
		}
		private static DialogControlsPhone s_instance;
		
		private UILabel m_pinchLabel;
		private UILabel m_touchLabel;
		private UILabel m_doubleTouchLabel;
		private UILabel m_dragLabel;
		
		/// <summary>
		/// Private, so Create is the only way to get a dialog. The caption positions below are
		/// fixed screen coordinates matched to the phone layout sprite, so changing that art means
		/// moving these too.
		/// </summary>
		private DialogControlsPhone(){
			m_bkgd.SetSprite(@"UI\controllerlayout_phone");
			m_contLabel.ClientDock = UIWidget.ClientDockType.BottomCenter;
			m_contLabel.ClientPosition = new Vector2(0f, 75f);
			m_contLabel.AddText(TBS.Properties.AllResources.UI_LOAD_CONTINUE_TOUCH);
			
			m_pinchLabel = CreateLabel(TBS.Properties.AllResources.DLG_CONTROLS_PINCH, TextActor.Alignment.Center);
			m_touchLabel = CreateLabel(TBS.Properties.AllResources.DLG_CONTROLS_TOUCH, TextActor.Alignment.Center);
			m_doubleTouchLabel = CreateLabel(TBS.Properties.AllResources.UI_PC_CYCLE, TextActor.Alignment.Center);
			m_dragLabel = CreateLabel(TBS.Properties.AllResources.DLG_CONTROLS_TOUCHDRAG, TextActor.Alignment.Center);
						
			m_pinchLabel.ScreenPosition = new Vector2(630f, 620f);
			// Only the pinch caption is recoloured grey; the others keep the black set by
			// CreateLabel.
			m_pinchLabel.Color = new Color(90, 90, 90);
			m_touchLabel.ScreenPosition = new Vector2(250f, 545f);
			m_doubleTouchLabel.ScreenPosition = new Vector2(610f, 522f);
			m_dragLabel.ScreenPosition = new Vector2(1000f, 545f);
		}
		
		UILabel CreateLabel(string s, TextActor.Alignment align)
		{
			UILabel label = new UILabel();
			label.FontName = "ShowcardGothic";
			label.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
			// This overwrites the font chosen two lines up, so high-res devices get the larger
			// font, not the default.
			if(skullsoftheshogun.droid.MainActivity.HighRes) {label.FontName = "ShowcardGothicUIBigRetina";}
			label.HorizontalAlignment = align;
			label.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
			label.Color = Color.Black;
			label.LineSpacing = -10;
			label.AddText(s);
			return label;
		}
				
		public override void Start()
		{
			base.Start();
			// The labels are added after base.Start. Stop removes the same four, so any new label
			// must be added to both lists.
			World.Instance.Add(m_pinchLabel, "UI");
			World.Instance.Add(m_touchLabel, "UI");
			World.Instance.Add(m_doubleTouchLabel, "UI");
			World.Instance.Add(m_dragLabel, "UI");
		}
		
		public override void Stop()
		{
			base.Stop();
			World.Instance.Remove(m_pinchLabel);
			World.Instance.Remove(m_touchLabel);
			World.Instance.Remove(m_doubleTouchLabel);
			World.Instance.Remove(m_dragLabel);
		}
	}
}
