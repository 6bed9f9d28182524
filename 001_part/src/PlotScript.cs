/*
 * Holds one plot as a list of plot_obj lines and walks through it with a cursor. ADD and birth
 * parse the raw data text into the list. move advances the cursor, stops the previous line's
 * character roll by clearing its roll flag, and plays the new line through plot_obj.Use. Key input
 * goes through action, which runs the game-wide plot key commands and then the built-in Enter and
 * Space handling; func serves script commands and can insert lines after the current one.
 */
using EditorTools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    [Serializable]
    public class PlotScript : every<PlotScript>
    {
        public List<plot_obj> plotObjects = new List<plot_obj>();

        public string data;

        public bool can = true;

        public int Position;

        public table<plot_obj> cursor = new table<plot_obj>();

        public string label
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Clearing roll on the line being left makes that line's bf_roll loop stop at its next
        /// character, so a new line never rolls over the old one. Pass moveing as false to
        /// reposition without playing the line.
        /// </summary>
        public void move(int value, bool moveing = true)
        {
            if (cursor == null)
            {
                cursor = new table<plot_obj>(plotObjects);
            }
            if (cursor.obj != null)
            {
                cursor.obj.roll = false;
            }
            cursor.move(value);
            if (cursor.obj != null && moveing)
            {
                cursor.obj.Use();
            }
        }

        /// <summary>
        /// plot_obj.Use awaits this with a line's delay in milliseconds and then calls move(1), so
        /// can reads false for that wait.
        /// </summary>
        public async Task delay(int line)
        {
            can = false;
            await Task.Delay(line);
            can = true;
        }

        public void enter()
        {
            move(1);
        }

        public void repeat_say()
        {
            GameScripts.SpeakText(GameScripts.SaveState.plotSay);
        }

        /// <summary>
        /// The game-wide plot key commands run first and are awaited. The built-in keys apply only
        /// when GameIni.plotKey is set, and Space repeats SaveState.plotSay, the last non-empty
        /// text a line set.
        /// </summary>
        public async void action(Keys k)
        {
            if (GameScripts.Game.plotKey != null)
            {
                await GameScripts.action(GameScripts.Game.plotKey.kv[k], "\t");
            }
            if (GameScripts.GameIni.plotKey)
            {
                if (k == Keys.Return)
                {
                    enter();
                }
                else if (k == Keys.Space)
                {
                    repeat_say();
                }
            }
        }

        public void ADD(string data)
        {
            this.data = data;
            birth();
        }

        /// <summary>
        /// Each data line splits at "_" into the line text and a repeat count. A count above zero
        /// adds the same plot_obj instance that many times, so a count of 3 fills three slots with
        /// one object; a count of zero or less adds it once.
        /// </summary>
        public void birth()
        {
            can = true;
            plotObjects.Clear();
            List<string> list = StringUtil.nrh(data);
            foreach (string item in list)
            {
                string[] parts = StringUtil.wbh(item, "_", 1);
                plot_obj entry = new plot_obj(parts[0]);
                int count = (int)number.parse_long(parts[1]);
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        plotObjects.Add(entry);
                    }
                }
                else
                {
                    plotObjects.Add(entry);
                }
            }
            // A fresh cursor replaces the old one, so the previous position does not carry over
            // into the rebuilt list.
            cursor = new table<plot_obj>();
            cursor.panel = plotObjects;
        }

        /// <summary>
        /// args[0] is the command word and text is the rest after the first symbol. Only "add" goes
        /// past the switch: text splits at "_", each piece becomes a line with "@" between commands
        /// and symbol between fields, and the pieces go in order right after the cursor, without
        /// the repeat counts that birth reads.
        /// </summary>
        public void func(string value,string symbol="\t")
        {
            ArgSplitter args = new ArgSplitter(value, symbol);
            string text = StringUtil.obtain(value, symbol)[1];
            switch (args[0])
            {
                case "enter":
                    enter();
                    return;
                case "repeat":
                    repeat_say();
                    return;
                case "add":
                    break;
                default:
                    return;
            }
            string[] lines = StringUtil.wbh(text, "_", 0);
            List<plot_obj> list = new List<plot_obj>();
            foreach (string line in lines)
            {
                plot_obj item = new plot_obj(line, "@",symbol);
                list.Add(item);
            }
            cursor.panel.InsertRange(cursor.l + 1, list);
        }
    }
}
