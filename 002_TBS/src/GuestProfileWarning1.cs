/*
 * Shows a speech-bubble warning over a target actor for a player, with at most one warning chain
 * per player, tracked in a shared static list. Add registers the player and puts the first bubble
 * in the "UI" layer. When that bubble is removed while ScreenArmySelect is current, and it was
 * created off ScreenPlayLevel, it hands the player to a second bubble. Whichever bubble ends the
 * chain drops the player from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using TBS.ScriptCommands;
using AngelXNA.Actors;

namespace TBS
{
    class GuestProfileWarning1 : SpeechBubbleActor
    {

	/// <summary>
	/// Players with a warning chain in progress; Add ignores repeat calls for them until the
	/// chain's last bubble is removed.
	/// </summary>
	static List<TBSPlayer> s_errorPlayers = new List<TBSPlayer>();

	public static void Add(TBSPlayer player, Actor target)
	{
	    if (s_errorPlayers.Contains(player))
		return;

	    s_errorPlayers.Add(player);
	    AngelXNA.Infrastructure.World.Instance.Add(new GuestProfileWarning1(player, target), "UI");
	}
	TBSPlayer m_player;
	bool m_bCheckForScreen;
	public GuestProfileWarning1(TBSPlayer player, Actor target) :
	    base(target, TBS.Properties.AllResources.FE_NET_MSG_SIGNINGOLD, true, TBS.ScriptCommands.SpeechBubble.BubbleType.ENVIRO_HINT, true, TBS.ScriptCommands.SpeechBubbleActor.TailDir.UP)
	{
	    m_player = player;
	    HideTail = true;

	    // Only bubbles created outside ScreenPlayLevel are tied to ScreenArmySelect; on
	    // ScreenPlayLevel they run their normal time.
	    m_bCheckForScreen = !(AngelXNA.Infrastructure.World.Instance.GameManager.GetCurrentScreen() is ScreenPlayLevel);
	}

	public override void RemovedFromWorld()
	{
	    base.RemovedFromWorld();
	    // On this path the player stays listed, because the second bubble now owns the entry and
	    // removes it itself.
	    if (m_bCheckForScreen && AngelXNA.Infrastructure.World.Instance.GameManager.GetCurrentScreen() is ScreenArmySelect)
	    {
		AngelXNA.Infrastructure.World.Instance.Add(new GuestProfileWarning2(m_player, TargetActor), "UI");
	    }
	    else
	    {
		s_errorPlayers.Remove(m_player);
		m_player = null;
	    }
	}

	public override void Update(GameTime aTime)
	{
	    float storedDisplayedTime = m_displayedTime;
	    if (!this.m_bComplete)
	    {
		if (m_bCheckForScreen && !(AngelXNA.Infrastructure.World.Instance.GameManager.GetCurrentScreen() is ScreenArmySelect))
		{
		    // A near-zero remaining time lets base.Update end the bubble once ScreenArmySelect is
		    // no longer current.
		    m_remainingTime = .00001f;
		}
	    }
	    base.Update(aTime);

            if (AngelXNA.Util.Platform.Instance.IsVisible)
            {
                // Restores the value saved before base.Update, so while IsVisible is true the
                // displayed time does not advance.
                m_displayedTime = storedDisplayedTime;
            }
	}

	class GuestProfileWarning2 : SpeechBubbleActor
	{
	    TBSPlayer m_player;
	    bool m_bCheckForScreen;
	    public GuestProfileWarning2(TBSPlayer player, Actor target) :
		base(target, TBS.Properties.AllResources.FE_NET_MSG_GUESTFALLBACK, true, TBS.ScriptCommands.SpeechBubble.BubbleType.ENVIRO_HINT, true, TBS.ScriptCommands.SpeechBubbleActor.TailDir.UP)
	    {
		m_player = player;
		HideTail = true;

		m_bCheckForScreen = !(AngelXNA.Infrastructure.World.Instance.GameManager.GetCurrentScreen() is ScreenPlayLevel);
	    }

	    public override void Update(GameTime aTime)
	    {
		float storedDisplayedTime = m_displayedTime;
		if (!this.m_bComplete)
		{
		    if (m_bCheckForScreen && !(AngelXNA.Infrastructure.World.Instance.GameManager.GetCurrentScreen() is ScreenArmySelect))
		    {
			m_remainingTime = .00001f;
		    }
		}
		base.Update(aTime);

		if (AngelXNA.Util.Platform.Instance.IsVisible)
		{
		    m_displayedTime = storedDisplayedTime;
		}
	    }

	    public override void RemovedFromWorld()
	    {
		base.RemovedFromWorld();
		// As the last bubble in the chain, it frees the player so Add can show the warning again.
		s_errorPlayers.Remove(m_player);
		m_player = null;
	    }
	}
    }
}
