/*
 * Moves a Vector2 from start to end over a duration, using Vector2.SmoothStep or Vector2.Lerp on
 * the elapsed fraction of the duration.
 */
using Microsoft.Xna.Framework;

namespace AngelXNA.Infrastructure.Intervals
{
    public class Vector2Interval : Interval<Vector2>
    {
        public Vector2Interval(Vector2 start, Vector2 end, float duration, bool smooth)
            :base(start, end, duration, smooth)
        {
        }

        public override Vector2 Step(float dt)
        {
            if (!_shouldStep)
                return _current;

            _timer += dt;

            // Reaching the duration sets the value to end exactly and stops stepping. Later calls
            // return end unchanged.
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
                    Vector2.SmoothStep(ref _start, ref _end, amt, out _current);
                }
                else
                {
                    Vector2.Lerp(ref _start, ref _end, amt, out _current);
                }
            }
            return _current;
        }
    }
}
