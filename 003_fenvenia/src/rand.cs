/*
 * Random helpers over one shared Random. Every call locks it, because Random is not thread-safe
 * and concurrent calls could corrupt its state.
 */
using System;

namespace EditorTools
{
    /// <summary>
    /// 随机数
    /// </summary>
    public static class rand
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// min到max的整数，两端都包含
        /// </summary>
        public static int sj(int min, int max)
        {
            lock (random)
            {
                // Next excludes its upper bound, hence max + 1. For example, sj(1, 6) returns 1
                // through 6.
                return random.Next(min, max + 1);
            }
        }

        /// <summary>
        /// min到max的小数，保留digits位
        /// </summary>
        public static double sj(double min, double max, int digits)
        {
            lock (random)
            {
                // Math.Round defaults to rounding half to even and can land exactly on max. For
                // example, sj(0, 1, 1) can return 1.0.
                return Math.Round(min + random.NextDouble() * (max - min), digits);
            }
        }

        /// <summary>
        /// 几率：以chance/outOf的概率返回true
        /// </summary>
        public static bool jl(double chance, int outOf)
        {
            lock (random)
            {
                // For example, jl(30, 100) is true about 30% of the time. A chance at or above a
                // positive outOf is always true, and a chance of 0 is never true.
                return random.NextDouble() * outOf < chance;
            }
        }

        /// <summary>
        /// 两个边界之间取整数（含两端，顺序不限），如[1,6]
        /// </summary>
        public static int odds(int a, int b)
        {
            return sj(Math.Min(a, b), Math.Max(a, b));
        }
    }
}
