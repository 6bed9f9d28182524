/*
 * Implements a pop-up menu built from a title, option texts and command lines that match the
 * options by index. Up, Down, Home and End move a table cursor over the options and speak the
 * current one; Space speaks the title with the current option. Escape and Enter both restore
 * `SaveState.scene_temp` to `scene`, and Enter then runs the command at the cursor's index with
 * '$' as separator. Form1.use_key sends keys here while `scene_temp` is show.
 */
using EditorTools;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    /// <summary>
    /// pop 指令的弹出菜单：上下选择，回车执行对应命令（按$分隔的一行脚本），Esc 返回
    /// </summary>
    [Serializable]
    public class Show
    {
        public string title;
        /// <summary>
        /// Matched to options by index. A null or shorter array only makes the extra options do
        /// nothing on Enter, because Return checks the bounds.
        /// </summary>
        public string[] commands;
        /// <summary>
        /// 关闭后回到的界面
        /// </summary>
        public TargetKind scene;
        public table<string> po;

        public Show(string title, string[] options, string[] commands)
        {
            this.title = title;
            this.commands = commands;
            po = new table<string>(new List<string>(options));
        }

        public string say
        {
            get { return title + "\n" + po.obj; }
        }

        private void move(int value)
        {
            // When limit reports true, the cursor stays put and nothing is spoken.
            if (po.limit(value))
            {
                return;
            }
            po.move(value);
            GameScripts.SpeakText(po.obj);
        }

        private void jump(int value)
        {
            po.jump(value);
            GameScripts.SpeakText(po.obj);
        }

        /// <summary>
        /// The method is async void, so on Enter control returns to Form1 at the first await while
        /// the command is still running.
        /// </summary>
        public async void action(Keys k)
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
                    jump(po.length);
                    break;
                case Keys.Space:
                    GameScripts.SpeakText(say);
                    break;
                case Keys.Escape:
                    GameScripts.SaveState.scene_temp = scene;
                    break;
                case Keys.Return:
                    // 先回到下层界面，命令自己切换的界面不会被覆盖
                    GameScripts.SaveState.scene_temp = scene;
                    if (commands != null && po.l >= 0 && po.l < commands.Length)
                    {
                        await GameScripts.action(new[] { commands[po.l] }, "$");
                    }
                    break;
            }
        }
    }
}
