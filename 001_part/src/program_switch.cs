/*
 * Editor screen for the trigger list in GameScripts.Game.triggers.varp. A table cursor moves over
 * the triggers_obj entries and speaks their names, and action maps keys to moving, reordering,
 * deleting, renaming, toggling the default state and adding triggers. It keeps no list of its own;
 * every change goes through triggerCursor.
 */
using EditorTools;
using System;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    public class program_switch
    {
        /// <summary>
        /// The field initializer binds the cursor before the constructor's move(0) runs.
        /// </summary>
        public table<triggers_obj> triggerCursor = new table<triggers_obj>
        {
            panel = GameScripts.Game.triggers.varp
        };

        public program_switch()
        {
            move(0);
        }

        /// <summary>
        /// An empty list gets move(0) and no speech, since there is no entry name to read.
        /// </summary>
        public void move(int num)
        {
            if (triggerCursor.panel.Count == 0)
            {
                triggerCursor.move(0);
                return;
            }
            triggerCursor.move(num);
            GameScripts.SpeakText(triggerCursor.obj.varp);
        }

        public void remove()
        {
            if (triggerCursor.panel.Count == 0) { return; }
            triggerCursor.remove();
            // Speaks the entry the cursor lands on after the removal; move(0) also clears obj
            // when the last entry was removed.
            move(0);
        }

        /// <summary>
        /// The new trigger goes right after the cursor, with a suggested name numbered one past the
        /// count. The cursor is not moved onto it and nothing is spoken.
        /// </summary>
        public void ADD()
        {
            triggers_obj item = new triggers_obj(window.write(string.Format("触发器{0}", triggerCursor.panel.Count + 1), "请输入新触发器的名称"), window.combo("选择触发器的默认开关状态", false));
            triggerCursor.panel.Insert(triggerCursor.l + 1, item);
        }

        /// <summary>
        /// After the swap, the cursor follows by the same step, and move speaks the entry it lands
        /// on.
        /// </summary>
        public void swap(int value)
        {
            GameScripts.PlaySound("swap.ogg");
            triggerCursor.swap(value);
            move(value);
        }

        public void action(Keys keyData)
        {
            switch (keyData)
            {
                // The delete sound plays even when the list was empty and nothing was removed.
                case Keys.Delete:
                    remove();
                    GameScripts.PlaySound("delete.ogg");
                    break;
                case Keys.Left:
                case Keys.Right:
                    break;
                case Keys.Up:
                    move(-1);
                    break;
                case Keys.Down:
                    move(1);
                    break;
                // Home steps back by the current index, so at index 4 move(-4) reaches 0. End
                // steps forward by the whole count, which from any index passes the last entry.
                case Keys.Home:
                    move(-triggerCursor.l);
                    break;
                case Keys.End:
                    move(triggerCursor.panel.Count);
                    break;
                case Keys.Prior:
                    move(-10);
                    break;
                case Keys.Next:
                    move(10);
                    break;
                case Keys.Prior | Keys.Shift:
                    swap(-1);
                    break;
                case Keys.Next | Keys.Shift:
                    swap(1);
                    break;
                case Keys.Return | Keys.Control:
                    // Does nothing when no entry is selected.
                    if (triggerCursor.obj == null) { break; }
                    triggerCursor.obj.open = window.combo(string.Format("{0}", triggerCursor.obj.varp), triggerCursor.obj.open);
                    break;
                case Keys.M | Keys.Control:
                    if (triggerCursor.obj == null) { break; }
                    triggerCursor.obj.varp = window.write(string.Format("{0}", triggerCursor.obj.varp), "请输入此触发器的新名称");
                    break;
                case Keys.N | Keys.Control:
                    ADD();
                    break;
            }
        }
    }
}
