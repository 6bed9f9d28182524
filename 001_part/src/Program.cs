/*
 * Starts the Windows Forms application: turns on visual styles, picks GDI+ text rendering as the
 * default, and runs Form1 until it closes.
 */
using System;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
