using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Dotnet.Speech;
using EditorTools;
using Xunit;
using static 流光游戏编辑器.Tests.GameHost;

namespace 流光游戏编辑器.Tests
{
    public class AISoundTests : GameTest
    {
        /// <summary>The engine saved in api\tts.ini ("" while the program is writing it).</summary>
        static string Engine()
        {
            try
            {
                return storage.read<SpeechSettings>(@"api\tts.ini").sl;
            }
            catch (IOException)
            {
                return "";
            }
        }

        static void Until(SpeechStatus status, int ms = 3000)
        {
            // Polls every 5 ms and fails once the deadline passes, reporting the status it is
            // still in.
            var end = DateTime.Now.AddMilliseconds(ms);
            while (AISound.GetStatus() != status)
            {
                Assert.True(DateTime.Now < end, "still " + AISound.GetStatus() + ", not " + status);
                Thread.Sleep(5);
            }
        }

        [Fact]
        public void SetttsXfSpeaksTheGameThroughAISound()
        {
            var g = new game();
            // The plot's script switches the engine to "xf"; the test waits until that choice is
            // saved in tts.ini before speaking.
            g.plots.Add(Plot("main", "开始#settts\txf"));
            Start(g);
            Spoken("开始");
            Assert.Contains("[nvda] 开始", Output());
            WaitFor(() => Engine() == "xf");
            // Stopping first makes the Speaking status checked next come from this text alone.
            AISound.Stop();
            Ui(() => GameScripts.SpeakText("讯飞你好"));
            Assert.Equal(SpeechStatus.Speaking, AISound.GetStatus());
            Assert.DoesNotContain("讯飞你好", Output());
            AISound.Stop();
        }

        [Fact]
        public void WithoutTtsIniTheChosenEngineIsAskedForSavedAndUsed()
        {
            Task answer = null;
            Start(null, d =>
            {
                // As in a new process: no engine chosen yet.
                typeof(tts).GetField("Settings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new SpeechSettings());
                File.Delete(@"api\tts.ini");
                // The answer runs on another task because the choice dialog blocks. It finds the
                // prompt by the default combo title and picks "sapi" in the control named "list",
                // the name window.combo gives its ListBox.
                answer = Task.Run(() => Answer("请选择", f => ((ListBox)f.Controls.Find("list", true)[0]).SelectedItem = "sapi"));
            });
            answer.Wait();
            Assert.Equal("sapi", Engine());
            Ui(() => GameScripts.SpeakText("你好"));
            Assert.Contains("[sapi] 你好", Output());
        }

        /// <summary>A process of the given name (a copy of sleep) until disposed.</summary>
        static IDisposable Running(string name)
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // A renamed copy of sleep gives a process whose name matches the one screen-reader
            // detection looks for. chmod restores the execute bit in case the copy did not keep
            // it.
            File.Copy("/bin/sleep", Path.Combine(dir, name));
            Process.Start("chmod", "+x " + Path.Combine(dir, name)).WaitForExit();
            var p = Process.Start(new ProcessStartInfo(Path.Combine(dir, name), "60") { UseShellExecute = false });
            // Disposing kills the process and waits for it before deleting its directory, so the
            // check by name sees it gone.
            return new Stop(() => { p.Kill(); p.WaitForExit(); Directory.Delete(dir, true); });
        }

        class Stop : IDisposable
        {
            readonly Action a;
            public Stop(Action a) { this.a = a; }
            public void Dispose() => a();
        }

        [Fact]
        public void ShowSpeaksThroughTheFirstRunningScreenReader()
        {
            // Three steps check the order of preference: with no reader running the text goes to
            // vvtts, with nvda running to NVDA, and with ZDSRMain also running to zdsr alone.
            Start(null);
            Ui(() => tts.show("一"));
            Assert.Contains("[vvtts] 一", Output());
            using (Running("nvda"))
            {
                Ui(() => tts.show("二"));
                Assert.Contains("[nvda] 二", Output());
                using (Running("ZDSRMain"))
                {
                    Ui(() => tts.show("三"));
                    var o = Output();
                    Assert.Contains("[zdsr] 三", o);
                    Assert.DoesNotContain("[nvda]", o);
                }
            }
        }

