/*
 * Edits the game's plot list, binding the inherited cursor to GameScripts.Game.plots at
 * construction. Keys reach action, which first hands base.action two callbacks, one that rewrites
 * the current entry's raw data and one that builds a new plot, then runs its own plot-only
 * commands. find searches forward and down into folders through the shared folders stack and
 * Cursor.panel. ADD builds one plot line from a series of prompts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using EditorTools;

namespace 流光游戏编辑器
{
    public class program_plot : programs<PlotScript>
    {
        public program_plot()
        {
            Cursor.panel = GameScripts.Game.plots;
            Cursor.move(0);
        }
        /// <summary>
        /// Always passes false for label, whatever the caller gives.
        /// </summary>
        public override bool move(int value, bool bf = true, bool label = true, string voice = "", Func<PlotScript, string> newLabel = null)
        {
            return base.move(value, bf, false, voice, newLabel);
        }
        public string ADD()
        {
            string str = window.write("", "请输入剧情文本，请勿换行");
            string se = window.write("plot.ogg", "请输入音效，留空则会示做播放plot.ogg");
            string bgm = window.write("", "请输入所要播放的bgm，如留空，则不会播放");
            string env = window.write("", "请输入所要播放的环境音，如留空，则不会播放");
            string time = window.write("", "请输入延时时长，留空则不延时");
            string tt = window.write("", "请输入要播放的配音");
            string[] s = window.writes(new string[] { "" }, "请输入所要执行的命令，以换行分格", GameScripts.plans);
            string st = string.Join("#", s);
            // With text "hi", sound "plot.ogg", other fields blank and commands "a","b", this
            // yields "hi\tplot.ogg\t\t~~#a#b"; a single blank command still leaves a trailing "#".
            return str + "\t" + se + "\t" + bgm + "\t" + env + "~" + time + "~" + tt + "#" + st;
        }
        /// <summary>
        /// Scans panel from index l and stops at the first entry whose data contains text. Nested
        /// folders are always scanned from index 0. Returns false when nothing matches, with
        /// folders and Cursor.panel put back as they were.
        /// </summary>
        public bool find(string text, List<PlotScript> panel, int l)
        {
            for (int i = l; i < panel.Count; i++)
            {
                // Nested folders are searched depth-first and from their start, before the entry's
                // own data is checked. The search enters each folder as Enter does, so a match
                // inside it is jumped to in that folder, and leaves it again when nothing matches.
                if (panel[i].folder != null)
                {
                    folders.Add(new Tuple<int, List<PlotScript>>(i, panel));
                    Cursor.panel = panel[i].folder;
                    if (find(text, panel[i].folder, 0))
                        return true;
                    folders.RemoveAt(folders.Count - 1);
                    Cursor.panel = panel;
                }
                // A folder entry's own data is checked after its contents.
                PlotScript p = panel[i];
                if (!string.IsNullOrEmpty(p.data) && p.data.Contains(text))
                {
                    // Cursor.panel is the panel that holds the match here, so i is an index into
                    // it.
                    jump(i);
                    return true;
                }
            }
            return false;
        }
        public override async void action(Keys keyData, Action enter = null, Func<PlotScript> newObj = null)
        {
            // Set before base.action runs.
            rename = true;
            base.action(keyData, () =>
             {
                 Cursor.obj.data = window.writes(Cursor.obj.data, Cursor.obj.name + "原始数据", GameScripts.plans);
                 Cursor.obj.birth();
             }, () => {
                 PlotScript p = new PlotScript();
                 // The number comes from the top-level plot count, not the current panel's, so
                 // with three top-level plots the default is "剧情3".
                 p.name = $"剧情{GameScripts.Game.plots.Count}";
                 // An entry that is first in its panel defaults to "main".
                 if (Cursor.panel.Count == 0)
                     p.name = "main";
                 p.name = window.write(p.name, "请输入此剧情的名称");
                 p.ADD(window.writes("", "剧情初始化", GameScripts.plans));
                 return p;
             });
            string text = "";
            switch (keyData)
            {
                case Keys.Z:
                    if (Cursor.obj != null)
                        GameScripts.SpeakText(Cursor.obj.data);
                    break;
                case Keys.Control | Keys.Shift | Keys.F:
                    text = window.write("", "请输入要查找的内容");
                    // Starts after the current entry and never wraps around, so matches above the
                    // cursor are missed. The result is ignored.
                    find(text, Cursor.panel, Cursor.l + 1);
                    break;
                case Keys.Control | Keys.K:
                    // plotKey is created on first use so setKey never gets null.
                    if (GameScripts.Game.plotKey == null)
                        GameScripts.Game.plotKey = new dictkey();
                    setKey(GameScripts.Game.plotKey);
                    break;
                case Keys.Control | Keys.L:
                    GameScripts.Game.plotRoll = window.write(GameScripts.Game.plotRoll, "剧情滚动音效设置");
                    break;
                case Keys.Control | Keys.Shift | Keys.K:
                    if (GameScripts.Game.plotKey == null)
                        GameScripts.Game.plotKey = new dictkey();
                    window_key("剧情", GameScripts.Game.plotKey);
                    break;
                case Keys.Control | Keys.H:
                    int num = 0;
                    // The pattern and replacement are then read from EditorTools.total.
                    window.replace("", false);
                    foreach (var p in Cursor.panel)
                    {
                        // Folders hold no text of their own.
                        if (p.folder != null) { continue; }
                        // Counted before replacing, so num totals the matches in the current panel
                        // only; folders are not entered.
                        num += StringUtil.find_num(p.data, EditorTools.total.replacePattern);
                        p.data = Regex.Replace(p.data, EditorTools.total.replacePattern, EditorTools.total.replacement);
                        // birth is called after each data change, as in the enter callback.
                        p.birth();
                    }
                    window.show($"共替换了{num}处", "提示");
                    break;
                case Keys.Shift | Keys.C:
                    if (Cursor.obj != null)
                        total.copy("plot\t" + Cursor.obj.name);
                    break;
                case Keys.Control | Keys.Q:
                    if (Cursor.obj != null)
                        GameScripts.PlayPlotAsync(Cursor.obj.name);
                    break;
                case Keys.Q:
                    if (Cursor.obj != null)
                        GameScripts.SpeakText(Cursor.obj.cursor.panel.Count);
                    break;
                case Keys.T | Keys.Control:
                    // Counting over the current panel starts from a total of 0.
                    GameScripts.SpeakText(string.Format("共{0}字", GameScripts.plotCount(Cursor.panel, 0L)));
                    GameScripts.PlaySound("r.ogg", 0d, 0d, false);
                    break;
            }
        }
    }
}
