using System;

namespace AngelXNA.Actors
{
    /// <summary>
    /// Plays an entry animation once, then loops a second animation until IsStopping is set,
    /// then plays an exit animation once and finishes. An empty entry goes straight to the loop;
    /// an empty exit finishes as soon as the state is stopping.
    /// </summary>
    public class AnimState_PlayStagedLoop : AnimState_PlayCustom
    {
        public enum StageType
        {
            ENTER,
            LOOP,
            FINISH,
            DONE
        }

        private string m_enterAnimName;
        private string m_loopAnimName;
        private string m_exitAnimName;
        private StageType m_stage = StageType.ENTER;
        private bool m_bStopping;

        public AnimState_PlayStagedLoop(string enterAnimName, string loopAnimName)
            : this(enterAnimName, loopAnimName, "")
        {
        }

        public AnimState_PlayStagedLoop(string enterAnimName, string loopAnimName, string exitAnimName)
            : base(enterAnimName)
        {
            m_enterAnimName = enterAnimName;
            m_loopAnimName = loopAnimName;
            m_exitAnimName = exitAnimName;
        }

        public StageType Stage
        {
            get { return m_stage; }
        }

        /// <summary>
        /// Set to leave the loop: the exit animation plays once the entry or the current loop
        /// pass allows it.
        /// </summary>
        public bool IsStopping
        {
            get { return m_bStopping; }
            set { m_bStopping = value; }
        }

        public override void OnEnter()
        {
            m_bStopping = false;
            m_stateTime = 0.0f;
            StartStage(StageType.ENTER);
        }

        private void StartStage(StageType stage)
        {
            m_stage = stage;
            switch (stage)
            {
                case StageType.ENTER:
                    m_animName = m_enterAnimName;
                    m_bLooping = false;
                    m_bAnimStarted = PlayAnim();
                    if (!m_bAnimStarted)
                        StartStage(StageType.LOOP);
                    break;
                case StageType.LOOP:
                    m_animName = m_loopAnimName;
                    m_bLooping = true;
                    m_bAnimStarted = PlayAnim();
                    break;
                case StageType.FINISH:
                    m_animName = m_exitAnimName;
                    m_bLooping = false;
                    m_bAnimStarted = PlayAnim();
                    if (!m_bAnimStarted)
                        m_stage = StageType.DONE;
                    break;
            }
        }

        public override void OnUpdate(float dt)
        {
            base.OnUpdate(dt);

            if (m_stage == StageType.ENTER)
            {
                if (!IsAnimPlaying())
                    StartStage(m_bStopping ? StageType.FINISH : StageType.LOOP);
            }
            else if (m_stage == StageType.LOOP)
            {
                if (m_bStopping)
                    StartStage(StageType.FINISH);
            }
            else if (m_stage == StageType.FINISH)
            {
                if (!IsAnimPlaying())
                    m_stage = StageType.DONE;
            }
        }

        public override bool IsFinished()
        {
            return m_stage == StageType.DONE;
        }
    }
}
