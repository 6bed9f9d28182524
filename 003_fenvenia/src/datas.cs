/*
 * Keeps string arrays by key, a list copy of them, and a cursor that picks one entry into obj. ADD
 * and remove rebuild panel from list after each change. MoveIndex steps the cursor and refreshes
 * obj from panel.
 */
using System;
using System.Collections.Generic;

namespace EditorTools
{
    [Serializable]
    public class datas
    {
        public int Index;
        public KeyValuePair<string, string[]> obj;
        public string label = "数据";
        public Dictionary<string, string[]> list = new Dictionary<string, string[]>();
        public List<KeyValuePair<string, string[]>> panel = new List<KeyValuePair<string, string[]>>();
        public datas(string label = "数据")
        {
            this.label = label;

        }
        public void ADD(string key, string[] value)
        {
            if (!list.ContainsKey(key))
            {
                list.Add(key, value);
                panel = new List<KeyValuePair<string, string[]>>(list);
                return;
            }
            // A duplicate key adds nothing and only calls window.error with a message built from
            // label.
            window.error("此" + label + "已存在", "错误");
        }
        public void remove(string key)
        {
            list.Remove(key);
            panel = new List<KeyValuePair<string, string[]>>(list);
        }
        /// <summary>
        /// 移动
        /// </summary>
        public void MoveIndex(int num)
        {
            Index += num;
            // The bounds 0 and panel.Count - 1 go to number.limit, and obj is then read at the
            // returned index.
            Index = number.limit(Index, 0, panel.Count - 1);
            objing();
        }
        /// <summary>
        /// 计算信息
        /// </summary>
        public void objing()
        {
            obj = panel[Index];
        }
    }
}
