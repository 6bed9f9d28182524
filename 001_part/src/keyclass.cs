/*
 * Tracks which keys are held. down and up add a key to one shared set and remove it, and get_key
 * tests keys against that set. Every access locks the set, so calls from different threads do not
 * interleave.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    /// <summary>
    /// 按键状态：Form1 在按下和松开时更新
    /// </summary>
    public static class keyclass
    {
        private static readonly HashSet<Keys> held = new HashSet<Keys>();

        public static void down(Keys k)
        {
            lock (held) { held.Add(k); }
        }

        public static void up(Keys k)
        {
            lock (held) { held.Remove(k); }
        }

        /// <summary>
        /// 给出的键是否都正被按住
        /// </summary>
        public static bool get_key(params Keys[] keys)
        {
            // With no arguments, All returns true.
            lock (held) { return keys.All(held.Contains); }
        }
    }
}
