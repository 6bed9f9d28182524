using EditorTools;
using System;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    /// <summary>
    /// 技能列表（某个角色的 Skill）：上下浏览，回车朗读说明，
    /// J K L U I O 把技能设为战斗中对应按键的技能栏（再按一次取消），Esc 返回
    /// </summary>
    public class bag_skill
    {
        private static readonly Keys[] slotKeys = { Keys.J, Keys.K, Keys.L, Keys.U, Keys.I, Keys.O };

        public string back_voice = "";
        private bool fresh = true;
        private roles ro;
        private table<skill> cursor;

        public bag_skill(roles ro)
        {
            this.ro = ro;
            cursor = new table<skill>(ro.Skill);
        }

        private void say()
        {
            skill sk = cursor.obj;
            if (sk == null)
            {
                GameScripts.SpeakText("没有技能");
                return;
            }
            int slot = Array.IndexOf(ro.SkillSlots, sk);
            GameScripts.SpeakText($"{sk.name}，等级{sk.lv}" + (slot < 0 ? "" : "，按键" + slotKeys[slot]));
            GameScripts.PlaySound(sk.get_browse("skill"));
        }

        private void move(int value)
        {
            // 打开后的第一次上下键先读当前项
            if (fresh)
            {
                fresh = false;
                value = 0;
            }
            if (cursor.count != 0 && cursor.limit(value))
            {
                return;
            }
            cursor.move(value);
            say();
        }

        private void jump(int value)
        {
            cursor.jump(value);
            say();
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
                ro.SkillSlots[slot] = same ? null : cursor.obj;
                GameScripts.SpeakText(cursor.obj.name + (same ? "取消按键" : "设为按键") + k);
                return;
            }
            switch (k)
            {
                case Keys.Up:
                    move(-1);
                    break;
                case Keys.Down:
                    move(1);
                    break;
                case Keys.Home:
                    jump(0);
                    break;
                case Keys.End:
                    jump(cursor.length);
                    break;
                case Keys.Space:
                case Keys.Return:
                    if (cursor.obj != null)
                    {
                        GameScripts.SpeakText(cursor.obj.ShowDescription());
                    }
                    break;
                case Keys.Escape:
                    GameScripts.SaveState.scene_temp = TargetKind.None;
                    if (!string.IsNullOrEmpty(back_voice))
                    {
                        GameScripts.PlaySound(back_voice);
                    }
                    break;
            }
        }
    }
}
