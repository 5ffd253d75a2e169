/*
 * Plays the intro cutscene. It loads a sprite animation file and four caption labels during
 * background loading, then steps through the sprite's animations one after another and moves to
 * the "WorldMap" screen after the last one. The captions run as a message chain through the
 * Switchboard: each fade-in start shows the next label and fades it to white, and the fade-in end
 * schedules a fade-out. The fade-out end removes the label and schedules the next fade-in. Start
 * must subscribe before BkgdLoadCompleted sends the first message, and Stop removes the labels and
 * unsubscribes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using AngelXNA.UI;
using TBS.Properties;

namespace TBS
{
	public class ScreenCutsceneIntro : ScreenCutscene, AngelXNA.Messaging.IMessageListener
	{
		List<UILabel> m_text;
		/// <summary>
		/// Index of the caption being shown; ReceiveMessage advances it on each fade-in start.
		/// </summary>
		int m_curTextIndex;
		/// <summary>
		/// Index of the sprite animation in progress; Update advances it whenever the current
		/// animation has stopped playing.
		/// </summary>
		int m_curAnim;
		
		public ScreenCutsceneIntro()
		{
		}
		
		public override bool Enabled
		{
			set
			{
				base.Enabled = value;
		
				// m_text is null before background loading creates it and after Stop, so only the
				// base flag is set then.
				if (m_text != null)
				{
					for (int i = 0; i < m_text.Count; i++)
					{
						m_text[i].Enabled = value;
					}
				}
			}
			get { return base.Enabled; }
		}
		
		public override void Start()
		{
			base.Start();
			
			Switchboard.Instance.Subscribe("CutsceneIntroTextFadeInStart", this);
			Switchboard.Instance.Subscribe("CutsceneIntroTextFadeInEnd", this);
			Switchboard.Instance.Subscribe("CutsceneIntroTextFadeOutStart", this);
			Switchboard.Instance.Subscribe("CutsceneIntroTextFadeOutEnd", this);
			
			m_curAnim = 0;
			// Starts at -1 so the first fade-in start advances it to label 0.
			m_curTextIndex = -1;
		}
		
		
		protected override void BkgdLoadWork(object sender, EventArgs e)
		{
			base.BkgdLoadWork(sender, e);
			
			// Captions are shown in the order they are added here.
			m_text = new List<UILabel>();
			CreateLabel(AllResources.CUTSCENE_INTRO3);
			CreateLabel(AllResources.CUTSCENE_INTRO4);
			CreateLabel(AllResources.CUTSCENE_INTRO5);
			CreateLabel(AllResources.CUTSCENE_INTRO6);
			
			m_anim = new CutsceneSpriteActor();
			m_anim.BlendEnable = false;
			
			m_anim.LoadUncachedASEFile("Anims\\CUTSCENES\\intro" + ".ase", TBSGameManager.CutsceneContentSlot);
			if (m_anim.SpriteObject != null)
			{
				m_anim.SpriteObject.BlendEnable = false;
			}
		}
		
		protected override void BkgdLoadCompleted(object sender, EventArgs e)
		{
			base.BkgdLoadCompleted(sender, e);

				World.Instance.SoundManager.PlayMusic("CutScene1Mix", null);

			// Starts the caption chain half a second after loading finishes.
			Switchboard.Instance.DefferedBroadcast(new Message("CutsceneIntroTextFadeInStart"), .5f);
		}
		
		public override void Update(GameTime aTime)
		{
			base.Update(aTime);
			
			// Waits until loading has finished, because m_anim is assigned during background
			// loading.
			if (LoadingDisplay.Instance.IsActive)
			{
				return;
			}
			
			// For example, with 3 animations: when animation 1 stops, m_curAnim becomes 2 and that
			// animation plays. When animation 2 stops, m_curAnim becomes 3, which is not less than
			// 3, so the game moves to WorldMap.
			if (m_curAnim >= 0 && m_curAnim < m_anim.SpriteObject.Anims.Count && m_anim.SpriteObject.IsPlaying == false)
			{
				m_curAnim += 1;
				if (m_curAnim >= m_anim.SpriteObject.Anims.Count)
				{
					World.Instance.GameManager.MoveTo("WorldMap");
					return;
				}
				
				m_anim.PlayAnim(m_curAnim, false);
				m_anim.SpriteObject.AdvanceAnim(0);
				if (m_anim.SpriteObject.Camera != null)
				{
					m_anim.SpriteObject.Camera.UpdateGameCamera();
				}
			}
		}
		
		void CreateLabel(String s)
		{
			UILabel label = new UILabel();
			label.HorizontalAlignment = TextActor.Alignment.Center;
			label.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
			label.ClientDock = UIWidget.ClientDockType.MiddleCenter;
			label.ClientPosition = Vector2.Zero;
			label.FontName = "ShowcardGothicTitle";
			// Fully transparent, so the label stays invisible until its fade-in.
			label.Color = new Color(0, 0, 0, 0);
			label.AddText(s);
			m_text.Add(label);
		}
		
		public void ReceiveMessage(Message message)
		{
			if (message.Name == "CutsceneIntroTextFadeInStart")
			{
				m_curTextIndex += 1;
				// After the fourth caption the index reaches 4, which equals Count. No label is
				// added and no fade-in end follows, so the chain stops here.
				if (m_curTextIndex < m_text.Count)
				{
					World.Instance.Add(m_text[m_curTextIndex], "UI");
					// The last argument names the message passed along when this fade finishes.
					m_text[m_curTextIndex].ChangeColorTo(new Color(255, 255, 255, 255), 1.5f, true, "CutsceneIntroTextFadeInEnd");
				}
			}
			else if (message.Name == "CutsceneIntroTextFadeInEnd")
			{
				Switchboard.Instance.DefferedBroadcast(new Message("CutsceneIntroTextFadeOutStart"), .5f);
			}
			else if (message.Name == "CutsceneIntroTextFadeOutStart")
			{
				if (m_curTextIndex < m_text.Count)
				{
					m_text[m_curTextIndex].ChangeColorTo(new Color(0, 0, 0, 0), 2.2f, true, "CutsceneIntroTextFadeOutEnd");
				}
			}
			else if (message.Name == "CutsceneIntroTextFadeOutEnd")
			{
				if (m_curTextIndex < m_text.Count)
				{
					World.Instance.Remove(m_text[m_curTextIndex]);
					// Leaves a 0.2 second gap before the next caption.
					Switchboard.Instance.DefferedBroadcast(new Message("CutsceneIntroTextFadeInStart"), .2f);
				}
			}
		}
		
		public override void Stop()
		{
			base.Stop();
			if (m_text != null)
			{
				for (int i = 0; i < m_text.Count; i++)
				{
					World.Instance.Remove(m_text[i]);
				}
			}
			// Cleared so the Enabled setter and a repeated Stop skip the label loops.
			m_text = null;
			
			Switchboard.Instance.Unsubscribe("CutsceneIntroTextFadeInStart", this);
			Switchboard.Instance.Unsubscribe("CutsceneIntroTextFadeInEnd", this);
			Switchboard.Instance.Unsubscribe("CutsceneIntroTextFadeOutStart", this);
			Switchboard.Instance.Unsubscribe("CutsceneIntroTextFadeOutEnd", this);
		}
	}
}
