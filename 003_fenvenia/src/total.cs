using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Speech.Synthesis;
using System.Threading.Tasks;
using System.Windows.Forms;
using Un4seen.Bass;
using 流光游戏隐情;

namespace EditorTools
{
    /// <summary>
    /// 操作类
    /// </summary>
    public class total
    {
        /// <summary>
        /// 是否使用剪切板
        /// </summary>
        public static bool copying = false;


        /// <summary>
        /// Pending timers from ScheduleAction are kept here so tla_stop can stop and dispose them
        /// all; ScheduleAction drops the ones that have fired.
        /// </summary>
        static private List<times> tla = new List<times>();

        public static string find = "";
        public static string replacePattern = "";
        public static string replacement = "";
        public static bool tab = true;
        public static bass sound = new bass();
        public static bool bass_handel = true;

        /// <summary>
        /// 初始化bass，读取语音设置
        /// </summary>
        public static void birth()
        {
            bassBirth();
            tts.LoadSettings();
        }

        /// <summary>
        /// 释放sapi语音
        /// </summary>
        public static void dispose()
        {
            SapiSpeech.sn.Dispose();
        }

        /// <summary>
        /// 交换两个值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        public static void swap<T>(ref T t1, ref T t2)
        {
            var temp = t1;
            t1 = t2;
            t2 = temp;
        }

        /// <summary>
        /// 托管时刻等待
        /// </summary>
        /// <param name="length"></param>
        /// <param name="waying"></param>
        public static void ScheduleAction(int length, Action waying)
        {
            // A zero or negative delay is raised to 1 ms, so the action always goes through a
            // timer.
            if (length <= 0)
            { length = 1; }
            times tm = new times(length, waying);
            tla.RemoveAll(t => !t.time.Enabled);
            tla.Add(tm);
        }

        /// <summary>
        /// 单一资源，所有的倒计时任务
        /// </summary>
        public void tla_stop()
        {
            // Each timer is stopped before it is disposed, and the list is cleared afterwards so
            // no disposed timer is reused.
            foreach (var t in tla)
            {
                t.time.Stop();
                t.time.Dispose();
            }
            tla.Clear();
        }

        /// <summary>
        /// foreach数组
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <param name="waying"></param>
        public static void Foreach<T>(T[,] first, T[,] second, Action<T, T> waying)
        {
            // Both bounds come from first only, so second must be at least as large in each
            // dimension or indexing throws.
            for (var y = 0; y < first.GetLength(0); y++)
            {
                for (var x = 0; x < first.GetLength(1); x++)
                {
                    waying.Invoke(first[y, x], second[y, x]);
                }

            }
        }

        /// <summary>
        /// 循环双数组
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        /// <typeparam name="T2"></typeparam>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <param name="waying"></param>
        public static void ForEachPairWriteBack<T1, T2>(T1[,] first, T2[,] second, Action<T1, T2> waying)
        {
            for (var y = 0; y < first.GetLength(0); y++)
            {
                for (var x = 0; x < first.GetLength(1); x++)
                {
                    // Elements are copied into locals, passed by value, then written back; for
                    // value types the callback cannot change them, so the write-back stores the
                    // same values.
                    var item1 = first[y, x];
                    var item2 = second[y, x];
                    waying.Invoke(item1, item2);
                    first[y, x] = item1;
                    second[y, x] = item2;
                }
            }
        }

        /// <summary>
        /// 循环x,y轴，重载
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="x"></param>
        /// <param name="xx"></param>
        /// <param name="y"></param>
        /// <param name="yy"></param>
        /// <param name="array"></param>
        public static void loop<T>(int x, int xx, int y, int yy, T[,] array, Action<int, int, T> waying)
        {
            // Both ranges are inclusive: x=0, xx=2 visits rows 0, 1 and 2, so xx and yy must be
            // valid indices.
            for (var a = x; a <= xx; a++)
            {
                for (var b = y; b <= yy; b++)
                {
                    waying.Invoke(a, b, array[a, b]);
                }
            }
        }

        /// <summary>
        /// 切换布尔资源
        /// </summary>
        /// <param name="value"></param>
        public static void tf(ref bool value)
        {
            if (value)
            {
                value = false;
            }
            else
            {
                value = true;
            }
        }

