/*
 * Drives the map grid editor Form_map_modify through its key handler and checks cursor moves,
 * speech, footstep sounds, cell selection, cell and range editing, copying, saving and play
 * testing. Open builds a small map, starts the game, opens the editor from the background form's
 * first editor entry and stores it in the static form field. Every other helper reads or presses
 * through that field, so Open must run first in each test. Key calls the non-public ProcessCmdKey
 * by reflection. Reply, Type and Answer fill dialogs found by their titles. Dispose closes the
 * form after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EditorTools;
using Xunit;
using static 流光游戏编辑器.Tests.GameHost;

namespace 流光游戏编辑器.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and calls Dispose after it. The editor lives in a
    /// static field, so each test relies on Open replacing it and Dispose clearing it.
    /// </summary>
    public class MapEditorTests : GameTest, IDisposable
    {
        /// <summary>Closes the grid so that no later test finds it.</summary>
        public void Dispose() => Ui(() => { form?.Dispose(); form = null; });

        /// <summary>
        /// Looked up once by reflection because ProcessCmdKey is non-public. Key invokes it with a
        /// default Message and the key.
        /// </summary>
        static readonly MethodInfo cmd = typeof(Form_map_modify).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// The editor opened by the latest Open. It is null once Dispose has run.
        /// </summary>
        static Form_map_modify form;
        /// <summary>
        /// Reads a cell of the map being edited through Ui. The edit tests expect null here for a
        /// cell that Delete has emptied.
        /// </summary>
        static map_obj Cell(int x, int y) => Ui(() => form.CurrentMap.path[x, y]);
        /// <summary>
        /// Cursor position as {x, y}, so assertions compare it with two-element arrays such as {1,
        /// 0}.
        /// </summary>
        static int[] At => Ui(() => new[] { form.Table.x, form.Table.y });

        /// <summary>Map 村 of 4 by 4 cells (0..3), foot land.ogg; cell (1,0) is 井 with grass.ogg, (0,1) a wall.</summary>
        static void Open(Action<GameMap> edit = null)
        {
            // The assertions treat the grid as cells 0 to 3 on both axes, and Ctrl+A selects 16 of
            // them.
            var map = Map("村", 2, 2);
            // Map-wide footstep. It is heard on cells without a foot of their own, and on empty
            // cells while F11 is off.
            map.foot = "land.ogg";
            map.path[1, 0].name = "井";
            // The cell's own footstep wins over the map's, so stepping onto (1,0) plays
            // foot/grass.ogg.
            map.path[1, 0].foot = "grass.ogg";
            map.path[0, 1].name = "墙";
            // hinder false marks an obstacle. With F12 on, Up from (0,0) stays put. With F12 off,
            // the cursor enters and foot/bound.ogg plays, since this cell has no bump sound.
            map.path[0, 1].hinder = false;
            // Runs after the defaults, so a test can change or null any of the cells above.
            edit?.Invoke(map);
            var g = new game();
            g.maps.Add(map);
            // Creates every sound the tests expect under sound/ in the game folder. The last name
            // climbs out to loop/drip.ogg, which the voice edit plays.
            Start(g, dir => { foreach (var f in "foot/land foot/grass foot/bound foot/wall foot/nil x y l copy delete esc s ../loop/drip".Split(' ')) Ogg(dir, "sound/" + f + ".ogg"); });
            // The background form must be visible before its editor list can take the Return
            // below.
            WaitFor(() => GameScripts.BackgroundForm != null && GameScripts.BackgroundForm.Visible);
            Press(Keys.Return, k => GameScripts.BackgroundForm.editors[0].Item2(k));
            // Polls until a Form_map_modify is open. LastOrDefault with the IsDisposed filter
            // picks the newest live one.
            WaitFor(() => (form = Application.OpenForms.OfType<Form_map_modify>().LastOrDefault(f => !f.IsDisposed)) != null);
            // Drains what was written while starting, so later Output() calls hold only the sounds
            // of the test's own keys.
            Output();
        }

        /// <summary>A key through the form's ProcessCmdKey, which routes to the grid or, in range mode, the range list.</summary>
        static void Key(Keys k) => Press(k, key => cmd.Invoke(form, new object[] { new Message(), key }));

        /// <summary>Answers a dialog and waits until it has closed, so the code after it has run.</summary>
        static void Reply(string title, Action<Form> fill) => Answer(title, fill);

        /// <summary>
        /// Clears the spoken text first, so Spoken cannot be satisfied by speech left from an
        /// earlier key.
        /// </summary>
        static void Say(Keys k, string text)
        {
            Ui(() => GameScripts.says = "");
            Key(k);
            Spoken(text);
        }

        /// <summary>
        /// Trace from (0,0): Right reaches 井 at (1,0) with its grass footstep, Up goes to (1,1)
        /// with the map's land footstep, and Ctrl+Right runs to the edge at (3,1). Home, Next,
        /// Prior and End then land on (0,3), (3,0), (3,3) and (0,0). After Ctrl+Up, Z speaks the
        /// position as "0， 3".
        /// </summary>
        [Fact]
        public void ArrowsPagesAndZMoveOverTheGridWithEachCellsSpeechAndFootsteps()
        {
            Open();
            Say(Keys.Right, "井");
            Assert.Equal("井", Ui(() => GameScripts.says));
            Assert.Contains("play sound/foot/grass.ogg", Output());
            Key(Keys.Up);
            Assert.Equal(new[] { 1, 1 }, At);
            Assert.Contains("play sound/foot/land.ogg", Output());
            Key(Keys.Control | Keys.Right);
            Assert.Equal(new[] { 3, 1 }, At);
            Key(Keys.Home);
            Assert.Equal(new[] { 0, 3 }, At);
            Key(Keys.Next);
            Assert.Equal(new[] { 3, 0 }, At);
            Key(Keys.Prior);
            Assert.Equal(new[] { 3, 3 }, At);
            Key(Keys.End);
            Assert.Equal(new[] { 0, 0 }, At);
            Key(Keys.Control | Keys.Up);
            Say(Keys.Z, "0， 3");
        }

        /// <summary>
        /// At (0,0), Left and Down change nothing and produce neither speech nor a [bass] line.
        /// Ctrl+Left at the same edge still plays a footstep. Ctrl+Down on row 0 ends on the same
        /// cell and speaks 井 again.
        /// </summary>
        [Fact]
        public void SingleStepsOffTheEdgeAreSilentWhileLongerMovesStopAtTheEdge()
        {
            Open();
            Ui(() => GameScripts.says = "");
            Key(Keys.Left);
            Key(Keys.Down);
            Assert.Equal(new[] { 0, 0 }, At);
            Assert.Equal("", Ui(() => GameScripts.says));
            Assert.DoesNotContain("[bass]", Output());
            Key(Keys.Control | Keys.Left);
            Assert.Contains("play sound/foot/land.ogg", Output());
            Key(Keys.Right);
            Say(Keys.Control | Keys.Down, "井");
            Assert.Equal(new[] { 1, 0 }, At);
        }

        /// <summary>
        /// (1,1) is an obstacle with bump wall.ogg. (1,3) is an obstacle without one. With hinder
        /// mode off, the cursor walks onto the wall at (0,1). With it on, Up from (0,0) and from
        /// (1,0) stays put, the second playing the cell's wall.ogg. Ctrl+Up still runs through
        /// (1,1) to (1,3), so only single steps bump.
        /// </summary>
        [Fact]
        public void F12HinderModeBumpsBackFromObstaclesOnSingleStepsOnly()
        {
            Open(m => { m.path[1, 1].hinder = false; m.path[1, 1].bump = "wall.ogg"; m.path[1, 3].hinder = false; });
            Key(Keys.Up);
            Assert.Contains("play sound/foot/bound.ogg", Output());
            Assert.Equal(new[] { 0, 1 }, At);
            Key(Keys.Down);
            Key(Keys.F12);
            Assert.Contains("阻碍模式开启", Output());
            Key(Keys.Up);
            Assert.Equal(new[] { 0, 0 }, At);
            Key(Keys.Right);
            Key(Keys.Up);
            Assert.Contains("play sound/foot/wall.ogg", Output());
            Assert.Equal(new[] { 1, 0 }, At);
            Key(Keys.Control | Keys.Up);
            Assert.Equal(new[] { 1, 3 }, At);
            Key(Keys.F12);
            Assert.Contains("阻碍模式关闭", Output());
        }

        /// <summary>
        /// (2,2) is null. With F11 on, the Alt+Z jump there plays foot/nil.ogg. With it off,
        /// stepping back onto it plays the map's land footstep. Each coordinate prompt is answered
        /// through its NumericUpDown named number.
        /// </summary>
        [Fact]
        public void F11GivesEmptyCellsTheNilFootstepAndAltZJumpsToTypedCoordinates()
        {
            Open(m => m.path[2, 2] = null);
            Say(Keys.F11, "空坐标特殊音效开启");
            Key(Keys.Alt | Keys.Z);
            Reply("x坐标", f => ((NumericUpDown)f.Controls.Find("number", true)[0]).Value = 2);
            Reply("y坐标", f => ((NumericUpDown)f.Controls.Find("number", true)[0]).Value = 2);
            WaitFor(() => At[0] == 2 && At[1] == 2);
            WaitFor(() => Output().Contains("play sound/foot/nil.ogg"));
            Say(Keys.F11, "空坐标特殊音效关闭");
            Key(Keys.Left);
            // Drains the sound of the step away, so the assertion sees only the step back onto
            // (2,2).
            Output();
            Key(Keys.Right);
            Assert.Contains("play sound/foot/land.ogg", Output());
        }

        static bool Sel(int x, int y) => Ui(() => form.Table.sels[x, y]);
        /// <summary>
        /// The null-conditional makes the count 0 when the grid has no selection array yet.
        /// </summary>
        static int Sels => Ui(() => form.Table.sels?.Cast<bool>().Count(b => b) ?? 0);

        /// <summary>
        /// Space toggles the mark on 井 and speaks it with the cell. Ctrl+Return marks two corners,
        /// the first with x.ogg and the second with y.ogg, selecting their rectangle. Escape clears
        /// the selection and Ctrl+A selects every cell.
        /// </summary>
        [Fact]
        public void SpaceCtrlEnterRectanglesCtrlAAndEscSelectCells()
        {
            Open();
            Key(Keys.Right);
            Say(Keys.Space, "井（选中）");
            Key(Keys.Right);
            Say(Keys.Left, "（选中）");
            Say(Keys.Space, "井（未选中）");
            Assert.Equal(0, Sels);
            Key(Keys.Control | Keys.Return);
            Assert.Contains("play sound/x.ogg", Output());
            Key(Keys.Up);
            Key(Keys.Up);
            Key(Keys.Right);
            Key(Keys.Control | Keys.Return);
            Assert.Contains("play sound/y.ogg", Output());
            // Corners (1,0) and (2,2) span x 1..2 by y 0..2, which is 2 × 3 = 6 cells. (0,0) and
            // (3,2) lie just outside.
            Assert.Equal(6, Sels);
            Assert.True(Sel(1, 0) && Sel(2, 2) && !Sel(0, 0) && !Sel(3, 2));
            Say(Keys.Escape, "取消已选中坐标");
            Assert.Equal(0, Sels);
            Say(Keys.Control | Keys.A, "坐标全选");
            Assert.Equal(16, Sels);
        }

        /// <summary>
        /// Enter on (1,0) opens the cell as key=value text. Appended lines change only their
        /// fields, so foot stays grass.ogg. Backspace resets the cell from typed text, emptying
        /// foot and brief. Delete makes the cell null, and Enter on the null cell creates it again
        /// from the typed text.
        /// </summary>
        [Fact]
        public void EnterEditsTheCellsDataBackspaceResetsItDeleteEmptiesIt()
        {
            Open();
            Key(Keys.Right);
            Key(Keys.Return);
            Reply("编辑井", f => { Assert.Contains("foot=grass.ogg", f.Controls.Find("text", true)[0].Text); f.Controls.Find("text", true)[0].Text += "\nname=泉\nbrief=甜"; });
            WaitFor(() => Cell(1, 0).name == "泉");
            Assert.Equal("grass.ogg", Ui(() => Cell(1, 0).foot));
            Key(Keys.Back);
            Type("坐标初始化", "name=石");
            WaitFor(() => Cell(1, 0).name == "石");
            Assert.Equal("", Ui(() => Cell(1, 0).foot + Cell(1, 0).brief));
            Key(Keys.Delete);
            Assert.Null(Cell(1, 0));
            Assert.Contains("play sound/delete.ogg", Output());
            Key(Keys.Left);
            Key(Keys.Right);
            Key(Keys.Return);
            Type("编辑", "name=新");
            WaitFor(() => Cell(1, 0)?.name == "新");
        }

        /// <summary>
        /// Two Space-selected cells take label=石 from one prompt. Their other fields (brief 旧, name
        /// 井) and the unselected (2,0) keep their values, and the selection is cleared. Backspace
        /// then resets only the Ctrl+Return rectangle (1,0) to (1,1). Delete empties only the two
        /// Space-selected cells.
        /// </summary>
        [Fact]
        public void EnterBackspaceAndDeleteOnASelectionActOnEverySelectedCellOnly()
        {
            Open(m => m.path[0, 0].brief = "旧");
            Key(Keys.Space);
            Key(Keys.Right);
            Key(Keys.Space);
            Key(Keys.Return);
            Type("请输入坐标数据", "label=石");
            WaitFor(() => Cell(0, 0).label == "石" && Cell(1, 0).label == "石");
            Assert.Equal("旧井", Ui(() => Cell(0, 0).brief + Cell(1, 0).name + Cell(2, 0).label));
            Assert.Equal(0, Sels);
            Key(Keys.Control | Keys.Return);
            Key(Keys.Up);
            Key(Keys.Control | Keys.Return);
            Key(Keys.Back);
            Type("坐标初始化", "name=土");
            WaitFor(() => Cell(1, 1).name == "土" && Cell(1, 0).name == "土");
            // The reset cleared foot and label of (1,0), so the string is just the untouched brief
            // of (0,0).
            Assert.Equal("旧", Ui(() => Cell(1, 0).foot + Cell(1, 0).label + Cell(0, 0).brief));
            Key(Keys.Space);
            Key(Keys.Down);
            Key(Keys.Space);
            Key(Keys.Delete);
            Assert.True(Ui(() => Cell(1, 0) == null && Cell(1, 1) == null && Cell(0, 0) != null));
            Assert.Equal(0, Sels);
        }

        /// <summary>
        /// Presses the key, then types the text into the dialog with the given title.
        /// </summary>
        static void Edit(Keys k, string title, string text)
        {
            Key(k);
            Type(title, text);
        }

        /// <summary>
        /// Each key edits one field of the cursor cell (1,0). c is read once and checked after
        /// later edits, so those edits change the same cell object rather than replacing it.
        /// </summary>
        [Fact]
        public void FieldAndScriptKeysEditTheCursorCell()
        {
            Open();
            Key(Keys.Right);
            Edit(Keys.Control | Keys.M, "新标签", "well");
            Edit(Keys.Alt | Keys.B, "井简介编辑", "深");
            Edit(Keys.Alt | Keys.J, "井脚步声编辑", "wall.ogg");
            // Drains earlier output so the next assertion sees the voice edit itself playing
            // loop/drip.ogg.
            Output();
            Edit(Keys.Alt | Keys.V, "well坐标音效编辑", "drip.ogg");
            Assert.Contains("play loop/drip.ogg", Output());
            Edit(Keys.Alt | Keys.Return, "井回车交互编辑", "say\t到井边");
            // The text is split at the newline, so Event becomes {a, b}.
            Edit(Keys.Alt | Keys.E, "井事件编辑", "a\nb");
            // F5=say\thi#x binds F5 to commands split at #, giving {"say\thi", "x"}.
            Edit(Keys.Control | Keys.K, "井快捷键编辑", "F5=say\thi#x");
            Edit(Keys.Control | Keys.N, "新名称", "古井");
            var c = Cell(1, 0);
            Assert.Equal("well 古井 深 wall.ogg drip.ogg say\t到井边 a b", Ui(() => string.Join(" ", c.label, c.name, c.brief, c.foot, c.voice, c.enter[0], string.Join(" ", c.Event))));
            Assert.Equal(new[] { "say\thi", "x" }, Ui(() => c.key.find(Keys.F5).array));
            Edit(Keys.Control | Keys.Shift | Keys.M, "新标签和名称", "泉");
            Assert.Equal("泉泉", Ui(() => c.label + c.name));
            // After the bump sound is set, hinder is false, which marks an obstacle. Ctrl+L then
            // toggles it, speaking 不阻碍 as it turns true and 阻碍 as it turns false.
            Edit(Keys.Alt | Keys.L, "泉障碍物音效编辑", "wall.ogg");
            Assert.False(Ui(() => c.hinder));
            Say(Keys.Control | Keys.L, "不阻碍");
            Assert.True(Ui(() => c.hinder));
            Say(Keys.Control | Keys.L, "阻碍");
            Assert.False(Ui(() => c.hinder));
        }

        /// <summary>
        /// Two Ctrl+Return corners select (0,0) to (2,0), including the null (2,0). Each field key
        /// then applies one prompt to all three cells.
        /// </summary>
        [Fact]
        public void FieldKeysOnASelectionSetEveryCellFromOnePrompt()
        {
            Open(m => m.path[2, 0] = null);
            Key(Keys.Control | Keys.Return);
            Key(Keys.Right);
            Key(Keys.Right);
            Key(Keys.Control | Keys.Return);
            foreach (var (k, title, text) in new[] { (Keys.Control | Keys.M, "标签编辑", "L"), (Keys.Control | Keys.N, "名称编辑", "N"), (Keys.Alt | Keys.B, "简介编辑", "B"),
                (Keys.Alt | Keys.J, "脚步声编辑", "J"), (Keys.Alt | Keys.V, "坐标音效编辑", "V"), (Keys.Alt | Keys.L, "障碍物音效编辑", "W"),
                (Keys.Alt | Keys.Return, "回车事件的修改", "R"), (Keys.Alt | Keys.E, "触发事件的修改", "E"), (Keys.Control | Keys.K, "快捷键的修改", "F6=K") })
            {
                // Reselects x 0..2 on row 0 before every key, because each edit clears the
                // selection.
                Ui(() => form.Table.setSel(true, 0, 0, 2, 0));
                Edit(k, title, text);
            }
            for (int x = 0; x < 3; x++)
            {
                var c = Cell(x, 0);
                // All three cells, including the formerly null (2,0), hold every value. data_key
                // keeps the raw F6=K line, key has it parsed to {K}, and hinder is False after the
                // bump sound was set.
                Assert.Equal("L N B J V W R E F6=K False K", Ui(() => string.Join(" ", c.label, c.name, c.brief, c.foot, c.voice, c.bump, c.enter[0], c.Event[0], c.data_key[0], c.hinder, c.key.find(Keys.F6).array?[0])));
            }
            // (3,0) lies outside the selection and keeps its empty label.
            Assert.Equal("", Ui(() => Cell(3, 0).label));
            Ui(() => form.Table.setSel(true, 0, 0, 1, 0));
            Key(Keys.Control | Keys.L);
            // On a selection, Ctrl+L asks through a list. Choosing 是 sets hinder true on both
            // selected cells, while (2,0) outside keeps false.
            Reply("障碍物状态", f => ((ListBox)f.Controls.Find("list", true)[0]).SelectedItem = "是");
            WaitFor(() => Cell(0, 0).hinder && Cell(1, 0).hinder);
            Assert.False(Ui(() => Cell(2, 0).hinder));
            Ui(() => form.Table.setSel(true, 0, 0, 1, 0));
            Edit(Keys.Control | Keys.Shift | Keys.M, "名称和标签编辑", "同");
            Assert.Equal("同同", Ui(() => Cell(1, 0).label + Cell(1, 0).name));
        }

        static string Clip => Ui(() => Clipboard.GetText());

        /// <summary>
        /// Ctrl+V with nothing copied plays no copy sound and changes nothing. Shift+C puts the
        /// cursor's place on the clipboard as a tab-separated qt line with map label and
        /// coordinates. Ctrl+V still pastes 井 after that, so the copied cell is held apart from the
        /// clipboard text.
        /// </summary>
        [Fact]
        public void CtrlCCopiesACellCtrlVPastesItOntoTheCursorOrEverySelectedCellShiftCCopiesItsPlace()
        {
            Open(m => m.path[1, 0].brief = "深");
            Key(Keys.Control | Keys.V);
            Assert.DoesNotContain("copy.ogg", Output());
            Assert.Equal("", Ui(() => Cell(0, 0).name));
            Key(Keys.Right);
            Key(Keys.Control | Keys.C);
            Key(Keys.Shift | Keys.C);
            Assert.Equal("qt\t村\t1\t0", Clip);
            Key(Keys.Up);
            Key(Keys.Control | Keys.V);
            Assert.Contains("play sound/copy.ogg", Output());
            Assert.Equal("井深grass.ogg", Ui(() => Cell(1, 1).name + Cell(1, 1).brief + Cell(1, 1).foot));
            Key(Keys.Control | Keys.A);
            Key(Keys.Control | Keys.V);
            // Pasting over all 16 cells gives the wall at (0,1) the data of 井, including hinder
            // true, and clears the selection. (0,0) and (0,1) are different objects, so each cell
            // gets its own copy.
            Assert.Equal("井井True", Ui(() => Cell(0, 1).name + Cell(3, 3).name + Cell(0, 1).hinder));
            Assert.Equal(0, Sels);
            Assert.False(Ui(() => Cell(0, 0) == Cell(0, 1)));
        }

        /// <summary>
        /// The entry under the cursor of the range list.
        /// </summary>
        static mapRange Range => Ui(() => form.RangeProgram.Cursor.obj);

        /// <summary>
        /// Shift+Return marks a start at (1,1) and an end at (2,2). While that pair is pending,
        /// cells inside it, such as (1,2), play l.ogg, and Ctrl+Shift+C copies it as x1,y1,x2,y2.
        /// Ctrl+Shift+Return turns the pair into a labelled range and enters range mode. Ctrl+J
        /// there sets the range's footstep.
        /// </summary>
        [Fact]
        public void ShiftEnterPairsBecomeARangeWithCtrlShiftEnterWhoseFootstepTheGridThenUses()
        {
            Open();
            Key(Keys.Right);
            Key(Keys.Up);
            Say(Keys.Shift | Keys.Return, "设置起点");
            Key(Keys.Right);
            Key(Keys.Up);
            Say(Keys.Shift | Keys.Return, "设置终点");
            Key(Keys.Left);
            Assert.Contains("play sound/l.ogg", Output());
            Key(Keys.Control | Keys.Shift | Keys.C);
            Assert.Equal("1,1,2,2", Clip);
            Key(Keys.Control | Keys.Shift | Keys.Return);
            Type("请输入此区域的标签", "泉边");
            Assert.True(Ui(() => form.InRangeMode));
            Say(Keys.Down, "泉边");
            Assert.Equal("1,1,2,2", Ui(() => string.Join(" ", Range.getRange())));
            Key(Keys.Control | Keys.J);
            Type("泉边脚步声编辑", "grass.ogg");
            Say(Keys.Escape, "地图编辑");
            Assert.False(Ui(() => form.InRangeMode));
            Key(Keys.Left);
            Key(Keys.Right);
            // Stepping back into (1,2) plays the range's grass footstep and no l.ogg, so the
            // pending pair was used up. Leaving to (0,2) plays land again.
            var heard = Output();
            Assert.Contains("play sound/foot/grass.ogg", heard);
            Assert.DoesNotContain("l.ogg", heard);
            Key(Keys.Control | Keys.Left);
            Assert.Contains("play sound/foot/land.ogg", Output());
        }

        /// <summary>
        /// Two marks followed by Shift+Esc empty startEndSel. A lone start plays no l.ogg, so only
        /// a complete pair marks cells. Shift+A replaces the pair with the whole grid 0,0,3,3,
        /// which contains (1,1).
        /// </summary>
        [Fact]
        public void ShiftEscDropsPendingPairsAndShiftASpansTheWholeGrid()
        {
            Open();
            Key(Keys.Shift | Keys.Return);
            Key(Keys.Shift | Keys.Return);
            Say(Keys.Shift | Keys.Escape, "范围选择取消");
            Assert.Equal(0, Ui(() => form.startEndSel.Count));
            Key(Keys.Shift | Keys.Return);
            Key(Keys.Right);
            Assert.DoesNotContain("l.ogg", Output());
            Key(Keys.Shift | Keys.Return);
            Say(Keys.Shift | Keys.A, "范围全选");
            Key(Keys.Control | Keys.Shift | Keys.C);
            Assert.Equal("0,0,3,3", Clip);
            Key(Keys.Up);
            Assert.Contains("play sound/l.ogg", Output());
        }

        /// <summary>
        /// With no pending pair, Ctrl+Shift+Return only enters range mode and speaks 范围编辑. In the
        /// data text, range=0,0,1,1#3,3 separates areas with #, and the two-number area becomes the
        /// single-cell rectangle 3,3,3,3. Ctrl+U with 2,2 likewise leaves the one area 2,2,2,2.
        /// </summary>
        [Fact]
        public void TheRangeListEditsDataScriptsBriefRangeAndKeysAndSharesTheListKeys()
        {
            Open();
            Say(Keys.Control | Keys.Shift | Keys.Return, "范围编辑");
            Say(Keys.Escape, "地图编辑");
            Key(Keys.Shift | Keys.A);
            Key(Keys.Control | Keys.Shift | Keys.Return);
            Type("区域的标签", "全村");
            Key(Keys.Down);
            Key(Keys.Return);
            Reply("全村数据编辑", f => { var t = f.Controls.Find("text", true)[0]; Assert.Contains("range=0,0,3,3", t.Text); t.Text = "name=村子\nfoot=wall.ogg\nrange=0,0,1,1#3,3"; });
            Assert.Equal("村子 wall.ogg 0,0,1,1 3,3,3,3", Ui(() => string.Join(" ", Range.name, Range.foot, string.Join(" ", Range.getRange()))));
            Edit(Keys.Control | Keys.B, "全村简介编辑", "静");
            Edit(Keys.Control | Keys.E, "全村触发事件编辑", "say\t到了");
            Edit(Keys.Control | Keys.Return, "全村回车事件编辑", "a\nb");
            Edit(Keys.Control | Keys.U, "全村范围编辑", "2,2");
            Assert.Equal("静 say\t到了 a b 2,2,2,2", Ui(() => string.Join(" ", Range.brief, Range.funcs["event"][0], string.Join(" ", Range.funcs["enter"]), Range.getRange()[0])));
            Key(Keys.Control | Keys.K);
            // Ctrl+K first asks for a key. OnKeyDown of the control named key is invoked by
            // reflection with F7, and then the F7 command prompt opens.
            Reply("请按下要修改的键", f => typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f.Controls.Find("key", true)[0], new object[] { new KeyEventArgs(Keys.F7) }));
            Type("F7指令编辑", "say\tF7");
            Assert.Equal(new[] { "say\tF7" }, Ui(() => Range.key.kv[Keys.F7]));
            Edit(Keys.Control | Keys.M, "新标签", "东村");
            // Home moves to the first entry and speaks its new label.
            Say(Keys.Home, "东村");
            Key(Keys.Delete);
            Assert.Equal(0, Ui(() => form.RangeProgram.Cursor.count));
            // In range mode, Alt+F4 only leaves range mode and the form stays open.
            Key(Keys.Alt | Keys.F4);
            Assert.False(Ui(() => form.InRangeMode || form.IsDisposed));
        }

        /// <summary>
        /// F5 and F6 are bound directly in the range's dictionary. Ctrl+Shift+K opens a temp_Form
        /// list whose keyaction takes the keys. Shift+C copies the numeric Keys value, Return edits
        /// the commands, Delete leaves kv[F5] null and moves on to F6, and Escape closes the list.
        /// </summary>
        [Fact]
        public void TheKeyListMovesEditsCopiesDeletesAndClosesWithEsc()
        {
            Open();
            Key(Keys.Shift | Keys.A);
            Key(Keys.Control | Keys.Shift | Keys.Return);
            Type("区域的标签", "全村");
            Key(Keys.Down);
            Ui(() => { Range.key.kv[Keys.F5] = new[] { "a" }; Range.key.kv[Keys.F6] = new[] { "b" }; });
            Key(Keys.Control | Keys.Shift | Keys.K);
            temp_Form list = null;
            WaitFor(() => (list = Application.OpenForms.OfType<temp_Form>().LastOrDefault(f => f.Visible)) != null);
            Spoken("全村快捷键列表");
            Action<Keys> to = k => list.keyaction(k);
            Ui(() => GameScripts.says = "");
            Press(Keys.Down, to);
            Spoken("F6");
            Press(Keys.Shift | Keys.C, to);
            Assert.Equal(((int)Keys.F6).ToString(), Clip);
            Press(Keys.Return, to);
            Type("F6指令编辑", "c\nd");
            Assert.Equal(new[] { "c", "d" }, Ui(() => Range.key.kv[Keys.F6]));
            Press(Keys.Up, to);
            Spoken("F5");
            Press(Keys.Delete, to);
            Assert.Null(Ui(() => Range.key.kv[Keys.F5]));
            Spoken("F6");
            Press(Keys.Escape, to);
            // The grid editor takes keys again (is enabled) once the list has closed.
            WaitFor(() => form.Enabled && !list.Visible);
            Say(Keys.Escape, "地图编辑");
        }

        /// <summary>
        /// Ctrl+S writes the game to data\game.dat, read back here with storage.read, including the
        /// new name and the Alt+Q change script. Outside range mode, Alt+F4 disposes the form, and
        /// Home on the map list then speaks the map.
        /// </summary>
        [Fact]
        public void CtrlSSavesAltQEditsTheChangeScriptAltF4ClosesBackToTheMapList()
        {
            Open();
            Key(Keys.Right);
            Edit(Keys.Control | Keys.N, "新名称", "泉");
            Edit(Keys.Alt | Keys.Q, "村切图事件编辑", "say\t进村");
            Say(Keys.Control | Keys.S, "保存成功");
            var saved = storage.read<game>(@"data\game.dat").maps[0];
            Assert.Equal("泉", saved.path[1, 0].name);
            Assert.Equal(new[] { "say\t进村" }, saved.qt_waying);
            Key(Keys.Alt | Keys.F4);
            Assert.True(Ui(() => form.IsDisposed));
            Press(Keys.Home, k => GameScripts.BackgroundForm.editors[0].Item2(k));
            Spoken("村；");
        }

        /// <summary>
        /// Ctrl+Q starts play on the cursor cell (1,1) and runs the map's change script. The played
        /// map is a different object from CurrentMap, so play does not touch the map being edited.
        /// </summary>
        [Fact]
        public void CtrlQPlayTestsTheMapFromTheCursorCell()
        {
            Open(m => m.qt_waying = new[] { "tts\t进村了" });
            Key(Keys.Right);
            Key(Keys.Up);
            Key(Keys.Control | Keys.Q);
            Spoken("进村了");
            Assert.Equal("map 村 1 1 False", Ui(() => string.Join(" ", GameScripts.SaveState.scene, GameScripts.SaveState.map.label, GameScripts.SaveState.x, GameScripts.SaveState.y, form.CurrentMap == GameScripts.SaveState.map)));
        }
    }
}