        [Fact]
        public void AISoundSettersKeepToTheirRanges()
        {
            // Each setter must refuse -1 and 101 and leave its default untouched, accept both 0
            // and 100, and finally be reset to its default so that later tests start from the same
            // state.
            foreach (var (set, get, normal) in new (Func<int, bool>, Func<int>, int)[]
            {
                (AISound.SetSpeed, AISound.GetSpeed, 75), (AISound.SetVolume, AISound.GetVolume, 75), (AISound.SetPitch, AISound.GetPitch, 50),
            })
            {
                Assert.False(set(-1));
                Assert.False(set(101));
                Assert.Equal(normal, get());
                Assert.True(set(100));
                Assert.True(set(0));
                Assert.Equal(0, get());
                Assert.True(set(normal));
            }
            // Two voices, one output device (-1 is the default device).
            Assert.False(AISound.SetVoice(2));
            Assert.True(AISound.SetVoice(1));
            Assert.Equal(1, AISound.GetVoice());
            Assert.True(AISound.SetVoice(0));
            Assert.Equal(2, AISound.GetAllVoices().Length);
            Assert.StartsWith("[讯飞 (AISound)]", AISound.GetAllVoices()[1]);
            Assert.False(AISound.SetAudioDevice(1));
            Assert.False(AISound.SetAudioDevice(-2));
            Assert.True(AISound.SetAudioDevice(0));
            Assert.Equal(0, AISound.GetAudioDevice());
            Assert.True(AISound.SetAudioDevice());
            Assert.Single(AISound.GetAllAudioOutputDevices());
        }

        [Fact]
        public void AISoundPausesResumesStopsAndQueuesOrInterruptsSpeech()
        {
            Assert.True(AISound.Speak("一二三四五六", false));
            Assert.Equal(SpeechStatus.Speaking, AISound.GetStatus());
            Assert.True(AISound.Pause());
            Assert.Equal(SpeechStatus.Paused, AISound.GetStatus());
            Assert.True(AISound.Resume());
            Assert.Equal(SpeechStatus.Speaking, AISound.GetStatus());
            Assert.True(AISound.Stop());
            Assert.Equal(SpeechStatus.Stopped, AISound.GetStatus());
            // Without interrupting, new text waits for the current speech to end, then is spoken;
            // later waiting text goes after it, even when given while the engine is idle between.
            AISound.Speak("一二", false);
            Assert.True(AISound.Speak("三四五六七八"));
            // This wait returns at the first stop, the idle gap after "一二". "九" is then queued
            // while idle, yet it waits for the six-character text to start and finish before it is
            // spoken.
            Until(SpeechStatus.Stopped);
            AISound.Speak("九");
            Assert.Equal(SpeechStatus.Stopped, AISound.GetStatus());
            Until(SpeechStatus.Speaking, 1000);
            Until(SpeechStatus.Stopped, 2000);
            Until(SpeechStatus.Speaking, 1000);
            // Stop also drops the text still waiting.
            AISound.Speak("一二", false);
            AISound.Speak("三四五六");
            AISound.Stop();
            // The pause leaves time for a queued text to start; the status staying Stopped shows
            // that Stop dropped it.
            Thread.Sleep(500);
            Assert.Equal(SpeechStatus.Stopped, AISound.GetStatus());
            // Interrupting text replaces the current speech at once.
            AISound.Speak("一二三四五六七八九十", false);
            AISound.Speak("一", false);
            // Stopping within 600 ms shows the ten-character text was cut short rather than spoken
            // in full before "一".
            Until(SpeechStatus.Stopped, 600);
        }
    }
}
