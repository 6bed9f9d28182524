/*
 * Drives the editor window through key presses and scripted dialog replies, then checks the game
 * data, spoken text and sound output. Key feeds each key to the form's non-public ProcessCmdKey by
 * reflection. It turns any exception, including one thrown later by an async handler, into a
 * failure at that key. Open resets that state, starts a game and tabs to one editor by its index.
 * Dialog helpers answer prompts by title, filling named controls before replying, so each test
 * must answer prompts in the order the editor raises them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static 流光游戏编辑器.Tests.GameHost;

namespace 流光游戏编辑器.Tests
{
    public class EditorTests : GameTest
    {
        /// <summary>
        /// Looked up once for the class; NonPublic | Instance finds the protected override on
        /// Form_program. Key invokes it with an empty Message, so handlers see only the key data,
        /// and its bool return is ignored.
        /// </summary>
        static readonly MethodInfo cmd = typeof(Form_program).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Read anew on each use, so after a restart it gives the form of the new game, not the
        /// disposed one.
        /// </summary>
        static Form_program Ed => GameScripts.BackgroundForm;

        /// <summary>
        /// Holds the latest exception text, and null means nothing has failed. Key and Catching set
        /// it, and only Open clears it, so one failure fails the assertion at every later key until
        /// the next Open.
        /// </summary>
        static string thrown;

        /// <summary>A key pressed in the editor window; a key that threw fails the test at the next key.</summary>
        static void Key(Keys k)
        {
            Press(k, key =>
            {
                // Catching is installed for the duration of the call, so awaits inside
                // ProcessCmdKey capture it as their context. The original context is put back
                // right after, so only continuations started during this call are wrapped.
                var ui = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(new Catching(ui));
                // Reflection wraps what the handler throws in a TargetInvocationException. The
                // inner exception's ToString keeps its type, message and stack trace for the
                // assertion message.
                try { cmd.Invoke(Ed, new object[] { new Message(), key }); } catch (TargetInvocationException e) { thrown = e.InnerException.ToString(); }
                SynchronizationContext.SetSynchronizationContext(ui);
            });
            Ui(() => { });
            // On failure the stored exception text becomes the assertion message, showing where
            // the handler broke.
            Assert.True(thrown == null, thrown);
        }

        /// <summary>Mono drops what an async key handler throws once it is posted back to the UI thread; this keeps it.</summary>
        class Catching : SynchronizationContext
        {
            readonly SynchronizationContext ui;
            public Catching(SynchronizationContext ui) { this.ui = ui; }
            /// <summary>
            /// Only Post is overridden. The callback is re-posted to the wrapped context inside a
            /// try, and state travels in the closure, so the null passed on is unused. An exception
            /// lands in thrown, replacing any earlier text, instead of escaping into the message
            /// loop. Send keeps the base behaviour.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => ui.Post(_ => { try { d(state); } catch (Exception e) { thrown = e.ToString(); } }, null);
        }

        /// <summary>
        /// Xlib's XSetInputFocus takes the display connection, the target window, a revert mode and
        /// a time. Focus passes the display handle read from a private static field of Mono's X11
        /// driver, so the request uses the connection that owns the form's window. Reading f.Handle
        /// creates the window if it does not exist yet.
        /// </summary>
        [DllImport("libX11")]
        static extern int XSetInputFocus(IntPtr display, IntPtr window, int revert, IntPtr time);

        /// <summary>Gives a window the X input focus, as a window manager does for the window the user works in.</summary>
        static int Focus(Form f) => XSetInputFocus((IntPtr)typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("DisplayHandle", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null), f.Handle, 2, IntPtr.Zero);

        /// <summary>Starts the game, waits for the editor and switches to the given editor with Tab.</summary>
        static void Open(game g, int editor = 0, Action<string> prepare = null)
        {
            // Cleared first so an exception stored by an earlier test does not fail this one at
            // its first key.
            thrown = null;
            Start(g, prepare);
            // Waits for a visible, live editor. The loop that follows presses Tab until Ed.current
            // equals the index, so editor must be a value the Tab cycle reaches. Here 0 is maps, 1
            // plots, 2 panels, 3 roles, 4 skills and 5 triggers.
            WaitFor(() => Ed != null && !Ed.IsDisposed && Ed.Visible);
            while (Ui(() => Ed.current) != editor) Key(Keys.Tab);
        }

        /// <summary>
        /// Names are read and joined with commas, so the order can be checked as one string such as
        /// "2,4,1,3".
        /// </summary>
        static string Names<T>(List<T> list) where T : every<T> => Ui(() => string.Join(",", list.Select(o => o.name)));

        /// <summary>
        /// Each plot's text is its name plus 的话, which the F2 test expects back as "bgm\t序的话".
        /// </summary>
        static game Plots(params string[] names)
        {
            var g = new game();
            foreach (var n in names) g.plots.Add(Plot(n, n + "的话"));
            return g;
        }

        /// <summary>Answers a file dialog of Mono (Save As or Open) with a full path.</summary>
        static void PickFile(string title, string path) => Reply(title, f =>
        {
            // The first DropDown combo box is taken as the file name box; a full path typed there
            // avoids walking folders. First throws if no such box exists.
            f.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            // Save As confirms with a Save button and Open with an Open button, and whichever is
            // present is clicked.
            f.Controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
        });

        /// <summary>A key pressed in a control of a dialog (its KeyDown handlers run).</summary>
        static void KeyIn(Func<Control> control, Keys k, Action then = null) => Press(k, key => { typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control(), new object[] { new KeyEventArgs(key) }); then?.Invoke(); });

        /// <summary>
        /// ok goes to Answer unchanged; the import test passes false when it leaves the Open dialog
        /// without a file.
        /// </summary>
        static void Reply(string title, Action<Form> fill = null, bool ok = true) => Answer(title, fill, ok);

        /// <summary>
        /// Sets the first control named text at any depth; Find(..., true)[0] throws if the dialog
        /// has none.
        /// </summary>
        static void Say(string title, string text) => Reply(title, f => f.Controls.Find("text", true)[0].Text = text);

        /// <summary>
        /// Replies to each title in turn with nothing filled in, keeping the prompt's default. The
        /// titles must be listed in the order the dialogs appear.
        /// </summary>
        static void Accept(params string[] titles) { foreach (var t in titles) Reply(t); }

        /// <summary>
        /// item is matched against the entries of the control named list.
        /// </summary>
        static void Choose(string title, string item) => Reply(title, f => ((ListBox)f.Controls.Find("list", true)[0]).SelectedItem = item);

        /// <summary>
        /// Matches by substring, so "原始数据" also finds a title with a role name before it. It
        /// returns null when no visible form matches, and with several matches the last one in
        /// OpenForms wins.
        /// </summary>
        static Form Dialog(string title) => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Text.Contains(title));

        [Fact]
        public void APlotMadeWithCtrlNAndSavedWithCtrlSPlaysOnTheNextStart()
        {
            Open(new game());
            // Shift+Tab from the first editor wraps round to the last one, spoken 开关. Two Tabs
            // then reach the plot editor at index 1.
            Key(Keys.Shift | Keys.Tab);
            Spoken("开关");
            Key(Keys.Tab);
            Key(Keys.Tab);
            Spoken("剧情");
            Key(Keys.Control | Keys.N);
            // Accepting the name prompt unchanged gives the new plot the name main, spoken once
            // its init text is entered.
            Accept("请输入此剧情的名称");
            Say("剧情初始化", "新的开场\n第二句");
            Spoken("main");
            Key(Keys.Control | Keys.S);
            Spoken("保存成功");
            // The path is taken before the restart. The second Start gets no game, and its prepare
            // step copies that saved file into the new folder, so the plot can only come from what
            // Ctrl+S wrote.
            var saved = Path.Combine(Folder, "data", "game.dat");
            Assert.True(File.Exists(Path.Combine(Folder, "data", "game.ini")));
            Start(null, dir => File.Copy(saved, Path.Combine(dir, "data", "game.dat")));
            Assert.Equal("main", GameScripts.Game.plots[0].name);
            Spoken("新的开场");
        }

        [Fact]
        public void MovingSpeaksEachItemWithItsBrowseSoundAndStopsAtTheEnds()
        {
            var g = new game();
            g.role.Add(new roles { label = "甲", brief = "第一", voice = "a" });
            g.role.Add(new roles { label = "乙", brief = "第二", lv = 3, voice = "b" });
            // Only role 乙, with voice b, has a browse sound, and br.dat is created as a file under
            // data/dat. Ogg takes backslash paths while Output reports forward slashes.
            Open(g, 3, dir => { Ogg(dir, @"sound\role\b\browse.ogg"); Directory.CreateDirectory(dir + "/data/dat"); File.WriteAllText(dir + "/data/dat/br.dat", "x"); });
            Key(Keys.Down);
            Spoken("乙；\nlv：3；\n第二");
            Assert.Contains("play sound/role/b/browse.ogg", Output());
            // Down on the last item keeps the cursor there and plays data/dat/br.dat instead of a
            // role sound.
            Key(Keys.Down);
            Assert.Contains("play data/dat/br.dat", Output());
            Key(Keys.Up);
            Spoken("甲");
        }

        [Fact]
        public void FoldersOpenWithEnterAndBackspaceClimbsOneLevelAtATime()
        {
            Open(Plots("一"), 1);
            Key(Keys.Control | Keys.Shift | Keys.N);
            Say("新建文件夹", "外");
            Spoken("外");
            Key(Keys.Enter);
            Key(Keys.Control | Keys.Shift | Keys.N);
            Say("新建文件夹", "内");
            Spoken("内");
            Key(Keys.Enter);
            Key(Keys.Control | Keys.Shift | Keys.N);
            Say("新建文件夹", "深");
            Spoken("深");
            // The three folders are nested by pressing Enter on each new one. Each Backspace
            // leaves one level and speaks the folder the cursor returns to.
            Key(Keys.Back);
            Spoken("内");
            Key(Keys.Back);
            Spoken("外");
            Key(Keys.Back);
            // At the top level the new folder 外 sits after the plot 一, and Down does not go past
            // it.
            Key(Keys.Down);
            Spoken("外");
            Key(Keys.Up);
            Spoken("一");
        }

        [Fact]
        public void CtrlFFindsTheNextLabelAndRenameKeysEditLabelNameOrBoth()
        {
            var g = new game();
            g.maps.AddRange(new[] { Map("村庄", 1, 1), Map("山路", 1, 1), Map("森林", 1, 1), Map("山洞", 1, 1) });
            Open(g);
            // The first search for 山 stops at 山路, the first label containing it. Accepting the
            // second prompt unchanged searches on from there, skips 森林 and stops at 山洞.
            Key(Keys.Control | Keys.F);
            Say("查找", "山");
            Spoken("山路");
            Key(Keys.Control | Keys.F);
            Accept("查找");
            Spoken("山洞");
            Key(Keys.Control | Keys.M);
            Say("请输入此项目的新标签", "洞穴");
            // The name prompt's title already shows the new label 洞穴, so the Ctrl+M change has
            // applied before Shift+M opens.
            Key(Keys.Shift | Keys.M);
            Say("请输入洞穴的新名称", "黑洞");
            WaitFor(() => GameScripts.Game.maps[3].label == "洞穴" && GameScripts.Game.maps[3].name == "黑洞");
            // Ctrl+Shift+M sets label and name to one value.
            Key(Keys.Control | Keys.Shift | Keys.M);
            Say("洞穴名称标签编辑", "石窟");
            WaitFor(() => GameScripts.Game.maps[3].label == "石窟" && GameScripts.Game.maps[3].name == "石窟");
        }

        [Fact]
        public void SelectionKeysMarkItemsAndDeleteRemovesTheMarkedOrTheCurrent()
        {
            Open(Plots("1", "2", "3", "4", "5"), 1);
            var plots = Ui(() => GameScripts.Game.plots);
            string Sel() => Ui(() => string.Concat(plots.Select(p => p.sel ? "x" : "-")));
            // The cursor starts on 1 and Space marks it. Shift+Down from 2 then marks 2 and 3 and
            // ends on 3.
            Key(Keys.Space);
            Spoken("选中");
            Key(Keys.Down);
            Key(Keys.Shift | Keys.Down);
            Spoken("3 （已选中）");
            Assert.Equal("xxx--", Sel());
            // Ctrl+Shift+A inverts the marks, Shift+A clears them and Ctrl+A marks all.
            Key(Keys.Control | Keys.Shift | Keys.A);
            Assert.Equal("---xx", Sel());
            Key(Keys.Shift | Keys.A);
            Assert.Equal("-----", Sel());
            Key(Keys.Control | Keys.A);
            Assert.Equal("xxxxx", Sel());
            Key(Keys.Shift | Keys.A);
            // Shift+End marks from the cursor on 3 to the end and leaves the cursor on 5. After Up
            // it is on 4, so Shift+Home marks 1 to 4 and leaves the cursor on 1.
            Key(Keys.Shift | Keys.End);
            Assert.Equal("--xxx", Sel());
            Key(Keys.Shift | Keys.A);
            Key(Keys.Up);
            Key(Keys.Shift | Keys.Home);
            Assert.Equal("xxxx-", Sel());
            // Space on 1 toggles its mark off.
            Key(Keys.Space);
            Assert.Equal("-xxx-", Sel());
            Key(Keys.Alt | Keys.PageDown);
            Assert.Equal("xxxxx", Sel());
            Key(Keys.Shift | Keys.A);
            Key(Keys.Home);
            Key(Keys.Space);
            Key(Keys.Down);
            Key(Keys.Down);
            Key(Keys.Space);
            // With 1 and 3 marked, Delete removes both and the cursor stays at index 2, now on 5.
            // With nothing marked, the next Delete removes the current item.
            Key(Keys.Delete);
            Assert.Equal("2,4,5", Names(plots));
            Spoken("5");
            Key(Keys.Delete);
            Assert.Equal("2,4", Names(plots));
        }

        [Fact]
        public void SwapCutAndPasteKeepTheOrderAndEachPasteIsANewCopy()
        {
            Open(Plots("1", "2", "3", "4"), 1);
            var plots = Ui(() => GameScripts.Game.plots);
            // Shift+PageDown swaps the current item with the next, and the cursor moves with it,
            // so 1 is still spoken.
            Key(Keys.Shift | Keys.PageDown);
            Spoken("1");
            Assert.Equal("2,1,3,4", Names(plots));
            Key(Keys.Shift | Keys.PageUp);
            Assert.Equal("1,2,3,4", Names(plots));
            Key(Keys.Space);
            Key(Keys.Down);
            Key(Keys.Down);
            Key(Keys.Space);
            // Cutting 1 and 3 leaves the cursor on 4. A paste inserts the clipboard after the
            // current item in its original order and puts the cursor on the first pasted item.
            Key(Keys.Control | Keys.X);
            Assert.Equal("2,4", Names(plots));
            Key(Keys.Control | Keys.V);
            Assert.Equal("2,4,1,3", Names(plots));
            Spoken("1");
            // The second paste goes after the first 1, giving 2,4,1,[1,3],3. Its items are new
            // objects, not the ones already in the list.
            Key(Keys.Control | Keys.V);
            Assert.Equal("2,4,1,1,3,3", Names(plots));
            Assert.NotSame(Ui(() => plots[2]), Ui(() => plots[3]));
            Key(Keys.Home);
            Spoken("2");
            // With nothing marked, Ctrl+C copies the current item only, and afterwards no item is
            // left marked.
            Key(Keys.Control | Keys.C);
            Key(Keys.Control | Keys.V);
            Assert.Equal("2,2,4,1,1,3,3", Names(plots));
            Assert.False(Ui(() => plots.Any(p => p.sel)));
        }

        [Fact]
        public void ExportWritesTheSelectionToAFileAndImportAppendsIt()
        {
            Open(Plots("1", "2", "3"), 1);
            var plots = Ui(() => GameScripts.Game.plots);
            var file = Path.Combine(Folder, "out.dat");
            Key(Keys.Down);
            Key(Keys.Space);
            Key(Keys.Control | Keys.I);
            PickFile("Save As", file);
            Accept("提示");
            Assert.False(Ui(() => plots[1].sel));
            Assert.Equal("2", string.Join(",", EditorTools.storage.read<List<PlotScript>>(file).Select(p => p.name)));
            // Ctrl+O appends the file's plots to the end of the list.
            Key(Keys.Control | Keys.O);
            PickFile("Open", file);
            Accept("提示");
            Assert.Equal("1,2,3,2", Names(plots));
            Key(Keys.Control | Keys.O);
            // Cancelling the Open dialog raises a 警告 message and leaves the list as it was.
            Reply("Open", null, false);
            Accept("警告");
            Assert.Equal("1,2,3,2", Names(plots));
        }

        [Fact]
        public void KeyTablesBindACommandToAKeyAndListTheBoundKeys()
        {
            Open(new game { maps = { Map("村庄", 1, 1) } });
            Key(Keys.Control | Keys.K);
            // Ctrl+K asks for a key. F5 goes to the dialog's key control through its KeyDown
            // handlers, then the command is typed with a tab between the verb and its argument.
            KeyIn(() => Dialog("请按下要修改的键").Controls.Find("key", true)[0], Keys.F5);
            Say("指令编辑", "tts\t你好");
            // The null checks let the wait poll before the map key table or its F5 entry exists.
            WaitFor(() => GameScripts.Game.map_key?.kv[Keys.F5]?[0] == "tts\t你好");
            Key(Keys.Control | Keys.Shift | Keys.K);
            Spoken("地图总快捷键列表");
            temp_Form list = null;
            // The key list is a temp_Form. Keys go straight to its keyaction handler, not through
            // the editor's ProcessCmdKey.
            WaitFor(() => (list = Application.OpenForms.OfType<temp_Form>().FirstOrDefault(f => f.Visible)) != null);
            Press(Keys.Home, list.keyaction);
            Spoken("F5");
            Press(Keys.Enter, list.keyaction);
            Say("F5指令编辑", "tts\t再见");
            WaitFor(() => GameScripts.Game.map_key.kv[Keys.F5][0] == "tts\t再见");
            Press(Keys.Escape, list.keyaction);
            // The list has closed once the editor is enabled again: a disabled window takes no keys.
            WaitFor(() => Ed.Enabled && !list.Visible);
        }

        [Fact]
        public void MapEditorAddsAMapThroughItsPromptsResizesItAndEnterOpensItsGrid()
        {
            Open(new game());
            // These keys act on an empty map list and must not throw, which Key checks.
            Key(Keys.Control | Keys.Shift | Keys.M);
            Key(Keys.Shift | Keys.M);
            Key(Keys.Control | Keys.C);
            Key(Keys.Control | Keys.N);
            Accept("请输入地图的标签");
            Say("请输入地图的名称", "小屋");
            Say("请输入地图的简介", "一间小屋");
            Accept("请输入地图的脚步声", "请输入地图的bgm", "请输入地图的环境音");
            Say("请输入地图的x长度", "2");
            Say("请输入地图的y长度", "2");
            Accept("请选择是否默认生成边界");
            // Entering 2 by 2 yields x and y of 3 with the default foot sound land.ogg. After the
            // border prompt, hinder is set at [1,2] but not at [0,1] or [3,2].
            Spoken("地图1；\n一间小屋");
            var map = Ui(() => GameScripts.Game.maps.Single());
            Assert.Equal("小屋|land.ogg|3|3|False|True|False", Ui(() => $"{map.name}|{map.foot}|{map.x}|{map.y}|{map.path[0, 1].hinder}|{map.path[1, 2].hinder}|{map.path[3, 2].hinder}"));
            Key(Keys.Control | Keys.P);
            // The y of 1 is refused with an 错误 message, so y stays 3. x becomes 5 and the grid's
            // first dimension 6, and cell [3,1] has no hinder.
            Say("请输入地图的x长度", "4");
            Say("请输入地图的y长度", "1");
            Accept("错误");
            WaitFor(() => map.x == 5 && map.y == 3 && map.path.GetLength(0) == 6 && !map.path[3, 1].hinder);
            // Enter opens the grid form on the same map object, not a copy, and the test disposes
            // the form itself.
            Key(Keys.Enter);
            Form_map_modify grid = null;
            WaitFor(() => (grid = Application.OpenForms.OfType<Form_map_modify>().FirstOrDefault(f => f.Visible)) != null);
            Assert.Same(map, Ui(() => grid.CurrentMap));
            Ui(() => grid.Dispose());
        }

        [Fact]
        public void PlotEditorFindsTextInsideFoldersReplacesCountsAndPlays()
        {
            var g = new game();
            g.plots.Add(Plot("序章", "很久以前\n有一座山"));
            g.plots.Add(new PlotScript { name = "第一章", folder = new List<PlotScript> { Plot("甲", "平静的早晨"), Plot("乙", "宝藏在山洞里") } });
            Open(g, 1);
            // The text search looks inside folders and lands on 乙 in 第一章. Backspace leaves the
            // folder with the cursor on it, and Up moves to 序章.
            Key(Keys.Control | Keys.Shift | Keys.F);
            Say("请输入要查找的内容", "宝藏");
            Spoken("乙");
            Key(Keys.Back);
            Spoken("第一章");
            Key(Keys.Up);
            Key(Keys.Control | Keys.H);
            Reply("查找替换", f => { f.Controls.Find("find", true)[0].Text = "山"; f.Controls.Find("replace", true)[0].Text = "岭"; });
            // Only one 山 is counted, so 乙's text 宝藏在山洞里 is left as it was.
            Reply("提示", f => Assert.Equal("共替换了1处", f.Controls.Find("text", true)[0].Text));
            Assert.Equal("很久以前\n有一座岭", Ui(() => GameScripts.Game.plots[0].data));
            Key(Keys.Control | Keys.T);
            Spoken("共19字");
            Key(Keys.Q);
            Spoken("2");
            Key(Keys.Control | Keys.M);
            Say("请输入此项目的新标签", "开篇");
            // Ctrl+Q plays the current plot, and the running plot carries the label set just
            // before as its name.
            Key(Keys.Control | Keys.Q);
            Spoken("很久以前");
            Assert.Equal("开篇", Ui(() => GameScripts.SaveState.plot.name));
        }

        [Fact]
        public void PanelEditorAddsAPanelThroughItsPromptsAndCtrlQShowsIt()
        {
            Open(new game(), 2);
            Key(Keys.Control | Keys.N);
            Say("请输入此面板的名称", "菜单");
            Choose("请选择是否播放加载音效", "否");
            // An empty command and two init lines give a panel with no load sound, an empty load
            // voice and one item per line.
            Say("面板命令", "");
            Say("面板初始化", "开始游戏\n退出");
            Spoken("菜单");
            var panel = Ui(() => GameScripts.Game.panels.Single());
            Assert.Equal("False||2", Ui(() => $"{panel.load}|{panel.loadVoice}|{panel.items.Count}"));
            Key(Keys.Control | Keys.Q);
            Spoken("开始游戏");
            Assert.Equal(TargetKind.panel, Ui(() => GameScripts.SaveState.scene));
        }

        [Fact]
        public void RoleEditorCopiesCommandsAndRunsHeroFriendAndFight()
        {
            var g = new game();
            g.role.Add(FightTests.Role("勇者", "name=侠", "lv=1", "hp=100/100"));
            g.role.Add(FightTests.Role("伙伴", "name=友", "lv=1", "hp=50/50"));
            Open(g, 3);
            // Shift+C and Shift+E put a role line and an fr line for the current role's label on
            // the clipboard.
            Key(Keys.Shift | Keys.C);
            Assert.Equal("role\t勇者", Ui(() => Clipboard.GetText()));
            Key(Keys.Shift | Keys.E);
            Assert.Equal("fr\t勇者", Ui(() => Clipboard.GetText()));
            // Ctrl+Q makes the current role both the hero and the addressed role. Ctrl+W on the
            // next role adds it to the hero's friends.
            Key(Keys.Control | Keys.Q);
            WaitFor(() => GameScripts.SaveState.me.label == "勇者" && GameScripts.SaveState.ro_obj == GameScripts.SaveState.me);
            Key(Keys.Down);
            Key(Keys.Control | Keys.W);
            WaitFor(() => GameScripts.SaveState.me.Friend.our.Any(r => r.label == "伙伴"));
            Key(Keys.Control | Keys.N);
            // The defaults give the new role the label 角色3. Its raw data lines set name, lv and
            // hp, and Ctrl+E starts a fight against it.
            Accept("新角色的标签", "的名称", "请输入角色的音效", "请输入角色的简介");
            Say("角色3原始数据", "name=狼\nlv=1\nhp=20/20");
            Spoken("角色3");
            Key(Keys.Control | Keys.E);
            WaitFor(() => GameScripts.SaveState.scene == TargetKind.Front && GameScripts.FightRound.your.panel[0].name == "狼");
        }

        [Fact]
        public void SkillEditorAddsASkillLearnsItOnceAndPreviewsItsSounds()
        {
            Open(new game(), 4, dir => { foreach (var f in new[] { "make", "atk", "in" }) Ogg(dir, $@"sound\skill\fire\{f}.ogg"); });
            Key(Keys.Control | Keys.N);
            Say("请输入", "火球");
            Accept("请输入技能的名称", "请输入技能的简介");
            Say("请输入技能的音效", "fire");
            Say("请输入技能的出招时长", "10");
            Accept("请输入此技能的连击次数", "请输入此技能的连击时长", "请输入技能的命中次数", "请输入技能的命中间隔", "请输入技能的mp消耗", "请输入技能的hp消耗");
            Say("请输入技能的攻击力", "12");
            Accept("数据初始化");
            Spoken("火球");
            Assert.Equal("火球|10|12", Ui(() => string.Join("|", GameScripts.Game.skill.Select(k => $"{k.name}|{k.time}|{k.Attack}"))));
            // A hero is set by script first, so the skill keys have a role to act on.
            Ui(() => GameScripts.action("hero\t侠"));
            WaitFor(() => GameScripts.SaveState.ro_obj != null);
            // Pressing Ctrl+Q twice still leaves a single 火球 on the role.
            Key(Keys.Control | Keys.Q);
            Key(Keys.Control | Keys.Q);
            Assert.Single(Ui(() => GameScripts.SaveState.ro_obj.Skill.Where(k => k.label == "火球").ToList()));
            // Output is read once and the result dropped before Ctrl+W. The wait allows a longer
            // 3000 for the preview to reach in.ogg.
            Output();
            Key(Keys.Control | Keys.W);
            WaitFor(() => Output().Contains("sound/skill/fire/in.ogg"), 3000);
        }

        [Fact]
        public void SwitchEditorAddsRenamesTogglesSwapsAndDeletesTriggers()
        {
            Open(new game(), 5);
            var list = Ui(() => GameScripts.Game.triggers.varp);
            // Delete, Ctrl+Enter and Ctrl+M on an empty trigger list must not throw.
            Key(Keys.Delete);
            Key(Keys.Control | Keys.Enter);
            Key(Keys.Control | Keys.M);
            Key(Keys.Control | Keys.N);
            Accept("请输入新触发器的名称");
            // Accepting the default name gives 触发器1, and choosing 是 makes it open.
            Choose("选择触发器的默认开关状态", "是");
            Key(Keys.Control | Keys.N);
            Say("请输入新触发器的名称", "门");
            Accept("选择触发器的默认开关状态");
            Key(Keys.Down);
            Spoken("门");
            // Shift+PageDown on the last trigger has no next one to swap with, so the order stays
            // 触发器1 then 门, and the rename hits 门.
            Key(Keys.Shift | Keys.PageDown);
            Key(Keys.Control | Keys.M);
            Say("请输入此触发器的新名称", "后门");
            Key(Keys.Control | Keys.Enter);
            Choose("后门", "是");
            Assert.Equal("触发器1True,后门True", Ui(() => string.Join(",", list.Select(t => t.varp + t.open))));
            // After 后门 is deleted the cursor is on 触发器1. The Delete and Down on the then empty
            // list must not throw.
            Key(Keys.Delete);
            Spoken("触发器1");
            Key(Keys.Delete);
            Key(Keys.Delete);
            Key(Keys.Down);
            Assert.Empty(list);
        }

        [Fact]
        public void F2InTheMultiLineEditorPastesTheChosenPresetCommand()
        {
            Open(Plots("序"), 1);
            // Enter opens the current plot's raw text editor, and F2 there opens the preset list.
            Key(Keys.Enter);
            KeyIn(() => Dialog("原始数据"), Keys.F2);
            var edit = Ui(() => Dialog("原始数据"));
            // No window manager runs under Xvfb: the focus goes back to the editor when the preset window is gone, as a window manager gives it back.
            KeyIn(() => { var f = Dialog("预制"); f.Disposed += (s, e) => Focus(edit); var l = (ListBox)f.Controls.Find("list", true)[0]; l.SelectedItem = "bgm\t"; return l; }, Keys.Enter);
            WaitFor(() => edit.Controls.Find("text", true)[0].Text.StartsWith("bgm\t"));
            Accept("原始数据");
            // The preset is put before the existing text with no line break.
            WaitFor(() => GameScripts.Game.plots[0].data == "bgm\t序的话");
        }
    }
}
