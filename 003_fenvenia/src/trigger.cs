/*
 * Keeps named on/off switches in a list. open and close both go through set, which updates an
 * existing entry or appends a new one. As long as entries are added only that way, each label
 * appears once; ADD appends without checking.
 */
using System;
using System.Collections.Generic;

namespace EditorTools
{
    /// <summary>
    /// 触发器：名称与开关
    /// </summary>
    [Serializable]
    public class triggers_obj
    {
        public string varp;
        public bool open;

        public triggers_obj(string varp, bool open)
        {
            this.varp = varp;
            this.open = open;
        }
    }

    /// <summary>
    /// 触发器列表
    /// </summary>
    [Serializable]
    public class trigger
    {
        public List<triggers_obj> varp = new List<triggers_obj>();

        public void ADD(triggers_obj obj)
        {
            varp.Add(obj);
        }

        /// <summary>
        /// 打开触发器，列表中没有时加入
        /// </summary>
        public void open(string label)
        {
            set(label, true);
        }

        /// <summary>
        /// 关闭触发器，列表中没有时加入
        /// </summary>
        public void close(string label)
        {
            set(label, false);
        }

        private void set(string label, bool open)
        {
            // == compares strings ordinally, so case matters.
            var obj = varp.Find(t => t.varp == label);
            if (obj == null)
            {
                ADD(new triggers_obj(label, open));
            }
            else
            {
                obj.open = open;
            }
        }
    }
}
