/*
 * Provides the base class for entries. The self-referencing constraint lets `folder` hold children
 * of the same type. `birth_key` rebuilds the quick-key table from `data_key` lines, `switchSel`
 * flips and announces the selection, and `get_Voice` and `get_browse` build sound file paths from
 * the `voice` folder.
 */
using EditorTools;
using System;
using System.Collections.Generic;

namespace 流光游戏编辑器
{
    /// <summary>
    /// 预制基类：地图、角色、技能、面板、剧情、道具、装备等条目的共同数据
    /// </summary>
    [Serializable]
    public class every<T> where T : every<T>
    {
        /// <summary>
        /// 标签，查找条目用
        /// </summary>
        public string label = "";
        public string name = "";
        public string brief = "";
        /// <summary>
        /// 音效文件夹
        /// </summary>
        public string voice = "";
        public long lv;
        /// <summary>
        /// 是否被选中（按引用传递，所以是字段）
        /// </summary>
        public bool sel;
        /// <summary>
        /// 子条目；为null时不是文件夹
        /// </summary>
        public List<T> folder;
        public dictkey dk;
        public simple key;
        public string[] waying = { "" };
        public string title = "";
        public string[] data_key = { "" };
        /// <summary>
        /// Raw key=value lines kept for a subclass's birth to parse, as armed does.
        /// </summary>
        public string[] _data;

        /// <summary>
        /// 快捷键初始化：每行 键=脚本#脚本
        /// </summary>
        public void birth_key()
        {
            if (key == null)
            {
                key = new simple();
            }
            // Clearing first means repeated calls replace bindings instead of adding to them.
            key.so.Clear();
            foreach (string k in data_key)
            {
                // Empty lines are skipped, so the default `data_key` of one empty line gives an
                // empty table.
                if (string.IsNullOrEmpty(k)) { continue; }
                var vs = StringUtil.obtain(k, "=");
                // A line like "X=a#b" binds the key made by simple.change("X") to the scripts
                // split on '#'.
                key.ADD(simple.change(vs[0]), StringUtil.wbh(vs[1], "#", 0));
            }
        }

        public void setSel(bool value)
        {
            sel = value;
        }

        public void switchSel()
        {
            // tf gets the field by reference, and the text for the new state is then spoken.
            total.tf(ref sel);
            GameScripts.SpeakText(total.getSel(sel));
        }

        /// <summary>
        /// 本条目音效文件夹下的音效，如 voice\atk.ogg
        /// </summary>
        public string get_Voice(string kind, string name)
        {
            // The kind argument is not used here. With voice "hero" and name "atk", the result is
            // "hero\atk.ogg".
            return voice + "\\" + name + ".ogg";
        }

        /// <summary>
        /// 浏览音效，可直接播放，如 role\voice\browse.ogg
        /// </summary>
        public string get_browse(string kind)
        {
            // With kind "armed" and voice "sword", this gives "armed\sword\browse.ogg".
            return kind + "\\" + get_Voice(kind, "browse");
        }
    }
}
