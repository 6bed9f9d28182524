/*
 * Maps keys to script line arrays. The null default makes an unbound key read as null.
 */
using System;
using System.Windows.Forms;

namespace EditorTools
{
    /// <summary>
    /// 按键对应的脚本，未绑定的键读取为null
    /// </summary>
    [Serializable]
    public class dictkey
    {
        public dicts<Keys, string[]> kv = new dicts<Keys, string[]>(null);
    }
}
