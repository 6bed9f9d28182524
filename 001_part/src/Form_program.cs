/*
 * Hosts the editor windows. `Form_program` keeps an ordered list of (name, key handler) pairs for
 * the map, plot, panel, role, skill and switch editors. Tab steps forward and Shift+Tab steps back
 * through the list, wrapping around and speaking the new editor's name; every other key goes to
 * the current editor's handler. `temp_Form` forwards keys to a delegate supplied by the caller and
 * speaks its title once shown. `Form_advance` lets the user pick a command template and leaves it
 * in `result` when Enter is pressed. `Form_func` and `Form_fight_write` add nothing to Form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    /// <summary>
    /// 编辑器窗口：Tab 和 Shift+Tab 切换编辑器，其余按键交给当前编辑器
    /// </summary>
    public class Form_program : Form
    {
        /// <summary>
        /// List order is the Tab order. The string in each tuple is both the spoken name and the
        /// value used to recognise the switch editor.
        /// </summary>
        public List<Tuple<string, Action<Keys>>> editors;
        /// <summary>
        /// Index into editors; it starts at 0, the map editor.
        /// </summary>
        public int current;
        /// <summary>
        /// 开关编辑器第一次切到它时才建：它的构造会读出当前开关
        /// </summary>
        private program_switch switchs;

        public Form_program()
        {
            Text = "编辑器";
            ClientSize = new Size(800, 450);
            program_map map = new program_map();
            program_plot plot = new program_plot();
            program_panel panel = new program_panel();
            program_role role = new program_role();
            program_skill skill = new program_skill();
            // The other lambdas capture local editor objects, but the switch lambda reads the
            // field `switchs` at call time, so it sees the instance created later in
            // `ProcessCmdKey`.
            editors = new List<Tuple<string, Action<Keys>>>
            {
                Tuple.Create<string, Action<Keys>>("地图", k => map.action(k)),
                Tuple.Create<string, Action<Keys>>("剧情", k => plot.action(k)),
                Tuple.Create<string, Action<Keys>>("面板", k => panel.action(k)),
                Tuple.Create<string, Action<Keys>>("角色", k => role.action(k)),
                Tuple.Create<string, Action<Keys>>("技能", k => skill.action(k)),
                Tuple.Create<string, Action<Keys>>("开关", k => switchs.action(k)),
            };
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // The match is exact, so Ctrl+Tab and other modifier combinations fall to default and
            // go to the editor.
            switch (keyData)
            {
                case Keys.Tab:
                case Keys.Tab | Keys.Shift:
                    // Adding Count-1 modulo Count steps back by one without going negative. With 6
                    // editors and current 0, Shift+Tab gives (0+5)%6 = 5, the switch editor.
                    int step = keyData == Keys.Tab ? 1 : editors.Count - 1;
                    current = (current + step) % editors.Count;
                    GameScripts.SpeakText(editors[current].Item1);
                    // `current` only reaches the switch entry through this branch, so `switchs`
                    // exists before its lambda is first called.
                    if (editors[current].Item1 == "开关" && switchs == null) switchs = new program_switch();
                    break;
                default:
                    editors[current].Item2(keyData);
                    break;
            }
            // Every key is swallowed, including Tab, so focus never moves between controls.
            return true;
        }
    }

    /// <summary>
    /// 功能窗口
    /// </summary>
    public class Form_func : Form
    {
    }

    /// <summary>
    /// 对战信息窗口
    /// </summary>
    public class Form_fight_write : Form
    {
    }

    /// <summary>
    /// 快捷键列表窗口：按键交给 keyaction
    /// </summary>
    public class temp_Form : Form
    {
        /// <summary>
        /// Becomes both the window text and the spoken title at Shown time, so it must be set
        /// before the form is shown.
        /// </summary>
        public string title = "";
        public Action<Keys> keyaction;

        public temp_Form()
        {
            Shown += (s, e) => { Text = title; GameScripts.SpeakText(title); };
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // With no keyaction, keys are swallowed without any effect.
            keyaction?.Invoke(keyData);
            return true;
        }
    }

    /// <summary>
    /// 预制指令窗口（F2）：选中的指令模板放在 result 中
    /// </summary>
    public class Form_advance : Form
    {
        public string result = "";
        private ListBox list = new ListBox { Dock = DockStyle.Fill, Name = "list" };

        public Form_advance()
        {
            // Splitting on '|' gives 24 templates. The tab padding inside each entry is kept and
            // ends up in `result`.
            list.Items.AddRange("tts\t|show\t\t|bf\t|bgm\t|bjy\t|btq\t|plot\t|panel\t|pop\t\t\t|map\t\t\t|var\t\t|if\t\t\t|way\t|clock\t\t\t|fr\t|prop\t|armed\t|skill\t|hero\t|friend\t|save|load|sleep\t|scene\t".Split('|'));
            list.SelectedIndex = 0;
            Controls.Add(list);
            list.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    // `result` stays "" when the form closes by Escape or any other way, so
                    // callers can tell a cancel from a pick.
                    result = (string)list.SelectedItem;
                    Close();
                }
                else if (e.KeyCode == Keys.Escape)
                {
                    Close();
                }
            };
        }
    }
}
