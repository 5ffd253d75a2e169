/*
 * Keeps one shared renderable that draws outlines for every registered rice paddy in a
 * "RicePaddyOutlines" layer. The first Register creates that layer and adds the outliner to the
 * world. It is removed when Unregister empties the list. The layer sits one draw order below the
 * first paddy that has a layer when DuelHunters rendering is required, and one above otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AngelXNA;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using AngelXNA.Util;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Actors;
using AngelXNA.UI;

namespace TBS
{
  public class RicePaddyOutliner : Renderable
  {
    public static RicePaddyOutliner Instance
    {
      get
      {
        return s_instance;
      }
    }
    private static RicePaddyOutliner s_instance = new RicePaddyOutliner();

    /// <summary>
    /// Registered paddies; Register keeps it free of duplicates.
    /// </summary>
    private List<RicePaddy> m_paddies = new List<RicePaddy>(20);
    private bool m_bAddedToWorld = false;


    public RicePaddyOutliner()
    {
    }

    public void Register(RicePaddy p)
    {
      lock (m_paddies)
      {
        // Duplicate registrations are ignored.
        if (m_paddies.Contains(p))
        {
          return;
        }

        m_paddies.Add(p);
      }

      if (!m_bAddedToWorld)
      {
        // Runs after the paddy is added, so the count is above zero and the layer is created
        // before the outliner is added to it.
        GraphicsQualityChanged();

        World.Instance.Add(this, "RicePaddyOutlines");
        m_bAddedToWorld = true;
      }
    }

    public void Unregister(RicePaddy p)
    {
      lock (m_paddies)
      {
        m_paddies.Remove(p);
      }

      // Once the last paddy leaves, the outliner is removed, and the next Register adds it again.
      if (m_paddies.Count == 0 && m_bAddedToWorld)
      {
        World.Instance.Remove(this);
        m_bAddedToWorld = false;
      }
    }

    public override void Update(GameTime aTime)
    {
      // Noop
    }

    public override void Render(Camera aCamera, GraphicsDevice aDevice)
    {
      // Draws nothing while PlayerScroll is rendering.
      if (!PlayerScroll.Instance.IsRendering)
      {
        for (int iPaddy = 0; iPaddy < m_paddies.Count; ++iPaddy)
        {
          RicePaddy rp = m_paddies[iPaddy];
          TargetingState ts = rp.GetTargetingState();
          // Only NOTSELECTED and SELECTED paddies are outlined, with the selected flag passed as a
          // highlight; other targeting states get none.
          if (ts == TargetingState.NOTSELECTED || ts == TargetingState.SELECTED)
          {
            Unit.RenderOutlineForPart(
                rp, ts == TargetingState.SELECTED, aCamera, aDevice, 0);
          }
        }
      }
    }

    public void GraphicsQualityChanged()
    {
      if (m_paddies.Count > 0)
      {
        // Stays 0 if no registered paddy has a layer, giving layer -1 or 1.
        int drawOrder = 0;
        
        lock (m_paddies)
        {
          for (int ii = 0; ii < m_paddies.Count; ii++)
          {
            if (m_paddies[ii] != null && m_paddies[ii].Layer != null)
            {
              drawOrder = m_paddies[ii].Layer.DrawOrder;
              break;
            }
          }
        }
        if (PerformanceManager.Instance.Requires(RenderReqs.DuelHunters))
        {
          World.Instance.CreateLayer(drawOrder - 1, "RicePaddyOutlines");
        }
        else
        {
          World.Instance.CreateLayer(drawOrder + 1, "RicePaddyOutlines");
        }
      }
    }
  }
}
