// Stand-in for Un4seen.Bass (Bass.Net, the .NET wrapper of the BASS audio library by un4seen),
// which cannot be had here; nor is there a sound device. Only the members that EditorTools.bass
// and EditorTools.total call exist, plus BASS_ErrorGetCode to read the error code of the last
// call. A stream opens only for a file that exists; its length comes from the file: NVorbis for
// .ogg, the RIFF header for .wav, and for anything else (mp3 ...) an estimate from the file size
// at 128 kbit/s. Streams "play" silently against the clock: position advances at the rate
// frequency/original frequency, a stream stops (or wraps when looping) at its end and its END
// syncs fire then, on a timer thread as BASS's own would. Attributes read back and slide over
// time. Calls fail as BASS's would before BASS_Init (BASS_ERROR_INIT) or on an unknown handle
// (BASS_ERROR_HANDLE). There is no network: URL streams fail with BASS_ERROR_FILEOPEN. Every
// play writes "[bass] play <path>" to standard output.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace Un4seen.Bass
{
    public enum BASSInit { BASS_DEVICE_DEFAULT = 0 }
    [Flags]
    public enum BASSFlag { BASS_DEFAULT = 0, BASS_SAMPLE_LOOP = 4 }
    public enum BASSActive { BASS_ACTIVE_STOPPED = 0, BASS_ACTIVE_PLAYING = 1 }
    public enum BASSAttribute { BASS_ATTRIB_FREQ = 1, BASS_ATTRIB_VOL = 2, BASS_ATTRIB_PAN = 3 }
    public enum BASSSync { BASS_SYNC_END = 2 }
    public enum BASSError { BASS_OK = 0, BASS_ERROR_FILEOPEN = 2, BASS_ERROR_HANDLE = 5, BASS_ERROR_POSITION = 7, BASS_ERROR_INIT = 8, BASS_ERROR_ALREADY = 14, BASS_ERROR_FILEFORM = 41 }
    public delegate void SYNCPROC(int handle, int channel, int data, IntPtr user);
    public delegate void DOWNLOADPROC(IntPtr buffer, int length, IntPtr user);

    public static class BassNet
    {
        /// <summary>Registration only hides the wrapper's splash screen; nothing to do here.</summary>
        public static void Registration(string email, string registrationKey) { }
    }

    public static class Bass
    {
        private class Stream
        {
            public string file;
            public bool loop, playing;
            /// <summary>Length and position in seconds of content; rate in Hz.</summary>
            public double len, pos;
            public int rate, chans;
            public Dictionary<BASSAttribute, float> attr = new Dictionary<BASSAttribute, float>();
            /// <summary>Slides: from, to, start (ms on the clock), duration (ms).</summary>
            public Dictionary<BASSAttribute, double[]> slides = new Dictionary<BASSAttribute, double[]>();
            public List<Action> ends = new List<Action>();
            public double Bytes(double sec) { return Math.Floor(sec * rate) * chans * 2; }
        }

        private static readonly object gate = new object();
        private static readonly Dictionary<int, Stream> streams = new Dictionary<int, Stream>();
        private static readonly List<Action> due = new List<Action>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double last;
        private static bool inited;
        private static int next;
        private static Timer tick;
        [ThreadStatic]
        private static BASSError err;

        public static BASSError BASS_ErrorGetCode() { return err; }

        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            lock (gate)
            {
                if (inited) { err = BASSError.BASS_ERROR_ALREADY; return false; }
                inited = true;
                last = clock.Elapsed.TotalMilliseconds;
                tick = new Timer(Tick, null, 10, 10);
                err = BASSError.BASS_OK;
                return true;
            }
        }

        public static bool BASS_Free()
        {
            lock (gate)
            {
                if (!inited) { err = BASSError.BASS_ERROR_INIT; return false; }
                inited = false;
                tick.Dispose();
                streams.Clear();
                due.Clear();
                err = BASSError.BASS_OK;
                return true;
            }
        }

        /// <summary>Brings every stream up to the clock: slides, position, end (queueing its syncs).</summary>
        private static void Update()
        {
            double now = clock.Elapsed.TotalMilliseconds, dt = now - last;
            last = now;
            foreach (Stream s in streams.Values)
            {
                foreach (var a in new List<BASSAttribute>(s.slides.Keys))
                {
                    double[] sl = s.slides[a];
                    double k = sl[3] <= 0 ? 1 : Math.Min(1, (now - sl[2]) / sl[3]);
                    s.attr[a] = (float)(sl[0] + (sl[1] - sl[0]) * k);
                    if (k >= 1) s.slides.Remove(a);
                }
                if (!s.playing) continue;
                s.pos += dt / 1000 * s.attr[BASSAttribute.BASS_ATTRIB_FREQ] / s.rate;
                if (s.pos < s.len) continue;
                if (s.loop && s.len > 0) s.pos %= s.len;
                else { s.pos = s.len; s.playing = false; }
                due.AddRange(s.ends);
            }
        }

        private static void Tick(object state)
        {
            List<Action> fire;
            lock (gate)
            {
                if (!inited) return;
                Update();
                fire = new List<Action>(due);
                due.Clear();
            }
            foreach (Action a in fire) a();
        }

        /// <summary>Runs f on the stream behind handle, or sets BASS_ERROR_HANDLE and returns fail.</summary>
        private static T On<T>(int handle, T fail, Func<Stream, T> f)
        {
            lock (gate)
            {
                Update();
                if (!streams.TryGetValue(handle, out Stream s)) { err = BASSError.BASS_ERROR_HANDLE; return fail; }
                err = BASSError.BASS_OK;
                return f(s);
            }
        }

        private static int Fail(BASSError e)
        {
            err = e;
            return 0;
        }

        /// <summary>Rate, channels and length of a playable file, or null if its format is not readable.</summary>
        private static Stream Probe(string file)
        {
            try
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                if (ext == ".ogg")
                {
                    using (var r = new NVorbis.VorbisReader(file))
                        return new Stream { rate = r.SampleRate, chans = r.Channels, len = r.TotalTime.TotalSeconds };
                }
                if (ext != ".wav")
                    return new Stream { rate = 44100, chans = 2, len = new FileInfo(file).Length * 8 / 128000.0 };
                using (var b = new BinaryReader(File.OpenRead(file)))
                {
                    Func<string> id = () => Encoding.ASCII.GetString(b.ReadBytes(4));
                    if (id() != "RIFF" || b.ReadUInt32() == 0 || id() != "WAVE") return null;
                    int chans = 0, rate = 0, bytesPerSec = 0;
                    while (b.BaseStream.Length - b.BaseStream.Position >= 8)
                    {
                        string name = id();
                        long size = b.ReadUInt32(), at = b.BaseStream.Position;
                        if (name == "fmt ")
                        {
                            b.ReadInt16();
                            chans = b.ReadInt16();
                            rate = b.ReadInt32();
                            bytesPerSec = b.ReadInt32();
                        }
                        else if (name == "data" && bytesPerSec > 0)
                            return new Stream { rate = rate, chans = chans, len = (double)Math.Min(size, b.BaseStream.Length - at) / bytesPerSec };
                        b.BaseStream.Position = at + size + (size & 1);
                    }
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static int BASS_StreamCreateFile(string file, long offset, long length, BASSFlag flags)
        {
            lock (gate)
            {
                if (!inited) return Fail(BASSError.BASS_ERROR_INIT);
                if (!File.Exists(file)) return Fail(BASSError.BASS_ERROR_FILEOPEN);
                Stream s = Probe(file);
                if (s == null || s.rate <= 0 || s.chans <= 0) return Fail(BASSError.BASS_ERROR_FILEFORM);
                s.file = file;
                s.loop = (flags & BASSFlag.BASS_SAMPLE_LOOP) != 0;
                s.attr[BASSAttribute.BASS_ATTRIB_FREQ] = s.rate;
                s.attr[BASSAttribute.BASS_ATTRIB_VOL] = 1;
                s.attr[BASSAttribute.BASS_ATTRIB_PAN] = 0;
                streams[++next] = s;
                err = BASSError.BASS_OK;
                return next;
            }
        }

        public static int BASS_StreamCreateURL(string url, int offset, BASSFlag flags, DOWNLOADPROC proc, IntPtr user)
        {
            lock (gate)
            {
                return Fail(inited ? BASSError.BASS_ERROR_FILEOPEN : BASSError.BASS_ERROR_INIT);
            }
        }

        public static bool BASS_StreamFree(int handle)
        {
            return On(handle, false, s => streams.Remove(handle));
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            return On(handle, false, s =>
            {
                if (restart || s.pos >= s.len) s.pos = 0;
                if (restart || !s.playing) Console.WriteLine("[bass] play " + s.file.Replace('\\', '/'));
                return s.playing = true;
            });
        }

        public static bool BASS_ChannelStop(int handle)
        {
            return On(handle, false, s => { s.playing = false; return true; });
        }

        public static BASSActive BASS_ChannelIsActive(int handle)
        {
            return On(handle, BASSActive.BASS_ACTIVE_STOPPED, s => s.playing ? BASSActive.BASS_ACTIVE_PLAYING : BASSActive.BASS_ACTIVE_STOPPED);
        }

        public static long BASS_ChannelGetLength(int handle)
        {
            return On(handle, -1L, s => (long)s.Bytes(s.len));
        }

        public static long BASS_ChannelGetPosition(int handle)
        {
            return On(handle, -1L, s => (long)s.Bytes(s.pos));
        }

        public static bool BASS_ChannelSetPosition(int handle, long pos)
        {
            return On(handle, false, s =>
            {
                double sec = (double)pos / (s.rate * s.chans * 2);
                if (pos < 0 || sec > s.len) { err = BASSError.BASS_ERROR_POSITION; return false; }
                s.pos = sec;
                return true;
            });
        }

        public static double BASS_ChannelBytes2Seconds(int handle, long pos)
        {
            return On(handle, -1.0, s => (double)pos / (s.rate * s.chans * 2));
        }

        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            return On(handle, false, s =>
            {
                s.slides.Remove(attrib);
                s.attr[attrib] = value;
                return true;
            });
        }

        public static bool BASS_ChannelGetAttribute(int handle, BASSAttribute attrib, ref float value)
        {
            float v = value;
            bool ok = On(handle, false, s => { v = s.attr[attrib]; return true; });
            value = v;
            return ok;
        }

        public static bool BASS_ChannelSlideAttribute(int handle, BASSAttribute attrib, float value, int time)
        {
            return On(handle, false, s =>
            {
                s.slides[attrib] = new double[] { s.attr[attrib], value, clock.Elapsed.TotalMilliseconds, time };
                return true;
            });
        }

        public static int BASS_ChannelSetSync(int handle, BASSSync type, long param, SYNCPROC proc, IntPtr user)
        {
            return On(handle, 0, s =>
            {
                int sync = ++next;
                s.ends.Add(() => proc(sync, handle, 0, user));
                return sync;
            });
        }
    }
}
