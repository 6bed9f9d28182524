/*
 * Drives a keyboard-operated list editor over items of type t, announcing each item through speech
 * and short sounds. The table in Cursor holds the list being browsed, and action maps key
 * combinations onto navigation, selection, clipboard, folder, rename, hotkey, import/export and
 * save operations. Most edits end with move(0) or move(1), so the item now under the cursor is
 * spoken again. Entering a folder pushes the parent panel onto folders and swaps Cursor.panel, and
 * Backspace pops it back. Copy and cut fill clipboards with storage.copy results, and paste copies
 * those once more.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using EditorTools;

namespace 流光游戏编辑器
{
    public class programs<t> where t : every<t>, new()
    {

        /// <summary>
        /// When true, Ctrl+M edits an item's name instead of its label, and Shift+M does nothing.
        /// </summary>
        public bool rename = false;
        /// <summary>
        /// Replaced on every copy or cut, and kept in top-to-bottom panel order.
        /// </summary>
        public List<t> clipboards = new List<t>();
        /// <summary>
        /// A stack of (Cursor.l, parent panel) pairs, pushed when Enter opens a folder. The last
        /// entry belongs to the innermost open folder.
        /// </summary>
        public List<Tuple<int, List<t>>> folders = new List<Tuple<int, List<t>>>();
        /// <summary>
        /// Its panel is reassigned whenever a folder is entered or left, so the other methods act
        /// on whichever list is open.
        /// </summary>
        public table<t> Cursor = new table<t>();

        /// <summary>
        /// Selected items are deselected before the save dialog opens, so the selection is lost
        /// even if the dialog is cancelled. When nothing is selected, an empty list is written.
        /// </summary>
        public void export(List<t> panel)
        {
            List<t> panels = new List<t>();
            foreach (var item in panel)
            {
                if (item.sel)
                {
                    panels.Add(item);
                    item.setSel(false);
                }
            }


            // A null or empty path is treated as cancellation and only produces a warning.
            string path = window.save();
            if (!String.IsNullOrEmpty(path))
            {
                storage.save(path, panels, "");
                window.show("导出成功", "提示");
            }
            else
            {
                window.warn("目标路径错误", "警告");
            }
        }
        /// <summary>
        /// The file's items are appended to the end of the panel and the cursor is not moved. Only
        /// a null path counts as failure here, unlike export, which also rejects an empty path.
        /// </summary>
        public void inport(List<t> panel)
        {
            List<t> panels = new List<t>();
            string path = window.open();
            if (path != null)
            {
                panels = storage.read<List<t>>(path, "");
                panel.AddRange(panels);
                window.show("导入完成", "提示");
            }
            else
            {
                window.warn("目标路径错误", "警告");
            }
        }
        public void setBrief() {

            // The brief is edited in a text dialog titled with the item's label. Nothing happens
            // when no item is current.
            if (Cursor.obj != null) { Cursor.obj.brief = window.write(Cursor.obj.brief, Cursor.obj.label + "编辑", -1); }
        }
        /// <summary>
        /// Copies the selected items, or the current item when none is selected, into clipboards,
        /// and with shear set also removes them from the panel. The copy sound plays in both cases.
        /// </summary>
        public void copy(bool shear = false)
        {
            bool clear = false;
            List<t> copy = new List<t>();
            // The panel is walked from the end so that RemoveAt during a cut does not shift
            // indices still to be visited. For example, with items 1 and 3 selected, 3 is taken
            // and removed first, then 1.
            for (int i = Cursor.panel.Count - 1; i >= 0; i--)
            {
                var item = Cursor.panel[i];

                if (item.sel)
                {
                    item.sel = false;
                    copy.Add(storage.copy(item));
                    if (shear)
                    {
                        Cursor.panel.RemoveAt(i);
                        clear = true;
                    }

                }
            }
            // This fallback runs only when nothing was selected. With no current item either, the
            // method returns and the old clipboard stays.
            if (copy.Count == 0)
            {
                if (Cursor.obj == null) { return; }
                copy.Add(storage.copy(Cursor.obj));
                if (shear)
                {
                    remove();
                    // remove() already ends with move(0), so clear is reset to keep the item from
                    // being announced twice.
                    clear = false;
                }
            }
            // The backward walk collected items bottom-first, for example [c3, c1], so reversing
            // restores [c1, c3].
            copy.Reverse();
            clipboards = copy;
            GameScripts.PlaySound("copy.ogg", 0, 0, false);
            if (clear)
            {
                // After selected items are cut, the item now at the cursor is announced.
                move(0);
            }
        }
        public void paste()
        {
            if (clipboards.Count == 0) { return; }
            // Each paste inserts new copies, so pasting twice gives independent items.
            Cursor.panel.InsertRange(Cursor.l + 1, clipboards.Select(o => storage.copy(o)));
            // The copies go in at Cursor.l + 1, and move(1) then announces the next position.
            move(1);
        }
        /// <summary>
        /// Returns false without moving when Cursor.limit(value) rejects the step; the boundary
        /// sound plays only if Cursor.count is nonzero. Otherwise it moves and, when bf is set,
        /// speaks the label (or the name when label is false), a marker when the item is selected,
        /// and any newLabel text, then plays a sound.
        /// </summary>
        public virtual bool move(int value, bool bf = true, bool label = true, string voice = "", Func<t, string> newLabel = null)
        {
            if (Cursor.panel.Count == 0)
            {
                // An empty panel clears obj first, so no stale item from another list remains
                // current.
                Cursor.obj = default;
            }
            if (Cursor.limit(value))
            {
                if (Cursor.count != 0)
                {
                    GameScripts.bf_play("br.dat");
                }
                return false;
            }
            Cursor.move(value);

            if (bf)
            {
                string extra = "";
                if (newLabel != null)
                {
                    extra = newLabel(Cursor.obj);
                }
                string text = Cursor.obj.label;
                if (!label)
                {
                    text = Cursor.obj.name;
                }
                GameScripts.SpeakText(text + total.getSel(Cursor.obj.sel, " （已选中）", "") + extra);
                // With no voice given the generic cue plays. With a voice, a non-folder item plays
                // its own browse sound, while folders fall back to the generic cue.
                if (String.IsNullOrEmpty(voice))
                {
                    GameScripts.bf_play("co.dat");
                }
                else if (Cursor.obj.folder == null)
                {
                    GameScripts.PlaySound(Cursor.obj.get_browse(voice), 0, 0, false);
                }
                else
                {
                    GameScripts.bf_play("co.dat");
                }
            }
            return true;
        }
        /// <summary>
        /// Marks the current item, lets Cursor.move mark each item it passes through the callback,
        /// then announces the result with move(0). Both guards make an empty panel or missing
        /// current item a no-op.
        /// </summary>
        public void setSel(int value)
        {
            if (Cursor.panel.Count == 0) { return; }
            if (Cursor.obj == null) { return; }
            Cursor.obj.sel = true;
            Cursor.move(value, (o) =>
            o.sel = true);


            move(0);
        }
        /// <summary>
        /// async void: the caller resumes at the await, after Cursor.jump has run but before the 90
        /// ms delay and the announcement. The Backspace case relies on this when it pops folders
        /// right after calling jump.
        /// </summary>
        public async void jump(int value) { Cursor.jump(value); await Task.Delay(90); move(0); }
        /// <summary>
        /// If any item is selected, every selected item is removed from the end backwards, and the
        /// current item is kept. Only when none is selected is the current one removed through
        /// Cursor.remove. The panel is announced again in both cases.
        /// </summary>
        public void remove()
        {
            if (Cursor.panel.Count == 0) { return; }

            int count = 0;
            foreach (var item in Cursor.panel)
            {
                if (item.sel)
                { count++; }
            }
            if (count != 0)
            {
                for (int i = Cursor.panel.Count - 1; i >= 0; i--)
                {
                    if (Cursor.panel[i].sel)
                    { Cursor.panel.RemoveAt(i); }
                }
            }
            else
            {
                Cursor.remove();
            }
            move(0);
        }
        /// <summary>
        /// The move after the swap uses the same step, so the announcement follows the item that
        /// was moved.
        /// </summary>
        public void swap(int value) { GameScripts.PlaySound("swap.ogg", 0, 0, false);Cursor.swap(value); move(value); }

        /// <summary>
        /// ref lets a caller's null field be replaced by a new dictkey before editing, so the edits
        /// persist in the caller's storage. windowKeyGame below follows the same pattern.
        /// </summary>
        public void setKeyGame(ref dictkey dk)
        {
            if (dk == null)
            {
                dk = new dictkey();
            }
            setKey(dk);
        }
        /// <summary>
        /// Without an argument, the current item's dictkey is used and created if missing. A dialog
        /// then asks for a key; Keys.None means it was cancelled. Otherwise that key's text in
        /// dk.kv is edited in a dialog titled with the key's name.
        /// </summary>
        public void setKey(dictkey dk = null)
        {
            if (dk == null)
            {
                if (Cursor.obj == null) { return; }
                if (Cursor.obj.dk == null) { Cursor.obj.dk = new dictkey(); }
                dk = Cursor.obj.dk;
            }
            var keys = window.key("请按下要修改的键", Keys.None);
            if (keys != Keys.None)
            {
                dk.kv[keys] = GameScripts.writes(dk.kv[keys], $"{StringUtil.key_toString(keys)}指令编辑");
            }
        }
        public void windowKeyGame(string label, ref dictkey dk)
        {
            if (dk == null)
            {
                dk = new dictkey();
            }
            window_key(label, dk);
        }
        /// <summary>
        /// Unlike setKey, this does not create a missing dictkey, so the list dialog opens only
        /// when one exists. The dialog is modal, and its key handling is taken from program_key.
        /// </summary>
        public void window_key(string label = null, dictkey dk = null)
        {
            if (dk == null)
            {
                if (Cursor.obj == null) { return; }
                dk = Cursor.obj.dk;
            }
            if (label == null)
            {
                label = Cursor.obj.label;
            }
            if (dk != null)
            {
                temp_Form temp_form = new temp_Form();
                temp_form.title = label + "快捷键列表";
                program_key hotkeys = new program_key(dk, temp_form);
                temp_form.keyaction = hotkeys.action;
                temp_form.ShowDialog();

            }
        }
        /// <summary>
        /// async void, so the cases that await return control to the caller before their move(1)
        /// runs. Key values with modifiers are matched exactly, so Shift+Up reaches a different
        /// case than Up.
        /// </summary>
        public virtual async void action(Keys keyData, Action enter = null, Func<t> newObj = null)
        {
            switch (keyData)
            {
                case Keys.Back:
                    // Backspace goes back to the parent panel and jumps to the position where the
                    // folder was entered, and pops that entry so the next Backspace climbs further.
                    if (folders.Count != 0)
                    {
                        GameScripts.bf_play("mo.dat");
                        Cursor.panel = folders[folders.Count - 1].Item2;
                        jump(folders[folders.Count - 1].Item1);
                        folders.RemoveAt(folders.Count - 1);
                    }
                    break;
                case Keys.Enter:
                    if (Cursor.obj == null) { break; }
                    if (Cursor.obj.folder != null)
                    {
                        GameScripts.bf_play("mo.dat");
                        // The current position and panel are stored before the swap so that
                        // Backspace can restore both.
                        folders.Add(new Tuple<int, List<t>>(Cursor.l, Cursor.panel));
                        Cursor.panel = Cursor.obj.folder;
                        jump(0);
                    }
                    else
                    {
                        if (Cursor.obj == null) { break; }
                        enter?.Invoke();
                    }
                    break;
                case Keys.F | Keys.Control:
                    string find = window.write(total.find, "查找", -1);
                    // The search text is remembered in total.find and offered again by the next
                    // Ctrl+F.
                    total.find = find;
                    // Each item is matched on its label, or on its name when the label is empty.
                    jump(Cursor.find((o) => string.IsNullOrEmpty(o.label) ? StringUtil.finding(o.name, find) : StringUtil.finding(o.label, find)));

                    break;
                #region 重命名
                case Keys.M | Keys.Control:
                    if (Cursor.panel.Count == 0) { break; }
                    // Only the panel's item count is checked here, not Cursor.obj. Renaming a
                    // folder copies the new label into its name, so the two stay equal.
                    if (Cursor.obj.folder == null)
                    {
                        if (!rename)
                        {
                            Cursor.obj.label = window.write(Cursor.obj.label, "请输入此项目的新标签", -1);
                        }
                        else
                        {
                            Cursor.obj.name = window.write(Cursor.obj.name, "请输入此项目的新标签", -1);

                        }
                    }
                    else
                    {
                        Cursor.obj.label = window.write(Cursor.obj.label, "请输入此文件夹的新标签", -1);
                        Cursor.obj.name = Cursor.obj.label;
                    }
                    break;
                case Keys.M | Keys.Shift | Keys.Control:
                    if (Cursor.obj == null) { break; }
                    // One edit is written to both label and name, starting from the name when the
                    // label is empty.
                    string lab = Cursor.obj.label;
                    if (String.IsNullOrEmpty(lab)) { lab = Cursor.obj.name; }
                    lab = window.write(lab, lab + "名称标签编辑", -1);
                    Cursor.obj.label = lab;
                    Cursor.obj.name = lab;
                    break;
                #endregion
                case Keys.N | Keys.Control:
                    if (newObj != null)
                    {
                        Cursor.insert(newObj());
                        // The short delay comes before move(1), which announces the next position
                        // after the insertion.
                        await Task.Delay(50);
                        move(1);
                    }
                    break;
                #region 分类与命名
                case Keys.M | Keys.Shift:
                    if (!rename)
                    {
                        // Shift+M renames only items that are not folders, and only while rename
                        // is false.
                        if (Cursor.obj == null || Cursor.obj.folder != null) { break; }
                        Cursor.obj.name = window.write(Cursor.obj.name, $@"请输入{Cursor.obj.label}的新名称", -1);

                    }
                    break;
                case Keys.N | Keys.Shift | Keys.Control:
                    t new_list = new t();
                    // Giving the new item a folder list is what makes Enter open it, and its label
                    // doubles as its name.
                    new_list.folder = new List<t>();
                    new_list.label = window.write("", "新建文件夹", -1);
                    new_list.name = new_list.label;
                    Cursor.insert(new_list);
                    await Task.Delay(50);
                    move(1);
                    break;
                #endregion
                case Keys.Delete:
                    if (Cursor.obj == null) { break; }
                    remove();
                    GameScripts.PlaySound("delete.ogg", 0, 0, false);
                    break;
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
                    jump(Cursor.panel.Count);
                    break;
                case Keys.Prior:
                    move(-10);
                    break;
                case Keys.Next:
                    move(10);
                    break;
                #region 勾选
                case Keys.Up | Keys.Shift:
                    setSel(-1);
                    break;
                case Keys.Down | Keys.Shift:
                    setSel(1);
                    break;
                case Keys.Home | Keys.Shift:
                    setSel(-Cursor.l);
                    break;
                case Keys.End | Keys.Shift:
                    setSel(Cursor.length);
                    break;
                case Keys.Prior | Keys.Alt:
                    setSel(-10);
                    break;
                case Keys.Next | Keys.Alt:
                    setSel(10);
                    break;
                case Keys.A | Keys.Control:
                    Cursor.control_a((o) => o.sel = true);
                    GameScripts.SpeakText("全选");
                    break;
                case Keys.A | Keys.Shift | Keys.Control:
                    foreach (var item in Cursor.panel)
                    {
                        total.setSel(ref item.sel);
                    }
                    GameScripts.SpeakText("反转选择");
                    break;
                case Keys.A | Keys.Shift:
                    Cursor.control_a((o) => o.sel = false);
                    GameScripts.SpeakText("取消全选");
                    break;
                #endregion
                #region 交换
                case Keys.Prior | Keys.Shift:
                    swap(-1);
                    break;
                case Keys.Next | Keys.Shift:
                    swap(1);
                    break;
                #endregion
                #region 勾选
                case Keys.Space:
                    if (Cursor.obj == null) { break; }
                    Cursor.obj.switchSel();
                    break;
                #endregion
                #region 复制与粘贴
                case Keys.C | Keys.Control:
                    copy();
                    break;
                case Keys.X | Keys.Control:
                    copy(true);
                    break;
                #endregion
                case Keys.I | Keys.Control:
                    export(Cursor.panel);
                    break;
                case Keys.O | Keys.Control:
                    inport(Cursor.panel);
                    break;
                case Keys.S | Keys.Control:
                    // Saving is skipped entirely while GameScripts.gms is set. Otherwise save_data
                    // is called with 0 and success is spoken.
                    if (GameScripts.gms != null) { break; }
                    GameScripts.bf_play("s.dat");
                    GameScripts.save_data(0);
                    GameScripts.SpeakText("保存成功");
                    break;
                case Keys.V | Keys.Control:
                    paste();
                    break;
            }
        }
    }
}
