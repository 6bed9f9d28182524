/*
 * Drives a running game through key presses and script lines, then checks what it speaks, which
 * sound files it plays, and which scene and save state it ends in. Each test builds a game with
 * plots and panels and starts it with Begin, which clears the shared played buffer and writes a
 * silent wav for every path in sounds. The test then alternates Press or Run with waits. Said
 * searches the whole journal, Spoken checks only the latest says text, and Played searches the
 * played buffer that every wait keeps filling from Output. A sound wait therefore passes if the
 * sound was heard at any time since Begin, unless a test clears played.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EditorTools;
using Xunit;
using static 流光游戏编辑器.Tests.GameHost;

namespace 流光游戏编辑器.Tests
{
    public class PlotPanelTests : GameTest
    {
        /// <summary>Writes silent .wav files (RIFF header + 0.2 s) under the game folder.</summary>
        static Action<string> Wavs(params string[] files) => dir =>
        {
            foreach (var f in files) Wav(dir, f, 0.2);
        };

        /// <summary>What the stand-ins wrote since the game started (GameHost.WaitFor drains Output()).</summary>
        static readonly System.Text.StringBuilder played = new System.Text.StringBuilder();

        /// <summary>
        /// Polls the condition every 20 ms for up to 10 seconds of wall-clock time. On each miss it
        /// appends new Output to played, so nothing heard while waiting is lost. On timeout the
        /// failure message shows everything heard and the whole journal.
        /// </summary>
        static void Until(Func<bool> done, string what)
        {
            var end = DateTime.Now.AddSeconds(10);
            while (!Ui(done))
            {
                // Appended before the assert so that the timeout message includes the output from
                // the very last poll.
                played.Append(Output());
                Assert.True(DateTime.Now < end, "timed out: " + what + "; heard: " + played + "; journal: " + string.Join("|", Ui(() => GameScripts.journal.ToArray())));
                System.Threading.Thread.Sleep(20);
            }
            // A last drain after success keeps output that arrived just before the condition held,
            // so a later Played can still find it.
            played.Append(Output());
        }

        /// <summary>Waits until the text was spoken (any time since the game started).</summary>
        static void Said(string text) => Until(() => GameScripts.journal.Contains("tts输出：" + text), text);

        /// <summary>Waits until the last spoken text contains the words.</summary>
        static void Spoken(string text) => Until(() => GameScripts.says.Contains(text), text);

        /// <summary>
        /// The condition drains Output itself on every poll and matches "[bass] play " plus the
        /// path with forward slashes, as the tests write it.
        /// </summary>
        static void Played(string file) => Until(() => played.Append(Output()).ToString().Contains("[bass] play " + file), file);

        /// <summary>
        /// The task returned by action is discarded, so Run does not wait for the line to finish;
        /// the waits that follow do the synchronising.
        /// </summary>
        static void Run(string line) => Ui(() => { GameScripts.action(new[] { line }); });

        static panel Panel(string name, string title, string data)
        {
            // Every panel gets the same four sound names, which the tests expect to hear from
            // sound/panel.
            var p = new panel(data) { name = name, title = title, loadVoice = "load.wav", voice = "move.wav", tail = "tail.wav", click = "click.wav" };
            return p;
        }

        /// <summary>
        /// A sound that a test waits for has to be listed here so that its file exists in the game
        /// folder.
        /// </summary>
        static readonly string[] sounds = { @"sound\plot\a.wav", @"sound\plot\d.wav", @"sound\plot\r.wav", @"music\m.wav", @"loop\l.wav",
            @"sound\panel\load.wav", @"sound\panel\move.wav", @"sound\panel\tail.wav", @"sound\panel\click.wav" };

        static void Begin(game g)
        {
            // Without this clear, sounds from the previous test would still sit in the static
            // buffer and could satisfy Played falsely.
            played.Clear();
            Start(g, Wavs(sounds));
        }

        [Fact]
        public void PlotMainPlaysEachLineWithItsSoundsAndCommandsEnterGoesOnSpaceRepeats()
        {
            var g = new game();
            // The second line carries four sound fields, with d.wav after "~~", and a command
            // after #. The test expects them under sound/plot, music, loop and sound/plot, and the
            // command to be spoken.
            g.plots.Add(Plot("main", "第一句\n第二句\ta.wav\tm.wav\tl.wav~~d.wav#tts\t命令执行\n第三句"));
            Begin(g);
            // Sounds are heard from the second line: what plays while Start waits is not kept.
            Said("第一句");
            Press(Keys.Return);
            Said("第二句");
            Spoken("命令执行");
            Played("sound/plot/a.wav");
            Played("music/m.wav");
            Played("loop/l.wav");
            Played("sound/plot/d.wav");
            Press(Keys.Return);
            Spoken("第三句");
            // Speaking other text first proves that Space re-speaks the current line rather than
            // leaving the last text standing.
            Run("tts\t别的");
            Press(Keys.Space);
            Spoken("第三句");
            // Only the three shown lines are recorded; the Space repeat adds no entry.
            Assert.Equal(new[] { "第一句", "第二句", "第三句" }, Ui(() => GameScripts.SaveState.story_plot.Select(t => t.Item1).ToArray()));
        }

        [Fact]
        public void PanelMenuSpeaksTitleMovesRunsEnterAndEsc()
        {
            var g = new game();
            // The second plot line holds only a #panel command, so Enter on the first line opens
            // the menu.
            g.plots.Add(Plot("main", "开始\n#panel\tmenu"));
            // In an item, the tab field names the panel to go to, and the text after # is a
            // command run on Enter.
            var menu = Panel("menu", "主菜单", "开始游戏\tsub#tts\t开始了\n设置\n退出");
            menu.escCommands = new[] { "tts\t按了返回" };
            g.panels.Add(menu);
            g.panels.Add(Panel("sub", "子菜单", "甲\n乙"));
            Begin(g);
            Said("开始");
            Press(Keys.Return);
            // Opening a panel speaks its title and first item as one text.
            Said("主菜单开始游戏");
            Played("sound/panel/load.wav");
            Assert.Equal(TargetKind.panel, Ui(() => GameScripts.SaveState.scene));
            Press(Keys.Down);
            Spoken("设置");
            Played("sound/panel/move.wav");
            Press(Keys.End);
            Spoken("退出");
            // Down on the last item plays the tail sound.
            Press(Keys.Down);
            Played("sound/panel/tail.wav");
            // With only three items, PageUp and PageDown land on the first and last items.
            Press(Keys.Prior);
            Spoken("开始游戏");
            Press(Keys.Next);
            Spoken("退出");
            Press(Keys.Home);
            Spoken("开始游戏");
            Run("tts\t别的");
            Press(Keys.Space);
            Spoken("开始游戏");
            // Escape runs escCommands but stays in the menu: the following Return still acts on
            // the current item.
            Press(Keys.Escape);
            Spoken("按了返回");
            // Enter plays the click sound, runs the item's command, then opens sub, which
            // announces its title and first item.
            Press(Keys.Return);
            Played("sound/panel/click.wav");
            Said("开始了");
            Spoken("子菜单甲");
            Assert.Equal("sub", Ui(() => GameScripts.SaveState.panel.name));
        }

        [Fact]
        public void PopMenuSpeaksMovesRunsTheChosenOptionAndReturns()
        {
            var g = new game();
            // The pop takes a question, options split by "|", and one command per option in the
            // same order, with "$" standing for a tab inside each command.
            g.plots.Add(Plot("main", "开始#pop\t选择\t甲|乙\ttts$选了甲|tts$选了乙\n之后"));
            Begin(g);
            // The question and the first option are spoken as one text joined by a newline.
            Spoken("选择\n甲");
            Press(Keys.Down);
            Spoken("乙");
            Press(Keys.Return);
            Spoken("选了乙");
            // After the chosen command runs, Return continues the plot with its next line.
            Press(Keys.Return);
            Spoken("之后");
        }

        [Fact]
        public void StoryBrowsesRecordedLinesReplaysWithSoundsAndEscReturns()
        {
            // Binding H in plotKey to "story" is how the story view is opened from a plot.
            var g = new game { plotKey = new dictkey() };
            g.plotKey.kv[Keys.H] = new[] { "story" };
            g.plots.Add(Plot("main", "一\ta.wav\n二\n三\n四"));
            Begin(g);
            Said("一");
            Press(Keys.Return);
            Press(Keys.Return);
            Spoken("三");
            // The view opens on the latest recorded line.
            Press(Keys.H);
            Spoken("三");
            Assert.Equal(TargetKind.stoory_plot, Ui(() => GameScripts.SaveState.scene));
            Press(Keys.Up);
            Spoken("二");
            Press(Keys.Home);
            Spoken("一");
            // Moving to a recorded line replays that line's sounds as well as its text.
            Played("sound/plot/a.wav");
            // Both buffers are emptied so that the Space check can only pass on a fresh replay.
            Ui(() => GameScripts.says = "");
            played.Clear();
            Press(Keys.Space);
            Spoken("一");
            Played("sound/plot/a.wav");
            // With three recorded lines, PageDown and PageUp reach the last and first lines.
            Press(Keys.Next);
            Spoken("三");
            Press(Keys.Prior);
            Spoken("一");
            Press(Keys.Down);
            Spoken("二");
            Press(Keys.End);
            Spoken("三");
            // Escape returns to the plot at the line it left, so Return goes on to 四.
            Press(Keys.Escape);
            Press(Keys.Return);
            Spoken("四");
        }

        [Fact]
        public void StoryWithNothingRecordedStaysSilentAndEscReturnsToThePanel()
        {
            // panelKey binds H to "story" while a panel is shown.
            var g = new game { panelKey = new dictkey() };
            g.panelKey.kv[Keys.H] = new[] { "story" };
            g.panels.Add(Panel("menu", "菜单", "一\n二"));
            g.plots.Add(Plot("main", "#panel\tmenu"));
            Begin(g);
            Said("菜单一");
            Press(Keys.H);
            Assert.Equal(TargetKind.stoory_plot, Ui(() => GameScripts.SaveState.scene));
            // Called directly: an exception from a key reaches the test only through Invoke.
            Ui(() => Form1.fw.use_key(Keys.Space));
            // End and Escape must also cope with an empty view, and Escape returns to the menu,
            // where Down reaches 二.
            Press(Keys.End);
            Press(Keys.Escape);
            Press(Keys.Down);
            Spoken("二");
            // The only plot line is a bare #panel command, and a line without content is not
            // recorded.
            Assert.Empty(Ui(() => GameScripts.SaveState.story_plot));
        }

        [Fact]
        public void PlotAutoAdvancesAfterItsDelayRollsTypingAndEnterAtTheEndReplaysTheLast()
        {
            var g = new game();
            // After the first "~" comes a delay; the line then moves on to 末句 by itself, with
            // r.wav playing, and no key is pressed.
            g.plots.Add(Plot("main", "开始\n甲乙~100~~r.wav\n末句#tts\t末命令"));
            Begin(g);
            Said("开始");
            Press(Keys.Return);
            Said("甲乙");
            Played("sound/plot/r.wav");
            Said("末句");
            Spoken("末命令");
            // Speaking other text first shows that Enter on the last line replays it with its
            // command.
            Run("tts\t别的");
            Press(Keys.Return);
            Spoken("末命令");
            // The replay on Enter at the end records 末句 a second time.
            Assert.Equal(new[] { "开始", "甲乙", "末句", "末句" }, Ui(() => GameScripts.SaveState.story_plot.Select(t => t.Item1).ToArray()));
        }

        [Fact]
        public void PlotKeyBindingsRunAndBuiltInKeysOnlyWithGameIniPlotKey()
        {
            var g = new game { plotKey = new dictkey() };
            g.plotKey.kv[Keys.F] = new[] { "tts\t绑定键" };
            g.plots.Add(Plot("main", "一\n二"));
            Begin(g);
            Said("一");
            Press(Keys.F);
            Spoken("绑定键");
            // With GameIni.plotKey off, built-in keys such as Return do nothing, but bound keys
            // like F still run.
            Ui(() => GameScripts.GameIni.plotKey = false);
            Press(Keys.Return);
            Press(Keys.F);
            Spoken("绑定键");
            // 二 was never spoken, so the Return pressed while the setting was off had no effect.
            Assert.DoesNotContain("tts输出：二", Ui(() => GameScripts.journal.ToArray()));
            Ui(() => GameScripts.GameIni.plotKey = true);
            Press(Keys.Return);
            Spoken("二");
        }

        [Fact]
        public void PlVerbAddsLinesAfterTheCurrentEntersAndRepeats()
        {
            var g = new game { plotKey = new dictkey() };
            // "pl add" inserts lines after the current one: "_" separates the lines, and "@"
            // starts a line's command.
            g.plotKey.kv[Keys.A] = new[] { "pl\tadd\t插入甲@tts\t插入命令_插入乙" };
            g.plotKey.kv[Keys.E] = new[] { "pl\tenter" };
            g.plotKey.kv[Keys.R] = new[] { "pl\trepeat" };
            g.plots.Add(Plot("main", "一\n二"));
            Begin(g);
            Said("一");
            Press(Keys.A);
            Press(Keys.E);
            Said("插入甲");
            Spoken("插入命令");
            Press(Keys.R);
            Spoken("插入甲");
            Press(Keys.E);
            Spoken("插入乙");
            // Once the inserted lines are used up, the plot goes on with its original next line.
            Press(Keys.E);
            Spoken("二");
        }

        [Fact]
        public void PlotCommandPlaysANamedPlotWhenItsTriggerIsOpenAndLinesWithoutContentAreNotRecorded()
        {
            var g = new game { plotKey = new dictkey() };
            // The third field names a trigger that is never opened, so P is expected to start
            // nothing. O, with no third field, starts side.
            g.plotKey.kv[Keys.P] = new[] { "plot\tside\t关着" };
            g.plotKey.kv[Keys.O] = new[] { "plot\tside" };
            g.plots.Add(Plot("main", "一"));
            // The first line of side holds only a command, so it runs and speaks but is not
            // recorded.
            g.plots.Add(Plot("side", "#tts\t无字\n支线"));
            Begin(g);
            Said("一");
            Press(Keys.P);
            Press(Keys.O);
            Spoken("无字");
            Press(Keys.Return);
            Spoken("支线");
            // setstory switches recording off, so the replay that Return gives at the end of side
            // adds no entry.
            Run("setstory");
            Press(Keys.Return);
            Assert.Equal(new[] { "一", "支线" }, Ui(() => GameScripts.SaveState.story_plot.Select(t => t.Item1).ToArray()));
            Assert.Equal("side", Ui(() => GameScripts.SaveState.plot.name));
            // The command-only line ran exactly once; the replay at the end repeats 支线, not that
            // line.
            Assert.Equal(1, Ui(() => GameScripts.journal.Count(j => j == "tts输出：无字")));
        }

        [Fact]
        public void PanelKeyBindingsRunAndBuiltInKeysOnlyWithGameIniPanelKey()
        {
            var g = new game { panelKey = new dictkey() };
            g.panelKey.kv[Keys.G] = new[] { "tts\t全局键" };
            var menu = Panel("menu", "菜单", "一\n二");
            // F comes from data_key through birth_key, D from a dictkey set on dk, and G from the
            // game-wide panelKey; all three are checked to run.
            menu.data_key = new[] { "F=tts\t面板键" };
            menu.birth_key();
            menu.dk = new dictkey();
            menu.dk.kv[Keys.D] = new[] { "tts\t编辑键" };
            g.panels.Add(menu);
            g.plots.Add(Plot("main", "开始#panel\tmenu"));
            Begin(g);
            Said("菜单一");
            Press(Keys.F);
            Spoken("面板键");
            Press(Keys.G);
            Spoken("全局键");
            Press(Keys.D);
            Spoken("编辑键");
            // With GameIni.panelKey off, Down does nothing (二 is never spoken), while the panel's
            // own F binding still works.
            Ui(() => GameScripts.GameIni.panelKey = false);
            Press(Keys.Down);
            Press(Keys.F);
            Spoken("面板键");
            Assert.DoesNotContain("tts输出：二", Ui(() => GameScripts.journal.ToArray()));
            Ui(() => GameScripts.GameIni.panelKey = true);
            Press(Keys.Down);
            Spoken("二");
        }

        [Fact]
        public void PnVerbMovesJumpsSpeaksAddsEntersAndEscapes()
        {
            var menu = Panel("menu", "菜单", "一#tts\t进入一\n二\n三");
            menu.escCommands = new[] { "tts\t退出菜单" };
            // "jump 2" goes to the second item, so positions are counted from 1, as "<pn.l>" also
            // shows. "move 1" steps forward, and "add" uses the same "@" and "_" form as "pl add".
            menu.data_key = new[] { "M=pn\tmove\t1", "J=pn\tjump\t2", "S=pn\tspace", "A=pn\tadd\t四@tts\t进入四_五", "E=pn\tenter", "Q=pn\tesc", "L=tts\t第<pn.l>项" };
            menu.birth_key();
            var g = new game();
            g.panels.Add(menu);
            g.plots.Add(Plot("main", "开始#panel\tmenu"));
            Begin(g);
            Said("菜单一");
            Press(Keys.J);
            Spoken("二");
            Press(Keys.L);
            Spoken("第2项");
            Press(Keys.M);
            Spoken("三");
            Run("tts\t别的");
            Press(Keys.S);
            Spoken("三");
            Press(Keys.Q);
            Spoken("退出菜单");
            Press(Keys.A);
            // The added items land after 三, so End reaches 五 and Up reaches 四.
            Press(Keys.End);
            Spoken("五");
            Press(Keys.Up);
            Spoken("四");
            Press(Keys.E);
            Spoken("进入四");
            // Home followed by the enter verb runs the first item's command.
            Press(Keys.Home);
            Press(Keys.E);
            Spoken("进入一");
        }

        [Fact]
        public void PanelPopOpensOverTheSceneBelowAndReturnsToIt()
        {
            var pop = Panel("pop", "弹出", "甲\n乙");
            pop.escCommands = new[] { "back" };
            pop.data_key = new[] { "M=pn\tmove\t1" };
            pop.birth_key();
            // a cursor not yet built is made on the pop's own items
            pop.cursor = null;
            var g = new game { plotKey = new dictkey() };
            // The trailing 2 opens the pop on its second item, so 乙 is announced with the title.
            g.plotKey.kv[Keys.P] = new[] { "panelpop\tpop\t2" };
            g.plots.Add(Plot("main", "一\n二"));
            g.panels.Add(pop);
            Begin(g);
            Said("一");
            Press(Keys.P);
            Spoken("弹出乙");
            Played("sound/panel/load.wav");
            Press(Keys.Up);
            Spoken("甲");
            Press(Keys.M);
            Spoken("乙");
            // The scene stays plot while the pop is open, because the pop sits over the scene
            // below.
            Assert.Equal(TargetKind.plot, Ui(() => GameScripts.SaveState.scene));
            // Escape runs the pop's "back", and Return then continues the plot that was below.
            Press(Keys.Escape);
            Press(Keys.Return);
            Spoken("二");
        }

        [Fact]
        public void PanelStartsAtTheGivenItemWithoutLoadSoundAndPanelfGoesBack()
        {
            var g = new game();
            var menu = Panel("menu", "菜单", "一\tsub\n二\tsub");
            // With load off, opening plays the move sound instead of the load sound.
            menu.load = false;
            var sub = Panel("sub", "子", "甲");
            sub.data_key = new[] { "B=panelf" };
            sub.birth_key();
            g.panels.Add(menu);
            g.panels.Add(sub);
            // The third field starts the menu on item 二.
            g.plots.Add(Plot("main", "开始\n#panel\tmenu\t2"));
            Begin(g);
            Said("开始");
            Press(Keys.Return);
            Said("菜单二");
            Played("sound/panel/move.wav");
            // This check can work only because Begin cleared played for this test.
            Assert.DoesNotContain("load.wav", played.ToString());
            Press(Keys.Return);
            Spoken("子甲");
            // panelf returns to the previous panel, which is announced from its first item rather
            // than the 二 it was left on.
            Press(Keys.B);
            Spoken("菜单一");
            Assert.Equal("menu", Ui(() => GameScripts.SaveState.panel.name));
        }

        [Fact]
        public void PopMenuEscReturnsToThePopUpPanelBelowWithoutRunning()
        {
            var pop = Panel("pop", "弹出", "甲\n乙");
            // A pop opened by a key inside a panel opened with panelpop.
            pop.data_key = new[] { "O=pop\t问\t是|否|取消\ttts$选中" };
            pop.birth_key();
            var g = new game { plotKey = new dictkey() };
            g.plotKey.kv[Keys.P] = new[] { "panelpop\tpop" };
            g.plots.Add(Plot("main", "一"));
            g.panels.Add(pop);
            Begin(g);
            Said("一");
            Press(Keys.P);
            Spoken("弹出甲");
            Press(Keys.O);
            Spoken("问\n是");
            Press(Keys.End);
            Spoken("取消");
            Press(Keys.Home);
            Spoken("是");
            // Space repeats the question together with the current option.
            Press(Keys.Space);
            Spoken("问\n是");
            // A pop is refused while one is open; otherwise Escape would go back to the first pop.
            Run("pop\t二问\t丙|丁");
            // Escape closes the pop without running its command, leaving the panel pop below
            // active, so Down moves to 乙.
            Press(Keys.Escape);
            Press(Keys.Down);
            Spoken("乙");
            Assert.DoesNotContain("tts输出：选中", Ui(() => GameScripts.journal.ToArray()));
        }
    }
}
