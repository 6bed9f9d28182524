using EditorTools;
using System;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    /// <summary>
    /// 技能列表（某个角色的 Skill）：上下浏览，回车朗读说明，
    /// J K L U I O 把技能设为战斗中对应按键的技能栏（再按一次取消），Esc 返回
    /// </summary>
    public class bag_skill : browse_list<skill>
    {
        /// <summary>
        /// The index in this array is the index in `ro.SkillSlots`, so J is slot 0 and O is slot 5.
        /// </summary>
        private static readonly Keys[] slotKeys = { Keys.J, Keys.K, Keys.L, Keys.U, Keys.I, Keys.O };

        private roles ro;

        public bag_skill(roles ro) : base(ro.Skill)
        {
            this.ro = ro;
        }

        protected override void say()
        {
            skill sk = cursor.obj;
            if (sk == null)
            {
                GameScripts.SpeakText("没有技能");
                return;
            }
            int slot = Array.IndexOf(ro.SkillSlots, sk);
            // Keys.ToString gives the key name, such as "J". Because IndexOf returns the first
            // match, a skill held in several slots is announced with the first one only.
            GameScripts.SpeakText($"{sk.name}，等级{sk.lv}" + (slot < 0 ? "" : "，按键" + slotKeys[slot]));
            GameScripts.PlaySound(sk.get_browse("skill"));
        }

        public void action(Keys k)
        {
            int slot = Array.IndexOf(slotKeys, k);
            if (slot >= 0)
            {
                if (cursor.obj == null)
                {
                    return;
                }
                bool same = ro.SkillSlots[slot] == cursor.obj;
                // Pressing a key again on the skill already in that slot clears it. Any other
                // skill in the slot is replaced. The same skill can occupy several slots.
                ro.SkillSlots[slot] = same ? null : cursor.obj;
                GameScripts.SpeakText(cursor.obj.name + (same ? "取消按键" : "设为按键") + k);
                return;
            }
            if (browse(k))
            {
                return;
            }
            switch (k)
            {
                case Keys.Space:
                case Keys.Return:
                    if (cursor.obj != null)
                    {
                        GameScripts.SpeakText(cursor.obj.ShowDescription());
                    }
                    break;
            }
        }
    }
}
