using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EditorTools;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace 流光游戏编辑器.Tests
{
    /// <summary>
    /// Base of every test class. Mono runs a class's static initialisers when a method that reads
    /// it is compiled, so the program's statics (forms among them) could first be made on a test
    /// thread, which would then own Windows Forms' posting of awaits. The UI thread is started
    /// here first, before any test method is compiled.
    /// </summary>
    public abstract class GameTest
    {
        protected GameTest()
        {
            GameHost.Ready();
        }
    }

    /// <summary>
    /// Runs the program's own Form1 on one UI thread for the whole test run, each game from a new
    /// temporary game folder, and hands it keys and dialog answers as a user would.
    /// </summary>
    public static class GameHost
    {
        static Form anchor;
        static SynchronizationContext context;
        static readonly StringWriter output = new StringWriter();
        public static string Folder;

        static GameHost()
        {
            Console.SetOut(TextWriter.Synchronized(output));
            // The runner's test threads come from the pool and wait here; the program's own
            // background work (the compiler it starts, timers) needs pool threads of its own.
            ThreadPool.SetMinThreads(32, 32);
            var ready = new ManualResetEventSlim();
            Form form = null;
            SynchronizationContext ui_context = null;
            var ui = new Thread(() =>
            {
                Application.ThreadException += (s, e) => Console.WriteLine(e.Exception);
                // The test runner's own context must not flow here: awaits in the program come
                // back to this thread's message loop, as in the program.
                ui_context = new WindowsFormsSynchronizationContext();
                SynchronizationContext.SetSynchronizationContext(ui_context);
                form = new Form();
                var handle = form.Handle;
                ready.Set();
                Application.Run();
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            using (ExecutionContext.SuppressFlow())
            {
                ui.Start();
            }
            ready.Wait();
            anchor = form;
            context = ui_context;
        }

        /// <summary>
        /// Runs on the UI thread. Mono runs an invoked delegate in the caller's context, so the
        /// UI thread's own context is put back first: awaits in the program return to its loop.
        /// </summary>
        public static T Ui<T>(Func<T> f) => (T)anchor.Invoke((Func<T>)(() =>
        {
            SynchronizationContext.SetSynchronizationContext(context);
            return f();
        }));

        public static void Ready()
        {
        }

        public static void Ui(Action a) => Ui(() => { a(); return 0; });

        /// <summary>What the stand-ins wrote (sounds played, speech engines) since the last call.</summary>
        public static string Output()
        {
            lock (output)
            {
                var text = output.ToString();
                output.GetStringBuilder().Clear();
                return text;
            }
        }

        /// <summary>
        /// Makes a game folder whose data\game.dat holds the given game, starts Form1 there and
        /// waits until it has loaded. The speech engine is NVDA's stand-in (api\tts.ini).
        /// </summary>
        public static void Start(game g, Action<string> prepare = null)
        {
            Folder = Path.Combine(Path.GetTempPath(), "game" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Folder, "data"));
            Directory.CreateDirectory(Path.Combine(Folder, "api"));
            Directory.SetCurrentDirectory(Folder);
            storage.save(@"api\tts.ini", new SpeechSettings { sl = "nvda" });
            if (g != null)
            {
                storage.save(@"data\game.dat", g);
            }
            prepare?.Invoke(Folder);
            Output();
            // The program's static state is first touched on the UI thread, as in the program.
            Ui(() =>
            {
                Form1.fw?.Hide();
                GameScripts.BackgroundForm?.Dispose();
                // What an earlier game left running or held: its clocks, keys, settings and step gates.
                foreach (clock c in GameScripts.SaveState.time)
                {
                    c.stop();
                }
                foreach (Keys k in Enum.GetValues(typeof(Keys)))
                {
                    keyclass.up(k);
                }
                GameScripts.GameIni = new inis();
                GameScripts.news.Clear();
                GameScripts.FightRound = new fight_round();
                GameScripts.loaded = false;
                GameScripts.Game = new game();
                GameScripts.SaveState = new saves();
                GameScripts.IniSettings = new iniGame();
                GameScripts.gms = null;
                GameScripts.journal.Clear();
                GameScripts.says = "";
                GameScripts.scene_no = true;
                new Form1().Show();
            });
            // Loading ends with the focus wait (GameScripts.delay), which ignores keys while it runs.
            WaitFor(() => GameScripts.loaded && GameScripts.scene_no);
        }

        /// <summary>A key pressed in the game window (or the window that has it).</summary>
        public static void Press(Keys k, Action<Keys> to = null)
        {
            anchor.BeginInvoke((Action)(() =>
            {
                SynchronizationContext.SetSynchronizationContext(context);
                keyclass.down(k & Keys.KeyCode);
                (to ?? Form1.fw.use_key)(k);
                keyclass.up(k & Keys.KeyCode);
            }));
            Ui(() => { });
        }

        public static void WaitFor(Func<bool> done, int ms = 30000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!Ui(done))
            {
                // The message is built only on a time-out: building it reads (and clears) Output().
                if (DateTime.Now >= end)
                    Assert.Fail("timed out; output: " + Output() + "; forms: " + Ui(() => string.Join(",", Application.OpenForms.Cast<Form>().Select(f => f.Text))) + "; journal: " + string.Join("|", GameScripts.journal));
                Thread.Sleep(20);
            }
        }

        /// <summary>Waits for the spoken text to contain the given words.</summary>
        public static void Spoken(string text, int ms = 30000) => WaitFor(() => GameScripts.says.Contains(text), ms);

        /// <summary>
        /// Waits for a dialog of the library's window class whose title contains the given text,
        /// lets fill set it up, accepts it (or cancels it) and waits until it has closed, so what
        /// the program does with the answer is done before the test goes on.
        /// </summary>
        public static void Answer(string title, Action<Form> fill, bool ok = true)
        {
            Form dialog = null;
            WaitFor(() => (dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Text.Contains(title))) != null);
            Ui(() =>
            {
                fill?.Invoke(dialog);
                dialog.DialogResult = ok ? DialogResult.OK : DialogResult.Cancel;
            });
            WaitFor(() => dialog.IsDisposed || !dialog.Visible);
        }

        /// <summary>Answers a dialog by setting its text box.</summary>
        public static void Type(string title, string text) => Answer(title, f => f.Controls.Find("text", true)[0].Text = text);

        /// <summary>A real, silent Ogg Vorbis file for each name under the folder (the Bass stand-in reads .ogg with NVorbis).</summary>
        public static void Ogg(string dir, params string[] files)
        {
            foreach (var f in files)
            {
                var path = Path.Combine(dir, f.Replace('\\', '/'));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, Convert.FromBase64String("T2dnUwACAAAAAAAAAAABAAAAAAAAAErVpWABHgF2b3JiaXMAAAAAAUSsAAAAAAAAAAAAAAAAAACIAU9nZ1MAAAAAAAAAAAAAAQAAAAEAAAB+zx+XAhA0A3ZvcmJpcwAAAAAAAAAAAQV2b3JiaXMAQkNWAQACAAAAAAAAABAAAAgAAAAAAAAAAAAAACAAAAAAAAAAAAAAAAAAABBPZ2dTAAS5AQAAAAAAAAEAAAACAAAAgLgqSwEBAA=="));
            }
        }

        /// <summary>A silent 8 kHz 16-bit mono .wav of the given length under the folder.</summary>
        public static void Wav(string dir, string file, double seconds)
        {
            var path = Path.Combine(dir, file.Replace('\\', '/'));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            int data = (int)(8000 * seconds) * 2;
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + data); w.Write("WAVEfmt ".ToCharArray());
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000);
                w.Write((short)2); w.Write((short)16); w.Write("data".ToCharArray()); w.Write(data);
                w.Write(new byte[data]);
            }
        }

        public static GameMap Map(string label, int width, int height)
        {
            var map = new GameMap { label = label, name = label };
            map.birth(label, label, "", "", "", "", width, height);
            return map;
        }

        public static PlotScript Plot(string name, string data)
        {
            var plot = new PlotScript { name = name, data = data };
            plot.birth();
            return plot;
        }
    }
}
