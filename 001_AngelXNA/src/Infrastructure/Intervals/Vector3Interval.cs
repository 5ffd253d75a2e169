using Microsoft.Xna.Framework;

namespace AngelXNA.Infrastructure.Intervals
{
    public class Vector3Interval : Interval<Vector3>
    {
        public Vector3Interval(Vector3 start, Vector3 end, float duration, bool smooth)
            :base(start, end, duration, smooth)
        {
        }

        /// <summary>
        /// Same timing rule as Vector2Interval: once the timer reaches the duration it lands
        /// exactly on end and stops, and a zero duration finishes on the first step.
        /// </summary>
        public override Vector3 Step(float dt)
        {
            if (!_shouldStep)
                return _current;

            _timer += dt;

            if (_timer >= _duration)
            {
                _current = _end;
                _shouldStep = false;
            }
            else
            {
                float amt = _timer / _duration;
                if (_smoothStep)
                {
                    Vector3.SmoothStep(ref _start, ref _end, amt, out _current);
                }
                else
                {
                    Vector3.Lerp(ref _start, ref _end, amt, out _current);
                }
            }
            return _current;
        }
    }
}
