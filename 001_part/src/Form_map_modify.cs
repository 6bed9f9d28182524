/*
 * Keyboard-driven grid editor for one GameMap: it wraps CurrentMap.path in a table_array cursor,
 * and every key press reaches it through ProcessCmdKey, which sends it to action or, once range
 * mode is on, to RangeProgram. action dispatches shortcuts that move the cursor, edit cell fields
 * and build selections. move announces the new cell and plays its footstep, obstacle, music and
 * ambience sounds. Edits go either to the Table selection through ApplyToSelection or to the
 * single cursor cell after nil_obj has made sure one exists. CurrentMap must be assigned before
 * the form loads, and Table.obj has to be refreshed with Table.move(0, 0) whenever a cell object
 * in path is replaced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EditorTools;
namespace 流光游戏编辑器
{
    public  class Form_map_modify : Form
    {
        /// <summary>
        /// Built in the Load handler over CurrentMap.path; its x, y and obj describe the cursor
        /// cell, and obj is only refreshed by a move call.
        /// </summary>
        public table_array< map_obj > Table;//地图台布
        /// <summary>
        /// Rectangles spanning x..xx and y..yy, read by both edit overloads, which apply data to
        /// every cell in each one and then empty the list; l_clear drops the newest one.
        /// </summary>
        public List<Position> SelectedPoints = new List<Position>();//临时坐标列表
        /// <summary>
        /// finish true means no corner is pending: l_ADD stores the first corner and sets finish
        /// false, then closes the rectangle on its next call.
        /// </summary>
        public Position RangeCursor = new Position();//临时坐标，用于创建选区
        /// <summary>
        /// Each entry is one start/end rectangle from startEnd or Shift+A; Ctrl+Shift+Return turns
        /// the list into a new mapRange and empties it.
        /// </summary>
        public List<EditorTools.number> startEndSel = new List<EditorTools.number>();//范围选择起点和终点列表
        public programMapRange RangeProgram = new programMapRange();//地图编程范围
        /// <summary>
        /// Holds the message() lines of the last cell copied with Ctrl+C; it stays null until then,
        /// and Ctrl+V does nothing while it is null.
        /// </summary>
        public string[] clipboard;/// 地图剪切板
        public GameMap CurrentMap;
        IContainer components = null;
        public Form_map_modify()
        {
            InitializeComponent();
        }

        private void Form_map_modify_Load(object sender, EventArgs e)
        {
            // Load dereferences CurrentMap, so the caller has to set it after construction and
            // before the form is shown.
            Table = new EditorTools.table_array<map_obj>(CurrentMap.path);//定义台布
            this.Text = CurrentMap.label + "编辑";
            RangeCursor.finish = true;//这是用来创建选区的坐标，RangeCursor，标识判断是否有RangeCursor坐标
            Table.sels = null;//保证每次窗口打开，sels都为null，也就是不带颜色
        }
        /// <summary>
        /// 起点和终点模块，设置编程范围或者批量制作坐标用的，范围选择的起点和终点
        /// </summary>
        public void startEnd()
        {

            // Two-call toggle: the first call stores the cursor as start, and the second stores
            // end, appends a number built from the four coordinates to startEndSel and resets both
            // to null so the next call begins a new range. Example: calls at (2,3) and then (7,5)
            // add number(2, 3, 7, 5).
            if (start == null)
            {
                GameScripts.SpeakText("设置起点");
                start = new Position(Table.x, Table.y);
                return;
            }
            if (end == null)
            {
                GameScripts.SpeakText("设置终点");
                end = new Position(Table.x, Table.y);
                this.startEndSel.Add(new EditorTools.number(start.x, start.y, end.x, end.y));
                start = null;
                end = null;
                return;
            }
        }
        /// <summary>
        /// Hinder mode, toggled by F12: when it is on, a one-step move onto a cell whose hinder
        /// flag is false is undone.
        /// </summary>
        public bool hinder;
        /// <summary>
        /// Toggled by F11: when it is on, moving onto an empty cell gives the temporary object
        /// nil.ogg as its foot value.
        /// </summary>
        public bool nil;
        /// <summary>
        /// Pending range corners for startEnd, where null means not yet set; Ctrl+Shift+Return also
        /// resets both.
        /// </summary>
        public Position start;
        public Position end;
        /// <summary>
        /// When true, ProcessCmdKey forwards every key to RangeProgram instead of action; setLr
        /// turns it on.
        /// </summary>
        public bool InRangeMode;
        public void move(int x, int y)//移动，包括了阻碍模块，其他事件，大体上都包括了全词
        {
            // The edge guard applies only to single steps: if the cursor is on a border and the
            // step would leave the grid, the move is dropped silently. Example: with a 10-wide
            // panel and Table.x = 9, move(1, 0) gives 9 + 1 >= 10 and returns before anything
            // plays. Larger steps, such as 5 or the Home/End deltas, skip this guard and go to
            // Table.move unchanged.
            if (x == 1 || y == 1 || x == -1 || y == -1)
            {
                if (Table.x == 0 || Table.y == 0 || Table.x == Table.panel.GetLength(0) - 1 || Table.y == Table.panel.GetLength(1) - 1)
                {
                    if (Table.x + x < 0 || Table.x + x >= Table.panel.GetLength(0) || Table.y + y < 0 || Table.y + y >= Table.panel.GetLength(1))
                    {

                        return;
                    }

                }
            }
            // The previous position is kept so hinder mode can send the cursor back to it.
            int a = Table.x;
            int b = Table.y;
            Table.move(x, y);
            voice();
            string s = EditorTools.total.getSel(Table.sel, " （选中）", "");
            // An empty cell gets a throwaway map_obj that is never stored in path and is used only
            // for the announcement and sounds below.
            map_obj obj = Table.obj;
            if (obj == null)
            {
                obj = new map_obj();
                if (this.nil)
                {
                    obj.foot = "nil.ogg";
                }
            }
            GameScripts.SpeakText(obj.name + s);
            // A false hinder flag is the case that plays the bump sound: the cell's own bump file,
            // else the map's bump, else bound.ogg. Alt+L sets bump and clears hinder together to
            // match this.
            if (obj.hinder == false)
            {
                if (obj.bump != "")
                {
                    GameScripts.PlaySound("foot\\" + obj.bump);
                }
                else if (string.IsNullOrEmpty(CurrentMap.bump))
                {
                    GameScripts.PlaySound("foot\\bound.ogg");
                }
                else
                {
                    GameScripts.PlaySound("foot\\" + CurrentMap.bump);
                }
                // With hinder mode on, a unit step onto such a cell is undone by jumping back to
                // (a, b), after the cell's speech and sounds have already played.
                if (this.hinder == true)
                {
                    if (x == 1 || x == -1 || y == 1 || y == -1)
                    {
                        Table.jump(a, b);
                    }
                }

            }
            else
            {
                // Otherwise the footstep comes from the cell's foot value, mapped through
                // CurrentMap.getFoot.
                if (obj.foot != "")
                {
                    GameScripts.PlaySound("foot\\" + this.CurrentMap.getFoot(obj.foot));

                }
                else
                {
                    // Without a foot value on the cell, this starts from the map's default
                    // footstep and lets each mapRange callback with a non-empty foot replace it,
                    // so a later callback wins over an earlier one and over the default.
                    string foot_voice = this.CurrentMap.foot;
                    this.CurrentMap.whetering(Table.x, Table.y, delegate (mapRange ob)
                    {
                        if (!string.IsNullOrEmpty(ob.foot))
                        {
                            foot_voice = ob.foot;
                        }
                    }, this.CurrentMap.mr);
                    GameScripts.PlaySound("foot\\" + this.CurrentMap.getFoot(foot_voice));
                }
            }
            // Background music and the looping ambience both fall back to the map-wide value when
            // the cell's string is empty, and both are sent again on every move, including move(0,
            // 0).
            if (obj.bgm != "")
            {
                GameScripts.bgm(obj.bgm);
            }
            else
            {
                GameScripts.bgm(CurrentMap.bgm);
            }
            if (obj.bjy != "")
            {
                GameScripts.PlayLoopOrDefault(obj.bjy);
            }
            else
            {

                GameScripts.PlayLoopOrDefault(CurrentMap.bjy);
            }
            // voice runs again after the sounds above; it does nothing for an empty cell.
            voice();
            // The range list and the new position are passed to whether.tf, whose callback plays
            // l.ogg.
            new whether(startEndSel, new string[] { "" }).tf(Table.x, Table.y, 0, delegate ()
            {
                GameScripts.PlaySound("l.ogg");
            });
           
        }
        public void jump()//跳转到精准坐标的方法
        {
            // Each prompt is bounded by the grid (0 to length - 1) and starts at the current
            // coordinate; move(0, 0) afterwards refreshes Table.obj and replays the cell's speech
            // and sounds without the edge guard.
            int x = (int)window.ncombo(new EditorTools.number( 0,Table.x_length - 1,Table.x),"请输入要跳转到的x坐标");
            int y = (int)window.ncombo(new EditorTools.number(0,Table.y_length - 1,Table.y), "\t请输入要跳转到的y坐标");
            Table.jump(x, y);
            this.move(0, 0);
        }
        public void voice()//发音，调用地图对象的发音方法
        {
            // The cursor coordinates are written into the object before CurrentMap.voices, so that
            // call sees where the object sits; an empty cell is skipped.
            if (Table.obj != null)
            {
                Table.obj.x = Table.x;
                Table.obj.y = Table.y;
                CurrentMap.voices(Table.obj);
            }
        }
        public void l_ADD(int x, int y)//左闭合选区的一个方法，用于批量制作坐标
        {
            // First call: remember the cursor as the first corner and mark it pending. Second
            // call: store the opposite corner, clear the pending mark and select the rectangle in
            // Table. The second corner takes its x from Table.x and its y from the argument;
            // action passes the cursor's coordinates, so the rectangle spans from the first press
            // to the second.
            if (RangeCursor.finish == true)
            {
                RangeCursor.finish = false;
                GameScripts.PlaySound("x.ogg");
                RangeCursor.x = Table.x;
                RangeCursor.y = Table.y;
                return;

            }
            RangeCursor.xx = Table.x;
            RangeCursor.yy = y;
            RangeCursor.finish = true;
            Table.setSel(true, RangeCursor.x, RangeCursor.y, RangeCursor.xx, RangeCursor.yy);
            GameScripts.PlaySound("y.ogg");
        }
        public void l_clear()//撤销新增闭合选区
        {
            // Nothing happens on an empty list; otherwise the newest rectangle is dropped.
            if (SelectedPoints.Count != 0)
            {
                SelectedPoints.RemoveAt(SelectedPoints.Count - 1);
            }
        }
        public void edit()//，闭合选区对这些坐标附赋值的方法，用于设置这些坐标，
        {
            // One prompt serves every cell: each cell in each stored rectangle is cleared against
            // the map, given the same data array and rebuilt with birth, and the rectangle list is
            // emptied afterwards.
            string[] data = window.writes(new string[] { "" }, "请输入坐标数据", GameScripts.plans);
            foreach (Position k in SelectedPoints)
            {

                CurrentMap.loop(k.x, k.xx, k.y, k.yy, delegate (map_obj t)
                {
                    t.clear(CurrentMap);
                    t.data = data;
                    t.birth();
                });

            }
            SelectedPoints.Clear();
        }
        public void setLr()
        {
            // Hands the map's mapRange list to the range editor's cursor, along with a reference
            // to this form, and then routes later keys to it.
            this.RangeProgram.Cursor.panel = this.CurrentMap.mr;
            this.RangeProgram.EditForm = this;
            this.InRangeMode = true;
        }
        public void edit(string title, Action<map_obj, string[]> waying)
        {
            // The prompt runs once, before ApplyToSelection, so every affected cell receives the
            // same data array through waying.
            string[] data = window.writes(new string[] { "" }, title, GameScripts.plans);
            ApplyToSelection(delegate (map_obj t)
            {
                waying(t, data);
            });
        }
        public void delete()//删除，可以删除选择和单个坐标
        {
            // With a selection, the callback given to Table.zb nulls each selected cell and the
            // selection is then dropped. Without one, only the cursor cell is nulled, and
            // Table.move(0, 0) refreshes Table.obj so it no longer refers to the removed object.
            if (Table.getSels() == true)
            {
                Table.zb = delegate (int x, int y)
                {
                    this.CurrentMap.path[x, y] = null;
                };
                Table.sels = null;
            }
            else
            {
                this.CurrentMap.path[Table.x, Table.y] = null;
                Table.move(0, 0);
            }

        }
        /// <summary>
        ///这是一个对坐标设值的公共组件，把地图坐标对象的内容写进去 
        /// </summary>
        /// <param name="waying">是C#中一种方法类型，一个方法作为另一个方法的参数，在这个编辑器中使用</param>
        public void ApplyToSelection(Action<map_obj> waying)
        {
            // Selection path: the callback given to Table.zb creates a map_obj for any empty cell,
            // lets waying edit it and writes it back to path. After that the selection and its
            // colouring are dropped.
            if (Table.getSels() == true)
            {
                Table.zb = delegate (int x, int y)
                {
                    map_obj obj = this.CurrentMap.path[x, y];
                    if (obj == null)
                    {
                        this.CurrentMap.path[x, y] = new map_obj();
                        obj = this.CurrentMap.path[x, y];
                    }
                    waying(obj);
                    this.CurrentMap.path[x, y] = obj;
                };
                Table.sels = null;
            }
            else
            {
                // Single-cell path: an empty cell is filled first and Table.move(0, 0) refreshes
                // Table.obj so waying gets the stored object; the last move(0, 0) refreshes it
                // again after the write-back.
                map_obj obj = Table.obj;
                if (obj == null)
                {
                    this.CurrentMap.path[Table.x, Table.y] = new map_obj();
                    Table.move(0, 0);
                    obj = Table.obj;
                }
                waying(obj);
                this.CurrentMap.path[Table.x, Table.y] = obj;
                Table.move(0, 0);
            }

        }
        public void ADD()//全词，批量创建坐标
        {
            // Used by Return when a selection exists: there is one prompt, then each target cell
            // gets the data and is rebuilt with birth, without the clear step that Backspace adds.
            string[] data = window.writes(new string[] { "" }, "请输入坐标数据", GameScripts.plans);
            ApplyToSelection(delegate (map_obj t)
            {
                t.data = data;
                t.birth();
            });
        }
        public void edit(string[] data)//附新值的方法
        {
            // Works like the prompting edit overload, but the caller supplies the data and cells
            // are not cleared first; the rectangle list is emptied afterwards.
            foreach (Position k in SelectedPoints)
            {
                CurrentMap.loop(k.x, k.xx, k.y, k.yy, delegate (map_obj t)
        {
            t.data = data;
            t.birth();
        });

            }
            SelectedPoints.Clear();
        }
        /// <summary>
        /// 窗口的动作处理程序
        /// <param name="msg">表示 Windows 消息的 System.Windows.Forms.Message，通过引用传递。</param>
        /// <param name="keyData">System.Windows.Forms.Keys 枚举值之一，表示要处理的键。</param>
        /// <returns>如果将按键处理并指定给控件，则为 true；如果未处理按键以便控件外的父级对其进一步处理，则为 false。</returns>
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {

            // Range mode decides which handler sees the key, and returning true marks every key as
            // handled, so none reaches the form's default processing.
            if (!this.InRangeMode)
            {
                this.action(keyData);
            }
            else
            {
                this.RangeProgram.action(keyData);
            }


            return true;
        }
        public void nil_obj()//空坐标分配器，防止回车出错，也可以给空坐标编辑新值
        {
            // Fills an empty cursor cell with a new map_obj and refreshes Table.obj, so the
            // single-cell shortcuts below can write Table.obj fields without a null check.
            if (Table.obj == null)
            {
                this.CurrentMap.path[Table.x, Table.y] = new map_obj();
                Table.move(0, 0);
            }
        }
        /// <summary>
        /// 这是编辑器最核心的动作处理程序，整个编辑器的快捷键都在这里面
        /// </summary>
        /// <param name="keyData">表示要处理的键的值。</param>
        public void action(Keys keyData)
        {
            // temp carries a prompt result into the ApplyToSelection callbacks, and each shortcut
            // that uses it sets it first.
            string temp = "";
            switch (keyData)
            {
                // Escape clears only the Table selection; Shift+Escape and Alt+Escape clear the
                // startEndSel range list instead.
                case Keys.Escape:
                    GameScripts.PlaySound("esc.ogg");
                    Table.sels = null;
                   GameScripts.SpeakText("取消已选中坐标");
                    break;
                case Keys.Shift | Keys.Escape:
                    GameScripts.PlaySound("delete.ogg");
                    this.startEndSel.Clear();
                    GameScripts.SpeakText("范围选择取消");
                    break;
                case Keys.Alt | Keys.Escape:
                    this.startEndSel.Clear();
                    GameScripts.SpeakText("取消选中");
                    break;
                case Keys.Shift | Keys.Return:
                    startEnd();
                    break;
                case Keys.Delete:
                    GameScripts.PlaySound("delete.ogg");
                    delete();
                    break;
                // Space refreshes Table.obj first, then flips the selection state of just the
                // cursor cell and speaks the name along with the new state.
                case Keys.Space:
                    Table.move(0, 0);
                    Table.setSel(!Table.sel, Table.x, Table.y, Table.x, Table.y);
                    GameScripts.SpeakText((Table.obj != null ? Table.obj.name : "") + "（" + total.getSel(Table.sel, "选中", "未选中") + "）");
                    break;
                case Keys.Control | Keys.S:
                    GameScripts.PlaySound("s.ogg");
                    GameScripts.save_data();
                    GameScripts.SpeakText("保存成功");
                    break;
                // Backspace reinitialises: every target cell is cleared against the map, then
                // given the same prompted data and rebuilt. Without a selection, ApplyToSelection
                // applies this to the cursor cell.
                case Keys.Back://批量坐标清除
                    string[] data = window.writes(new string[] { "" }, "坐标初始化", GameScripts.plans);
                    ApplyToSelection(delegate (map_obj t)
                    {
                        t.clear(CurrentMap);
                        t.data = data;
                        t.birth();
                    });
                    break;
                // Return edits the full data of the selection through ADD, or of the cursor cell,
                // whose current message() lines are offered as the starting text; the free voice
                // list is then rebuilt and the cell announced again.
                case Keys.Return:
                    if (Table.getSels() == true)
                    {
                        ADD();
                    }
                    else
                    {
                        if (Table.obj == null)
                        {
                            this.CurrentMap.path[Table.x, Table.y] = new map_obj();
                            Table.move(0, 0);
                        }
                        Table.obj.data = window.writes(Table.obj.message(), "编辑" + Table.obj.name, GameScripts.plans);
                       
                        Table.obj.birth();
                    }
                    GameScripts.map_voice_free();//重建自由坐标发音列表
                    voice();
                    break;
                // Alt+Enter edits enter data: the selection prompt starts empty and the
                // single-cell prompt starts from the cell's current value. Most field shortcuts
                // below follow this same pattern.
                case Keys.Alt | Keys.Enter:
                    if (Table.getSels() == true)
                    {
                        this.edit("请输入对这些坐标的回车事件的修改", (t, data) =>
                        {
                            t.enter = data;
                        });
                    }
                    else
                    {
                        nil_obj();
                        Table.obj.enter = window.writes(Table.obj.enter, Table.obj.name + "回车交互编辑", GameScripts.plans);
                    }
                    break;
                case Keys.Control | Keys.M:
                    if (Table.getSels() == true)
                    {
                        temp = EditorTools.window.write("", "标签编辑");
                        ApplyToSelection(delegate (map_obj t1)
                        {
                            t1.label = temp;
                        });
                    }
                    else
                    {
                        nil_obj();
                        Table.obj.label = EditorTools.window.write(Table.obj.label, "请输入此坐标的新标签");
                    }
                    break;
                // Ctrl+Shift+M writes one value to both name and label; for a single cell the
                // prompt starts from the label, or from the name when the label is null or empty.
                case Keys.Control | Keys.Shift | Keys.M:
                    if (Table.getSels() == true)
                    {
                        temp = EditorTools.window.write("", "名称和标签编辑");
                        ApplyToSelection(delegate (map_obj t1)
                        {
                            t1.name = temp;
                            t1.label = temp;
                        });
                    }
                    else
                    {
                        nil_obj();
                        temp = Table.obj.label;
                        if (string.IsNullOrEmpty(temp))
                        {
                            temp = Table.obj.name;
                        }
                        Table.obj.label = EditorTools.window.write(temp, "请输入此坐标的新标签和名称");
                        Table.obj.name = Table.obj.label;
                    }
                    break;
                case Keys.Control | Keys.N:
                    if (Table.getSels() == true)
                    {
                        temp = EditorTools.window.write("", "名称编辑");
                        ApplyToSelection(delegate (map_obj t1)
                        {
                            t1.name = temp;
                        });
                    }
                    else
                    {
                        nil_obj();
                        Table.obj.name = EditorTools.window.write(Table.obj.name, "请输入此坐标的新名称");
                    }
                    break;
                case Keys.Alt | Keys.B:
                    if (Table.getSels() == true)
                    {
                        temp = EditorTools.window.write("", "简介编辑");
                        ApplyToSelection(delegate (map_obj t1)
                       {
                           t1.brief = temp;

                       });
                    }
                    else
                    {
                        nil_obj();
                        Table.obj.brief = EditorTools.window.write(Table.obj.brief, Table.obj.name + "简介编辑");
                    }
                    break;
                case Keys.Alt | Keys.E:
                    if (Table.getSels() == true)
                    {

                        this.edit("请输入要对这些坐标的触发事件的修改", (t, data) =>
                        {
                            t.Event = data;
                        });
                    }
                    else
                    {
                        nil_obj();
                        Table.obj.Event = window.writes(Table.obj.Event, Table.obj.name + "事件编辑", GameScripts.plans);
                    }
                    break;
                case Keys.Alt | Keys.J:
                    if (Table.getSels() == true)
                    {
                        temp = EditorTools.window.write("", "脚步声编辑");
                        ApplyToSelection(delegate (map_obj t1)
                        {
                            t1.foot = temp;
                        });
                    }
                    else
                    {
                        nil_obj();
                        Table.obj.foot = window.write(Table.obj.foot, Table.obj.name + "脚步声编辑");
                    }
                    break;
                // Setting an obstacle sound also sets hinder to false, which is the flag move
                // checks before playing the bump.
                case Keys.Alt | Keys.L:
                    if (Table.getSels() == true)
                    {
                        temp = EditorTools.window.write("", "障碍物音效编辑");
                        ApplyToSelection(delegate (map_obj t1)
                        {
                            t1.bump = temp;
                            t1.hinder = false;
                        });
                    }
                    else
                    {
                        nil_obj();
                        Table.obj.bump = window.write(Table.obj.bump, Table.obj.name + "障碍物音效编辑");
                        Table.obj.hinder = false;
                    }
                    break;
                // Changing a coordinate sound rebuilds the free voice list and announces the
                // cursor cell again in both branches.
                case Keys.Alt | Keys.V:
                    if (Table.getSels() == true)
                    {
                        temp = EditorTools.window.write("", "坐标音效编辑");
                        ApplyToSelection(delegate (map_obj t1)
                        {
                            t1.voice = temp;
                        });
                        GameScripts.map_voice_free();
                        voice();
                    }
                    else
                    {
                        nil_obj();
                        Table.obj.voice = window.write(Table.obj.voice, Table.obj.label + "坐标音效编辑");
                        GameScripts.map_voice_free();
                        voice();
                    }

                    break;
                // For a selection, window.combo returns one hinder value for all cells; for a
                // single cell the flag is toggled in place by reference and the new state is
                // spoken.
                case Keys.Control | Keys.L:
                    if (Table.getSels() == true)
                    {
                        bool hinder = window.combo("障碍物状态");

                        ApplyToSelection(delegate (map_obj t1)
                        {
                            t1.hinder = hinder;
                        });
                    }
                    else
                    {
                        nil_obj();
                        total.tf(ref Table.obj.hinder);
                        GameScripts.SpeakText(StringUtil.choose(Table.obj.hinder, "", "不") + "阻碍");
                    }
                    break;
                // Ctrl+Shift+Return creates the map's range list if there is none. With pending
                // ranges, it builds a new mapRange from storage.copy(startEndSel) rather than the
                // list itself, then clears the list, drops any half-set start/end and enters range
                // mode. With no pending ranges it only enters range mode.
                case Keys.Control | Keys.Shift | Keys.Return:
                    if (this.CurrentMap.mr == null)
                    {
                        this.CurrentMap.mr = new List<mapRange>();
                    }
                    if (this.startEndSel.Count != 0)
                    {
                        
                        mapRange mr = new mapRange();
                        mr.ADD(storage.copy(this.startEndSel), this.CurrentMap);
                        this.CurrentMap.mr.Add(mr);
                        this.start = null;
                        this.end = null;
                        this.startEndSel.Clear();
                        this.setLr();
                    }
                    else
                    {
                        this.setLr();
                        GameScripts.SpeakText("范围编辑");
                    }
                   break;
                
                // Ctrl+K edits data_key and rebuilds with birth_key rather than birth.
                case Keys.Control | Keys.K:
                    if (Table.getSels() == true)
                    {
                        this.edit("请输入要对这些坐标的快捷键的修改", (t, data) =>
                         {
                             t.data_key = data;
                             t.birth_key();
                         });
                    }
                    else
                    {
                        nil_obj();
                        Table.obj.data_key = EditorTools.window.writes(Table.obj.data_key, Table.obj.name + "快捷键编辑", GameScripts.plans);
                        Table.obj.birth_key();
                    }
                    break;
                // Paste sets the copied message() lines as data on each target and rebuilds it, so
                // every target receives the same clipboard array.
                case Keys.Control | Keys.V:
                    if (this.clipboard == null)
                    {
                        break;
                    }
                    GameScripts.PlaySound("copy.ogg");
                    ApplyToSelection(delegate (map_obj t)
                   {
                       t.data = this.clipboard;
                       t.birth();
                   });
                    break;
                // Up raises y and Down lowers it; move applies its edge guard to these unit steps.
                case Keys.Left:
                    move(-1, 0);
                    break;
                case Keys.Right:
                    move(1, 0);
                    break;
                case Keys.Up:
                    move(0, 1);
                    break;
                case Keys.Down:
                    move(0, -1);
                    break;
                // Home, End, Page Up and Page Down pass the full grid width and height, with the
                // signs picking a corner, and these deltas skip move's unit-step guard. Example:
                // on a 20 by 15 grid, Home calls move(-20, 15).
                case Keys.Home:
                    move(-Table.panel.GetLength(0), Table.panel.GetLength(1));
                    break;
                case Keys.End:
                    move(-Table.panel.GetLength(0), -Table.panel.GetLength(1));
                    break;
                case Keys.Prior:
                    move(Table.panel.GetLength(0), Table.panel.GetLength(1));
                    break;
                case Keys.Next:
                    move(Table.panel.GetLength(0), -Table.panel.GetLength(1));
                    break;
                // Control plus an arrow moves five cells, also without the edge guard.
                case Keys.Control | Keys.Left:
                    move(-5, 0);
                    break;
                case Keys.Control | Keys.Right:
                    move(5, 0);
                    break;
                case Keys.Control | Keys.Up:
                    move(0, 5);
                    break;
                case Keys.Control | Keys.Down:
                    move(0, -5);
                    break;
                // Each Ctrl+Enter press sets one corner of the Table selection rectangle through
                // l_ADD.
                case Keys.Control | Keys.Return:
                    l_ADD(Table.x, Table.y);
                    break;
                case Keys.Z:
                    GameScripts.SpeakText(Table.x + "， " + Table.y);
                    break;
                // Shift+C copies a tab-separated line made of the literal qt, the map label and
                // the cursor x and y.
                case Keys.Shift | Keys.C:
                    EditorTools.total.copy("qt\t" + CurrentMap.label + "\t" + Table.x + "\t" + Table.y);
                    break;
                // Ctrl+A selects every cell in Table, while Shift+A replaces the range list with
                // one range covering the whole grid.
                case Keys.Control | Keys.A:
                    GameScripts.SpeakText("坐标全选");
                    Table.setSel(true, 0, 0, Table.x_length - 1, Table.y_length - 1);
                    break;
                case Keys.Shift | Keys.A:
                    GameScripts.SpeakText("范围全选");
                    this.startEndSel = new List<EditorTools.number>() {
                        new EditorTools.number( 0, 0, Table.x_length - 1, Table.y_length - 1)};
                    break;
                // Copying an empty cell is ignored and leaves the previous clipboard in place.
                case Keys.Control | Keys.C:
                    if (Table.obj == null)
                    {
                        break;
                    }
                    clipboard = Table.obj.message();
                    GameScripts.PlaySound("copy.ogg");
                    break;
                // Each range is rendered with xyToString, and the lines are joined with newlines.
                case Keys.Control | Keys.Shift | Keys.C:
                    EditorTools.total.copy(string.Join("\n", (from obj in this.startEndSel select obj.xyToString()).ToArray()));
                    break;
                case Keys.Control | Keys.Q:

                    // Switches to the map scene and enters this map at the cursor position.
                    GameScripts.scene(TargetKind.map, false);
                    GameScripts.EnterMapAsync(CurrentMap.label, Table.x, Table.y);
                    break;
                case Keys.Alt | Keys.Q:


                    this.CurrentMap.qt_waying = GameScripts.writes(this.CurrentMap.qt_waying, this.CurrentMap.label + "切图事件编辑");
                    break;
                case Keys.Alt | Keys.Z:
                    jump();
                    break;
                // F11 and F12 toggle the empty-cell sound and the hinder mode that move uses.
                case Keys.F11:
                    EditorTools.total.tf(ref this.nil);
                    GameScripts.SpeakText("空坐标特殊音效" + StringUtil.choose(this.nil, "关闭", "开启"));
                    break;
                case Keys.F12:
                    EditorTools.total.tf(ref this.hinder);
                    string s = "阻碍模式";
                    if (this.hinder == true)
                    {
                        s += "开启";
                    }
                    else
                    {
                        s += "关闭";
                    }
                    EditorTools.tts.show(s);
                    break;
                 // Because ProcessCmdKey consumes every key, Alt+F4 closes the form only through
                 // this case: the voice list is freed first, then the form is disposed and the
                 // method returns at once.
                 case Keys.F4 | Keys.Alt:
                    GameScripts.map_voice_free();
                    this.Dispose();
                    return;
            }
        }
        protected override void Dispose(bool disposing)
        {
            // Releases the designer container only when disposing managed resources, then lets the
            // base form finish.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Form_map_modify
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Name = "Form_map_modify";
            this.Text = "地图编辑";
            this.Load += new System.EventHandler(this.Form_map_modify_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
