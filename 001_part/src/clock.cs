/*
 * Runs a script periodically with a System.Timers.Timer. `start` sets `open`, creates a timer
 * whose first wait can differ from `length`, and records when it is due. Each Elapsed event resets
 * the interval to `length`, updates `due`, and runs tick and the script on Form1.fw's UI thread
 * once that window's handle exists. `save` stores the remaining milliseconds in `left`, and `read`
 * rebuilds the timer from it. The timer, tick and due are not serialized, so a deserialized clock
 * has no tick and does not run until read is called.
 */
using System;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    /// <summary>
    /// 计时器：每隔 length 毫秒执行一次脚本（waying，按$分隔）和 tick。
    /// 存档时计时器对象不保存，读档后由 read() 重建
    /// </summary>
    [Serializable]
    public class clock : every<clock>
    {
        /// <summary>
        /// The period in milliseconds; 0 or less keeps the clock stopped.
        /// </summary>
        public int length;
        /// <summary>
        /// 是否在运行
        /// </summary>
        public bool open;
        /// <summary>
        /// 存档时距下次执行的毫秒数
        /// </summary>
        public double left;
        [NonSerialized]
        private System.Timers.Timer timer;
        [NonSerialized]
        private Action tick;
        [NonSerialized]
        private DateTime due;

        public clock(string label, int length, string[] script, Action tick)
        {
            this.label = label;
            this.length = length;
            this.tick = tick;
            waying = script;
            start(length);
        }

        /// <summary>
        /// 第一次等待 wait 毫秒，之后每 length 毫秒一次；length 不大于0时不运行
        /// </summary>
        private void start(double wait)
        {
            open = length > 0;
            if (!open)
            {
                return;
            }
            // System.Timers.Timer rejects intervals of 0 or less, so the wait is raised to at
            // least 1 ms.
            System.Timers.Timer t = new System.Timers.Timer(Math.Max(1, wait));
            timer = t;
            due = DateTime.Now.AddMilliseconds(t.Interval);
            // Each handler captures its own timer, so events from a replaced timer fail the `t !=
            // timer` check in elapsed.
            t.Elapsed += (s, e) => elapsed(t);
            t.Start();
        }

        private void elapsed(System.Timers.Timer t)
        {
            if (!open || t != timer)
            {
                return;
            }
            // The first event after start can use a shorter wait. For example, read with left 300
            // and length 1000 fires after 300 ms and then every 1000 ms.
            if (t.Interval != length)
            {
                t.Interval = length;
            }
            due = DateTime.Now.AddMilliseconds(length);
            // 脚本会操作窗体和声音，交给界面线程执行
            Form f = Form1.fw;
            // Until the game window has a handle, the script runs directly on the timer's pool
            // thread.
            if (f != null && f.IsHandleCreated)
            {
                f.BeginInvoke(new Action(run));
            }
            else
            {
                run();
            }
        }

        private async void run()
        {
            tick?.Invoke();
            await GameScripts.action(waying, "$");
        }

        public void stop()
        {
            open = false;
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// 立即执行一次，并重新开始等待
        /// </summary>
        public void next()
        {
            if (open && timer != null)
            {
                // Restarting resets the countdown, so the next automatic run comes a full `length`
                // after this manual one.
                timer.Stop();
                timer.Interval = length;
                due = DateTime.Now.AddMilliseconds(length);
                timer.Start();
            }
            run();
        }

        /// <summary>
        /// 存档前记下剩余时间，计时器继续运行
        /// </summary>
        public void save()
        {
            left = getLine();
        }

        /// <summary>
        /// 读档后按剩余时间重建计时器
        /// </summary>
        public void read()
        {
            // A value of 0 or less, such as one saved while the clock was stopped, waits a full
            // length instead.
            start(left > 0 ? left : length);
        }

        /// <summary>
        /// 距下次执行的毫秒数；停止时为0
        /// </summary>
        public long getLine()
        {
            if (!open || timer == null)
            {
                return 0;
            }
            // Clamped to 0 when the due time has already passed.
            return (long)Math.Max(0, (due - DateTime.Now).TotalMilliseconds);
        }
    }
}
