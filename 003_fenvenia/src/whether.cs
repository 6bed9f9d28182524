/*
 * An area made of rectangles. tf tests a point against each rectangle and runs the callback at
 * most once, for the first rectangle that contains it.
 */
using System;
using System.Collections.Generic;

namespace EditorTools
{
    /// <summary>
    /// 区域：一组矩形（number的n1,n2到n3,n4），判断坐标是否在其中
    /// </summary>
    [Serializable]
    public class whether
    {
        /// <summary>
        /// An empty list never runs waying.
        /// </summary>
        public List<number> xyz = new List<number>();
        /// <summary>
        /// 区域附带的文本组
        /// </summary>
        public string[] array = { "" };

        public whether() { }

        public whether(List<number> xyz, string[] array)
        {
            this.xyz = xyz;
            this.array = array;
        }

        /// <summary>
        /// 坐标落在任一矩形内（含边界，两角顺序不限）时执行一次waying；z不参与判断
        /// </summary>
        public void tf(int x, int y, int z, Action waying)
        {
            foreach (var r in xyz)
            {
                // The corners may be in either order. For example, the rectangle (5,5)-(2,8)
                // covers x 2-5 and y 5-8, so (2,8) is inside.
                if (x >= Math.Min(r.n1, r.n3) && x <= Math.Max(r.n1, r.n3) && y >= Math.Min(r.n2, r.n4) && y <= Math.Max(r.n2, r.n4))
                {
                    waying();
                    return;
                }
            }
        }
    }
}
