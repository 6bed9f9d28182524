/*
 * Plays maps in the running game and checks what the player hears and where the player ends up:
 * entering, walking, obstacles, step rate, ranges, key bindings, map script verbs, voice markers
 * and clocks. World builds a one-map game, Begin starts it with the sound files the maps use, and
 * Go or Enter place the player with a qt script and wait until the scene is ready. Until and Heard
 * collect output into the static heard string, and Begin clears it for each game.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static 流光游戏编辑器.Tests.GameHost;

namespace 流光游戏编辑器.Tests
{
    /// <summary>
    /// Tests share the static heard field and GameScripts state, and each one starts its own game
    /// through Begin.
    /// </summary>
    public class MapTests : GameTest
    {
        /// <summary>A 5 by 5 map "m1" named 森林 with music, ambience and footsteps, entered at (2,2).</summary>
        static game World(Action<GameMap> edit = null)
        {
            var g = new game();
            var m = Map("m1", 5, 5);
            m.name = "森林";
            m.bgm = "m.ogg";
            m.bjy = "b.ogg";
            m.foot = "f.ogg";
            // The map's change script. The entering test expects it to play weather/w.ogg.
            m.qt_waying = new[] { "btq\tw.ogg" };
            edit?.Invoke(m);
            g.maps.Add(m);
            return g;
        }

        /// <summary>What the stand-ins wrote since the game started. GameHost.WaitFor drains Output()
        /// while it waits, so these tests wait with Until, which gathers it here.</summary>
        static string heard = "";

        /// <summary>
        /// Polls done through Ui every 20 ms for up to ms milliseconds, appending each batch of
        /// Output() to heard. On time-out the message carries heard and the spoken journal. The
        /// last append keeps output written during the final check.
        /// </summary>
        static void Until(Func<bool> done, string what = "", int ms = 8000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!Ui(done))
            {
                heard += Output();
                Assert.True(DateTime.Now < end, "timed out " + what + "; heard: " + heard + "; journal: " + string.Join("|", GameScripts.journal.ToArray()));
                Thread.Sleep(20);
            }
            heard += Output();
        }

        /// <summary>
        /// Appends as it checks, so any text heard since heard was last cleared counts.
        /// </summary>
        static void Heard(string text) => Until(() => (heard += Output()).Contains(text), text);

        /// <summary>How often the text was spoken. The journal is copied first: a range's enter script
        /// runs on a pool thread (mapRange.RunEvent) and may add to it meanwhile.</summary>
        static int Count(string said) => Ui(() => GameScripts.journal.ToArray().Count(j => j == "tts输出：" + said));

        /// <summary>
        /// Matches by prefix, so "森林x2，y2。" is found even if the spoken entry goes on. Count, by
        /// contrast, needs an exact entry.
        /// </summary>
        static void Said(string text) => Until(() => GameScripts.journal.ToArray().Any(j => j.StartsWith("tts输出：" + text)), text);

        /// <summary>Starts the game with the map sounds in its folder.</summary>
        static void Begin(game g)
        {
            // Every sound a test expects to play must exist here under music, loop, weather or
            // sound.
            Start(g, dir => Ogg(dir, @"music\m.ogg", @"loop\b.ogg", @"weather\w.ogg", @"sound\foot\f.ogg", @"sound\foot\t.ogg", @"sound\foot\r.ogg",
                @"sound\foot\wall.ogg", @"sound\foot\bound.ogg", @"sound\foot\mb.ogg", @"sound\echo.ogg", @"sound\bird.ogg", @"sound\q.ogg"));
            // heard is static, so it is emptied for each new game. Otherwise, text from an earlier
            // test could satisfy Heard.
            heard = "";
        }

        /// <summary>Runs scripts as the game's script engine does, tab-separated lines.</summary>
        static void Run(params string[] lines) => Ui(() => GameScripts.action(lines));

        static void Go(string map = "m1", int x = 2, int y = 2)
        {
            // qt moves the player to the map and cell. ft plays q.ogg, which the entering test
            // hears as play sound/q.ogg.
            Run($"qt\t{map}\t{x}\t{y}", "ft\tq.ogg");
            // GameScripts.delay (the focus wait after loading or entering) ignores keys while it runs.
            Until(() => GameScripts.SaveState.scene == TargetKind.map && GameScripts.SaveState.map.label == map && GameScripts.SaveState.x == x && GameScripts.SaveState.y == y && GameScripts.scene_no);
        }

        static void Enter(game g, int x = 2, int y = 2)
        {
            Begin(g);
            Go("m1", x, y);
        }

        /// <summary>
        /// Both the game's change script (出发) and the map's run, and the map name is spoken. bgm,
        /// bjy and the change script play music/m.ogg, loop/b.ogg and weather/w.ogg.
        /// </summary>
        [Fact]
        public void EnteringAMapSpeaksItAndPlaysItsSoundsAndChangeScripts()
        {
            var g = World();
            g.qt_waying = new[] { "tts\t出发" };
            Enter(g);
            Said("出发");
            Said("森林");
            Heard("play music/m.ogg");
            Heard("play loop/b.ogg");
            Heard("play weather/w.ogg");
            Heard("play sound/q.ogg");
        }

        /// <summary>Presses a key once every direction's step gate is open again.</summary>
        static void Step(Keys k)
        {
            // news holds one gate per direction. The step-rate test shows that a key pressed while
            // a gate is closed does not move the player.
            Until(() => GameScripts.news.Values.All(open => open) && GameScripts.scene_no);
            Press(k);
        }

        static void Walk(Keys k, int x, int y)
        {
            Step(k);
            Until(() => GameScripts.SaveState.x == x && GameScripts.SaveState.y == y, $"at {x},{y}");
        }

        static mapRange Range(GameMap m, params string[] data)
        {
            // birth fills the range from key=value lines. The map keeps its ranges in the private
            // list mr, reached here by reflection.
            var r = new mapRange();
            r.birth(data);
            var mr = (System.Collections.Generic.List<mapRange>)typeof(GameMap).GetField("mr", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(m);
            mr.Add(r);
            return r;
        }

        /// <summary>
        /// From (2,2), D reaches (3,2) and plays its label 古井 and t.ogg. With W held through
        /// keyclass.down, D moves diagonally to (4,3), which has no foot of its own, so the map's
        /// f.ogg plays. S and A then step back one cell each.
        /// </summary>
        [Fact]
        public void WalkingWithKeysStepsDiagonallySpeaksTilesAndPlaysFootsteps()
        {
            Enter(World(m =>
            {
                m.path[3, 2].label = "古井";
                m.path[3, 2].foot = "t.ogg";
            }));
            Walk(Keys.D, 3, 2);
            Said("古井");
            Heard("play sound/foot/t.ogg");
            Ui(() => keyclass.down(Keys.W));
            Walk(Keys.D, 4, 3);
            Ui(() => keyclass.up(Keys.W));
            Heard("play sound/foot/f.ogg");
            Walk(Keys.S, 4, 2);
            Walk(Keys.A, 3, 2);
        }

        /// <summary>
        /// Z speaks the map name and position as 森林x2，y2。 together with the brief. Enter runs the
        /// tile's enter script and moves 苹果, which is listed in g.props, to the bag with many 2,
        /// while the unlisted 梨 stays. F2 to F6 each set scene_temp to their kind, which is reset
        /// after every press, and F1 opens the panel named show.
        /// </summary>
        [Fact]
        public void ZEnterAndFunctionKeysWorkOnTheMap()
        {
            var g = World(m =>
            {
                m.brief = "林中空地";
                m.path[2, 2].prop.Add(new ItemData { label = "梨", many = 1 });
                m.path[2, 2].prop.Add(new ItemData { label = "苹果", many = 2 });
                m.path[2, 2].enter = new[] { "tts\t拾取完毕" };
            });
            g.props.Add(new ItemData { label = "苹果", name = "苹果" });
            g.panels.Add(new panel("") { name = "show", label = "show" });
            Enter(g);
            Press(Keys.Z);
            Said("森林x2，y2。");
            Assert.Contains("林中空地", Ui(() => GameScripts.says));
            Press(Keys.Enter);
            Said("拾取完毕");
            Assert.Equal(2, Ui(() => GameScripts.SaveState.me.bag.Single().many));
            Assert.Equal("梨", Ui(() => GameScripts.SaveState.map.path[2, 2].prop.Single().label));
            var opened = new[] { (Keys.F2, TargetKind.prop), (Keys.F3, TargetKind.armed), (Keys.F4, TargetKind.armeds), (Keys.F5, TargetKind.skill), (Keys.F6, TargetKind.friend) };
            foreach (var (k, kind) in opened)
            {
                Press(k);
                Assert.Equal(kind, Ui(() => GameScripts.SaveState.scene_temp));
                Ui(() => GameScripts.SaveState.scene_temp = TargetKind.None);
            }
            Press(Keys.F1);
            Until(() => GameScripts.SaveState.scene == TargetKind.panel && GameScripts.SaveState.panel.name == "show");
        }

        /// <summary>
        /// (2,3) above has bump wall.ogg, and (1,2) to the left has none. W plays the tile's sound.
        /// A plays bound.ogg until the map gets a bump, then mb.ogg, so the tile comes first, then
        /// the map, then bound. The player stays at (2,2) throughout.
        /// </summary>
        [Fact]
        public void ObstaclesStopTheStepAndBumpWithTheTileThenMapThenBoundSound()
        {
            Enter(World(m =>
            {
                m.path[2, 3].hinder = false;
                m.path[2, 3].bump = "wall.ogg";
                m.path[1, 2].hinder = false;
            }));
            Step(Keys.W);
            Heard("play sound/foot/wall.ogg");
            Step(Keys.A);
            Heard("play sound/foot/bound.ogg");
            Ui(() => GameScripts.SaveState.map.bump = "mb.ogg");
            Step(Keys.A);
            Heard("play sound/foot/mb.ogg");
            Assert.Equal((2, 2), Ui(() => (GameScripts.SaveState.x, GameScripts.SaveState.y)));
            Walk(Keys.D, 3, 2);
        }

        /// <summary>
        /// (3,3) is an obstacle with otc echo.ogg, above (3,2). Arriving at (3,2) plays the echo
        /// only after IniSettings.otc is set.
        /// </summary>
        [Fact]
        public void ObstacleEchoesSoundOnlyWhenOtcIsOn()
        {
            Enter(World(m =>
            {
                m.path[3, 3].hinder = false;
                m.path[3, 3].otc = "echo.ogg";
            }));
            Walk(Keys.D, 3, 2);
            Heard("play sound/foot/f.ogg");
            Walk(Keys.A, 2, 2);
            Assert.DoesNotContain("echo.ogg", heard);
            Ui(() => GameScripts.IniSettings.otc = true);
            Walk(Keys.D, 3, 2);
            Heard("play sound/echo.ogg");
        }

        /// <summary>
        /// With map speed 400, a second D right after reaching (3,2) leaves x at 3, and the step
        /// succeeds once news[右] reopens. The setSpeed values match base divided by me.speed: ini
        /// 300 / 2 = 150, then save speed 100 / 2 = 50. A map speed of 1 gives 1 with the same
        /// speeds.
        /// </summary>
        [Fact]
        public void StepsAreHeldToTheStepRate()
        {
            Enter(World(m => m.speed = 400));
            Walk(Keys.D, 3, 2);
            Press(Keys.D);
            Assert.Equal(3, Ui(() => GameScripts.SaveState.x));
            Until(() => GameScripts.news[EditorTools.fx.右]);
            Walk(Keys.D, 4, 2);
            Ui(() =>
            {
                var sv = GameScripts.SaveState;
                sv.map.speed = 0;
                GameScripts.GameIni.speed = "300";
                sv.me.speed = 2;
                Assert.Equal(150, sv.map.setSpeed());
                sv.speed = "100";
                Assert.Equal(50, sv.map.setSpeed());
                sv.map.speed = 1;
                Assert.Equal(1, sv.map.setSpeed());
            });
        }

        /// <summary>
        /// Stepping into range 3,3 to 4,4 at (3,3) speaks its name, runs its event script and plays
        /// r.ogg. Enter runs its enter script. After walking out, the event has run exactly once.
        /// </summary>
        [Fact]
        public void ARangeSpeaksItsNameRunsItsScriptsAndFootstepsForPointsInside()
        {
            Enter(World(m => Range(m, "name=花园", "foot=r.ogg", "range=3,3,4,4", "event=tts\t进入花园", "enter=tts\t花园回车")));
            Walk(Keys.D, 3, 2);
            // a save without the range flags still steps into the range
            Ui(() => GameScripts.SaveState.map_range = null);
            Walk(Keys.W, 3, 3);
            Said("花园");
            Said("进入花园");
            Heard("play sound/foot/r.ogg");
            Press(Keys.Enter);
            Said("花园回车");
            Walk(Keys.S, 3, 2);
            Walk(Keys.A, 2, 2);
            Assert.Equal(1, Count("进入花园"));
        }

        /// <summary>
        /// Invoking Form.ProcessCmdKey by reflection dispatches to the editor's override.
        /// </summary>
        static void Editor(Form f, Keys k) => Press(k, key => typeof(Form).GetMethod("ProcessCmdKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(f, new object[] { new Message(), key }));

        /// <summary>
        /// G is bound on range 花园 (2,2 to 3,3), H on tile (2,2) through data_key and birth_key, and
        /// J in the game's map_key. All three run at (2,2). At (1,2), outside the range and off the
        /// tile, G and H do nothing, so each count stays 1.
        /// </summary>
        [Fact]
        public void KeysBoundToTheRangeTheTileAndTheGameRunOnTheMap()
        {
            var g = World(m =>
            {
                Range(m, "name=花园", "range=2,2,3,3");
                m.path[2, 2].data_key = new[] { "H=tts\t地砖键" };
                m.path[2, 2].birth_key();
            });
            g.map_key = new EditorTools.dictkey();
            g.map_key.kv[Keys.J] = new[] { "tts\t全局键" };
            Begin(g);
            // The range's key is bound in the map editor's range mode (Ctrl+Shift+Enter, Home, Ctrl+K).
            var editor = Ui(() => { var f = new Form_map_modify { CurrentMap = GameScripts.Game.maps[0] }; f.Show(); return f; });
            Editor(editor, Keys.Control | Keys.Shift | Keys.Return);
            Editor(editor, Keys.Home);
            Editor(editor, Keys.Control | Keys.K);
            Answer("请按下要修改的键", f => typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(f.Controls.Find("key", true)[0], new object[] { new KeyEventArgs(Keys.G) }));
            Type("指令编辑", "tts\t区域键");
            Ui(() => editor.Dispose());
            Go();
            Press(Keys.G);
            Said("区域键");
            Press(Keys.H);
            Said("地砖键");
            Press(Keys.J);
            Said("全局键");
            Walk(Keys.A, 1, 2);
            Press(Keys.G);
            Press(Keys.H);
            Assert.Equal((1, 1), (Count("区域键"), Count("地砖键")));
        }

        /// <summary>
        /// The Event of (4,4) is hinder. go and walking move the player, awaited on x and then y.
        /// walk with true puts the player at (1,1), read straight after Run, and situ plays the
        /// map's f.ogg there. The last walk reaches place.y 4 yet leaves the player at (4,3).
        /// </summary>
        [Fact]
        public void MapCommandsMoveThePlayer()
        {
            Enter(World(m =>
            {
                m.path[4, 4].Event = new[] { "hinder" };
                m.path[2, 2].prop.Add(new ItemData { label = "苹果", many = 1 });
            }));
            Run("go\t6+6");
            Until(() => GameScripts.SaveState.x == 4);
            Run("walking\t8");
            Until(() => GameScripts.SaveState.y == 3);
            Run("walk\t1\t1\ttrue");
            Assert.Equal((1, 1), Ui(() => (GameScripts.SaveState.x, GameScripts.SaveState.y)));
            heard = "";
            Run("situ");
            Heard("play sound/foot/f.ogg");
            Run("walk\t4\t3", "walking\t8");
            Until(() => GameScripts.SaveState.place.y == 4);
            Assert.Equal((4, 3), Ui(() => (GameScripts.SaveState.x, GameScripts.SaveState.y)));
        }

        /// <summary>
        /// enter picks up the apple. After a qt to an unknown map and a visit to m2, m1 still has
        /// no apple, so the entered map's state was kept. map remove m1 drops that state and the
        /// apple is back. map removeall leaves only the current m1 in SaveState.maps.
        /// </summary>
        [Fact]
        public void EnteringAgainKeepsTheMapStateUntilTheMapIsRemoved()
        {
            var g = World(m => m.path[2, 2].prop.Add(new ItemData { label = "苹果", many = 1 }));
            g.props.Add(new ItemData { label = "苹果" });
            g.maps.Add(Map("m2", 3, 3));
            Enter(g);
            Run("enter");
            Until(() => GameScripts.SaveState.me.bag.Count == 1);
            Run("qt\t无此地图\t1\t1");
            Go("m2", 1, 1);
            Go("m1");
            Assert.Empty(Ui(() => GameScripts.SaveState.map.path[2, 2].prop));
            Run("map\tremove\tm1");
            Until(() => GameScripts.SaveState.map?.path[2, 2].prop.Count == 1);
            Run("map\tremoveall");
            Until(() => GameScripts.SaveState.maps.Count == 1 && GameScripts.SaveState.map?.label == "m1");
        }

        /// <summary>
        /// map.event 1 runs its second script at first, its first after map.op 1, and its second
        /// again after map.cl 1. mo sets fields of (3,2), and the tts tags read them back as
        /// 森林Falsewall.ogg. D then bumps with wall.ogg and x stays 2.
        /// </summary>
        [Fact]
        public void MapScriptVerbsReadAndChangeTiles()
        {
            Enter(World());
            Run("map.event\t1\ttts$开着\ttts$关着");
            Said("关着");
            Run("map.op\t1", "map.event\t1\ttts$已开\ttts$未开");
            Said("已开");
            Run("map.cl\t1", "map.event\t1\ttts$又开\ttts$又关");
            Said("又关");
            Run("mo\thinder\t3\t2\tfalse", "mo\tbump\t3\t2\twall.ogg", "tts\t<map.name><mo.hinder.3.2><mo.bump.3.2>");
            Said("森林Falsewall.ogg");
            Step(Keys.D);
            Heard("play sound/foot/wall.ogg");
            Assert.Equal(2, Ui(() => GameScripts.SaveState.x));
        }

        

        /// <summary>
        /// Reads a private double of the marker's bass player by reflection.
        /// </summary>
        static double Field(Position p, string name) => (double)typeof(EditorTools.bass).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(p.player);

        /// <summary>
        /// With the marker at (4,2), the player at (2,2) gives pan 2.0 and gain 0.8. At (3,2), one
        /// cell closer, pan is 1.0 and gain 0.9, so pan follows the x distance, 4−2 and then 4−3.
        /// On m2, after 100 ms to settle, 500 ms pass without bird. Returning plays it again, and
        /// sign remove empties the list and silences it.
        /// </summary>
        [Fact]
        public void VoiceMarkersPlayAroundThePlayerAndStopOnLeavingTheMap()
        {
            var g = World(m => m.mapVoiceRange = "1");
            g.maps.Add(Map("m2", 3, 3));
            Enter(g);
            // a map saved without a marker list clears and then adds markers
            Ui(() => GameScripts.SaveState.map.voice_sign = null);
            Run("sign\tclear", "sign\tadd\tbird\t4\t2\t150\tbird.ogg");
            Heard("play sound/bird.ogg");
            var bird = Ui(() => GameScripts.SaveState.map.voice_sign.Single());
            Assert.Equal((2.0, 0.8), Ui(() => (Field(bird, "pan"), Math.Round(Field(bird, "gain"), 3))));
            Walk(Keys.D, 3, 2);
            Assert.Equal((1.0, 0.9), Ui(() => (Field(bird, "pan"), Math.Round(Field(bird, "gain"), 3))));
            Go("m2", 1, 1);
            Thread.Sleep(100);
            heard = "";
            Thread.Sleep(500);
            Assert.DoesNotContain("bird", heard + Output());
            Go();
            Heard("play sound/bird.ogg");
            Run("sign\tremove\tbird");
            Assert.Empty(Ui(() => GameScripts.SaveState.map.voice_sign));
            Thread.Sleep(100);
            heard = "";
            Thread.Sleep(500);
            Assert.DoesNotContain("bird", heard + Output());
        }

        /// <summary>
        /// c1's script is two parts joined by |, and waiting for 嗒 shows a run. While c1 runs,
        /// clock.now lies between 0 and 150. After clock.pause, 400 ms add no runs and the spoken
        /// value begins with 0. clock.next runs the script once more, clock.remove leaves only c2,
        /// and clock.clear empties the list.
        /// </summary>
        [Fact]
        public void AClockRunsItsScriptWhenItsTimeHasPassedAndCanBePausedStepped()
        {
            Begin(new game());
            Run("clock\tc1\t150\ttts$滴答|tts$嗒");
            Said("嗒");
            Run("tts\t剩<clock.now.c1>");
            Said("剩");
            // says holds 剩 followed by the number, so Substring(1) parses only the number.
            Assert.InRange(int.Parse(Ui(() => GameScripts.says).Substring(1)), 0, 150);
            Run("clock.pause\tc1");
            // An empty Ui call goes through Ui once after the pause, before the count is taken.
            Ui(() => { });
            var n = Count("滴答");
            Thread.Sleep(400);
            Assert.Equal(n, Count("滴答"));
            Run("tts\t停<clock.now.c1>", "clock.next\tc1");
            Said("停0");
            Until(() => Count("滴答") == n + 1);
            Run("clock\tc2\t100\ttts$二", "clock.remove\tc1");
            Assert.Equal("c2", Ui(() => GameScripts.SaveState.time.Single().label));
            Run("clock.clear");
            Assert.Empty(Ui(() => GameScripts.SaveState.time));
        }

        /// <summary>
        /// save stores c1. After clock.clear and load, it is back, open, and has run at least twice
        /// more, so the count exceeds n + 1.
        /// </summary>
        [Fact]
        public void ClocksAreSavedWithTheGameAndRestoredOnLoad()
        {
            Begin(new game());
            Run("clock\tc1\t200\ttts$存档钟", "save", "clock.clear");
            Assert.Empty(Ui(() => GameScripts.SaveState.time));
            var n = Count("存档钟");
            Run("load");
            Until(() => Count("存档钟") > n + 1);
            Assert.True(Ui(() => GameScripts.SaveState.time.Single().open));
        }
    }
}
