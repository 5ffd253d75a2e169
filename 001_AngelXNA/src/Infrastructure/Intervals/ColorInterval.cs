/*
 * Moves a Color from start to end over a duration, one Step at a time. Smooth mode runs
 * MathHelper.SmoothStep on each channel as a float from 0 to 1, and linear mode uses Color.Lerp.
 */
using Microsoft.Xna.Framework;

namespace AngelXNA.Infrastructure.Intervals
{
    public class ColorInterval : Interval<Color>
    {
        public ColorInterval(Color start, Color end, float duration, bool smooth)
            :base(start, end, duration, smooth)
        {
        }

        public override Color Step(float dt)
        {
            if (!_shouldStep)
                return _current;

            _timer += dt;

            // Once the timer reaches the duration, the value snaps exactly to end and stepping
            // stops. Every later Step returns end.
            if (_timer >= _duration)
            {
                _current = _end;
                _shouldStep = false;
            }
            else
            {
                // Example: a duration of 2 with the timer at 0.5 gives amt 0.25.
                float amt = _timer / _duration;
                if (_smoothStep)
                {
                    // Example: a red channel going from 0 to 255 at amt 0.5 gives 0.5, which the
                    // float constructor turns back into about 128.
                    _current = new Color(MathHelper.SmoothStep((float)_start.R / 255, (float)_end.R / 255, amt),
                                         MathHelper.SmoothStep((float)_start.G / 255, (float)_end.G / 255, amt),
                                         MathHelper.SmoothStep((float)_start.B / 255, (float)_end.B / 255, amt),
                                         MathHelper.SmoothStep((float)_start.A / 255, (float)_end.A / 255, amt));
                }
                else
                {
                    _current = Color.Lerp(_start, _end, amt);
                }
            }
            return _current;
        }
    }
}
