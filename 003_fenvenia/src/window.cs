/*
 * Shows small modal WinForms prompts and turns the user's answer into a value. Each public prompt
 * builds one body control, such as a text box, list, number box or a panel of two boxes, and
 * passes it to the generic dialog together with a reader delegate and the value to return on
 * cancel. dialog adds the OK and Cancel buttons, shows the form and calls the reader only when the
 * result is OK. The multi-line editor and the key catcher also hook key events that set
 * DialogResult themselves. replace stores its outcome in shared fields of total as well as
 * returning a flag.
 */
using System;
using System.Drawing;
using System.Media;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EditorTools
{
    /// <summary>
    /// 模态对话框：键盘操作，Enter确定，Esc取消；取消或关闭时返回取消值
    /// </summary>
    public static class window
    {
        /// <summary>
        /// 输入框。mode：小于-1（默认）全选，-1光标在末尾，0及以上光标在该位置；取消返回原文本
        /// </summary>
        public static string write(string text, string title, int mode = -2)
        {
            var box = new TextBox { Name = "text", Text = text };
            // The default mode of -2 lands here, so the first key typed replaces the whole old
            // text.
            if (mode < -1)
            {
                box.SelectAll();
            }
            else
            {
                // The caret is clamped to the text: for "abc", mode -1 and mode 10 both put it at
                // 3, and mode 1 puts it between "a" and "b".
                box.Select(mode == -1 ? box.TextLength : Math.Min(mode, box.TextLength), 0);
            }
            // Cancel gives back the original text, so a cancelled edit looks the same as an
            // unchanged one.
            return dialog(title, box, () => box.Text, text);
        }

        /// <summary>
        /// 多行编辑，每行一项；取消返回原数组
        /// </summary>
        public static string[] writes(string[] text, string title, simple keys = null)
        {
            // A null array is joined as empty. Because edit returns null only on cancel, a null
            // result hands back the caller's own array. Confirming an empty array yields {""}, one
            // empty item, since "".Split('\n') is never empty.
            var result = edit(string.Join("\n", text ?? new string[0]), title, keys);
            return result == null ? text : result.Split('\n');
        }

        /// <summary>
        /// 多行编辑；取消返回原文本
        /// </summary>
        public static string writes(string text, string title, simple keys = null)
        {
            return edit(text, title, keys) ?? text;
        }

        /// <summary>
        /// 多行编辑框：Enter换行，Tab输入制表符，Ctrl+Enter确定；keys中绑定了行为的按键执行该行为（如F2预制）。取消返回null
        /// </summary>
        private static string edit(string text, string title, simple keys)
        {
            var box = new TextBox { Name = "text", Multiline = true, AcceptsReturn = true, AcceptsTab = true, WordWrap = false, ScrollBars = ScrollBars.Both, Height = 320 };
            // CRLF is first folded to "\n" so that it does not become "\r\r\n". Every break is
            // then written as CRLF, which a multiline TextBox needs to show line breaks.
            box.Text = (text ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n");
            // 光标放在开头，不全选，免得第一次按键替换掉全部内容
            box.Select(0, 0);
            // The reader turns CRLF back into "\n", so writes can split on '\n' without stray
            // '\r'. The cancel value of null is what lets both writes overloads detect a cancel.
            return dialog(title, box, () => box.Text.Replace("\r\n", "\n"), null, keyDown: (s, e) =>
            {
                // Ctrl+Enter is tested before the binding, so an action bound to that combination
                // in keys is looked up but never run.
                Action waying = keys?.find(e.KeyData).waying;
                if (e.KeyData == (Keys.Control | Keys.Return))
                {
                    ((Form)s).DialogResult = DialogResult.OK;
                }
                else if (waying != null)
                {
                    waying();
                }
                else
                {
                    // Unbound keys are left unhandled, so Enter and Tab still reach the box as a
                    // newline and a tab.
                    return;
                }
                // With KeyPreview the form sees the key first; marking it handled and suppressed
                // keeps the box from also typing it.
                e.Handled = e.SuppressKeyPress = true;
            });
        }

        /// <summary>
        /// 是否选择；取消返回value
        /// </summary>
        public static bool combo(string title, bool value = false)
        {
            // Yes/no reuses the list prompt. A cancel returns value as "是" or "否", which compares
            // back to the same bool.
            return combo("是|否", value ? "是" : "否", "|", title) == "是";
        }

        /// <summary>
        /// 从以symbol分隔的items中选择一项；取消返回value
        /// </summary>
        public static string combo(string items, string value, string symbol = "|", string title = "请选择")
        {
            var list = new ListBox { Name = "list", Height = 160 };
            list.Items.AddRange(StringUtil.wbh(items, symbol));
            list.SelectedItem = value;
            // A value missing from the items leaves SelectedIndex at -1, so the first item is
            // preselected; an empty list stays unselected.
            if (list.SelectedIndex < 0 && list.Items.Count > 0)
            {
                list.SelectedIndex = 0;
            }
            // The fallback to value covers OK pressed on an empty list.
            return dialog(title, list, () => (string)list.SelectedItem ?? value, value);
        }

        /// <summary>
        /// 选择数字，range为（最小、最大、当前）；取消返回当前值
        /// </summary>
        public static double ncombo(number range, string title)
        {
            var box = new NumericUpDown { Name = "number", Minimum = (decimal)range.n1, Maximum = (decimal)range.n2 };
            // Assigning a Value outside Minimum..Maximum throws, so the current value is clamped
            // first: with min 0, max 10 and current 15 the box starts at 10. A cancel still
            // returns the unclamped 15.
            box.Value = Math.Max(box.Minimum, Math.Min(box.Maximum, (decimal)range.n3));
            return dialog(title, box, () => (double)box.Value, range.n3);
        }

        /// <summary>
        /// 按下一个键（可带修饰键）；Esc取消，返回none
        /// </summary>
        public static Keys key(string title, Keys none)
        {
            // The title doubles as the prompt text inside the read-only box.
            var box = new TextBox { Name = "key", ReadOnly = true, Text = title };
            Keys result = none;
            // Marking every key as input lets arrows, Tab and Enter reach KeyDown instead of
            // moving focus or pressing the OK button.
            box.PreviewKeyDown += (s, e) => e.IsInputKey = true;
            box.KeyDown += (s, e) =>
            {
                e.Handled = e.SuppressKeyPress = true;
                // A modifier alone is ignored, so holding Ctrl and then pressing S records Ctrl+S
                // as one combination; Keys.Menu is Alt.
                if (e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.ControlKey || e.KeyCode == Keys.Menu)
                {
                    return;
                }
                result = e.KeyData;
                // Escape maps to Cancel, so dialog returns none rather than result; closing the
                // window does the same.
                box.FindForm().DialogResult = e.KeyData == Keys.Escape ? DialogResult.Cancel : DialogResult.OK;
            };
            return dialog(title, box, () => result, none);
        }

        /// <summary>
        /// 打开文件，取消返回null
        /// </summary>
        public static string open()
        {
            using (var dialog = new OpenFileDialog())
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
            }
        }

        /// <summary>
        /// 保存文件，取消返回null
        /// </summary>
        public static string save()
        {
            using (var dialog = new SaveFileDialog())
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
            }
        }

        public static void show(string text, string title)
        {
            message(text, title);
        }

        public static void warn(string text, string title)
        {
            // The sound starts before message, which blocks until the dialog closes.
            SystemSounds.Exclamation.Play();
            message(text, title);
        }

        public static void error(string text, string title)
        {
            SystemSounds.Hand.Play();
            message(text, title);
        }

        /// <summary>
        /// 查找替换：设置total.find（查找内容）与total.replacePattern、total.replacement（供Regex.Replace用的式子与替换文本）。
        /// regex为false时按原文查找替换（转义）。取消或查找内容为空时replacePattern为永不匹配的式子，随后的替换不改动内容
        /// </summary>
        public static bool replace(string text, bool regex)
        {
            var find = new TextBox { Name = "find", AccessibleName = "查找", Dock = DockStyle.Fill, Text = StringUtil.no_default(text, total.find) };
            var with = new TextBox { Name = "replace", AccessibleName = "替换为", Dock = DockStyle.Fill };
            // Its Height of 60 is what sets the dialog's height for the two boxes, since dialog
            // sizes the form from body.Height.
            var body = new TableLayoutPanel { ColumnCount = 1, Height = 60 };
            body.Controls.Add(find);
            body.Controls.Add(with);
            // The reader runs only on OK and then writes all three total fields. It still returns
            // false when the find box is empty.
            var ok = dialog("查找替换", body, () =>
            {
                total.find = find.Text;
                total.replacePattern = regex ? find.Text : Regex.Escape(find.Text);
                // In the literal case "$" is doubled because Regex.Replace treats it as a
                // substitution: "a$1" becomes "a$$1" and inserts the text "a$1".
                total.replacement = regex ? with.Text : with.Text.Replace("$", "$$");
                return find.Text != "";
            }, false);
            // This branch is reached both on cancel and on OK with an empty find box; in the
            // second case it overwrites the fields the reader just set.
            if (!ok)
            {
                // An empty negative lookahead fails at every position, so a later Regex.Replace
                // returns its input unchanged.
                total.replacePattern = "(?!)";
                total.replacement = "";
            }
            return ok;
        }

        /// <summary>
        /// 显示text，确定（是）执行yes，取消（否）执行no
        /// </summary>
        public static void rule(string text, string title, Func<Task> yes, Func<Task> no)
        {
            (message(text, title, "是", "否") ? yes : no)();
        }

        /// <summary>
        /// 只读文本的对话框，确定返回true
        /// </summary>
        private static bool message(string text, string title, string yes = "确定", string no = "取消")
        {
            var box = new TextBox { Name = "text", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Height = 120 };
            box.Text = (text ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n");
            // Every message dialog reads true on OK and false otherwise, with yes and no used only
            // as button labels.
            return dialog(title, box, () => true, false, yes, no);
        }

        /// <summary>
        /// 构建并显示对话框：body在上（取得焦点），确定、取消按钮在下；确定时返回read()，否则返回cancel。
        /// keyDown给出时作为窗体的按键预览
        /// </summary>
        private static T dialog<T>(string title, Control body, Func<T> read, T cancel, string yes = "确定", string no = "取消", KeyEventHandler keyDown = null)
        {
            using (var form = new Form())
            {
                var ok = new Button { Name = "ok", Text = yes, DialogResult = DialogResult.OK, TabIndex = 0 };
                var close = new Button { Name = "cancel", Text = no, DialogResult = DialogResult.Cancel, TabIndex = 1 };
                // RightToLeft flow puts the first-added close button at the far right, with OK to
                // its left.
                var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = ok.Height + 8 };
                bar.Controls.Add(close);
                bar.Controls.Add(ok);
                body.Dock = DockStyle.Fill;
                // An existing name is kept, as with replace's boxes, which name themselves "查找"
                // and "替换为".
                body.AccessibleName = body.AccessibleName ?? title;
                form.Text = title;
                form.Name = "window";
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = form.MaximizeBox = form.ShowInTaskbar = false;
                // The width is fixed at 480. The height is the body's preset Height plus the bar,
                // so each caller's Height decides the dialog size before Dock.Fill takes over.
                form.ClientSize = new Size(480, body.Height + bar.Height);
                form.Controls.Add(body);
                // Docking is laid out from the last-added control, so the bar claims the bottom
                // first and body fills what is left; with the order reversed, body would cover the
                // whole form.
                form.Controls.Add(bar);
                form.AcceptButton = ok;
                form.CancelButton = close;
                // TableLayoutPanel derives from Panel, so replace's dialog opens with the find box
                // focused.
                form.ActiveControl = body is Panel ? body.Controls[0] : body;
                if (keyDown != null)
                {
                    form.KeyPreview = true;
                    form.KeyDown += keyDown;
                }
                // read runs before the using block disposes the form, so it can still read the
                // controls' values.
                return form.ShowDialog() == DialogResult.OK ? read() : cancel;
            }
        }
    }
}
