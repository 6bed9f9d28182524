/*
 * A menu panel: items parsed from data text, a cursor over them, and speech and sounds as the
 * cursor moves. birth rebuilds the items from data through ADD. move and JumpTo shift the cursor,
 * speak the item and play its sound or the panel default. enter plays a click, runs the item's
 * commands and can open another panel by name. action handles the built-in navigation keys and
 * then always passes the key to action_key for the panel's own, shared and game-wide key maps;
 * func and ResolveVar serve script commands and variables.
 */
using EditorTools;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    [Serializable]
    public class panel : every<panel>
    {
        public List<panel_obj> items = new List<panel_obj>();

        public string data;

        public bool load = true;

        public int l;

        public string tail = "tail.ogg";

        public string loadVoice = "load.ogg";

        public string click = "click.ogg";

        /// <summary>
        /// These are the commands that ESC runs; when the field is null, Escape runs nothing here.
        /// </summary>
        public string[] escCommands;

        public table<panel_obj> cursor = new table<panel_obj>();

        public panel()
        {
        }

        /// <summary>
        /// voice is set before birth, and the cursor is bound to items only after birth has filled
        /// them.
        /// </summary>
        public panel(string data)
        {
            voice = "panel.ogg";
            this.data = data;
            birth();
            cursor.panel = items;
        }

        public void birth()
        {
            items.Clear();
            List<string> list = StringUtil.nrh(data);
            foreach (string item in list)
            {
                ADD(item);
            }
        }

        /// <summary>
        /// The line splits at "_" into item text and a repeat count. A count above zero adds the
        /// same panel_obj that many times; otherwise the item is added once. symbol separates the
        /// item's fields from its enter commands: birth uses "#" and func's "add" uses "@".
        /// </summary>
        public void ADD(string line, string symbol = "#")
        {
            string[] parts = StringUtil.wbh(line, "_", 1);
            panel_obj item = new panel_obj(parts[0], symbol);
            int count = (int)number.parse_long(parts[1]);
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    items.Add(item);
                }
            }
            else
            {
                items.Add(item);
            }
        }

        /// <summary>
        /// When cursor.limit reports that the step cannot be taken, only the tail sound plays and
        /// the cursor stays where it is. Otherwise the new item's text is spoken after the ttsADD
        /// prefix. Unless load is true, the item's own voice then plays, falling back to the panel
        /// voice through getVoice.
        /// </summary>
        public void move(int value, string ttsADD="",bool load = false)
        {
            if(cursor==null)
            {
                cursor = new table<panel_obj>(items);
            }
            if (cursor.limit(value))
            {
                GameScripts.PlaySound("panel\\" + tail,0,0,false);
                return;
            }
            cursor.move(value);
            if(ttsADD==null)
            {
                ttsADD = "";
            }
            GameScripts.SpeakText(ttsADD + cursor.obj.text);
            if (!load)
            {
                if (!string.IsNullOrEmpty(cursor.obj.voice))
                {
                    GameScripts.PlaySound("panel\\" + cursor.obj.voice, 0, 0, false);
                }
                else
                {
                    GameScripts.PlaySound("panel\\" + getVoice(),0,0,false);
                }
            }
        }

        /// <summary>
        /// An empty panel voice falls back to panel.ogg, the same value the data constructor sets.
        /// </summary>
        public string getVoice()
        {
            string text = voice;
            if (string.IsNullOrEmpty(text))
            {
                text = "panel.ogg";
            }
            return text;
        }

        /// <summary>
        /// The item's click sound takes precedence over the panel's click. The enter commands are
        /// awaited before target is read, so a command that moves the cursor changes which item's
        /// target is used.
        /// </summary>
        public async void enter()
        {
            if (string.IsNullOrEmpty(cursor.obj.click))
            {
                GameScripts.PlaySound("panel\\" + click);
            }
            else
            {
                GameScripts.PlaySound("panel\\" + cursor.obj.click);
            }
            await GameScripts.action(cursor.obj.enter);
            if (cursor.obj.target != "")
            {
                GameScripts.panel(cursor.obj.target, 1, false);
            }
        }

        public async void ESC()
        {
            if (escCommands != null)
            {
                await GameScripts.action(escCommands);
            }
        }

        /// <summary>
        /// Reads from the save state's panel, not from this instance, except when scene_temp is
        /// panel; then it reads panelPrev. "length" gives the item count and "l" the 1-based
        /// position, so a cursor at index 0 gives "1". "text" gives the current item's text, and
        /// any other name gives "".
        /// </summary>
        public string ResolveVar(string value,string symbol)
        {
            string result = "";
            ArgSplitter args = new ArgSplitter(value, symbol);
            panel panel = GameScripts.SaveState.panel;
            if(GameScripts.SaveState.scene_temp!= TargetKind.Team)
            {
                if(GameScripts.SaveState.scene_temp==TargetKind.panel)
                {
                    panel = GameScripts.SaveState.panelPrev;
                }
            }
            switch (args.s0)
            {
                case "length":
                    result = string.Format("{0}", panel.cursor.panel.Count);
                    break;
                case "l":
                    result = string.Format("{0}", panel.cursor.l+1);
                    break;
                case "text":
                    result = panel.cursor.obj.text;
                    break;
            }
            return result;
        }

        /// <summary>
        /// "move" steps relative to the cursor and "jump" goes to an absolute position. "add"
        /// appends each "_"-separated piece of the rest of value to the end of items, with "@"
        /// between fields and commands, and does not call birth.
        /// </summary>
        public void func(string value,string symbol = "\t")
        {
            ArgSplitter args = new ArgSplitter(value, symbol);
            string text = StringUtil.obtain(value, symbol)[1];
            switch (args.s0)
            {
                case "enter":
                    enter();
                    return;
                case "esc":
                    ESC();
                    return;
                case "space":
                    GameScripts.SpeakText(cursor.obj.text);
                    return;
                case "move":
                    move((int)number.parse_long(args.s1));
                    return;
                case "jump":
                    // The argument counts from 1, as the l of panel and <pn.l> do.
                    JumpTo((int)number.parse_long(args.s1)-1);
                    return;
                case "add":
                    break;
                default:
                    return;
            }
            string[] lines = StringUtil.wbh(text, "_", 0);
            foreach (string line in lines)
            {
                ADD(line, "@");
            }
        }

        /// <summary>
        /// A null cursor is first rebuilt over items. move(0) then speaks the item landed on and
        /// plays its sound.
        /// </summary>
        public void JumpTo(int value)
        {
            if (cursor == null)
            {
                cursor = new table<panel_obj>(items);
            }
            cursor.jump(value);
            move(0);
        }

        /// <summary>
        /// Three key maps run in turn: the dk map (started without awaiting), the panel's own key
        /// map, and the game-wide panelKey map. When key is null, an empty map is created instead
        /// of running anything.
        /// </summary>
        public async void action_key(Keys keyData)
        {
            if (dk != null)
            {
                GameScripts.action(dk.kv[keyData]);
            }
            if (key != null)
            {
                await GameScripts.action(key.find(keyData).array);
            }
            else
            {
                key = new EditorTools.simple();
            }
            if (GameScripts.Game.panelKey != null)
            {
                await GameScripts.action(GameScripts.Game.panelKey.kv[keyData]);
            }
        }

        /// <summary>
        /// The built-in keys act only when GameIni.panelKey is set; Left, Right and the two IME
        /// keys are listed so that they do nothing. action_key runs afterwards in every case, so
        /// the custom key maps see each key even when the built-in keys are off.
        /// </summary>
        public async void action(Keys k)
        {
            if(GameScripts.GameIni.panelKey)
            {
                switch (k)
                {
                    case Keys.Return:
                        enter();
                        break;
                    case Keys.Prior:
                        move(-10);
                        break;
                    case Keys.Up:
                        move(-1);
                        break;
                    case Keys.Home:
                        JumpTo(0);
                        break;
                    case Keys.Right:
                    case Keys.Left:
                    case Keys.IMENonconvert:
                    case Keys.IMEModeChange:
                        break;
                    case Keys.Escape:
                        ESC();
                        break;
                    case Keys.Space:
                        GameScripts.SpeakText(cursor.obj.text);
                        break;
                    case Keys.End:
                        JumpTo(cursor.length);
                        break;
                    case Keys.Down:
                        move(1);
                        break;
                    case Keys.Next:
                        move(10);
                        break;
                }
            }
            action_key(k);
        }
    }
}
