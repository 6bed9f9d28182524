/*
 * Stores key-to-text bindings in insertion order and converts key text such as "Ctrl+F2" into Keys
 * values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EditorTools
{
    /// <summary>
    /// 按键绑定列表
    /// </summary>
    [Serializable]
    public class simple
    {
        public List<simple_obj> so = new List<simple_obj>();

        /// <summary>
        /// 绑定按键与文本组
        /// </summary>
        public void ADD(Keys key, string[] array)
        {
            // ADD does not look for an existing binding. find returns the first match, so a later
            // duplicate for the same key is never found.
            so.Add(new simple_obj(key, array));
        }

        /// <summary>
        /// 查找按键的绑定；未绑定时返回array为null、没有行为的对象
        /// </summary>
        public simple_obj find(Keys key)
        {
            // The fallback object is created on each call and is not added to so.
            return so.Find(o => o.key == key) ?? new simple_obj(key, (string[])null);
        }

        /// <summary>
        /// 按键文本转按键，如"Ctrl+F2"、"A"、"Control + Shift + A"（StringUtil.key_toString的格式）或数字；无法识别为Keys.None
        /// </summary>
        public static Keys change(string text)
        {
            Keys result = Keys.None;
            // Each '+'-separated part is parsed as a Keys name, ignoring case, and OR-ed in.
            // "Ctrl+F2" becomes Keys.Control | Keys.F2, and a numeric part parses as that enum
            // value.
            foreach (var part in (text ?? "").Split('+'))
            {
                var name = part.Trim();
                if (name.Equals("Ctrl", StringComparison.OrdinalIgnoreCase))
                {
                    name = "Control";
                }
                if (!Enum.TryParse(name, true, out Keys key))
                {
                    // One unknown part makes the whole result Keys.None. Empty text does too,
                    // since its single empty part fails to parse.
                    return Keys.None;
                }
                result |= key;
            }
            return result;
        }
    }
}
