/*
 * Holds a 2-D grid, a cursor, a grid of selection flags of the same shape, and obj, the cell under
 * the cursor. The x and y setters keep the cursor inside the grid, and move and jump refresh obj.
 * The flag grid is created on first use and passed to the total helpers, which visit the marked
 * cells.
 */
using System;

namespace EditorTools
{


    public class table_array<T>
    {
        public T obj;
        public T[,] panel;
        public int x_length { get => panel.GetLength(0); }//x轴长度
        public int y_length { get => panel.GetLength(1); }//y轴长度
        private int _x = 0;
        public int x
        {
            get => _x;
            // Keeps the value within 0 to width-1. With a width of 3, setting 5 stores 2 and
            // setting -1 stores 0.
            set
            {
                //设置下限为0
                if (value < 0) { value = 0; }
                //设置上限为 字典长度
                if (value >= panel.GetLength(0)) { value = panel.GetLength(0) - 1; }
                _x = value;
            }
        }//x轴
        private int _y = 0;
        public int y
        {
            get => _y;
            set
            {
                //设置下限为0
                if (value < 0) { value = 0; }
                //设置上限为 字典长度
                if (value >= panel.GetLength(1)) { value = panel.GetLength(1) - 1; }
                _y = value;
            }
        }//y轴
        public bool[,] sels;//被选中

        /// <summary>
        /// Reads sels directly, so sels must already exist. The panel constructor makes sure of
        /// that through move.
        /// </summary>
        public bool sel => sels[x, y];//被选中


        /// <summary>
        /// Leaves panel null, so a panel must be assigned before the lengths or the cursor setters
        /// are used.
        /// </summary>
        public table_array() { }


        public table_array(T[,] panel)
        {
            this.panel = panel;
            move(0, 0);
        }
        //移动
        public void move(int x, int y)
        {
            if (sels == null)
            {
                sels = new bool[x_length, y_length];
            }
            // Adds a delta to the cursor, then clamps. In a 3×4 grid at (2,1), move(1,-5) lands at
            // (2,0).
            this.x += x;
            this.y += y;
            obj = panel[this.x, this.y];
        }
        public void jump(int x, int y)
        {
            this.x = x;
            this.y = y;
            // move(0,0) creates sels if needed and reloads obj at the new position.
            move(0, 0);
        }
        /// <summary>
        /// 判断是否有被选中的内容
        /// </summary>
        public bool getSels()
        {
            if (sels == null)
            {
                sels = new bool[x_length, y_length];
            }
            foreach (var item in sels)
            {
                if (item)
                {
                    return true;
                }
            }
            return false;
        }

        public void setSel(bool value, int x, int y, int xx, int yy)
        {
            if (sels == null)
            {
                sels = new bool[x_length, y_length];
            }
            total.loop(x, xx, y, yy, sels, (int x1, int y1, bool ta) =>
            {
                sels[x1, y1] = value;
            });
        }
        /// <summary>
        /// 对选中的东西进行动作
        /// </summary>
        public void set_Z(Action<T> waying)
        {
            total.ForEachPairWriteBack(panel, sels, (T t1, bool t2) =>
            {
                if (t2) { waying(t1); }
            });
        }
        /// <summary>
        /// 对选中的东西进行动作并传输坐标
        /// </summary>
        public Action<int, int> zb
        {
            // Assigning a callback runs it at once for each selected cell over the whole grid,
            // passing that cell's coordinates. Nothing is stored, and the property has no getter.
            set
            {
                total.loop(
                    0,
                    panel.GetLength(0) - 1,
                    0,
                    panel.GetLength(1) - 1,
                    sels,
                    (int x, int y, bool obj) =>
                {
                    if (obj) { value(x, y); }
                }
                );
            }
        }
    }
}
