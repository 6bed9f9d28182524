/*
 * Describes one map cell: its texts, sounds, whether it can be walked on (hinder true), the items
 * lying on it, its scripted actions, trap switches and key bindings. birth reads key=value lines
 * into the fields and message writes them back out in the same form. Key bindings are kept as text
 * in data_key and turned into the key table by birth_key.
 */
using EditorTools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    [Serializable]
    public class map_obj
    {
        public string[] data;
        public simple key = new simple();
        public string name = "";
        public string label = "";
        public string brief = "";
        public string bjy = "";
        public string bgm = "";
        public string foot = "";
        public string voice = "";
        public bool hinder = true;
        public string bump = "";
        public string otc = "";
        public string[] Event = new string[] { "" };
        public List<ItemData> prop = new List<ItemData>();
        public string[] enter = new string[] { "" };
        public string[] bump_enter = new string[] { "" };
        public string[] no_bump_enter = new string[] { "" };
        public int x = 0;
        public int y = 0;
        public List<bool> trigger = new List<bool>();
        public string[] data_key = new string[] { "" };
        /// <summary>
        /// Each item is written as label~many and items are joined with "+", an item with an empty
        /// label leaving an empty segment; enter and event lists are joined with "#" and key
        /// bindings with "`".
        /// </summary>
        public string[] message()
        {
            return new string[]{
                "name="+name,
                "label="+label,
                "brief="+brief,
                "bgm="+bgm,
                "bjy="+bjy,
                "voice="+voice,
                "foot="+foot,
                "bump="+bump,
                "otc="+otc,
                $"hinder={hinder}",
                "prop="+
                string.Join("+", prop.Select(p =>
                {
                    string ps = $"{p.label}~{p.many}";
                    if (p.label != "")
                    {
                        return ps;
                    }
                    else
                    {
                        return "";
                    }
                })),
                "enter="+StringUtil.join(enter,"#"),
                "event="+string.Join("#",Event),
                "key="+check_key(),
            };
        }
        /// <summary>
        /// 打开陷阱
        /// </summary>
        /// <param name="value"></param>
        public void open(int value)
        {
            // Trap numbers are 1-based, and check runs first so the list is long enough for the
            // index.
            check(value);
            trigger[value - 1] = true;
        }
        /// <summary>
        /// 关闭陷阱
        /// </summary>
        /// <param name="value"></param>
        public void close(int value)
        {
            check(value);
            trigger[value - 1] = false;
        }
        /// <summary>
        /// 检查情况
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool check(int value)
        {
            // Grows the list with false entries until index value - 1 exists; for value 3 it stops
            // at four entries, and new traps start closed.
            if (trigger == null)
            {
                trigger = new List<bool>();
            }
            value -= 1;
            while (value + 1 >= trigger.Count)
            {
                trigger.Add(false);
            }
            return trigger[value];
        }
        /// <summary>
        /// 键值初始化
        /// </summary>
        public void birth_key()
        {
            if (key == null)
            {
                key = new simple();
            }
            // Existing bindings are cleared first, so the table reflects only the current data_key
            // lines, each split at "=" into a key code and "#"-separated actions.
            key.so.Clear();
            foreach (string k in data_key)
            {
                var vs = StringUtil.obtain(k, "=");
                key.ADD(simple.change(vs[0]), StringUtil.wbh(vs[1], "#", 0));
            }
        }
        public string check_key()
        {
            if (data_key == null)
            {
                data_key = new string[] { "" };
            }
            return string.Join("`", data_key);
        }
        /// <summary>
        /// 键值
        /// </summary>
        /// <param name="keyData"></param>
        public async void action_key(Keys keyData)
        {
            // Runs the actions bound to this key; a null table is replaced with an empty one and
            // nothing runs on that call.
            if (key != null)
            {
                await GameScripts.action(key.find(keyData).array);
            }
            else
            {
                key = new simple();
            }
        }
        //清除数据
        public void clear(GameMap mo)
        {
            // Resets text, sounds, items, scripts and walkability; key, data_key, otc, trigger and
            // the coordinates keep their values.
            brief = "";
            prop = new List<ItemData>();
            enter = new string[] { "" };
            Event = new string[] { "" };
            foot = "";
            bgm = "";
            bjy = "";
            name = "";
            label = "";
            bump = "";
            hinder = true;
            voice = "";
            prop.Clear();
        }
        /// <summary>
        /// 初始化
        /// </summary>
        public void birth()
        {
            // Loads the fields first, because the key entry sets data_key, which birth_key then
            // reads.
            birth(data);
            if (data_key != null)
            {
                birth_key();
            }
        }
        // 初始化数据
        public void birth(string[] data)
        {
            if (data != null)
            {
                for (int a = 0; a < data.Length; a++)
                {
                    string[] kv = StringUtil.obtain(data[a], "=");
                    // The value is everything after the first '=', so values may contain '=':
                    // "brief=a=b" sets brief to "a=b".
                    kv[1] = data[a].Substring(data[a].IndexOf('=') + 1);
                    string value = kv[1];
                    switch (kv[0])
                    {
                        case "label":
                            label = value;
                            break;
                        case "name":
                            name = value;
                            break;
                        case "foot":
                            foot = value;
                            break;
                        case "voice":
                            voice = value;
                            break;
                        case "hinder":
                            hinder = StringUtil.tf(value);
                            break;
                        case "bump":
                            bump = value;
                            break;
                        case "otc":
                            otc = value;
                            break;
                        case "bgm":
                            bgm = value;
                            break;
                        case "bjy":
                            bjy = value;
                            break;
                        case "prop":
                            {
                                // A prop entry replaces the whole item list, each "+"-separated
                                // part built through GameScripts.prop_copy.
                                prop.Clear();
                                string[] s = StringUtil.wbh(value, "+", 0);
                                for (int b = 0; b < s.Length; b++)
                                {
                                    prop.Add(GameScripts.prop_copy(s[b]));
                                }
                                break;
                            }
                        case "enter":
                            enter = StringUtil.wbh(value, "#", 0);
                            break;
                        case "event":
                            Event = StringUtil.wbh(value, "#", 0);
                            break;
                        case "key":
                            data_key = StringUtil.wbh(value, "`", 0);
                            break;
                        case "brief":
                            brief = value;
                            break;
                    }
                }
            }
        }
    }
}
