using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;

namespace AngelXNA.Actors
{
    /// <summary>
    /// An area that watches a set of candidate actors (filled by UpdatePossibleActors) and
    /// calls OnEnter when one moves into its bounding box and OnExit when it leaves. It only
    /// checks while TriggerEnabled is set, and only draws in the editor.
    /// </summary>
    public class TriggerActor : Actor
    {
        protected List<Actor> m_possibleActors = new List<Actor>();
        private List<Actor> m_containedActors = new List<Actor>();
        private bool m_bTriggerEnabled = true;

        public bool TriggerEnabled
        {
            get { return m_bTriggerEnabled; }
            set { m_bTriggerEnabled = value; }
        }

        /// <summary>
        /// The candidates that are inside the area, in the order they entered.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public List<Actor> ContainedActors
        {
            get { return m_containedActors; }
        }

        /// <summary>
        /// Fills m_possibleActors with the actors that may set off this trigger.
        /// </summary>
        public virtual void UpdatePossibleActors()
        {
        }

        protected virtual void OnEnter(Actor a)
        {
        }

        protected virtual void OnExit(Actor a)
        {
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            if (!m_bTriggerEnabled)
                return;

            UpdatePossibleActors();

            BoundingBox2D bb = BoundingBox;
            for (int i = m_containedActors.Count - 1; i >= 0; --i)
            {
                Actor a = m_containedActors[i];
                if (!m_possibleActors.Contains(a) || !bb.Contains(a.Position))
                {
                    m_containedActors.RemoveAt(i);
                    OnExit(a);
                }
            }

            for (int i = 0; i < m_possibleActors.Count; ++i)
            {
                Actor a = m_possibleActors[i];
                if (a != null && !m_containedActors.Contains(a) && bb.Contains(a.Position))
                {
                    m_containedActors.Add(a);
                    OnEnter(a);
                }
            }
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            if (World.Instance.IsEditor)
                base.Render(aCamera, aDevice);
        }
    }
}
