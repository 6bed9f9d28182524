using EditorTools;
using System;
using System.Linq;

namespace 流光游戏编辑器
{
    [Serializable]
    public class panel_obj
    {
        public string[] enter;

        public string click;

        public string text = "";

        public string voice = "";

        public string target = "";

        /// <summary>
        /// Fields are separated by tabs: text, target, voice, click. Later segments after the
        /// symbol become the enter commands.
        /// </summary>
        public panel_obj(string data, string symbol = "#")
        {
            string[] array = StringUtil.wbh(data, symbol);
            string[] array2 = StringUtil.wbh(array[0], "\t", 5);
            text = array2[0];
            target = array2[1];
            voice = array2[2];
            click = array2[3];
            enter = array.Skip(1).ToArray();
        }
    }
}
