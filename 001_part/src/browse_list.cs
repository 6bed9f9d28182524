/*
 * Provides the browsing shared by the item, equipment, equipment column and skill screens.
 * `browse` handles Up, Down, Home, End and Escape and returns false for any other key, so
 * subclasses check it first and then handle their own keys. After each move or jump, the
 * subclass's `say` speaks the current item. Escape clears `scene_temp` to None, which hands keys
 * back to the scene in Form1.use_key.
 */
using EditorTools;
using System.Collections.Generic;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    /// <summary>
    /// 物品、装备、装备栏和技能界面共用的浏览：上下、Home、End 移动并朗读，Esc 返回
    /// </summary>
    public abstract class browse_list<T> where T : class
    {
        public string back_voice = "";
        /// <summary>
        /// Stays true until the first move or jump. The first Up or Down after opening only speaks
        /// the current item, without moving.
        /// </summary>
        private bool fresh = true;
        protected table<T> cursor;

        protected browse_list(List<T> items)
        {
            cursor = new table<T>(items);
        }

        /// <summary>
        /// 朗读当前项
        /// </summary>
        protected abstract void say();

        private void move(int value)
        {
            // 打开后的第一次上下键先读当前项
            if (fresh)
            {
                fresh = false;
                value = 0;
            }
            // An empty list skips the limit check but still moves and speaks, so every subclass
            // `say` handles a null current item.
            if (cursor.count != 0 && cursor.limit(value))
            {
                return;
            }
            cursor.move(value);
            say();
        }

        private void jump(int value)
        {
            fresh = false;
            cursor.jump(value);
            say();
        }

        /// <summary>
        /// 处理浏览和返回的按键；其他按键返回 false，交给界面自己处理
        /// </summary>
        protected bool browse(Keys k)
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
                case Keys.Escape:
                    // Setting None makes Form1.use_key fall through to the scene switch again.
                    GameScripts.SaveState.scene_temp = TargetKind.None;
                    if (!string.IsNullOrEmpty(back_voice))
                    {
                        GameScripts.PlaySound(back_voice);
                    }
                    break;
                default:
                    return false;
            }
            return true;
        }
    }
}
