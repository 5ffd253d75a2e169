namespace AngelXNA.Infrastructure.Intervals
{
    /// <summary>
    /// A value that moves from a start to an end over a duration in seconds, eased (smooth step)
    /// or linear. Each Step(dt) advances it and returns the new value; once the duration is
    /// reached it lands on end and ShouldStep turns false. Start begins it again with new values.
    /// </summary>
    public abstract class Interval<T>
    {
        protected T _start;
        protected T _end;
        protected T _current;
        protected float _duration;
        protected float _timer;
        protected bool _smoothStep;
        protected bool _shouldStep;

        protected Interval(T start, T end, float duration, bool smooth)
        {
            Start(start, end, duration, smooth);
        }

        public void Start(T start, T end, float duration, bool smooth)
        {
            _start = start;
            _end = end;
            _current = start;
            _duration = duration;
            _timer = 0;
            _smoothStep = smooth;
            _shouldStep = true;
        }

        public abstract T Step(float dt);

        public T Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Setting it false stops the interval where it is; Step then keeps returning Current.
        /// </summary>
        public bool ShouldStep
        {
            get { return _shouldStep; }
            set { _shouldStep = value; }
        }
    }
}
