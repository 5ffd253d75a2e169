/*
 * Declares a behavior tree type that keeps a protected root node field and offers a per-frame
 * Update entry taking elapsed time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Actors;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Input;

namespace AngelXNA.AI
{
    public class BehaviorTree
    {
        protected BehaviorNode m_treeRoot;
        public BehaviorTree()
        {

        }

        public void Update(float dt)
        {

        }
    }
}
