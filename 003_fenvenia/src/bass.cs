/*
 * Wraps one Bass stream as a playable channel. load is the only place a stream is created: it
 * frees the old handle, opens a URL or file stream, records the base rate and reapplies volume and
 * pan. bf, bx, birth, play, move and read all go through it. Volume, pan and the distance gain
 * from z3d live in fields and are combined by level and panning, so they carry over to the next
 * file, while tone, fade and appear touch only the live stream. save and read bracket a Bass
 * reinitialisation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Un4seen.Bass;

namespace EditorTools
{
    /// <summary>
    /// 一个声道：用Bass播放一个文件或网址（http/https/ftp）。
    /// 音量0-100，声像-10(左)到10(右)，音调以半音计。文件不存在时不抛异常，只是不发声。
    /// 存档会序列化它，所以句柄与回调不存；音量、声像、路径保留，play()时按路径重新载入。
    /// </summary>
    [Serializable]
    public class bass
    {
        /// <summary>
        /// Bass流句柄，0为未载入
        /// </summary>
        [NonSerialized]
        private int h;
        /// <summary>
        /// 结束同步回调，留住引用以免被回收
        /// </summary>
        [NonSerialized]
        private SYNCPROC end;
        /// <summary>
        /// 载入时的原始采样率，音调以它为基准
        /// </summary>
        [NonSerialized]
        private float freq0;
        private string path;
        /// <summary>
        /// loop is kept so a rebuilt stream repeats only if the last load asked for looping.
        /// </summary>
        private bool loop;
        /// <summary>
        /// 音量(0-100)、声像(-10到10)、z3d算出的距离衰减(0-1)
        /// </summary>
        private double vol = 100, pan, gain = 1;
        /// <summary>
        /// save()记下的是否在播放和播放位置（字节）
        /// </summary>
        private bool saved;
        private long pos;
        /// <summary>
        /// 二维坐标音频的声源坐标，由调用方读写
        /// </summary>
        public double paned;
        /// <summary>
        /// 已载入标记，由调用方设置，free()清除
        /// </summary>
        public bool tf;

        public bass() { }

        /// <summary>
        /// 载入但不播放
        /// </summary>
        public bass(string path)
        {
            birth(path);
        }

        /// <summary>
        /// 换成新的音频：释放旧流，建新流，套用音量和声像；音调回到原样
        /// </summary>
        private void load(string path, bool loop)
        {
            // The previous stream is released before h is overwritten, so each instance owns at
            // most one stream.
            Bass.BASS_StreamFree(h);
            this.path = path;
            this.loop = loop;
            BASSFlag flag = loop ? BASSFlag.BASS_SAMPLE_LOOP : BASSFlag.BASS_DEFAULT;
            // A null path is tested as empty text. URL paths open network streams and others open
            // file streams. On failure Bass returns handle 0, which the other methods treat as no
            // stream.
            h = StringUtil.url(path ?? "") ? Bass.BASS_StreamCreateURL(path, 0, flag, null, IntPtr.Zero) : Bass.BASS_StreamCreateFile(path, 0, 0, flag);
            // freq0 is read anew for every load, so any earlier tone change is dropped and later
            // pitch shifts use the new file's own rate.
            Bass.BASS_ChannelGetAttribute(h, BASSAttribute.BASS_ATTRIB_FREQ, ref freq0);
            apply();
        }

        private float level(double volume)
        {
            // Scales 0-100 by the distance gain and clamps the result to Bass's 0-1. For example,
            // volume 80 with gain 0.5 gives 0.4, and volume 150 with gain 1 gives 1.
            return (float)Math.Max(0, Math.Min(1, volume / 100 * gain));
        }

        /// <summary>
        /// 声像-10到10换成Bass的-1到1
        /// </summary>
        private float panning()
        {
            // For example, pan 5 becomes 0.5. z3d can push pan past ±10, and that clamps to ±1.
            return (float)Math.Max(-1, Math.Min(1, pan / 10));
        }

        private void apply()
        {
            Bass.BASS_ChannelSetAttribute(h, BASSAttribute.BASS_ATTRIB_VOL, level(vol));
            Bass.BASS_ChannelSetAttribute(h, BASSAttribute.BASS_ATTRIB_PAN, panning());
        }

        /// <summary>
        /// 载入并播放一次
        /// </summary>
        public void bf(string path)
        {
            load(path, false);
            Bass.BASS_ChannelPlay(h, false);
        }

        /// <summary>
        /// 载入并循环播放
        /// </summary>
        public void bx(string path)
        {
            load(path, true);
            Bass.BASS_ChannelPlay(h, false);
        }

        /// <summary>
        /// 载入不播放
        /// </summary>
        public void birth(string path)
        {
            load(path, false);
        }

        /// <summary>
        /// 从头播放；还没有流（读档后、free后）时按原路径重新载入
        /// </summary>
        public void play()
        {
            // h is 0 after deserialization or free. A null path means nothing was ever loaded, and
            // then play is attempted on handle 0.
            if (h == 0 && path != null)
            {
                load(path, loop);
            }
            // true restarts from the beginning; bf and bx pass false.
            Bass.BASS_ChannelPlay(h, true);
        }

        public void stop()
        {
            Bass.BASS_ChannelStop(h);
        }

        public void free()
        {
            Bass.BASS_StreamFree(h);
            h = 0;
            // tf is only cleared here; this class never sets it.
            tf = false;
        }

        /// <summary>
        /// 是否已停（播完、停止、没载入都算）
        /// </summary>
        public bool finish()
        {
            return Bass.BASS_ChannelIsActive(h) == BASSActive.BASS_ACTIVE_STOPPED;
        }

        /// <summary>
        /// 按当前音调播放完所需的毫秒数，没有流时为0
        /// </summary>
        public double length()
        {
            // freq starts as freq0, so if reading the attribute fails the ratio stays 1.
            float freq = freq0;
            Bass.BASS_ChannelGetAttribute(h, BASSAttribute.BASS_ATTRIB_FREQ, ref freq);
            double sec = Bass.BASS_ChannelBytes2Seconds(h, Bass.BASS_ChannelGetLength(h));
            // Scaling by freq0/freq converts file length into real playing time. For example, a 2
            // s file raised 12 semitones plays at double rate: 2000 × 1/2 = 1000 ms.
            return sec > 0 && freq > 0 ? sec * 1000 * freq0 / freq : 0;
        }

        /// <summary>
        /// 播放结束时或ms毫秒后（先到者）执行一次cb；没有流时只等ms
        /// </summary>
        public void callBack(double ms, Action cb)
        {
            // once is shared by the end sync and the timer. Interlocked.Exchange lets only the
            // first of the two, on whatever thread it fires, call cb.
            int once = 0;
            Action run = () =>
            {
                if (Interlocked.Exchange(ref once, 1) == 0)
                {
                    cb();
                }
            };
            end = (handle, channel, data, user) => run();
            Bass.BASS_ChannelSetSync(h, BASSSync.BASS_SYNC_END, 0, end, IntPtr.Zero);
            // Negative ms counts as 0. The continuation runs on the thread pool, so cb may run off
            // the UI thread.
            Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, ms))).ContinueWith(t => run());
        }

        /// <summary>
        /// 音量0-100，保留到之后载入的音频；清除z3d的距离衰减
        /// </summary>
        public void setVolume(double volume)
        {
            vol = volume;
            gain = 1;
            apply();
        }

        /// <summary>
        /// 声像-10到10，保留到之后载入的音频
        /// </summary>
        public void setPan(double value)
        {
            pan = value;
            apply();
        }

        /// <summary>
        /// 按半音升降调（改变采样率，只作用于当前音频）
        /// </summary>
        public void tone(double semitones)
        {
            // Based on freq0, so calls replace each other instead of stacking. For example, 12
            // doubles the rate, -12 halves it, and 7 multiplies it by about 1.498.
            Bass.BASS_ChannelSetAttribute(h, BASSAttribute.BASS_ATTRIB_FREQ, (float)(freq0 * Math.Pow(2, semitones / 12)));
        }

        /// <summary>
        /// 当前音频在length毫秒内滑到音量target(0-100)；设定的音量不变，下次载入照旧
        /// </summary>
        public void fade(int length, int target)
        {
            // level still folds in gain, so after z3d a target of 100 slides to the attenuated
            // level. vol is untouched, so the next apply restores it.
            Bass.BASS_ChannelSlideAttribute(h, BASSAttribute.BASS_ATTRIB_VOL, level(target), length);
        }

        /// <summary>
        /// 从无声在length毫秒内渐入到设定音量的volume倍（1为设定音量）；设定的音量不变
        /// </summary>
        public void appear(int length, double volume)
        {
            // The volume is forced to silence so the slide always starts at 0. For example, vol
            // 80, volume 0.5 and gain 1 end at 0.4.
            Bass.BASS_ChannelSetAttribute(h, BASSAttribute.BASS_ATTRIB_VOL, 0);
            Bass.BASS_ChannelSlideAttribute(h, BASSAttribute.BASS_ATTRIB_VOL, level(vol * volume), length);
        }

        /// <summary>
        /// 播放一次path，声像在time毫秒内从p1移到p2
        /// </summary>
        public void move(string path, int time, int p1, int p2)
        {
            // pan is set before load so load's apply starts the sound at p1. Afterwards pan stays
            // p2, and later loads start there.
            pan = p1;
            load(path, false);
            Bass.BASS_ChannelPlay(h, false);
            pan = p2;
            Bass.BASS_ChannelSlideAttribute(h, BASSAttribute.BASS_ATTRIB_PAN, panning(), time);
        }

        /// <summary>
        /// 按听者(lx,ly)与声源(sx,sy)定声像和音量：每range格声像移1（满10为最左/右），
        /// 距离达到10*range格时无声
        /// </summary>
        public void z3d(int lx, int ly, int sx, int sy, double range)
        {
            // Example: listener (0,0), source (3,4), range 1. The distance is 5, so gain is 1 -
            // 5/10 = 0.5 and pan is 3, right of centre. A source 10 or more cells away gets gain
            // 0.
            double dx = sx - lx, dy = sy - ly;
            gain = Math.Max(0, 1 - Math.Sqrt(dx * dx + dy * dy) / (10 * range));
            // Only the x offset moves the pan; the y offset affects volume alone.
            pan = dx / range;
            apply();
        }

        /// <summary>
        /// 释放Bass前记下是否在播放和位置
        /// </summary>
        public void save()
        {
            // Only a playing channel counts, so a paused channel is not resumed by read.
            saved = Bass.BASS_ChannelIsActive(h) == BASSActive.BASS_ACTIVE_PLAYING;
            pos = Bass.BASS_ChannelGetPosition(h);
        }

        /// <summary>
        /// 重新初始化Bass后按save()的记录恢复：原来在播放的从原位置接着播
        /// </summary>
        public void read()
        {
            // h is cleared rather than freed, because read runs after Bass has been reinitialised.
            h = 0;
            if (saved && path != null)
            {
                load(path, loop);
                // The position is set before play so playback resumes where save left off.
                Bass.BASS_ChannelSetPosition(h, pos);
                Bass.BASS_ChannelPlay(h, false);
            }
        }
    }
}
