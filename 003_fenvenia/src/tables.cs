/*
 * A cursor over a list. l is the clamped position, obj caches the element at it, and empty stands
 * in for obj when there are no rows. move and jump refresh obj after the position changes; setting
 * l directly or editing panel leaves obj as it was.
 */
using System;
using System.Collections.Generic;

namespace EditorTools
{
    /// <summary>
    /// 值类型的通用表格，与table&lt;T&gt;相同，空表时obj为构造时给的空值
    /// </summary>
    [Serializable]
    public class tables<T>
    {
        /// <summary>
        /// limit also treats obj equal to empty as nothing selected, so a real row equal to empty
        /// looks unselected.
        /// </summary>
        private readonly T empty;
        /// <summary>
        /// 访问所选对象
        /// </summary>
        public T obj;
        private int _position;
        /// <summary>
        /// 数据
        /// </summary>
        public List<T> panel = new List<T>();

        public tables(T empty)
        {
            this.empty = empty;
            obj = empty;
        }

        /// <summary>
        /// 位置，限制在0..Count-1（空表为-1）
        /// </summary>
        public int l
        {
            get { return _position; }
            // The upper bound is applied last, so an empty list gives -1. With 3 rows, 5 becomes 2
            // and -4 becomes 0.
            set { _position = Math.Min(Math.Max(value, 0), panel.Count - 1); }
        }

        public int count
        {
            get { return panel.Count; }
        }

        /// <summary>
        /// 移动
        /// </summary>
        public void move(int value)
        {
            l += value;
            // For example, at l 1 in 3 rows, move(1) goes to 2, and a second move(1) stays at 2.
            obj = panel.Count != 0 ? panel[l] : empty;
        }

        /// <summary>
        /// 跳至某一位置
        /// </summary>
        public void jump(int value)
        {
            l = value;
            // move(0) refreshes obj without moving any further.
            move(0);
        }

        /// <summary>
        /// 已在要移动方向的一端（或表为空）时返回true；没有所选对象时回到第0行并返回false
        /// </summary>
        public bool limit(int value)
        {
            if (count == 0)
            {
                return true;
            }
            if (EqualityComparer<T>.Default.Equals(obj, empty))
            {
                jump(0);
                return false;
            }
            // Any value other than 1 or -1 is never at an end, so it returns false.
            return (value == 1 && l == count - 1) || (value == -1 && l == 0);
        }

        /// <summary>
        /// 移除当前行，光标退一行
        /// </summary>
        public void remove()
        {
            panel.RemoveAt(l);
            // Clamping keeps the cursor at 0 after removing row 0 while rows remain. Removing the
            // only row leaves l at -1 and obj still holding the removed value.
            l -= 1;
            if (l >= 0 && l < panel.Count)
            {
                obj = panel[l];
            }
        }
    }
}
