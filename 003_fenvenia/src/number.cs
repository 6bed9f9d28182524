/*
 * A numeric helper. An instance holds up to four doubles used as a pair, a range or a rectangle,
 * with text conversion both ways. The static members parse, clamp, round, split and evaluate text.
 * parse underlies sbh and parse_long, and sbh underlies xy_toNumber, so all of them turn
 * unreadable text into 0.
 */
using System;
using System.Linq;

namespace EditorTools
{
    /// <summary>
    /// 数值对（n1、n2），也用作矩形（n1,n2 到 n3,n4）与取值范围（最小 n1、最大 n2、当前 n3），并提供数字工具
    /// </summary>
    [Serializable]
    public class number
    {
        public double n1, n2, n3, n4;

        public number() { }

        /// <summary>
        /// 两个值；三个值为范围（最小、最大、当前）；四个值为矩形（x,y,xx,yy）
        /// </summary>
        public number(double n1, double n2, double n3 = 0, double n4 = 0)
        {
            this.n1 = n1;
            this.n2 = n2;
            this.n3 = n3;
            this.n4 = n4;
        }

        /// <summary>
        /// 赋值，无参数时归零
        /// </summary>
        public void give(double n1 = 0, double n2 = 0)
        {
            this.n1 = n1;
            this.n2 = n2;
        }

        /// <summary>
        /// 以分隔符连接n1与n2；两值皆为0且给了后备时输出后备
        /// </summary>
        public string tostring(string symbol = "\t", number fallback = null)
        {
            // For example, n1 = n2 = 0 with fallback (3,4) and the default tab gives "3\t4". The
            // fallback's own call passes no fallback, so recursion stops after one step.
            if (fallback != null && n1 == 0 && n2 == 0)
            {
                return fallback.tostring(symbol);
            }
            // Concatenation formats the numbers with the current culture.
            return n1 + symbol + n2;
        }

        public override string ToString()
        {
            return tostring();
        }

        /// <summary>
        /// 矩形转文本 x,y,xx,yy
        /// </summary>
        public string xyToString()
        {
            return $"{n1},{n2},{n3},{n4}";
        }

        /// <summary>
        /// 读取xyToString的文本；只有x,y时为单格
        /// </summary>
        public void xy_toNumber(string text)
        {
            // sbh pads to at least two values, so v[0] and v[1] always exist. For example, "2,3"
            // gives the single cell 2,3 to 2,3.
            var v = sbh(text, ",");
            n1 = v[0];
            n2 = v[1];
            n3 = v.Length > 2 ? v[2] : n1;
            n4 = v.Length > 3 ? v[3] : n2;
        }

        /// <summary>
        /// 文本转数字，无法识别时为0
        /// </summary>
        public static double parse(string text)
        {
            // On failure TryParse leaves result at 0; it parses with the current culture.
            double.TryParse(text, out double result);
            return result;
        }

        /// <summary>
        /// 文本转整数，小数截去，无法识别时为0
        /// </summary>
        public static long parse_long(string text)
        {
            // Integer text is read exactly. Anything else goes through double and is truncated
            // toward zero, so "3.9" gives 3 and "-3.9" gives -3.
            return long.TryParse(text, out long result) ? result : (long)parse(text);
        }

        /// <summary>
        /// 文本是否为数字
        /// </summary>
        public static bool tryParse(string text)
        {
            return double.TryParse(text, out _);
        }

        /// <summary>
        /// 限制在min与max之间，max小于min时以max为准
        /// </summary>
        public static int limit(int value, int min, int max)
        {
            // The upper bound is applied last. For example, limit(5, 10, 3) gives 3.
            return Math.Min(Math.Max(value, min), max);
        }

        /// <summary>
        /// 限制在min与max之间，max为null时不设上限，max小于min时以max为准
        /// </summary>
        public static int limit(int value, int min, int? max)
        {
            value = Math.Max(value, min);
            return max.HasValue ? Math.Min(value, max.Value) : value;
        }

        public static double limit(double value, double min, double max)
        {
            return Math.Min(Math.Max(value, min), max);
        }

        /// <summary>
        /// 只限制下限
        /// </summary>
        public static double limit(double value, double min)
        {
            return Math.Max(value, min);
        }

        /// <summary>
        /// 保留digits位小数：rounding为true时四舍五入，否则直接舍去
        /// </summary>
        public static double round(double value, long digits, bool rounding)
        {
            // digits is clamped to 0-15, the range Math.Round accepts.
            int d = (int)Math.Max(0, Math.Min(15, digits));
            if (rounding)
            {
                // AwayFromZero rounds 2.5 to 3 and -2.5 to -3, not to the even number.
                return Math.Round(value, d, MidpointRounding.AwayFromZero);
            }
            // 用decimal截去，避免0.29*100得到28.999…；过大的数（及NaN）没有可截的小数
            if (!(Math.Abs(value) < 1e13))
            {
                return value;
            }
            decimal p = (decimal)Math.Pow(10, d);
            // Example: 0.29 with 2 digits gives 0.29m × 100 = 29, which truncates to 29 and
            // divides back to 0.29. The 1e13 limit keeps value × 10^15 within decimal's range.
            return (double)(Math.Truncate((decimal)value * p) / p);
        }

        /// <summary>
        /// 取整（舍去digits位之后的小数）
        /// </summary>
        public static double integer(double value, int digits)
        {
            // This always truncates, so integer(-1.57, 1) gives -1.5.
            return round(value, digits, false);
        }

        /// <summary>
        /// 按分隔符拆成数字，至少两项
        /// </summary>
        public static double[] sbh(string text, string symbol)
        {
            // Each part passes through parse, so non-numeric parts become 0.
            var parts = StringUtil.wbh(text ?? "", symbol).Select(parse).ToList();
            // A text that splits into one part gets a trailing 0.
            while (parts.Count < 2)
            {
                parts.Add(0);
            }
            return parts.ToArray();
        }

        /// <summary>
        /// 计算算式文本（NCalc），整数相除得小数，无法计算时为0
        /// </summary>
        public static double math(string text)
        {
            try
            {
                return Convert.ToDouble(new NCalc.Expression(text).Evaluate());
            }
            catch
            {
                // Any exception from parsing or evaluating gives 0.
                return 0;
            }
        }
    }
}
