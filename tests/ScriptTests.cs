/*
 * Runs script lines through GameScripts.action and checks the variables, dialogs, sounds, files
 * and game state they leave behind. Begin posts the lines to the synchronization context that is
 * current inside the Ui call and keeps the returned task in script without waiting. A test can
 * therefore answer dialogs with Answer or Type while the script blocks. Done waits for that task
 * and rethrows its inner exception, and Run is Begin followed by Done. Text, Var and Str read back
 * filled text and the number and string variables.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using EditorTools;
using Xunit;
using static 流光游戏编辑器.Tests.GameHost;

namespace 流光游戏编辑器.Tests
{
    public class ScriptTests : GameTest
    {
        /// <summary>
        /// Null until the posted callback has started the lines, which is why Done waits for it to
        /// be set as well as completed.
        /// </summary>
        Task<bool> script;

        /// <summary>Starts script lines on the UI thread without waiting, so their dialogs can be answered.</summary>
        void Begin(params string[] lines)
        {
            // Cleared first so that Done cannot see the finished task of an earlier run.
            script = null;
            Ui(() =>
            {
                var c = SynchronizationContext.Current;
                // Post queues the lines instead of running them, so the Ui call returns before a
                // dialog they open starts blocking.
                c.Post(_ =>
                {
                    // Setting the context inside the callback lets awaits in the script resume on
                    // that same context.
                    SynchronizationContext.SetSynchronizationContext(c);
                    script = GameScripts.action(lines);
                }, null);
            });
        }

        void Done()
        {
            WaitFor(() => script != null && script.IsCompleted);
            // The inner exception is rethrown so that Assert.Throws sees the script's own
            // exception type, such as ArgumentException, rather than an AggregateException.
            if (script.IsFaulted)
                throw script.Exception.InnerException;
        }

        void Run(params string[] lines)
        {
            Begin(lines);
            Done();
        }

        static string Text(string s) => Ui(() => GameScripts.replace(s));
        /// <summary>
        /// A missing number reads as NaN and a missing string as null, so an absent variable can be
        /// told apart from 0 or "".
        /// </summary>
        static double Var(string k) => Ui(() => GameScripts.SaveState.varu.TryGetValue(k, out var v) ? v : double.NaN);
        static string Str(string k) => Ui(() => GameScripts.SaveState.vars.TryGetValue(k, out var v) ? v : null);

        /// <summary>
        /// The dialog must contain a control named "text"; indexing [0] throws if it does not.
        /// </summary>
        static string DialogText(Form f) => f.Controls.Find("text", true)[0].Text;

        [Fact]
        public void VariablesAndTextAreFilledIntoScripts()
        {
            Start(new game());
            // Trace: n = 6, then +4 gives 10, and m = 10/4 = 2.5. vara appends 游戏 to 流光. ymd 2024
            // 14 1 rolls the 14th month into February 2025. "<limit.15.0.9>" keeps 15 within 0 to
            // 9, giving 9. "[3,3]" and "【甲,甲】" each have only one possible result.
            Run("var\tn\t2*3", "varm\tn\t+4", "math\tm\t<var.n>/4", "vars\ts\t流光", "vara\ts\t游戏",
                "temp\tt\t临时", "ymd\t2024\t14\t1", "set\tspeed\t7", "ini\tvolume\tbgm\t40",
                "tts\t<var.n> <var.m.1> <vars.s> <temp.t> <temp.year>-<temp.month>-<temp.day> <get.speed> <ini.volume.bgm> <limit.15.0.9> <choose.t> [3,3] 【甲,甲】");
            Spoken("10 2.5 流光游戏 临时 2025-2-1 7 40 9 选中 3 甲");
            // After var.clear, a number reads as 0 and a string as empty, hence "0 ".
            Run("var.clear");
            Assert.Equal("0 ", Text("<var.n> <vars.s>"));
            // varx and varsx open input dialogs titled by their last field; the typed 6*7 is
            // evaluated to 42.
            Begin("varx\tk\t1\t输入数字", "varsx\tw\t\t输入文字");
            Type("输入数字", "6*7");
            Type("输入文字", "你好");
            Done();
            Assert.Equal(42, Var("k"));
            Assert.Equal("你好", Str("w"));
        }

        [Fact]
        public void GameStateIsReadThroughVariables()
        {
            var g = new game();
            g.maps.Add(Map("m", 3, 3));
            g.role.Add(new roles { label = "hero", data = new[] { "name=勇者", "lv=3", "skill=slash~1" } });
            g.skill.Add(new skill { label = "slash", name = "斩" });
            g.props.Add(new ItemData { label = "gem", name = "宝石" });
            g.panels.Add(new panel("开始\n退出") { name = "menu" });
            g.triggers.ADD(new triggers_obj("door", true));
            // draw\a.txt exists and b.txt does not, which gives the True and False of the path
            // checks, and paths.draw is True.
            Start(g, dir => { Directory.CreateDirectory(Path.Combine(dir, "draw")); File.WriteAllText(Path.Combine(dir, "draw", "a.txt"), ""); });
            // qt is not awaited by the script, and enters the map after the focus wait.
            Run("qt\tm\t2\t1");
            WaitFor(() => GameScripts.SaveState.map.label == "m");
            // "prop gem~3" puts three gems in the bag, and "panel menu 2" opens the menu on its
            // second item, 退出.
            Run("prop\tgem~3", "mo\thinder\t1\t1\tfalse", "panel\tmenu\t2");
            WaitFor(() => GameScripts.SaveState.panel.name == "menu");
            // The skill's "~1" shows up as ht 1 with stun 0. pn gives position 2 of length 2, and
            // only door is a known trigger.
            Assert.Equal("m 4 False 勇者 3 斩 1 0 3 宝石 3 2 2 退出 true false panel", Text(
                "<map.label> <map.xl> <mo.hinder.1.1> <role.hero.name> <role.hero.lv> <role.hero.skill.1.name> <role.hero.skill.1.ht> <role.hero.skill.1.stun> <bag.many.1> <bag.name.1> <prop.gem> <pn.l> <pn.length> <pn.text> <event.door> <event.none> <scene>"));
            // The lunar month: a leap month and the months after it give the number of the month before.
            var lunar = new System.Globalization.ChineseLunisolarCalendar();
            int mon1 = lunar.GetMonth(DateTime.Now), leap = lunar.GetLeapMonth(lunar.GetYear(DateTime.Now));
            // With a leap index of 5, lunar months 5 and 6 become 4 and 5, while earlier months
            // are unchanged.
            mon1 -= leap > 0 && mon1 >= leap ? 1 : 0;
            Assert.Equal($"{DateTime.Now.Year} {mon1} True False True False", Text(@"<now.year> <now.mon1> <path.draw\a.txt> <path.draw\b.txt> <paths.draw> <keydown.A>"));
            Ui(() => keyclass.down(Keys.A));
            Assert.Equal("True", Text("<keydown.A>"));
            // Released again so that A does not stay held after this test.
            Ui(() => keyclass.up(Keys.A));
        }

        [Fact]
        public void FlowCommandsBranchLoopAndCallMethods()
        {
            var g = new game();
            // greet reads its arguments as "<temp.1>" and "<temp.2>", so way greet 5 乙 stores
            // "5-乙".
            g.pm.Add(new method { label = "greet", waying = new[] { "vars\tg\t<temp.1>-<temp.2>" } });
            Start(g);
            Ui(() => GameScripts.SaveState.scene_temp = TargetKind.show);
            // Trace: n = 5, so if takes 大. ifz is false, so b stays unset ("-"). for appends 1, 2
            // and 3. odds 100 always takes the first branch and odds 0 always the second. way none
            // does nothing. door is closed, so event takes 关.
            Run("var\tn\t5", "if\t<var.n> > 3\tvars$a$大\tvars$a$小", "ifz\t<var.n> = 4\tvars$b$是", "for\ti\t3\tvara$c$<temp.i>",
                "odds\t100\tvar$o$1\tvar$o$2", "odds\t0\tvar$p$1\tvar$p$2", "rand\tvars$r$x\tvars$r$y\t", "rands\tvars\tq\tx@vars\tq\ty@",
                "way\tgreet\t<var.n>\t乙", "way\tnone\t1", "scene\tmap", "back", "close\tdoor", "event\tdoor\tvars$e$开\tvars$e$关");
            Assert.Equal("大 - 123 1 2 5-乙 关 map 0", $"{Str("a")} {Str("b") ?? "-"} {Str("c")} {Var("o")} {Var("p")} {Str("g")} {Str("e")} {Text("<scene>")} {(int)Ui(() => GameScripts.SaveState.scene_temp)}");
            Assert.Contains(Str("r"), new[] { "x", "y" });
            Assert.Contains(Str("q"), new[] { "x", "y" });
            // Once door is open, the same event takes its first branch.
            Run("open\tdoor", "event\tdoor\tvars$e$开\tvars$e$关");
            Assert.Equal("开", Str("e"));
            var watch = Stopwatch.StartNew();
            Begin("sleep\t300", "ys\t200", "var\tslept\t1");
            // scene_no is false at some point while these lines run and true again afterwards.
            WaitFor(() => !GameScripts.scene_no);
            Done();
            // sleep 300 and ys 200 run one after another, so the lines take at least 500 ms.
            Assert.True(watch.ElapsedMilliseconds >= 500);
            Assert.True(Ui(() => GameScripts.scene_no));
            Assert.Equal(1, Var("slept"));
        }

        [Fact]
        public void MessagesDialogsSoundsAndTheOutside()
        {
            var g = new game();
            g.plots.Add(Plot("main", "第一句\n第二句"));
            Start(g, dir =>
            {
                Wav(dir, @"sound\plot\v.wav", 0.5);
                Wav(dir, @"sound\plot\d.wav", 0.5);
                Directory.CreateDirectory(Path.Combine(dir, "draw"));
                using (var b = new Bitmap(4, 4)) b.Save(Path.Combine(dir, "draw", "p.png"));
            });
            Spoken("第一句");
            // Drained so that the checks below see only this script's output.
            Output();
            // tts with a file and say both play from sound/plot.
            Run("tts\t你好\tv.wav", "say\td.wav", "title\t新标题", "draw\tp.png", "copy\t剪贴");
            Spoken("你好");
            var output = Output();
            Assert.Contains("[bass] play sound/plot/v.wav", output);
            Assert.Contains("[bass] play sound/plot/d.wav", output);
            Assert.Equal("新标题", Ui(() => Form1.fw.Text));
            Assert.NotNull(Ui(() => Form1.fw.picture().Image));
            Assert.Equal("剪贴", Ui(() => Clipboard.GetText()));
            // 13 is the value of Keys.Return, so the mocked key moves the plot on to its second
            // line.
            Run("mockkey\t13");
            Spoken("第二句");

            Begin("show\t内容\\n二行\t标题", "error\t错了", "rule\t继续吗\t询问\tvars$r$是\tvars$r$否",
                "vars\tw\t<write.默认.写入>", "vars\tc\t<combo.甲+乙.乙.挑选>", "vars\tf\t<fopen>", "log\t0", "log\t1", "log\t2", "test");
            string shown = null, journal = null, log = null, test = null;
            // The dialogs are answered in the order the lines open them; the script stays blocked
            // until each one is answered.
            Answer("标题", f => shown = DialogText(f));
            Answer("错误", f => Assert.Equal("错了", DialogText(f)));
            // Refusing the rule dialog runs its second branch, 否.
            Answer("询问", null, ok: false);
            Type("写入", "写的");
            Answer("挑选", null);
            // Cancelling the file dialog leaves f empty, hence the trailing space expected below.
            Answer("Open", null, ok: false);
            Answer("日志输出", f => journal = DialogText(f));
            Answer("日志读取", f => log = DialogText(f));
            Answer("请输入", f => test = DialogText(f));
            Done();
            // "\n" in show text is displayed as a CRLF line break.
            Assert.Equal("内容\r\n二行", shown);
            Assert.Equal("否 写的 乙 ", $"{Str("r")} {Str("w")} {Str("c")} {Str("f")}");
            Assert.Contains("say\td.wav", journal);
            // The 日志读取 text is the 日志输出 text plus a "log\t1" line, so the journal gained that line
            // between the two dialogs.
            Assert.Equal(journal + "\r\nlog\t1", log);
            Assert.Contains("物理内存使用", test);
        }

        [Fact]
        public void StartRunsAProgramAndReportsABadAddress()
        {
            Start(new game(), dir =>
            {
                // The shell script creates ran next to itself; chmod makes it executable so that
                // start can launch it.
                File.WriteAllText(Path.Combine(dir, "run.sh"), "#!/bin/sh\ntouch \"$(dirname \"$0\")/ran\"\n");
                Process.Start("chmod", "+x " + Path.Combine(dir, "run.sh")).WaitForExit();
            });
            // start expands %SCRIPT_GAME% in its path.
            Environment.SetEnvironmentVariable("SCRIPT_GAME", Folder);
            Run("start\t%SCRIPT_GAME%/run.sh");
            WaitFor(() => File.Exists(Path.Combine(Folder, "ran")));
            // A path that does not exist brings up the error dialog instead of throwing.
            Begin("start\t/nowhere/none.exe\tt");
            Answer("错误", f => Assert.Equal("填入的地址不正确。", DialogText(f)));
            Done();
        }

        [Fact]
        public void SaveAndLoadRestoreStateClocksAndSounds()
        {
            var g = new game();
            g.maps.Add(Map("m", 3, 3));
            Start(g, dir => Wav(dir, @"music\b.wav", 0.5));
            // With no save, load runs its fallback and ends the script, so the second line never
            // runs.
            Run("load\tvars$l$无存档", "vars\tl\t不该执行");
            Assert.Equal("无存档", Str("l"));
            Run("qt\tm\t1\t1");
            WaitFor(() => GameScripts.SaveState.map.label == "m");
            Run("var\tn\t5", "bgm\tb.wav", "clock\tc\t100000\tvar$t$1", "save");
            Assert.True(File.Exists(@"data\save.dat"));
            // State is changed and birth resets the map, so load must bring everything back.
            Run("var\tn\t9", "clock.clear", "bgm\t", "birth");
            Assert.Equal("", Ui(() => GameScripts.SaveState.map.label));
            Output();
            Run("load");
            Assert.Equal(5, Var("n"));
            Assert.Equal("m", Ui(() => GameScripts.SaveState.map.label));
            // The restored 100000 clock has used up at most 10000 of its time.
            Assert.InRange(double.Parse(Text("<clock.now.c>")), 90000, 100000);
            // Loading resumes the saved bgm.
            Assert.Contains("[bass] play music/b.wav", Output());
        }

        [Fact]
        public void ReadSwapsInAnotherGameFromAFileOrAnHttpAddressAndBack()
        {
            var other = new game();
            other.plots.Add(Plot("main", "另一个游戏"));
            Start(new game(), dir => storage.save(Path.Combine(dir, "other.dat"), other));
            var mine = Ui(() => GameScripts.Game);
            Run("read\tother.dat");
            Assert.Equal("main", Ui(() => GameScripts.Game.plots.Single().name));
            // An empty read switches back to the very same game object and clears gms.
            Run("read\t");
            Assert.Same(mine, Ui(() => GameScripts.Game));
            Assert.Null(Ui(() => GameScripts.gms));

            // Binding port 0 and stopping again yields a free port for HttpListener to use.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var bytes = File.ReadAllBytes(Path.Combine(Folder, "other.dat"));
            using (var http = new HttpListener())
            {
                http.Prefixes.Add($"http://127.0.0.1:{port}/");
                http.Start();
                Task.Run(() =>
                {
                    while (http.IsListening)
                    {
                        var c = http.GetContext();
                        // Only /game.dat is served; any other path gets 404, which sends read to
                        // its fallback.
                        if (c.Request.Url.AbsolutePath == "/game.dat")
                            c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        else
                            c.Response.StatusCode = 404;
                        c.Response.Close();
                    }
                });
                // On a failed read, the fallback runs and the script ends, so 不该执行 is never
                // stored.
                Run($"read\thttp://127.0.0.1:{port}/none.dat\tvars$r$无法读取", "vars\tr\t不该执行");
                Assert.Equal("无法读取", Str("r"));
                Run($"read\thttp://127.0.0.1:{port}/game.dat");
                Assert.Equal("main", Ui(() => GameScripts.Game.plots.Single().name));
                Run("read\t");
                Assert.Same(mine, Ui(() => GameScripts.Game));
            }
        }

        [Fact]
        public void RefreshGcFreeAndDie()
        {
            var g = new game();
            g.maps.Add(Map("m", 3, 3));
            g.props.Add(new ItemData { label = "gem", name = "宝石" });
            g.fail = new[] { "vars\tdead\t是" };
            Start(g, dir => Wav(dir, @"sound\x.wav", 0.5));
            Run("qt\tm\t1\t1", "prop\tgem~3");
            WaitFor(() => GameScripts.SaveState.map.label == "m");
            // Names are changed in Game after the map was entered and the gems taken; refresh has
            // to copy them into the bag item and the current map.
            Ui(() => { GameScripts.Game.props[0].name = "新宝石"; GameScripts.Game.maps[0].name = "新地图"; });
            Run("refresh", "gc", "die");
            Assert.Equal("新宝石 3 新地图 是", Ui(() => $"{GameScripts.SaveState.me.bag[0].name} {GameScripts.SaveState.me.bag[0].many} {GameScripts.SaveState.map.name} {GameScripts.SaveState.vars["dead"]}"));
            // After setting bassFree to 0, free 3 leaves it at 1 and free 2 brings it back to 0.
            Ui(() => GameScripts.bassFree = 0);
            Run("free\t3");
            Assert.Equal(1, Ui(() => GameScripts.bassFree));
            Run("free\t2");
            Assert.Equal(0, Ui(() => GameScripts.bassFree));
            Output();
            // bf plays its file from directly under sound/.
            Run("bf\tx.wav");
            Assert.Contains("[bass] play sound/x.wav", Output());
        }

        [Fact]
        public void SettingsAreSwitchedAndSavedToIniDat()
        {
            // ini.dat is written before start, and its bgm volume of 20 is read in.
            Start(new game(), dir => storage.save(Path.Combine(dir, "data", "ini.dat"), new iniGame { volume = { ["bgm"] = 20 } }));
            Assert.Equal(20, Ui(() => GameScripts.IniSettings.volume["bgm"]));
            Run("settts\tzdsr", "tts\t争渡说");
            Spoken("争渡说");
            // settts stores the chosen engine in api\tts.ini, and speech then goes out through
            // that engine.
            Assert.Equal("zdsr", storage.read<SpeechSettings>(@"api\tts.ini").sl);
            Assert.Contains("[zdsr] 争渡说", Output());
            // After setuh and setstory, both settings read False.
            Run("settts\tnvda", "setuh", "setstory");
            Assert.Equal("False False", Text("<uh> <story>"));
            Run("set\tuh\ttrue", "set\tstory\ttrue");
            Assert.Equal("True True", Text("<uh> <story>"));
            // set and ini changes are saved to ini.dat at once, as the file read next shows.
            Run("set\tstory\tfalse", "ini\tuh\tfalse", "ini\tevent\tboss\ttrue", "ini\tvolume\tvoice\t30");
            var ini = storage.read<iniGame>(@"data\ini.dat");
            Assert.Equal("30 False False True", $"{ini.volume["voice"]} {ini.uh_tts} {ini.story_if} {ini.events["boss"]}");
            Assert.Equal("True", Text("<ini.event.boss>"));
        }

        [Fact]
        public void AScriptLineIsFilledThenSplitOnTabsAndSubScriptsOnBarsAndDollars()
        {
            Start(new game());
            // The line is filled before it is split, so even the command may come from a variable.
            Run("vars\tcmd\tvar", "<vars.cmd>\tk\t3", "vars\ts\tX");
            Assert.Equal(3, Var("k"));
            // if fills its sub-scripts when they run, event fills them with its own line; %| is a literal bar.
            Run("if\ttrue\tvars$s$Y|vars$if$<vars.s>|vars$p$a%|b", "vars\ts\tX", "event\tnone\t\tvars$s$Y|vars$ev$<vars.s>");
            Assert.Equal("Y X a|b", $"{Str("if")} {Str("ev")} {Str("p")}");
            // ifz and event end the script after a branch they ran; if does not.
            Run("if\ttrue\tvar$a$1", "var\ta\t2", "ifz\tfalse\tvar$b$1", "var\tb\t2", "ifz\ttrue\tvar$c$1", "var\tc\t2");
            // A closed trigger with no else branch goes on (d = 2); running the else branch ends
            // the script (e = 1).
            Run("event\tnone\tvar$d$1", "var\td\t2", "event\tnone\t\tvar$e$1", "var\te\t2");
            Assert.Equal("2 2 1 2 1", $"{Var("a")} {Var("b")} {Var("c")} {Var("d")} {Var("e")}");
        }

        [Fact]
        public void VariablesAreFilledInnermostFirstThenRandomNumbersThenChoices()
        {
            Start(new game());
            Run("vars\tk\tone", "var\tone\t1", "vars\tc\t丙");
            // Trace: "<var.<vars.k>>" becomes "<var.one>" and then 1. "[1,<var.one>]" becomes
            // [1,1] and then 1. Unknown names and the single-value "[5]" and "【单】" stay as
            // written.
            Assert.Equal("1 1 丙 2 丙 <zz> [5] 【单】 0", Text("<var.<vars.k>> [1,<var.one>] 【<vars.c>,<vars.c>】 【[2,2],[2,2]】 <vars.c> <zz> [5] 【单】 <var.unset>"));
            // Reading an unset number stores it as 0, so Var no longer returns NaN.
            Assert.Equal(0, Var("unset"));
            var n = Text("[1,3]");
            Assert.Contains(n, new[] { "1", "2", "3" });
        }

        [Fact]
        public void ErrorPathsOfScriptsAndVariables()
        {
            Start(new game());
            Run("set\tfail\tvar\td\t1@vars\tx\ty");
            // set stores the whole script text, with its "@" separators, under fail.
            Assert.StartsWith("var\td\t1@vars\tx\ty", Text("<get.fail>"));
            // An unknown clock gives empty text.
            Assert.Equal("", Text("<clock.now.none>"));
            // vara on a string that does not exist yet creates it.
            Run("vara\tnew\t甲");
            Assert.Equal("甲", Str("new"));
            // A comparison with a missing right-hand side throws.
            Assert.ThrowsAny<Exception>(() => Run("if\t1 <\tvar$a$1"));
            // An unknown scene name throws ArgumentException, which Done rethrows.
            Assert.Throws<ArgumentException>(() => Run("scene\tnowhere"));
        }
    }
}
