/*
 * Editor screen for the game's panel list. The base programs<panel> handles the shared list keys,
 * and this class supplies the edit and create callbacks plus panel-specific shortcuts. The
 * constructor binds the cursor to GameScripts.Game.panels. The shortcuts that edit a panel check
 * Cursor.obj first and do nothing when no panel is selected.
 */
using EditorTools;
using System;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    public class program_panel : programs<panel>
    {
        public program_panel()
        {
            Cursor.panel = GameScripts.Game.panels;
            Cursor.move(0);
        }

        /// <summary>
        /// Always passes false for label, whatever the caller asks.
        /// </summary>
        public override bool move(int value, bool bf = true, bool label = true, string voice = "", Func<panel, string> newLabel = null)
        {
            return base.move(value, bf, false, voice, newLabel);
        }

        /// <summary>
        /// rename is set before the base handler runs. The switch below runs after base.action for
        /// every key, so it adds behaviour on top of the base handling.
        /// </summary>
        public override void action(Keys keyData, Action enter = null, Func<panel> newObj = null)
        {
            rename = true;
            // Edit callback: the selected panel's raw data is rewritten, and birth rebuilds its
            // items from it.
            base.action(keyData, delegate
            {
                Cursor.obj.data = window.writes(Cursor.obj.data, Cursor.obj.name + "原始数据", GameScripts.plans);
                Cursor.obj.birth();
            }, () =>
            {
                panel newPanel = new panel("");
                newPanel.name = window.write(string.Format("面板{0}", GameScripts.Game.panels.Count + 1), "请输入此面板的名称");
                newPanel.load = window.combo("请选择是否播放加载音效而非播放落点处音效", true);
                if (newPanel.load)
                {
                    newPanel.loadVoice = window.write(newPanel.loadVoice, "请输入加载音效");
                }
                else
                {
                    newPanel.loadVoice = "";
                }
                newPanel.waying = window.writes(new string[] { "" }, "面板命令", GameScripts.plans);
                newPanel.data = window.writes("", "面板初始化", GameScripts.plans);
                newPanel.birth();
                return newPanel;
            });
            switch (keyData)
            {
                // Plain K and Shift+K work on the selected panel's keys. The Control variants pass
                // GameScripts.Game.panelKey by ref, so the chosen map is written back to that
                // game-wide field.
                case Keys.K:
                    setKey(null);
                    break;
                case Keys.K | Keys.Shift:
                    window_key(null, null);
                    break;
                case Keys.K | Keys.Control:
                    setKeyGame(ref GameScripts.Game.panelKey);
                    break;
                case Keys.K | Keys.Shift | Keys.Control:
                    windowKeyGame("面板", ref GameScripts.Game.panelKey);
                    break;
                // Copies "panel" and the panel's name, joined by a tab, as a command line.
                case Keys.C | Keys.Shift:
                    if (Cursor.obj != null)
                    {
                        total.copy("panel\t" + Cursor.obj.name);
                    }
                    break;
                case Keys.Return | Keys.Control:
                    if (Cursor.obj != null)
                    {
                        Cursor.obj.waying = window.writes(Cursor.obj.waying, "面板命令", GameScripts.plans);
                    }
                    break;
                case Keys.D | Keys.Control:
                    if (Cursor.obj != null)
                    {
                        Cursor.obj.click = window.write(Cursor.obj.click, Cursor.obj.name + "回车默认音效编辑");
                    }
                    break;
                case Keys.E | Keys.Control:
                    if (Cursor.obj != null)
                    {
                        Cursor.obj.escCommands = window.writes(Cursor.obj.escCommands, "esc命令", GameScripts.plans);
                    }
                    break;
                case Keys.J | Keys.Control:
                    if (Cursor.obj != null)
                    {
                        Cursor.obj.loadVoice = window.write(Cursor.obj.loadVoice, Cursor.obj.name + "加载音效编辑");
                    }
                    break;
                case Keys.J | Keys.Shift | Keys.Control:
                    if (Cursor.obj != null)
                    {
                        Cursor.obj.load = window.combo(Cursor.obj.name + "是否播放加载音效", Cursor.obj.load);
                    }
                    break;
                case Keys.L | Keys.Control:
                    if (Cursor.obj != null)
                    {
                        Cursor.obj.tail = window.write(Cursor.obj.tail, Cursor.obj.name + "到底音效编辑");
                    }
                    break;
                case Keys.P | Keys.Control:
                    if (Cursor.obj != null)
                    {
                        Cursor.obj.voice = window.write(Cursor.obj.voice, Cursor.obj.label + "默认音效");
                    }
                    break;
                // Opens the selected panel through GameScripts.panel, the same call panel.enter
                // uses for a target.
                case Keys.Q | Keys.Control:
                    if (Cursor.obj != null)
                    {
                        GameScripts.panel(Cursor.obj.name, 1, false);
                    }
                    break;
                case Keys.T | Keys.Control:
                    if (Cursor.obj != null)
                    {
                        Cursor.obj.title = window.write(Cursor.obj.title, Cursor.obj.name + "标题编辑");
                    }
                    break;
                // birth_key runs after the edit so that the new key text takes effect.
                case Keys.OemSemicolon | Keys.Control:
                    if (Cursor.obj != null)
                    {
                        Cursor.obj.data_key = window.writes(Cursor.obj.data_key, Cursor.obj.name + "快捷键编辑", GameScripts.plans);
                        Cursor.obj.birth_key();
                    }
                    break;
            }
        }
    }
}
