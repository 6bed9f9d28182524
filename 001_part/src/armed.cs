/*
 * Holds an equipment item: the part it is worn on, stat bonuses, an optional skill and three
 * script arrays. The `data` getter turns the current fields into key=value lines; the setter only
 * stores lines in `_data`. `birth` parses `_data` back into the fields, and when nothing is stored
 * it parses the current fields instead. `Describe` builds the text spoken by the bag and equipment
 * column screens.
 */
using EditorTools;
using System;

namespace 流光游戏编辑器
{
    /// <summary>
    /// 装备。part 是穿戴的部位（arms、hat、clothes、shoes、pearl），数值在穿戴时计入角色
    /// </summary>
    [Serializable]
    public class armed : every<armed>
    {
        /// <summary>
        /// To be worn, the part must be a key of the player's armed collection; otherwise bag_armed
        /// refuses with "无法穿戴".
        /// </summary>
        public string part = "arms";
        public double hp;
        public double mp;
        public double atk;
        public double def;
        public skill skill;
        /// <summary>
        /// 丢失、穿上、卸下时执行的脚本
        /// </summary>
        public string[] lose = { "" };
        /// <summary>
        /// Each script defaults to one empty line. The arrays are joined with '#' for data and
        /// split on '#' again in birth.
        /// </summary>
        public string[] wear = { "" };
        public string[] off = { "" };

        /// <summary>
        /// 读取时由字段生成 key=value 行，赋值时只保存，由 birth() 解析
        /// </summary>
        public string[] data
        {
            get
            {
                // The skill is written as "label~lv", or left empty when there is no skill or its
                // label is empty; birth hands this text to GameScripts.skill.
                return new string[] {
                    "name="+name,
                    "brief="+brief,
                    "voice="+voice,
                    "lv="+lv,
                    "part="+part,
                    "hp="+hp,
                    "mp="+mp,
                    "atk="+atk,
                    "def="+def,
                    "skill="+(skill == null || skill.label == "" ? "" : $"{skill.label}~{skill.lv}"),
                    "wear="+StringUtil.join(wear,"#"),
                    "off="+StringUtil.join(off,"#"),
                    "lose="+StringUtil.join(lose,"#"),
                };
            }
            set
            {
                // Assigning only stores the lines; the fields change when birth runs.
                _data = value;
            }
        }

        public string getVoice(string folder)
        {
            return get_Voice("armed", folder);
        }

        /// <summary>
        /// 名称、部位、说明和加成，供装备界面朗读
        /// </summary>
        public string Describe()
        {
            string say = $"{name}；{armed_column.title(part)}；\n{brief}";
            // The format "+0;-0" prints a sign and rounds to a whole number: 12.6 gives "+13" and
            // -3 gives "-3". Zero bonuses are left out.
            if (hp != 0) say += $"\n气血{hp:+0;-0}；";
            if (mp != 0) say += $"\n内力{mp:+0;-0}；";
            if (atk != 0) say += $"\n攻击{atk:+0;-0}；";
            if (def != 0) say += $"\n防御{def:+0;-0}；";
            return say;
        }

        /// <summary>
        /// 解析保存的行；没有保存时解析当前字段
        /// </summary>
        public void birth()
        {
            // A fresh object with no stored lines re-parses its own fields through the data
            // getter.
            if (_data == null)
            {
                _data = data;
            }
            foreach (string n in _data)
            {
                // 文本和脚本用原文，数值先替换变量再解析
                string[] kv = StringUtil.obtain(n, "=");
                string raw = kv[1];
                // Unlike name, brief, voice and the scripts, the part, level, skill and stats are
                // read from the replaced text, so they can come from variables.
                string value = GameScripts.replace(raw);
                // Parsed for every line, but only the hp, mp, atk and def cases use it.
                double v = number.parse(value);
                // Keys not listed here are ignored.
                switch (kv[0])
                {
                    case "name":
                        name = raw;
                        break;
                    case "brief":
                        brief = raw;
                        break;
                    case "voice":
                        voice = raw;
                        break;
                    case "lv":
                        lv = number.parse_long(value);
                        break;
                    case "part":
                        part = value;
                        break;
                    case "hp":
                        hp = v;
                        break;
                    case "mp":
                        mp = v;
                        break;
                    case "atk":
                        atk = v;
                        break;
                    case "def":
                        def = v;
                        break;
                    case "skill":
                        skill = value == "" ? null : GameScripts.skill(value);
                        break;
                    case "wear":
                        wear = StringUtil.wbh(raw, "#");
                        break;
                    case "off":
                        off = StringUtil.wbh(raw, "#");
                        break;
                    case "lose":
                        lose = StringUtil.wbh(raw, "#");
                        break;
                }
            }
        }
    }
}
