using System;

namespace PrivaRo.Infrastructure
{
    public static class DoubleExtensions
    {
        /// Clamps the value within the inclusive min and max bounds.
        public static double Clamp(this double self, double min, double max)
        {
            // If min is greater than max, the result is always max.
            return Math.Min(max, Math.Max(self, min));
        }
    }
}
