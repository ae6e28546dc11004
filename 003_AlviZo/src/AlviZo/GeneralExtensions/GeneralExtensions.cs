using System;

namespace AlviZo.GeneralExtensions
{
    public static class GeneralExtensions
    {
        /// <summary>
        /// Limits a value to the range from min to max, both included; e.g. 70000.Clamp(0, 65535)
        /// gives 65535.
        /// </summary>
        public static T Clamp<T>(this T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0) return min;
            if (value.CompareTo(max) > 0) return max;
            return value;
        }
    }
}
