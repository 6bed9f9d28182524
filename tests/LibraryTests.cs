/*
 * Calls the library helpers directly, without playing a game. The checks cover text splitting and
 * block expansion, number parsing and clamping, random picks, area tests, the table cursors,
 * storage, the locked archive and speech engines. Every class still derives from GameTest, so the
 * UI thread is started before any of them runs. Only the speech tests go through Start, Answer and
 * Ui. The other tests that need files work in a new folder under the temporary path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using EditorTools;
using Xunit;
using static 流光游戏编辑器.Tests.GameHost;

namespace 流光游戏编辑器.Tests
{
    /// <summary>The library's text rules that script reading rests on.</summary>
    public class LibraryTextTests : GameTest
    {
        [Fact]
        public void WbhKeepsEscapedSeparatorsAndPadsSoIndexNumExists()
        {
            // "%|" is a literal "|" inside one command of a "|" list; the escape is consumed.
            Assert.Equal(new[] { "say\ta|b", "end" }, StringUtil.wbh("say\ta%|b|end", "|"));
            // role_ADD / skill read [1] of wbh(label, ".", 1) whether or not the label has a dot.
            Assert.Equal(new[] { "hero", "" }, StringUtil.wbh("hero", ".", 1));
            // When the label has a dot, index 1 is the part after it.
            Assert.Equal("next", StringUtil.wbh("hero.next", ".", 1)[1]);
            // The third argument pads the result: 10 gives at least eleven parts, even though the
            // text has only two.
            Assert.True(StringUtil.wbh("a.b", ".", 10).Length >= 11);
            // Lines are not escaped: "%" before a newline stays.
            Assert.Equal(new[] { "50%", "x" }, StringUtil.wbh("50%\nx", "\n"));
        }

        [Fact]
        public void ObtainSplitsAtTheFirstSeparatorIntoExactlyTwoParts()
        {
            // Only the first separator splits the text; any later = stays inside the second part.
            Assert.Equal(new[] { "key", "say\tx=y" }, StringUtil.obtain("key=say\tx=y", "="));
            // With no separator, the result is the whole text and an empty second part.
            Assert.Equal(new[] { "end", "" }, StringUtil.obtain("end", "\t"));
            Assert.Equal("b.c", StringUtil.obtain("a.b.c", ".")[1]);
        }

        [Fact]
        public void Recursion0ExpandsEveryBlockWithItsOwnMarks()
        {
            // Each block is replaced by the function's result on its contents, and the marks are
            // dropped.
            Assert.Equal("a[x]b[y]", StringUtil.recursion0("a{x}b{y}", "{", "}", v => "[" + v + "]"));
            // Both nested blocks are expanded, which gives ((in)out).
            Assert.Equal("((in)out)", StringUtil.recursion0("{{in}out}", "{", "}", v => "(" + v + ")"));
            // An empty block still calls the function, with an empty string.
            Assert.Equal("a-b", StringUtil.recursion0("a{}b", "{", "}", v => v + "-"));
        }

        [Fact]
        public void ArgSplitterNumbersEveryFieldAndFlagsEveryIndex()
        {
            // Position.lxy_toXy reads n[1] and n[2]; the last field is a number too.
            var n = new ArgSplitter("place\t3\t4.5", "\t", 0).n;
            // The command word is not a number and reads as 0; n[1] and n[2] are 3 and 4.5.
            Assert.Equal(new[] { 0, 3, 4.5 }, n.Take(3));
            // A list gives one number for each entry, in the same order.
            Assert.Equal(new[] { 1, 2.5 }, new ArgSplitter(new List<string> { "1", "2.5" }).n);
            // A field set by name is the field read back, by name or by index.
            var row = new ArgSplitter("say\ta", "\t");
            row.s1 = "b";
            row.s3 = "d";
            Assert.Equal(("b", "d", "b"), (row.s1, row.s3, row[1]));
            // var_value reads bo[0] (set story / uh, a list), bo[1] and bo[2] (ini event), each
            // parsed with StringUtil.tf; empty or unknown text is false.
            Assert.Equal(new[] { true, true, false }, new ArgSplitter(new List<string> { "t", "true", "" }).bo);
            // In this row, event and maybe read as false, while a lone ! and True read as true.
            Assert.Equal(new[] { false, true, true, false }, new ArgSplitter("event\t!\tTrue\tmaybe", "\t").bo.Take(4));
            // A leading ! negates the value: !false is true, and !true is false; f alone is false.
            Assert.Equal(new[] { true, false, false }, new ArgSplitter("!false\tf\t!true", "\t").bo.Take(3));
        }

        [Fact]
        public void KeyTextReadsBackToTheSameKeys()
        {
            // Key bindings are written with key_toString and read with simple.change.
            foreach (var k in new[] { Keys.A, Keys.Control | Keys.F2, Keys.Control | Keys.Alt | Keys.Shift | Keys.D1, Keys.Shift | Keys.Return })
            {
                // Each key with its modifiers comes back unchanged after key_toString and then
                // change.
                Assert.Equal(k, simple.change(StringUtil.key_toString(k)));
            }
            Assert.Equal(Keys.Control | Keys.F2, simple.change("Ctrl+F2"));
            // An unknown key name gives Keys.None, not just the Ctrl modifier.
            Assert.Equal(Keys.None, simple.change("Ctrl+NoSuchKey"));
        }
    }

    /// <summary>number, rand and whether: the arithmetic scripts and maps rest on.</summary>
    public class LibraryNumberTests : GameTest
    {
        [Fact]
        public void LimitLetsMaxWinParseGivesZeroAndMathDividesExactly()
        {
            // Values below the range are clamped to its bottom, and values above it to its top.
            Assert.Equal(0, number.limit(-3, 0, 9));
            Assert.Equal(9, number.limit(12, 0, 9));
            // An empty bag: limit(n, 0, Count-1) must give -1 ("no item").
            Assert.Equal(-1, number.limit(0, 0, -1));
            Assert.Equal(-1, number.limit(3, 0, (int?)-1));
            // A null max sets no upper bound, so 7 stays 7.
            Assert.Equal(7, number.limit(7, 0, (int?)null));
            Assert.Equal(2.5, number.limit(2.5, 0.0, 3.0));
            // Text that cannot be parsed, and null, both give 0 instead of throwing.
            Assert.Equal(0, number.parse("abc"));
            Assert.Equal(0, number.parse(null));
            Assert.Equal(-2.25, number.parse("-2.25"));
            // parse_long drops the fraction: 2.7 gives 2, not 3.
            Assert.Equal(2, number.parse_long("2.7"));
            // Division is not integer division: 7/2 gives 3.5.
            Assert.Equal(3.5, number.math("7/2"));
            Assert.Equal(8, number.math("2*(3+1)"));
            // An incomplete expression gives 0.
            Assert.Equal(0, number.math("1+"));
        }

        [Fact]
        public void SjIncludesBothEnds()
        {
            // Callers pick list[rand.sj(0, Length-1)].
            var seen = new HashSet<int>();
            for (int i = 0; i < 300; i++)
            {
                // Three hundred draws from 0..2 are expected to hit all three values, which shows
                // the upper bound is included.
                seen.Add(rand.sj(0, 2));
            }
            Assert.Equal(new[] { 0, 1, 2 }, seen.OrderBy(v => v));
            // Equal bounds give that bound.
            Assert.Equal(5, rand.sj(5, 5));
        }

        [Fact]
        public void WhetherFiresOnceInsideAnyRectangleWithItsEdges()
        {
            // Edge points count as inside: (2,2) and (4,3) fire, while (5,3) and (3,1) do not.
            // Each call adds at most one, even where the two rectangles overlap.
            var area = new whether(new List<number> { new number(4, 4, 2, 2), new number(2, 2, 3, 3) }, new[] { "" });
            int fired = 0;
            area.tf(2, 2, 0, () => fired++);
            area.tf(4, 3, 9, () => fired++);
            Assert.Equal(2, fired);
            area.tf(5, 3, 0, () => fired++);
            area.tf(3, 1, 0, () => fired++);
            Assert.Equal(2, fired);
        }
    }

    /// <summary>The cursors the editors move: table, tables over dicts keys, table_array.</summary>
    public class LibraryTableTests : GameTest
    {
        [Serializable]
        class Row { public string name; public bool sel; }

        /// <summary>
        /// Builds rows named r0 up to r(n-1).
        /// </summary>
        static table<Row> Rows(int n) => new table<Row>(Enumerable.Range(0, n).Select(i => new Row { name = "r" + i }).ToList());

        [Fact]
        public void TableMovesStopAtTheEdgesAndLimitReportsThem()
        {
            var t = Rows(3);
            // At the first row, limit(-1) reports the top edge.
            Assert.True(t.limit(-1));
            // Moves clamp instead of wrapping: -5 stays on r0, and +10 stops at index 2.
            t.move(-5);
            Assert.Equal("r0", t.obj.name);
            t.move(10);
            Assert.Equal(2, t.l);
            Assert.Equal("r2", t.obj.name);
            Assert.True(t.limit(1));
            Assert.False(t.limit(-1));
            // Swapping past the end leaves the order alone.
            t.swap(1);
            Assert.Equal("r2", t.panel[2].name);
            // No match: the cursor stays.
            Assert.Equal(2, t.find(r => r.name == "none"));
            // With obj cleared, limit(1) reports no edge and puts the cursor back on the first
            // row.
            t.obj = null;
            Assert.False(t.limit(1));
            Assert.Equal("r0", t.obj.name);
            // An empty table has a null obj, and limit reports an edge.
            var empty = new table<Row>(new List<Row>());
            Assert.Null(empty.obj);
            Assert.True(empty.limit(1));
            // The key list stops on its last entry too.
            var data = new datas();
            data.ADD("a", new[] { "1" });
            data.ADD("b", new[] { "2" });
            // MoveIndex clamps to the last key, the same as move.
            data.MoveIndex(5);
            Assert.Equal("b", data.obj.Key);
        }

        [Fact]
        public void TableSlowMoveMarksEveryRowPassedAndRemoveStepsBack()
        {
            // Shift+End selection: setSel(Cursor.length) from row 1.
            var t = Rows(5);
            t.jump(1);
            // The action runs on each row passed but not on the starting row: from row 1 to row 4
            // it marks rows 2, 3 and 4.
            t.move(t.length, r => r.sel = true);
            Assert.Equal(new[] { false, false, true, true, true }, t.panel.Select(r => r.sel));
            Assert.Equal(4, t.l);
            // A move past the end passes the last row once.
            var passed = new List<string>();
            t.jump(2);
            // From row 2, a move of 5 passes r3 and r4 once each and then stops.
            t.move(5, r => passed.Add(r.name));
            Assert.Equal(new[] { "r3", "r4" }, passed);
            // Shift+Home from row 2 marks rows 1 and 0.
            t = Rows(4);
            t.jump(2);
            // move(-2) from row 2 marks rows 1 and 0 but leaves row 2 unmarked.
            t.move(-t.l, r => r.sel = true);
            Assert.Equal(new[] { true, true, false, false }, t.panel.Select(r => r.sel));
            // Removing row 0 keeps index 0, which now holds r1.
            t.remove();
            Assert.Equal(0, t.l);
            Assert.Equal("r1", t.obj.name);
            t.jump(2);
            // Rows are now r1, r2, r3; removing the last one steps the cursor back onto r2.
            t.remove();
            Assert.Equal("r2", t.obj.name);
        }

        [Fact]
        public void PasteInsertsACopyAfterTheCursorInAnyTable()
        {
            // Each paste inserts a new copy of the clipboard, and the cursor lands on the row just
            // pasted.
            var t = new table<Row> { clipboard = new Row { name = "c" } };
            t.paste();
            t.paste();
            Assert.Equal(new[] { "c", "c" }, t.panel.Select(r => r.name));
            Assert.NotSame(t.panel[0], t.panel[1]);
            Assert.Same(t.panel[1], t.obj);
            // After clear the cursor starts again from the top.
            t = Rows(5);
            t.jump(4);
            t.CopyCurrent();
            t.clear();
            t.ADD(new Row { name = "a" });
            t.paste();
            t.insert(new Row { name = "b" });
            // ADD appended a without moving the cursor, so the paste lands before it and b follows
            // the pasted r4.
            Assert.Equal(new[] { "r4", "b", "a" }, t.panel.Select(r => r.name));
        }

        [Fact]
        public void DictsReadMissingKeysAsTheDefaultAndTablesFollowItsKeys()
        {
            var dk = new dictkey();
            // A missing key reads as null and is not added to keys.
            Assert.Null(dk.kv[Keys.F5]);
            Assert.Empty(dk.kv.keys);
            // The default given to the constructor is what a missing key returns.
            Assert.Equal("", new dicts<string, string>("")["x"]);
            // program_key: the cursor browses kv.keys itself.
            var cursor = new tables<Keys>(Keys.None) { panel = dk.kv.keys };
            cursor.move(0);
            Assert.Equal(Keys.None, cursor.obj);
            Assert.True(cursor.limit(1));
            dk.kv[Keys.A] = new[] { "say\ta" };
            dk.kv[Keys.B] = new[] { "say\tb" };
            // Writing a key that already exists replaces its value and keeps its place, without
            // adding a second entry.
            dk.kv[Keys.A] = new[] { "say\ta2" };
            Assert.Equal(new[] { Keys.A, Keys.B }, cursor.panel.ToArray());
            Assert.False(cursor.limit(1));
            // Once keys exist, limit puts the cursor on the first key.
            Assert.Equal(Keys.A, cursor.obj);
            cursor.move(5);
            Assert.Equal(Keys.B, cursor.obj);
            Assert.True(cursor.limit(1));
            // B is removed from the dict and then from the cursor, which leaves the cursor on A.
            dk.kv.remove(cursor.obj);
            cursor.remove();
            Assert.Equal(Keys.A, cursor.obj);
            Assert.Null(dk.kv[Keys.B]);
            // Adding B again appends it after A.
            dk.kv[Keys.B] = new[] { "again" };
            Assert.Equal(new[] { Keys.A, Keys.B }, dk.kv.keys.ToArray());
        }

        [Fact]
        public void GridMovesStopAtTheEdgesAndZbVisitsOnlySelectedCells()
        {
            var grid = new string[4, 3];
            // The first index is x and the second is y, so this cell is the corner at (3,2).
            grid[3, 2] = "corner";
            var t = new table_array<string>(grid);
            t.move(9, 9);
            Assert.Equal((3, 2, "corner"), (t.x, t.y, t.obj));
            // -9 clamps x to 0, while y moves from 2 to 1.
            t.move(-9, -1);
            Assert.Equal((0, 1), (t.x, t.y));
            Assert.False(t.getSels());
            // Marks x 1..2 by y 0..1, four cells in all.
            t.setSel(true, 1, 0, 2, 1);
            Assert.True(t.getSels());
            var visited = new List<(int, int)>();
            // Setting zb runs it at once over the selected cells, with x in the outer loop and y
            // in the inner loop.
            t.zb = (x, y) => visited.Add((x, y));
            Assert.Equal(new[] { (1, 0), (1, 1), (2, 0), (2, 1) }, visited);
            t.jump(2, 1);
            Assert.True(t.sel);
        }
    }

    /// <summary>Saved data and the locked voice archive.</summary>
    public class LibraryStorageTests : GameTest
    {
        /// <summary>
        /// A new folder for each call, so the tests never share files.
        /// </summary>
        static string Temp() => Path.Combine(Path.GetTempPath(), "lib" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void StorageRoundTripsThroughNewFoldersWithAKeyAndCopiesDeeply()
        {
            var dk = new dictkey();
            dk.kv[Keys.F1] = new[] { "say\t你好" };
            var path = Path.Combine(Temp(), "data", "keys.dat");
            // save creates the missing folders, and the third argument is a key that read must be
            // given again.
            storage.save(path, dk, "k1");
            var back = storage.read<dictkey>(path, "k1");
            Assert.Equal(new[] { Keys.F1 }, back.kv.keys.ToArray());
            Assert.Equal("say\t你好", back.kv[Keys.F1][0]);
            // Reading with a different key throws.
            Assert.ThrowsAny<Exception>(() => storage.read<dictkey>(path, "k2"));
            // copy is deep: changing the copy's array or adding a key leaves dk unchanged.
            var copy = storage.copy(dk);
            copy.kv[Keys.F1][0] = "changed";
            copy.kv[Keys.F2] = new[] { "x" };
            Assert.Equal("say\t你好", dk.kv[Keys.F1][0]);
            Assert.Null(dk.kv[Keys.F2]);
        }

        [Fact]
        public async Task ZipLocksAFolderAndOpensItOnlyWithItsPassword()
        {
            var root = Temp();
            var audio = Path.Combine(root, "audio");
            Directory.CreateDirectory(Path.Combine(audio, "sound"));
            File.WriteAllText(Path.Combine(audio, "sound", "a.txt"), "voice");
            var dat = Path.Combine(root, "data", "voice.dat");
            // Lock writes the archive into a data folder that does not exist yet.
            await Zip.Lock(audio, dat, "pw");
            var cache = Path.Combine(root, "cache", "voice");
            // open unpacks the archive into cache/voice with the same inner paths.
            await Zip.open(dat, cache, "pw");
            Assert.Equal("voice", File.ReadAllText(Path.Combine(cache, "sound", "a.txt")));
            // A different password makes open throw.
            await Assert.ThrowsAnyAsync<Exception>(() => Zip.open(dat, Path.Combine(root, "wrong"), "other"));
        }
    }

    /// <summary>Choosing the speech engine and speaking through it.</summary>
    public class LibrarySpeechTests : GameTest
    {
        [Fact]
        public void AnEngineChosenOnFirstRunIsSavedAndSpeaks()
        {
            // Without api\tts.ini the start asks for an engine by its menu name.
            var answer = Task.Run(() => Answer("请选择", f => ((ListBox)f.Controls.Find("list", true)[0]).SelectedItem = "争渡"));
            Start(null, dir =>
            {
                File.Delete(Path.Combine(dir, "api", "tts.ini"));
                // As in a new process: no engine chosen yet.
                typeof(tts).GetField("Settings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new SpeechSettings());
            });
            answer.Wait();
            // The chosen menu name is saved as its code.
            Assert.Equal("zdsr", storage.read<SpeechSettings>(Path.Combine(Folder, "api", "tts.ini")).sl);
            Output();
            Ui(() => GameScripts.SpeakText("你好"));
            Assert.Contains("[zdsr] 你好", Output());
        }

        [Fact]
        public void EveryMenuEngineMapsToACodeThatSayDispatches()
        {
            var settings = new SpeechSettings();
            // Menu name, code, the stand-in's line (null: it does not write to Console).
            var engines = new (string, string, string)[]
            {
                ("讯飞", "xf", null), ("UniversalSpeech", "us", "universalspeech"), ("心意", "xytts", "vvtts"),
                ("sapi", "sapi", "sapi"), ("之多云", "zdcl", null), ("争渡", "zdsr", "zdsr"), ("nvda", "nvda", "nvda"), ("保益", "by", "boy"),
            };
            foreach (var (name, code, line) in engines)
            {
                // conversion turns each menu name into its code.
                Assert.Equal(code, settings.conversion(name));
                // Two engines write nothing to Console, so for those only the mapping from name to
                // code is checked.
                if (line != null)
                {
                    Output();
                    Ui(() => tts.say("测试", code));
                    Assert.Contains($"[{line}] 测试", Output());
                }
            }
        }
    }
}
