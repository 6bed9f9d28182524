/*
 * Runs an action once after a delay in milliseconds. The timer starts on construction, and on
 * Elapsed it stops, runs the action and disposes itself.
 */
using System;
using System.Timers;
namespace EditorTools
{

    public class times
    {
        public System.Timers.Timer time = new System.Timers.Timer();
        private Action waying;
        /// <summary>
        /// 延时执行一次
        /// </summary>
        public times(int length, Action ways)
        {
            time.Interval = length;
            this.waying = ways;
            time.Elapsed += use;

            time.Start();
        }
        //到时执行一次后释放计时器
        private void use(object o, EventArgs e)
        {
            time.Stop();
            waying();
            time.Dispose();
        }
    }
}
