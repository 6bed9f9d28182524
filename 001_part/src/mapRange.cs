/*
 * Defines map regions for the game editor and the keyboard-driven editors that change them. A
 * mapRange holds sound paths, a point set in Range, script lists in funcs and a key-to-script map.
 * It is saved as name=value lines through data and rebuilt from them by birth. At play time,
 * RunEvent and VisitAt hand their work to Range.tf, or pass the call to each folder child when
 * folder is set. programMapRange adds Enter and Ctrl shortcuts to the generic list editor to
 * rewrite the region under its cursor, and program_key lists one region's key bindings inside a
 * modal temp_Form.
 */
using EditorTools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace 流光游戏编辑器
{
    /// <summary>
    /// 地图区域指令类，用于管理游戏地图中的区域事件和触发器
    /// </summary>
    [Serializable]
    public class mapRange : every<mapRange>
    {
        /// <summary>
        /// 进入范围时播放的背景音乐文件路径
        /// </summary>
        public string bgm;

        /// <summary>
        /// 进入范围时播放的背景音文件路径
        /// </summary>
        public string AmbientSound;

        /// <summary>
        /// 在区域内移动时播放的脚步声文件路径
        /// </summary>
        public string foot;

        /// <summary>
        /// 区域事件处理的键位映射，用于将按键绑定到特定的区域脚本函数
        /// </summary>
        public dictkey key = new dictkey();

        /// <summary>
        /// 区域范围定义，包含坐标点集合用于判断角色是否在区域内
        /// </summary>
        public whether Range = new whether();

        /// <summary>
        /// 区域功能函数字典，存储事件和进入等不同类型的触发函数
        /// </summary>
        public dicts<string, string[]> funcs = new dicts<string, string[]>(new string[] { "" });

        /// <summary>
        /// 获取区域配置数据数组
        /// </summary>
        public string[] data
        {
            get
            {
                // Only name, brief, foot, range, event and enter are written, each as key=value
                // with list items joined by #; for example funcs["event"] of {"a","b"} yields
                // "event=a#b". bgm, AmbientSound and key are not part of this array.
                return new string[] { "name=" + name, "brief=" + brief, "foot=" + foot, "range=" + string.Join("#", Range.xyz.Select(obj => obj.xyToString()).ToArray()), "event=" + string.Join("#", funcs["event"]), "enter=" + string.Join("#", funcs["enter"]) };
            }
            set
            {
                // The setter only stores the lines in _data; nothing is parsed until birth() is
                // called with no argument, so callers assign first and then call birth, as the
                // Enter handler below does.
                _data = value;
            }
        }

        /// <summary>
        /// 异步函数 - 玩家位于区域内时执行指定类型的区域脚本，支持多区域递归处理
        /// </summary>
        /// <param name="cl">脚本类型（event 或 enter）</param>
        /// <returns>异步任务</returns>
        internal async Task RunEvent(string cl)
        {
            // A region with folder set acts as a group: each child handles the call and the
            // group's own Range is skipped.
            if (folder != null)
            {
                foreach (var obj in folder) obj.RunEvent(cl);
                return;
            }
            if (Range != null)
            {
                // Range.tf runs on a thread-pool task with the saved place.x and place.y and 0;
                // the callback it receives runs the script lines in funcs[cl] through
                // GameScripts.action with a tab argument, so cl must be a key present in funcs.
                await Task.Run(() =>
                {
                    Range.tf(GameScripts.SaveState.place.x, GameScripts.SaveState.place.y, 0, async () =>
                    {
                        await GameScripts.action(funcs[cl], "\t");
                    });
                });
            }
        }

        /// <summary>
        /// 坐标位于区域内时调用回调函数，支持多区域递归处理
        /// </summary>
        /// <param name="x">X坐标</param>
        /// <param name="y">Y坐标</param>
        /// <param name="waying">回调函数</param>
        internal void VisitAt(int x, int y, Action<mapRange> waying)
        {
            if (folder != null)
            {
                foreach (var obj in folder) obj.VisitAt(x, y, waying);
                return;
            }
            if (Range != null)
            {
                // Uses the same group handling as RunEvent, but runs synchronously with
                // caller-supplied coordinates, and the callback receives this region.
                Range.tf(x, y, 0, async () => { waying(this);});
            }
        }

        /// <summary>
        /// 玩家当前位置位于区域内时调用回调函数
        /// </summary>
        /// <param name="waying">回调函数</param>
        internal void Visit(Action<mapRange> waying)
        {
            // The position comes from SaveState.xOffset and yOffset, not the place coordinates
            // that RunEvent reads.
            VisitAt(GameScripts.SaveState.xOffset, GameScripts.SaveState.yOffset, waying);
        }

        /// <summary>
        /// 显示组合菜单供用户选择触发类型（事件或进入）
        /// </summary>
        /// <returns>触发类型数组，[0]=显示文本，[1]=内部名称</returns>
        public string[] SelectEventKinds()
        {
            string choice = window.combo("触发事件|回车事件", "触发事件");
            // kinds[0] keeps the label exactly as picked; kinds[1] starts from the same text and
            // goes through the two noReplace passes with "event" and "enter", the funcs keys used
            // by RunEvent and birth.
            string[] kinds = { choice, "" };
            choice = StringUtil.noReplace(choice, "触发事件", "event");
            choice = StringUtil.noReplace(choice, "回车事件", "enter");
            kinds[1] = choice;
            return kinds;
        }

        /// <summary>
        /// 向地图添加新的区域
        /// </summary>
        /// <param name="nb">坐标范围列表</param>
        /// <param name="mo">目标地图对象</param>
        public void ADD(List<number> nb, GameMap mo)
        {
            // The suggested label counts existing regions in mo.mr: with two already present it
            // proposes mo.label + "范围3".
            label = window.write($"{mo.label}范围{mo.mr.Count + 1}", "请输入此区域的标签");
            // Range is replaced by a new whether built from the given point list, so any earlier
            // points are dropped.
            Range = new whether(nb, new[] { "" });
        }

        /// <summary>
        /// 设置区域坐标范围，将字符串数组转换为number对象列表
        /// </summary>
        /// <param name="data">包含坐标的字符串数组</param>
        public void setRange(string[] data)
        {
            // Clearing first makes this a replacement rather than an append; an empty array leaves
            // the region with no points.
            Range.xyz.Clear();
            for (int i = 0; i < data.Length; i++)
            {
                var nm = new number();
                // Each string is parsed by xy_toNumber, the counterpart of the xyToString used by
                // getRange and data.
                nm.xy_toNumber(data[i]);
                Range.xyz.Add(nm);
            }
        }

        /// <summary>
        /// 获取区域坐标范围，将number对象列表转换为字符串数组
        /// </summary>
        /// <returns>坐标字符串数组</returns>
        public string[] getRange()
        {
            return Range.xyz.Select(obj => obj.xyToString()).ToArray();
        }

        /// <summary>
        /// 从数据构建对象，解析键值对并设置对应的区域属性
        /// </summary>
        /// <param name="data">区域数据字符串数组，null时使用待定义数据</param>
        public void birth(string[] data = null)
        {
            // With no argument, the lines last stored through the data setter or by an earlier
            // birth are parsed.
            if (data == null) data = _data;
            foreach (var objs in data)
            {
                // kv[0] is the key and kv[1] the value; keys that match no case are ignored, so a
                // bgm= line changes nothing.
                string[] kv = StringUtil.obtain(objs, "=");
                string value = kv[1];
                switch (kv[0])
                {
                    case "name": name = value; break;
                    case "brief": brief = value; break;
                    case "foot": foot = value; break;
                    case "range":
                        setRange(StringUtil.wbh(value, "#", 0));
                        break;
                    case "event":
                        funcs["event"] = StringUtil.wbh(value, "#", 0);
                        break;
                    case "enter":
                        funcs["enter"] = StringUtil.wbh(value, "#", 0);
                        break;
                }
            }
            // Writing the result back puts _data in the form the getter produces, so a later
            // birth() with no argument rebuilds the same state.
            _data = this.data;
        }
    }

    /// <summary>
    /// 地图范围编辑程序类，管理区域列表的编辑和用户交互
    /// </summary>
    public class programMapRange : programs<mapRange>
    {
        /// <summary>
        /// 地图编辑窗口引用，用于快捷键操作后返回
        /// </summary>
        public Form_map_modify EditForm;

        /// <summary>
        /// 处理键盘按键事件并执行相应的地图管理操作
        /// </summary>
        /// <param name="keyData">按下的键位数据</param>
        /// <param name="enter">回车按键回调函数</param>
        /// <param name="newObj">创建新对象函数</param>
        public override void action(Keys keyData, Action enter = null, Func<mapRange> newObj = null)
        {
            // The base editor handles navigation and the common keys first; the Enter callback
            // given to it edits the full key=value text of the current region. Every key then also
            // reaches the switch below.
            base.action(keyData, () =>
            {
                // 回车键编辑当前区域数据
                Cursor.obj.data =  GameScripts.writes(Cursor.obj.data, Cursor.obj.label + "数据编辑");
                Cursor.obj.birth();
            }, newObj);
            switch (keyData)
            {
                case Keys.Escape:
                case Keys.F4 | Keys.Alt:
                    // Clearing InRangeMode hands keyboard focus back to the map editor form, and the spoken
                    // cue tells the user where they are.
                    EditForm.InRangeMode = false;
                    GameScripts.SpeakText("地图编辑");
                    break;
                case Keys.Return | Keys.Control:
                    // Ctrl+Enter: 编辑回车事件
                    if (Cursor.obj == null) break;
                    // Ctrl+Enter and Ctrl+E edit the funcs lists directly, without the data/birth
                    // round trip.
                    Cursor.obj.funcs["enter"] = GameScripts.writes(Cursor.obj.funcs["enter"], Cursor.obj.label + "回车事件编辑");
                    break;
                case Keys.B | Keys.Control:
                    // Ctrl+B: 编辑简介
                    if (Cursor.obj == null) break;
                    Cursor.obj.brief = window.write(Cursor.obj.brief, Cursor.obj.label + "简介编辑");
                    break;
                case Keys.E | Keys.Control:
                    // Ctrl+E: 编辑触发事件
                    if (Cursor.obj == null) break;
                    Cursor.obj.funcs["event"] = GameScripts.writes(Cursor.obj.funcs["event"], Cursor.obj.label + "触发事件编辑");
                    break;
                case Keys.J | Keys.Control:
                    // Ctrl+J: 编辑脚步声
                    if (Cursor.obj == null) break;
                    Cursor.obj.foot = window.write(Cursor.obj.foot, Cursor.obj.label + "脚步声编辑");
                    break;
                case Keys.K | Keys.Control:
                    // Ctrl+K: 编辑键位映射
                    if (Cursor.obj == null) break;
                    // A missing map is created before use; if window.key returns Keys.None, no
                    // entry is edited, otherwise the script stored for that key is offered for
                    // editing and the result is written back.
                    if (Cursor.obj.key == null) Cursor.obj.key = new dictkey();
                    var key = window.key("请按下要修改的键", Keys.None);
                    if (key == Keys.None) break;
                    Cursor.obj.key.kv[key] = GameScripts.writes(Cursor.obj.key.kv[key], StringUtil.key_toString(key) + "指令编辑");
                    break;
                case Keys.K | Keys.Control | Keys.Shift:
                    if (Cursor.obj == null) break;
                    // Ctrl+Shift+K opens a modal list of this region's key bindings; program_key
                    // receives Cursor.obj.key and edits that map.
                    var form = new temp_Form();
                    form.title = Cursor.obj.label + "快捷键列表";
                    var hotkeys = new program_key(Cursor.obj.key, form);
                    // The dialog sends its keystrokes to the hotkey list until Escape closes it.
                    form.keyaction = hotkeys.action;
                    form.ShowDialog();
                    break;
                case Keys.U | Keys.Control:
                    if (Cursor.obj == null) break;
                    // Ctrl+U edits the point list as text: getRange gives one string per point,
                    // and setRange parses the edited lines and replaces every point.
                    Cursor.obj.setRange(GameScripts.writes(Cursor.obj.getRange(), Cursor.obj.label + "范围编辑"));
                    break;
                default: 
                    break;
            }
        }
    }

    /// <summary>
    /// 快捷键管理程序类，处理热键映射和按键绑定功能
    /// </summary>
    public class program_key
    {
        /// <summary>
        /// 控制窗体引用
        /// </summary>
        public Form OwnerForm;
        
        /// <summary>
        /// 键位映射数据字典
        /// </summary>
        public dictkey KeyMap = new dictkey();
        
        /// <summary>
        /// 键位表面对象，管理键位的切换和显示
        /// </summary>
        public tables<Keys> Cursor = new tables<Keys>(Keys.None);

        /// <summary>
        /// 初始化快捷键管理程序实例
        /// </summary>
        /// <param name="dk">键位映射实例</param>
        /// <param name="fm">主控窗体</param>
        public program_key(dictkey dk, Form fm)
        {
            // The cursor walks the key collection of the map, and move(0) places it on its
            // starting entry before the first keystroke.
            this.KeyMap = dk;
            Cursor.panel = dk.kv.keys;
            Cursor.move(0);
            this.OwnerForm = fm;
        }

        /// <summary>
        /// 快捷键切换方法，上移或下移光标指向新的按键
        /// </summary>
        /// <param name="value">要移动的位数（正数下移，负数上移）</param>
        /// <returns>返回是否成功切换</returns>
        public bool MoveCursor(int value)
        {
            // With an empty list the current key is forced to Keys.None, so Enter, Delete and
            // Shift+C have nothing to act on.
            if (Cursor.panel.Count == 0) Cursor.obj = Keys.None;
            // When limit reports that the move cannot be made, br.dat plays if the list is not
            // empty, the cursor stays put and false is returned; otherwise the cursor moves,
            // co.dat plays and the key name is spoken.
            if (Cursor.limit(value)) { if (Cursor.count != 0) GameScripts.bf_play("br.dat"); return false; }
            Cursor.move(value);
            GameScripts.bf_play("co.dat");
            GameScripts.SpeakText(StringUtil.key_toString(Cursor.obj));
            return true;
        }

        public async void JumpTo(int value)
        {
            // Jumps to an absolute position, waits 90 ms, then announces the entry through
            // MoveCursor with a move of zero.
            Cursor.jump(value);
            await Task.Delay(90);
            MoveCursor(0);
        }

        /// <summary>
        /// 移除当前快捷键映射
        /// </summary>
        public void remove()
        {
            // Nothing is removed while no key is selected.
            if (Cursor.obj == Keys.None) return;
            // The binding leaves the map first and then the cursor's list; MoveCursor(0)
            // afterwards announces the entry now under the cursor, or sets Keys.None if the list
            // is empty.
            KeyMap.kv.remove(Cursor.obj);
            Cursor.remove();
            GameScripts.PlaySound("delete.ogg");
            MoveCursor(0);
        }

        /// <summary>
        /// 处理键盘按键事件并执行对应的操作
        /// </summary>
        /// <param name="keyData">键盘按键数据</param>
        public void action(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Up:
                    MoveCursor(-1);
                    break;
                case Keys.Down:
                    MoveCursor(1);
                    break;
                case Keys.Home:
                    JumpTo(0);
                    break;
                case Keys.End:
                    JumpTo(Cursor.panel.Count);
                    break;
                case Keys.Prior:
                    // Page Up and Page Down move ten entries at a time.
                    MoveCursor(-10);
                    break;
                case Keys.Next:
                    MoveCursor(10);
                    break;
                case Keys.Delete:
                    remove();
                    break;
                case Keys.Return:
                    // 编辑当前指令
                    if (Cursor.obj == Keys.None) break;
                    KeyMap.kv[Cursor.obj] = GameScripts.writes(KeyMap.kv[Cursor.obj], StringUtil.key_toString(Cursor.obj) + "指令编辑");
                    break;
                case Keys.Escape:
                    // 关闭窗口
                    OwnerForm.Close();
                    break;
                case Keys.C | Keys.Shift:
                    // 复制当前键值到剪贴板
                    total.copy($"{(int)Cursor.obj}");
                    break;
            }
        }
    }
}
