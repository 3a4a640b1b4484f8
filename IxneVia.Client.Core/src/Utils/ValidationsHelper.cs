using System;

namespace IxneVia.Client.Core.Utils
{
    public static class ValidationsHelper
    {
        /// <summary>
        /// Coerces a double input value to an integer by truncating it between a min and max values, <paramref name="i_MinVal"/>-<paramref name="i_MaxVal"/>.
        /// </summary>
        /// <param name="i_Val">The double value to coerce.</param>
        /// <param name="i_DefaultVal">The default integer to return in case of a given NaN double (<see cref="Double.IsNaN(double)"/>).</param>
        /// <param name="i_MinVal">The minimum coerced integer value.</param>
        /// <param name="i_MaxVal">The maximum coerced integer value.</param>
        /// <remarks>Useful for controls with numeric up/down option and the need to toggle between Min and Max values</remarks>
        /// <example>Coerce a TextBox.Value(double) with some integer number updown (2-20):
        /// int size = CoerceDoubleToInt(textBox.Value, DefaultSize, MinSize, MaxSize);</example>
        public static int CoerceDoubleToInt(double i_Val, int i_DefaultVal, int i_MinVal, int i_MaxVal)
        {
            if (Double.IsNaN(i_Val))
            {
                // The default is returned without clamping, so it may lie outside the range.
                return i_DefaultVal;
            }
            else
            {
                // The value is clamped, then truncated toward zero. In the range 2-20, 7.9 gives
                // 7, -3.5 gives 2 and 25 gives 20. If min exceeds max, max wins.
                return (int)Math.Min(Math.Max(i_Val, (double)i_MinVal), (double)i_MaxVal);
            }
        }
    }
}
