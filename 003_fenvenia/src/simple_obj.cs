using System;
using System.Windows.Forms;

namespace EditorTools
{
    /// <summary>
    /// 创建简单的变量
    /// </summary>
    [Serializable]
    public class simple_obj
    {
        /// <summary>
        /// 键值
        /// </summary>
        public Keys key;
        /// <summary>
        /// 行为 不可序列化
        /// </summary>
        [NonSerialized]
        public Action waying;
        /// <summary>
        /// 文本
        /// </summary>
        public string text = "";
        /// <summary>
        /// 文本组
        /// </summary>
        public string[] array = { "" };
        /// <summary>
        /// 创建简单的变量
        /// </summary>
        /// <param name="key"></param>
        /// <param name="waying">行为当读取后本地数据后不可序列换 需要根据情况进行重新装载</param>
        public simple_obj(Keys key, Action waying)
        {
            this.key = key;
            // waying is not serialized, so after loading it is null and must be reassigned before
            // it is invoked.
            this.waying = waying;
        }
        /// <summary>
        /// 创建简单的变量的文本
        /// </summary>
        public simple_obj(Keys key, string text)
        {
            this.key = key;
            // Each constructor sets only its own field; the others keep text "", array { "" } and
            // waying null.
            this.text = text;
        }
        /// <summary>
        /// 创建简单的变量的文本组
        /// </summary>
        public simple_obj(Keys key, string[] array)
        {
            this.key = key;
            this.array = array;
        }
    }
}