        /// <summary>
        /// 限制存储，节省空间
        /// </summary>
        /// <typeparam name="key"></typeparam>
        /// <typeparam name="value"></typeparam>
        /// <param name="dt"></param>
        /// <param name="k"></param>
        /// <param name="waying"></param>
        public static void dict<key, value>(Dictionary<key, value> dt, key k, Action<value> waying)
            where value : new()
        {
            // A new value is constructed on every call, even when the key already exists and it is
            // thrown away.
            var created = new value();
            if (dt.ContainsKey(k))
            {
                waying.Invoke(dt[k]);
            }
            else
            {
                dt.Add(k, created);
                waying.Invoke(dt[k]);
            }

        }

        /// <summary>
        /// 挂起窗口，将窗口显示并置顶
        /// </summary>
        /// <param name="_form"></param>
        public static void window(Form _form)
        {
            // A form that is not disposed is shown first, so the Visible check below then sees it
            // as visible and only focuses it.
            if (!_form.IsDisposed)
            {
                _form.Show();
            }
            if (!_form.Visible)
            {
                _form.Show();
            }
            else
            {
                _form.Focus();
            }

        }

        /// <summary>
        /// 字符串加入剪切板
        /// </summary>
        /// <param name="text"></param>
        public static void copy(string text)
        {
            // The clipboard is cleared only on the first copy of the session; the flag keeps later
            // copies from clearing it again.
            if (!copying)
            {
                Clipboard.Clear();
                total.copying = true;
            }
            try
            {
                // Null or empty text is skipped because Clipboard.SetText throws on it; other
                // clipboard failures are caught and ignored.
                if (!string.IsNullOrEmpty(text))
                {
                    Clipboard.SetText(text);
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 查询选中状态
        /// </summary>
        /// <param name="sel"></param>
        /// <returns></returns>
        public static string getSel(bool sel, string Default = "选中", string Default1 = "未选中")
        {
            string result = "";
            if (sel)
            {
                result = Default;
            }
            else
            {
                result = Default1;
            }
            return result;
        }

        /// <summary>
        /// 设置复选框状态
        /// </summary>
        /// <param name="sel"></param>
        public static void setSel(ref bool sel)
        {
            if (sel)
            {
                sel = false;
            }
            else
            {
                sel = true;
            }
        }

        /// <summary>
        /// 查找文件内容
        /// </summary>
        /// <param name="path"></param>
        /// <param name="text"></param>
        /// <param name="waying"></param>
        public static void fileFind(string path, string text, Action<string> waying)
        {
            foreach (var item in StringUtil.fileFind(path, text))
            {
                waying.Invoke(item);
            }
        }

        /// <summary>
        /// 获取目录下的文件名
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string[] fileList(string path)
        {
            // Returns null, not an empty array, when the directory is missing, so callers must
            // check for null.
            if (Directory.Exists(path))
            {
                var files = Directory.GetFiles(path);
                var names = new List<string>();
                foreach (var file in files)
                {
                    // Only bare file names are returned, without the directory, and subdirectories
                    // are not listed.
                    var name = Path.GetFileName(file);
                    names.Add(name);
                }
                return names.ToArray();
            }
            return null;
        }

        /// <summary>
        /// 播放声音文件
        /// </summary>
        /// <param name="path"></param>
        public static void PlaySoundFile(string path)
        {
            // The path is relative to the working directory under api\sound, so a sound name like
            // "click.wav" becomes "api\sound\click.wav".
            sound.bf("api\\sound\\" + path);
        }

        /// <summary>
        /// 释放bass
        /// </summary>
        public static void bassFree()
        {
            Bass.BASS_Free();
        }

        /// <summary>
        /// 初始化bass
        /// </summary>
        public static void bassBirth()
        {
            BassNet.Registration("player@mail.example", "YOUR_BASS_REGISTRATION_KEY");
            // Device -1 selects the default output at 44100 Hz; registration must come before
            // initialisation.
            Bass.BASS_Init(-1, 44100, BASSInit.BASS_DEVICE_DEFAULT, IntPtr.Zero);
        }

        /// <summary>
        /// async void, so the caller is not awaited and exceptions here cannot be caught by the
        /// caller.
        /// </summary>
        public static async void control_v(string text)
        {
            var dataObject = new DataObject();
            // The text is stored with autoconvert set to true so other text formats can be derived
            // from it.
            dataObject.SetData(DataFormats.Text, true, text);
            Clipboard.SetDataObject(dataObject);
            //必须等待一会才能发送CTRLV，要不然失败
            await Task.Delay(80);
            // SendKeys sends to the window that has focus when the delay ends, not necessarily the
            // one focused at the call.
            SendKeys.Send("^v");
        }

    }
}
