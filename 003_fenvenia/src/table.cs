using System;
using System.Collections.Generic;
using System.Linq;

namespace EditorTools
{
    /// <summary>
    /// 通用表格
    /// </summary>
    [Serializable]
    public class table<T> where T : class
    {


        /// <summary>
        /// 选择T对象
        /// </summary>
        public T _obj;
        /// <summary>
        /// 访问所选T对象
        /// </summary>
        public T obj;
        private int _position;
        /// <summary>
        /// 通用属性，存在值类型，T index只允许引用
        /// </summary>
        public int l
        {
            get
            { return _position; }
            set
            {
                // Clamps to the range 0..Count-1; on an empty list the upper clamp gives -1, so
                // l is -1 when panel is empty.
                if (value < 0)
                {
                    value = 0;
                }
                if (value > panel.Count - 1)
                {
                    value = panel.Count - 1;
                }
                _position = value;
            }
        }

        /// <summary>
        /// 表格长度
        /// </summary>
        public int length
        {
            // This is the last valid index, not the element count; for 3 items it is 2.
            get
            { return panel.Count - 1; }
        }

        /// <summary>
        /// 返回集合的元素的数量
        /// </summary>
        public int count
        {
            get { return panel.Count; }
        }

        /// <summary>
        /// 数据
        /// </summary> 
        public List<T> panel = new List<T>();

        public table() { }
        public table(List<T> panel)
        {
            this.panel = panel;
            // Moving by zero sets obj to the first element, or to null when the list is empty.
            move(0);
        }

        /// <summary>
        /// 移动
        /// </summary>
        /// <param name="value"></param>
        public void move(int value)
        {
            l += value;
            if (panel.Count != 0)
            {
                obj = panel[l];
            }
            else
            {
                obj = default(T);
            }
        }

        /// <summary>
        /// 交换
        /// </summary>
        /// <param name="value"></param>
        public void swap(int value)
        {
            // Moves the current item one slot by removing it and reinserting at l+value;
            // l itself is not changed, so the cursor now points at the neighbour.
            var target = l + value;
            if (target >= 0 && target < panel.Count)
            {
                panel.RemoveAt(l);
                panel.Insert(l + value, obj);
            }
        }

        /// <summary>
        /// 移除
        /// </summary>
        public void remove()
        {
            // Throws when the list is empty; after removal the cursor steps back, and removing
            // index 0 leaves it at 0 through the clamp (no object once the list is empty).
            panel.RemoveAt(l);
            l -= 1;
            if (l >= 0 && l < panel.Count)
            {
                obj = panel[l];
            }
            else
            {
                obj = default(T);
            }
        }

        /// <summary>
        /// 对象资源放入剪切板
        /// </summary>
        public T clipboard;

        /// <summary>
        /// 复制
        /// </summary>
        public void CopyCurrent()
        {
            // The copy is stored, so a later paste inserts an independent object rather than the
            // current one.
            clipboard = storage.copy(obj);
        }

        /// <summary>
        /// 粘贴
        /// </summary>
        public void paste()
        {

            if (clipboard != null)
            {
                // Each paste inserts a copy of the clipboard, so pasting twice gives two rows with
                // objects of their own; an empty table takes it as its first row.
                insert(storage.copy(clipboard));
                move(1);
            }
        }


        /// <summary>
        /// 限制
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool limit(int value)
        {
            // Returns true when the cursor is already at the end it would move toward, or when the
            // table is empty; with no current object it resets to row 0 and returns false.
            if (count == 0)
            {
                return true;
            }
            if (obj == null && panel.Count != 0)
            {
                jump(0);
                return false;
            }
            var result = false;
            if (value == 1 && l == length)
            {
                result = true;
            }
            if (value == -1 && l == 0)
            {
                result = true;
            }
            return result;

        }

        /// <summary>
        /// 跳至某一位置
        /// </summary>
        /// <param name="value"></param>
        public void jump(int value)
        {
            l = value;
            this.move(0);
        }

        /// <summary>
        ///增加
        /// </summary>
        /// <param name="o"></param>
        public void ADD(T o)
        {
            panel.Add(o);
        }

        /// <summary>
        /// 在光标后增加数据
        /// </summary>
        /// <param name="o"></param>
        public void insert(T o)
        {
            if (count != 0)
            {
                panel.Insert(l + 1, o);
            }
            else
            {
                panel.Add(o);
            }
        }
        public void insert(List<T> o)
        {
            if (count != 0)
            {
                panel.InsertRange(l + 1, o);
            }
            else
            {
                panel.AddRange(o);
            }
        }

        /// <summary>
        /// 查询下一个符合条件的数据
        /// </summary>
        /// <param name="predicate"></param> 
        public int find(Func<T, bool> predicate)
        {
            int index = -1;
            // FindIndex on the skipped tail returns -1 when nothing matches, giving
            // jump(l), so the cursor stays put.
            index = panel.Skip(l + 1).ToList().FindIndex(f =>
            {
                return predicate.Invoke(f);
            });
            jump(index + l + 1);
            return l;
        }

        /// <summary>
        /// 筛选 表格
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public List<T> screen(Func<T, bool> result)
        {
            return panel.Where(result).ToList();
        }
        //带参数缓慢移动
        public void move(int value, Action<T> waying)
        {
            var step = 0;
            if (value > 0)
            {
                step = 1;
            }
            if (value < 0)
            {
                step = -1;
            }
            var target = l + value;
            // target is clamped to 0..length, so the last row is passed once; the l==previous
            // check ends the loop when the cursor stops moving.
            target = number.limit(target, 0, length);
            var previous = -5;
            while (true)
            {
                // Stops when the last step did not move, which also ends the loop when value is 0.
                if (l == previous)
                {
                    break;
                }
                previous = l;
                this.move(step);
                waying.Invoke(obj);
                if (l == target)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// 控制a：对所有资源操作
        /// </summary>
        /// <param name="waying"></param>
        public void control_a(Action<T> waying)
        {
            foreach (var i in panel)
            {
                waying.Invoke(i);
            }
        }

        /// <summary>
        /// 清空
        /// </summary>
        public void clear()
        {
            panel.Clear();
            l = 0;
            obj = null;
        }

    }
}
