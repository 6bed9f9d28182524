/*
 * Drives the game's sound commands end to end and checks what the BASS layer reports. Each test
 * starts a game over a folder of generated wave files. It runs script lines on the UI thread
 * through Run, then checks two things: the "[bass] play" lines that Output returns, and channel
 * attributes read straight from the private BASS handle. Output gives only the text written since
 * its last call, so a bare Output() clears what came before. Waits use WaitFor polling, because
 * playback, fades and end callbacks finish on their own timers.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using EditorTools;
using ICSharpCode.SharpZipLib.Zip;
using Un4seen.Bass;
using Xunit;
using static 流光游戏编辑器.Tests.GameHost;

namespace 流光游戏编辑器.Tests
{
    public class SoundTests : GameTest
    {
        /// <summary>
        /// Blocks the test thread until the whole batch of script lines has run on the UI thread,
        /// so the assertions that follow see its effects.
        /// </summary>
        static void Run(params string[] lines) => Ui(() => GameScripts.action(lines)).Wait();

        /// <summary>
        /// Reads a private instance field of bass by reflection; a wrong name makes GetField return
        /// null and the call throws.
        /// </summary>
        static T Field<T>(bass b, string name) => (T)typeof(bass).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(b);

        /// <summary>An attribute of a channel's stream as BASS holds it (-9 when it has none).</summary>
        static float Attr(Func<bass> b, BASSAttribute a) => Ui(() =>
        {
            float v = -9;
            // The private field "h" holds the channel's BASS stream handle. If the channel has no
            // stream, the call fails and leaves v untouched.
            Bass.BASS_ChannelGetAttribute(Field<int>(b(), "h"), a, ref v);
            return v;
        });

        /// <summary>Waits until the stand-ins have written the given text; returns all they wrote meanwhile.</summary>
        internal static string Heard(string part, int ms = 3000)
        {
            var text = "";
            // Each Output() call returns only new text, so it is appended to keep everything seen
            // across polls.
            WaitFor(() => (text += Output()).Contains(part), ms);
            return text;
        }

        /// <summary>
        /// Counts occurrences by splitting: "a-x-a" split on "a" gives three pieces, so the count
        /// is 2.
        /// </summary>
        static int Count(string text, string part) => text.Split(new[] { part }, StringSplitOptions.None).Length - 1;

        static bool Playing(Func<bass> b) => Ui(() => !b().finish());

        [Fact]
        public void LoadingLoopsLoadDatThenPlaysStartDat()
        {
            // The clips last one second, so load.dat is still playing when start.dat is checked.
            Start(new game(), d => { Wav(Folder, @"data\dat\load.dat", 1); Wav(Folder, @"data\dat\start.dat", 1); });
            var o = Output();
            Assert.True(o.IndexOf("[bass] play data/dat/load.dat") < o.IndexOf("[bass] play data/dat/start.dat"), o);
            Assert.True(Playing(() => GameScripts.play));
        }

        [Fact]
        public void BfPlaysAFileOrARandomFileOfAFolderWithPanAndPitch()
        {
            var g = new game();
            // The plot line's tab fields give the file, a pan of 5 and a pitch of 12. The test
            // expects pan 0.5 and a doubled frequency.
            g.plots.Add(Plot("main", "开始#bf\ta.wav\t5\t12"));
            Start(g, d => { Wav(Folder, @"sound\a.wav", 1); Wav(Folder, @"sound\steps\s1.wav", 1); Wav(Folder, @"sound\steps\s2.wav", 1); });
            Heard("[bass] play sound/a.wav");
            WaitFor(() => Attr(() => GameScripts.sound, BASSAttribute.BASS_ATTRIB_PAN) == 0.5f && Attr(() => GameScripts.sound, BASSAttribute.BASS_ATTRIB_FREQ) == 16000f);
            // The one-second clip at +12 semitones plays twice as fast, so its length is 500 ms.
            Assert.Equal(500, Ui(() => GameScripts.sound.length()), 0);
            // A folder name with no extension plays one of the folder's files chosen at random, so
            // either s1 or s2 may appear.
            Run("bf\tsteps\t0\t0\tt");
            Assert.Matches(@"\[bass\] play sound/steps/s[12]\.wav", Output());
            // A missing file and an http address (no network here) play nothing and break nothing.
            Run("bf\tnone.wav", "bf\thttp://example.com/x.ogg");
            Assert.DoesNotContain("[bass] play", Output());
            // The path is stored even when the stream cannot open, and the channel is then not
            // playing.
            Assert.Equal("http://example.com/x.ogg", Ui(() => Field<string>(GameScripts.sound, "path")));
            Assert.False(Playing(() => GameScripts.sound));
        }

        [Fact]
        public void BfhRunsItsScriptWhenTheSoundEndsWithTheSceneClosedMeanwhile()
        {
            Start(new game(), d => Wav(Folder, @"sound\a.wav", 0.3));
            // The 0.3 s clip plays; the trailing script speaks 结束 once the sound has ended.
            Run("bfh\ta.wav\ttts$结束\tt");
            Assert.Contains("[bass] play sound/a.wav", Output());
            // While the sound plays the scene stays closed and nothing is spoken yet. The scene
            // opens again only after the script has run.
            Assert.False(Ui(() => GameScripts.scene_no));
            Assert.DoesNotContain("结束", Ui(() => GameScripts.says));
            Spoken("结束", 3000);
            WaitFor(() => GameScripts.scene_no);
        }

        [Fact]
        public void MusicLoopAndWeatherLoopAtTheirVolumeAndKeepTheirBoundDefault()
        {
            Start(new game(), d =>
            {
                foreach (var dir in new[] { "music", "loop", "weather" })
                {
                    Wav(Folder, dir + @"\x1.wav", 0.1);
                    Wav(Folder, dir + @"\x2.wav", 0.1);
                }
            });
            foreach (var (cmd, dir, key) in new[] { ("bgm", "music", "bgm"), ("bjy", "loop", "bjy"), ("btq", "weather", "btq") })
            {
                // Resolved on each call, so the check always reads the channel object the command
                // just set.
                Func<bass> channel = () => dir == "music" ? GameScripts.music : dir == "loop" ? GameScripts.loop : GameScripts.weather;
                Ui(() => GameScripts.IniSettings.volume[key] = 50);
                // The "s" form plays x1; the plain command's x2 is then not played while x1 is
                // bound.
                Run(cmd + "s\tx1.wav", cmd + "\tx2.wav");
                var o = Output();
                Assert.Contains($"[bass] play {dir}/x1.wav", o);
                Assert.DoesNotContain("x2.wav", o);
                // The clips last 0.1 s, so a channel still playing after 250 ms must be looping.
                Thread.Sleep(250);
                Assert.True(Playing(channel), cmd);
                // A volume setting of 50 becomes a BASS volume of 0.5.
                Assert.Equal(0.5f, Attr(channel, BASSAttribute.BASS_ATTRIB_VOL));
                // The "s" form with an empty argument clears the binding. The first plain request
                // for x2 then plays, and the identical second request does not restart it, hence a
                // count of 1.
                Run(cmd + "s\t", cmd + "\tx2.wav", cmd + "\tx2.wav");
                o = Output();
                Assert.Equal(1, Count(o, $"[bass] play {dir}/x2.wav"));
            }
            Run("bgm\thttp://example.com/m.ogg");
            Assert.Equal("http://example.com/m.ogg", Ui(() => Field<string>(GameScripts.music, "path")));
        }

        [Fact]
        public void PositionedSoundsSetPanPitchAndVolume()
        {
            Start(new game(), d => Wav(Folder, @"sound\a.wav", 1));
            Run("bd\ta.wav\t12");
            // A pitch of 12 semitones doubles the frequency to 16000.
            Assert.Equal(16000f, Attr(() => GameScripts.sound, BASSAttribute.BASS_ATTRIB_FREQ));
            // 3d: source (4,0), listener (0,0), a pan step every 2 cells, silent at 20 cells.
            Run("3d\ta.wav\t4\t0\t0\t0");
            // Distance 4 gives 4/2 = 2 pan steps, so pan 0.2, and volume 1 − 4/20 = 0.8.
            Assert.Equal(0.2f, Attr(() => GameScripts.sound3d, BASSAttribute.BASS_ATTRIB_PAN), 3);
            Assert.Equal(0.8f, Attr(() => GameScripts.sound3d, BASSAttribute.BASS_ATTRIB_VOL), 3);
            Run("3df\ta.wav\t-3\t\t1200");
            Assert.Equal(-0.3f, Attr(() => GameScripts.sound3d, BASSAttribute.BASS_ATTRIB_PAN), 3);
            Assert.Equal(0.1f, Attr(() => GameScripts.sound3d, BASSAttribute.BASS_ATTRIB_VOL), 3);
            Assert.Equal(16000f, Attr(() => GameScripts.sound3d, BASSAttribute.BASS_ATTRIB_FREQ));
            Run("py\ta.wav\t7\t3");
            // Positioned sounds are also kept per file in SaveState, keyed by the relative path.
            Assert.Equal(0.4f, Attr(() => GameScripts.SaveState.voice3d[@"sound\a.wav"], BASSAttribute.BASS_ATTRIB_PAN), 3);
            Ui(() => GameScripts.SaveState.x = 2);
            Run("bxy\ta.wav\t5");
            Assert.Equal(0.3f, Attr(() => GameScripts.SaveState.sound3d[@"sound\a.wav"], BASSAttribute.BASS_ATTRIB_PAN), 3);
            Run("bpy\ta.wav\t100\t-10\t10");
            // The moving sound reaches full right pan within two seconds.
            WaitFor(() => Attr(() => GameScripts.sound3d, BASSAttribute.BASS_ATTRIB_PAN) == 1f, 2000);
            Ui(() => GameScripts.Play3DSoundForRole("a.wav", new roles { scene = TargetKind.your }));
            Assert.Equal(-0.5f, Attr(() => GameScripts.sound_move, BASSAttribute.BASS_ATTRIB_PAN), 3);
            Output();
            Ui(() => GameScripts.PlayPitchedSound("a.wav", 50, 12, 3));
            Assert.Contains("[bass] play sound/a.wav", Output());
        }

        [Fact]
        public void PlotLinePlaysItsVoiceMusicLoopAndDubbing()
        {
            var g = new game();
            // A plot line's tab fields are the text, the voice and the music. The last field holds
            // the loop, then "~~", then the dubbing file.
            g.plots.Add(Plot("main", "开始\tv.wav\tm.wav\tl.wav~~d.wav"));
            Start(g, d => { Wav(Folder, @"sound\plot\v.wav", 1); Wav(Folder, @"music\m.wav", 1); Wav(Folder, @"loop\l.wav", 1); Wav(Folder, @"sound\plot\d.wav", 1); });
            // The dubbing is the last of the four to play, so waiting for it covers the rest.
            var o = Heard("sound/plot/d.wav");
            foreach (var f in new[] { "sound/plot/v.wav", "music/m.wav", "loop/l.wav", "sound/plot/d.wav" })
                Assert.Contains("[bass] play " + f, o);
        }

        [Fact]
        public void EbbFadesEverySoundOutAndFinFadesThemIn()
        {
            Start(new game(), d => { Wav(Folder, @"sound\a.wav", 2); Wav(Folder, @"music\m.wav", 2); });
            Ui(() => { GameScripts.IniSettings.volume["voice"] = 40; GameScripts.IniSettings.volume["bgm"] = 60; });
            Run("bf\ta.wav", "bgm\tm.wav", "ebb\t50");
            // "ebb" fades every channel to zero; exact zero is polled because the fade runs in
            // steps.
            WaitFor(() => Attr(() => GameScripts.music, BASSAttribute.BASS_ATTRIB_VOL) == 0 && Attr(() => GameScripts.sound, BASSAttribute.BASS_ATTRIB_VOL) == 0, 2000);
            // Without a level fin fades back to each channel's own volume from the settings.
            Run("fin\t50");
            WaitFor(() => Attr(() => GameScripts.music, BASSAttribute.BASS_ATTRIB_VOL) == 0.6f && Attr(() => GameScripts.sound, BASSAttribute.BASS_ATTRIB_VOL) == 0.4f, 2000);
            // With a level of 0.5, fin scales each setting: music 0.6 × 0.5 = 0.3 and sound 0.4 ×
            // 0.5 = 0.2.
            Run("fin\t50\t0.5");
            WaitFor(() => Attr(() => GameScripts.music, BASSAttribute.BASS_ATTRIB_VOL) == 0.3f && Attr(() => GameScripts.sound, BASSAttribute.BASS_ATTRIB_VOL) == 0.2f, 2000);
        }

        [Fact]
        public void FreeRestartsTheAudioLibraryAtItsCountAndPlayingChannelsGoOn()
        {
            Start(new game(), d => Wav(Folder, @"music\m.wav", 1));
            Run("bgm\tm.wav");
            Ui(() => GameScripts.bassFree = 0);
            Output();
            // With the counter at 0, the first two "free 3" calls only count up, so nothing
            // replays.
            Run("free\t3", "free\t3");
            Assert.DoesNotContain("[bass] play", Output());
            // The third call reaches 3 and restarts the library. The music channel reopens and
            // replays, and the counter returns to 0.
            Run("free\t3");
            Assert.Contains("[bass] play music/m.wav", Output());
            Assert.Equal(0, Ui(() => GameScripts.bassFree));
            Assert.True(Playing(() => GameScripts.music));
            // With freeMany at 1, a plain free restarts at once.
            Ui(() => GameScripts.IniSettings.freeMany = 1);
            Run("free");
            Assert.Contains("[bass] play music/m.wav", Output());
            Assert.True(Playing(() => GameScripts.music));
        }

        [Fact]
        public void VoicelockPacksAudioAndALockedGamePlaysFromItsUnpackedCache()
        {
            Start(new game(), d => { Wav(Folder, @"audio\sound\a.wav", 1); Wav(Folder, @"audio\music\m.wav", 1); });
            // Packs the audio folder into data\voice.dat with encrypted zip entries, and marks the
            // game as voice-locked.
            Run("voicelock\tt");
            Assert.True(Ui(() => GameScripts.Game.voice_lock));
            using (var zip = new ZipFile(@"data\voice.dat"))
                Assert.True(zip.GetEntry("sound/a.wav").IsCrypted);
            var packed = File.ReadAllBytes(@"data\voice.dat");
            // A fresh locked game gets only the packed file, so every sound must come from the
            // unpacked cache.
            Start(new game { voice_lock = true }, d => File.WriteAllBytes(@"data\voice.dat", packed));
            var cache = Ui(() => GameScripts.cache).Replace('\\', '/');
            Run("bf\ta.wav", "py\ta.wav", "bgm\tm.wav");
            var o = Output();
            Assert.Contains($"[bass] play {cache}/sound/a.wav", o);
            // Both bf and py open the same cached file.
            Assert.Equal(2, Count(o, $"[bass] play {cache}/sound/a.wav"));
            Assert.Contains($"[bass] play {cache}/music/m.wav", o);
            // voiceopen removes the pack and leaves no path prefixes.
            Run("voiceopen");
            Assert.False(File.Exists(@"data\voice.dat"));
            Assert.Equal("", Ui(() => GameScripts.prefixs()));
        }

        [Fact]
        public void BassLengthFollowsPitchAndTheEndCallbackRunsOnceAtTheEnd()
        {
            // With no game, only the folder's files are set up, so bass is tested on its own.
            Start(null, d => Wav(Folder, @"sound\a.wav", 0.4));
            var b = new bass();
            b.bf(@"sound\a.wav");
            Assert.Equal(400, b.length(), 0);
            b.tone(12);
            Assert.Equal(200, b.length(), 0);
            int ends = 0, waited = 0;
            long at = 0;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // The end callback fires when the 200 ms sound ends, not at the 450 ms given.
            // Interlocked counts it safely from the timer thread, and only the first firing
            // records the time.
            b.callBack(450, () => { if (Interlocked.Increment(ref ends) == 1) at = clock.ElapsedMilliseconds; });
            WaitFor(() => ends == 1, 2000);
            Assert.InRange(at, 180, 400);
            // Waiting past 550 ms covers both the sound's end and the 450 ms mark, so a second
            // firing would show up.
            WaitFor(() => clock.ElapsedMilliseconds > 550);
            Assert.Equal(1, ends);
            Assert.True(b.finish());
            // Without a stream there is no length, and the callback waits the given time.
            var none = new bass();
            Assert.Equal(0, none.length());
            none.callBack(50, () => waited++);
            WaitFor(() => waited == 1, 1000);
        }
    }
}
