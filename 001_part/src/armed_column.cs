/*
 * Implements the equipment column screen over the five fixed part names. The cursor items are the
 * part strings, and the item worn on a part is looked up in the player's armed collection; a slot
 * with an empty label counts as nothing worn. browse_list handles the browsing keys, and Space
 * describes the worn item. Enter moves the worn item into armeds, puts a blank armed in its slot,
 * calls AddHp(0) and AddMp(0), and then runs the item's off script.
 */
using EditorTools;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    /// <summary>
    /// 装备栏（玩家穿戴的五个部位）：上下浏览，回车卸下到装备背包，Esc 返回
    /// </summary>
    public class armed_column : browse_list<string>
    {
        private static readonly string[] parts = { "arms", "hat", "clothes", "shoes", "pearl" };
        /// <summary>
        /// Matches parts by index.
        /// </summary>
        private static readonly string[] titles = { "手持", "头戴", "身穿", "脚踏", "佩戴" };

        public armed_column() : base(new List<string>(parts))
        {
        }

        /// <summary>
        /// 部位的中文名；未知部位原样返回
        /// </summary>
        public static string title(string part)
        {
            int i = Array.IndexOf(parts, part);
            // For example, "hat" is found at index 1 and gives "头戴", while an unknown part such as
            // "ring" is returned as "ring".
            return i < 0 ? part : titles[i];
        }

        private armed worn
        {
            get { return GameScripts.SaveState.me.armed[cursor.obj]; }
        }

        protected override void say()
        {
            armed ar = worn;
            if (string.IsNullOrEmpty(ar.label))
            {
                GameScripts.SpeakText(title(cursor.obj) + "：无");
                return;
            }
            GameScripts.SpeakText(title(cursor.obj) + "：" + ar.name);
            GameScripts.PlaySound(ar.get_browse("armed"));
        }

        /// <summary>
        /// 卸下到装备背包，并执行它的 off 脚本
        /// </summary>
        private async void off()
        {
            roles me = GameScripts.SaveState.me;
            armed ar = worn;
            if (string.IsNullOrEmpty(ar.label))
            {
                GameScripts.SpeakText(title(cursor.obj) + "：无");
                return;
            }
            // The emptied slot gets a new blank armed rather than null, so later label checks on
            // `worn` still work.
            me.armed[cursor.obj] = new armed();
            me.armeds.Add(ar);
            me.AddHp(0);
            me.AddMp(0);
            GameScripts.SpeakText("卸下" + ar.name);
            // The removed item is passed to the script as its last argument, after the player.
            await GameScripts.action(ar.off, "\t", null, me, null, null, ar);
        }

        public void action(Keys k)
        {
            if (browse(k))
            {
                return;
            }
            switch (k)
            {
                case Keys.Space:
                    if (!string.IsNullOrEmpty(worn.label))
                    {
                        GameScripts.SpeakText(worn.Describe());
                    }
                    break;
                case Keys.Return:
                    // Not awaited, so action returns before the off script finishes.
                    off();
                    break;
            }
        }
    }
}
