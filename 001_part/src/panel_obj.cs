/*
 * Parses one panel item line: the first symbol-separated segment holds tab-separated text, target
 * panel, voice and click sound, and each later segment becomes a command that panel.enter runs.
 */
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

        public panel_obj(string data, string symbol = "#")
        {
            string[] segments = StringUtil.wbh(data, symbol);
            string[] fields = StringUtil.wbh(segments[0], "\t", 5);
            text = fields[0];
            target = fields[1];
            voice = fields[2];
            click = fields[3];
            enter = segments.Skip(1).ToArray();
        }
    }
}
