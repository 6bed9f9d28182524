/*
 * Holds the party. ADD builds members through GameScripts.role_ADD, skipping labels already
 * present and roles that come back with an empty label. The party screen keeps its own table
 * cursor over `our` and rebuilds it when `our` has been replaced. Up, Down, Home and End browse
 * with speech and the member's browse sound, Space describes, Enter toggles fighting or resting,
 * and Escape clears `scene_temp`.
 */
using EditorTools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    /// <summary>
    /// 队伍。出战的同伴（war）会加入战斗；队伍界面里回车切换出战和休息
    /// </summary>
    [Serializable]
    public class friend
    {
        public List<roles> our = new List<roles>();
        public string back_voice = "";
        /// <summary>
        /// Created in move; it is not serialized state that the screen relies on being set
        /// beforehand.
        /// </summary>
        private table<roles> cursor;

        /// <summary>
        /// 加入同伴，arg 同角色写法：空为新生成，next 为记忆角色，ini 为全局记忆角色；同标签只加一次
        /// </summary>
        public void ADD(string label, string arg)
        {
            // Members are deduplicated by label, so a second ADD with the same label does nothing,
            // whatever arg it passes.
            if (our.Any(r => r.label == label))
            {
                return;
            }
            // For example, label "hero" with arg "next" asks for "hero.next".
            roles ro = GameScripts.role_ADD(label + "." + arg);
            // An empty label means no role was produced, so nothing is added or played.
            if (string.IsNullOrEmpty(ro.label))
            {
                return;
            }
            our.Add(ro);
            GameScripts.PlaySound(ro.getBrowse());
        }

        public void remove(string label)
        {
            GameScripts.remove<roles>(our, label);
        }

        private void say()
        {
            if (cursor.obj == null)
            {
                GameScripts.SpeakText("没有同伴");
                return;
            }
            roles ro = cursor.obj;
            GameScripts.SpeakText($"{ro.name}，等级{ro.lv}，气血{(long)ro.hp}/{(long)ro.MaxHp}，{(ro.war ? "出战" : "休息")}");
        }

        public void move(int value)
        {
            // Rebuilt when `our` now refers to a different list object than the one the cursor
            // wraps.
            if (cursor == null || cursor.panel != our)
            {
                cursor = new table<roles>(our);
            }
            // Unlike browse_list there is no first-press flag: Up and Down move at once, and a
            // value of 0 just speaks the current member.
            if (value != 0 && cursor.count != 0 && cursor.limit(value))
            {
                return;
            }
            cursor.move(value);
            browse();
        }

        private void jump(int value)
        {
            cursor.jump(value);
            browse();
        }

        private void browse()
        {
            say();
            if (cursor.obj != null)
            {
                GameScripts.PlaySound(cursor.obj.getBrowse());
            }
        }

        public void action(Keys k)
        {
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
                    if (cursor.obj != null)
                    {
                        GameScripts.SpeakText(cursor.obj.Describe());
                    }
                    break;
                case Keys.Return:
                    if (cursor.obj != null)
                    {
                        // After the toggle, say is called again so the new fighting or resting
                        // state is spoken.
                        cursor.obj.SetWarState(!cursor.obj.war);
                        say();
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
